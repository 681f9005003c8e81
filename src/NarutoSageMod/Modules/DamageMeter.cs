using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;

namespace NarutoSageMod.Modules
{
    /// <summary>The damage the tracked bodies dealt this stage, line by line, written to the log when the next stage begins.</summary>
    public static class DamageMeter
    {
        /// <summary>A line of its own for some blows; null puts the blow on its skill slot's line.</summary>
        public static Func<DamageInfo, string> tag;
        /// <summary>A note written under the stage's lines.</summary>
        public static Func<string> stageNote;
        static string label;
        static Func<CharacterBody, bool> tracked;
        static readonly Dictionary<string, float> lines = new Dictionary<string, float>();

        public static void Init(string meterLabel, Func<CharacterBody, bool> isTracked)
        {
            label = meterLabel;
            tracked = isTracked;
            GlobalEventManager.onServerDamageDealt += OnDamage;
            Stage.onServerStageBegin += stage => Flush();
        }

        static void OnDamage(DamageReport report)
        {
            if (!report.attackerBody || !tracked(report.attackerBody) || report.damageInfo == null) return;
            string line = tag?.Invoke(report.damageInfo) ?? report.damageInfo.damageType.damageSource.ToString();
            lines.TryGetValue(line, out float sum);
            lines[line] = sum + report.damageDealt;
        }

        /// <summary>The stage's report, emptied.</summary>
        public static string Flush()
        {
            if (lines.Count == 0) return null;
            string report = label + ": " + string.Join(", ", lines.OrderByDescending(l => l.Value).Select(l => $"{l.Key} {l.Value:0}"));
            string note = stageNote?.Invoke();
            if (!string.IsNullOrEmpty(note)) report += "\n" + note;
            lines.Clear();
            Log.Info(report);
            return report;
        }
    }

    /// <summary>A short freeze of the attacker's animation when a tracked body's blow lands.</summary>
    public static class HitStop
    {
        public const float duration = 0.06f;

        public static void Init(Func<CharacterBody, bool> applies) => GlobalEventManager.onServerDamageDealt += report =>
        {
            var body = report.attackerBody;
            if (!body || report.damageInfo == null || report.damageInfo.procCoefficient <= 0f || !applies(body)) return;
            var animator = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<UnityEngine.Animator>() : null;
            if (!animator || animator.speed == 0f) return;
            float speed = animator.speed;
            animator.speed = 0f;
            body.gameObject.AddComponent<Release>().Set(animator, speed);
        };

        class Release : UnityEngine.MonoBehaviour
        {
            UnityEngine.Animator animator; float speed, left = duration;
            public void Set(UnityEngine.Animator a, float s) { animator = a; speed = s; }
            void FixedUpdate()
            {
                left -= UnityEngine.Time.fixedDeltaTime;
                if (left > 0f) return;
                if (animator) animator.speed = speed;
                Destroy(this);
            }
        }
    }
}
