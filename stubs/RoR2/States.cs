// Stand-in for the game's entity states and state machines (not the game's code): the state lifecycle, interrupt priorities and the main character state.
using System;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type t) { stateType = t; }
        public EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType);
        public override string ToString() => stateType?.Name ?? "null";
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        /// <summary>
        /// Always true in this stub, so every state acts as the authority; the game instead checks
        /// network authority over the state machine's object.
        /// </summary>
        public bool isAuthority => true;
        public CharacterBody characterBody => outer ? outer.GetComponent<CharacterBody>() : null;
        public CharacterMotor characterMotor => outer ? outer.GetComponent<CharacterMotor>() : null;
        public CharacterDirection characterDirection => outer ? outer.GetComponent<CharacterDirection>() : null;
        public InputBankTest inputBank => outer ? outer.GetComponent<InputBankTest>() : null;
        public SkillLocator skillLocator => outer ? outer.GetComponent<SkillLocator>() : null;
        public HealthComponent healthComponent => outer ? outer.GetComponent<HealthComponent>() : null;
        public ModelLocator modelLocator => outer ? outer.GetComponent<ModelLocator>() : null;
        public TeamComponent teamComponent => outer ? outer.GetComponent<TeamComponent>() : null;
        public Rigidbody rigidbody => outer ? outer.GetComponent<Rigidbody>() : null;
        public T GetComponent<T>() => outer ? outer.GetComponent<T>() : default;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public ChildLocator GetModelChildLocator() { var m = GetModelTransform(); return m ? m.GetComponent<ChildLocator>() : null; }
        public Animator GetModelAnimator() { var m = GetModelTransform(); return m ? m.GetComponent<Animator>() : null; }
        public AimAnimator GetAimAnimator() { var m = GetModelTransform(); return m ? m.GetComponent<AimAnimator>() : null; }
        public Transform FindModelChild(string name) { var c = GetModelChildLocator(); return c ? c.FindChild(name) : null; }

        /// <summary>
        /// Both overloads ignore the layer name, crossfade time and playback-rate parameter, and
        /// restart the state at once on layer 0. The game blends into the state over the crossfade
        /// time on the named layer.
        /// </summary>
        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration) => GetModelAnimator()?.Play(animationStateName, 0, 0f);
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) => GetModelAnimator()?.Play(animationStateName, 0, 0f);

        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1f, moveSpeedStat;
        public bool isGrounded => characterMotor && characterMotor.isGrounded;
        public override void OnEnter()
        {
            base.OnEnter();
            var b = characterBody;
            if (b) { damageStat = b.damage; attackSpeedStat = b.attackSpeed; moveSpeedStat = b.moveSpeed; }
        }
        public Ray GetAimRay()
        {
            var bank = inputBank;
            return bank ? new Ray(bank.aimOrigin, bank.aimDirection) : new Ray(transform.position, transform.forward);
        }
        public void StartAimMode(float duration = 2f, bool snap = false) => StartAimMode(GetAimRay(), duration, snap);
        /// <summary>
        /// Duration and snap are ignored here. The only effect is to turn the character direction
        /// toward the ray, flattened to the horizontal. The game also holds the body in aim mode
        /// for the given duration.
        /// </summary>
        public void StartAimMode(Ray aimRay, float duration = 2f, bool snap = false)
        {
            var d = characterDirection;
            if (d) { d.forward = new Vector3(aimRay.direction.x, 0, aimRay.direction.z); }
        }
        public bool RollCrit() => characterBody && characterBody.RollCrit();
        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            var m = GetModelTransform();
            return m ? m.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == groupName) : null;
        }
        public void SmallHop(CharacterMotor motor, float velocity)
        {
            if (motor) { motor.Motor.ForceUnground(); motor.velocity = new Vector3(motor.velocity.x, Mathf.Max(motor.velocity.y, velocity), motor.velocity.z); }
        }
    }

    public class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }
        public bool IsKeyDownAuthority()
        {
            var bank = inputBank; var loc = skillLocator;
            if (!bank || !loc || activatorSkillSlot == null) return false;
            var slot = loc.FindSkillSlot(activatorSkillSlot);
            return slot == SkillSlot.Primary ? bank.skill1.down : slot == SkillSlot.Secondary ? bank.skill2.down
                 : slot == SkillSlot.Utility ? bank.skill3.down : slot == SkillSlot.Special && bank.skill4.down;
        }
    }

    public class Idle : EntityState { }
    public class Uninitialized : EntityState { }

    public class GenericCharacterMain : BaseState
    {
        protected Vector3 moveVector, aimDirection;
        protected bool jumpInputReceived, sprintInputReceived;
        protected bool hasCharacterMotor, hasCharacterDirection, hasInputBank, hasSkillLocator;
        protected Animator modelAnimator;
        protected Vector3 estimatedVelocity;
        Vector3 lastPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            hasCharacterMotor = characterMotor; hasCharacterDirection = characterDirection;
            hasInputBank = inputBank; hasSkillLocator = skillLocator;
            modelAnimator = GetModelAnimator();
            lastPosition = transform.position;
        }
        public override void Update()
        {
            base.Update();
            if (Time.deltaTime > 0) estimatedVelocity = (transform.position - lastPosition) / Time.deltaTime;
            lastPosition = transform.position;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }
        protected virtual void GatherInputs()
        {
            if (!hasInputBank) return;
            moveVector = inputBank.moveVector;
            aimDirection = inputBank.aimDirection;
            jumpInputReceived |= inputBank.jump.justPressed;
            sprintInputReceived = inputBank.sprint.down;
        }
        public virtual void HandleMovements()
        {
            if (hasCharacterMotor) characterMotor.moveDirection = moveVector;
            if (hasCharacterDirection) characterDirection.moveVector = moveVector;
            if (characterBody) characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0.01f;
            ProcessJump();
        }
        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !jumpInputReceived) return;
            jumpInputReceived = false;
            var b = characterBody;
            if (characterMotor.jumpCount >= (b ? b.maxJumpCount : 1)) return;
            characterMotor.Motor.ForceUnground();
            var v = characterMotor.velocity;
            characterMotor.velocity = new Vector3(v.x, b ? b.jumpPower : 15f, v.z);
            characterMotor.jumpCount++;
        }
        protected virtual void PerformInputs()
        {
            if (!hasInputBank || !hasSkillLocator) return;
            var bank = inputBank;
            Handle(skillLocator.primary, ref bank.skill1);
            Handle(skillLocator.secondary, ref bank.skill2);
            Handle(skillLocator.utility, ref bank.skill3);
            Handle(skillLocator.special, ref bank.skill4);
        }
        // A skill that must be pressed fires once per press: the press is claimed until the button is let go.
        static void Handle(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (skill && button.down && (!skill.mustKeyPress || !button.hasPressBeenClaimed) && skill.ExecuteIfReady())
                button.hasPressBeenClaimed = true;
        }
    }

    public class StunState : BaseState
    {
        public float duration = 1f;
        public override void OnEnter() { base.OnEnter(); if (characterMotor) characterMotor.moveDirection = Vector3.zero; }
        public override void FixedUpdate() { base.FixedUpdate(); if (fixedAge >= duration) outer.SetNextStateToMain(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    public class GenericCharacterDeath : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 2f && gameObject) UnityEngine.Object.Destroy(gameObject);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class SpawnTeleporterState : BaseState
    {
        public override void FixedUpdate() { base.FixedUpdate(); if (fixedAge >= 1f) outer.SetNextStateToMain(); }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Commando
{
    public class DeathState : GenericCharacterDeath { }
}

namespace EntityStates.FalseSonBoss
{
    public class SkyJumpDeathState : GenericCharacterDeath
    {
        public static event Action falseSonDeathEvent;
        public override void OnEnter() { base.OnEnter(); falseSonDeathEvent?.Invoke(); }
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject obj, string customName) =>
            obj ? obj.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName) : null;

        void Awake() { state = new Uninitialized { outer = this }; }
        void Start()
        {
            if (nextState == null && state is Uninitialized)
            {
                var s = initialStateType.Instantiate() ?? mainStateType.Instantiate();
                if (s != null) SetState(s);
            }
        }

        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            nextState = null;
            newState.outer = this;
            var old = state;
            state = newState;
            if (old != null && !(old is Uninitialized)) old.OnExit();
            World.Log($"[State] {name}/{customName}: {newState.GetType().Name}");
            newState.OnEnter();
        }
        public void SetNextState(EntityState newState) { if (newState != null) { newState.outer = this; nextState = newState; } }
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());
        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (state == null || state.GetMinimumInterruptPriority() <= priority) { SetNextState(newState); return true; }
            return false;
        }
        public bool CanInterruptState(InterruptPriority priority) => state == null || state.GetMinimumInterruptPriority() <= priority;
        public bool IsInMainState() => state != null && mainStateType.stateType != null && state.GetType() == mainStateType.stateType;
        public bool HasPendingState() => nextState != null;

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
            if (nextState != null && state != null) { }
        }
        void Update() { state?.Update(); }
        void OnDestroy() { if (state != null && !(state is Uninitialized)) { var s = state; state = null; s.OnExit(); } }
    }

    /// <summary>
    /// Only holds a list here and sends nothing. The game's component keeps these state machines in
    /// sync over the network.
    /// </summary>
    public class NetworkStateMachine : MonoBehaviour { public EntityStateMachine[] stateMachines = new EntityStateMachine[0]; }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public void OnDeath()
        {
            foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
            var machine = deathStateMachine ? deathStateMachine : GetComponents<EntityStateMachine>().FirstOrDefault();
            if (machine) machine.SetState(deathState.Instantiate() ?? new GenericCharacterDeath());
            else Destroy(gameObject);
        }
    }

    public class SetStateOnHurt : MonoBehaviour, IOnTakeDamageServerReceiver
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public bool canBeStunned = true, canBeHitStunned = true, canBeFrozen = true;
        EntityStateMachine Target => targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
        public void SetStun(float duration)
        {
            if (!canBeStunned || !Target) return;
            if (Target.SetInterruptState(new StunState { duration = duration }, InterruptPriority.Stun))
            {
                World.Log($"[Stun] {name} for {duration:F1}s");
                foreach (var m in idleStateMachine) if (m) m.SetNextState(new Idle());
            }
        }
        public void OnTakeDamageServer(DamageReport report)
        {
            var hc = GetComponent<HealthComponent>();
            if (!hc || !hc.alive) return;
            // Only the Stun1s flag leads to a state change here; canBeHitStunned and canBeFrozen
            // are never read. The game also freezes targets and hit-stuns them on heavy hits.
            if (report.damageInfo.damageType.damageType.HasFlag(DamageType.Stun1s)) SetStun(1f);
        }
    }
}
