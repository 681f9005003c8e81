using System.Collections.Generic;
using NarutoSageMod.Modules;
using KizunaMod;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    //Senjutsu Points: gathered by Rasengan hits, shared by the Special, and each lasts 15 seconds
    //from when it lands. The stack stays full while Naruto keeps his combo going, and the Special
    //spends whatever is there.
    public class Senjutsu : MonoBehaviour
    {
        public static R2API.DamageAPI.ModdedDamageType burst;

        //Naruto can sit at thousands of points; synced counts are capped so the HUD stays readable.
        public const int syncedCap = 255;

        readonly Queue<float> expiries = new Queue<float>();
        CharacterBody body;
        int shown = -1;
        float pending;

        public static void Init()
        {
            // Init must run before Burst or IsBurst is used.
            burst = R2API.DamageAPI.ReserveDamageType();
        }

        public static bool IsBurst(DamageInfo damageInfo)
        {
            return damageInfo != null && R2API.DamageAPI.HasModdedDamageType(damageInfo, burst);
        }

        public static void Add(CharacterBody body, float amount)
        {
            // Only the server banks points, and amounts of zero or less are ignored.
            if (!NetworkServer.active || !body || amount <= 0f) return;
            Senjutsu set = body.GetComponent<Senjutsu>();
            if (!set)
            {
                set = body.gameObject.AddComponent<Senjutsu>();
                set.body = body;
            }
            // Fractions carry over between calls; for example, three adds of 0.4 bank one point on
            // the third call and keep 0.2.
            set.pending += amount;
            // Every point from one call shares the same expiry. Fixed time never goes back, so the
            // queue stays ordered by expiry and FixedUpdate only needs to check the front.
            float expire = Time.fixedTime + SageStaticValues.senjutsuLifetime;
            while (set.pending >= 1f)
            {
                set.pending -= 1f;
                set.expiries.Enqueue(expire);
            }
            // The stats record the raw amount, fractions included.
            SenjutsuStats.Gathered(amount);
            set.Sync();
        }

        //Cashes in every point and empties the set; returns how many it spent.
        //Every detonation pays from here, whatever the art.
        public static int Spend(CharacterBody body, bool special)
        {
            Senjutsu set = body ? body.GetComponent<Senjutsu>() : null;
            if (!NetworkServer.active || !set || set.expiries.Count == 0) return 0;
            int count = set.expiries.Count;
            // Spending empties the points but leaves the pending fraction in place.
            set.expiries.Clear();
            set.Sync();
            SenjutsuStats.Count(count, special);
            return count;
        }

        //How many points are banked right now; clients read the synced buff count instead.
        public static int Known(CharacterBody body)
        {
            if (!body) return 0;
            Senjutsu set = NetworkServer.active ? body.GetComponent<Senjutsu>() : null;
            // On clients, the count is the synced buff count, so it never reads above 255.
            if (!set) return SageBuffs.senjutsuBuff ? body.GetBuffCount(SageBuffs.senjutsuBuff) : 0;
            return set.expiries.Count;
        }

        //One blast for everything caught, powered by every point spent. The casts only spend this
        //where something was actually caught - a spent Special that hits nothing gets no number.
        public static int Burst(GameObject attacker, GameObject inflictor, TeamIndex team, float damageStat, bool crit,
                                Vector3 position, float radius, int points, DamageTypeCombo damageType)
        {
            BlastAttack blast = new BlastAttack
            {
                attacker = attacker, inflictor = inflictor, teamIndex = team,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = position, radius = radius, falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageStat * SageStaticValues.senjutsuDamagePerPoint * points, baseForce = 0f,
                crit = crit, damageType = damageType, damageColorIndex = DamageColorIndex.WeakPoint, procCoefficient = 1f
            };
            R2API.DamageAPI.AddModdedDamageType(blast, burst);
            int hits = blast.Fire().hitCount;
            if (hits > 0 && SageAssets.impactEffect)
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData
                {
                    origin = position, scale = Mathf.Min(radius, 3f + 0.15f * points)
                }, true);
            return hits;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || !body) return;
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
            int n = Mathf.Min(expiries.Count, syncedCap);
            // Since shown starts at −1, the first sync always writes, even a count of 0.
            if (n == shown || !SageBuffs.senjutsuBuff || !body) return;
            shown = n;
            body.SetBuffCount(SageBuffs.senjutsuBuff.buffIndex, n);
        }
    }
}
