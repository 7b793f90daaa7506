using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Shared, minimal camera re-pose used by both the security-booth monitor and
    /// the factory task station. Captures the player camera's pre-dock local pose,
    /// smooth-steps a world-space pose, and on End returns to that exact restored
    /// local pose.
    ///
    /// Intentionally NOT a modal orchestrator: no cursor/state ownership. The owner
    /// (monitor / station) keeps its own lifecycle; this only owns the transform.
    /// </summary>
    public class CameraDock
    {
        private Transform cameraTransform;
        private Camera camera;
        private CameraShake shake;
        private Vector3 savedLocalPos;
        private Quaternion savedLocalRot;
        private float savedFov;
        private float savedNearClip;

        private Vector3 fromPos, targetPos;
        private Quaternion fromRot, targetRot;
        private float fromFov, targetFov;
        /// <summary>
        /// A value of 1 means no blend is running; Begin and End reset it to 0.
        /// </summary>
        private float progress = 1f;
        private float duration = 0.35f;
        private bool docked;

        /// <summary>
        /// Stays true through the return blend until the settled snap clears cameraTransform.
        /// </summary>
        public bool IsActive => cameraTransform != null;
        public bool IsSettled => docked && progress >= 1f;

        public void Begin(Vector3 position, Quaternion rotation, float fieldOfView,
                          float seconds = 0.35f, float? nearClip = null)
        {
            Camera cam = Camera.main;
            // With no main camera, nothing changes and the dock stays inactive.
            if (cam == null) return;

            // Cache the original local pose only once; re-Begin while active just retargets.
            if (cameraTransform != cam.transform)
            {
                cameraTransform = cam.transform;
                camera = cam;
                shake = cam.GetComponent<CameraShake>();
                // Called before the pose is read, so any offset it clears is not captured in the
                // saved pose.
                if (shake != null) shake.ClearOffset();
                savedLocalPos = cameraTransform.localPosition;
                savedLocalRot = cameraTransform.localRotation;
                savedFov = cam.fieldOfView;
                savedNearClip = cam.nearClipPlane;
            }

            if (nearClip.HasValue)
                camera.nearClipPlane = Mathf.Max(0.005f, nearClip.Value);

            // Suspend camera shake while the camera is docked.
            // Restored to false on the settled Return leg.
            if (shake != null)
                shake.IsSuspended = true;

            // The blend starts from the current world pose, so a re-Begin mid-blend continues
            // without a jump.
            fromPos = cameraTransform.position;
            fromRot = cameraTransform.rotation;
            fromFov = camera.fieldOfView;
            SetTarget(position, rotation, fieldOfView);
            // Floored at 0.05 s so deltaTime / duration stays bounded. E.g. 0 becomes 0.05, which
            // is 3 frames at 60 fps.
            duration = Mathf.Max(0.05f, seconds);
            progress = 0f;
            docked = true;
        }

        // Retarget mid-flight without restarting the blend.
        public void SetTarget(Vector3 position, Quaternion rotation, float fieldOfView)
        {
            targetPos = position;
            targetRot = rotation;
            targetFov = fieldOfView;
        }

        public void End(float seconds = 0.28f)
        {
            // End without an active dock does nothing.
            if (cameraTransform == null) return;
            fromPos = cameraTransform.position;
            fromRot = cameraTransform.rotation;
            fromFov = camera.fieldOfView;
            duration = Mathf.Max(0.05f, seconds);
            progress = 0f;
            docked = false;
        }

        public void Tick(float deltaTime)
        {
            if (cameraTransform == null) return;

            progress = Mathf.Min(1f, progress + deltaTime / duration);
            // Smoothstep 3p²−2p³: p = 0.25 gives 0.15625 and p = 0.5 gives 0.5, easing both ends.
            float eased = progress * progress * (3f - 2f * progress);

            Vector3 poseTarget;
            Quaternion rotTarget;
            float fovTarget;
            if (docked)
            {
                poseTarget = targetPos;
                rotTarget = targetRot;
                fovTarget = targetFov;
            }
            else
            {
                // The return target is recomputed every tick from the parent's current transform,
                // so it follows a moving player body.
                Transform parent = cameraTransform.parent;
                poseTarget = parent != null ? parent.TransformPoint(savedLocalPos) : savedLocalPos;
                rotTarget = parent != null ? parent.rotation * savedLocalRot : savedLocalRot;
                fovTarget = savedFov;
            }

            cameraTransform.SetPositionAndRotation(
                Vector3.Lerp(fromPos, poseTarget, eased),
                Quaternion.Slerp(fromRot, rotTarget, eased));
            camera.fieldOfView = Mathf.Lerp(fromFov, fovTarget, eased);

            // Snap back to the exact original local pose so a new dock never
            // compounds from a blended world transform.
            if (!docked && progress >= 1f)
            {
                cameraTransform.localPosition = savedLocalPos;
                cameraTransform.localRotation = savedLocalRot;
                camera.fieldOfView = savedFov;
                camera.nearClipPlane = savedNearClip;
                if (shake != null) shake.IsSuspended = false;
                // Clearing this makes IsActive false and makes the next Begin re-cache the pose.
                cameraTransform = null;
            }
        }
    }
}
