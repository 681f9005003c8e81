using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>The mod's settings and the keys it reads.</summary>
    public static class Config
    {
        public static ConfigFile MyConfig;

        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description) =>
            MyConfig.Bind(section, name, defaultValue, new ConfigDescription(description));

        /// <summary>The label of a key for the lobby, with the d-pad named beside it when the pad can press it too.</summary>
        public static string KeyLabel(string key, bool dpad) => dpad ? $"[{key}] / D-pad" : $"[{key}]";

        /// <summary>The shortcut's main key went down this frame with all its modifiers held.</summary>
        public static bool GetKeyPressed(KeyboardShortcut shortcut) => shortcut.IsDown();

        /// <summary>The local user's gamepad d-pad (down when true, up otherwise) went down this frame.</summary>
        public static bool DPadPressed(LocalUser user, bool down)
        {
            if (user == null || user.inputPlayer == null) return false;
            foreach (Rewired.Joystick pad in user.inputPlayer.controllers.Joysticks)
            {
                var gamepad = pad.GetTemplate<Rewired.IGamepadTemplate>();
                if (gamepad != null && (down ? gamepad.dPad.down : gamepad.dPad.up).justPressed) return true;
            }
            return false;
        }
    }
}
