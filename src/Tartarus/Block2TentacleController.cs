/*
 * Drives a tentacle that reacts to players entering its trigger. It plays a search animation, arms
 * itself shortly after, and grabs and kills a player who is still inside once it is armed. The
 * kill goes through the server so that every client plays the grab, and collidedWithPlayer makes
 * each client run it only once. The grab coroutine kills the player on the owning client, pins the
 * dead body to grabPosition for a few seconds, and then hides it.
 */
using System.Collections;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Tartarus;

public class Block2TentacleController : NetworkBehaviour
{
    [SerializeField] private AudioSource audioSource;
    
    [SerializeField] private AudioClip tentacleAttack;
    [SerializeField] private AudioClip tentacleSearch;
    
    [SerializeField] private Animator animator;
    
    [SerializeField] private Transform grabPosition;
    
    bool exploring = false;
    bool canKill = false;

    /// <summary>
    /// Set by the first confirmed grab; while it is true, players entering the trigger no longer
    /// start an exploration.
    /// </summary>
    public bool collidedWithPlayer = false;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnTriggerEnter(Collider other)
    {
        // exploring blocks re-entry while a search cycle is running, so several overlapping
        // players start only one cycle.
        if (other.CompareTag("Player") && !collidedWithPlayer && !exploring)
        {
            Explore();
        }
    }
    
    void OnTriggerStay(Collider other)
    {
        // Both flags are cleared before the RPC is sent, so a player standing in the trigger
        // produces one grab request per arming rather than one per physics step.
        if (canKill && other.CompareTag("Player"))
        {
            exploring = false;
            canKill = false;
            CheckAnimationGrabPlayerServerRpc(other.GetComponent<PlayerControllerB>());
        }
    }

    /// <summary>
    /// Timeline: the search animation plays at once and grabbing is armed 0.5 s later; exploring is
    /// false again after 4 s.
    /// </summary>
    public void Explore()
    {
        exploring = true;
        
        StartCoroutine(Ext.WaitAndDo(() =>
        {
            //A brief moment of zero threat to encourage player to get closer
            StartCoroutine(Ext.WaitAndDo(() =>
            {
                animator.SetTrigger("Explore");
                audioSource.PlayOneShot(tentacleSearch);
            }, .5f, () =>
            {
                canKill = true;
            }));
        }, 4f, () =>
        {
            if (exploring) exploring = false;
        }));
        
    }
    
    

    /// <summary>
    /// Ownership is not required, so whichever client's physics detected the player can ask the
    /// server to relay the grab to all clients.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void CheckAnimationGrabPlayerServerRpc(NetworkBehaviourReference playerRef)
    {
        ConfirmAnimationGrabPlayerClientRpc(playerRef);
    }

    [ClientRpc]
    public void ConfirmAnimationGrabPlayerClientRpc(NetworkBehaviourReference playerRef)
    {
        // Ignores any further grab confirmation on this client, for example a second request that
        // was sent before the first one arrived.
        if (!collidedWithPlayer)
        {
            collidedWithPlayer = true;
            StartCoroutine(AnimationGrabPlayer(playerRef));
        }
    }
    
    private IEnumerator AnimationGrabPlayer(NetworkBehaviourReference playerRef)
    {
        PlayerControllerB playerDying;
        playerRef.TryGet(out playerDying);

        animator.SetBool("grabbingPlayer", true);
        audioSource.PlayOneShot(tentacleAttack);

        // grabPosition is moved to where the player stood, so the body later attached to it
        // appears at that spot.
        grabPosition.position = playerDying.transform.position;
        
        yield return new WaitForSeconds(.05f);

        // Only the owning client calls KillPlayer, so the kill happens once rather than once per
        // client.
        if (playerDying.IsOwner)
        {
            playerDying.KillPlayer(Vector3.zero);
        }
        
        float startTime = Time.timeSinceLevelLoad;
        // Waits for the dead body to exist, giving up after 4 s of level time so the coroutine
        // cannot wait forever.
        yield return new WaitUntil(() => playerDying.deadBody != null || Time.timeSinceLevelLoad - startTime > 4f);
        if (playerDying.deadBody != null)
        {
            playerDying.deadBody.attachedTo = grabPosition;
            // Body part index 6 is the limb pinned to grabPosition, and matchPositionExactly keeps
            // it there.
            playerDying.deadBody.attachedLimb = playerDying.deadBody.bodyParts[6];
            playerDying.deadBody.matchPositionExactly = true;
        }
        else
        {
            Debug.Log("Player body was not spawned in time for animation.");
        }

        animator.SetBool("grabbingPlayer", false);

        // After a further 5 s the body is detached and deactivated.
        yield return new WaitForSeconds(5f);
        if (playerDying.deadBody != null)
        {
            playerDying.deadBody.attachedTo = null;
            playerDying.deadBody.attachedLimb = null;
            playerDying.deadBody.matchPositionExactly = false;
            playerDying.deadBody.gameObject.SetActive(false);
        }
        
    }
}
