/*
 * Tests the velvet room pieces. VelvetDoorTeleport plays a transition, switches between the velvet
 * song and the interior's first Tartarus song, and moves the player in after a delay.
 * VelvetRoomDoorController opens its door, and VelvetRoomBigAssLight takes its intensity from the
 * config. Timings are checked by stepping Host.Run in slices around each switch.
 */
using Stubs;
using UnityEngine;
using Xunit;

namespace Tartarus.Tests
{
    public class VelvetRoomTests : HostTest
    {
        [Fact]
        public void TheVelvetDoorPlaysItsTransitionSwitchesTheSongAndMovesThePlayerInAndOut()
        {
            var interior = Interior();
            var door = New("Velvet door", new Vector3(5, 0, 0));
            var teleport = door.AddComponent<VelvetDoorTeleport>();
            var point = New("Velvet room point", new Vector3(100, 0, 0));
            var animator = door.AddComponent<Animator>();
            var audio = Source(door);
            Host.Set(teleport, "telePoint", point.transform);
            Host.Set(teleport, "velvetRoomTransitionAnimator", animator);
            Host.Set(teleport, "velvetRoomTransitionAudioSource", audio);
            // The player starts inside the factory before entering the room.
            local.isInsideFactory = true;
            Host.Frame();

            teleport.TeleportInVelvetRoom();

            Assert.Contains("playAnimation", animator.triggers);
            Assert.True(audio.isPlaying);
            // Song timing: music1 is still empty at 0.4 s and plays the velvet song by 0.6 s,
            // while the player has not moved yet.
            Host.Run(0.4f);
            Assert.Null(music1.clip);
            Host.Run(0.2f);
            Assert.Equal("Velvet room song", music1.clip.name);
            Assert.NotEqual(point.transform.position, local.transform.position);
            // The player arrives at the room point between 0.6 and 1.3 seconds.
            Host.Run(0.7f);
            Assert.Equal(point.transform.position, local.transform.position);

            // Leaving plays the transition again and puts the interior's first song on music2
            // within 0.6 seconds.
            teleport.TeleportOutOfVelvetRoom();
            Host.Run(0.6f);
            Assert.Same(interior.tartarusSongs[0], music2.clip);
            Assert.Equal(2, animator.triggers.Count);
        }

        [Fact]
        public void TheDoorControllerOpensItsDoorAndTheBigLightTakesTheConfiguredBrightness()
        {
            Plugin.VelvetRoomLightBrightness.Value = 60f;
            var door = New("Velvet room door", Vector3.zero);
            var animator = door.AddComponent<Animator>();
            var controller = door.AddComponent<VelvetRoomDoorController>();
            var light = New("Big light", Vector3.zero).AddComponent<Light>();
            light.gameObject.AddComponent<VelvetRoomBigAssLight>();
            Host.Frame();

            controller.OpenDoor();

            Assert.Contains("DoorOpen", animator.triggers);
            // The light's intensity equals the configured 60.
            Assert.Equal(60f, light.intensity);
        }
    }
}
