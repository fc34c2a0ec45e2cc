/*
 * Covers the tentacle trap, which grabs the first player who enters, kills them and carries the
 * body, and the moon entry animation, which is limited by configured plays per session. Tentacle
 * timing is checked by stepping time in small slices. Landing builds the entry controller, and
 * NextLanding restarts the lobby and reloads the plugin to simulate a further landing.
 */
using Stubs;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tartarus.Tests
{
    /// <summary>The tentacle and the moon entry animation.</summary>
    public class TrapTests : HostTest
    {
        [Fact]
        public void TheTentacleExploresArmsAndGrabsOnePlayerWhoseBodyItHoldsThenHides()
        {
            var g = New("Tentacle", new Vector3(0, 0, 30));
            g.transform.localScale = new Vector3(4, 4, 4);
            g.AddComponent<Collider>().isTrigger = true;
            g.AddComponent<NetworkObject>();
            var tentacle = g.AddComponent<Block2TentacleController>();
            var animator = g.AddComponent<Animator>();
            var audio = g.AddComponent<AudioSource>();
            // The grab point is a child 3 units above the tentacle, and the body is expected to
            // attach to it.
            var grab = New("Grab point", new Vector3(0, 3, 30), g).transform;
            Host.Set(tentacle, "animator", animator);
            Host.Set(tentacle, "audioSource", audio);
            Host.Set(tentacle, "grabPosition", grab);
            Host.Set(tentacle, "tentacleSearch", Clip("Search"));
            Host.Set(tentacle, "tentacleAttack", Clip("Attack"));
            Host.Frame();

            local.transform.position = new Vector3(0, 0, 30);
            Host.Frame();

            // Entry triggers Explore once and plays the search clip.
            Assert.Equal(new[] { "Explore" }, animator.triggers);
            Assert.Equal("Search", Assert.Single(audio.oneShots).name);
            // Timing: still alive at 0.4 s; grabbingPlayer is set by 0.52 s but the player is
            // alive; dead by 0.62 s, with grabbingPlayer cleared again.
            Host.Run(0.4f);
            Assert.False(local.isPlayerDead);
            Host.Run(0.12f);
            Assert.True(animator.GetBool("grabbingPlayer"));
            Assert.False(local.isPlayerDead);
            Host.Run(0.1f);
            Assert.True(local.isPlayerDead);
            var body = local.deadBody;
            Assert.Same(grab, body.attachedTo);
            Assert.False(animator.GetBool("grabbingPlayer"));
            // Moving the grab point drags the attached limb along on the next frame.
            grab.position += new Vector3(0, 2, 0);
            Host.Frame();
            Assert.Equal(grab.position, body.attachedLimb.transform.position);

            // A second player entering during the next 5 seconds is not grabbed and adds no
            // trigger. By the end the held body is hidden and detached.
            remote.transform.position = new Vector3(0, 0, 30);
            Host.Run(5f);
            Assert.False(remote.isPlayerDead);
            Assert.Single(animator.triggers);
            Assert.False(body.gameObject.activeSelf);
            Assert.Null(body.attachedTo);
        }

        /// <summary>
        /// Builds the entry controller with an audio source, runs a frame and reports spawned scrap
        /// twice before the animator is returned.
        /// </summary>
        static Animator Landing()
        {
            var g = New("Entry animation", Vector3.zero);
            var controller = g.AddComponent<EnterAnimationController>();
            controller.animator = g.AddComponent<Animator>();
            Source(g);
            Host.Frame();
            Host.SpawnedScrap();
            Host.SpawnedScrap();
            return controller.animator;
        }

        /// <summary>
        /// The play count survives this lobby restart and plugin reload, which is what makes it per
        /// session.
        /// </summary>
        static void NextLanding()
        {
            Host.StartLobby();
            Host.LoadPlugin<Plugin>();
        }

        [Fact]
        public void TheEntryAnimationPlaysOnceALandingUpToTheConfiguredPlaysPerSession()
        {
            // With a limit of 2, the first and second landings play and the third does not.
            Plugin.TartarusMoonEntryAnimationPlayCount.Value = 2;

            var first = Landing();
            Assert.Equal(new[] { "playAnimation" }, first.triggers);
            Assert.True(first.GetComponent<AudioSource>().isPlaying);
            NextLanding();
            Assert.Single(Landing().triggers);
            NextLanding();
            Assert.Empty(Landing().triggers);
        }

        [Fact]
        public void TheEntryAnimationDisabledInTheConfigNeverPlays()
        {
            // With the feature off, even a first landing adds no trigger.
            Plugin.TartarusMoonEntryAnimation.Value = false;

            Assert.Empty(Landing().triggers);
        }
    }
}
