/*
 * At start, either fires an animator trigger or hides this object, depending on whether the
 * level's weather matches preferredState. If WeatherRegistry is loaded, the weather name is
 * compared as a string; otherwise the vanilla weather enum is compared.
 */
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using UnityEngine;
using WeatherRegistry;

namespace Tartarus;

public class TogglePerWeather : MonoBehaviour
{
    public bool isAnimator;

    [Header("State")] public State preferredState;

    private void Start()
    {
        if (Enabled())
            WeatherRegistryCheck();
        else
            NonWeatherRegistryCheck();
    }

    /// <summary>
    /// Kept unoptimized and out of line so that the WeatherRegistry types are only reached when
    /// this runs, and Start calls it only after Enabled finds the plugin.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
    public void WeatherRegistryCheck()
    {
        // The enum name must equal the registry's weather name, for triggering and disabling
        // alike.
        if (preferredState.ToString() == WeatherManager.GetCurrentWeatherName(RoundManager.Instance.currentLevel) &&
            isAnimator)
            GetComponent<Animator>().SetTrigger(preferredState.ToString());
        else if (preferredState.ToString() != WeatherManager.GetCurrentWeatherName(RoundManager.Instance.currentLevel) && !isAnimator)
            gameObject.SetActive(false);
    }

    public void NonWeatherRegistryCheck()
    {
        if (WeatherMatches() && isAnimator)
            GetComponent<Animator>().SetTrigger(preferredState.ToString());
        else if (!WeatherMatches() && !isAnimator)
            gameObject.SetActive(false);
    }

    public bool Enabled()
    {
        if (Chainloader.PluginInfos.ContainsKey("mrov.WeatherRegistry")) return true;

        return false;
    }

    public bool WeatherMatches()
    {
        // Only four states map to vanilla weather, so without WeatherRegistry the other states
        // never match and a non-animator object with one of them is hidden.
        if (preferredState == State.None && TimeOfDay.Instance.currentLevelWeather == LevelWeatherType.None) return true;

        if (preferredState == State.Eclipsed && TimeOfDay.Instance.currentLevelWeather == LevelWeatherType.Eclipsed)
            return true;

        if (preferredState == State.Rainy && TimeOfDay.Instance.currentLevelWeather == LevelWeatherType.Rainy)
            return true;

        if (preferredState == State.Flooded && TimeOfDay.Instance.currentLevelWeather == LevelWeatherType.Flooded)
            return true;

        return false;
    }

    /// <summary>
    /// Member names also serve as animator trigger names and as WeatherRegistry weather names.
    /// </summary>
    public enum State
    {
        None,
        Eclipsed,
        Rainy,
        Flooded,
        Forsaken,
        Hurricane,
        Hallowed,
        Earthquakes
    }
}
