// Stand-in for the WeatherRegistry mod: the plugin that BepInEx lists as "mrov.WeatherRegistry",
// and the weather it set for each level by name (a base weather by its LevelWeatherType name,
// or a modded one).
using System.Collections.Generic;
using BepInEx;

namespace WeatherRegistry
{
    [BepInPlugin("mrov.WeatherRegistry", "WeatherRegistry", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
    }

    public static class WeatherManager
    {
        internal static readonly Dictionary<SelectableLevel, string> currentWeathers = new();

        public static void SetWeather(SelectableLevel level, string weatherName) => currentWeathers[level] = weatherName;

        public static string GetCurrentWeatherName(SelectableLevel level) =>
            currentWeathers.TryGetValue(level, out var name) ? name : LevelWeatherType.None.ToString();
    }
}
