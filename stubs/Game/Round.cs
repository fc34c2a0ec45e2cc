// Stand-in for the game's round, level and HUD classes that the plugin calls: StartOfRound,
// RoundManager, SelectableLevel, Item, GameNetworkManager, HUDManager, TimeOfDay, the ship
// door, the reverb presets, turrets, mines and the enums the plugin names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public PlayerControllerB[] allPlayerScripts;
    public int connectedPlayersAmount;
    public bool allPlayersDead;
    public bool inShipPhase;
    public Transform elevatorTransform;
    public int randomMapSeed;

    void Awake() => Instance = this;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }

    public SelectableLevel currentLevel;
    public Transform spawnedScrapContainer;
    public float scrapValueMultiplier = 1f;
    public int totalScrapValueInLevel;
    public int numberOfEnemiesInScene;

    void Awake() => Instance = this;

    /// <summary>An index picked at random, each with the chance of its weight in the total; -1 when all weigh 0.</summary>
    public int GetRandomWeightedIndexList(List<int> weights, System.Random randomSeed = null)
    {
        int roll = (randomSeed ?? new System.Random()).Next(weights.Sum());
        for (int i = 0; i < weights.Count; i++)
        {
            if (roll < weights[i]) return i;
            roll -= weights[i];
        }
        return -1;
    }
}

public class SelectableLevel : ScriptableObject
{
    public List<SpawnableItemWithRarity> spawnableScrap = new();
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class Item : ScriptableObject
{
    public string itemName;
    public int itemId;
    public int minValue;
    public int maxValue;
    public GameObject spawnPrefab;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    public PlayerControllerB localPlayerController;

    void Awake() => Instance = this;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }

    public string lastTip;
    public ScreenShakeType? lastShake;

    void Awake() => Instance = this;

    /// <summary>
    /// This only records the body text and writes it to the console; no tip appears on any HUD.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        lastTip = bodyText;
        Console.WriteLine($"[Tip] {headerText}: {bodyText}");
    }

    public void ShakeCamera(ScreenShakeType shakeType) => lastShake = shakeType;
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; private set; }

    public LevelWeatherType currentLevelWeather = LevelWeatherType.None;

    void Awake() => Instance = this;
}

public enum LevelWeatherType
{
    None = -1,
    Rainy = 1,
    Flooded = 4,
    Eclipsed = 5
}

public class AudioReverbPresets : MonoBehaviour
{
    public AudioReverbTrigger[] audioPresets;
}

public class AudioReverbTrigger : NetworkBehaviour
{
    public void ChangeAudioReverbForPlayer(PlayerControllerB pScript) => pScript.currentAudioTrigger = this;
}

public class HangarShipDoor : NetworkBehaviour
{
    public bool doorsOpen;

    // The plugin's Harmony postfix hooks this method, so it must not be inlined.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetDoorOpen() => doorsOpen = true;
}

public interface IHittable
{
    bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1);
}

public class Turret : NetworkBehaviour, IHittable
{
    public int timesHit;

    /// <summary>
    /// This only counts the hit; in the game a hit turret goes berserk.
    /// </summary>
    public bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        timesHit++;
        return true;
    }
}

public class Landmine : NetworkBehaviour, IHittable
{
    public int timesHit;

    /// <summary>
    /// This only counts the hit; in the game a hit landmine explodes.
    /// </summary>
    public bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        timesHit++;
        return true;
    }
}

public enum CauseOfDeath
{
    Unknown,
    Bludgeoning,
    Mauling,
    Gunshots
}

public enum ScreenShakeType
{
    Big
}
