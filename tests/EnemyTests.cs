/*
 * Tests three enemy AIs, the Normal Shadow, the Reaper and the Wealth Hand, on a host lobby. Each
 * test sets Plugin config values first, then builds the enemy, players and AI nodes. It advances
 * simulated time with Host.Run and Host.Frame. It then checks the enemy's state, agent speed,
 * animator triggers, voice one-shots, player health and any spawned drop. The local and remote
 * players come from HostTest, with the remote one starting at (500, 0, 500), out of every enemy's
 * reach.
 */
using System.Collections.Generic;
using System.Linq;
using Stubs;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tartarus.Tests
{
    /// <summary>The Normal Shadow, the Reaper and the Wealth Hand, each with its serialized parts, facing +z.</summary>
    public class EnemyTests : HostTest
    {
        /// <summary>
        /// Builds the enemy with every part its fields read. Private fields are filled by name
        /// through Host.Set. Every child is parented to the enemy, so it moves with it.
        /// </summary>
        static T Enemy<T>(Vector3 position, int clips = 7) where T : EnemyAI
        {
            var g = New(typeof(T).Name, position);
            g.tag = "Enemy";
            g.AddComponent<NetworkObject>();
            g.AddComponent<NavMeshAgent>();
            var ai = g.AddComponent<T>();
            ai.creatureAnimator = g.AddComponent<Animator>();
            ai.creatureVoice = g.AddComponent<AudioSource>();
            ai.creatureSFX = g.AddComponent<AudioSource>();
            // The eye sits 1.5 units above the body, and the Reaper's red aura and its dropped eye
            // are placed from it.
            ai.eye = New("Eye", position + new Vector3(0, 1.5f, 0), g).transform;
            ai.dieSFX = Clip("Die");
            var renderer = g.AddComponent<SkinnedMeshRenderer>();
            renderer.materials = new[] { new Material() };
            ai.skinnedMeshRenderers = new[] { renderer };
            // The attack area sits one unit ahead on +z, the facing direction, and one unit up,
            // with a scale of 2 on each axis.
            var attackArea = New("Attack area", position + new Vector3(0, 1, 1), g);
            attackArea.transform.localScale = new Vector3(2, 2, 2);
            Host.Set(ai, "attackArea", attackArea.transform);
            Host.Set(ai, "turnCompass", New("Turn compass", position, g).transform);
            Host.Set(ai, "deathParticles", New("Death particles", position, g).AddComponent<ParticleSystem>());
            // Clips are named by index, so "Clip 0" in an assertion means the first entry of
            // audioClips; the Reaper gets 4 of them, the others 7.
            Host.Set(ai, "audioClips", Enumerable.Range(0, clips).Select(i => Clip("Clip " + i)).ToList());
            return ai;
        }

        static void Nodes(params Vector3[] positions)
        {
            // Only objects tagged "AINode" count as nodes, and they are the points the enemies
            // wander to and flee to.
            foreach (var position in positions) New("AI node", position).tag = "AINode";
        }

        /// <summary>
        /// Names of the voice one-shots in the order of the list, so Last() gives the most recent
        /// one.
        /// </summary>
        static List<string> Voice(EnemyAI ai) => ai.creatureVoice.oneShots.ConvertAll(c => c.name);

        static void AssertDissolved(EnemyAI ai)
        {
            // 3.5 seconds of frames is the time the dissolve is expected to finish in, with the
            // amount reaching exactly 1.
            Host.Run(3.5f);
            Assert.Equal(1f, ai.skinnedMeshRenderers[0].materials[0].GetFloat("_DissolveAmount"));
            Assert.True(ai.isEnemyDead);
        }

        [Fact]
        public void TheNormalShadowSearchesAlertsChasesSlashesAtMostOnceASecondAndLosesThePlayer()
        {
            Plugin.ShadowChaseSpeed.Value = 8;
            Plugin.ShadowSlashDamage.Value = 10;
            // Two nodes 20 units to each side give the search somewhere to go while the player is
            // far off.
            Nodes(new Vector3(-20, 0, 0), new Vector3(20, 0, 0));
            // At z = 60 the player is out of the shadow's notice, so it starts in Wander.
            local.transform.position = new Vector3(0, 0, 60);
            var shadow = Enemy<NormalShadowAI>(Vector3.zero);
            Host.Run(0.5f);
            Assert.True(shadow.currentSearch.inProgress);
            Assert.Equal(NormalShadowAI.State.Wander, shadow.stateType);

            // Ten units straight ahead on +z puts the player where the shadow is facing.
            local.transform.position = shadow.transform.position + new Vector3(0, 0, 10);
            Host.Run(0.25f);
            Assert.Equal(NormalShadowAI.State.Alert, shadow.stateType);
            Assert.Contains("alert", shadow.creatureAnimator.triggers);
            Assert.Equal("Clip 0", Voice(shadow).Last());
            // Clip 6, the last of the seven, becomes the looping SFX clip, while Clip 0 goes out
            // as a one-shot.
            Assert.Equal("Clip 6", shadow.creatureSFX.clip.name);
            Host.Run(0.25f);
            // The shadow holds still while it is alerted, then chases at ShadowChaseSpeed, 8, by
            // 1.7 s after the player showed up.
            Assert.Equal(0f, shadow.agent.speed);
            Host.Run(1.2f);
            Assert.Equal(8f, shadow.agent.speed);

            var hits = new List<float>();
            // Runs 200 frames and records the time of each drop in health, resetting the baseline
            // each time so every slash counts once.
            for (int health = local.health, i = 0; i < 200; i++, Host.Frame())
                if (local.health != health)
                {
                    hits.Add(Time.time);
                    health = local.health;
                }
            Assert.InRange(hits.Count, 2, 4);
            // Each slash deals ShadowSlashDamage, 10, out of 100 health, so three slashes must
            // leave 70, and every gap between slashes must exceed one second.
            Assert.Equal(100 - 10 * hits.Count, local.health);
            Assert.All(hits.Zip(hits.Skip(1), (a, b) => b - a), gap => Assert.True(gap > 1f));

            // At z = 300 the player is far out of range, and within two seconds the shadow gives
            // up and searches again.
            local.transform.position = new Vector3(0, 0, 300);
            Host.Run(2f);
            Assert.Equal(NormalShadowAI.State.Wander, shadow.stateType);
            Assert.Contains("wander", shadow.creatureAnimator.triggers);
            Assert.True(shadow.currentSearch.inProgress);

            // A player who dies in the chase is dropped.
            local.transform.position = shadow.transform.position + new Vector3(0, 0, 10);
            // In 1.5 s the shadow gets past the alert into Chase, so the death below is what ends
            // the chase.
            Host.Run(1.5f);
            Assert.Equal(NormalShadowAI.State.Chase, shadow.stateType);
            local.KillPlayer(Vector3.zero);
            Host.Run(0.5f);
            Assert.Equal(NormalShadowAI.State.Wander, shadow.stateType);
        }

        [Fact]
        public void AHitHurtsTheNormalShadowAndDeathDissolvesItAndDropsACardOfRarity4()
        {
            var shadow = Enemy<NormalShadowAI>(Vector3.zero);
            // With one possible drop, the card that appears must be the Hermit card.
            Host.Set(shadow, "possibleDrops", new List<GameObject> { CardPrefab("Hermit card") });
            Host.Frame();

            // A hit of 1 leaves the shadow alive, playing Clip 2 and the takeDamage trigger, and
            // the hit of 2 that follows kills it.
            shadow.HitEnemy(1, local);
            Assert.Equal("Clip 2", Voice(shadow).Last());
            Assert.Contains("takeDamage", shadow.creatureAnimator.triggers);
            shadow.HitEnemy(2, local);

            // FindObjectOfType picks up the card that the death spawned, the only TarotCard in the
            // scene.
            var card = UnityEngine.Object.FindObjectOfType<TarotCard>();
            Assert.Equal(4, card.tarotRarity);
            Assert.True(card.NetworkObject.IsSpawned);
            Assert.Contains("Clip 3", Voice(shadow));
            Assert.True(shadow.GetComponentInChildren<ParticleSystem>().isPlaying);
            AssertDissolved(shadow);
        }

        ReaperEnemyAI Reaper(Vector3 position)
        {
            // Four clips are built for the Reaper.
            var reaper = Enemy<ReaperEnemyAI>(position, clips: 4);
            // The guns sit half a unit to each side, 1.5 up and half a unit ahead.
            reaper.leftGunAttackPoint = New("Left gun", position + new Vector3(-0.5f, 1.5f, 0.5f), reaper.gameObject).transform;
            reaper.rightGunAttackPoint = New("Right gun", position + new Vector3(0.5f, 1.5f, 0.5f), reaper.gameObject).transform;
            reaper.leftGunFlare = reaper.leftGunAttackPoint.gameObject.AddComponent<ParticleSystem>();
            reaper.rightGunFlare = reaper.rightGunAttackPoint.gameObject.AddComponent<ParticleSystem>();
            reaper.redAuraParticles = reaper.eye.gameObject.AddComponent<ParticleSystem>();
            reaper.bulletLeft = New("Left trail", position).AddComponent<TrailRenderer>();
            reaper.bulletRight = New("Right trail", position).AddComponent<TrailRenderer>();
            // Shift binds tighter than the ors, so the mask is 1 | 8 | 2097152, which sets layer
            // bits 0, 3 and 21.
            reaper.bulletLayerMask = 1 | 8 | 1 << 21;
            reaper.swingDistance = 3;
            // Short timings keep a whole volley well inside the one-second runs below.
            reaper.timeBeforePlayingShootSound = 0.1f;
            reaper.timeBeforeShooting = 0.2f;
            reaper.timeBetweenShots = 0.1f;
            // The eye is a prefab that is spawned on death, so it needs its own NetworkObject.
            var eye = Host.Prefab("Reaper eye");
            eye.AddComponent<NetworkObject>();
            reaper.reaperEyePrefab = eye.AddComponent<GrabbableObject>();
            return reaper;
        }

        [Fact]
        public void TheReaperStalksASeenPlayerAndFiresVolleysFromAlternatingGunsThenReloads()
        {
            Plugin.ReaperGunDamage.Value = 4;
            Plugin.ReaperMaxBullets.Value = 4;
            Plugin.ReaperStalkingSpeed.Value = 1;
            local.transform.position = new Vector3(0, 0, 20);
            var reaper = Reaper(Vector3.zero);
            Host.Frame();
            // After the first frame the Reaper is loaded with ReaperMaxBullets, 4.
            Assert.Equal(4, reaper.bullets);
            Host.Run(0.3f);
            Assert.Equal(ReaperEnemyAI.State.StickingInFrontOfPlayer, reaper.stateType);
            // It stalks at ReaperStalkingSpeed, 1, once it has seen the player 20 units ahead.
            Assert.Equal(1f, reaper.agent.speed);

            // Up to 300 frames until the first bullet lands, and the loop stops at the first drop
            // in health.
            for (int i = 0; i < 300 && local.health == 100; i++) Host.Frame();
            Assert.Equal(ReaperEnemyAI.State.GunAttackInProgress, reaper.stateType);
            Host.Run(1f);

            // One volley is all 4 bullets at ReaperGunDamage 4, so health goes from 100 to 84,
            // after which the Reaper has reloaded to 4 and gone back to stalking.
            Assert.Equal(100 - 4 * 4, local.health);
            Assert.True(reaper.leftGunFlare.isPlaying);
            Assert.True(reaper.rightGunFlare.isPlaying);
            // The left trail ends within one unit of the player it hit, and it is hidden again.
            Assert.InRange(Vector3.Distance(reaper.bulletLeft.transform.position, local.transform.position), 0f, 1f);
            Assert.False(reaper.bulletLeft.gameObject.activeSelf);
            Assert.Equal(4, reaper.bullets);
            Assert.Equal(ReaperEnemyAI.State.StickingInFrontOfPlayer, reaper.stateType);

            // Killed after the first shot of a volley, it fires no more.
            reaper.ShootAttackHitServerRpc();
            reaper.HitEnemy(reaper.enemyHP, local);
            Host.Run(1f);
            Assert.Equal(100 - 5 * 4, local.health);
        }

        [Fact]
        public void AReaperBulletHitsTheMapHazardInItsWayAndDoesNoDamageThroughIt()
        {
            Plugin.ReaperMaxBullets.Value = 3;
            local.transform.position = new Vector3(0, 0, 15);
            var reaper = Reaper(Vector3.zero);
            // The turret stands at z = 6, between the Reaper at z = 0 and the player at z = 15. It
            // is 0.75 up and scaled 3 by 3 by 1, so it blocks the line from the guns at 1.5 up.
            var turret = New("Turret", new Vector3(0, 0.75f, 6));
            // The turret goes on the MapHazards layer.
            turret.layer = LayerMask.NameToLayer("MapHazards");
            turret.transform.localScale = new Vector3(3, 3, 1);
            turret.AddComponent<Collider>();
            var hits = turret.AddComponent<Turret>();
            Host.Frame();
            // The volley is started by RPC without any stalking, so the target is set by hand.
            reaper.targetPlayer = local;

            reaper.ShootAttackHitServerRpc();
            Host.Run(1f);

            // Each of the 3 bullets hits the turret, none reaches the player, and all 3 are spent.
            Assert.Equal(3, hits.timesHit);
            Assert.Equal(100, local.health);
            Assert.Equal(0, reaper.bullets);
        }

        [Fact]
        public void TheReaperSwingsAtAPlayerWithinReachWithKnockbackAndAShake()
        {
            Plugin.ReaperBashDamage.Value = 30;
            // At 2 units the player is within swingDistance 3, so the Reaper swings instead of
            // shooting.
            local.transform.position = new Vector3(0, 0, 2);
            var reaper = Reaper(Vector3.zero);

            Host.Run(0.25f);
            Assert.Equal(ReaperEnemyAI.State.SwingAttackInProgress, reaper.stateType);
            Host.Run(1.6f);

            // One swing at ReaperBashDamage 30 leaves 70, pushes the player with knockback and
            // shakes the screen with the Big type.
            Assert.Equal(70, local.health);
            Assert.NotEqual(Vector3.zero, local.externalForceAutoFade);
            Assert.Equal(ScreenShakeType.Big, HUDManager.Instance.lastShake);
            Assert.Contains("startSwing", reaper.creatureAnimator.triggers);

            // A swing that lands on the dead player's spot is dropped.
            local.KillPlayer(Vector3.zero);
            // The force is saved before the late RPC, so the check after it can show the RPC added
            // nothing.
            var force = local.externalForceAutoFade;
            reaper.DamagePlayerClientRpc();
            Assert.Equal(force, local.externalForceAutoFade);

            // It leaves the dead player for a living one, past an empty slot.
            remote.transform.position = new Vector3(0, 0, 12);
            // A bare PlayerControllerB at z = 6 sits nearer than the remote player at z = 12, yet
            // the Reaper is expected to pass over it for the remote player.
            StartOfRound.Instance.allPlayerScripts = new[] { local, New("Empty slot", new Vector3(0, 0, 6)).AddComponent<GameNetcodeStuff.PlayerControllerB>(), remote };
            Host.Run(2f);
            Assert.Equal(remote, reaper.targetPlayer);
        }

        [Fact]
        public void AKilledReaperDissolvesAndLeavesItsEyeWorthTheConfiguredReward()
        {
            Plugin.ReaperRewardValue.Value = 640;
            // At z = 30 the Reaper is away from the player, so only the hit below acts on it.
            var reaper = Reaper(new Vector3(0, 0, 30));
            Host.Frame();

            reaper.HitEnemy(reaper.enemyHP, local);
            Assert.Contains(reaper.dieSFX, reaper.creatureVoice.oneShots);
            // The eye does not exist 0.6 s after death and does exist by 0.8 s.
            Host.Run(0.6f);
            Assert.Null(UnityEngine.Object.FindObjectOfType<GrabbableObject>());
            Host.Run(0.2f);

            var eye = UnityEngine.Object.FindObjectOfType<GrabbableObject>();
            // The eye drops where the Reaper's eye transform is, worth ReaperRewardValue, and that
            // value is added to the level's scrap total.
            Assert.Equal(reaper.eye.position, eye.transform.position);
            Assert.Equal(640, eye.scrapValue);
            Assert.Equal(640, RoundManager.Instance.totalScrapValueInLevel);
            AssertDissolved(reaper);
        }

        [Fact]
        public void TheWealthHandAlertsOnAPlayerWithin25ThenFleesToTheFarthestNode()
        {
            Plugin.WealthHandWanderSpeed.Value = 3;
            Plugin.WealthHandFleeSpeed.Value = 11;
            // The nodes lie 45, 5 and 25 units from the player at (0, 0, 15): (0, 0, -30) is 45
            // away, (0, 0, 10) is 5 away, and (20, 0, 0) is √(400 + 225) = 25 away, so the flee
            // target is (0, 0, -30).
            Nodes(new Vector3(0, 0, -30), new Vector3(0, 0, 10), new Vector3(20, 0, 0));
            local.transform.position = new Vector3(0, 0, 15);
            var hand = Enemy<WealthHandEnemyAI>(Vector3.zero);
            Host.Frame();
            // The hand wanders at WealthHandWanderSpeed, 3.
            Assert.Equal(3f, hand.agent.speed);

            Host.Run(0.3f);
            Assert.Equal(WealthHandEnemyAI.State.Alert, hand.stateType);
            Assert.Contains("alert", hand.creatureAnimator.triggers);
            Assert.Equal("Clip 0", Voice(hand).Last());
            // Client 0 owns the hand after the alert, and that is the client the local player is
            // on.
            Assert.Equal(0ul, hand.NetworkObject.OwnerClientId);
            Host.Run(1.6f);

            Assert.Equal(WealthHandEnemyAI.State.Run, hand.stateType);
            // It flees at WealthHandFleeSpeed, 11.
            Assert.Equal(11f, hand.agent.speed);
            Assert.Equal(new Vector3(0, 0, -30), hand.agent.destination);
            Host.Run(0.5f);
            Assert.True(hand.transform.position.z < 0);

            // More than five seconds away from the player, it wanders again, and flees anew when
            // the player comes back.
            local.transform.position = new Vector3(0, 0, 300);
            // Six seconds is more than the five the hand waits before it goes back to Wander.
            Host.Run(6f);
            Assert.Equal(WealthHandEnemyAI.State.Wander, hand.stateType);
            Assert.Contains("wander", hand.creatureAnimator.triggers);
            local.transform.position = hand.transform.position + new Vector3(0, 0, 15);
            Host.Run(3f);
            Assert.Equal(WealthHandEnemyAI.State.Run, hand.stateType);
            // Across the whole test the animator gets the "wander" trigger exactly once.
            Assert.Single(hand.creatureAnimator.triggers, t => t == "wander");
        }

        [Fact]
        public void TheWealthHandIgnoresAPlayer25AwayAndHandsItselfToTheClientOfThePlayerItAlertsOn()
        {
            // Exactly 25 units away is not close enough to alert the hand, so the range is strict.
            local.transform.position = new Vector3(0, 0, 25);
            var hand = Enemy<WealthHandEnemyAI>(Vector3.zero);
            Host.Run(1f);
            Assert.Equal(WealthHandEnemyAI.State.Wander, hand.stateType);

            remote.transform.position = new Vector3(0, 0, 5);
            Host.Run(0.3f);

            Assert.Equal(WealthHandEnemyAI.State.Alert, hand.stateType);
            // Alerting on the remote player hands the NetworkObject to client 1.
            Assert.Equal(1ul, hand.NetworkObject.OwnerClientId);
        }

        [Fact]
        public void AKilledWealthHandDropsTheWorldTarotByChanceElseACardOfTheConfiguredRarity()
        {
            Plugin.WealthHandRewardRarity.Value = 12;
            // The x coordinate reuses the chance, so the two hands spawn 100 units apart, and the
            // chance is set after the first frame, just before the kill.
            WealthHandEnemyAI Hand(float worldChance)
            {
                var hand = Enemy<WealthHandEnemyAI>(new Vector3(worldChance, 0, 40));
                Host.Set(hand, "possibleDrops", new List<GameObject> { CardPrefab("Fortune card") });
                Host.Set(hand, "worldTarot", CardPrefab("World card"));
                Host.Frame();
                Plugin.WorldTarotSpawnChance.Value = (int)worldChance;
                hand.HitEnemy(hand.enemyHP, local);
                return hand;
            }

            var lucky = Hand(100);
            var card = UnityEngine.Object.FindObjectOfType<TarotCard>();
            // At chance 100 the World card drops with rarity 20, not the configured 12, and the
            // hand voices Clip 1.
            Assert.Equal(("World card(Clone)", 20), (card.name, card.tarotRarity));
            Assert.Contains("Clip 1", Voice(lucky));
            // The World card is destroyed before the second hand dies, so the lookup after it is
            // meant to find the Fortune card.
            UnityEngine.Object.Destroy(card.gameObject);
            Hand(0);
            card = UnityEngine.Object.FindObjectOfType<TarotCard>();
            // At chance 0 the Fortune card drops with WealthHandRewardRarity, 12.
            Assert.Equal(("Fortune card(Clone)", 12), (card.name, card.tarotRarity));
            AssertDissolved(lucky);
        }
    }
}
