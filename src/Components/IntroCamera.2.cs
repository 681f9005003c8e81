using RoR2;
using System.Reflection;
using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.Components
{
    // The arrival hold.  Each shot is an orbit around the player's feet - a yaw about the
    // vertical from the forward direction, a distance and a height, with a look height and a
    // field of view.  The shots are blended in time.
    public class IntroCamera
    {
        /// <summary>
        /// Fade alpha at or below this counts as a clear enough screen to show the hold.
        /// </summary>
        private const float clearEnough = 0.6f;
        private readonly GameObject body;
        private Vector3 feet;
        private readonly Vector3 forward;
        private readonly Shot[] shots;
        private readonly float scale;
        private const float scaledUpTo = 4f;
        private const float framedScale = 10f;
        private CameraRigController rig;
        private Stand stand;
        private bool released;
        private float time;

        public struct Shot
        {
            public float time, yaw, distance, height, look, fov, rise;

            public Shot(float time, float yaw, float distance, float height, float look, float fov = 60f, float rise = 0f)
            {
                this.time = time; this.yaw = yaw; this.distance = distance; this.height = height; this.look = look; this.fov = fov; this.rise = rise;
            }
        }

        public static bool ScreenClear()
        {
            if (FadeToBlackManager.fadeCount > 0)
            {
                return false;
            }
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }

        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward, params Shot[] shots)
        {
            this.body = body;
            this.feet = feet;
            forward.y = 0f;
            this.forward = forward.sqrMagnitude > 1e-3f ? forward.normalized : Vector3.forward;
            this.shots = shots;
            ModelLocator locator = body ? body.GetComponent<ModelLocator>() : null;
            // The model's height scale drives the close shots, so a shrunk or grown model is still
            // framed the same way; with no model it is 1.
            scale = locator && locator.modelTransform ? locator.modelTransform.lossyScale.y : 1f;
        }

        public void MoveTo(Vector3 newFeet)
        {
            feet = newFeet;
        }

        public void Update(float time)
        {
            this.time = time;
            // The rig is claimed once; after Release the hold never takes a rig again, even if one
            // turns up later.
            if ((bool)rig || released)
            {
                return;
            }
            foreach (CameraRigController candidate in CameraRigController.readOnlyInstancesList)
            {
                // A rig that already has an override is skipped so the hold does not take over
                // another camera.
                if (!candidate || candidate.target != body || candidate.hasOverride || !Own(candidate))
                {
                    continue;
                }
                rig = candidate;
                // Fading is switched off while the hold runs and switched back on in Release.
                rig.enableFading = false;
                stand = Stand.Create(this, body);
                rig.SetOverrideCam(stand, 0f);
                return;
            }
        }

        // Only a rig whose viewer currently controls this very body is taken.
        private bool Own(CameraRigController candidate)
        {
            CharacterBody followed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return followed && followed.gameObject == body;
        }

        /// <summary>Hand the player back to the game, faded or not.</summary>
        public void Release(float blend)
        {
            released = true;
            if ((bool)rig)
            {
                rig.enableFading = true;
                if ((bool)stand && rig.IsOverrideCam(stand))
                {
                    // SetOverrideCam blends from the rig's last reading - the hold's own angles.
                    // Save the state where the rig was headed, swing the internal one about
                    // before the hand-off reads it, and blend it back up: the player's first
                    // frame is the hold's, the swing is the game's own, no snap anywhere.
                    CameraState wanted = rig.currentCameraState;
                    CameraState swung = wanted;
                    swung.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = swung;
                    rig.SetOverrideCam(null, blend);
                    // With the field missing the blend starts from the rig's current state, so the
                    // swing is skipped rather than failing.
                    if (lerpCameraState != null)
                    {
                        lerpCameraState.SetValue(rig, wanted);
                    }
                    rig.currentCameraState = wanted;
                }
                rig = null;
            }
            if ((bool)stand)
            {
                Object.Destroy(stand.gameObject);
            }
            stand = null;
        }

        private void GetCameraState(ref CameraState cameraState)
        {
            Shot shot = Sample(time);
            // The close shots follow the model's scale; the long shots are framed at full size.
            float framer = Mathf.Lerp(scale, 1f, Mathf.SmoothStep(0f, 1f, (shot.distance - 4f) / 6f));
            // rise: an extra lift on the view's centre, for the rising beats - the point
            // ascends toward the upper frame so the ascent reads as camera movement.
            Vector3 frame = feet + Vector3.up * (shot.look * framer + shot.rise);
            Vector3 point = feet + (Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance + Vector3.up * shot.height) * framer + Vector3.up * shot.rise;
            // A thin sphere pulls the lens in front of any world geometry between it and the
            // point it looks at.
            Vector3 direction = point - frame;
            float length = direction.magnitude;
            // The cast is skipped when lens and look point nearly coincide, since the direction
            // cannot be normalized.
            if (length > 0.01f && Physics.SphereCast(frame, 0.3f, direction / length, out RaycastHit hit, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // The lens stays at least 0.8 from the look point even when the wall is closer.
                point = frame + (direction / length) * Mathf.Max(0.8f, hit.distance);
            }
            cameraState.position = point;
            // Looks from the lens back at the framed point, so the point sits at the centre of the
            // frame.
            cameraState.rotation = Quaternion.LookRotation(frame - point);
            cameraState.fov = shot.fov;
        }

        private Shot Sample(float t)
        {
            if (shots.Length == 0)
            {
                // With no shots a fixed medium shot is used, so the camera still has something to
                // show.
                return new Shot(0f, 0f, 6f, 1.2f, 1f);
            }
            if (t <= shots[0].time)
            {
                return shots[0];
            }
            for (int i = 1; i < shots.Length; i++)
            {
                if (t < shots[i].time)
                {
                    Shot from = shots[i - 1];
                    Shot to = shots[i];
                    // Two shots with the same time would divide by zero; the 0.001 floor stops
                    // that.
                    float blend = Mathf.SmoothStep(0f, 1f, (t - from.time) / Mathf.Max(0.001f, to.time - from.time));
                    return new Shot(t, Mathf.Lerp(from.yaw, to.yaw, blend), Mathf.Lerp(from.distance, to.distance, blend), Mathf.Lerp(from.height, to.height, blend), Mathf.Lerp(from.look, to.look, blend), Mathf.Lerp(from.fov, to.fov, blend), Mathf.Lerp(from.rise, to.rise, blend));
                }
            }
            // After the last shot's time the view holds on that shot.
            return shots[shots.Length - 1];
        }

        /// <summary>
        /// Private fields are read by name; if they are not found they are null and the code
        /// carries on without them.
        /// </summary>
        private static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager).GetField("alpha", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public);
        private static readonly FieldInfo lerpCameraState = typeof(CameraRigController).GetField("lerpCameraState", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private class Stand : MonoBehaviour, ICameraStateProvider
        {
            public static Stand Create(IntroCamera owner, GameObject body)
            {
                Stand stand = new GameObject("IntroCamera").AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            private IntroCamera owner;
            private GameObject body;

            private void Update()
            {
                // Once the body is gone there is nothing left to frame.
                if (!body)
                {
                    Object.Destroy(gameObject);
                }
            }

            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
            {
                owner.GetCameraState(ref cameraState);
            }

            public bool IsUserLookAllowed(CameraRigController cameraRigController)
            {
                // The player cannot look around during the hold, but movement input still reaches
                // the body.
                return false;
            }

            public bool IsUserControlAllowed(CameraRigController cameraRigController)
            {
                return true;
            }

            public bool IsHudAllowed(CameraRigController cameraRigController)
            {
                return false;
            }
        }
    }
}
