using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Companion component that FirstPersonController adds to the player at runtime when the
    /// prefab lacks it. Moves the camera with the body the controller reports: a bob per stride,
    /// a dip on landing and a sway that grows with tiredness.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerBodyMotion : MonoBehaviour
    {
        [Header("Head Bob")]
        [Tooltip("Vertical bob at walking pace, in metres.")]
        [SerializeField] private float bobHeight = 0.04f;
        [Tooltip("Side-to-side bob at walking pace, in metres.")]
        [SerializeField] private float bobWidth = 0.025f;

        [Header("Landing Dip")]
        [Tooltip("Dip per m/s of impact speed, in metres.")]
        [SerializeField] private float landingDipPerSpeed = 0.015f;
        [Tooltip("How fast the dip recovers, in metres per second.")]
        [SerializeField] private float landingRecoverSpeed = 0.5f;

        [Header("Tired Sway")]
        [Tooltip("Sway at full tiredness, in metres.")]
        [SerializeField] private float swayAmount = 0.02f;
        [SerializeField] private float swayFrequency = 0.5f;

        private FirstPersonController controller;
        private CameraShake cameraShake;
        private Vector3 appliedOffset = Vector3.zero;
        private float bobWeight;
        private float landingDip;

        private void Awake()
        {
            controller = GetComponent<FirstPersonController>();
        }

        private void OnEnable()
        {
            if (controller != null) controller.OnLanded += HandleLanded;
        }

        private void OnDisable()
        {
            if (controller != null) controller.OnLanded -= HandleLanded;
        }

        private void HandleLanded(float impactSpeed)
        {
            // A 5 m/s landing dips 7.5 cm; the hardest is capped at 15 cm.
            landingDip = Mathf.Min(0.15f, impactSpeed * landingDipPerSpeed);
        }

        private void LateUpdate()
        {
            Transform cameraTransform = controller != null ? controller.CameraTransform : null;
            if (cameraTransform == null) return;

            // Docks and the tutorial save and restore the camera's local pose themselves, and
            // suspend the shake while they do; the offset is left as it is until they hand back.
            if (cameraShake == null) cameraShake = cameraTransform.GetComponent<CameraShake>();
            if (cameraShake != null && cameraShake.IsSuspended) return;

            float dt = Time.deltaTime;
            // The bob follows the delivered speed, so walking into a wall does not bob. It fades in
            // and out rather than snapping, and goes to rest while seated or in the air.
            float targetWeight = controller.IsGrounded && !controller.IsSeated
                ? Mathf.Clamp01(controller.HorizontalSpeed / Mathf.Max(0.1f, controller.WalkingPace))
                : 0f;
            bobWeight = Mathf.MoveTowards(bobWeight, targetWeight, 6f * dt);
            landingDip = Mathf.MoveTowards(landingDip, 0f, landingRecoverSpeed * dt);

            // One StepPhase unit is one stride: the head is lowest at each footfall and sways to
            // one side and back over two strides.
            float phase = controller.StepPhase * Mathf.PI;
            float swayTime = Time.time * swayFrequency * 2f * Mathf.PI;
            Vector3 newOffset = new Vector3(
                bobWidth * bobWeight * Mathf.Sin(phase)
                    + swayAmount * controller.Tiredness * Mathf.Sin(swayTime),
                -bobHeight * bobWeight * Mathf.Cos(2f * phase)
                    - landingDip
                    + swayAmount * 0.5f * controller.Tiredness * Mathf.Sin(2f * swayTime),
                0f);

            // Only the change since last frame is applied, so the controller's eye-height changes
            // and the shake's offset stay on the camera.
            cameraTransform.localPosition += newOffset - appliedOffset;
            appliedOffset = newOffset;
        }
    }
}
