using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using R2API;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // Senjutsu points held by a body: every whole point gathered lives for 15 s, and a Rasengan
    // or Special spends all points held at that moment. The count is mirrored into a buff so
    // clients can show it.
    public class Senjutsu : MonoBehaviour
    {
        public static R2API.DamageAPI.ModdedDamageType burst;
        /// <summary>
        /// SetBuffCount cannot show more than this, so clients see at most 255.
        /// </summary>
        public const int syncedCap = 255;
        CharacterBody body;
        // Fractions gathered so far; whole points move into the queue.
        float pending;

        // Marks the damage dealt by Burst.
        public static void Init()
        {
            burst = R2API.DamageAPI.ReserveDamageType();
        }

        public static bool IsBurst(DamageInfo damageInfo) => damageInfo != null && DamageAPI.HasModdedDamageType(damageInfo, burst);

        // Adds gathered Senjutsu to the body. Server-only.
        public static void Add(CharacterBody body, float amount)
        {
            if (!NetworkServer.active || !body || amount <= 0f) return;

            var holder = body.GetComponent<Senjutsu>();
            if (!holder)
            {
                holder = body.gameObject.AddComponent<Senjutsu>();
                holder.body = body;
            }
            holder.pending += amount;
            // Every point completed by this call shares the same expiry, 15 s from now.
            float expiry = Time.fixedTime + 15f;
            // A point only counts once it is whole.
            while (holder.pending >= 1f)
            {
                holder.pending -= 1f;
                // Expiries are added in time order, so the queue front always expires first.
                holder.expiries.Enqueue(expiry);
            }
            SenjutsuStats.Gathered(amount);
            holder.Sync();
        }

        // Spends every live point and empties the body. Server-only; returns the points
        // spent (0 = uncharged cast).
        public static int Spend(CharacterBody body, bool special)
        {
            var holder = body ? body.GetComponent<Senjutsu>() : null;
            // A missing body, client call or empty queue gives 0 without touching stats.
            if (!NetworkServer.active || !holder || holder.expiries.Count == 0) return 0;

            int points = holder.expiries.Count;
            holder.expiries.Clear();
            holder.Sync();
            SenjutsuStats.Count(points, special);
            return points;
        }

        // Points currently held: exact on the server, the capped buff count on a client.
        public static int Known(CharacterBody body)
        {
            if (!body) return 0;
            var holder = NetworkServer.active ? body.GetComponent<Senjutsu>() : null;
            // Also the path on the server for a body that has never gathered.
            if (!holder) return SageBuffs.senjutsuBuff ? body.GetBuffCount(SageBuffs.senjutsuBuff) : 0;
            return holder.expiries.Count;
        }

        // Blast around position scaled by the points spent; returns how many were hit.
        public static int Burst(GameObject attacker, GameObject inflictor, TeamIndex team, float damageStat,
            bool crit, Vector3 position, float radius, int points, DamageTypeCombo damageType)
        {
            const float blastDamageMul = 0.7f;
            // Damage grows linearly: 4 points at damage 12 gives 12 * 0.7 * 4 = 33.6 per target,
            // no falloff.
            float baseDamage = damageStat * blastDamageMul * points;
            var blast = new BlastAttack
            {
                attacker = attacker,
                inflictor = inflictor,
                teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = position,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = baseDamage,
                baseForce = 0f,
                crit = crit,
                damageType = damageType,
                damageColorIndex = DamageColorIndex.Poison,
                procCoefficient = 1f,
            };
            DamageAPI.AddModdedDamageType(blast, burst);
            int victims = blast.Fire().hitCount;
            if (victims > 0 && SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData
                {
                    origin = position,
                    scale = Mathf.Min(radius, 3f + 0.15f * points)
                }, true);
            return victims;
        }

        readonly Queue<float> expiries = new Queue<float>();
        /// <summary>
        /// -1 forces the first Sync to write the buff even for a count of 0.
        /// </summary>
        int shown = -1;

        void FixedUpdate()
        {
            if (!NetworkServer.active || !body) return;   // server-only
            bool changed = false;
            while (expiries.Count > 0 && expiries.Peek() <= Time.fixedTime)
            {
                expiries.Dequeue();
                changed = true;
            }
            if (changed) Sync();
        }

        void Sync()
        {
            int count = Mathf.Min(expiries.Count, syncedCap);
            // Skipped when the capped count is unchanged, so nothing is written above 255
            // repeatedly.
            if (count == shown || !SageBuffs.senjutsuBuff || !body) return;
            shown = count;
            body.SetBuffCount(SageBuffs.senjutsuBuff.buffIndex, count);
        }
    }

    // Running totals of gathered and spent Senjutsu; Report returns them and starts over.
    public static class SenjutsuStats
    {
        /// <summary>
        /// Index 0 is Rasengan, index 1 Special.
        /// </summary>
        static readonly int[] casts = new int[2], points = new int[2];
        static float gathered;

        public static void Count(int spent, bool special)
        {
            int i = special ? 1 : 0;
            casts[i]++;
            points[i] += spent;
        }

        public static void Gathered(float amount) => gathered += amount;

        public static string Report()
        {
            string line = $"\n    senjutsu cashed: Rasengan {Line(0)}; Special {Line(1)}; gathered {gathered:0};";
            casts[0] = casts[1] = points[0] = points[1] = 0;
            gathered = 0f;
            return line;
        }

        static string Line(int art) =>
            $"{casts[art]}x, {points[art]} points (avg {(float)points[art] / Mathf.Max(1, casts[art]):0.0})";
    }
}
