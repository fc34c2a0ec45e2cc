using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;
using Tartarus;

namespace Tartarus
{
    /// <summary>
    /// Networked singleton that assigns one nearby scrap item to each loot chest, once per
    /// instance.
    /// </summary>
    public class TartarusInteriorNetworkController : NetworkBehaviour
    {


        public static TartarusInteriorNetworkController Instance { get; private set; }

        void Awake()
        {
            Instance = this;
        }

        public List<GameObject> scrapTakenByChests = new();

        //this will hold all chest game objects 


        public List<GameObject> chests = new();

        /// <summary>
        /// Stops a second call from assigning scrap again.
        /// </summary>
        bool hasSetScrap = false;
        [ServerRpc]
        public void SetScrapToChestsServerRpc()
        {

            if (!hasSetScrap && IsServer)
            {
                // Returns before hasSetScrap is set, so a later call can still run once chests
                // have registered.
                if (chests.Count == 0)
                    return;

                hasSetScrap = true;

                // Layer mask value 64 is bit 6, which the code treats as the item layer.
                LayerMask itemLayerMask = 64;

                //go through each chest and see which scrap is in overlap
                foreach (var chest in chests)
                {
                    
                    var chestController = chest.GetComponent<TartarusChestController>();
                    // localScale is passed as the half-extents, so the box is twice the detect
                    // area's scale and is not rotated.
                    Collider[] collides = Physics.OverlapBox(chestController.detectArea.position, chestController.detectArea.localScale, Quaternion.identity, itemLayerMask);

                    //check if overlap is not empty
                    if (collides.Length != 0 && chestController.objectToSpawn == null)
                    {
                        foreach (var t in collides)
                        {
                            //check if we already took the scrap, if so then skip (this fixes the extra case where we get two var of the same scrap)
                            if (ScrapAlreadyTaken(t.gameObject))
                            {
                                continue;
                            }

                            if (t.TryGetComponent(out GrabbableObject item))
                            {
                                //hard coded exception case for bus stop sign
                                if (item.itemProperties.itemName == "Bus Stop Sign")
                                    continue;


                                // Recorded here on the server before the RPC so later chests skip
                                // this item.
                                scrapTakenByChests.Add(item.gameObject);
                                //sendClientRPC to other clients and set the items here as well
                                SetScrapToChestsClientRpc(item, chestController);
                                // Each chest takes at most one item, the first eligible one that
                                // overlaps.
                                break;
                            }
                        }
                    }

                    //disables the gameobject if we didn't spawn anything in it.
                    if (chestController.objectToSpawn == null)
                    {
                        // Chests left without an item are disabled on the server only.
                        chest.SetActive(false);
                    }
                }
            }
            
        }

        [ClientRpc]
        public void SetScrapToChestsClientRpc(NetworkBehaviourReference prop, NetworkBehaviourReference chestController)
        {
            chestController.TryGet<TartarusChestController>(out var chestCont);
            prop.TryGet<GrabbableObject>(out var item);
            // Assumes both references resolve; if either does not, this throws.
            chestCont.ChestConfirmedOpenable(item.gameObject);
        }

        private bool ScrapAlreadyTaken(GameObject scrap)
        {
            foreach (var item in scrapTakenByChests)
            {
                if (scrap == item)
                    return true;
            }
            return false;
        }
    }
}
