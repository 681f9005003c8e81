/*
 * Builds the rival's weak points and the state they share. Setup puts two toad hurtboxes and a
 * heart hurtbox, all switched off, into the body prefab's hurtbox group and adds the SageBossSong
 * and SageBossHeart components; Put, Switch and Shoulder are helpers for placing, toggling and
 * locating those boxes. The down buff marks a break: Init must run first, because Down reports
 * false and SetDown does nothing while downBuff is null. Two console commands strike the weak
 * points on every boss body found.
 */
using System.Collections.Generic;
using NarutoSageMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoSageMod.Survivors.NarutoSage.Boss {
    // The rival's weak points: two singing toads and a chakra heart, each a hurtbox of its own
    public static class SageBossMechanics {
        /// <summary>
        /// Setup appends the index, so the toads are named with a 0 and a 1 at the end, and the
        /// heart has no suffix.
        /// </summary>
        internal const string toadName = "SageBossToadHurtBox";
        internal const string heartName = "SageBossHeartHurtBox";
        public static BuffDef downBuff;
        public static readonly Color songColor = new Color(0.50f, 0.95f, 0.35f);
        public static readonly Color breakColor = new Color(1f, 0.35f, 0.15f);

        public static void Init() {
            downBuff = Content.CreateAndAddBuff("NarutoSageBossDown", null, songColor, false, false);
            downBuff.isHidden = true;
        }

        // on the body prefab: the weak points start switched off and go into the model's
        // hurtbox group, so every clone of the body carries them
        public static void Setup(GameObject bodyPrefab) {
            AddHurtBox(bodyPrefab, toadName + 0);
            AddHurtBox(bodyPrefab, toadName + 1);
            AddHurtBox(bodyPrefab, heartName);
            bodyPrefab.AddComponent<SageBossSong>();
            bodyPrefab.AddComponent<SageBossHeart>();
        }

        public static bool Down(CharacterBody body) {
            return body && downBuff && body.HasBuff(downBuff);
        }

        // one buff for the whole break
        public static void SetDown(CharacterBody body, bool on) {
            if (!NetworkServer.active || !body || !downBuff) {
                return;
            }
            // Adding only when the buff is absent keeps it at one stack, so a single RemoveBuff
            // ends the break.
            if (on && !body.HasBuff(downBuff)) {
                body.AddBuff(downBuff);
            } else if (!on && body.HasBuff(downBuff)) {
                body.RemoveBuff(downBuff);
            }
        }

        private static void AddHurtBox(GameObject bodyPrefab, string name) {
            ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
            Transform model = locator ? locator.modelTransform : null;
            HurtBoxGroup group = model ? model.GetComponent<HurtBoxGroup>() : null;
            HealthComponent health = bodyPrefab.GetComponent<HealthComponent>();
            // When any piece is missing, only this weak point is skipped and logged; Setup still
            // adds the other boxes and both components.
            if (!model || !group || !health) {
                Log.Error("the Sage rival: no hurtbox group on his model, " + name + " can't be struck");
                return;
            }
            GameObject box = new GameObject(name);
            box.transform.SetParent(model, false);
            box.layer = LayerIndex.entityPrecise.intVal;
            SphereCollider collider = box.AddComponent<SphereCollider>();
            collider.radius = 1f;
            // The collider and the HurtBox both start off, so nothing can hit the weak point until
            // Switch turns them on.
            collider.enabled = false;
            HurtBox hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = false;
            hurtBox.isSniperTarget = true;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            hurtBox.enabled = false;
            // The group's array is rebuilt with the new box at the end, and every index is
            // renumbered to its position. For example, a group of 5 boxes gives the toads 5 and 6
            // and the heart 7; a null array counts as empty, so the first box added gets 0.
            List<HurtBox> boxes = new List<HurtBox>(group.hurtBoxes ?? new HurtBox[0]) { hurtBox };
            for (int i = 0; i < boxes.Count; i++) {
                boxes[i].indexInGroup = (short)i;
            }
            group.hurtBoxes = boxes.ToArray();
        }

        // place a weak point where its marker sits, and keep its radius constant in the world
        internal static void Put(HurtBox box, SphereCollider sphere, Vector3 at, float radius) {
            if (!box) {
                return;
            }
            box.transform.position = at;
            if (sphere) {
                // The local radius is divided by the box's world scale so the world radius stays
                // at the given value. A radius of 1.5 on a model scaled by 3 becomes 0.5; Abs
                // handles mirrored scale, and the Max guard avoids dividing by zero.
                sphere.radius = radius / Mathf.Max(0.0001f, Mathf.Abs(box.transform.lossyScale.x));
            }
        }

        internal static void Switch(HurtBox box, SphereCollider sphere, bool on) {
            if (box) {
                box.enabled = on;
            }
            if (sphere) {
                sphere.enabled = on;
            }
        }

        // just off a shoulder, along the arm's line out from the chest
        internal static bool Shoulder(CharacterBody body, int side, out Vector3 point) {
            point = Vector3.zero;
            Transform model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
            ChildLocator children = model ? model.GetComponent<ChildLocator>() : null;
            // Side 0 means the left upper arm; any other value means the right.
            Transform arm = children ? children.FindChild(side == 0 ? "UpperArmL" : "UpperArmR") : null;
            Transform chest = children ? children.FindChild("Chest") : null;
            if (!arm) {
                return false;
            }
            // Without a chest, or when the arm and chest sit at the same spot, outward is zero and
            // the point is only raised above the arm.
            Vector3 outward = chest ? BossStrike.Flat(arm.position - chest.position) : Vector3.zero;
            outward = outward.sqrMagnitude > 0.0001f ? outward.normalized : Vector3.zero;
            point = arm.position + Vector3.up * SageBossValues.shoulderUp + outward * SageBossValues.shoulderOut;
            return true;
        }

        // ---- DEV: a blow on one weak point, for playtesting ----

        [ConCommand(commandName = "sgboss_toad", flags = ConVarFlags.ExecuteOnServer, helpText = "Sage boss dev: sgboss_toad [share] = a blow on the singing toads from the first player, that share of his bar (0.02 by default); 0: where they are")]
        static void CCToad(ConCommandArgs args) {
            float share = args.Count > 0 ? args.GetArgFloat(0) : 0.02f;
            // The instance list is copied before the loop, so bodies spawned or removed by a
            // strike can't change the list being walked.
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList)) {
                SageBossSong song = SageBoss.IsBoss(body) ? body.GetComponent<SageBossSong>() : null;
                if (song) {
                    song.LabStrike(share);
                }
            }
        }

        [ConCommand(commandName = "sgboss_heart", flags = ConVarFlags.ExecuteOnServer, helpText = "Sage boss dev: sgboss_heart [share] = a blow on the beast's chakra heart from the first player, that share of its bar (0.02 by default), as a weak point; 0: where it is")]
        static void CCHeart(ConCommandArgs args) {
            float share = args.Count > 0 ? args.GetArgFloat(0) : 0.02f;
            foreach (CharacterBody body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList)) {
                SageBossHeart heart = SageBoss.IsBoss(body) ? body.GetComponent<SageBossHeart>() : null;
                if (heart) {
                    heart.LabStrike(share);
                }
            }
        }

        internal static GameObject FirstPlayer() {
            // This is the first registered player controller's body; it is null when there is no
            // player or that player has no body.
            CharacterMaster master = PlayerCharacterMasterController.instances.Count > 0 ? PlayerCharacterMasterController.instances[0].master : null;
            return master && master.GetBody() ? master.GetBody().gameObject : null;
        }
    }
}
