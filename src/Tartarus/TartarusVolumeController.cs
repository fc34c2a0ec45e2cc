/*
 * Reports floor changes to TartarusInteriorController when the local player's collider enters this
 * volume. Other players' bodies are ignored, and nothing happens if currTartarusFloor already
 * equals blockNum.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace Tartarus;

internal class TartarusVolumeController : MonoBehaviour
{
    public int blockNum = 0;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player") || TartarusInteriorController.Instance.currTartarusFloor == blockNum) return;

        if (other.TryGetComponent<PlayerControllerB>(out var component))
            if (component == GameNetworkManager.Instance.localPlayerController)
                TartarusInteriorController.Instance.UpdateTartarusFloor(gameObject);
    }
}
