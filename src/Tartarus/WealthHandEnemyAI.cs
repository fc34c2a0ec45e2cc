/*
 * A networked enemy that wanders until a player comes close, stops to face that player, then flees
 * to the navigation node farthest from the closest player it has seen. Once it has fled long
 * enough and far enough, it goes back to wandering. DoAIInterval runs the three-state machine and
 * sends state, animation and sound changes to every client through ClientRpcs. Update runs, on the
 * owning client only, the multi-frame farthest-node search that DoAIInterval asks for by setting a
 * flag, and hands the result back through a field. When hits bring its health to zero, the owner
 * asks the server to spawn a reward (a tarot card or a random item from the drop list), and all
 * clients play a dissolve death effect.
 */
using BepInEx.Logging;

using GameNetcodeStuff;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Unity.Netcode;

using UnityEngine;

namespace Tartarus
{
    partial class WealthHandEnemyAI : EnemyAI
    {

        /// <summary>
        /// In Wander the AI search moves it, in Alert it stands still turning toward its target,
        /// and in Run it moves to nodes away from the closest seen player.
        /// </summary>
        public enum State
        {
            Wander,
            Run,
            Alert
        }

        #region Variables
        /// <summary>
        /// Reward prefabs used when the tarot roll fails, with one picked uniformly; DeathServerRpc
        /// expects each to carry NetworkObject and TarotCard components.
        /// </summary>
        [SerializeField] private List<GameObject> possibleDrops;

        [SerializeField] private GameObject worldTarot;

        public ParticleSystem deathParticles;

        public float wanderMoveSpeed;
        public float chaseMoveSpeed;

        private float timeSinceNewRandPos;

        private Vector3 StalkPos;

        private bool isDeadAnimationDone;

        /// <summary>
        /// Set by the Run state when no node is ready; Update keeps advancing the search each frame
        /// on the owner until gotFarthestNodeAsync reports completion, then clears it.
        /// </summary>
        private bool gettingFarthestNodeFromPlayerAsync;

        /// <summary>
        /// Hands Update's search result to DoAIInterval; Run consumes it by nulling it, so each
        /// node is used once.
        /// </summary>
        private Transform farthestNodeFromTargetPlayer;

        /// <summary>
        /// Counts seconds since the closest seen player last changed; Run only gives up the flight
        /// once this passes 5.
        /// </summary>
        private float avoidPlayersTimer;
        private float fearTimer;

        private float timeSinceAlert;

        /// <summary>
        /// The player being fled from; it is replaced only when another player is nearer to the
        /// eye, or when none is held.
        /// </summary>
        private PlayerControllerB closestSeenPlayer;

        [Header("State")]
        public State stateType;
        private float timeSinceAttacking;
        /// <summary>
        /// Reset when Alert begins; Alert lasts until this passes 0.7 seconds.
        /// </summary>
        private float timeSinceAlerted;
        public List<AudioClip> audioClips = new List<AudioClip>();
        public Transform turnCompass = null;
        public Transform attackArea = null;
        private System.Random enemyRandom = null;

        #endregion

        #region Debug Logging

        [Conditional("DEBUG")]
        private void LogIfDebugBuild(string text)
        {
        }

        #endregion

        public override void Start()
        {
            base.Start();
            LogIfDebugBuild("Example Enemy Spawned");

            this.creatureAnimator.SetTrigger("startWalk");
            timeSinceNewRandPos = 0;
            timeSinceAlerted = 0;
            // Seeded from the map seed plus this enemy's index, so each instance gets its own but
            // repeatable sequence.
            enemyRandom = new System.Random(StartOfRound.Instance.randomMapSeed + thisEnemyIndex);
            this.isDeadAnimationDone = false;
            // Wander only sets the speed, so this search is what moves the enemy while it wanders.
            this.StartSearch(transform.position);
        }

