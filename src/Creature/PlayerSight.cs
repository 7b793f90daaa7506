using Project.Player;
using UnityEngine;

namespace Project.Creature
{
    /// <summary>
    /// Tells whether the target is in the player's field of view: in front of the player's camera, inside its view and not
    /// blocked by anything in between.
    /// </summary>
    public static class PlayerSight
    {
        /// <summary>
        /// Reused until it is destroyed or disabled, so the scene search runs only when the camera
        /// changes.
        /// </summary>
        static Camera cachedCamera;

        /// <summary>Whether the target is in view, testing two points at head and chest height.</summary>
        public static bool CanSee( Transform target, float maxDistance = 45f )
        {
            if ( target == null ) return false;
            Camera camera = PlayerCamera();
            if ( camera == null ) return false;
            Vector3[] points = { target.position + Vector3.up * 1.55f, target.position + Vector3.up * 0.9f };
            foreach ( var point in points )
            {
                Vector3 view = camera.WorldToViewportPoint( point );
                // Viewport z is depth along the camera's forward axis in world units; zero or less
                // means the point is behind the camera.
                if ( view.z <= 0f || view.z > maxDistance ) continue;
                // A 5% margin past each screen edge still counts, so a body just past the border
                // is seen.
                if ( view.x < -0.05f || view.x > 1.05f || view.y < -0.05f || view.y > 1.05f ) continue;
                if ( HasClearLine( camera, target, point ) ) return true;
            }
            return false;
        }

        /// <summary>The player's camera, from their controller first and the main camera as a fallback.</summary>
        public static Camera PlayerCamera()
        {
            if ( cachedCamera != null && cachedCamera.isActiveAndEnabled ) return cachedCamera;
            var player = Object.FindAnyObjectByType<FirstPersonController>();
            cachedCamera = player != null ? player.GetComponentInChildren<Camera>() : null;
            if ( cachedCamera == null ) cachedCamera = Camera.main;
            return cachedCamera;
        }

        static bool HasClearLine( Camera camera, Transform target, Vector3 point )
        {
            Vector3 from = camera.transform.position;
            Vector3 toPoint = point - from;
            float distance = toPoint.magnitude;
            // A point at the camera counts as visible, which also avoids dividing by a near-zero
            // distance.
            if ( distance < 0.01f ) return true;

            // Colliders under the camera's own root belong to the player; without this they would block the line every time.
            Transform ignoreRoot = camera.transform.root;
            // RaycastAll returns hits in no set order, so any hit not on the target or the player
            // blocks. Triggers are ignored.
            var hits = Physics.RaycastAll( from, toPoint / distance, distance,
                ~0, QueryTriggerInteraction.Ignore );
            foreach ( var hit in hits )
            {
                Transform hitTransform = hit.collider.transform;
                if ( hitTransform.IsChildOf( target ) || hitTransform.IsChildOf( ignoreRoot ) ) continue;
                return false;
            }
            return true;
        }
    }
}
