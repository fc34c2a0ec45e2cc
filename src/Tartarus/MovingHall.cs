/*
 * Runs a networked hall that opens when a player or enemy enters its trigger and closes once all
 * have left. At start the server picks a moving or rotating mode at random and sends it to every
 * client. The server counts tagged colliders inside the trigger, and each open or close goes from
 * the server through a ClientRpc that plays an animation and a sound on all peers. That ClientRpc
 * also sets isOpen, which stops the server from sending the same change twice.
 */
using UnityEngine;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine.AI;
using System;

namespace Tartarus
{
    public class MovingHall : NetworkBehaviour
    {
        /// <summary>
        /// Selects the animation pair: Rotating uses RotateOut and RotateIn, Moving uses MoveOut
        /// and MoveIn.
        /// </summary>
        public enum State
        {
            Rotating, Moving
        }

        [Header("State")]
        public State stateType;

        [SerializeField]
        private Animator animator;

        private AudioSource audioSource;
        public AudioClip rotateInSound;
        public AudioClip rotateOutSound;

        /// <summary>
        /// Counts Player- or Enemy-tagged colliders now inside the trigger, so one object with two
        /// such colliders adds two.
        /// </summary>
        public int inTriggerCount = 0;
        /// <summary>
        /// Set true by the Out ClientRpcs and false by the In ones, and UpdateCount checks it
        /// before asking for a change.
        /// </summary>
        private bool isOpen = false;

        // Start is called before the first frame update
        void Start()
        {
            // Replaces any Animator assigned in the Inspector with the one on this GameObject.
            animator = GetComponent<Animator>();
            audioSource = GetComponent<AudioSource>();

            // Every peer's Start sends this request, and each one that reaches the server picks a
            // new random mode and broadcasts it.
            ChooseRandomStateServerRpc();
        }

        [ServerRpc(RequireOwnership = false)]
        private void ChooseRandomStateServerRpc()
        {
            // This guard, repeated in each RPC, does nothing while networking is not running.
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            // The integer Range excludes its upper bound, so choice is 0 or 1: 0 selects Moving
            // and 1 selects Rotating, with even odds.
            int choice = UnityEngine.Random.Range(0, 2);
        
            if (choice == 0) { ChooseMovingStateClientRpc(); }
            else ChooseRotatingStateClientRpc();
        }

        [ClientRpc]
        private void ChooseMovingStateClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            stateType = State.Moving;
            animator.SetTrigger("MoveIn");
        }

        [ClientRpc]
        private void ChooseRotatingStateClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            stateType = State.Rotating;
            animator.SetTrigger("RotateIn");
        }

        [ServerRpc(RequireOwnership = false)]
        private void MoveHallInServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            // The server relays to all clients so that animation, sound and isOpen change together
            // on every peer.
            MoveHallInClientRpc();
        }

        [ClientRpc]
        private void MoveHallInClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            animator.SetTrigger("MoveIn");
            audioSource.PlayOneShot(rotateInSound);
            isOpen = false;
        }

        [ServerRpc(RequireOwnership = false)]
        private void MoveHallOutServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }
            MoveHallOutClientRpc();
        }

        [ClientRpc]
        private void MoveHallOutClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            animator.SetTrigger("MoveOut");
            audioSource.PlayOneShot(rotateOutSound);
            isOpen = true;
        }

        [ServerRpc(RequireOwnership = false)]
        private void RotateHallInServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            RotateHallInClientRpc();
        }

        [ClientRpc]
        private void RotateHallInClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            animator.SetTrigger("RotateIn");
            audioSource.PlayOneShot(rotateInSound);
            isOpen = false;
        }

        [ServerRpc(RequireOwnership = false)]
        private void RotateHallOutServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            RotateHallOutClientRpc();
        }

        [ClientRpc]
        private void RotateHallOutClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening) { return; }

            animator.SetTrigger("RotateOut");
            audioSource.PlayOneShot(rotateOutSound);
            isOpen = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Colliders with any other tag pass through without changing the count.
            if(other.CompareTag("Player") || other.CompareTag("Enemy"))
            {
                UpdateCount(1);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player") || other.CompareTag("Enemy"))
            {
                UpdateCount(-1);
            }
        }

        private void UpdateCount(int update)
        {
            // Enter and exit are counted on every peer, but only the server sends the open or
            // close request, so each change is broadcast once.
            inTriggerCount += update;
            if (!IsServer) return;

            // Example: a first entrant takes the count from 0 to 1 and opens a closed hall, a
            // second makes it 2 and does nothing, and the hall closes only when the count returns
            // to 0.
            if (inTriggerCount == 1 && !isOpen) TriggerOut();
            else if (inTriggerCount == 0 && isOpen) TriggerIn();
        }

        private void TriggerOut()
        {
            // Any mode other than Rotating uses the Move animations.
            if (stateType == State.Rotating) RotateHallOutServerRpc();
            else MoveHallOutServerRpc();
        }

        private void TriggerIn()
        {
            if (stateType == State.Rotating) RotateHallInServerRpc();
            else MoveHallInServerRpc();
        }
    }
}