        public override void Update()
        {
            base.Update();

            if (isEnemyDead)
            {
                if (!this.isDeadAnimationDone)
                {
                    isDeadAnimationDone = true;
                }
                return;
            }

            if (this.IsOwner && this.gettingFarthestNodeFromPlayerAsync && closestSeenPlayer != null)
            {
                int iterationSize = timeSinceAlert < 0.5f ? 30 : 10;

                Transform farthestNodeAsync = ChooseFarthestNodeFromPosition(closestSeenPlayer.transform.position, true, 0, true, iterationSize);

                // Until the search finishes, returning here also holds every timer below for that
                // frame.
                if (!gotFarthestNodeAsync)
                {
                    return;
                }
                this.farthestNodeFromTargetPlayer = farthestNodeAsync;
                this.gettingFarthestNodeFromPlayerAsync = false;
            }

            timeSinceAttacking += Time.deltaTime;
            timeSinceNewRandPos += Time.deltaTime;
            timeSinceAlerted += Time.deltaTime;
            avoidPlayersTimer += Time.deltaTime;
        }

        public override void DoAIInterval()
        {
            base.DoAIInterval();
            if (this.isEnemyDead || StartOfRound.Instance.allPlayersDead)
            {
                return;
            }

            switch (stateType)
            {
                case State.Wander:
                    // Wandering
                    agent.speed = Plugin.WealthHandWanderSpeed.Value;

                    // Gives the closest player who is within 25 units of this transform, or null.
                    PlayerControllerB player = FoundClosestPlayerInRange(25, 1);

                    if (player != null)
                    {
                        // Example: if the held player is 12 units from the eye and a different
                        // player is 8 units away, the new one is taken and the flee timer
                        // restarts.
                        if (this.closestSeenPlayer == null || (player != this.closestSeenPlayer && Vector3.Distance(eye.position, player.transform.position) < Vector3.Distance(eye.position, closestSeenPlayer.transform.position)))
                        {
                            closestSeenPlayer = player;
                            avoidPlayersTimer = 0f;

                            // The new owner's client then runs the AI and the node search in
                            // Update.
                            ChangeOwnershipOfEnemy(closestSeenPlayer.actualClientId);
                        }

                        LogIfDebugBuild("Start Target Player");
                        // Stopping the wander search keeps the agent from being sent elsewhere
                        // while it stands alert.
                        StopSearch(currentSearch, true);
                        DoAnimationClientRpc("alert");
                        PlaySoundClientRpc(0);
                        timeSinceAlerted = 0;

                        // Sent as a ClientRpc so every client, the host included, switches state
                        // together.
                        ChangeStateClientRpc(State.Alert);
                    }
                    break;
                case State.Alert:

                    agent.speed = 0f;

                    if (targetPlayer != null)
                    {
                        turnCompass.LookAt(targetPlayer.gameplayCamera.transform.position);
                        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0f, turnCompass.eulerAngles.y, 0f)), 4f * Time.deltaTime);
                    }

                    if (timeSinceAlerted > 0.7f) ChangeStateClientRpc(State.Run);
                    break;
                case State.Run:

                    agent.speed = Plugin.WealthHandFleeSpeed.Value;

                    PlayerControllerB player2 = FoundClosestPlayerInRange(25, 1);

                    if (player2 != null)
                    {
                        if (this.closestSeenPlayer == null || (player2 != this.closestSeenPlayer && Vector3.Distance(eye.position, player2.transform.position) < Vector3.Distance(eye.position, closestSeenPlayer.transform.position)))
                        {
                            closestSeenPlayer = player2;
                            avoidPlayersTimer = 0f;

                            ChangeOwnershipOfEnemy(closestSeenPlayer.actualClientId);
                        }
                    }

                    // No node is ready yet, so request one and keep fleeing toward the previous
                    // destination until a later interval.
                    if (this.farthestNodeFromTargetPlayer == null)
                    {
                        this.gettingFarthestNodeFromPlayerAsync = true;
                        break;
                    }

