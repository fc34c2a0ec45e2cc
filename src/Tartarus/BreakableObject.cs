/*
 * Makes an object breakable by hits, and on each hit has the server roll for a tarot card drop
 * whose pool depends on the current floor. The client that hits reads the floor index and passes
 * it to the server. The server picks the matching drop list, rolls the configured chances and
 * spawns any card over the network at the position of a child Light. It then tells every client to
 * play the break animation and sound.
 */
using Unity.Netcode;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tartarus
{
    public class BreakableObject : NetworkBehaviour, IHittable
    {
        [SerializeField] List<GameObject> possibleDropsBlock1;
        [SerializeField] List<GameObject> possibleDropsBlock2;
        [SerializeField] List<GameObject> possibleDropsBlock3;
        [SerializeField] List<GameObject> possibleDropsBlock4;
        [SerializeField] List<GameObject> possibleDropsBlock5;
        [SerializeField] List<GameObject> possibleDropsBlock6;
        [SerializeField] GameObject worldTarot;
        [Range(0, 100)]
        [SerializeField] int spawnChance = 0;
        Animator animator;

        AudioSource audioSource;
        [SerializeField] AudioClip breakSound;
        void Start()
        {
            animator = GetComponent<Animator>();
            audioSource = GetComponent<AudioSource>();
        }



        /// <summary>
        /// Always reports the hit as handled; the actual outcome is decided on the server.
        /// </summary>
        bool IHittable.Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit, bool playHitSFX, int hitID)
        {
            int currBlock = TartarusInteriorController.Instance.currTartarusFloor;
            OnHitServerRpc(currBlock);


            return true;
        }

        [ServerRpc(RequireOwnership = false)]
        void OnHitServerRpc(int currBlock)
        {
            List<GameObject> list = new List<GameObject>();

            // Floor indices 0 to 5 map to the six block lists; any other value leaves the list
            // empty.
            if (currBlock == 0)
                list = possibleDropsBlock1;
            else if (currBlock == 1)
                list = possibleDropsBlock2;
            else if (currBlock == 2)
                list = possibleDropsBlock3;
            else if (currBlock == 3)
                list = possibleDropsBlock4;
            else if (currBlock == 4)
                list = possibleDropsBlock5;
            else if (currBlock == 5)
                list = possibleDropsBlock6;

            // Range(1, 101) gives 1 to 100, so a configured chance of 0 never succeeds and 100
            // always does.
            int dice = UnityEngine.Random.Range(1, 101);

            // Two independent rolls decide the drop. With TarotSpawnChance 30 and
            // WorldTarotSpawnChance 10, a card drops 30% of the time, and 10% of those are the
            // world tarot. That gives a 3% chance of the world tarot and 27% of a floor card.
            if (dice <= Plugin.TarotSpawnChance.Value)
            {
                int dice2 = UnityEngine.Random.Range(1, 101);

                if (dice2 <= Plugin.WorldTarotSpawnChance.Value)
                {
                    GameObject go = Instantiate(worldTarot, GetComponentInChildren<Light>().transform.position, transform.rotation);
                    if (go != null)
                    {
                        go.GetComponent<NetworkObject>().Spawn();
                        // The world tarot gets rarity 20, while floor cards take the floor index
                        // as their rarity.
                        go.GetComponent<TarotCard>().tarotRarity = 20;
                    }
                }
                else
                {
                    // Integer Range excludes the upper bound, so this picks any index from 0 to
                    // Count - 1.
                    int difficulty = UnityEngine.Random.Range(0, list.Count);

                    GameObject go = Instantiate(list[difficulty], GetComponentInChildren<Light>().transform.position, transform.rotation);
                    if (go != null)
                    {
                        go.GetComponent<NetworkObject>().Spawn();
                        go.GetComponent<TarotCard>().tarotRarity = currBlock;
                    }
                }
            }

            // Sent whether or not a card spawned, so every hit plays the break effect on all
            // clients.
            OnHitClientRpc();
        }

        [ClientRpc]
        void OnHitClientRpc()
        {
            animator.SetTrigger("Break");
            audioSource.PlayOneShot(breakSound);
        }
    }
}
