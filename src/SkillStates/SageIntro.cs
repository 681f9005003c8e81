using EntityStates;
using NarutoSageMod.Modules;
using NarutoSageMod.Survivors.NarutoSage.Components;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    /// <summary>
    /// How the Toad Sage arrives: Fukasaku and Shima leap in, Gamakichi is summoned under him,
    /// the elders hop onto their seats, Sage Mode comes on, then he drops down to a clear spot in front.
    /// </summary>
    public class SageIntro : BaseState
    {
        // Waiting for a clear screen is capped, in case some run leaves the intro running forever unseen.
        const float maxWait = 6f;

        // How far in front of Gamakichi's front the toads land, and how far they are from each other.
        const float toadsBeyond = 1.4f;
        const float toadsApart = 0.5f;
        const float toadScale = 1.25f;
        const float toadsLandAt = 0.43f;
        const float sealRadius = 6f;              // the clan summoning seal on the ground
        const float summonAt = 0.95f;             // a beat after landing for the arrival to register
        const float gamakichiScale = 1.25f;
        const float smallestGamakichi = 0.55f;
        const float roomOverHim = 2.2f;           // keep this far between his head and whatever is above him
        const float hopAt = 1.75f;
        const float hopTime = 0.5f;
        const float hopHeight = 1.2f;
        const float sageAt = 2.85f;               // once they are seated
        const float dismissAt = 3.8f;
        const float dropGravity = 30f;
        const float afterLanding = 0.2f;
        const float leapTime = 0.6f;
        const float leapHeight = 1.2f;
        const float toadsOnHead = 0.45f;          // sideways from the stand, where the toads are left on Gamakichi's head
        const float landBeyond = 3f;
        const float skippableAfter = 1.25f;

        readonly GameObject[] toads = new GameObject[2];     // index 0 Fukasaku, 1 Shima
        readonly Vector3[] hopFrom = new Vector3[2];
        readonly Quaternion[] hopTurn = new Quaternion[2];
        float dropStart = -1f;

        float showTime => fixedAge - showStart;     // seconds since the screen cleared

        Transform model, modelBase;
        Vector3 modelBaseRest;
        CharacterModel characterModel;
        AimAnimator aimAnimator;
        IntroCamera introCamera;

        Vector3 feet, forward;
        bool hidden, showing;
        float showStart;

        Vector3 gamakichiSpot;     // where he ended up, set with the scale
        float scale;               // about 1.25 on an open ground, smaller in a building he won't fit in
        float headHeight;          // of Gamakichi's head over the feet
        float toadsAhead;
        GameObject gamakichi;
        Transform stand;

        bool landed, summoned, hopping, seated, sage, dismissed;
        Vector3 lift;
        Vector3 dropWorldFrom, dropWorldTo;
        float dropTime;
        bool down;

        public override void OnEnter()
        {
            base.OnEnter();
            model = base.GetModelTransform();
            modelBase = base.modelLocator ? base.modelLocator.modelBaseTransform : null;
            // The model base is stored in the body's local space, so it can be rebuilt after the
            // body moves.
            modelBaseRest = modelBase ? transform.InverseTransformPoint(modelBase.position) : Vector3.zero;

            feet = Below(base.characterBody.footPosition);
            forward = base.characterDirection ? base.characterDirection.forward : transform.forward;
            forward.y = 0f;
            // A flat or zero facing falls back to world forward.
            forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;

            PlaceGamakichi();

            // He stays hidden until Gamakichi is summoned under him.
            characterModel = model ? model.GetComponent<CharacterModel>() : null;
            if (characterModel)
            {
                characterModel.invisibilityCount++;
                hidden = true;
            }

            aimAnimator = base.GetAimAnimator();
            if (aimAnimator)
            {
                aimAnimator.enabled = false;
            }

            float rise = headHeight;
            // When a fall from his head would be over: it lasts sqrt(2h/g).
            float settled = dismissAt + Mathf.Sqrt(2f * rise / dropGravity) + afterLanding;
            introCamera = new IntroCamera(gameObject, feet, forward, new[]
            {
                // Both elders, from out front.
                new IntroCamera.Shot(0f, 0f, toadsAhead + 5.5f, 1.2f, 1.1f, 50f, 0f),
                // And closer in at the landing.
                new IntroCamera.Shot(toadsLandAt + 0.05f, 0f, toadsAhead + 5f, 0.8f, 0.6f, 50f, 0f),
                // Summoning.
                new IntroCamera.Shot(summonAt, 0f, toadsAhead + 5f + 2f, 1.5f, rise * 0.5f, 58f, 0f),
                // The toads leaping up, scaled by Gamakichi's height.
                new IntroCamera.Shot(1.5f, 12f, rise * 1.9f + 5f, rise * 0.35f + 1f, rise * 0.65f, 60f, 0f),
                // And onto them as the hop plays out.
                new IntroCamera.Shot(hopAt, 14f, rise * 1.75f + 5f, rise * 0.45f + 1f, rise * 0.7f, 58f, 0f),
                // Sage mode, up on his head.
                new IntroCamera.Shot(2.4f, 15f, 6f, 1.5f, 1.2f, 55f, rise),
                new IntroCamera.Shot(2.8f, 5f, 3.8f, 1.6f, 1.2f, 45f, rise),
                // The drop.
                new IntroCamera.Shot(dismissAt, -5f, 3.9f, 1.7f, 1.3f, 42f, rise),
                // A wider one just behind.
                new IntroCamera.Shot(dismissAt + 0.05f, -8f, 7.5f, 2.6f, rise * 0.4f + 0.8f, 55f, 0f),
                // And after he has landed.
                new IntroCamera.Shot(settled, -8f, 7f, 2f, 1f, 55f, 0f),
            });

            if (NetworkServer.active)
            {
                // The buff is added on the server only, matching its removal in OnExit.
                base.characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
        }

        // Gamakichi shrinks, no further than a floor, where a roof over him leaves too little room.
        // The toads' spot is measured from his front.
        void PlaceGamakichi()
        {
            Transform proto = SageAssets.gamakichiPrefab ? SageAssets.gamakichiPrefab.transform : null;
            Transform top = proto ? proto.Find("HeadTop") : null;
            Transform front = proto ? proto.Find("Front") : null;
            Vector3 at = top ? top.localPosition : new Vector3(0f, 3.5f, 1.5f);

            scale = gamakichiScale;
            // The ray, cast from half a unit above the feet, only reaches as far as a full-size
            // head plus the gap, so only roofs that would actually crowd him shrink Gamakichi.
            if (Physics.Raycast(feet + Vector3.up * 0.5f, Vector3.up, out var roof, at.y * scale + roomOverHim - 0.5f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // Roof distance is measured from half a unit above the feet, so 0.5 is added back
                // before leaving roomOverHim free. With a head height of 3.5 and a roof 6 up, the
                // scale is (6 + 0.5 - 2.2) / 3.5 ≈ 1.23. A roof 3 up gives 0.37, which is raised
                // to the 0.55 floor.
                scale = Mathf.Max(smallestGamakichi, (roof.distance + 0.5f - roomOverHim) / at.y);
            }

            Quaternion turn = Quaternion.LookRotation(forward);
            // Gamakichi is set back by the head's sideways and forward offset so that his head top
            // ends up over the hero's feet. With an offset of (0, 3.5, 1.5) at scale 1.25, he
            // stands 1.875 behind.
            gamakichiSpot = Ground(feet - (turn * new Vector3(at.x, 0f, at.z)) * scale, feet.y);
            // This is kept at 0.5 or more so the rise, the drop time and the camera heights never
            // go to zero or below.
            headHeight = Mathf.Max(0.5f, gamakichiSpot.y + at.y * scale - feet.y);
            // The distance runs from the head to Gamakichi's front, then a little beyond. With a
            // front z of 3 and a head z of 1.5 at scale 1.25, that is 1.5 * 1.25 + 1.4 = 3.275.
            toadsAhead = ((front ? front.localPosition.z : 3f) - at.z) * scale + toadsBeyond;
        }

        public override void Update()
        {
            base.Update();
            // Update runs off age rather than fixedAge, so the camera and the hop move between
            // physics steps. Before the screen clears, time is held at zero.
            float t = showing ? base.age - showStart : 0f;
            introCamera.Update(t);
            RaiseModel();
            if (hopping && !seated)
            {
                Hop(t);
            }
        }

        // Keeps the model standing on Gamakichi, or plays the drop back down once he is dismissed.
        void RaiseModel()
        {
            if (!modelBase || down)
            {
                return;
            }
            if (dropStart >= 0f)
            {
                // The floor of 0.05 keeps the division finite if dropTime is zero.
                float t = Mathf.Clamp01((age - dropStart) / Mathf.Max(0.05f, dropTime));
                Vector3 at = Vector3.Lerp(dropWorldFrom, dropWorldTo, t);
                // Height eases in as t², and the 4t(1 - t) arc adds leapHeight at its peak at t =
                // 0.5, which is 1.2 up.
                at.y = Mathf.Lerp(dropWorldFrom.y, dropWorldTo.y, t * t) + leapHeight * 4f * t * (1f - t);
                modelBase.position = at;
                if (t >= 1f)
                {
                    lift = Vector3.zero;
                    down = true;
                    // The body has been teleported by now, so the rest point already sits at the
                    // landing spot and the lift is dropped.
                    modelBase.position = transform.TransformPoint(modelBaseRest);
                    Landed();
                }
                return;
            }
            // Standing on Gamakichi.
            if (stand)
            {
                lift = stand.position - feet;
            }
            modelBase.position = transform.TransformPoint(modelBaseRest) + lift;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && base.characterMotor)
            {
                base.characterMotor.moveDirection = Vector3.zero;
                // Only the authority steers the motor. Horizontal and upward speed are zeroed,
                // while a fall is left to continue.
                base.characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, base.characterMotor.velocity.y), 0f);
            }

            if (!showing)
            {
                // The intro holds at time zero until the screen is clear, but only for up to
                // maxWait of fixedAge.
                if (!IntroCamera.ScreenClear() && fixedAge < maxWait)
                {
                    return;
                }
                showing = true;
                showStart = fixedAge;
                ToadsLeap();
            }

            float t = showTime;

            if (!landed && t >= toadsLandAt)
            {
                landed = true;
                ToadsLand();
            }
            if (!summoned && t >= summonAt)
            {
                summoned = true;
                Summoned();
            }
            if (!hopping && t >= hopAt)
            {
                hopping = true;
                ToadsHop();
            }
            if (!sage && t >= sageAt)
            {
                sage = true;
                SageMode();
            }
            if (!dismissed && t >= dismissAt)
            {
                dismissed = true;
                Dismiss();
            }

            if (isAuthority)
            {
                // The drop has ended and afterLanding has passed.
                bool landedFinish = down && dropStart >= 0f && base.age - dropStart >= dropTime + afterLanding;
                // A skip needs both skippableAfter and player input. Without an input bank, it
                // never skips.
                bool skipped = t >= skippableAfter && WantsToGo();
                // The state ends at the latest 2 seconds after dismissAt, that is 5.8 seconds into
                // the show, even if the drop never finishes.
                if (landedFinish || skipped || t >= dismissAt + 2f)
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        // They land out in front of him, one either side.
        void ToadsLeap()
        {
            Vector3 across = Vector3.Cross(Vector3.up, forward);
            GameObject[] protos = { SageAssets.fukasakuPrefab, SageAssets.shimaPrefab };
            for (int i = 0; i < toads.Length; i++)
            {
                if (!protos[i])
                {
                    continue;
                }
                Vector3 at = Ground(feet + forward * toadsAhead + across * (i == 0 ? -toadsApart : toadsApart), feet.y);
                toads[i] = Object.Instantiate(protos[i], at, Quaternion.LookRotation(forward));
                toads[i].transform.localScale = Vector3.one * toadScale;
                Puff(at + Vector3.up * 2.4f, 0.5f);
            }
        }

        void ToadsLand()
        {
            if (SageAssets.summonSealEffect)
            {
                EffectManager.SpawnEffect(SageAssets.summonSealEffect, new EffectData
                {
                    origin = feet + Vector3.up * 0.04f,
                    scale = sealRadius
                }, false);
            }
            Util.PlaySound(SageSounds.chargePoured, base.gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(feet, new Wave { amplitude = 0.6f, frequency = 14f, cycleOffset = 0f }, 0.4f, 25f, true);
        }

        void Summoned()
        {
            Vector3 armsAt = gamakichiSpot;
            if (SageAssets.gamakichiPrefab)
            {
                gamakichi = Object.Instantiate(SageAssets.gamakichiPrefab, gamakichiSpot, Quaternion.LookRotation(forward));
                gamakichi.transform.localScale = Vector3.one * scale;
                Animator a = gamakichi.GetComponentInChildren<Animator>();
                if (a)
                {
                    // Posing the rig once with a zero step puts the bones in their first pose
                    // before Middle and Stand are read.
                    a.Update(0f);
                }
                Transform shoulders = gamakichi.transform.Find("Middle");
                if (shoulders)
                {
                    armsAt = shoulders.position;
                }
                stand = FindDeep(gamakichi.transform, "Stand");
            }
            if (!stand)
            {
                // Without a Stand, the lift is fixed at the head height. With one, RaiseModel
                // tracks it each frame.
                lift = Vector3.up * headHeight;     // no rig to ride: he goes on top of the head
            }
            RaiseModel();

            Reveal();
            base.PlayCrossfade("FullBody, Override", "ArmsCrossed", 0.02f);

            if (SageAssets.summonSmokeEffect)
            {
                // This is 1 at full size and shrinks the arm smoke along with Gamakichi.
                float big = scale / gamakichiScale;
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = feet + Vector3.up * (headHeight + 0.9f), scale = 3f }, false);
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = armsAt + Vector3.up * 2f * big, scale = 6.5f * big }, false);
            }
            Util.PlaySound(SageSounds.diveKickLand, base.gameObject);
            Util.PlaySound(SageSounds.kumiteFinisherHit, base.gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(feet, new Wave { amplitude = 3.5f, frequency = 18f, cycleOffset = 0f }, 0.5f, 40f, true);
        }

        // Each toad hops from where it landed to its own seat.
        void ToadsHop()
        {
            for (int i = 0; i < toads.Length; i++)
            {
                if (!toads[i])
                {
                    continue;
                }
                hopFrom[i] = toads[i].transform.position;
                hopTurn[i] = toads[i].transform.rotation;
                Animator a = toads[i].GetComponentInChildren<Animator>();
                if (a)
                {
                    a.CrossFadeInFixedTime("Land", 0.05f, 0, 0f);
                }
            }
            Util.PlaySound(SageSounds.chargePoured, base.gameObject);
        }

        void Hop(float t)
        {
            float u = Mathf.Clamp01((t - hopAt) / hopTime);
            Transform seats = base.FindModelChild("ScrollSeat");
            string[] sides = { "Left", "Right" };
            for (int i = 0; i < toads.Length; i++)
            {
                if (!toads[i])
                {
                    continue;
                }
                Transform seat = seats ? seats.Find(sides[i]) : null;
                if (!seat)
                {
                    continue;
                }
                Transform bottom = toads[i].transform.Find("SitBottom");
                // The toad is lowered by its scaled SitBottom offset along the seat's up axis, so
                // its bottom, not its pivot, rests on the seat.
                Vector3 to = seat.position - seat.up * ((bottom ? bottom.localPosition.y : 0f) * toadScale);

                // Up and over, and towards the seat as it goes.
                Vector3 at = Vector3.Lerp(hopFrom[i], to, u);
                // Height eases out toward the seat as 1 - (1 - u)², while the arc adds up to
                // hopHeight at u = 0.5.
                at.y = hopFrom[i].y + (to.y - hopFrom[i].y) * (1f - (1f - u) * (1f - u)) + hopHeight * 4f * u * (1f - u);
                toads[i].transform.position = at;
                toads[i].transform.rotation = Quaternion.Slerp(hopTurn[i], seat.rotation, u);
            }

            if (u < 1f)
            {
                return;
            }
            seated = true;
            for (int i = 0; i < toads.Length; i++)
            {
                if (!toads[i])
                {
                    continue;
                }
                Transform seat = seats ? seats.Find(sides[i]) : null;
                if (seat)
                {
                    // World position is kept, so the toad stays where it landed and follows the
                    // seat from then on.
                    toads[i].transform.SetParent(seat, true);   // rides him from here on
                }
                Animator a = toads[i].GetComponentInChildren<Animator>();
                if (a)
                {
                    // Each toad starts the sitting loop at a random point so the two don't move in
                    // step.
                    a.CrossFadeInFixedTime("Sit", 0.12f, 0, Random.value);
                }
            }
            Util.PlaySound(SageSounds.diveKickLand, base.gameObject);
        }

        void SageMode()
        {
            StormVoice.Say(gameObject, SageVoiceLines.Intro, 1f, true);
            Transform head = FindModelChild("Head");
            // The Sage Mode wave goes off at his head.
            if (SageAssets.kumiteWaveEffect)
            {
                EffectManager.SpawnEffect(SageAssets.kumiteWaveEffect, new EffectData
                {
                    origin = head ? head.position : base.characterBody.corePosition
                }, false);
            }
            Util.PlaySound(SageSounds.rasenganForm, base.gameObject);
        }

        void Dismiss()
        {
            Vector3 across = Vector3.Cross(Vector3.up, forward);
            for (int i = 0; i < toads.Length; i++)
            {
                if (!toads[i])
                {
                    continue;
                }
                if (gamakichi && stand)
                {
                    // Move them onto Gamakichi's head either side of the stand and leave them there with him.
                    Transform bottom = toads[i].transform.Find("SitBottom");
                    toads[i].transform.SetParent(stand, true);
                    toads[i].transform.position = stand.position
                        + across * (i == 0 ? -toadsOnHead : toadsOnHead)
                        - Vector3.up * ((bottom ? bottom.localPosition.y : 0f) * toadScale);
                    toads[i].transform.rotation = Quaternion.LookRotation(forward);
                    Puff(toads[i].transform.position + Vector3.up * 0.2f, 0.35f);
                }
                else
                {
                    Puff(toads[i].transform.position + Vector3.up * 0.2f, 0.45f);
                    Destroy(toads[i]);
                }
                toads[i] = null;
            }

            SolidScenery.Make(gamakichi, base.gameObject);
            // These are cleared once Gamakichi is handed off, so RaiseModel no longer follows the
            // stand and later passes don't touch him.
            gamakichi = null;
            stand = null;

            // He drops from Gamakichi to a clear spot out in front; the body is teleported there so he stays put.
            Vector3 dropFrom = transform.TransformPoint(modelBaseRest) + lift;
            Vector3 landAt = Landing();
            if (introCamera != null)
            {
                introCamera.MoveTo(landAt);
            }
            dropWorldFrom = dropFrom;
            // The body moves by landAt - feet, so the model's end point is its rest point shifted
            // by that same amount.
            dropWorldTo = transform.TransformPoint(modelBaseRest) + (landAt - feet);
            dropTime = leapTime;
            dropStart = base.age;
            // Only the authority moves the body.
            if (isAuthority && landAt != feet)
            {
                TeleportHelper.TeleportBody(base.characterBody, landAt);
            }
            Util.PlaySound(SageSounds.catapultLaunch, base.gameObject);
        }

        // Where the drop lands him: out front, with room to stand and nothing between it and the spot ahead.
        // With a wall between him and the spot ahead, he drops where he stands.
        Vector3 Landing()
        {
            Vector3 ahead = Ground(feet + forward * toadsAhead, feet.y);
            if (Physics.Linecast(feet + Vector3.up * 1.2f, ahead + Vector3.up * 1.2f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return feet;

            // Bearings form the outer loop, so every reach straight ahead is tried before any
            // angled spot.
            float[] reaches = { landBeyond, 1.5f, landBeyond + 2f, landBeyond + 4f };
            float[] bearings = { 0f, 25f, -25f, 50f, -50f, 80f, -80f };
            float radius = 0.5f;
            float height = 1.8f;
            var capsule = characterBody.GetComponent<CapsuleCollider>();
            if (capsule)
            {
                radius = capsule.radius;
                height = Mathf.Max(capsule.height, radius * 2f);
            }

            foreach (float angle in bearings)
            {
                Vector3 sway = Quaternion.AngleAxis(angle, Vector3.up) * forward;
                foreach (float reach in reaches)
                {
                    Vector3 spot = feet + forward * toadsAhead + sway * reach;
                    // The ray starts 3 above the spot-ahead's ground and reaches 6 down, so it
                    // only finds floors within 3 of that level.
                    if (!Physics.Raycast(new Vector3(spot.x, ahead.y + 3f, spot.z), Vector3.down, out var floor, 6f,
                            LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        continue;
                    }
                    Vector3 bottom = floor.point;
                    // The capsule is lifted 0.05 so it doesn't count the floor it stands on.
                    Vector3 p1 = bottom + Vector3.up * (radius + 0.05f);
                    Vector3 p2 = bottom + Vector3.up * (height - radius + 0.05f);
                    if (Physics.CheckCapsule(p1, p2, radius, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        continue;      // a roof or a low shelf over this one
                    }
                    if (Physics.Linecast(ahead + Vector3.up * 1.2f, bottom + Vector3.up * 1.2f,
                            LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                        continue;      // cut off from the spot ahead
                    }
                    return bottom;
                }
            }
            // If no spot passes, he lands at the grounded spot ahead.
            return ahead;
        }

        void Landed()
        {
            if (SageAssets.impactEffect)
            {
                EffectManager.SpawnEffect(SageAssets.impactEffect, new EffectData { origin = base.characterBody.footPosition, scale = 1.5f }, false);
            }
            Util.PlaySound(SageSounds.diveKickLand, base.gameObject);
            base.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
        }

        void Puff(Vector3 at, float radius)
        {
            if (SageAssets.summonSmokeEffect)
            {
                EffectManager.SpawnEffect(SageAssets.summonSmokeEffect, new EffectData { origin = at, scale = radius }, false);
            }
        }

        static Transform FindDeep(Transform root, string name)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == name)
                {
                    return t;
                }
            }
            return null;
        }

        static Vector3 Ground(Vector3 spot, float fallback)
        {
            // The ray starts 4 above the fallback height and reaches 8 below it. If it hits
            // nothing, the fallback height is used.
            if (Physics.Raycast(new Vector3(spot.x, fallback + 4f, spot.z), Vector3.down, out var hit, 12f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return new Vector3(spot.x, fallback, spot.z);
        }

        static Vector3 Below(Vector3 spot)
        {
            // The ray starts half a unit up so a foot point slightly inside the floor still finds
            // it.
            if (Physics.Raycast(spot + Vector3.up * 0.5f, Vector3.down, out var hit, 15f,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return hit.point;
            }
            return spot;
        }

        void Reveal()
        {
            // The flag makes sure the single increment from OnEnter is undone once, even though
            // Reveal is called from both Summoned and OnExit.
            if (!hidden)
            {
                return;
            }
            hidden = false;
            if (characterModel)
            {
                characterModel.invisibilityCount--;
            }
        }

        bool WantsToGo()
        {
            if (!base.inputBank)
            {
                return false;       // not a player: nothing to skip, the timer runs it out
            }
            return base.inputBank.moveVector.sqrMagnitude > 0.04f
                || base.inputBank.jump.down || base.inputBank.sprint.down
                || base.inputBank.skill1.down || base.inputBank.skill2.down
                || base.inputBank.skill3.down || base.inputBank.skill4.down;
        }

        public override void OnExit()
        {
            Reveal();
            // Running Dismiss here also sets up the drop and, on the authority, the teleport.
            if (!dismissed)            // interrupted mid-way: don't leave the toads with him
            {
                dismissed = true;
                Dismiss();
            }
            if (modelBase)
            {
                modelBase.position = transform.TransformPoint(modelBaseRest);
            }
            if (aimAnimator)
            {
                aimAnimator.enabled = true;
            }
            // The camera hands back control over leapTime.
            introCamera.Release(leapTime);
            if (NetworkServer.active)
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the skip point, only death can interrupt. After it, skills can.
            return showing && showTime >= skippableAfter ? InterruptPriority.Skill : InterruptPriority.Death;
        }
    }
}
