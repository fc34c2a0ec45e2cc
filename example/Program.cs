// The start: does the host's part around the plugin on the stand-in host in stubs/. It starts a
// host lobby, loads the plugin as BepInEx's chainloader does, builds the smallest interior (as
// the asset bundle's scene would hold it), opens the ship door, walks the local player into a
// floor's volume, opens the loot chest, and prints what happened.
using System;
using Stubs;
using Tartarus;
using Unity.Netcode;
using UnityEngine;

// StartLobby clears the scene and the chainloader's list before hosting, so each run starts fresh;
// with the default of one player, index 0 is the local player that GameNetworkManager points at.
var player = Host.StartLobby()[0];
// The plugin's base constructor opens the config file, reads any values already in it and writes
// it back, so the settings printed next reflect that file.
var plugin = Host.LoadPlugin<Plugin>();
Console.WriteLine($"Config file: {plugin.Config.ConfigFilePath}");
Console.WriteLine($"Read from it: Enable music = {Plugin.MusicEnabled.Value}, Max volume of songs = {Plugin.MusicMaxVolume.Value}, " +
                  $"Tarot card spawn chance = {Plugin.TarotSpawnChance.Value}, Reaper reward value = {Plugin.ReaperRewardValue.Value}");

new GameObject("TartarusNetworkController").AddComponent<TartarusInteriorNetworkController>();
var interior = new GameObject("TartarusInterior").AddComponent<TartarusInteriorController>();
interior.tartarusSongs.Add(new AudioClip { name = "Block 1 song" });
interior.tartarusSongs.Add(new AudioClip { name = "Block 2 song" });
var sources = new[] { interior.gameObject.AddComponent<AudioSource>(), interior.gameObject.AddComponent<AudioSource>() };
// Set looks up a field by name on the type and each base type, private ones too, and throws
// ArgumentException when none has it, so these names must match the controller's fields.
Host.Set(interior, "musicSource1", sources[0]);
Host.Set(interior, "musicSource2", sources[1]);
Host.Set(interior, "fadeSourceSpeed", 3f);

var floor = new GameObject("Block 2 volume");
floor.transform.position = new Vector3(20, 0, 0);
floor.transform.localScale = new Vector3(4, 4, 4);
floor.AddComponent<Collider>().isTrigger = true;
floor.AddComponent<TartarusVolumeController>().blockNum = 1;

var chest = new GameObject("Loot chest");
chest.transform.position = new Vector3(0, 0, 10);
chest.AddComponent<NetworkObject>();
var chestController = chest.AddComponent<TartarusChestController>();
var spawnPoint = new GameObject("Spawn point");
spawnPoint.transform.parent = chest.transform;
spawnPoint.transform.position = new Vector3(0, 1, 10);
chestController.detectArea = new GameObject("Detect area").transform;
chestController.detectArea.parent = chest.transform;
chestController.detectArea.position = chest.transform.position;
Host.Set(chestController, "instantiatePosition", spawnPoint.transform);
Host.Set(chestController, "animator", chest.AddComponent<Animator>());
Host.Set(chestController, "audioSource", chest.AddComponent<AudioSource>());

var cup = new GameObject("Golden cup") { layer = 6 };
cup.transform.position = new Vector3(0, 0, 10.5f);
cup.AddComponent<Collider>();
cup.AddComponent<NetworkObject>();
var item = cup.AddComponent<GrabbableObject>();
item.itemProperties = new Item { itemName = "Golden cup" };
item.scrapValue = 80;

Host.Frame();
// Calling SetDoorOpen itself, rather than setting doorsOpen, lets the plugin's postfix on that
// method run.
UnityEngine.Object.FindObjectOfType<HangarShipDoor>().SetDoorOpen();
player.isInsideFactory = true;
// The player is placed at the centre of the floor's 4-unit trigger volume.
player.transform.position = floor.transform.position;
// With the default 0.02-second step, Run(1.5f) rounds 1.5 / 0.02 to 75 frames.
Host.Run(1.5f);
chestController.OpenChest();
// This runs 150 frames.
Host.Run(3f);

// The item is read from the chest controller after it has had three seconds to act.
var shown = chestController.objectToSpawn.GetComponent<GrabbableObject>();
Console.WriteLine($"Chest item: {shown.itemProperties.itemName}, worth {shown.scrapValue}, shown = {shown.gameObject.activeSelf} at {shown.transform.position}");
// Only sources that are playing print, so a silent source prints no line.
foreach (var source in sources)
    if (source.isPlaying) Console.WriteLine($"Song playing: {source.clip.name} at volume {source.volume}");
