/*
 * Drives a networked enemy that wanders until it finds a player, then stalks the nearest one and
 * switches between a close melee swing and a ranged volley from two guns. DoAIInterval moves it
 * through the State values, and state changes, animations and sounds reach every client through
 * ClientRpcs. Damage checks start from ServerRpcs and are applied by each client only to its own
 * local player. Update runs every frame to advance the timers that gate attacks and ammo refills,
 * and to turn toward the target. Shots chain one after another until the bullet count runs out,
 * and the count's parity picks the left or right gun. On death the materials dissolve and the
 * server spawns a reward item whose scrap value is set on every client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;

namespace Tartarus
{
    partial class ReaperEnemyAI : EnemyAI
    {
        #region Members
        public GrabbableObject reaperEyePrefab;
#pragma warning disable 0649
        public Transform turnCompass = null;
        public Transform attackArea = null;
        public Transform leftGunAttackPoint;
        public Transform rightGunAttackPoint;
        public ParticleSystem leftGunFlare;
        public ParticleSystem rightGunFlare;
        public ParticleSystem deathParticles;
        public ParticleSystem redAuraParticles;
        public LayerMask bulletLayerMask;
        private float timeSinceHittingLocalPlayer;
        private float timeSinceNewRandPos;
        private float timeSinceShooting;
        private float timeSinceSwinging;
        private float timeSinceAttacking;
        public float searchMoveSpeed;
        public float stalkMoveSpeed;
        public float timeBeforeShooting;
        public float timeBeforePlayingShootSound;
        public float timeBetweenShots;
        /// <summary>
        /// Shots left in the current volley. It is reset from Plugin.ReaperMaxBullets at Start,
        /// when a volley ends, and after a quiet spell in Update. After each decrement its parity
        /// picks the gun: odd uses the right gun, even the left.
        /// </summary>
        public float bullets = 6;
        public float bulletAimOffsetY;
        public float bulletAimCrouchOffsetY;
        public float swingDistance;
        private Vector3 positionRandomness;
        /// <summary>
        /// Destination used while stalking or swinging. It keeps its last value when
        /// StickingInFrontOfPlayer starts a gun attack instead of computing a new one.
        /// </summary>
        private Vector3 StalkPos;
        /// <summary>
        /// Seeded in Start, so the one-in-three gun attack roll follows the map seed.
        /// </summary>
        private System.Random enemyRandom = null!;
        /// <summary>
        /// Holds the volley's current wait. ShootAttackHitServerRpc replaces it with each chained
        /// delay, so HitEnemy stops whichever step is pending.
        /// </summary>
        private Coroutine gunAttackCoroutine;
        private Coroutine swingAttackCoroutine;
        private Vector3 tempVelocity;
        private bool isDeadAnimationDone;
        public TrailRenderer bulletLeft;
        public TrailRenderer bulletRight;
        public List<AudioClip> audioClips = new List<AudioClip>();

        /// <summary>
        /// Current behaviour. It is written only through ChangeStateClientRpc, so every client
        /// holds the same value, and Update reads it to decide whether to turn.
        /// </summary>
        [Header("State")] 
        public State stateType;
        public enum State
        {
            SearchingForPlayer,
            StickingInFrontOfPlayer,
            SwingAttackInProgress,
            GunAttackInProgress
        }
#pragma warning restore 0649
        /// <summary>
        /// Calls to this method are removed from builds that lack the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private void LogIfDebugBuild(string text)
        {
        }
        #endregion
        #region Frame Updates
        public override void Start()
        {
            base.Start();
            LogIfDebugBuild("Example Enemy Spawned");
            timeSinceHittingLocalPlayer = 0;
            creatureAnimator.SetTrigger("startWalk");
            timeSinceNewRandPos = 0;
            positionRandomness = new Vector3(0, 0, 0);
            // Adding thisEnemyIndex gives each enemy on the same map its own sequence.
            enemyRandom = new System.Random(StartOfRound.Instance.randomMapSeed + thisEnemyIndex);
            isDeadAnimationDone = false;
            currentBehaviourStateIndex = 0;

            // We make the enemy start searching. This will make it start to move if nothing else is happening.
            StartSearch(transform.position);
            // The configured maximum replaces the inspector default of 6.
            bullets = Plugin.ReaperMaxBullets.Value;
        }
        public override void Update()
        {
            base.Update();
            if (isEnemyDead)
            {
                // For some weird reason I can't get an RPC to get called from HitEnemy() (works on other methods), so we do this workaround. We just want the enemy to stop playing the publicly viewable screaming sound.
                if (!isDeadAnimationDone)
                {
                    LogIfDebugBuild("Stopping enemy voice with janky code.");
                    isDeadAnimationDone = true;
                    creatureVoice.Stop();
                    // Still play the sounds locally since we're dead and the game won't do it for us.
                    creatureVoice.PlayOneShot(dieSFX);
                }
                // A dead enemy skips the timers, turning and ammo refill below.
                return;
            }
            timeSinceAttacking += Time.deltaTime;
            timeSinceShooting += Time.deltaTime;
            timeSinceSwinging += Time.deltaTime;
            timeSinceHittingLocalPlayer += Time.deltaTime;
            timeSinceNewRandPos += Time.deltaTime;
            if (targetPlayer != null)
            {
                // Turning toward the target happens in every state except SearchingForPlayer.
                if (stateType == State.StickingInFrontOfPlayer || stateType == State.SwingAttackInProgress || stateType == State.GunAttackInProgress)
                {
                    turnCompass.LookAt(targetPlayer.gameplayCamera.transform.position);
                    // Only the compass yaw is used, so the body stays upright. The 4 *
                    // Time.deltaTime factor turns it about 7 percent of the remaining angle per
                    // frame at 60 fps.
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0, turnCompass.eulerAngles.y, 0)), 4 * Time.deltaTime);
                }
            }
            // While stunned, the speed is zeroed on every frame.
            if (stunNormalizedTimer > 0)
            {
                agent.speed = 0;
            }
            
            // Ammo refills only while stalking, once 5 s have passed since the last volley began
            // and 2 s since any attack began. GunAttack resets both timers, and SwingAttack resets
            // timeSinceAttacking.
            if (timeSinceShooting > 5 && timeSinceAttacking > 2 && stateType == State.StickingInFrontOfPlayer)
            {
                bullets = Plugin.ReaperMaxBullets.Value;
            }
        }
        #endregion
        #region Updates

        /// <summary>
        /// Runs the state machine at the AI interval. SearchingForPlayer switches to stalking when
        /// FoundClosestPlayerInRange succeeds. StickingInFrontOfPlayer drops back to searching,
        /// starts a swing when the target is inside swingDistance, or keeps stalking. The two
        /// attack states only pin the speed while their coroutines run, and those coroutines hand
        /// control back by changing the state.
        /// </summary>
        public override void DoAIInterval()
        {
            base.DoAIInterval();
            if (isEnemyDead || StartOfRound.Instance.allPlayersDead)
            {
                return;
            }
            switch (stateType)
            {
                case State.SearchingForPlayer:
                    agent.speed = Plugin.ReaperWanderSpeed.Value;
                    // Inside this if statement will return true if the target is in range
                    if (FoundClosestPlayerInRange(25, 7))
                    {
                        StopSearch(currentSearch);
                        
                        // Change our state in the server.
                        ChangeStateClientRpc(State.StickingInFrontOfPlayer);
                        DoAnimationClientRpc("startWalk");
                    }
                    break;
                case State.StickingInFrontOfPlayer:
                    agent.speed = Plugin.ReaperStalkingSpeed.Value;
                    // Searching resumes when no living controlled player is left, or when the
                    // nearest one is more than 20 units away and also out of sight. A player 25
                    // units away who can still be seen keeps being stalked.
                    if (!TargetClosestPlayerInAnyCase() || (Vector3.Distance(transform.position, targetPlayer.transform.position) > 20 && !CheckLineOfSightForPosition(targetPlayer.transform.position)))
                    {
                        StartSearch(transform.position);
                        ChangeStateClientRpc(State.SearchingForPlayer);
                        DoAnimationClientRpc("startWalk");
                    }
                    else if (Vector3.Distance(transform.position, targetPlayer.transform.position) < swingDistance)
                    {
                        // The coroutine is started before the state changes. It only compares
                        // against SwingAttackInProgress after its waits, so the state is set by
                        // then.
                        swingAttackCoroutine = StartCoroutine(SwingAttack());
                        ChangeStateClientRpc(State.SwingAttackInProgress);
                    }
                    else
                    {
                        StickingInFrontOfPlayer();
                    }
                    break;
                case State.GunAttackInProgress:
                    // During a volley the agent creeps at speed 1, and during a swing it stands
                    // still.
                    agent.speed = 1;
                    break;
                case State.SwingAttackInProgress:
                    agent.speed = 0;
                    break;
                default:
                    LogIfDebugBuild("This Behavior State doesn't exist!");
                    break;
            }
        }
        #endregion
        #region Functions
        /// <summary>
        /// Returns whether a target was found close enough. TargetClosestPlayer first requires line
        /// of sight, with range as the limit. If that leaves no target, it is called again without
        /// the sight requirement and the limit shrinks to senseRange. With the 25 and 7 passed from
        /// DoAIInterval, a visible player 20 units away qualifies, while an unseen one must be
        /// within 7.
        /// </summary>
        bool FoundClosestPlayerInRange(float range, float senseRange)
        {
            TargetClosestPlayer(bufferDistance: 1.5f, requireLineOfSight: true);
            if (targetPlayer == null)
            {
                // Couldn't see a player, so we check if a player is nearby with a smaller range
                TargetClosestPlayer(bufferDistance: 1.5f, requireLineOfSight: false);
                range = senseRange;
            }
            return targetPlayer != null && Vector3.Distance(transform.position, targetPlayer.transform.position) < range;
        }
        /// <summary>
        /// Picks the nearest controlled, living player by straight distance, ignoring line of
        /// sight, and reports whether one was found. Because mostOptimalDistance starts at 2000, a
        /// player 2000 or more units away is never picked.
        /// </summary>
        bool TargetClosestPlayerInAnyCase()
        {
            mostOptimalDistance = 2000f;
            targetPlayer = null;
            // Every player slot is checked, as slots need not be contiguous. Uncontrolled and
            // dead players are skipped.
            for (int i = 0; i < StartOfRound.Instance.allPlayerScripts.Length; i++)
            {
                if (!StartOfRound.Instance.allPlayerScripts[i].isPlayerControlled || StartOfRound.Instance.allPlayerScripts[i].isPlayerDead) continue;
                tempDist = Vector3.Distance(transform.position, StartOfRound.Instance.allPlayerScripts[i].transform.position);
                if (tempDist < mostOptimalDistance)
                {
                    mostOptimalDistance = tempDist;
                    targetPlayer = StartOfRound.Instance.allPlayerScripts[i];
                }
            }
            return targetPlayer != null;
        }

        /// <summary>
        /// Runs only on the owner. A gun attack starts when Next(0, 3) returns 0 (one chance in
        /// three per interval), at least 3 s have passed since the last volley and 1 s since any
        /// attack, and the target is more than 10 units away. Otherwise the destination becomes a
        /// point 3 units short of the player along the enemy's facing.
        /// </summary>
        void StickingInFrontOfPlayer()
        {
            if (targetPlayer == null || !IsOwner)
            {
                return;
            }
            if (enemyRandom.Next(0, 3) == 0 && timeSinceShooting > 3 && timeSinceAttacking > 1 && Vector3.Distance(transform.position, targetPlayer.transform.position) > 10)
            {
                gunAttackCoroutine = StartCoroutine(GunAttack());
            }
            else
            {
                // For example, with the enemy facing +z and the player at (0, 0, 10), StalkPos is
                // (0, 0, 7).
                StalkPos = targetPlayer.transform.position - transform.forward * 3f;
            }
            SetDestinationToPosition(StalkPos);
        }
        #endregion
        #region Coroutines

        /// <summary>
        /// Melee timeline: close to 1 unit short of the player, wait 0.5 s, trigger the swing
        /// animation and sound, wait 1 s, then ask the server to resolve the hit, about 1.5 s in
        /// all. A death during either wait ends it early.
        /// </summary>
        private IEnumerator SwingAttack()
        {
            timeSinceAttacking = 0;
            timeSinceSwinging = 0;
            StalkPos = targetPlayer.transform.position - transform.forward * 1f;
            SetDestinationToPosition(StalkPos);
            yield return new WaitForSeconds(0.5f);
            if (isEnemyDead)
            {
                yield break;
            }
            DoAnimationClientRpc("startSwing");
            PlaySoundClientRpc(1);
            yield return new WaitForSeconds(1f);
            if (!isEnemyDead)
            {
                SwingAttackHitServerRpc();
                // If the state was changed elsewhere during the swing, it is left as it is instead
                // of being forced back to stalking.
                if (stateType != State.SwingAttackInProgress)
                {
                    yield break;
                }
                ChangeStateClientRpc(State.StickingInFrontOfPlayer);
            }
        }


        /// <summary>
        /// Starts a volley. It enters GunAttackInProgress, plays the shoot animation, plays sound 0
        /// after timeBeforePlayingShootSound, and fires the first shot after a further
        /// timeBeforeShooting. Later shots and the return to stalking are handled by
        /// ShootAttackHitServerRpc.
        /// </summary>
        IEnumerator GunAttack()
        {
            timeSinceAttacking = 0;
            timeSinceShooting = 0;
            ChangeStateClientRpc(State.GunAttackInProgress);
            DoAnimationClientRpc("startShoot");
            yield return new WaitForSeconds(timeBeforePlayingShootSound);
            PlaySoundClientRpc(0);
            yield return new WaitForSeconds(timeBeforeShooting);
            ShootAttackHitServerRpc();
        }
        #endregion
        #region Damage and Killing the Enemy
        /// <summary>
        /// base.HitEnemy runs first. A living enemy then loses force hit points and plays sound 2
        /// on all clients. Only the owner handles the kill: it broadcasts the death, stops the
        /// volley, swing and search coroutines so none of them fires after death, and then kills
        /// the enemy locally.
        /// </summary>
        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
             
            if (isEnemyDead)
                return;

            enemyHP -= force;
            
            PlaySoundClientRpc(2);
            
            if (IsOwner)
            {
                if (enemyHP <= 0 && !isEnemyDead)
                {
                    DeathServerRpc();
                    if (gunAttackCoroutine != null) StopCoroutine(gunAttackCoroutine);
                    if (swingAttackCoroutine != null) StopCoroutine(swingAttackCoroutine);
                    if (searchCoroutine != null) StopCoroutine(searchCoroutine);
                    KillEnemyOnOwnerClient();
                    return;
                }
            }
            // The takeDamage trigger is sent only while searching or stalking, so it never fires
            // during a swing or volley.
            if(stateType == State.SearchingForPlayer || stateType == State.StickingInFrontOfPlayer)
                DoAnimationClientRpc("takeDamage");
        }
        #endregion
        
        #region RPCs
        #region DeathRPC
        
        
        /// <summary>
        /// Relays the death to every client, where DeathClientRpc starts the dissolve and, on the
        /// server, the reward spawn.
        /// </summary>
        [ServerRpc]
        public void DeathServerRpc()
        {
            DeathClientRpc();
        }
        
        #endregion
        #region SpawnItemRPC
        

        /// <summary>
        /// Runs on every client: it looks up the spawned reward, sets its scrap value and adds that
        /// value to the level's scrap total.
        /// </summary>
        [ClientRpc]
        public void SpawnItemClientRpc(int scrapValueSpawned, NetworkObjectReference objectSpawned)
        {
            NetworkObject networkObject;
            objectSpawned.TryGet(out networkObject);
            networkObject.GetComponent<GrabbableObject>().SetScrapValue(scrapValueSpawned);
            RoundManager.Instance.totalScrapValueInLevel += scrapValueSpawned;
        }
        
        #endregion
        #region DeathClientRpc
        /// <summary>
        /// Each client starts the dissolve at once. After the 0.7 s delay given to Ext.WaitAndDo,
        /// only the server instantiates the eye item at the eye transform, spawns it on the network
        /// and sends every client its value from Plugin.ReaperRewardValue.
        /// </summary>
        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void DeathClientRpc()
        {
            StartCoroutine(DeathCoroutine());
            StartCoroutine(Ext.WaitAndDo(
                () =>{},
                0.7f,
                () =>
                {
                    if (!IsServer)
                    {
                        return;
                    }
                    GameObject eyeObj = Instantiate(reaperEyePrefab.gameObject, eye.position, transform.rotation);
                    if (eyeObj != null)
                    {
                        eyeObj.GetComponent<NetworkObject>().Spawn(false);
                        SpawnItemClientRpc(Plugin.ReaperRewardValue.Value, eyeObj);
                    }
                }));
        }
        #endregion
        #region DeathCoroutine
        /// <summary>
        /// Plays the death sound and swaps the red aura for death particles. It then raises
        /// _DissolveAmount from 0 toward 1 on every material of every skinned mesh, adding
        /// Time.deltaTime / 3 per frame, so the fade lasts about 3 s.
        /// </summary>
        public IEnumerator DeathCoroutine()
        {
            creatureVoice.PlayOneShot(dieSFX);
            redAuraParticles.Stop();
            deathParticles.Play();
            List<Material> materialList = new List<Material>();
            float duration = 0;
            foreach (SkinnedMeshRenderer smr in skinnedMeshRenderers)
            {
                foreach (Material material in smr.materials)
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
                duration += Time.deltaTime / 3;
                yield return null;
            }
            // The last value set inside the loop is below 1, so this final pass sets exactly 1.
            foreach (Material material in materialList)
            {
                material.SetFloat("_DissolveAmount", 1f);
            }
        }
        #endregion
        #region PlaySoundRPC
        
        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void PlaySoundClientRpc(int index)
        {
            // Plays one clip from audioClips by index. The calls here use 0 for the shot, 1 for
            // the swing, 2 for being hit and 3 for a landed melee hit.
            creatureSFX.PlayOneShot(audioClips[index]);
        }
        #endregion
        #region DoAnimationRPC
        
        [ClientRpc]
        public void ChangeStateClientRpc(State state)
        {
            // Sets the state on every client, so Update and DoAIInterval see the same value
            // everywhere.
            stateType = state;
        }

        [ClientRpc(Delivery = RpcDelivery.Unreliable)]
        public void DoAnimationClientRpc(string animationName)
        {
            LogIfDebugBuild("Animation: " + animationName);
            creatureAnimator.SetTrigger(animationName);
        }
        #endregion
        #region SwingAttackHitServerRpc
        
        [ServerRpc]
        public void SwingAttackHitServerRpc()
        {
            // Runs on the server and sends the melee check out to every client.
            DamagePlayerClientRpc();
        }
        #endregion
        #region DamagePlayerClientRpc
        
        [ClientRpc]
        public void DamagePlayerClientRpc()
        {
            // Each client tests an axis-aligned box at attackArea and damages only its own local
            // player, so each hit is taken once by the client that controls that player.
            // Physics.OverlapBox takes half extents, so a lossyScale of (1, 1, 1) tests a 2-unit
            // cube. Only the server sends the hit sound, once per swing that catches any collider.
            timeSinceHittingLocalPlayer = 0;
            int layerMask = 8;
            Collider[] hitColliders = Physics.OverlapBox(attackArea.position, attackArea.lossyScale, Quaternion.identity, layerMask, QueryTriggerInteraction.Ignore);
            if (hitColliders.Length != 0)
            {
                if (IsServer) PlaySoundClientRpc(3);
                foreach (var player in hitColliders)
                {
                    if (player.GetComponent<PlayerControllerB>() != GameNetworkManager.Instance.localPlayerController)
                    {
                        continue;
                    }
                    PlayerControllerB playerControllerB = MeetsStandardPlayerCollisionConditions(player);
                    if (playerControllerB == null) continue;
                    playerControllerB.externalForceAutoFade = Vector3.zero;
                    // Knockback points away from the enemy and falls off with distance: it is 150
                    // divided by the distance from the enemy to the player's camera, so at 3 units
                    // the push is 50.
                    playerControllerB.DamagePlayer(Plugin.ReaperBashDamage.Value, hasDamageSFX: true, callRPC: true, CauseOfDeath.Bludgeoning, 0, false, (Vector3.Normalize(playerControllerB.gameplayCamera.transform.position - transform.position)) * 150 / Vector3.Distance(playerControllerB.gameplayCamera.transform.position, transform.position));
                    // The added upward term lifts the push; at 3 units its size is 90 / 3 = 30.
                    playerControllerB.externalForceAutoFade += (Vector3.Normalize(playerControllerB.transform.position - transform.position + Vector3.up)) * 90 / Vector3.Distance(playerControllerB.gameplayCamera.transform.position, transform.position);
                    HUDManager.Instance.ShakeCamera(ScreenShakeType.Big);
                }
            }
        }
        #endregion
        #region ShootAttackHitServerRpc
        
        /// <summary>
        /// Fires one shot per call on the server. It spends a bullet and aims at the target's
        /// position raised by bulletAimOffsetY, plus bulletAimCrouchOffsetY when the target is
        /// crouching. A first linecast against bulletLayerMask hits a breakable object, turret or
        /// landmine on the MapHazards layer and places the trail. A second linecast on the same
        /// segment deals damage when it meets a Player-tagged object.
        /// </summary>
        [ServerRpc]
        public void ShootAttackHitServerRpc()
        {
            if (bullets > 0)
            {
                bullets--;
                if (targetPlayer != null)
                {
                    Vector3 target = targetPlayer.transform.position;
                    if (targetPlayer.isCrouching) target.y += bulletAimCrouchOffsetY;
                    target.y += bulletAimOffsetY;
                    Transform GunShootingSite = leftGunAttackPoint;
                    // With 6 loaded, the first shot leaves 5 and fires from the right gun, the
                    // next leaves 4 and fires from the left, and so on.
                    if (bullets % 2 != 0) GunShootingSite = rightGunAttackPoint;
                    GunFlareClientRpc(bullets);
                    RaycastHit hit;
                    if (Physics.Linecast(GunShootingSite.position, target, out hit, bulletLayerMask.value))
                    {
                        if (hit.collider.gameObject.layer == LayerMask.NameToLayer("MapHazards"))
                        {
                            if (hit.collider.gameObject.TryGetComponent(out BreakableObject breakableObject))
                            {
                                breakableObject.GetComponent<IHittable>().Hit(1, Vector3.forward);
                            }
                            else if (hit.collider.gameObject.TryGetComponent(out Turret turretObject))
                            {
                                turretObject.GetComponent<IHittable>().Hit(1, Vector3.forward);
                            }
                            else if (hit.collider.gameObject.TryGetComponent(out Landmine landmineObject))
                            {
                                landmineObject.GetComponent<IHittable>().Hit(1, Vector3.forward);
                            }
                        }
                        BulletTrailClientRpc(hit.point, bullets);
                    }
                    else
                    {
                        // On a miss, the trail runs 100 units straight ahead of the enemy from the
                        // chosen gun, not toward the target.
                        BulletTrailClientRpc(GunShootingSite.position + transform.forward * 100, bullets);
                    }
                    RaycastHit hit2;
                    if (Physics.Linecast(GunShootingSite.position, target, out hit2, bulletLayerMask.value))
                    {
                        if (targetPlayer != null && hit2.transform.gameObject.CompareTag("Player"))
                        {
                            LogIfDebugBuild("Bullet hit player!");
                            timeSinceHittingLocalPlayer = 0;
                            DamagePlayerClientRpc(targetPlayer, hit2.transform.gameObject);
                        }
                    }
                }
                // Each shot schedules the next one through this same RPC, timeBetweenShots apart.
                // A full load of 6 gives one direct call plus five chained ones, and the chain
                // stops when bullets reaches 0. The wait is kept as the volley's coroutine, so a
                // kill stops it.
                if (bullets > 0)
                {
                    gunAttackCoroutine = StartCoroutine(Ext.WaitAndDo(
                        () => { },
                        timeBetweenShots,
                        () =>
                        {
                             ShootAttackHitServerRpc();
                        }
                    ));
                }
                else if (stateType == State.GunAttackInProgress)
                {
                    ChangeStateClientRpc(State.StickingInFrontOfPlayer);
                    bullets = Plugin.ReaperMaxBullets.Value;
                }
            }
        }
        #endregion

        [ClientRpc]
        public void DamagePlayerClientRpc(NetworkBehaviourReference playerRef, NetworkObjectReference hit2Ref)
        {
            // Applies a gunshot only on the client whose local player was targeted, so the damage
            // is taken once. The push is 60 divided by the camera's distance from the enemy, so at
            // 12 units it is 5, with an extra lift of 32 / 12, about 2.7.
            playerRef.TryGet(out PlayerControllerB player);
            hit2Ref.TryGet(out NetworkObject hit2);
            if (player == GameNetworkManager.Instance.localPlayerController)
            {
                player.externalForceAutoFade = Vector3.zero;
                player.DamagePlayer(Plugin.ReaperGunDamage.Value, hasDamageSFX: true, callRPC: true, CauseOfDeath.Gunshots, 0, false, (Vector3.Normalize(player.gameplayCamera.transform.position - transform.position)) * 60 / Vector3.Distance(player.gameplayCamera.transform.position, transform.position));
                player.externalForceAutoFade += (Vector3.Normalize(player.transform.position - transform.position + Vector3.up)) * 32 / Vector3.Distance(player.gameplayCamera.transform.position, transform.position);
            }
        }
        [ClientRpc]
        public void BulletTrailClientRpc(Vector3 HitPoint, float bullets)
        {
            // Hands the shot to the BulletTrail coroutine on every client, so each one draws it.
            StartCoroutine(BulletTrail(HitPoint, bullets));
        }
        #region BulletTrailClientRpc
        /// <summary>
        /// Moves the trail object from the gun to HitPoint at 150 units per second, so a 30-unit
        /// shot takes 0.2 s, then hides it. When HitPoint equals the start, remainingDistance is 0,
        /// so the loop is skipped and no division by zero occurs.
        /// </summary>
        private IEnumerator BulletTrail(Vector3 HitPoint, float bullets)
        {
            // The trail side is picked from the server's bullet count sent with the RPC, so it
            // matches the gun that fired.
            TrailRenderer trailRenderer = bullets % 2 == 0 ? bulletLeft : bulletRight;
            Vector3 startPosition = bullets % 2 == 0 ? leftGunAttackPoint.position : rightGunAttackPoint.position;
            trailRenderer.transform.position = startPosition;
            float distance = Vector3.Distance(trailRenderer.transform.position, HitPoint);
            float remainingDistance = distance;
            trailRenderer.gameObject.SetActive(true);
            while (remainingDistance > 0)
            {
                trailRenderer.transform.position = Vector3.Lerp(startPosition, HitPoint, 1 - (remainingDistance / distance));
                remainingDistance -= 150 * Time.deltaTime;
                yield return null;
            }
            // The last lerp step may stop short of the end, so the end point is set exactly before
            // the trail is hidden.
            trailRenderer.transform.position = HitPoint;
            trailRenderer.gameObject.SetActive(false);
        }
        #endregion

        #region GunFlareClientRpc
        
        [ClientRpc]
        public void GunFlareClientRpc(float bullets)
        {
            // The server's bullet count picks the gun, as it did for the shot.
            if (bullets % 2 == 0)
            {
                leftGunFlare.Play();
            }
            else
            {
                rightGunFlare.Play();
            }
        }
        #endregion
        #endregion
    }
}
