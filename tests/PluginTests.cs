/*
 * Checks how the plugin handles its BepInEx config file. A first load writes every entry with its
 * default, applies the Harmony door patch and prints its startup messages. Edited values are read
 * back on the next load, and out-of-range values are clamped and written back. Each test changes
 * the file on disk with Edit and then calls Host.LoadPlugin.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Stubs;
using Xunit;

namespace Tartarus.Tests
{
    public class PluginTests : HostTest
    {
        /// <summary>
        /// The path comes from an entry's own ConfigFile, so the tests edit the file that the
        /// plugin reads.
        /// </summary>
        static string ConfigFile => Plugin.MusicEnabled.ConfigFile.ConfigFilePath;

        /// <summary>
        /// Replaces the value only on lines that start with "entry = " and leaves every other line
        /// untouched. If no line matches, the file is rewritten unchanged.
        /// </summary>
        static void Edit(string entry, string value)
        {
            var lines = File.ReadAllLines(ConfigFile).Select(l => l.StartsWith(entry + " = ") ? $"{entry} = {value}" : l);
            File.WriteAllLines(ConfigFile, lines);
        }

        [Fact]
        public void FirstLoadWritesEveryEntryWithItsDefaultPatchesTheDoorAndRunsTheNetcodeInitializers()
        {
            // Deleting the file and removing the plugin's patches forces a true first load.
            File.Delete(ConfigFile);
            Plugin.Harmony.UnpatchAll(Plugin.Harmony.Id);
            var console = Console.Out;
            var log = new StringWriter();
            // Console output is captured so the startup messages can be checked. The finally block
            // restores the console even if loading throws.
            Console.SetOut(log);
            try
            {
                Host.LoadPlugin<Plugin>();
            }
            finally
            {
                Console.SetOut(console);
            }

            var text = File.ReadAllText(ConfigFile);
            Assert.EndsWith("com.github.Bratavio.Tartarus.cfg", ConfigFile);
            // Counts the non-comment "key = value" lines. There are 21 entries in all.
            Assert.Equal(21, text.Split('\n').Count(l => l.Contains(" = ") && !l.StartsWith("#")));
            Assert.Contains("[Tarot Cards]", text);
            Assert.Contains("Tarot card spawn chance = 30", text);
            Assert.Contains("Max volume of songs = 0.15", text);
            Assert.Contains("Enable music = true", text);
            Assert.Contains("# Acceptable value range: From 0 to 100", text);
            Assert.Contains("Configure the value of the reward for killing The Reaper.", text);

            var patches = Harmony.GetPatchInfo(typeof(HangarShipDoor).GetMethod(nameof(HangarShipDoor.SetDoorOpen)));
            // Exactly one postfix, OpenDoorPatch, is on HangarShipDoor.SetDoorOpen.
            Assert.Equal("OpenDoorPatch", Assert.Single(patches.Postfixes).PatchMethod.Name);
            Assert.Contains("Thank you for trying out Tartarus!", log.ToString());
            Assert.DoesNotContain("NetcodePatcher Failed!", log.ToString());
        }

        [Fact]
        public void AnEditedValueIsReadOnTheNextLoad()
        {
            Edit("Reaper reward value", "750");
            Edit("Enable music", "false");

            Host.LoadPlugin<Plugin>();

            Assert.Equal(750, Plugin.ReaperRewardValue.Value);
            Assert.False(Plugin.MusicEnabled.Value);
            // An entry that was not edited keeps its default of 3.
            Assert.Equal(3, Plugin.ReaperGunDamage.Value);
        }

        [Fact]
        public void ValuesOutsideTheirRangeAreClamped()
        {
            Edit("Tarot card spawn chance", "150");
            Edit("Max volume of songs", "2");
            Edit("World tarot card spawn chance", "-5");

            Host.LoadPlugin<Plugin>();

            Assert.Equal(100, Plugin.TarotSpawnChance.Value);
            Assert.Equal(1f, Plugin.MusicMaxVolume.Value);
            Assert.Equal(0, Plugin.WorldTarotSpawnChance.Value);
            // The clamped value is also written back to the file.
            Assert.Contains("Tarot card spawn chance = 100", File.ReadAllText(ConfigFile));
        }
    }
}
