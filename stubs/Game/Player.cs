// Stand-in for the game's player and item classes that the plugin calls: PlayerControllerB,
// DeadBodyInfo and GrabbableObject.
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public int health = 100;
        public bool isPlayerDead;
        public bool isPlayerControlled;
        public bool isInsideFactory;
        public bool isInElevator;
        public bool isCrouching;
        public DeadBodyInfo deadBody;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public GrabbableObject currentlyHeldObjectServer;
        public PlayerControllerB spectatedPlayerScript;
        public Camera gameplayCamera;
        public Transform thisPlayerBody;
        public ulong playerClientId;
        public ulong actualClientId;
        public Vector3 externalForceAutoFade;
        public AudioReverbTrigger currentAudioTrigger;

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f, bool allowInteractTrigger = false, bool enableController = true)
        {
            transform.position = pos;
            if (withRotation) thisPlayerBody.eulerAngles = new Vector3(thisPlayerBody.eulerAngles.x, rot, thisPlayerBody.eulerAngles.z);
        }

        /// <summary>Lowers health; at 0 the player dies and the force flings the body.</summary>
        public void DamagePlayer(int damageNumber, bool hasDamageSFX = true, bool callRPC = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, bool fallDamage = false, Vector3 force = default)
        {
            // In the game this also returns unless the player is the local owner; here any caller
            // damages any player.
            if (isPlayerDead) return;
            health = Math.Max(health - damageNumber, 0);
            if (health == 0) KillPlayer(force, true, causeOfDeath, deathAnimation);
        }

        /// <summary>Kills the player, leaving a body with its parts where the player was.</summary>
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, Vector3 positionOffset = default)
        {
            if (isPlayerDead) return;
            isPlayerDead = true;
            isPlayerControlled = false;
            health = 0;
            if (spawnBody)
            {
                var body = new GameObject("PlayerBody");
                body.transform.position = transform.position + positionOffset;
                deadBody = body.AddComponent<DeadBodyInfo>();
                deadBody.bodyParts = Enumerable.Range(0, 11).Select(i =>
                {
                    var part = new GameObject("BodyPart" + i);
                    part.transform.parent = body.transform;
                    part.transform.position = body.transform.position;
                    var rigidbody = part.AddComponent<Rigidbody>();
                    rigidbody.velocity = bodyVelocity;
                    return rigidbody;
                }).ToArray();
            }
            StartOfRound.Instance.allPlayersDead = StartOfRound.Instance.allPlayerScripts.All(p => p.isPlayerDead);
        }
    }
}

public class DeadBodyInfo : MonoBehaviour
{
    public Rigidbody[] bodyParts;
    public Transform attachedTo;
    public Rigidbody attachedLimb;
    public bool matchPositionExactly;

    /// <summary>Keeps the attached limb on the point it is attached to.</summary>
    void LateUpdate()
    {
        if (matchPositionExactly && attachedTo != null && attachedLimb != null)
            transform.position += attachedTo.position - attachedLimb.transform.position;
    }
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool hasBeenHeld;
    public bool isHeld;
    public bool isInFactory;
    public GameNetcodeStuff.PlayerControllerB playerHeldBy;
    public Vector3 targetFloorPosition;

    public virtual void Start() => targetFloorPosition = transform.position;

    /// <summary>An item nobody holds lies at its target floor position.</summary>
    public virtual void Update()
    {
        // An item that is not held is snapped to its target floor position every frame here; in
        // the game it falls there over time.
        if (!isHeld) transform.position = targetFloorPosition;
    }

    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;

    /// <summary>Takes the item out of the holder's hands and destroys it.</summary>
    public void DestroyObjectInHand(GameNetcodeStuff.PlayerControllerB playerHolding)
    {
        for (int i = 0; i < playerHolding.ItemSlots.Length; i++)
            if (playerHolding.ItemSlots[i] == this) playerHolding.ItemSlots[i] = null;
        if (playerHolding.currentlyHeldObjectServer == this) playerHolding.currentlyHeldObjectServer = null;
        isHeld = false;
        playerHeldBy = null;
        Destroy(gameObject);
    }
}
