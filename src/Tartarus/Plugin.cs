/*
 * Sets up the Tartarus mod under BepInEx. On load, Awake stores the logger and binds every config
 * entry into static properties that other code reads. It then applies the Harmony patches in this
 * assembly and invokes the assembly's RuntimeInitializeOnLoadMethod methods so the networked code
 * is registered. The nested patch hooks the ship door opening. When a Tartarus interior controller
 * exists, that patch asks the interior network controller, through a server RPC, to put scrap into
 * chests.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLevelLoader;
using System;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;

namespace Tartarus
{
    [BepInDependency("imabatby.lethallevelloader", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.github.teamxiaolan.dawnlib", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(Id, ModName, "1.3.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static counters that start at zero and keep their values for the rest of the game
        /// process, not just one lobby or round.
        /// </summary>
        internal static int moonEntryPlayCount = 0;
        internal static int velvetRoomEntryPlayCount = 0;

        private void Awake()
        {
            // Log has to be assigned before anything else runs, because the catch block in
            // NetcodePatch logs through it and would otherwise hit a null logger.
            Log = Logger;

            Log.LogDebug("Thank you for trying out Tartarus! I sincerely hope you enjoy the mod :) -Bratavio");

            // Configs are bound before patching, so any patched method that reads the static
            // entries finds them assigned.
            BindConfigs();
            // Called without arguments, PatchAll applies the [HarmonyPatch] classes in this
            // plugin's own assembly, which includes HangarShipDoorPatch below.
            Harmony.PatchAll();
            NetcodePatch();
        }

        private void BindConfigs()
        {
            // Config.Bind returns the value already stored in the config file for this section and
            // key, or the default if there is none. Renaming a section or key creates a new entry,
            // and the old stored value is ignored.
            TartarusMoonEntryAnimation = Config.Bind("Animations", "Enable Tartarus Moon Entry Animation", true, "Toggles whether or not the animation for landing on Tartarus plays.");
            TartarusMoonEntryAnimationPlayCount = Config.Bind("Animations", "Times Tartarus Moon Entry Animation plays per session", 1, "Configure how many times animation for landing on Tartarus can play consecutively per session. (Only works if animation is Enabled)");

            VelvetRoomEntryAnimation = Config.Bind("Animations", "Enable velvet room Entry Animation", true, "Toggles whether or not the animation for entering the Velvet Room plays.");
            VelvetRoomScrapValueMultiplier = Config.Bind("Velvet Room", "Velvet room scrap value multiplier", 1.0f, "Configure how much to multiply the value of scrap traded in the Velvet Room (1.0 is default, 0.5 would be half value, and 2.0 would be double)");
            VelvetRoomLightBrightness = Config.Bind("Velvet Room", "Velvet room light brightness", 45.0f, "Controls how bright the massive light in the Velvet Room is");

            // The AcceptableValueRange makes BepInEx clamp the value to 0–100, so a file value of
            // 150 is read as 100.
            TarotSpawnChance = Config.Bind("Tarot Cards", "Tarot card spawn chance", 30, new ConfigDescription("Configure the spawn chance in % of a Tarot Card from breaking a Breakable Object. (0% - 100%", new AcceptableValueRange<int>(0, 100)));
            WorldTarotSpawnChance = Config.Bind("Tarot Cards", "World tarot card spawn chance", 1, new ConfigDescription("Configure the spawn chance in % of a Tarot Card from the 6th block being the World tarot. (0% - 100%", new AcceptableValueRange<int>(0, 100)));
            
            ReaperGunDamage = Config.Bind("The Reaper Options", "The Reaper gun damage", 3, "Configure the amount of damage dealt by each shot from The Reaper");
            ReaperBashDamage = Config.Bind("The Reaper Options", "The Reapers bash damage", 25, "Configure the amount of damage dealt by the bash attack from The Reaper");
            ReaperMaxBullets = Config.Bind("The Reaper Options", "The reaper bullet count", 6, "Configure the amount of bullets The Reaper can have when fully reloaded (WARNING: Animation/sound effect is designed to work around having 6 bullets, experiment with caution)");
            ReaperWanderSpeed = Config.Bind("The Reaper Options", "The Reaper wander speed", 3, "Configure how fast The Reaper moves while wandering.");
            ReaperStalkingSpeed = Config.Bind("The Reaper Options", "The Reaper stalk speed", 5, "Configure how fast The Reaper moves while stalking players.");
            ReaperRewardValue = Config.Bind("The Reaper Options", "Reaper reward value", 500, "Configure the value of the reward for killing The Reaper.");
            
            ShadowSlashDamage = Config.Bind("Normal Shadow Options", "Normal Shadow slash damage", 5, "Configure the amount of damage dealt by the slash attack from Normal Shadows");
            ShadowWanderSpeed = Config.Bind("Normal Shadow Options", "Normal Shadow wander speed", 3, "Configure how fast Normal Shadows move when wandering.");
            ShadowChaseSpeed = Config.Bind("Normal Shadow Options", "Normal Shadow chase speed", 7, "Configure how fast Normal Shadows move when chasing players.");

            WealthHandWanderSpeed = Config.Bind("Wealth Hand Options", "Wealth Hand wander speed", 2, "Configure how fast Wealth Hands move when wandering.");
            WealthHandFleeSpeed = Config.Bind("Wealth Hand Options", "Wealth Hand flee speed", 9, "Configure how fast Wealth Hands move when fleeing.");
            WealthHandRewardRarity = Config.Bind("Wealth Hand Options", "Wealth Hand reward rarity", 10, "Configure how expensive the tarots Wealth Hands drop are when exchanged.");

            MusicEnabled = Config.Bind("Music", "Enable music", true, "Configure whether music plays in the interior of Tartarus.");
            // Volume is clamped to the 0.0–1.0 range, so a value such as 2.0 in the file is read
            // as 1.0.
            MusicMaxVolume = Config.Bind("Music", "Max volume of songs", 0.15f, new ConfigDescription("Configure how loud each song will be when playing at max volume. Not recommended to set that high but if you want to lose your ears then go for it.", new AcceptableValueRange<float>(0.0f, 1.0f)));
        }

        /// <summary>
        /// Scans every type in this assembly and invokes each non-public static or instance method
        /// that carries RuntimeInitializeOnLoadMethodAttribute. Those methods are invoked here
        /// directly with no target and no arguments.
        /// </summary>
        private void NetcodePatch()
        {
            // A single try wraps the whole scan. If GetTypes or any invoked method throws, the
            // remaining types and methods are skipped, and the only trace is the error message
            // below.
            try
            {
                var types = Assembly.GetExecutingAssembly().GetTypes();
                foreach (var type in types)
                {
                    var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                    foreach (var method in methods)
                    {
                        // Passing false means only attributes declared directly on the method are
                        // matched, not inherited ones.
                        var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                        if (attributes.Length > 0)
                        {
                            method.Invoke(null, null);
                        }
                    }
                }
            }
            catch 
            {
                Log.LogError("NetcodePatcher Failed! This Is Very Bad.");
            }
        }

        /// <summary>
        /// Stays null until Awake assigns it, so static code that runs earlier cannot log through
        /// it.
        /// </summary>
        internal static ManualLogSource Log { get; private set; } = null;
        public const string ModName = "Tartarus";
        public const string Id = "com.github.Bratavio.Tartarus";
        public static string Name { get { return ModName; } }
        public static string Version { get { return "1.3.0"; } }
        /// <summary>
        /// Created once when the class is first used. Its id, "Tartarus", scopes the patches that
        /// PatchAll applies in Awake.
        /// </summary>
        internal static readonly Harmony Harmony = new Harmony("Tartarus");

        /// <summary>
        /// These entry properties are null until BindConfigs runs in Awake. Read their .Value to
        /// get the current setting.
        /// </summary>
        internal static ConfigEntry<bool> TartarusMoonEntryAnimation { get; private set; }
        internal static ConfigEntry<int> TartarusMoonEntryAnimationPlayCount { get; private set; }

        internal static ConfigEntry<bool> VelvetRoomEntryAnimation { get; private set; }
        internal static ConfigEntry<float> VelvetRoomScrapValueMultiplier { get; private set; }
        internal static ConfigEntry<float> VelvetRoomLightBrightness { get; private set; }

        internal static ConfigEntry<int> TarotSpawnChance{ get; private set; }
        internal static ConfigEntry<int> WorldTarotSpawnChance{ get; private set; }

        internal static ConfigEntry<int> ReaperGunDamage { get; private set; }
        internal static ConfigEntry<int> ReaperBashDamage { get; private set; }
        internal static ConfigEntry<int> ReaperMaxBullets { get; private set; }
        internal static ConfigEntry<int> ReaperWanderSpeed { get; private set; }
        internal static ConfigEntry<int> ReaperStalkingSpeed { get; private set; }
        internal static ConfigEntry<int> ReaperRewardValue { get; private set; }
        
        internal static ConfigEntry<int> ShadowSlashDamage { get; private set; }
        internal static ConfigEntry<int> ShadowWanderSpeed { get; private set; }
        internal static ConfigEntry<int> ShadowChaseSpeed { get; private set; }
        
        internal static ConfigEntry<int> WealthHandWanderSpeed { get; private set; }
        internal static ConfigEntry<int> WealthHandFleeSpeed { get; private set; }
        internal static ConfigEntry<int> WealthHandRewardRarity { get; private set; }
        
        internal static ConfigEntry<float> MusicMaxVolume { get; private set; }
        internal static ConfigEntry<bool> MusicEnabled { get; private set; }
        
        
        /// <summary>
        /// Nested inside Plugin so that Harmony.PatchAll discovers it along with the rest of the
        /// assembly.
        /// </summary>
        [HarmonyPatch(typeof(HangarShipDoor))]
        internal class HangarShipDoorPatch : NetworkBehaviour
        {
            /// <summary>
            /// As a postfix, this runs after each call to HangarShipDoor.SetDoorOpen, once the
            /// original method has finished.
            /// </summary>
            [HarmonyPatch(typeof(HangarShipDoor), "SetDoorOpen")]
            [HarmonyPostfix]
            public static void OpenDoorPatch(HangarShipDoor __instance)
            {
                // When no TartarusInteriorController instance exists, the postfix does nothing and
                // the door behaves as usual.
                if (TartarusInteriorController.Instance != null)
                {
                    // A ServerRpc is executed on the server, so the chests get their scrap there
                    // no matter which peer opened the door.
                    TartarusInteriorNetworkController.Instance.SetScrapToChestsServerRpc();
                }
            }
        }
    }
}
