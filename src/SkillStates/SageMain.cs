using EntityStates;
using NarutoSageMod.Survivors.NarutoSage.Components;
using RoR2;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // The grounded state. It plays the meditation pose while the buff is
    // held, and climbs walls while jump is held in the air against one.
    public class SageMain : GenericCharacterMain
    {
        private const string MeditateState = "MeditateLoop";
        private const string FaceLayer = "Face, Override";
        private const string FaceState = "Face";
        private const string FaceMeditateState = "FaceMeditate";

        private bool meditating;

        private bool eyesClosed;

        private const float chestHeight = 1.2f;
        private const float shinHeight = 0.35f;
        private const float maxWallNormalUp = 0.6f;
        private const float wallAcceleration = 90f;
        private const float wallTurnRate = 12f;
        internal const float stickSpeed = 1f;
        private const float stillSpeed = 0.5f;
        private const float ledgeForwardCoefficient = 0.5f;
        private const float headingTurnRate = 720f;
        private const float aimAlongWall = 0.35f;
        private const float remoteStickSpeed = 2f;
        private const float remoteFallMargin = 1.5f;
        private const string wallLayer = "Wall, Override";
        private const string runState = "WallRun";
        private const string hangState = "WallHang";
        private const string wallRunRate = "WallRun.playbackRate";
        private const string wallHeadingParameter = "WallHeading";
        private const string releaseState = "BufferEmpty";

        private bool climbing;
        private bool gravityOff;
        private Vector3 intoWall;
        private Vector3 wallVelocity;
        private float heading;
        private float targetHeading;
        private bool snapHeading;
        private string wallAnimation;
        private int headingParameterFound;
        private Vector3 resumeWall;
        private int fullBodyLayer = -1;
        private float normalTurnSpeed = -1f;

        public override void OnEnter()
        {
            base.OnEnter();
            var model = GetModelAnimator();
            if (model) fullBodyLayer = model.GetLayerIndex("FullBody, Override");

            // A wall held when the previous state was entered is handed back
            // here, so the owning body can resume climbing it.
            var cast = SageCast.Find(gameObject, "Body");
            if (cast)
            {
                if (isAuthority) resumeWall = cast.wallInto;
                cast.wallInto = Vector3.zero;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                UpdateClimbing();
            }
            else
            {
                UpdateRemoteClimbing();
            }

            if (climbing) FaceWall();
            UpdateWallAnimation();
        }

        // Facing changes are visual only, so they run on all clients.
        public override void Update()
        {
            base.Update();
            if (climbing) FaceWall();
            TurnOnWall();
            UpdateMeditation();
            UpdateEyes();
        }

        // Closed while meditating, on every client.
        private void UpdateEyes()
        {
            bool closed = PlayingMeditation();
            if (closed == eyesClosed) return;

            eyesClosed = closed;
            PlayCrossfade(FaceLayer, closed ? FaceMeditateState : FaceState,
                closed ? 0.3f : 0.15f);
        }

        // Meditating needs the buff and the ground, and for the owner no
        // movement input.
        private void UpdateMeditation()
        {
            var held = characterBody && characterBody.HasBuff(SageBuffs.meditatingBuff) && isGrounded
                       && !(isAuthority && inputBank && inputBank.moveVector.sqrMagnitude >= 0.01f);
            if (held == meditating) return;

            meditating = held;
            if (held)
            {
                PlayCrossfade("FullBody, Override", MeditateState, 0.3f);
            }
            else if (PlayingMeditation())
            {
                PlayCrossfade("FullBody, Override", releaseState, 0.2f);
            }
        }

        // The pose counts while the meditate clip is the current or the next
        // state of the full-body layer.
        private bool PlayingMeditation()
        {
            var model = GetModelAnimator();
            if (!model || fullBodyLayer < 0) return false;
            return model.GetCurrentAnimatorStateInfo(fullBodyLayer).IsName(MeditateState)
                   || model.GetNextAnimatorStateInfo(fullBodyLayer).IsName(MeditateState);
        }

        // Releases the meditation pose and the eyes, and stops climbing.
        public override void OnExit()
        {
            if (meditating && PlayingMeditation())
            {
                PlayCrossfade("FullBody, Override", releaseState, 0.15f);
            }
            if (eyesClosed)
            {
                PlayCrossfade(FaceLayer, FaceState, 0.15f);
            }
            if (climbing && isAuthority)
            {
                // The held wall is kept, so this state restores it when it
                // is entered again.
                SageCast.Get(gameObject, "Body").wallInto = intoWall;
            }
            StopClimbing();
            UpdateWallAnimation();
            base.OnExit();
        }

        // A jump press in the air against a wall is consumed, since the
        // held jump climbs it; anything else jumps normally.
        public override void ProcessJump()
        {
            RaycastHit wall;
            if (hasCharacterMotor && jumpInputReceived && !characterMotor.isGrounded
                && FindWall(chestHeight, WallDirection(), out wall))
            {
                jumpInputReceived = false;
                return;
            }

            base.ProcessJump();
        }

        // Holding jump in the air against a wall found at chest height
        // climbs it; losing it while rising with the wall still at the
        // shin vaults over the ledge.
        private void UpdateClimbing()
        {
            if (!hasCharacterMotor || !hasInputBank)
            {
                StopClimbing();
                return;
            }

            bool rising = inputBank.jump.down && !characterMotor.isGrounded;
            RaycastHit wall = default;
            bool onWall = rising && FindWall(chestHeight, WallDirection(), out wall);
            // The handed-back wall only steers the first probe after entering; it is dropped on
            // the next tick whether or not it was found.
            resumeWall = Vector3.zero;

            if (onWall)
            {
                Climb(wall);
                return;
            }

            if (climbing)
            {
                // Keeping rising up the wall's edge should finish the
                // climb instead of dropping back down off its face.
                bool railing = wallVelocity.y > stillSpeed;
                var railInto = intoWall;

                StopClimbing();

                // The shin probe uses the wall direction saved before StopClimbing, because only
                // climbing keeps intoWall meaningful as a probe direction.
                if (rising && railing && FindWall(shinHeight, railInto, out wall))
                {
                    // At least 9 upwards, so a slow body still clears the ledge; the forward push
                    // is half the move speed into the wall.
                    float speed = Mathf.Max(SageStaticValues.climbLedgeBoost, ClimbSpeed());
                    characterMotor.velocity = Vector3.up * speed + railInto * characterBody.moveSpeed * ledgeForwardCoefficient;
                }
            }
        }

        // Takes hold of the wall, eases towards its facing and moves along
        // it: input into the wall climbs, input along it moves sideways.
        private void Climb(RaycastHit wall)
        {
            var into = WallInto(wall);
            if (!climbing)
            {
                climbing = true;
                intoWall = into;
                wallVelocity = Vector3.zero;
                targetHeading = 0f;
                snapHeading = true;
            }
            else
            {
                // Frame-rate independent easing: at 12 per second and a 0.02 s tick, about 21% of
                // the remaining turn is taken each tick.
                intoWall = Vector3.Slerp(intoWall, into,
                                         1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized;
            }
            SetGravity(false);

            var ground = moveVector;
            ground.y = 0f;
            if (ground.sqrMagnitude > 0.01f) ground.Normalize();

            // Input straight into the wall gives along = 1 and climbs at full speed; input pulling
            // away gives a negative value and climbs down.
            float along = Vector3.Dot(ground, intoWall);
            var tangent = ground - intoWall * along;

            var desired = (Vector3.up * along + tangent) * ClimbSpeed();
            // At 90 per second and a 0.02 s tick, the velocity changes by at most 1.8 per tick, so
            // starts and stops are eased.
            wallVelocity = Vector3.MoveTowards(wallVelocity, desired,
                                               wallAcceleration * Time.fixedDeltaTime);

            // Pressed lightly into the wall to stay in contact with it.
            characterMotor.velocity = wallVelocity + intoWall * stickSpeed;

            // Locomotion skips its own input handling once a state claims
            // the motor, so the resting move direction must be cleared here
            // rather than leaking over as ground-speed scaling.
            characterMotor.moveDirection = Vector3.zero;
        }

        // Sprint speed whether sprinting or not, with a climbing bonus.
        private float ClimbSpeed()
        {
            // Without a body the plain move-speed stat stands in, scaled by the same 1.25 bonus.
            if (!characterBody) return moveSpeedStat * SageStaticValues.climbSpeedCoefficient;
            float speed = characterBody.moveSpeed;
            // A sprinting body's move speed already includes the sprint multiplier, so it is
            // applied only when not sprinting.
            if (!characterBody.isSprinting)
            {
                speed *= characterBody.sprintingSpeedMultiplier;
            }
            return speed * SageStaticValues.climbSpeedCoefficient;
        }

        private void StopClimbing()
        {
            climbing = false;
            wallVelocity = Vector3.zero;
            SetGravity(true);
            ReleaseFacing();
        }

        private static Vector3 WallInto(RaycastHit wall)
        {
            var normal = wall.normal;
            // Only the horizontal part of the normal is kept, so the into-wall direction stays
            // level even on leaning walls.
            normal.y = 0f;
            return -normal.normalized;
        }

        // The anti-gravity grant is taken once per hold and given back once.
        private void SetGravity(bool on)
        {
            // The gravityOff flag keeps the shared granter count balanced: repeated calls with the
            // same value change nothing.
            if (!hasCharacterMotor || gravityOff == !on) return;

            gravityOff = !on;
            var gravity = characterMotor.gravityParameters;
            gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
            characterMotor.gravityParameters = gravity;
        }

        // Face the wall itself rather than the look direction, which
        // usually aims up the wall and leaves running backwards.
        private void FaceWall()
        {
            if (!hasCharacterDirection) return;

            // A negative saved speed marks that nothing is saved yet, so the original turn speed
            // is stored only once per hold.
            if (normalTurnSpeed < 0f)
            {
                normalTurnSpeed = characterDirection.turnSpeed;
                characterDirection.turnSpeed = 0f;
            }

            characterDirection.moveVector = intoWall;
            characterDirection.forward = intoWall;
        }

        // Restores the turn speed saved when the wall was faced.
        private void ReleaseFacing()
        {
            if (normalTurnSpeed >= 0f && hasCharacterDirection)
            {
                characterDirection.turnSpeed = normalTurnSpeed;
            }
            // Reset to the sentinel so the next hold saves the turn speed again.
            normalTurnSpeed = -1f;
        }

        // The wall held, else one handed back on entering, else the move
        // input, else the aim.
        private Vector3 WallDirection()
        {
            if (climbing) return intoWall;
            if (resumeWall.sqrMagnitude > 0.01f) return resumeWall;

            var direction = moveVector;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f && hasInputBank)
            {
                direction = inputBank.aimDirection;
                direction.y = 0f;
            }
            return direction;
        }

        // Remote bodies have no input here, so climbing is inferred from a
        // wall ahead of them and their estimated velocity.
        private void UpdateRemoteClimbing()
        {
            bool holding = climbing;
            climbing = false;

            // A body already on a wall may fall back a little before it
            // counts as letting go.
            float limit = holding ? ClimbSpeed() + remoteFallMargin : remoteStickSpeed;

            if (hasCharacterMotor && !characterMotor.isGrounded
                && estimatedVelocity.y >= -limit)
            {
                // While holding, probe along the wall already held.
                var direction = holding ? intoWall
                              : (hasCharacterDirection ? characterDirection.forward : transform.forward);
                if (FindWall(chestHeight, direction, out var wall))
                {
                    climbing = true;
                    var into = WallInto(wall);
                    intoWall = holding
                               ? Vector3.Slerp(intoWall, into,
                                               1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime)).normalized
                               : into;
                    // Only the velocity along the wall plane is kept, so the animation is scaled
                    // by movement on the wall rather than into it.
                    wallVelocity = estimatedVelocity - intoWall * Vector3.Dot(estimatedVelocity, intoWall);

                    if (!holding)
                    {
                        targetHeading = 0f;
                        snapHeading = true;
                    }
                }
            }

            if (!climbing)
            {
                wallVelocity = Vector3.zero;
                // Remote bodies never switch their own gravity, so only the facing is given back
                // here.
                if (holding) ReleaseFacing();
            }
        }

        // Only a steep surface counts as a wall, so a slope beside the path
        // is not held to.
        private bool FindWall(float height, Vector3 direction, out RaycastHit hit)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f || !hasCharacterMotor)
            {
                hit = default;
                return false;
            }

            var origin = characterBody.footPosition + Vector3.up * height;
            // The reach is the capsule radius plus 0.6, so only a wall touching or nearly touching
            // the body is found.
            float range = characterMotor.capsuleRadius + SageStaticValues.climbWallDistance;
            return Physics.Raycast(origin, direction.normalized, out hit, range,
                                   LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                   && Mathf.Abs(hit.normal.y) < maxWallNormalUp;
        }

        // While moving the heading follows the movement on the wall; while
        // still and aiming it follows the aim along the wall.
        private void UpdateHeading(bool moving)
        {
            var target = Vector3.zero;
            if (moving)
            {
                target = wallVelocity;
            }
            else if (characterBody && characterBody.shouldAim && hasInputBank)
            {
                var aim = inputBank.aimDirection;
                var along = aim - intoWall * Vector3.Dot(aim, intoWall);
                // A small aim component along the wall, below 0.35, leaves the previous heading in
                // place, so aiming straight at the wall does not jitter it.
                if (along.magnitude >= aimAlongWall) target = along;
            }

            if (target.sqrMagnitude >= 0.0001f)
            {
                // Signed angle in degrees on the wall plane; zero is up.
                var lateral = Vector3.Cross(Vector3.up, intoWall);
                // For example, moving straight up gives 0, straight down ±180, and sideways ±90,
                // with the sign set by the side.
                targetHeading = Mathf.Atan2(-Vector3.Dot(target, lateral),
                                            target.y) * Mathf.Rad2Deg;
            }

            // A new grab takes the target at once instead of turning from a stale heading.
            if (snapHeading)
            {
                heading = targetHeading;
                snapHeading = false;
            }
        }

        // The heading is turned per client rather than sent over the
        // network, so every view turns its own body.
        private void TurnOnWall()
        {
            if (!climbing) return;

            // DeltaAngle wraps the result into -180..180, so the parameter never grows without
            // bound.
            heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(
                                          heading, targetHeading, headingTurnRate * Time.deltaTime));

            var animator = modelAnimator;
            if (HasHeadingParameter(animator))
            {
                animator.SetFloat(wallHeadingParameter, heading);
            }
        }

        // Plays the run or hang pose on the wall layer while climbing, with
        // the run clip scaled to the speed on the wall.
        private void UpdateWallAnimation()
        {
            var animator = modelAnimator;
            bool moving = wallVelocity.magnitude > stillSpeed;

            string wanted = null;
            if (climbing)
            {
                UpdateHeading(moving);
                string state = moving ? runState : hangState;
                if (HasState(animator, state)) wanted = state;
            }

            if (wanted != wallAnimation)
            {
                // Nothing is played when both are null, so the layer is not crossfaded every tick
                // while off the wall.
                if (wanted != null || wallAnimation != null)
                {
                    // Back to the empty state when no wall pose is wanted.
                    PlayCrossfade(wallLayer, wanted ?? releaseState, 0.15f);
                }
                wallAnimation = wanted;
            }

            if (wanted != null && moving && animator)
            {
                float speed = Mathf.Max(1f, ClimbSpeed());
                // The rate is the wall speed as a share of climb speed, clamped to 0.3–1.5; at
                // climb speed 10 and wall speed 5 it plays at 0.5.
                animator.SetFloat(wallRunRate, Mathf.Clamp(
                                     wallVelocity.magnitude / speed, 0.3f, 1.5f));
            }
        }

        private static bool HasState(Animator animator, string state)
        {
            if (!animator) return false;
            int layer = animator.GetLayerIndex(wallLayer);
            return layer >= 0 && animator.HasState(layer, Animator.StringToHash(state));
        }

        private bool HasHeadingParameter(Animator animator)
        {
            if (!animator) return false;
            // 0 means not yet checked, -1 absent, 1 present, so the parameter list is scanned only
            // once per state.
            if (headingParameterFound == 0)
            {
                headingParameterFound = -1;
                foreach (var parameter in animator.parameters)
                {
                    if (parameter.name == wallHeadingParameter)
                    {
                        headingParameterFound = 1;
                    }
                }
            }
            return headingParameterFound > 0;
        }
    }

    // Checks whether a ready skill is being asked for, and cancels the
    // weapon machine back to idle.
    internal static class SkillCancel
    {
        public static bool Requested(SkillLocator skills, InputBankTest inputs, bool heldCounts)
        {
            if (!skills || !inputs) return false;

            return Wants(skills.primary, inputs.skill1, heldCounts)
                || Wants(skills.secondary, inputs.skill2, heldCounts)
                || Wants(skills.utility, inputs.skill3, heldCounts)
                || Wants(skills.special, inputs.skill4, heldCounts);
        }

        private static bool Wants(GenericSkill skill, InputBankTest.ButtonState button,
                                 bool heldCounts)
        {
            if (!skill || !button.down) return false;
            // A press already claimed by another state counts only when holding is allowed and the
            // skill does not need a fresh press.
            if (button.hasPressBeenClaimed && (skill.mustKeyPress || !heldCounts)) return false;
            return skill.IsReady();
        }

        // Sets the weapon machine to idle unless it is in its main state or
        // in one of the character's cast states.
        public static void CancelCombo(GameObject body)
        {
            var machine = EntityStateMachine.FindByCustomName(body, "Weapon");
            // Cast states are left running, so this cancel never interrupts the character's own
            // casts.
            if (machine && !machine.IsInMainState() && !(machine.state is ISageCast))
                machine.SetState(new Idle());
        }
    }
}
