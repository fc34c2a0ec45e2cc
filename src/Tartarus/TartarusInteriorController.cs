/*
 * Plays the interior music for the local player on two AudioSources that crossfade. Each song
 * change loads the new clip into the source not marked active and fades it up while the other
 * fades down, then flips isPlayingSong1 to mark the new source. Songs are picked by floor number,
 * taken from a TartarusVolumeController's blockNum; the velvet room has its own track with a fade
 * two seconds longer. Each frame, the active source is started or stopped according to whether the
 * local player, or the spectated player once dead, is inside the factory. Song changes and these
 * checks do nothing while MusicEnabled is off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using Random = UnityEngine.Random;
using GameNetcodeStuff;

namespace Tartarus
{
    public class TartarusInteriorController : MonoBehaviour
    {
        public bool inVelvetRoom = false;
        /// <summary>
        /// Assigned in Awake; if several controllers wake, the last one wins.
        /// </summary>
        public static TartarusInteriorController Instance { get; private set; }

        



        /// <summary>
        /// Indexed by currTartarusFloor, so it needs an entry for every floor number a volume can
        /// report.
        /// </summary>
        public List<AudioClip> tartarusSongs = new();
        [SerializeField] private AudioClip velvetRoomSong;
        /// <summary>
        /// The last blockNum reported; it also picks the song to resume on leaving the velvet room.
        /// </summary>
        public int currTartarusFloor = 0;
        public Transform entranceTeleportPoint;

        [SerializeField] private AudioSource musicSource1;
        [SerializeField] private AudioSource musicSource2;

        /// <summary>
        /// Cached once in Start; the per-frame checks read its death, spectate and inside-factory
        /// state.
        /// </summary>
        private PlayerControllerB player;

        /// <summary>
        /// Used as a duration in seconds for the crossfade, not as a rate.
        /// </summary>
        [SerializeField] private float fadeSourceSpeed;
        [SerializeField] private float songMaxVolume;
        /// <summary>
        /// True when musicSource1 holds the current song.
        /// </summary>
        private bool isPlayingSong1;
        /// <summary>
        /// Kept so a new change can stop a fade that is still running.
        /// </summary>
        private Coroutine fadeSourceCoroutine;


        void Awake()
        {
            Instance = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            player = GameNetworkManager.Instance.localPlayerController;

            // With music off, both sources stop here, and CheckIfStopSource returns early, so
            // nothing restarts them.
            if (!Plugin.MusicEnabled.Value)
            {
                musicSource1.Stop();
                musicSource2.Stop();
            }

            musicSource1.volume = Plugin.MusicMaxVolume.Value;
            musicSource2.volume = Plugin.MusicMaxVolume.Value;

            foreach (NetworkPrefab prefab in NetworkManager.Singleton.NetworkConfig.Prefabs.Prefabs)
                Plugin.Log.LogInfo(prefab.SourcePrefabGlobalObjectIdHash);
            
        }

        // Update is called once per frame
        void Update()
        {
            CheckIfStopSource();
        }

        public void UpdateTartarusFloor(GameObject volume)
        {
            
            // The volume must carry a TartarusVolumeController, and its blockNum must lie within
            // tartarusSongs.
            currTartarusFloor = volume.GetComponent<TartarusVolumeController>().blockNum;
            
            if (Plugin.MusicEnabled.Value)
                ChangeSong(tartarusSongs[currTartarusFloor]);
        }

        private void CheckIfStopSource()
        {
            if (!Plugin.MusicEnabled.Value) return;

            // A dead player with a spectate target follows that player's inside-factory state
            // instead of their own.
            if (player.isPlayerDead && player.spectatedPlayerScript != null)
            {
                // Only the source marked active is started or stopped; the other one is left to
                // the fade.
                if (isPlayingSong1)
                {
                    if (player.spectatedPlayerScript.isInsideFactory && !musicSource1.isPlaying)
                        musicSource1.Play();
                    else if (!player.spectatedPlayerScript.isInsideFactory && musicSource1.isPlaying)
                        musicSource1.Stop();
                }
                else
                {
                    if (player.spectatedPlayerScript.isInsideFactory && !musicSource2.isPlaying)
                        musicSource2.Play();
                    else if (!player.spectatedPlayerScript.isInsideFactory && musicSource2.isPlaying)
                        musicSource2.Stop();
                }
            }
            else
            {
                if(isPlayingSong1)
                {
                    if(player.isInsideFactory && !musicSource1.isPlaying)
                        musicSource1.Play();
                    else if(!player.isInsideFactory && musicSource1.isPlaying)
                        musicSource1.Stop();
                }
                else
                {
                    if (player.isInsideFactory && !musicSource2.isPlaying)
                        musicSource2.Play();
                    else if (!player.isInsideFactory && musicSource2.isPlaying)
                        musicSource2.Stop();
                }
            }

            

        }

        public void EnterVelvetRoom()
        {
            
            if (Plugin.MusicEnabled.Value)
                ChangeSongToVelvetRoom(velvetRoomSong);
        }

        /// <summary>
        /// Returns to the song of the floor recorded by the last UpdateTartarusFloor.
        /// </summary>
        public void ExitVelvetRoom()
        {
            if (Plugin.MusicEnabled.Value)
                ChangeSong(tartarusSongs[currTartarusFloor]);
        }

        /// <summary>
        /// Same as ChangeSong, except that the crossfade lasts 2 seconds longer than
        /// fadeSourceSpeed.
        /// </summary>
        public void ChangeSongToVelvetRoom(AudioClip newSong)
        {
            if (fadeSourceCoroutine != null)
                StopCoroutine(fadeSourceCoroutine);

            fadeSourceCoroutine = StartCoroutine(FadeSource(newSong, 2f));
            isPlayingSong1 = !isPlayingSong1;
        }

        public void ChangeSong(AudioClip newSong)
        {
            // Stopping the old fade keeps two coroutines from writing the volumes at once; the new
            // fade then starts both volumes from their full range, not from where the old one
            // stopped.
            if (fadeSourceCoroutine != null)
                StopCoroutine(fadeSourceCoroutine);

            // StartCoroutine runs FadeSource up to its first yield before this flip, so FadeSource
            // sees the old flag. Example: with isPlayingSong1 false, the clip goes into
            // musicSource1, which fades up, and the flag then becomes true.
            fadeSourceCoroutine = StartCoroutine(FadeSource(newSong, 0f));
            isPlayingSong1 = !isPlayingSong1;
        }

        //will fade current player's song
        private IEnumerator FadeSource(AudioClip newSong, float delayBeforeSwitching)
        {
            // Example: fadeSourceSpeed 3 plus the velvet room's 2 gives a 5 second fade; at 2.5
            // seconds, each source sits at half of MusicMaxVolume.
            float timeToFade = fadeSourceSpeed + delayBeforeSwitching;
            float timeElapsed = 0f;

            if (isPlayingSong1)
            {
                musicSource2.clip = newSong;
                musicSource2.Play();
                // When timeToFade is 0 or less, the loop never runs, and the lines after it snap
                // straight to the final volumes.
                while (timeElapsed < timeToFade)
                {
                    musicSource2.volume = Mathf.Lerp(0f, Plugin.MusicMaxVolume.Value, timeElapsed / timeToFade);
                    musicSource1.volume = Mathf.Lerp(Plugin.MusicMaxVolume.Value, 0f, timeElapsed / timeToFade);

                    timeElapsed += Time.deltaTime;

                    yield return null;
                }

                // Pins the end values, since the last loop step stops short of t = 1.
                musicSource2.volume = Plugin.MusicMaxVolume.Value;
                musicSource1.volume = 0f;
            }
            else
            {
                // The mirror case: musicSource1 takes the new song and fades in while musicSource2
                // fades out.
                musicSource1.clip = newSong;
                musicSource1.Play();
                while (timeElapsed < timeToFade)
                {
                    musicSource2.volume = Mathf.Lerp(Plugin.MusicMaxVolume.Value, 0f, timeElapsed / timeToFade);
                    musicSource1.volume = Mathf.Lerp(0f, Plugin.MusicMaxVolume.Value, timeElapsed / timeToFade);
                    timeElapsed += Time.deltaTime;

                    yield return null;
                }

                musicSource2.volume = 0f;
                musicSource1.volume = Plugin.MusicMaxVolume.Value;
            }

            
        }

        
    }

}
