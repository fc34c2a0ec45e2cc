// Stand-in for LethalLevelLoader's global dungeon events: the event that fires once the level's
// scrap has spawned.
using System;
using System.Collections.Generic;
using System.Linq;

namespace LethalLevelLoader
{
    public static class DungeonManager
    {
        public static DungeonEvents GlobalDungeonEvents { get; internal set; } = new();
    }

    public class DungeonEvents
    {
        public ExtendedEvent onSpawnedScrapObjects = new();
    }

    public class ExtendedEvent
    {
        readonly List<Action> listeners = new();

        public void AddListener(Action listener) => listeners.Add(listener);

        public void RemoveListener(Action listener) => listeners.Remove(listener);

        /// <summary>Calls the listeners there were when it started, so a listener may remove itself.</summary>
        public void Invoke()
        {
            foreach (var listener in listeners.ToList()) listener();
        }
    }
}
