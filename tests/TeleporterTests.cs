/*
 * Tests TartarusTeleporter for the local player walking in and for a remote player teleported
 * through the server RPC. It also covers a missing entrance point, bad player indices, door audio
 * when the exit's audio source is gone, and the simpler NormalTeleport. Teleporter builds an
 * entrance trigger at (0,0,20) and, optionally, the interior's exit point at (50,0,50). It also
 * supplies a VFX prefab, whose spawned TeleporterVFXController records which player passed.
 */
using Stubs;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tartarus.Tests
{
    public class TeleporterTests : HostTest
    {
        /// <summary>
        /// Set by Teleporter only when it creates an entrance point. Each later Teleporter call
        /// replaces it.
        /// </summary>
        AudioSource exitAudio;

        /// <summary>
        /// withEntrancePoint false leaves the interior without an entranceTeleportPoint, which
        /// makes the entrance blocked.
        /// </summary>
        TartarusTeleporter Teleporter(bool withEntrancePoint = true)
        {
            var interior = Interior();
            if (withEntrancePoint)
            {
                var exit = New("Entrance point", new Vector3(50, 0, 50));
                // The exit faces 90 degrees around y, and teleported players are asserted to take
                // that yaw.
                exit.transform.eulerAngles = new Vector3(0, 90, 0);
                exitAudio = exit.AddComponent<AudioSource>();
                interior.entranceTeleportPoint = exit.transform;
            }
            var entrance = New("Entrance", new Vector3(0, 0, 20));
            entrance.transform.localScale = new Vector3(2, 2, 2);
            entrance.AddComponent<Collider>().isTrigger = true;
            entrance.AddComponent<Animator>();
            entrance.AddComponent<AudioSource>();
            entrance.AddComponent<NetworkObject>();
            var teleporter = entrance.AddComponent<TartarusTeleporter>();
            teleporter.isEntranceToBuilding = true;
            teleporter.doorAudios = new[] { Clip("Door") };
            teleporter.teleporterVFX = Host.Prefab("Teleporter VFX");
            teleporter.teleporterVFX.AddComponent<NetworkObject>();
            teleporter.teleporterVFX.AddComponent<TeleporterVFXController>();
            return teleporter;
        }

        static TeleporterVFXController Vfx() => UnityEngine.Object.FindObjectOfType<TeleporterVFXController>();

        [Fact]
        public void TheLocalPlayerWalkingInIsMovedInsideWithItsItemsReverbAndAPassingEffect()
        {
            var teleporter = Teleporter();
            var reverb = New("Reverb presets", Vector3.zero).AddComponent<AudioReverbPresets>();
            reverb.audioPresets = new[] { New("Inside reverb", Vector3.zero).AddComponent<AudioReverbTrigger>() };
            // An index into audioPresets. Entry 0 is the inside reverb trigger expected on the
            // player.
            teleporter.audioReverbPreset = 0;
            // The flashlight starts far away and is held, so its isInFactory flag can only change
            // because it travels with the player.
            var flashlight = Item<GrabbableObject>("Flashlight", new Vector3(-30, 0, 0));
            Hold(local, flashlight);
            Host.Frame();

            // Stepping into the entrance trigger is enough; no interaction call is made.
            local.transform.position = new Vector3(0, 0, 20);
            Host.Frame();

            Assert.Equal(new Vector3(50, 0, 50), local.transform.position);
            Assert.Equal(90f, local.transform.eulerAngles.y, 3);
            Assert.True(local.isInsideFactory);
            Assert.True(flashlight.isInFactory);
            Assert.Same(reverb.audioPresets[0], local.currentAudioTrigger);
            Assert.Contains(teleporter.doorAudios[0], exitAudio.oneShots);
            // Player index 0 is the local player.
            Assert.Equal(0, Vfx().playerID);
            // One frame later the effect follows the player's new position. By 5 seconds it is
            // gone.
            Host.Frame();
            Assert.Equal(local.transform.position, Vfx().transform.position);
            Host.Run(5f);
            Assert.Null(Vfx());
        }

        [Fact]
        public void ABlockedEntranceMovesNobodyAndTheServerIgnoresABadPlayerIndex()
        {
            var teleporter = Teleporter(withEntrancePoint: false);
            Host.Frame();

            local.transform.position = new Vector3(0, 0, 20);
            Host.Frame();
            // Indices 7 and -1 are out of range and must move nobody and spawn no effect.
            teleporter.TeleportPlayerServerRpc(7);
            teleporter.TeleportPlayerServerRpc(-1);

            // With no exit point, the local player gets the blocked tip and stays at the entrance.
            Assert.Equal("The entrance appears to be blocked.", HUDManager.Instance.lastTip);
            Assert.Equal(new Vector3(0, 0, 20), local.transform.position);
            Assert.False(local.isInsideFactory);
            Assert.Null(Vfx());
        }

        [Fact]
        public void AnotherPlayersTeleportMovesThatPlayerAndPlaysTheDoors()
        {
            var teleporter = Teleporter();
            Host.Frame();
            remote.transform.position = new Vector3(0, 0, 20);
            Host.Frame();
            Assert.False(local.isInsideFactory);

            // Index 1 is the remote player. The server moves it even though its own trigger entry
            // sent nothing locally.
            teleporter.TeleportPlayerServerRpc(1);

            Assert.Equal(new Vector3(50, 0, 50), remote.transform.position);
            Assert.Equal(90f, remote.transform.eulerAngles.y, 3);
            Assert.True(remote.isInsideFactory);
            Assert.Contains("Activate", teleporter.GetComponent<Animator>().triggers);
            Assert.Contains(teleporter.doorAudios[0], teleporter.entrancePointAudio.oneShots);
            Assert.Contains(teleporter.doorAudios[0], exitAudio.oneShots);
            Assert.Equal(1, Vfx().playerID);
            // The local player is unaffected.
            Assert.NotEqual(new Vector3(50, 0, 50), local.transform.position);

            // A door sound on a client that has not looked up the exit yet, then on an exit with
            // no audio source: the entrance still plays it.
            teleporter = Teleporter();
            // Called on the second teleporter, which has not resolved the exit yet, this still
            // reaches exitAudio.
            teleporter.PlayAudioAtTeleportPositionsServerRpc();
            Assert.Contains(teleporter.doorAudios[0], exitAudio.oneShots);
            // A frame runs so that the destroy takes effect before the next call.
            UnityEngine.Object.Destroy(exitAudio);
            Host.Frame();
            teleporter.PlayAudioAtTeleportPositionsServerRpc();
            // The entrance has now played the door clip twice even though the exit had no source.
            Assert.Equal(2, teleporter.entrancePointAudio.oneShots.Count);
        }

        [Fact]
        public void ANormalTeleportMovesTheLocalPlayerToItsPoint()
        {
            var teleport = New("Ladder", Vector3.zero).AddComponent<NormalTeleport>();
            Host.Set(teleport, "telePoint", New("Ladder top", new Vector3(3, 10, 3)).transform);

            // Moves the local player straight to telePoint with no delay.
            teleport.Teleport();

            Assert.Equal(new Vector3(3, 10, 3), local.transform.position);
        }
    }
}
