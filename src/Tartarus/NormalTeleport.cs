/*
 * Moves only this client's own player to the position of a transform assigned in the inspector.
 */
using Tartarus;
using UnityEngine;

namespace Tartarus
{
    public class NormalTeleport : MonoBehaviour
    {
        [SerializeField] private Transform? telePoint = null;

        public void Teleport()
        {
            // The ! only silences the nullable warning, so an unassigned telePoint throws here.
            GameNetworkManager.Instance.localPlayerController.TeleportPlayer(telePoint!.position, false, 0f, false, true);
        }
    }
}
