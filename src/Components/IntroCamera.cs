/*
 * Drives a scripted camera shot for one body. Each frame the caller passes the shot time to
 * Update; the first call that finds an unclaimed CameraRigController aimed at and viewing that
 * body claims it and installs a Stand as its override camera. The rig then asks the Stand for its
 * state each frame, and the Stand forwards to GetCameraState, which blends the keyed shots at the
 * last stored time and places the camera around the feet. Release hands the rig back with a blend,
 * and after it the rig is never claimed again.
 */
using System.Reflection;
using RoR2;
using UnityEngine;

using Object = UnityEngine.Object;
namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    /// <summary>
    /// Takes hold of a CameraRigController for a scripted shot: angles circled around the
    /// player's feet, returns the hold on <see cref="Release"/>.
    /// </summary>
    public class IntroCamera
    {
        /// <summary>
        /// One key of the timeline: yaw is in degrees about world up from the flattened forward,
        /// distance, height and look are multiplied by the frame scale, and rise is an unscaled
        /// lift added to both camera and aim point.
        /// </summary>
        public struct Shot { public float time, yaw, distance, height, look, fov, rise;
            public Shot(float time, float yaw, float distance, float height, float look,
                        float fov = 60f, float rise = 0f)
            { this.time = time; this.yaw = yaw; this.distance = distance; this.height = height;
              this.look = look; this.fov = fov; this.rise = rise; } }

        /// <summary>
        /// False while any fade is counted, otherwise compares the fade's alpha, read by
        /// reflection, against 0.6; if the field was not found, only the fade count decides.
        /// </summary>
        public static bool ScreenClear()
        {
            if (FadeToBlackManager.fadeCount > 0) return false;
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }
        const float clearEnough = 0.6f;

        /// <summary>
        /// Null when the field does not exist; ScreenClear and Release both check for that.
        /// </summary>
        static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager)
            .GetField("alpha", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        static readonly FieldInfo lerpCameraState = typeof(CameraRigController)
            .GetField("lerpCameraState", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        readonly GameObject body;
        Vector3 feet;
        readonly Vector3 forward;
        readonly Shot[] shots;
        /// <summary>
        /// World height scale of the body's model, or 1 when there is no model.
        /// </summary>
        readonly float scale;
        /// <summary>
        /// Over shot distances from 4 to 10, the frame scale eases from the model scale to 1.
        /// </summary>
        const float scaledUpTo = 4f;
        const float framedScale = 10f;

        /// <summary>Feet float on a moving platform; the shot follows them.</summary>
        public void MoveTo(Vector3 newFeet) => feet = newFeet;
        CameraRigController rig;
        Stand stand;
        /// <summary>
        /// Set by Release and never cleared, so Update will not claim a rig afterwards.
        /// </summary>
        bool released;
        float time;

        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward, params Shot[] shots)
        {
            this.body = body;
            this.feet = feet;
            forward.y = 0f;
            // The forward is flattened to the ground; a straight-up vector flattens to near zero
            // and falls back to world forward.
            this.forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            this.shots = shots;
            var locator = body ? body.GetComponent<ModelLocator>() : null;
            scale = locator && locator.modelTransform ? locator.modelTransform.lossyScale.y : 1f;
        }

        public void Update(float time)
        {
            this.time = time;
            // Time is stored before this check, so a held rig keeps getting fresh times.
            if (rig || released) return;
            foreach (var candidate in CameraRigController.readOnlyInstancesList)
            {
                // Rigs that already have an override are skipped, so another camera's hold is not
                // replaced.
                if (!candidate || candidate.target != body || candidate.hasOverride) continue;
                if (!Own(candidate)) continue;
                rig = candidate;
                // Fading stays off for as long as the rig is held and is turned back on in
                // Release.
                rig.enableFading = false;
                stand = Stand.Create(this, body);
                // A blend of 0 cuts straight to the shot.
                rig.SetOverrideCam(stand, 0f);
                return;
            }
        }

        bool Own(CameraRigController candidate)
        {
            var viewed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return viewed && viewed.gameObject == body;
        }

        /// <summary>
        /// A second call finds rig and stand already null and does nothing more; the stand is
        /// destroyed even if no rig was ever claimed.
        /// </summary>
        public void Release(float blend)
        {
            released = true;
            if (rig)
            {
                rig.enableFading = true;
                // SetOverrideCam(null, 0) leaves the old shot's position in currentCameraState
                // until the rig writes one next frame - a rotation-only blend then flies in
                // from wherever that shot last stood.
                if (stand && rig.IsOverrideCam(stand))
                {
                    var held = rig.currentCameraState;
                    // During the SetOverrideCam call the rig holds the last shot's position with a
                    // level rotation along forward; afterwards the lerp state and the current
                    // state are both put back to the held one.
                    var leveled = held; leveled.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = leveled;
                    rig.SetOverrideCam(null, blend);
                    // ...and the state goes back before the blend reads it.
                    if (lerpCameraState != null) lerpCameraState.SetValue(rig, held);
                    rig.currentCameraState = held;
                }
                rig = null;
            }
            if (stand) Object.Destroy(stand.gameObject);
            stand = null;
        }

        void GetCameraState(ref CameraState cameraState)
        {
            var shot = Sample(time);
            // a scaled body is framed at its own size up close, and at normal size from afar
            float frameScale = Mathf.Lerp(scale, 1f, Mathf.SmoothStep(0f, 1f, (shot.distance - scaledUpTo) / (framedScale - scaledUpTo)));
            Vector3 anchor = feet + Vector3.up * (shot.look * frameScale + shot.rise);
            // Example: yaw 0, distance 6, height 1.2, frame scale 1 puts the camera 6 units along
            // forward and 1.2 up from the feet.
            Vector3 position = feet +
                (Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance + Vector3.up * shot.height) * frameScale
                + Vector3.up * shot.rise;
            // a sphere, not a ray: the anchor rides inside the body it's over
            var to = position - anchor;
            float run = to.magnitude;
            // The cast is skipped when the camera almost sits on the anchor, which keeps the
            // division by run safe; on a hit, the camera moves in to the hit but stays at least
            // 0.8 from the anchor.
            if (run > 0.01f && Physics.SphereCast(anchor, 0.3f, to / run, out var hit, run,
                                                  LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                position = anchor + to / run * Mathf.Max(0.8f, hit.distance);
            cameraState.position = position;
            cameraState.rotation = Quaternion.LookRotation(anchor - position);
            cameraState.fov = shot.fov;
        }

        /// <summary>
        /// Keys are read in array order by time. Before the first key the first is held and after
        /// the last the last is held; in between, values ease. Example: keys at 0 s (yaw 0) and 2 s
        /// (yaw 90) give yaw 45 at 1 s. With no keys, a fixed default shot is used.
        /// </summary>
        Shot Sample(float t)
        {
            if (shots.Length == 0) return new Shot(0f, 0f, 6f, 1.2f, 1.0f);
            if (t <= shots[0].time) return shots[0];
            for (int i = 1; i < shots.Length; i++)
            {
                if (t < shots[i].time)
                {
                    var from = shots[i - 1];
                    var to = shots[i];
                    float blend = Mathf.SmoothStep(0f, 1f, (t - from.time) / Mathf.Max(0.001f, to.time - from.time));
                    return new Shot(
                        t,
                        Mathf.Lerp(from.yaw, to.yaw, blend),
                        Mathf.Lerp(from.distance, to.distance, blend),
                        Mathf.Lerp(from.height, to.height, blend),
                        Mathf.Lerp(from.look, to.look, blend),
                        Mathf.Lerp(from.fov, to.fov, blend),
                        Mathf.Lerp(from.rise, to.rise, blend));
                }
            }
            return shots[shots.Length - 1];
        }

        /// <summary>
        /// The override provider lives on its own GameObject. It hides the HUD and blocks look
        /// input but still allows movement input, and it destroys itself once the body is gone.
        /// </summary>
        sealed class Stand : MonoBehaviour, ICameraStateProvider
        {
            IntroCamera owner;
            GameObject body;

            public static Stand Create(IntroCamera owner, GameObject body)
            {
                var stand = new GameObject("IntroCamera").AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            void Update() { if (!body) Object.Destroy(gameObject); }
            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
                => owner.GetCameraState(ref cameraState);
            public bool IsUserLookAllowed(CameraRigController cameraRigController) => false;
            public bool IsUserControlAllowed(CameraRigController cameraRigController) => true;
            public bool IsHudAllowed(CameraRigController cameraRigController) => false;
        }
    }
}
