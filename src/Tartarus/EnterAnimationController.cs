/*
 * Plays a one-time entry animation and sound on every client after the dungeon finishes spawning
 * scrap. It runs only if a configured switch is on and the play count tracked on Plugin is below
 * its configured maximum.
 */
using Unity.Netcode;
using UnityEngine;
using LethalLevelLoader;
using UnityEngine.Audio;

namespace Tartarus
{
    public class EnterAnimationController : NetworkBehaviour
    {
        public Animator animator;
        private AudioSource audioSource;

        void Start()
        {
            audioSource = GetComponent<AudioSource>();
            if (Plugin.TartarusMoonEntryAnimation.Value && Plugin.moonEntryPlayCount < Plugin.TartarusMoonEntryAnimationPlayCount.Value)
                DungeonManager.GlobalDungeonEvents.onSpawnedScrapObjects.AddListener(PlayAnimation);
        }

        void PlayAnimation()
        {
            // Unsubscribes first so this instance plays at most once, then counts the play against
            // the configured limit.
            DungeonManager.GlobalDungeonEvents.onSpawnedScrapObjects.RemoveListener(PlayAnimation);
            
            Plugin.moonEntryPlayCount++;
            PlayAnimationServerRpc();
        }
        /// <summary>
        /// Default ServerRpc settings require ownership, so only the owner's call reaches the
        /// server.
        /// </summary>
        [ServerRpc]
        void PlayAnimationServerRpc()
        {
            PlayAnimationClientRpc();
        }
        [ClientRpc]
        void PlayAnimationClientRpc()
        {
            animator.SetTrigger("playAnimation");
            audioSource.Play();
        }
    }
}
