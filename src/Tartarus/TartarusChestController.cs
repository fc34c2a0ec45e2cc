/*
 * Drives a chest that plays an opening animation and sound, then reveals what it holds: either its
 * storyLog object or a scrap prop assigned to it beforehand. Prop chests register in the interior
 * network controller's chests list on Start. That controller later hands each chest its prop
 * through ChestConfirmedOpenable, which parks the prop at the chest and hides it. OpenChest goes
 * through a server RPC that fans out to a client RPC, so the reveal plays on every client, and
 * openingChest blocks reopening during the animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using Unity.Netcode.Components;
using UnityEngine;
using Tartarus;
using Random = UnityEngine.Random;

namespace Tartarus
{
    public class TartarusChestController : NetworkBehaviour
    {
        public GameObject storyLog;
        [SerializeField]
        private AudioSource audioSource;
        public Transform detectArea;
        [SerializeField]
        private Transform instantiatePosition;
        public GameObject objectToSpawn;
        private Item objectToSpawnItem;
        /// <summary>
        /// Copied from the prop's scrapValue when the prop is a GrabbableObject.
        /// </summary>
        private int scrapValueSpawned;
        [SerializeField]
        private Animator animator;

        /// <summary>
        /// When true, the chest reveals storyLog instead of a prop and stays out of the network
        /// controller's chests list.
        /// </summary>
        public bool isStoryLogChest = false;

        private bool openingChest = false;


        private void Start()
        {
            // Only prop chests are registered, so scrap assignment never walks story log chests.
            if (!isStoryLogChest)
                TartarusInteriorNetworkController.Instance.chests.Add(this.gameObject);
        }

        /// <summary>
        /// Reached on every client through the network controller's client RPC. Ext.WaitAndDo gets
        /// two steps with a 1.0 second delay: the first stores the prop, sets its
        /// targetFloorPosition to instantiatePosition, copies its scrap value and resets its
        /// rotation; the second hides the prop until the chest opens.
        /// </summary>
        public void ChestConfirmedOpenable(GameObject prop)
        {
            StartCoroutine(Ext.WaitAndDo(() =>
            {
                objectToSpawn = prop;
                if (objectToSpawn.TryGetComponent<GrabbableObject>(out GrabbableObject item))
                {
                    item.targetFloorPosition = instantiatePosition.position;
                    scrapValueSpawned = item.scrapValue;
                    
                }
                objectToSpawn.transform.rotation = Quaternion.identity;
                
            },
            1.0f,
            () =>
                {
                    prop.gameObject.SetActive(false);
                }));
        }

        //called by client
        public void OpenChest()
        {
            // openingChest is set only inside the client RPCs, so this stops repeat opens while
            // the animation runs.
            if (openingChest)
                return;

            if (isStoryLogChest) // if story log chest then make story log
            {

                OpenStoryLogChestServerRpc();
            }
            else  //spawn in prop
            {
                if (objectToSpawn == null)
                    Debug.LogError("Tartarus (TartarusChestController) Error: Object to spawn is NULL. Please report this!");

                // The local player goes along as a NetworkBehaviourReference, so each client can
                // pick a spawn location from that player's state.
                OpenChestServerRpc(GameNetworkManager.Instance.localPlayerController);

                
                
            }
        }

        //only story log chests use this
        [ServerRpc(RequireOwnership = false)]
        public void OpenStoryLogChestServerRpc()
        {
            // RequireOwnership = false lets any client call this without owning the chest; the
            // server only relays it to all clients.
            OpenStoryLogChestClientRpc();
            
        }
        [ClientRpc]
        public void OpenStoryLogChestClientRpc()
        {
            //play animation
            StartCoroutine(Ext.WaitAndDo(() =>
            {
                animator.SetTrigger("OpenChest");
                // Set at once, so a second open while the chest is opening is ignored.
                openingChest = true;
                audioSource.Play();
            },
            0.4f,
            () =>
            {
                // After the 0.4 second step, the log is shown and the flag is cleared, so a later
                // open is accepted.
                storyLog.SetActive(true);
                openingChest = false;
            }));
        }

        [ServerRpc(RequireOwnership = false)]
        public void OpenChestServerRpc(NetworkBehaviourReference playerRef)
        {
            // Each client reveals its own objectToSpawn field, which ChestConfirmedOpenable set on
            // every client.
            SpawnItemClientRpc(playerRef, objectToSpawn);
        }

        [ClientRpc]
        public void SpawnItemClientRpc(NetworkBehaviourReference playerRef, NetworkObjectReference objectSpawned)
        {
            StartCoroutine(Ext.WaitAndDo(() =>
            {
                animator.SetTrigger("OpenChest");
                openingChest = true;
                audioSource.Play();
            },
            0.4f,
            () =>
            {
                //collect the rarity of each scrap on the level, tarot cards get 0
                List<int> rarities = new List<int>(RoundManager.Instance.currentLevel.spawnableScrap.Count);

                // One entry per spawnable scrap, in the level's order, so index i matches
                // spawnableScrap[i].
                for (int i = 0; i < RoundManager.Instance.currentLevel.spawnableScrap.Count; i++)
                {
                    if (RoundManager.Instance.currentLevel.spawnableScrap[i].spawnableItem.itemId == 152767)
                    {
                        rarities.Add(0);
                    }
                    else
                    {
                        rarities.Add(RoundManager.Instance.currentLevel.spawnableScrap[i].rarity);
                    }
                }

                // TryGet leaves player null when the reference cannot be resolved, and the check
                // below allows for that.
                playerRef.TryGet<PlayerControllerB>(out var player);
                Transform spawnLocation;

                // Example: a player in the elevator, or anyone during the ship phase, gets
                // spawnedScrapContainer when it exists and elevatorTransform when it is null;
                // every other case gets elevatorTransform.
                if ((player != null && player.isInElevator) || StartOfRound.Instance.inShipPhase)
                {
                    if (RoundManager.Instance.spawnedScrapContainer != null)
                        spawnLocation = RoundManager.Instance.spawnedScrapContainer;
                    else
                        spawnLocation = StartOfRound.Instance.elevatorTransform;
                }
                else
                {
                    spawnLocation = StartOfRound.Instance.elevatorTransform;
                }

                // Shows the prop that ChestConfirmedOpenable hid.
                objectToSpawn.SetActive(true);
                

                // Clears the guard so OpenChest can run again.
                openingChest = false;
            }));
        }

    }

}
