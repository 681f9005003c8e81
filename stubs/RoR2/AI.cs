// Stand-in for the game's monster AI (not the game's code): picks the nearest enemy and drives the body's input bank through its skill drivers.
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentEnemy, MoveDirection }
        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        /// <summary>
        /// activationRequiresTargetLoS is never read in this stub, so a driver fires whether or not
        /// the enemy is in sight; the game's BaseAI skips such a driver when its target can't be
        /// seen.
        /// </summary>
        public bool requireSkillReady, activationRequiresTargetLoS;
        public float minDistance, maxDistance = float.PositiveInfinity, moveInputScale = 1f;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType = AimType.AtMoveTarget;
    }

    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            GameObject _go;
            public GameObject gameObject { get => _go; set => _go = value; }
            HurtBox _hurtBox;
            public HurtBox bestHurtBox { get => _hurtBox ? _hurtBox : _go ? _go.GetComponentInChildren<HurtBox>() : null; set => _hurtBox = value; }
            public CharacterBody characterBody => _go ? _go.GetComponent<CharacterBody>() : null;
        }
        /// <summary>
        /// The aim fields are never read here: the aim snaps straight at the enemy each step, where
        /// the game's BaseAI eases it with aimVectorDampTime and aimVectorMaxSpeed.
        /// </summary>
        public float aimVectorDampTime = 0.1f, aimVectorMaxSpeed = 180f, enemyAttentionDuration = 5f, enemyAttention;
        public bool fullVision, neverRetaliateFriendlies;
        public CharacterBody body;
        public readonly Target currentEnemy = new Target();
        public AISkillDriver[] skillDrivers => GetComponents<AISkillDriver>();

        void FixedUpdate()
        {
            if (!body || !body.healthComponent || !body.healthComponent.alive) return;
            var bank = body.inputBank;
            if (!bank) return;
            enemyAttention -= Time.fixedDeltaTime;
            var enemy = currentEnemy.characterBody;
            if (!enemy || !enemy.healthComponent || !enemy.healthComponent.alive || enemyAttention <= 0f)
            {
                TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
                enemy = CharacterBody.readOnlyInstancesList
                    .Where(b => b && b != body && b.healthComponent && b.healthComponent.alive && b.teamComponent && TeamManager.IsTeamEnemy(b.teamComponent.teamIndex, team) && b.teamComponent.teamIndex != TeamIndex.Neutral)
                    .OrderBy(b => (b.transform.position - body.transform.position).sqrMagnitude).FirstOrDefault();
                currentEnemy.gameObject = enemy ? enemy.gameObject : null;
                enemyAttention = enemyAttentionDuration;
            }
            bank.skill1.PushState(false); bank.skill2.PushState(false); bank.skill3.PushState(false); bank.skill4.PushState(false);
            if (!enemy) { bank.moveVector = Vector3.zero; return; }
            Vector3 to = enemy.transform.position - body.transform.position;
            float dist = to.magnitude;
            foreach (var d in skillDrivers)
            {
                if (dist < d.minDistance || dist > d.maxDistance) continue;
                var skill = body.skillLocator ? body.skillLocator.GetSkill(d.skillSlot) : null;
                if (d.requireSkillReady && (!skill || !skill.IsReady())) continue;
                Vector3 flat = new Vector3(to.x, 0, to.z);
                bank.moveVector = d.movementType == AISkillDriver.MovementType.ChaseMoveTarget ? flat.normalized * d.moveInputScale
                    : d.movementType == AISkillDriver.MovementType.FleeMoveTarget ? -flat.normalized * d.moveInputScale : Vector3.zero;
                if (d.aimType != AISkillDriver.AimType.None) bank.aimDirection = to;
                if (d.skillSlot == SkillSlot.Primary) bank.skill1.PushState(true);
                else if (d.skillSlot == SkillSlot.Secondary) bank.skill2.PushState(true);
                else if (d.skillSlot == SkillSlot.Utility) bank.skill3.PushState(true);
                else if (d.skillSlot == SkillSlot.Special) bank.skill4.PushState(true);
                return;
            }
            bank.moveVector = Vector3.zero;
        }
    }
}
