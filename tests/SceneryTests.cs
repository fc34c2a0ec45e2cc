/*
 * Covers MovingHall's trigger counting and its server/client split, the sine sway of
 * MoveBackAndForth, the spin of RotateObject, and TogglePerWeather both with and without the
 * WeatherRegistry plugin. Each test builds its objects, moves them or sets weather, steps frames,
 * and reads the triggers and one-shots recorded by the stubs.
 */
using BepInEx.Bootstrap;
using Stubs;
using Unity.Netcode;
using UnityEngine;
using WeatherRegistry;
using Xunit;

namespace Tartarus.Tests
{
    /// <summary>The moving hall, moving scenery and weather toggles.</summary>
    public class SceneryTests : HostTest
    {
        [Fact]
        public void TheHallPicksItsModeThenOpensForTheFirstPlayerOrEnemyInAndClosesForTheLastOut()
        {
            // The hall's trigger is a 4-unit cube at z 40. The crate has an untagged collider, the
            // enemy is tagged "Enemy", and both start outside at z 60.
            var g = New("Hall", new Vector3(0, 0, 40));
            g.transform.localScale = new Vector3(4, 4, 4);
            g.AddComponent<Collider>().isTrigger = true;
            g.AddComponent<NetworkObject>();
            var animator = g.AddComponent<Animator>();
            var audio = g.AddComponent<AudioSource>();
            var hall = g.AddComponent<MovingHall>();
            hall.rotateInSound = Clip("In");
            hall.rotateOutSound = Clip("Out");
            var crate = New("Crate", new Vector3(0, 0, 60));
            crate.AddComponent<Collider>();
            var enemy = New("Enemy", new Vector3(0, 0, 60));
            enemy.tag = "Enemy";
            enemy.AddComponent<Collider>();
            Host.Frame();
            // The hall picks Moving or Rotating on start. The expected trigger names are derived
            // from stateType, so the test passes in either mode.
            string mode = hall.stateType == MovingHall.State.Moving ? "Move" : "Rotate";
            Assert.Equal(new[] { mode + "In" }, animator.triggers);

            // An untagged collider entering changes nothing. Only players and Enemy-tagged objects
            // count.
            crate.transform.position = g.transform.position;
            Host.Frame();
            Assert.Single(animator.triggers);
            // The first entrant, the player, triggers the Out animation.
            local.transform.position = g.transform.position;
            Host.Frame();
            Assert.Equal(mode + "Out", animator.triggers[1]);
            // With the enemy inside, the player leaving keeps the count above zero, so the hall
            // stays as it is.
            enemy.transform.position = g.transform.position;
            Host.Frame();
            local.transform.position = Vector3.zero;
            Host.Frame();
            Assert.Equal(2, animator.triggers.Count);
            // When the last occupant leaves, the In animation plays. The sounds were Out and then
            // In, and inTriggerCount is back to 0.
            enemy.transform.position = new Vector3(0, 0, 60);
            Host.Frame();

            Assert.Equal(mode + "In", animator.triggers[2]);
            Assert.Equal(new[] { "Out", "In" }, audio.oneShots.ConvertAll(c => c.name));
            Assert.Equal(0, hall.inTriggerCount);

            // On a client, an arrival sends no request: the server's broadcast opens the hall.
            Host.Set(NetworkManager.Singleton, "<IsServer>k__BackingField", false);
            local.transform.position = g.transform.position;
            Host.Frame();
            // The count stays at 3, so the client added no trigger on its own.
            Assert.Equal(3, animator.triggers.Count);
        }

        [Fact]
        public void MovingSceneryMovesEachAxisOnItsSineAndSpinsAtItsRate()
        {
            var sway = New("Sway", Vector3.zero).AddComponent<MoveBackAndForth>();
            Host.Set(sway, "frequency", new Vector3(1, 0, 0));
            Host.Set(sway, "magnitude", new Vector3(2, 0, 0));
            var spin = New("Spin", Vector3.zero).AddComponent<RotateObject>();
            spin.rotationVelocity = new Vector3(0, 90, 0);
            // The sway depends on absolute time, so the start time is recorded for the expected
            // value.
            float start = Time.time;

            Host.Run(1f);

            // The sway's speed is 2 sin(t), so it travels 2 (cos t0 - cos t1) in the second.
            double expected = 2 * (System.Math.Cos(start) - System.Math.Cos(start + 1));
            Assert.InRange(sway.transform.position.x, expected - 0.05f, expected + 0.05f);
            Assert.Equal(0f, sway.transform.position.y);
            Assert.Equal(0f, sway.transform.position.z);
            // A rate of 90 degrees per second around y gives 90 degrees after one second, within
            // ±0.5.
            Assert.InRange(spin.transform.eulerAngles.y, 89.5f, 90.5f);
        }

        /// <summary>
        /// Names the object after the weather state. The Animator is added only for animator
        /// toggles.
        /// </summary>
        static TogglePerWeather Toggle(TogglePerWeather.State state, bool isAnimator)
        {
            var g = New(state + " decoration", Vector3.zero);
            if (isAnimator) g.AddComponent<Animator>();
            var toggle = g.AddComponent<TogglePerWeather>();
            toggle.preferredState = state;
            toggle.isAnimator = isAnimator;
            return toggle;
        }

        [Fact]
        public void WithoutWeatherRegistryAnObjectOfAnotherWeatherHidesAndAnAnimatorOfTodaysIsTriggered()
        {
            // With Eclipsed weather, the Eclipsed toggles match and the Rainy ones do not.
            TimeOfDay.Instance.currentLevelWeather = LevelWeatherType.Eclipsed;
            var rainy = Toggle(TogglePerWeather.State.Rainy, false);
            var eclipsed = Toggle(TogglePerWeather.State.Eclipsed, false);
            var eclipsedAnimator = Toggle(TogglePerWeather.State.Eclipsed, true);
            var rainyAnimator = Toggle(TogglePerWeather.State.Rainy, true);

            Host.Frame();

            // A plain object for another weather is deactivated. An animator object for another
            // weather stays active and receives no trigger.
            Assert.False(rainy.gameObject.activeSelf);
            Assert.True(eclipsed.gameObject.activeSelf);
            // An animator for today's weather gets a trigger named after the state.
            Assert.Equal(new[] { "Eclipsed" }, eclipsedAnimator.GetComponent<Animator>().triggers);
            Assert.Empty(rainyAnimator.GetComponent<Animator>().triggers);
            Assert.True(rainyAnimator.gameObject.activeSelf);
        }

        [Fact]
        public void WithWeatherRegistryItsWeatherNameDecidesModdedNamesIncluded()
        {
            // Loading WeatherRegistry and setting the modded weather "Forsaken" makes the
            // registry's weather name decide the match instead of the built-in enum.
            Host.LoadPlugin<WeatherRegistry.Plugin>();
            WeatherManager.SetWeather(RoundManager.Instance.currentLevel, "Forsaken");
            var forsaken = Toggle(TogglePerWeather.State.Forsaken, true);
            var eclipsed = Toggle(TogglePerWeather.State.Eclipsed, true);

            Host.Frame();

            Assert.True(Chainloader.PluginInfos.ContainsKey("mrov.WeatherRegistry"));
            Assert.Equal(new[] { "Forsaken" }, forsaken.GetComponent<Animator>().triggers);
            Assert.Empty(eclipsed.GetComponent<Animator>().triggers);
        }
    }
}
