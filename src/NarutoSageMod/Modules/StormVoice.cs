using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Modules
{
    /// <summary>The mod's sound director: its two sound banks, its effect sounds, and one voice per speaker.</summary>
    public static class StormVoice
    {
        /// <summary>Off swaps the mod's effect sounds for the game's; null keeps the mod's.</summary>
        public static ConfigEntry<bool> effects;
        internal static readonly List<string> banks = new List<string>();
        /// <summary>A line takes this long before a line that waits for it follows.</summary>
        internal const float lineLength = 2f;

        public static void Init(string voiceBankFile, string sfxBankFile)
        {
            banks.Add(voiceBankFile);
            banks.Add(sfxBankFile);
            effects = Config.BindAndOptions("Sound", "Mod effects", true, "Use the mod's own effect sounds; off plays the game's instead");
            Log.Info("sound banks " + voiceBankFile + ", " + sfxBankFile);
        }

        public static string Sfx(string[] pool, string gameFallback)
        {
            if ((effects != null && !effects.Value) || pool == null || pool.Length == 0) return gameFallback;
            return pool[Random.Range(0, pool.Length)];
        }

        /// <summary>With this chance, one of the lines on the speaker's voice; a line still playing is cut only by an interrupting one, and any other waits for it.</summary>
        public static void Say(GameObject speaker, string[] lines, float chance = 1f, bool interrupt = false)
        {
            if (!speaker || lines == null || lines.Length == 0) return;
            if (chance < 1f && Random.value >= chance) return;
            var box = speaker.GetComponent<VoiceBox>() ?? speaker.AddComponent<VoiceBox>();
            string line = lines[Random.Range(0, lines.Length)];
            if (box.Speaking && !interrupt)
            {
                box.waiting.Enqueue(line);
                return;
            }
            if (box.Speaking) box.Stop();
            box.Play(line);
        }
    }

    /// <summary>A speaker's voice channel: the line it is saying, until when, and the lines waiting for it.</summary>
    public class VoiceBox : MonoBehaviour
    {
        internal string line;
        internal float until;
        internal readonly Queue<string> waiting = new Queue<string>();
        internal bool Speaking => line != null && Time.time < until;

        internal void Play(string next)
        {
            line = next;
            until = Time.time + StormVoice.lineLength;
            Util.PlaySound(line, gameObject);
        }

        internal void Stop()
        {
            Util.PlaySound("Stop_" + line, gameObject);
            line = null;
        }

        void Update()
        {
            if (!Speaking && waiting.Count > 0) Play(waiting.Dequeue());
        }

        /// <summary>Stops the line playing, and those waiting.</summary>
        public static void Hush(GameObject speaker)
        {
            var box = speaker ? speaker.GetComponent<VoiceBox>() : null;
            if (!box) return;
            box.waiting.Clear();
            if (box.Speaking) box.Stop();
        }
    }

    /// <summary>Lets the death state ragdoll the model.</summary>
    internal static class Ragdoll
    {
        internal static void Setup(GameObject model)
        {
            var bones = new List<Transform>();
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
                if (t != model.transform && !t.GetComponent<HitBox>() && !t.name.StartsWith("Tail")) bones.Add(t);
            model.AddComponent<RagdollController>().bones = bones.ToArray();
        }
    }
}
