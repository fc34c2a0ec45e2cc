using System;
using System.IO;
using BepInEx;
using GameNetcodeStuff;
using Stubs;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// The engine has global state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tartarus.Tests
{
    /// <summary>
    /// Each test starts a host lobby with two players, the local one first and a remote one far
    /// away, and loads the plugin on a config file of its own.
    /// </summary>
    public abstract class HostTest
    {
        protected readonly PlayerControllerB local, remote;
        protected AudioSource music1, music2;

        protected HostTest()
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "tartarus-tests", Guid.NewGuid().ToString());
            var players = Host.StartLobby(2);
            local = players[0];
            remote = players[1];
            remote.transform.position = new Vector3(500, 0, 500);
            // Each test is a new game process: no patches from an earlier load.
            Plugin.Harmony.UnpatchAll(Plugin.Harmony.Id);
            Host.LoadPlugin<Plugin>();
            UnityEngine.Random.InitState(1);
            Plugin.moonEntryPlayCount = 0;
        }

        protected static GameObject New(string name, Vector3 position, GameObject parent = null)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.parent = parent.transform;
            g.transform.position = position;
            return g;
        }

        protected static AudioClip Clip(string name) => new() { name = name };

        protected static AudioSource Source(GameObject g)
        {
            var source = g.AddComponent<AudioSource>();
            source.clip = Clip(g.name + " sound");
            return source;
        }

        protected static T Item<T>(string name, Vector3 position, int value = 0) where T : GrabbableObject
        {
            var g = New(name, position);
            g.layer = 6;
            g.AddComponent<Collider>();
            g.AddComponent<NetworkObject>();
            var item = g.AddComponent<T>();
            item.itemProperties = new Item { itemName = name };
            item.scrapValue = value;
            return item;
        }

        protected static void Hold(PlayerControllerB player, GrabbableObject item)
        {
            item.isHeld = item.hasBeenHeld = true;
            item.playerHeldBy = player;
            player.ItemSlots[0] = player.currentlyHeldObjectServer = item;
        }

        /// <summary>A tarot card prefab with its glow light.</summary>
        protected static GameObject CardPrefab(string name)
        {
            var prefab = Host.Prefab(name);
            prefab.AddComponent<NetworkObject>();
            var card = prefab.AddComponent<TarotCard>();
            card.tarotLight = new GameObject("Glow");
            card.tarotLight.transform.parent = prefab.transform;
            return prefab;
        }

        /// <summary>The interior's network controller and music controller with its songs and two sources.</summary>
        protected TartarusInteriorController Interior(int songs = 3)
        {
            New("Network controller", Vector3.zero).AddComponent<TartarusInteriorNetworkController>();
            var interior = New("Interior", Vector3.zero).AddComponent<TartarusInteriorController>();
            for (int i = 0; i < songs; i++) interior.tartarusSongs.Add(Clip("Block song " + i));
            Host.Set(interior, "velvetRoomSong", Clip("Velvet room song"));
            Host.Set(interior, "musicSource1", music1 = interior.gameObject.AddComponent<AudioSource>());
            Host.Set(interior, "musicSource2", music2 = interior.gameObject.AddComponent<AudioSource>());
            Host.Set(interior, "fadeSourceSpeed", 1f);
            return interior;
        }
    }
}
