// The host driver (not the game's code): does what the loader and the game do around a plug-in, for the example and the tests.
using System;
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

namespace Host
{
    public class Driver
    {
        public BaseUnityPlugin plugin;
        public List<string> Log => World.log;

        /// <summary>The loader's part: a fresh world, the plugin constructed on its own object and woken.</summary>
        public static Driver Load(Type pluginType)
        {
            World.Reset();
            var d = new Driver();
            var manager = new GameObject("BepInEx_Manager");
            d.plugin = (BaseUnityPlugin)manager.AddComponent(pluginType);
            World.Log($"[Host] loaded plugin {d.plugin.Info.Metadata.Name} {d.plugin.Info.Metadata.Version}");
            return d;
        }

        /// <summary>Steps the world in fixed steps of Time.fixedDeltaTime for about this many seconds.</summary>
        public void Step(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / Time.fixedDeltaTime));
            for (int i = 0; i < n; i++) World.Tick();
        }
    }
}
