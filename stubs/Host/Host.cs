// The host's part of the stand-in, shared by the example and the tests: what the game, its
// netcode and BepInEx do around the plugin. It starts a host lobby, loads a plugin as the
// chainloader does, sets serialized fields as the asset bundle's loader does, makes prefab
// assets, runs frames and fires the level's scrap-spawned event.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalLevelLoader;
using Unity.Netcode;
using UnityEngine;
using WeatherRegistry;

namespace Stubs
{
    public static class Host
    {
        /// <summary>
        /// A new scene with a host lobby: the network manager hosting, the round with its players
        /// (the local one first, each on its own client), the level, the HUD, the time of day and
        /// the ship's door.
        /// </summary>
        public static PlayerControllerB[] StartLobby(int players = 1)
        {
            Scene.Clear();
            Chainloader.PluginInfos.Clear();
            DungeonManager.GlobalDungeonEvents = new DungeonEvents();
            WeatherManager.currentWeathers.Clear();

            new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
            var round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            round.elevatorTransform = new GameObject("Elevator").transform;
            round.allPlayerScripts = Enumerable.Range(0, players).Select(NewPlayer).ToArray();
            round.connectedPlayersAmount = players - 1;
            var level = new SelectableLevel { name = "Tartarus" };
            new GameObject("RoundManager").AddComponent<RoundManager>().currentLevel = level;
            new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = round.allPlayerScripts[0];
            new GameObject("HUDManager").AddComponent<HUDManager>();
            new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
            new GameObject("HangarShipDoor").AddComponent<HangarShipDoor>();
            return round.allPlayerScripts;
        }

        static PlayerControllerB NewPlayer(int id)
        {
            var body = new GameObject("Player" + id) { tag = "Player", layer = 3 };
            body.AddComponent<Collider>();
            body.AddComponent<NetworkObject>().OwnerClientId = (ulong)id;
            var player = body.AddComponent<PlayerControllerB>();
            player.playerClientId = player.actualClientId = (ulong)id;
            player.isPlayerControlled = true;
            player.thisPlayerBody = body.transform;
            var camera = new GameObject("PlayerCamera");
            camera.transform.parent = body.transform;
            camera.transform.position = new Vector3(0, 1.6f, 0);
            player.gameplayCamera = camera.AddComponent<Camera>();
            return player;
        }

        /// <summary>Loads the plugin as BepInEx's chainloader does: on its own object, listed by its GUID.</summary>
        public static T LoadPlugin<T>() where T : BaseUnityPlugin
        {
            var plugin = new GameObject(typeof(T).Name).AddComponent<T>();
            Chainloader.PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            return plugin;
        }

        /// <summary>Sets a serialized field, private or not, as the asset bundle's loader does.</summary>
        public static void Set(object component, string field, object value)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null) continue;
                info.SetValue(component, value);
                return;
            }
            throw new ArgumentException($"{component.GetType().Name} has no field {field}");
        }

        /// <summary>A prefab asset: not in the scene, it gets no frames and is not found; Instantiate puts copies in.</summary>
        public static GameObject Prefab(string name) => new(name) { asset = true };

        public static void Frame(float dt = 0.02f) => Scene.Frame(dt);

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (int i = (int)Math.Round(seconds / dt); i > 0; i--) Scene.Frame(dt);
        }

        /// <summary>What the level does once its scrap has spawned: fires LethalLevelLoader's event.</summary>
        public static void SpawnedScrap() => DungeonManager.GlobalDungeonEvents.onSpawnedScrapObjects.Invoke();
    }
}