                    Transform farthestNodeFromTargetPlayer = this.farthestNodeFromTargetPlayer;
                    // Clearing it makes the next interval start a new search, so the flight target
                    // follows the player as they move.
                    this.farthestNodeFromTargetPlayer = null;
                    // Example: with the timer at 6 seconds and the player 12 units away, it
                    // returns to wandering; at 4 seconds it keeps fleeing.
                    if (this.avoidPlayersTimer > 5f && Vector3.Distance(eye.position, closestSeenPlayer.transform.position) > 10)
                    {
                        LogIfDebugBuild("Stop Target Player");
                        closestSeenPlayer = null;
                        StartSearch(transform.position);
                        ChangeStateClientRpc(State.Wander);
                        DoAnimationClientRpc("wander");
                    }
                    else if (farthestNodeFromTargetPlayer != null)
                    {
                        this.targetNode = farthestNodeFromTargetPlayer;
                        this.SetDestinationToPosition(this.targetNode.position);
                    }
                    break;
                default:
                    LogIfDebugBuild("This Behavior State doesn't exist!");
                    break;
            }
        }

        private PlayerControllerB FoundClosestPlayerInRange(float range, float senseRange)
        {
            // Relies on the inherited targetPlayer field set by this call, and only accepts it
            // inside range.
            TargetClosestPlayer(1.5f);

            if (targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) < range)
            {
                return targetPlayer;
            }

            return null;
        }

        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);

            if (isEnemyDead)
            {
                return;
            }

            // Health drops by the full hit force after the base class has handled the hit.
            enemyHP -= force;
            PlaySoundClientRpc(2);

            // Only the owner decides on death, so the reward spawn and kill happen once and not on
            // every client.
            if (this.IsOwner) 
            {
                if (enemyHP <= 0 && !isEnemyDead)
                {
                    // Spawning networked objects happens on the server, so the drop is requested
                    // here before the local kill.
                    DeathServerRpc();

                    if (searchCoroutine != null) StopCoroutine(searchCoroutine);

                    KillEnemyOnOwnerClient();
                }
            }
        }

        [ServerRpc]
        public void DeathServerRpc()
        {
            // Range's upper bound is exclusive, so rand2 is 1 to 100; a setting of 100 always
            // gives a tarot, 0 never.
            int rand2 = UnityEngine.Random.Range(1, 101);

            if (rand2 <= Plugin.WorldTarotSpawnChance.Value)
            {
                GameObject tarotCard = Instantiate(worldTarot, turnCompass.transform.position, transform.rotation);

                if (tarotCard != null)
                {
                    tarotCard.GetComponent<NetworkObject>().Spawn(false);
                    // A tarot drop gets a fixed rarity of 20, while other drops take the
                    // configured reward rarity.
                    tarotCard.GetComponent<TarotCard>().tarotRarity = 20;
                }
            
            }
            else
            {
                // The exclusive upper bound makes the index run from 0 to Count − 1.
                int rand = UnityEngine.Random.Range(0, possibleDrops.Count);
                GameObject EquipDrop = Instantiate(possibleDrops[rand], turnCompass.transform.position, transform.rotation);

                if (EquipDrop != null)
                {
                    EquipDrop.GetComponent<NetworkObject>().Spawn(false);
                    EquipDrop.GetComponent<TarotCard>().tarotRarity = Plugin.WealthHandRewardRarity.Value;
                }
            }

            DeathClientRpc();
        }

        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void DeathClientRpc()
        {
            StartCoroutine(DeathCoroutine());
        }

        /// <summary>
        /// Plays the death sound and particles, then dissolves every body material over about three
        /// seconds.
        /// </summary>
        public IEnumerator DeathCoroutine()
        {
            creatureVoice.PlayOneShot(audioClips[1]);
            creatureSFX.Stop();
            this.deathParticles.Play();

            // Collects the materials of all skinned renderers once, so each frame only updates the
            // shader value.
            List<Material> materialList = new List<Material>();
            float duration = 0;

            foreach (SkinnedMeshRenderer renderer in skinnedMeshRenderers)
            {
                foreach (Material material in renderer.materials)
                {
                    materialList.Add(material);
                }
            }

            while (duration < 1)
            {
                foreach (Material material in materialList)
                {
                    material.SetFloat("_DissolveAmount", duration);
                }

                // duration rises by a third of the frame time, so at 60 fps reaching 1 takes about
                // 180 frames.
                duration += Time.deltaTime / 3;
                yield return null;
            }

            // The loop exits before writing a value of 1 or more, so the fully dissolved value is
            // set here.
            foreach (Material material in materialList)
            {
                material.SetFloat("_DissolveAmount", 1);
            }
        }

        [ClientRpc]
        public void ChangeStateClientRpc(State state)
        {
            stateType = state;
        }

        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void DoAnimationClientRpc(string animationName)
        {
            LogIfDebugBuild("Animation: " + animationName);
            
            creatureAnimator.SetTrigger(animationName);
        }
        
        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void PlaySoundClientRpc(int index)
        {
            // This class uses clip 0 for the alert, clip 1 for death and clip 2 for hits.
            creatureVoice.PlayOneShot(audioClips[index]);
        }

    }
}
