/*
 * Watches for a purple idol inside a detection box. Once that idol moves away from where it was
 * first found, it starts a one-time flood trap: it triggers an animation, plays door and tentacle
 * sounds and fades up a set of face audio sources. CheckForIdol keeps retrying until it finds an
 * idol. After that, Update compares the idol's current position with the stored spawn position
 * every frame. The start and stop paths share one fade coroutine and differ only in its direction.
 */
using System.Collections;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Tartarus;

public class Block2FloodTrapController : MonoBehaviour
{
    [SerializeField] private List<AudioSource> faceAudioSources;
    [SerializeField] private AudioSource doorAudioSource;
    [SerializeField] private Animator m_Animator;
    
    [SerializeField] private Transform purpleIdolDetectBox;
    
    [SerializeField] private AudioClip doorCloseSound;
    [SerializeField] private AudioClip doorOpenSound;
    [SerializeField] private AudioClip tentaclesShiftSound;

    /// <summary>
    /// Null until CheckForIdol finds an idol; Update does nothing while it is null.
    /// </summary>
    private PurpleIdol purpleIdol;

    private bool foundIdol = false;

    private bool startedFloodTrap = false;

    private Vector3 purpleIdolSpawnPosition;
    /// <summary>
    /// Seconds since this component began updating; the trap cannot fire until this exceeds 2.
    /// </summary>
    private float timeSinceAlive = 0;

    // Start is called before the first frame update
    void Start()
    {
        CheckForIdol();
    }

    void CheckForIdol()
    {
        StartCoroutine(Ext.WaitAndDo(() =>
        {

        }, 1f, () =>
        {
            // Bit mask selecting only layer 6, so the overlap test ignores colliders on every
            // other layer.
            int layerMask = 1 << 6;
            Collider[] hitColliders = Physics.OverlapBox(purpleIdolDetectBox.position, purpleIdolDetectBox.localScale, Quaternion.identity, layerMask);
            
            if (hitColliders.Length != 0)
            {
                foreach (Collider col in hitColliders)
                {
                    // The first collider carrying a PurpleIdol wins, and its position at this
                    // moment becomes the reference that Update compares against.
                    if (col.TryGetComponent(out PurpleIdol idol))
                    {
                        purpleIdol = idol;
                        purpleIdolSpawnPosition = purpleIdol.transform.position;
                        break;
                    }
                }
            }

            // No idol yet, so another delayed attempt is started; this repeats until an idol is
            // found.
            if (purpleIdol == null) CheckForIdol();
        }));
    }
    // Update is called once per frame
    void Update()
    {
        timeSinceAlive += Time.deltaTime;
        
        if (purpleIdol != null)
        {
            // Fires once, because startedFloodTrap latches true and later frames skip this even
            // while the idol stays away. Unity's Vector3 inequality tolerates tiny differences, so
            // only a real move counts.
            if (purpleIdol.transform.position != purpleIdolSpawnPosition && !startedFloodTrap && timeSinceAlive > 2f)
            {
                startedFloodTrap = true;
                FloodStart();
            }
        }
    }

    private void FloodStart()
    {
        m_Animator.SetTrigger("FloodStart");
        doorAudioSource.PlayOneShot(doorCloseSound);
        doorAudioSource.PlayOneShot(tentaclesShiftSound);
        
        foreach (var audioSource in faceAudioSources)
        {
            StartCoroutine(FadeSource(audioSource, true));
        }
        
    }

    private void FloodStop()
    {
        doorAudioSource.PlayOneShot(doorOpenSound);
        doorAudioSource.PlayOneShot(tentaclesShiftSound);
        
        foreach (var audioSource in faceAudioSources)
        {
            StartCoroutine(FadeSource(audioSource, false));
        }
    }

    private IEnumerator FadeSource(AudioSource audioSource, bool fadeIn)
    {
        // Volume moves linearly between 0 and 0.3 over 0.25 s; for example, 0.125 s into a fade-in
        // the volume is 0.15.
        float fadeTime = 0.25f;
        float timeElapsed = 0;

        while (timeElapsed < fadeTime)
        {
            if (!fadeIn) audioSource.volume = Mathf.Lerp(0.3f, 0f, timeElapsed / fadeTime);
            else audioSource.volume = Mathf.Lerp(0f, 0.3f, timeElapsed / fadeTime);
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        // The loop exits before the lerp reaches its end value, so the final volume is set exactly
        // here.
        if (fadeIn) audioSource.volume = 0.3f;
        else audioSource.volume = 0f;
    }
}
