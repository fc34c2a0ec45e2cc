/*
 * Turns a held card that passes the check into a random scrap item on the network. A client calls
 * DiscardHeldItem, and the server checks the held object and the busy flag. Every client then
 * destroys the card and plays the animation and sounds. After an 8 second wait the server picks
 * weighted scrap from the current level, spawns it and sends its value to all clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Tartarus; 

public class VelvetTableController : NetworkBehaviour
{
    public AudioClip cardSound1;
    public AudioClip cardSound2;
    public AudioClip summonStartSound;
    public AudioClip summonFinishSound;
    private AudioSource audioSource;

    public Transform instantiatePosition;
    public List<GrabbableObject> applicableObjects;

    /// <summary>
    /// Server-side busy flag, set in the wait's first delegate and cleared after the scrap spawns;
    /// it blocks a second card meanwhile.
    /// </summary>
    public bool turningCardIntoItem = false;
    
    public Animator igorAnimator;
    
    private GameObject objectToSpawn;
    private Item objectToSpawnItem;

    private int scrapValueSpawned;
    
    void Start() {
        audioSource = GetComponent<AudioSource>();
    }
    
    public void DiscardHeldItem() 
    {
        PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
        DiscardHeldItemServerRpc(player);
    }
    
    /// <summary>
    /// RequireOwnership=false lets any client call this without owning the table.
    /// </summary>
    [ServerRpc(RequireOwnership=false)]
    public void DiscardHeldItemServerRpc(NetworkBehaviourReference playerRef) 
    {
        PlayerControllerB player;
        playerRef.TryGet(out player);
        if (player.currentlyHeldObjectServer != null) 
        {
            // Items that fail the check, and requests made while a conversion runs, do nothing, so
            // the card stays in hand.
            if (HeldItemIsApplicable(player.currentlyHeldObjectServer) && !turningCardIntoItem)
            {
                // Read now because the client RPC destroys the card before the delayed delegate
                // needs this value.
                int tarotRarity = player.currentlyHeldObjectServer.GetComponent<TarotCard>().tarotRarity;
                DiscardHeldItemClientRpc(playerRef);
                StartCoroutine(Ext.WaitAndDo(delegate
                {
                    turningCardIntoItem = true;
                }, 8f, delegate
                {
                    // Add up list of weights for eligible spawnable scrap
                    List<int> objectRarityList = new List<int>(RoundManager.Instance.currentLevel.spawnableScrap.Count);
                    // There is one weight per spawnableScrap entry in the same order, so the
                    // picked index maps straight back to that list; itemId 152767 gets weight 0
                    // instead of its rarity.
                    for (int i = 0; i < RoundManager.Instance.currentLevel.spawnableScrap.Count; i++)
                    {
                        if (RoundManager.Instance.currentLevel.spawnableScrap[i].spawnableItem.itemId == 152767)
                        {
                            objectRarityList.Add(0);
                        }
                        else
                        {
                            objectRarityList.Add(RoundManager.Instance.currentLevel.spawnableScrap[i].rarity);
                        }
                    }
                    
                    // Determine object to spawn
                    System.Random random = new System.Random();
                    int spawnIndex = RoundManager.Instance.GetRandomWeightedIndexList(objectRarityList, random);
                    // The parent is spawnedScrapContainer when the player is in the elevator or
                    // the ship phase is on, and the container exists; otherwise it is the elevator
                    // transform.
                    Transform parent = (((player != null && player.isInElevator) || StartOfRound.Instance.inShipPhase) && RoundManager.Instance.spawnedScrapContainer != null) ? RoundManager.Instance.spawnedScrapContainer : StartOfRound.Instance.elevatorTransform;
                    Vector3 spawnPosition = instantiatePosition.position + Vector3.up * 0.25f;
                    objectToSpawnItem = RoundManager.Instance.currentLevel.spawnableScrap[spawnIndex].spawnableItem;
                    objectToSpawn = objectToSpawnItem.spawnPrefab;
                    GameObject scrapSpawned = Instantiate(objectToSpawn, spawnPosition, Quaternion.identity, parent);
                    GrabbableObject scrapGrabbableObject = scrapSpawned.GetComponent<GrabbableObject>();
                    // Example: a roll of 80, scrapValueMultiplier 0.4, config multiplier 1 and
                    // tarotRarity 2 give 80 × 0.4 × 1 × 0.8 = 25.6, cast down to 25. Rarity 0
                    // halves the value, and random.Next never returns maxValue.
                    scrapValueSpawned = (int)(random.Next(objectToSpawnItem.minValue, objectToSpawnItem.maxValue) * RoundManager.Instance.scrapValueMultiplier * Plugin.VelvetRoomScrapValueMultiplier.Value * (0.5f + 0.15f * tarotRarity));
                    scrapGrabbableObject.SetScrapValue(scrapValueSpawned);
                    scrapGrabbableObject.NetworkObject.Spawn();
                    SpawnItemClientRpc(scrapValueSpawned, scrapGrabbableObject.gameObject);
                    turningCardIntoItem = false;
                }));
            }
        }
    }
    
    
    [ClientRpc]
    public void DiscardHeldItemClientRpc(NetworkBehaviourReference playerRef) 
    {
        PlayerControllerB player;
        playerRef.TryGet(out player);
        // Runs on every client and removes the card from the holder's hand before the summon
        // sequence.
        player.currentlyHeldObjectServer.DestroyObjectInHand(player);
        igorAnimator.SetTrigger("TurnCardIntoItem");
        StartCoroutine(PlaySummonSounds());
    }
    
    [ClientRpc]
    public void SpawnItemClientRpc(int scrapValueSpawned, NetworkObjectReference objectSpawned) 
    {
        NetworkObject networkObject;
        objectSpawned.TryGet(out networkObject);
        // Each client sets the value again and adds it to the level total.
        networkObject.GetComponent<GrabbableObject>().SetScrapValue(scrapValueSpawned);
        RoundManager.Instance.totalScrapValueInLevel += scrapValueSpawned;
    }
    
    /// <summary>
    /// Sounds play at 0, 3, 4.5, 5.5 and 8 seconds, so the last one lines up with the server's 8
    /// second wait.
    /// </summary>
    public IEnumerator PlaySummonSounds()
    {
        audioSource.PlayOneShot(cardSound1);
        yield return new WaitForSeconds(3f);
        audioSource.PlayOneShot(cardSound1);
        yield return new WaitForSeconds(1.5f);
        audioSource.PlayOneShot(cardSound2);
        yield return new WaitForSeconds(1f);
        audioSource.PlayOneShot(summonStartSound);
        yield return new WaitForSeconds(2.5f);
        audioSource.PlayOneShot(summonFinishSound);
    }

    private bool HeldItemIsApplicable(GrabbableObject grabbableObject)
    {
        foreach (GrabbableObject i in applicableObjects)
        {
            // Unity appends (Clone) to the names of instantiated copies, so matching either form
            // covers both prefabs and spawned objects.
            if (i.name == grabbableObject.name || i.name+"(Clone)" == grabbableObject.name) return true;
        }
        return false;
    }
}
