/*
 * Moves the local player between this entrance trigger and the interior's entrance teleport point,
 * then mirrors the move on the other clients. The local player's body entering the trigger runs
 * TeleportPlayer, which moves that player, updates the inside flags and calls a server RPC; the
 * server relays it to a client RPC. Every client spawns the follow effect, while clients other
 * than the mover also teleport their copy of the mover and request door audio. exitPoint and
 * exitPointAudio are shared state that FindExitPoint refreshes before each use.
 */
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Tartarus;

public class TartarusTeleporter : NetworkBehaviour
{
    private Animator _animator;
    public GameObject teleporterVFX;
    public bool isEntranceToBuilding;
    private Transform exitPoint;
    public int entranceId;
    public StartOfRound playersManager;
    private bool initializedVariables;
    public AudioSource entrancePointAudio;
    private AudioSource exitPointAudio;
    public AudioClip[] doorAudios;
    public AudioClip firstTimeAudio;
    /// <summary>
    /// -1 means no reverb change; any other value is an index into the scene's
    /// AudioReverbPresets.audioPresets.
    /// </summary>
    public int audioReverbPreset = -1;
    public float timeAtLastUse;
    public bool poweredOn;
    public int dungeonFlowId = -1;

    private void Awake()
    {
        playersManager = FindObjectOfType<StartOfRound>();
        _animator = GetComponent<Animator>();
        entrancePointAudio = GetComponent<AudioSource>();
    }

    public bool FindExitPoint()
    {
        // Read from TartarusInteriorController on every call rather than cached in Awake; a null
        // point makes TeleportPlayer report the entrance as blocked.
        exitPoint = TartarusInteriorController.Instance.entranceTeleportPoint;
        exitPointAudio = exitPoint != null ? exitPoint.GetComponent<AudioSource>() : null;
        if (exitPoint == null) return false;
        
        return true;
    }

    public void TeleportPlayer()
    {
        if (!FindExitPoint())
        {
            // Nothing moves and no RPC is sent while the exit point is missing.
            HUDManager.Instance.DisplayTip("???", "The entrance appears to be blocked.", false);
            return;
        }

        var playerBody = GameNetworkManager.Instance.localPlayerController.thisPlayerBody;
        GameNetworkManager.Instance.localPlayerController.TeleportPlayer(exitPoint.position);
        // Only the yaw comes from the exit point, so the player faces the exit's direction and
        // keeps its pitch and roll.
        playerBody.eulerAngles = new Vector3(playerBody.eulerAngles.x, exitPoint.eulerAngles.y, playerBody.eulerAngles.z);
        SetAudioPreset((int)GameNetworkManager.Instance.localPlayerController.playerClientId);

        // Held items take the new inside or outside state, and empty slots are skipped.
        for (var i = 0; i < GameNetworkManager.Instance.localPlayerController.ItemSlots.Length; i++)
            if (GameNetworkManager.Instance.localPlayerController.ItemSlots[i] != null)
                GameNetworkManager.Instance.localPlayerController.ItemSlots[i].isInFactory = isEntranceToBuilding;

        timeAtLastUse = Time.realtimeSinceStartup;
        // The client id is sent as an index into allPlayerScripts and checked again on the server
        // and on each client.
        TeleportPlayerServerRpc((int)GameNetworkManager.Instance.localPlayerController.playerClientId);
        GameNetworkManager.Instance.localPlayerController.isInsideFactory = isEntranceToBuilding;
    }

    [ServerRpc(RequireOwnership = false)]
    public void TeleportPlayerServerRpc(int playerObj)
    {
        // Bad indices are dropped before the relay; with four player scripts, -1 or 4 is ignored.
        if (!IsValidPlayerIndex(playerObj)) return;
        TeleportPlayerClientRpc(playerObj);
    }

    private bool IsValidPlayerIndex(int playerObj)
    {
        return playersManager != null && playersManager.allPlayerScripts != null &&
               playerObj >= 0 && playerObj < playersManager.allPlayerScripts.Length &&
               playersManager.allPlayerScripts[playerObj] != null;
    }

    [ClientRpc]
    public void TeleportPlayerClientRpc(int playerObj)
    {
        if (!IsValidPlayerIndex(playerObj)) return;
        var vfx = Instantiate(teleporterVFX);
        vfx.GetComponent<TeleporterVFXController>().playerID = playerObj;
        Destroy(vfx, 5);

        // The mover has already moved itself in TeleportPlayer, so on its own client it only gets
        // the effect.
        if (playersManager.allPlayerScripts[playerObj] ==
            GameNetworkManager.Instance.localPlayerController) return;

        FindExitPoint();
        _animator.SetTrigger("Activate");
        // The exit yaw is passed so that the remote copy faces the same way as on the mover's
        // client.
        playersManager.allPlayerScripts[playerObj].TeleportPlayer(exitPoint.position, true, exitPoint.eulerAngles.y);
        PlayAudioAtTeleportPositionsServerRpc();
        playersManager.allPlayerScripts[playerObj].isInsideFactory = isEntranceToBuilding;
        for (var i = 0; i < playersManager.allPlayerScripts[playerObj].ItemSlots.Length; i++)
            if (playersManager.allPlayerScripts[playerObj].ItemSlots[i] != null)
                playersManager.allPlayerScripts[playerObj].ItemSlots[i].isInFactory = isEntranceToBuilding;


        // A dead local player who is spectating the mover gets the mover's reverb preset.
        if (GameNetworkManager.Instance.localPlayerController.isPlayerDead &&
            playersManager.allPlayerScripts[playerObj] ==
            GameNetworkManager.Instance.localPlayerController.spectatedPlayerScript)
            SetAudioPreset(playerObj);

        timeAtLastUse = Time.realtimeSinceStartup;
    }

    private void SetAudioPreset(int playerObj)
    {
        if (audioReverbPreset == -1) return;

        FindObjectOfType<AudioReverbPresets>().audioPresets[audioReverbPreset]
            .ChangeAudioReverbForPlayer(StartOfRound.Instance.allPlayerScripts[playerObj]);
        if (entrancePointAudio != null) PlayAudioAtTeleportPositionsServerRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    public void PlayAudioAtTeleportPositionsServerRpc()
    {
        PlayAudioAtTeleportPositionsClientRpc();
    }

    [ClientRpc(Delivery = RpcDelivery.Unreliable)]
    public void PlayAudioAtTeleportPositionsClientRpc()
    {
        // doorAudios needs at least one clip, and only the first clip is ever played.
        entrancePointAudio.PlayOneShot(doorAudios[0]);
        // exitPointAudio is set only by FindExitPoint, which this client may not have run yet.
        FindExitPoint();
        if (exitPointAudio != null) exitPointAudio.PlayOneShot(doorAudios[0]);
    }

    private void OnTriggerEnter(Collider other)
    {
        // TeleportPlayer always acts on the local player, so only the local player's body starts it.
        if (other.CompareTag("Player") && other.GetComponent<PlayerControllerB>() == GameNetworkManager.Instance.localPlayerController)
            TeleportPlayer();
    }
}
