using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tartarus;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace Tartarus
{
    // We've added a reference to the Assembly-CSharp.dll assembly,
    // which contains the game's code. 
    // Because of that, we are able to access the game's source code, so we can do things like inherit from EnemyAI.
    partial class NormalShadowAI : EnemyAI // This inherits the EnemyAI class.
    {
        // The Conditional on the next line means that the function only exists when the code is compiled in DEBUG mode.
        [Conditional("DEBUG")]
        void LogIfDebugBuild(string text) {
        }

        /// <summary>
        /// Seconds since the last roam point was picked; reset in Start, though the wander search
        /// itself runs through StartSearch.
        /// </summary>
        private float timeSinceNewRandPos;
        /// <summary>
        /// Seconds since the last swing began; ChasingPlayer only swings again once this passes one
        /// second.
        /// </summary>
        private float timeSinceAttacking;
        /// <summary>
        /// Reset when the creature spots a player; the Alert state moves on to Chase once this
        /// passes one second.
        /// </summary>
        private float timeSinceAlerted;
        /// <summary>
        /// The point the agent is steered to while chasing. It is only refreshed when no swing
        /// starts, so during a swing the agent keeps heading to the previous spot.
        /// </summary>
        private Vector3 StalkPos;
        /// <summary>
        /// Makes the death sounds in Update run once instead of on every frame after death.
        /// </summary>
        private bool isDeadAnimationDone;

        [Header("State")]
        public State stateType;
        public enum State
        {
            Wander,
            Attack,
            Chase,
            Alert
        }
        public List<AudioClip> audioClips = new List<AudioClip> { };
        public Transform turnCompass = null;
        public Transform attackArea = null;
        private System.Random enemyRandom = null;
        private Coroutine swingAttackCoroutine;

        [SerializeField] private List<GameObject> possibleDrops = null;

        public ParticleSystem deathParticles;

        public float wanderMoveSpeed;

        public float chaseMoveSpeed;

        public override void Start()
        {
            base.Start();
            LogIfDebugBuild("Example Enemy Spawned");

            creatureAnimator.SetTrigger("startWalk");

            timeSinceNewRandPos = 0f;
            timeSinceAlerted = 0f;
            // Seeding from the map seed plus this enemy's index gives each enemy its own sequence
            // that repeats for the same map.
            enemyRandom = new System.Random(StartOfRound.Instance.randomMapSeed + thisEnemyIndex);
            isDeadAnimationDone = false;
            StartSearch(transform.position);
        }

        public override void Update()
        {
            base.Update();

            // Once dead, the timers stop and the creature no longer turns toward its target.
            if (isEnemyDead)
            {
                if (!isDeadAnimationDone)
                {
                    // For the funky static fuckery
                    LogIfDebugBuild("Stopping enemy voice with janky code.");
                    isDeadAnimationDone = true;
                    StopSfxClientRpc();
                    PlaySoundClientRpc(3);
                }
            }
            else
            {
                timeSinceAttacking += Time.deltaTime;
                timeSinceNewRandPos += Time.deltaTime;
                timeSinceAlerted += Time.deltaTime;

                // Pretty much exactly what Mask Enemy do, but change EnemyAI SmoothLookAt to account for Quarternions in Update.
                if (targetPlayer != null && (stateType == State.Chase || stateType == State.Attack))
                {
                    turnCompass.LookAt(targetPlayer.gameplayCamera.transform.position);
                    // The turn only follows the yaw of turnCompass, so the body stays upright. At
                    // 60 fps it closes 4 * 1/60, about 7%, of the remaining angle each frame.
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0, turnCompass.eulerAngles.y, 0)), 4f * Time.deltaTime);
                }
            }
        }

        public override void DoAIInterval()
        {
            base.DoAIInterval();
            // AI decisions stop once the enemy is dead or every player is dead.
            if (isEnemyDead || StartOfRound.Instance.allPlayersDead)
            {
                return;
            }
            switch (stateType)
            {
                case State.Wander:

                    // Angular speed and speed are set again on every interval because each state
                    // sets its own values.
                    agent.angularSpeed = 50;
                    agent.speed = Plugin.ShadowWanderSpeed.Value;

                    // Check if player is close
                    if (FoundClosestPlayerInRange(25, 1))
                    {
                        LogIfDebugBuild("Start Target Player");
                        StopSearch(currentSearch);
                        DoAnimationClientRpc("alert");
                        PlaySoundClientRpc(0);
                        ChangeSfxClipClientRpc(6);
                        timeSinceAlerted = 0;

                        // The sound, animation and timer changes come before the state switch so
                        // that Alert starts counting from zero.
                        ChangeStateClientRpc(State.Alert);
                    }

                    break;
                case State.Alert:
                    // With speed and turning at zero, the creature stands still for the alert pose
                    // before it chases.
                    agent.angularSpeed = 0;
                    agent.speed = 0;

                    if (timeSinceAlerted > 1) ChangeStateClientRpc(State.Chase);

                    break;
                case State.Chase:
                    // This portion plays after alert plays.
                    agent.angularSpeed = 50;
                    agent.speed = Plugin.ShadowChaseSpeed.Value;

                    // Basic state change flow

                    // If we can no longer see closestPlayer, or could not find closest player.
                    // We continuously target closest player to make sure iron man works.
                    if (!TargetClosestPlayerInAnyCase() || ((Vector3.Distance(transform.position, targetPlayer.transform.position) > 25 && !CheckLineOfSightForPosition(targetPlayer.transform.position))) || (Vector3.Distance(transform.position, targetPlayer.transform.position) > 50))
                    {
                        LogIfDebugBuild("Stop Target Player");
                        StartSearch(transform.position);

                        ChangeStateClientRpc(State.Wander);
                        ChangeSfxClipClientRpc(5);
                        DoAnimationClientRpc("wander");
                    }
                    else
                    {
                        ChasingPlayer();
                    }

                    break;
                case State.Attack:
                    // Prevents enemy from missing pack because actual speed maybe? Man thats so scuffed and comical
                    agent.angularSpeed = 5f;
                    agent.speed = 1;

                    break;
                default:
                    LogIfDebugBuild("This Behavior State doesn't exist!");
                    break;
            }
        }

        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void StopSfxClientRpc()
        {
            creatureVoice.Stop();
        }

        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void ChangeSfxClipClientRpc(int clipNum)
        {
            creatureSFX.clip = audioClips[clipNum];
            creatureSFX.Play();
        }

        bool FoundClosestPlayerInRange(float range, float senseRange)
        {
            // This sets targetPlayer as a side effect, and it can be null when no player is seen.
            TargetClosestPlayer(bufferDistance: 1.5f, requireLineOfSight: true, viewWidth: 70, false, false, checkForLOS: true);
            return targetPlayer != null && Vector3.Distance(this.transform.position, targetPlayer.transform.position) < range;
        }

        bool TargetClosestPlayerInAnyCase()
        {
            // Any controlled, living player closer than 2000 units can become the target. If every
            // such player is farther than that, the method returns false.
            mostOptimalDistance = 2000f;
            targetPlayer = null;
            // Every player slot is checked, as slots need not be contiguous.
            for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                if (!StartOfRound.Instance.allPlayerScripts[i].isPlayerControlled || StartOfRound.Instance.allPlayerScripts[i].isPlayerDead) continue;
                tempDist = Vector3.Distance(this.transform.position, StartOfRound.Instance.allPlayerScripts[i].transform.position);
                if (tempDist < mostOptimalDistance)
                {
                    mostOptimalDistance = tempDist;
                    targetPlayer = StartOfRound.Instance.allPlayerScripts[i];
                }
            }
            // Returns true if target player is found, returns false if targetPlayer is null.
            if (targetPlayer == null) return false;
            return true;
        }

        void ChasingPlayer()
        {
            // Should never happen.
            if (targetPlayer == null || !IsOwner)
            {
                return;
            }

            // Next(0, 1) always returns 0, so the swing depends only on the cooldown and on the
            // target being within 4 units.
            if (enemyRandom.Next(0, 1) == 0 && timeSinceAttacking > 1 && Vector3.Distance(this.transform.position, targetPlayer.transform.position) < 4)
            {
                swingAttackCoroutine = StartCoroutine(SwingAttack());
            }
            else
            {
                // Two units along the creature's own backward direction from the player's
                // position.
                StalkPos = targetPlayer.transform.position - transform.forward * 2;
            }
            SetDestinationToPosition(StalkPos, false);
        }

        IEnumerator SwingAttack()
        {
            // The cooldown restarts as the swing begins, so ChasingPlayer cannot start a second
            // swing while this one is still running.
            timeSinceAttacking = 0;
            ChangeStateClientRpc(State.Attack);
            PlaySoundClientRpc(1);

            yield return new WaitForSeconds(0.5f);
            if (isEnemyDead)
            {
                yield break;
            }
            DoAnimationClientRpc("startAttack");

            // The hit check runs 0.8 seconds after the wind-up sound, about when the slash lands
            // in the animation.
            yield return new WaitForSeconds(0.3f);

            // Swing Attack Hitbox
            SwingAttackHitServerRpc();

            // Chase is only restored if nothing else changed the state during the swing.
            if (stateType != State.Attack)
            {
                yield break;
            }
            ChangeStateClientRpc(State.Chase);
        }

        public override void OnCollideWithPlayer(Collider other)
        {
        }

        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);

            // If theyre already dead just dont do it lol
            if (isEnemyDead)
            {
                return;
            }

            // Health drops by the full force of the hit on every client that receives it, not only
            // on the owner.
            enemyHP -= force;

            PlaySoundClientRpc(2);

            if (IsOwner)
            {
                // Only the owner decides the death and spawns the drop, so the card is created
                // once.
                if (enemyHP <= 0 && !isEnemyDead)
                {
                    DeathServerRpc();

                    // The running swing is stopped, so it sends no hit after death.
                    if (swingAttackCoroutine != null) StopCoroutine(swingAttackCoroutine);
                    if (searchCoroutine != null) StopCoroutine(searchCoroutine);

                    KillEnemyOnOwnerClient();
                }
                else
                {
                    StartCoroutine(TakeDamage());
                }
            }
        }

        public override void KillEnemy(bool destroy = false)
        {
            Plugin.Log.LogError("HAAH FUCK YOU!!");
            base.KillEnemy(destroy);
            
        }


        [ServerRpc]
        public void DeathServerRpc()
        {
            // The card is picked from the whole drop list. An empty list makes the indexing throw.
            int random = UnityEngine.Random.Range(0, possibleDrops.Count);
            GameObject card = GameObject.Instantiate(possibleDrops[random], turnCompass.transform.position, transform.rotation);
            
            if (card != null)
            {
                card.GetComponent<NetworkObject>().Spawn();
                // The rarity is set after Spawn, so this assignment happens only on the server's
                // copy.
                card.GetComponent<TarotCard>().tarotRarity = 4;
            }
            DeathClientRpc();
        }

        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void DeathClientRpc()
        {
            StartCoroutine(DeathCoroutine());
        }

        public IEnumerator DeathCoroutine()
        {
            //plays sound
            creatureVoice.PlayOneShot(audioClips[3]);
            creatureSFX.Stop();

            deathParticles.Play();
            List<Material> materialList = new List<Material>();
            float duration = 0;

            // Calling renderer.materials makes per-renderer copies, so dissolving this enemy
            // leaves other enemies with the same material untouched.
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

                // Dividing by 3 makes the dissolve take about three seconds whatever the frame
                // rate.
                duration += Time.deltaTime / 3;

                yield return null;
            }

            // Sets the final value exactly, since the loop stops just short of 1.
            foreach (Material material in materialList)
            {
                material.SetFloat("_DissolveAmount", 1);

            }
        }

        IEnumerator TakeDamage() // <- This is an example of a Coroutine that we want to run, but don't have to be finished before running again. It is treated like its own 'thread'.
        {
            DoAnimationClientRpc("takeDamage");

            yield return new WaitForSeconds(1f);

            // A wandering enemy goes back to its walk; any other state returns to the alert pose.
            if (stateType == State.Wander)
                DoAnimationClientRpc("stopChase");
            else
                DoAnimationClientRpc("alert");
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
            creatureVoice.PlayOneShot(audioClips[index]);
        }

        // We must send a ServerRpc so the server will send a ClientRpc.

        [ServerRpc]
        public void SwingAttackHitServerRpc()
        {
            // We are running this on the server, so now we will send a messsage to every client client, telling them to damage the player who collided on their screen.
            DamagePlayerClientRpc();
        }

        // RPC tells every instance of the game to do something. For this example, we will do a normal hit detection. Except, only on your screen.
        // That's it. That's all RPCs do. It's a normal function, except it's called on every client.
        // Remember, the server cannot see the RPC function on the client's side, just like the client cannot see the function on the server's side? Well, that's what this solves.
        [ClientRpc]
        public void DamagePlayerClientRpc()
        {
            // We only damage a player with this RPC if the player is the owner of this client.

            int layerMask = 8;

            // lossyScale is used as the half-extents, so the box is twice the attack area's world
            // scale. The box is axis-aligned and ignores the creature's rotation.
            Collider[] hitColliders = Physics.OverlapBox(attackArea.position, attackArea.lossyScale, Quaternion.identity, layerMask, QueryTriggerInteraction.Ignore);

            if (hitColliders.Length != 0)
            {
                // Only the server sends the hit sound, so it plays once for everyone.
                if (IsServer) PlaySoundClientRpc(4);

                foreach (Collider player in hitColliders)
                {
                    // Each client only damages its own player, so every hit is applied once, by
                    // that player's own client.
                    if (player.GetComponent<PlayerControllerB>() != GameNetworkManager.Instance.localPlayerController)
                    {
                        continue;
                    }
                    player.GetComponent<PlayerControllerB>().DamagePlayer(Plugin.ShadowSlashDamage.Value, true, true, CauseOfDeath.Mauling);
                }
            }
        }
    }
}
