using UnityEngine;

namespace NarutoSageMod.Survivors.NarutoSage.SkillStates
{
    // Root motion recorded for a take is replayed in the body's own frame:
    // the path's x runs along the facing and its y to the side.
    internal static class StormRootMotion
    {
        private const float Fps = SageRootMotion.framesPerSecond;
        private const int Components = 3;

        public static Vector3 Delta(string take, float from, float to, Vector3 forward)
        {
            // Fewer than two frames of three values cannot be interpolated, so no motion is given.
            if (!SageRootMotion.paths.TryGetValue(take, out var path) || path.Length < 6)
                return Vector3.zero;

            // Times in seconds become frame indices at 30 fps; 0.5 s reads frame 15.
            var start = Sample(path, from * Fps);
            var end = Sample(path, to * Fps);

            forward.y = 0f;
            // A facing with no horizontal part has no frame to turn the path into.
            if (forward.sqrMagnitude < 0.0001f) return Vector3.zero;
            forward.Normalize();
            var side = Vector3.Cross(Vector3.up, forward);

            return forward * (end.x - start.x) + side * (end.y - start.y);
        }

        private static Vector3 Sample(float[] path, float frame)
        {
            int frames = path.Length / Components;
            // Times outside the take clamp to its first or last frame, so motion stops at the
            // ends.
            frame = Mathf.Clamp(frame, 0f, frames - 1);

            // Below the second-to-last on purpose: the last frame would
            // read a triple past the end.
            int left = Mathf.Min(Mathf.FloorToInt(frame), frames - 2);
            // On the last frame, left is frames - 2 and t is 1, so the lerp returns the last
            // triple exactly.
            float t = frame - left;

            var a = new Vector3(path[left * Components], path[left * Components + 1], path[left * Components + 2]);
            var b = new Vector3(path[left * Components + 3], path[left * Components + 4], path[left * Components + 5]);
            return Vector3.Lerp(a, b, t);
        }
    }
}
