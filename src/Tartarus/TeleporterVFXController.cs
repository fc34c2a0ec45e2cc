/*
 * Makes a teleport effect follow the player at index playerID, which TartarusTeleporter sets after
 * spawning it; bad indices and empty slots are skipped.
 */
using Unity.Netcode;
using UnityEngine;

namespace Tartarus;

internal class TeleporterVFXController : NetworkBehaviour
{
    public int playerID;
    private StartOfRound playersManager;

    private void Awake()
    {
        playersManager = FindObjectOfType<StartOfRound>();
    }

    private void LateUpdate()
    {
        if (GameNetworkManager.Instance != null && playerID >= 0 &&
            playerID < playersManager.allPlayerScripts.Length && playersManager.allPlayerScripts[playerID] != null)
            transform.position = playersManager.allPlayerScripts[playerID].transform.position;
    }
}
