/*
 * Tests the interior's loot chests and its floor music. Chests and floor volumes are built with
 * the parts their controllers read, set by name through Host.Set. The tests drive them by opening
 * the ship door, calling OpenChest and moving players, then check which scrap each chest takes and
 * when it is shown, and which song plays at what volume. Calling Interior() creates the network
 * controller and the music controller. Chests are filled only when the interior controller exists,
 * as the second test shows.
 */
using Stubs;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tartarus.Tests
{
    /// <summary>Loot chests, the story log chest and the interior's floor music.</summary>
    public class InteriorTests : HostTest
    {
        static TartarusChestController Chest(Vector3 position, bool storyLog = false)
        {
            var chest = New("Chest", position);
            chest.AddComponent<NetworkObject>();
            var controller = chest.AddComponent<TartarusChestController>();
            controller.isStoryLogChest = storyLog;
            controller.detectArea = New("Detect area", position, chest).transform;
            // Spawned scrap appears at this point, one unit above the chest, so the cup ends up at
            // (0, 1, 10).
            Host.Set(controller, "instantiatePosition", New("Spawn point", position + Vector3.up, chest).transform);
            Host.Set(controller, "animator", chest.AddComponent<Animator>());
            Host.Set(controller, "audioSource", Source(chest));
            return controller;
        }

        /// <summary>
        /// Opening the ship door is what sets the chests' contents.
        /// </summary>
        static void OpenShipDoor() => UnityEngine.Object.FindObjectOfType<HangarShipDoor>().SetDoorOpen();

        /// <summary>The local player, inside the building, walks into a floor's volume.</summary>
        void WalkIntoVolume(int block)
        {
            // The volume is a trigger 20 units off on x, scaled 4 on each axis. A frame runs
            // before the player is moved to its centre, and another frame runs after.
            var volume = New("Block volume", new Vector3(20, 0, 0));
            volume.transform.localScale = new Vector3(4, 4, 4);
            volume.AddComponent<Collider>().isTrigger = true;
            volume.AddComponent<TartarusVolumeController>().blockNum = block;
            // The player is marked inside the building before entering the volume.
            local.isInsideFactory = true;
            Host.Frame();
            local.transform.position = volume.transform.position;
            Host.Frame();
        }

        [Fact]
        public void TheShipDoorGivesEachLootChestTheFirstFreeScrapInItsBoxShownWhenOpened()
        {
            Interior();
            // Both items lie close to the first chest at z = 10, but the chest is expected to take
            // the 80-value cup and leave the 40-value sign in place.
            var sign = Item<GrabbableObject>("Bus Stop Sign", new Vector3(0, 0, 10.2f), 40);
            var cup = Item<GrabbableObject>("Golden cup", new Vector3(0, 0, 10.5f), 80);
            var first = Chest(new Vector3(0, 0, 10));
            var second = Chest(new Vector3(0, 0, 12));
            Host.Frame();

            OpenShipDoor();

            Assert.Same(cup.gameObject, first.objectToSpawn);
            // The second chest at z = 12 gets no scrap and is hidden, while the sign stays out.
            Assert.False(second.gameObject.activeSelf);
            Assert.True(sign.gameObject.activeSelf);
            Host.Run(0.9f);
            // The cup is still visible at 0.9 s and is hidden by 1.1 s, once the chest has taken
            // it.
            Assert.True(cup.gameObject.activeSelf);
            Host.Run(0.2f);
            Assert.False(cup.gameObject.activeSelf);

            first.OpenChest();
            Assert.Contains("OpenChest", first.GetComponent<Animator>().triggers);
            Assert.True(first.GetComponent<AudioSource>().isPlaying);
            // Opening the chest shows the cup again between 0.3 s and 0.5 s, at the spawn point
            // and with its value unchanged.
            Host.Run(0.3f);
            Assert.False(cup.gameObject.activeSelf);
            Host.Run(0.2f);
            Assert.True(cup.gameObject.activeSelf);
            Assert.Equal(new Vector3(0, 1, 10), cup.transform.position);
            Assert.Equal(80, cup.scrapValue);
        }

        [Fact]
        public void OnAMoonWithoutTheInteriorTheShipDoorFillsNoChest()
        {
            // Only the network controller exists here, with no interior controller, so the chest
            // is expected to stay empty and visible and the cup untouched.
            New("Network controller", Vector3.zero).AddComponent<TartarusInteriorNetworkController>();
            var cup = Item<GrabbableObject>("Golden cup", new Vector3(0, 0, 10), 80);
            var chest = Chest(new Vector3(0, 0, 10));
            Host.Frame();

            OpenShipDoor();
            Host.Run(1.5f);

            Assert.Null(chest.objectToSpawn);
            Assert.True(chest.gameObject.activeSelf);
            Assert.True(cup.gameObject.activeSelf);
        }

        [Fact]
        public void AStoryLogChestShowsItsLogAndTakesNoScrap()
        {
            Interior();
            var cup = Item<GrabbableObject>("Golden cup", new Vector3(0, 0, 10), 80);
            var chest = Chest(new Vector3(0, 0, 10), storyLog: true);
            chest.storyLog = New("Story log", new Vector3(0, 1, 10), chest.gameObject);
            chest.storyLog.SetActive(false);
            Host.Frame();

            OpenShipDoor();
            chest.OpenChest();

            Assert.Null(chest.objectToSpawn);
            // A story log chest is left out of the network controller's chest list, so it never
            // takes scrap.
            Assert.DoesNotContain(chest.gameObject, TartarusInteriorNetworkController.Instance.chests);
            Assert.Contains("OpenChest", chest.GetComponent<Animator>().triggers);
            Host.Run(0.3f);
            // The log stays hidden at 0.3 s and shows by 0.5 s, the same timing as a chest's
            // scrap.
            Assert.False(chest.storyLog.activeSelf);
            Host.Run(0.2f);
            Assert.True(chest.storyLog.activeSelf);
            Assert.True(cup.gameObject.activeSelf);
        }

        [Fact]
        public void AnotherFloorCrossFadesToItsSongWhichPlaysWhileThePlayerOrTheSpectatedOneIsInside()
        {
            var interior = Interior();
            Plugin.MusicMaxVolume.Value = 0.4f;

            // Floor 1 differs from the current floor 0, so the cross-fade starts on music1 with
            // song index 1.
            WalkIntoVolume(1);

            Assert.Equal(1, interior.currTartarusFloor);
            Assert.Same(interior.tartarusSongs[1], music1.clip);
            Assert.True(music1.isPlaying);
            Host.Run(0.5f);
            // Halfway through the fade at fadeSourceSpeed 1, both sources sit near 0.2, which is
            // half of MusicMaxVolume 0.4.
            Assert.InRange(music1.volume, 0.15f, 0.25f);
            Assert.InRange(music2.volume, 0.15f, 0.25f);
            Host.Run(0.6f);
            // After 1.1 s the new source has reached 0.4 and the old one is silent.
            Assert.Equal(0.4f, music1.volume);
            Assert.Equal(0f, music2.volume);

            local.isInsideFactory = false;
            Host.Frame();
            // Leaving the building stops the song, and a dead player spectating someone inside the
            // building brings it back.
            Assert.False(music1.isPlaying);
            local.isPlayerDead = true;
            local.spectatedPlayerScript = remote;
            remote.isInsideFactory = true;
            Host.Frame();
            Assert.True(music1.isPlaying);
        }

        [Fact]
        public void TheCurrentFloorsVolumeChangesNoSong()
        {
            var interior = Interior();

            // Floor 0 is the current floor, so entering its volume assigns no clip to either
            // source.
            WalkIntoVolume(0);
            Host.Run(1f);

            Assert.Equal(0, interior.currTartarusFloor);
            Assert.Null(music1.clip);
            Assert.Null(music2.clip);
        }

        [Fact]
        public void WithMusicDisabledNoFloorPlaysASong()
        {
            Plugin.MusicEnabled.Value = false;
            var interior = Interior();
            // A clip already on music2 shows that, with music off, nothing plays at all, not even
            // the existing one.
            music2.clip = Clip("Scene song");

            WalkIntoVolume(1);
            Host.Run(1f);

            Assert.Equal(1, interior.currTartarusFloor);
            Assert.Null(music1.clip);
            Assert.False(music1.isPlaying);
            Assert.False(music2.isPlaying);
        }
    }
}
