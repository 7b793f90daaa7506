/*
 * Drives a first-person body on a CharacterController. Each Update first eases any conversation
 * focus and spends queued pushes. If movement is unlocked and gameplay input is allowed, it then
 * turns the body and pitches the camera, and runs either zoom alone while seated or crouch,
 * movement and zoom in that order. Movement combines jump buffering, coyote time, gravity and
 * eased horizontal acceleration, then reads back the controller's delivered speed, which feeds
 * stamina, fatigue and distance-based footsteps. Focus and zoom share the camera's field of view
 * through baseFieldOfView, and zoom stays idle while focus holds a saved value. Awake caches the
 * controller, camera, standing capsule and eye height that the seat, crouch and focus code rely
 * on.
 */
using System;
using Project.Core;
using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Awake adds PlayerSmoking and PlayerBodyMotion when they are missing, and a CameraShake on
    /// the camera when it has none. SetupFootstepAudio always adds a new AudioSource for footsteps.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CharacterController))]
    public class FirstPersonController : MonoBehaviour
    {
        /// <summary>
        /// walkSpeed is the raw stat exposed through WalkSpeed. Plain walking moves at walkSpeed ×
        /// walkPace and sprinting at walkSpeed × sprintSpeedMultiplier, so with the defaults
        /// walking is 4.5 × 0.75 = 3.375 m/s and sprinting is 4.5 × 1.2 = 5.4 m/s.
        /// </summary>
        [Header("Movement Settings")]
        [Tooltip("Horizontal movement speed in meters per second.")]
        [SerializeField] private float walkSpeed = 4.5f;
        // Normal walking speed as a share of walkSpeed. Purchased walk speed
        // improvements still raise walking too, and sprint is measured from
        // the raw walk-speed stat rather than the current pace.
        [Tooltip("Normal yürüyüşün Walk Speed'e oranı. Yükseltmeler Walk Speed'i artırır, yürüyüş ve koşu birlikte hızlanır.")]
        [SerializeField, Range(0.3f, 1f)] private float walkPace = 0.75f; // Normal walking speed as a share of walkSpeed.
        // Backward walking is slower than forward walking and sideways walking
        // a little slower than forward, like a real person.
        [Tooltip("Geri yürürken hız çarpanı.")]
        [SerializeField, Range(0.3f, 1f)] private float backwardSpeedMultiplier = 0.7f;
        /// <summary>
        /// Scales only the sideways input component. backwardSpeedMultiplier scales the forward
        /// component, and only when it is negative, so a back-right diagonal gets each factor on
        /// its own axis.
        /// </summary>
        [Tooltip("Yana yürürken hız çarpanı.")]
        [SerializeField, Range(0.3f, 1f)] private float strafeSpeedMultiplier = 0.85f;

        // Acceleration and deceleration are modelled instead of moving directly at a
        // constant speed, so the body eases into movement, ramps up to full speed,
        // and slides for a moment when it lets go. This is what keeps motion from
        // feeling abrupt and robotic.
        [Tooltip("Hızlanma (m/sn²): kalkışta gövde hemen tam hıza çıkmaz.")]
        [SerializeField] private float groundAcceleration = 13f;
        /// <summary>
        /// Used on the ground whenever move input is essentially zero (squared magnitude at most
        /// 0.001). At 11 m/s² a body walking at 3.375 m/s coasts to a stop in about 0.31 s.
        /// </summary>
        [Tooltip("Yavaşlama (m/sn²): durunca gövde kısa bir süre kayar.")]
        [SerializeField] private float groundDeceleration = 11f;
        /// <summary>
        /// Replaces both ground rates whenever the controller is not grounded, whatever the input.
        /// Releasing the keys in the air therefore also slows the body at only 2.5 m/s².
        /// </summary>
        [Tooltip("Havadayken yön değiştirme ivmesi; küçük değer momentumu korur.")]
        [SerializeField] private float airAcceleration = 2.5f;

        /// <summary>
        /// Sprinting also needs forward input above 0.1, an upright stance and ground contact. The
        /// pad sprint flag counts the same as this key.
        /// </summary>
        [Header("Sprint & Stamina")]
        [SerializeField] private KeyCode sprintKey = KeyCode.LeftShift;
        [Tooltip("Koşu hızı = Walk Speed x bu çarpan.")]
        [SerializeField] private float sprintSpeedMultiplier = 1.2f;
        /// <summary>
        /// Stamina runs from 0 to 1 and drains by dt / sprintSeconds while sprinting, so a full bar
        /// lasts sprintSeconds of real movement. The SprintSeconds setter keeps this at 0.5 or
        /// more.
        /// </summary>
        [Tooltip("Dolu dayanıklılıkla kesintisiz koşu süresi (sn). Kondisyon yükseltmesi artırır.")]
        [SerializeField] private float sprintSeconds = 4.5f;
        /// <summary>
        /// Refill is dt / staminaRecoverySeconds per frame. With the default of 9, an empty bar
        /// refills in 9 s once the delay has run out.
        /// </summary>
        [Tooltip("Boş dayanıklılığın dolma süresi (sn).")]
        [SerializeField] private float staminaRecoverySeconds = 9f;
        /// <summary>
        /// Reset to this value on every draining frame and after each jump. Recovery starts only
        /// once the timer has counted down to zero.
        /// </summary>
        [Tooltip("Koşu bittikten sonra dolmaya başlama gecikmesi (sn).")]
        [SerializeField] private float staminaRecoveryDelay = 0.9f;
        /// <summary>
        /// Once the drain empties the bar, the exhausted flag blocks sprinting until stamina climbs
        /// back to this share. With the defaults that takes 0.9 s of delay plus 0.3 × 9 = 2.7 s of
        /// refill.
        /// </summary>
        [Tooltip("Tükenince yeniden koşmak için gereken dayanıklılık.")]
        [SerializeField, Range(0f, 1f)] private float sprintRestartStamina = 0.3f;
        /// <summary>
        /// Subtracted once per jump and floored at zero. Each jump also restarts the recovery
        /// delay.
        /// </summary>
        [Tooltip("Zıplamanın harcadığı dayanıklılık.")]
        [SerializeField, Range(0f, 1f)] private float jumpStaminaCost = 0.08f;

        /// <summary>
        /// Must stay negative, because the jump launch speed is the square root of jumpApexHeight ×
        /// -2 × gravity.
        /// </summary>
        [Tooltip("Downward acceleration applied when airborne.")]
        [SerializeField] private float gravity = -15f;

        /// <summary>
        /// Launch speed comes from the apex height. With 0.6 m and gravity -15 it is Sqrt(18),
        /// about 4.24 m/s upward.
        /// </summary>
        [Header("Jump Settings")]
        [Tooltip("Zıplama yüksekliği (m).")]
        [SerializeField] private float jumpApexHeight = 0.6f;
        // Small forgiving windows: a jump still works just after leaving a
        // ledge, and a press just before landing is remembered.
        [Tooltip("Kenardan düştükten sonra hâlâ zıplanabilen süre (sn).")]
        [SerializeField] private float coyoteTime = 0.1f;
        /// <summary>
        /// Both timers count down in HandleMovement, and a jump fires on any frame where both are
        /// still above zero. Firing zeroes both, so one press gives one jump.
        /// </summary>
        [Tooltip("Yere inmeden hemen önce basılan zıplamanın hatırlanma süresi (sn).")]
        [SerializeField] private float jumpBufferTime = 0.12f;

        /// <summary>
        /// HandleLanding ignores touchdowns after less than 0.12 s in the air or below 2.5 m/s of
        /// fall speed. Harder landings scale this value by InverseLerp(2.5, 9, impact), so a 5.75
        /// m/s landing gets 0.45 × 0.5 = 0.225.
        /// </summary>
        [Header("Landing")]
        [Tooltip("Sert inişte kısa süreli yavaşlama oranı.")]
        [SerializeField, Range(0f, 1f)] private float landingSlowdown = 0.45f;
        /// <summary>
        /// The slowdown fades linearly over this time: speed is multiplied by 1 − strength ×
        /// remaining / duration. A 0.225 strength starts at 77.5% speed and returns to full as the
        /// timer runs out.
        /// </summary>
        [SerializeField] private float landingSlowdownSeconds = 0.3f;

        /// <summary>
        /// Also sets how far the eyes drop, which is 0.75 of the height difference. For example, a
        /// 2 m standing capsule lowers the camera 0.75 m for this 1 m crouch.
        /// </summary>
        [Header("Crouch Settings")]
        [Tooltip("Height of character controller while crouching.")]
        [SerializeField] private float crouchHeight = 1f;

        /// <summary>
        /// Multiplies whichever base speed was chosen. Sprinting cannot be active while crouched,
        /// so in practice this scales the walking pace.
        /// </summary>
        [Tooltip("Movement speed multiplier applied when crouching.")]
        [SerializeField] private float crouchSpeedMultiplier = 0.5f;

        /// <summary>
        /// Capsule height change per second through MoveTowards, so a 1 m difference takes 0.1 s at
        /// 10. The eyes follow separately with a fixed 0.11 s SmoothDamp.
        /// </summary>
        [Tooltip("Speed of transition between standing and crouching.")]
        [SerializeField] private float crouchTransitionSpeed = 10f;

        /// <summary>
        /// Multiplies the frame's mouse axes plus pad look. It is scaled toward
        /// zoomSensitivityMultiplier as zoomBlend rises.
        /// </summary>
        [Header("Look Settings")]
        [Tooltip("Mouse rotation sensitivity.")]
        [SerializeField] private float mouseSensitivity = 2.0f;

        /// <summary>
        /// Lower bound of currentPitch, the camera's local X angle. Moving the mouse up lowers that
        /// angle, so this bound is reached when looking up.
        /// </summary>
        [Tooltip("Minimum vertical angle for looking down.")]
        [SerializeField] private float minPitchAngle = -80f;

        /// <summary>
        /// Upper bound of the same angle, reached when looking down. Focus pitch toward a target is
        /// clamped to the same range.
        /// </summary>
        [Tooltip("Maximum vertical angle for looking up.")]
        [SerializeField] private float maxPitchAngle = 80f;

        /// <summary>
        /// When set, Awake zeroes the camera's local X and Z once and keeps its height.
        /// </summary>
        [Header("Camera Clipping")]
        [Tooltip("Kamera gövdenin tam ortasına alınır. Yana kaymış kamera duvara yaklaşınca duvarın arkasını gösteriyordu.")]
        [SerializeField] private bool centerCameraOnBody = true;
        /// <summary>
        /// Applied to the head camera's nearClipPlane only in Awake.
        /// </summary>
        [Tooltip("Yakın kırpma düzlemi (m). Karakter yarıçapından epey küçük olmalı; büyükse duvar kesilir.")]
        [SerializeField] private float cameraNearClip = 0.05f;

        /// <summary>
        /// Zoom works while seated too, but only while no conversation focus holds a saved field of
        /// view.
        /// </summary>
        [Header("Zoom")]
        [Tooltip("Basılı tutulunca kamera hafifçe yakınlaşır (yalnızca serbest gezerken).")]
        [SerializeField] private KeyCode zoomKey = KeyCode.Z;
        /// <summary>
        /// Full zoom gives the field of view captured when zoom started times this value, for
        /// example 60° × 0.72 = 43.2°.
        /// </summary>
        [SerializeField, Range(0.5f, 1f)] private float zoomFovMultiplier = 0.72f;
        /// <summary>
        /// zoomBlend moves linearly by dt / zoomDuration and is then smoothstepped. At blend 0.5
        /// the eased value is also 0.5, so the multiplier sits at 0.86.
        /// </summary>
        [Tooltip("Tam yakınlaşma süresi (sn).")]
        [SerializeField] private float zoomDuration = 0.22f;
        /// <summary>
        /// With the defaults, full zoom turns sensitivity 2.0 into 1.5. This follows the linear
        /// zoomBlend, not the eased value.
        /// </summary>
        [Tooltip("Tam yakınlaşmada fare hassasiyeti çarpanı.")]
        [SerializeField, Range(0.3f, 1f)] private float zoomSensitivityMultiplier = 0.75f;

        /// <summary>
        /// FocusOn may pass its own turn speed; only values above zero override this default.
        /// </summary>
        [Header("Conversation Focus")]
        [Tooltip("Konuşma sırasında kameranın konuşulan kişiye dönme hızı.")]
        [SerializeField] private float focusTurnSpeed = 5f;
        /// <summary>
        /// The focus target view is the field of view captured at the first FocusOn times this
        /// factor. After ClearFocus the view eases back and the capture is dropped.
        /// </summary>
        [Tooltip("Konuşma sırasında görüş açısı çarpanı (1 = yakınlaştırma yok).")]
        [SerializeField, Range(0.4f, 1f)] private float focusFovMultiplier = 0.7f;

        /// <summary>
        /// If this is left empty, SetupFootstepAudio fills it with four clips loaded from
        /// Resources. Entries that fail to load stay null and are skipped at play time.
        /// </summary>
        [Header("Footstep Audio Settings")]
        [SerializeField] private AudioClip[] footstepClips;

        /// <summary>
        /// stepPhase advances by distance divided by stride, and each whole number it crosses is
        /// one footstep. Walking at 3.375 m/s with a 1.5 m stride gives 2.25 steps per second.
        /// </summary>
        [Tooltip("Adım uzunlukları (m). Adım sesi ve kafa sallanması alınan yola göre ilerler.")]
        [SerializeField] private float walkStride = 1.5f;
        [SerializeField] private float sprintStride = 2.0f;
        [SerializeField] private float crouchStride = 1.0f;
        /// <summary>
        /// Also set as the AudioSource volume. Each one-shot passes a multiple of it: 0.5
        /// crouching, 0.85 jumping, 1 walking, 1.25 sprinting or landing.
        /// </summary>
        [SerializeField] private float footstepVolume = 0.65f;

        /// <summary>
        /// Turn speed used by UpdateFocus. Values at or below zero fall back to focusTurnSpeed, and
        /// ClearFocus resets it to that default.
        /// </summary>
        private float activeFocusSpeed = -1f;

        /// <summary>
        /// Raised once per crossed stride with a loudness weight: 0.45 crouching, 1.5 sprinting, 1
        /// otherwise. Jump and landing sounds do not raise it.
        /// </summary>
        public event Action<float> OnFootstep;

        /// <summary>
        /// Raised only for landings that pass HandleLanding's thresholds, with the downward impact
        /// speed in m/s.
        /// </summary>
        public event Action<float> OnLanded;

        /// <summary>
        /// HandleLook writes pitch to this transform's local rotation and crouch shifts its local
        /// Y, while yaw stays on the body.
        /// </summary>
        [Header("References")]
        [Tooltip("Camera attached to the player's head. If unassigned, automatically finds MainCamera in children.")]
        [SerializeField] private Transform cameraTransform;

        private CharacterController characterController;
        /// <summary>
        /// Upward speed in m/s. It is held at -2 while grounded and falling, integrated with
        /// gravity in the air, and set to the launch speed on a jump. It is zeroed on a ceiling
        /// hit, on seat exit and on teleport.
        /// </summary>
        private float verticalVelocity;
        /// <summary>
        /// Shared by mouse look and focus, so each continues from the angle the other left.
        /// </summary>
        private float currentPitch;

        /// <summary>
        /// While this is set, Update still runs focus and pushes but zeroes horizontal motion,
        /// stops sprinting and lets stamina recover. It skips look, crouch, movement and zoom, so
        /// no gravity is applied either.
        /// </summary>
        private bool isMovementLocked;
        public bool IsMovementLocked
        {
            get => isMovementLocked;
            set => isMovementLocked = value;
        }

        private bool isSeated;
        private Transform focusTarget;
        /// <summary>
        /// Accumulated shove velocity, always horizontal, which ApplyExternalPush spends and decays
        /// each frame.
        /// </summary>
        private Vector3 externalPush;
        private Camera focusCamera;
        private Camera zoomCamera;
        /// <summary>
        /// Captured only when zoom starts from fully out, so zoom scales whatever view was current
        /// at that moment.
        /// </summary>
        private float zoomBaseFov;
        private float zoomBlend;
        /// <summary>
        /// -1 means focus holds no field of view. Any value at or above zero marks focus as active
        /// and keeps HandleZoom idle until the view returns within 0.05° of it.
        /// </summary>
        private float baseFieldOfView = -1f;
        /// <summary>
        /// Capsule height, centre and camera height found in Awake are treated as the standing
        /// pose; crouch and seating restore them.
        /// </summary>
        private float standingHeight;
        private Vector3 standingCenter;
        private float standingCameraLocalY;
        private float targetHeight;
        private bool isCrouching;
        /// <summary>
        /// The previous frame's grounded state; a change from false to true triggers HandleLanding.
        /// ExitSeat sets it true, so standing up does not count as a landing.
        /// </summary>
        private bool wasGrounded;
        private float airTime;

        // Coyote time / jump buffer / landing squash
        private float coyoteTimer;
        /// <summary>
        /// Set on a press and decremented on every other frame, so it goes negative between
        /// presses; only a positive value matters.
        /// </summary>
        private float jumpBufferTimer;
        private float landingSlowTimer;
        private float landingSlowStrength;

        // Acceleration, speed and stamina
        private Vector3 horizontalVelocity;
        /// <summary>
        /// Measured from the controller after Move, not taken from the intended velocity.
        /// </summary>
        private float horizontalSpeed;
        private bool isSprinting;
        /// <summary>
        /// The camera height this script has applied. Changes are written as deltas, so other
        /// offsets on the camera's local position are kept.
        /// </summary>
        private float cameraEyeY;
        private float cameraEyeVelocity;
        private float stamina = 1f;
        private float staminaDelayTimer;
        private bool staminaExhausted;
        private float tiredness;
        /// <summary>
        /// -1 before the first step, so any clip may play first.
        /// </summary>
        private int lastFootstepIndex = -1;
        public float MouseSensitivity
        {
            get => mouseSensitivity;
            set => mouseSensitivity = value;
        }

        /// <summary>
        /// Walking and sprinting both read this every frame, so changing it scales both together.
        /// </summary>
        public float WalkSpeed
        {
            get => walkSpeed;
            set => walkSpeed = value;
        }

        public bool IsCrouching => isCrouching;

        /// <summary>
        /// False when the controller is missing.
        /// </summary>
        public bool IsGrounded => characterController != null && characterController.isGrounded;

        public bool IsSprinting => isSprinting;

        public bool IsSeated => isSeated;

        public float HorizontalSpeed => horizontalSpeed;

        // Planar velocity in the body's own frame: forward is +Z, so its
        // `forward` component is how fast the player is walking forward.
        // Animation reads this instead of raw keyboard input so that sliding on
        // a surface no longer registers as walking.
        public float WalkingPace => walkSpeed * walkPace;

        /// <summary>
        /// Rotates the intended horizontalVelocity into the body's frame. After a wall hit the side
        /// clamp keeps it near what was actually moved.
        /// </summary>
        public Vector3 LocalVelocity => transform.InverseTransformDirection(horizontalVelocity);

        /// <summary>
        /// Grows by one per stride and wraps by 1000 past 1000, so its fractional part is the
        /// position within the current step.
        /// </summary>
        public float StepPhase => stepPhase;
        private float stepPhase;

        public float Stamina => stamina;
        /// <summary>
        /// Static, so it applies to every controller. It stops only the sprint drain; draining
        /// frames still reset the recovery delay.
        /// </summary>
        public static bool DebugInfiniteStamina { get; set; }

        /// <summary>
        /// Disables the controller around the move so it does not resist the direct position
        /// change. The body lands 0.05 m above the point with the given yaw, while pitch is left as
        /// it was.
        /// </summary>
        public void DebugTeleport(Vector3 position, float yaw)
        {
            bool wasEnabled = characterController != null && characterController.enabled;
            if (characterController != null)
            {
                characterController.enabled = false;
            }

            transform.SetPositionAndRotation(
                position + Vector3.up * 0.05f,
                Quaternion.Euler(0f, yaw, 0f));

            if (characterController != null)
            {
                // Re-enabled if it was enabled before or the player is not seated, so a seated
                // player keeps the controller off.
                characterController.enabled = wasEnabled || !isSeated;
            }

            verticalVelocity = 0f;
            horizontalVelocity = Vector3.zero;
        }

        public float SprintSeconds
        {
            get => sprintSeconds;
            set => sprintSeconds = Mathf.Max(0.5f, value);
        }
        public bool IsStaminaExhausted => staminaExhausted;

        // Fatigue is the slow shadow of stamina. It rises as stamina drains and
        // settles down only after a while, so pausing briefly does not wipe out
        // how worn out the player is.
        public float Tiredness => tiredness;

        public Transform CameraTransform => cameraTransform;

        private void Awake()
        {
            characterController = GetComponent<CharacterController>();

            // Companion components are added only when missing, so copies already on the object
            // are kept as configured.
            if (GetComponent<PlayerSmoking>() == null)
            {
                gameObject.AddComponent<PlayerSmoking>();
            }

            if (GetComponent<PlayerBodyMotion>() == null)
            {
                gameObject.AddComponent<PlayerBodyMotion>();
            }

            if (cameraTransform == null)
            {
                Camera foundCam = GetComponentInChildren<Camera>();
                if (foundCam != null)
                {
                    cameraTransform = foundCam.transform;
                }
                else
                {
                    Debug.LogError("[FirstPersonController] No Camera found in Player children!");
                }
            }

            if (cameraTransform != null)
            {
                if (centerCameraOnBody)
                {
                    cameraTransform.localPosition = new Vector3(0f, cameraTransform.localPosition.y, 0f);
                }
                zoomCamera = cameraTransform.GetComponent<Camera>();
                if (zoomCamera != null)
                {
                    zoomCamera.nearClipPlane = cameraNearClip;
                }
            }

            // The head camera carries its own shake component, so a hit shakes
            // the view the player is actually looking through.
            if (cameraTransform != null && cameraTransform.GetComponent<CameraShake>() == null)
            {
                cameraTransform.gameObject.AddComponent<CameraShake>();
            }

            // The capsule's starting height and centre become the standing pose, so the object
            // must start standing.
            if (characterController != null)
            {
                standingHeight = characterController.height;
                standingCenter = characterController.center;
                targetHeight = standingHeight;
            }

            if (cameraTransform != null)
            {
                standingCameraLocalY = cameraTransform.localPosition.y;
                cameraEyeY = standingCameraLocalY;
            }
            
            SetupFootstepAudio();
        }

        private void SetupFootstepAudio()
        {
            footstepAudioSource = gameObject.AddComponent<AudioSource>();
            footstepAudioSource.playOnAwake = false;
            footstepAudioSource.spatialBlend = 0f; // 2D sound (local player)
            footstepAudioSource.volume = footstepVolume;

            if (footstepClips == null || footstepClips.Length == 0)
            {
                footstepClips = new AudioClip[]
                {
                    Resources.Load<AudioClip>("sesler/ayak sesi/footsteps_1"),
                    Resources.Load<AudioClip>("sesler/ayak sesi/footsteps_2"),
                    Resources.Load<AudioClip>("sesler/ayak sesi/footsteps_3"),
                    Resources.Load<AudioClip>("sesler/ayak sesi/footsteps_4")
                };
            }
        }

        private AudioSource footstepAudioSource;

        private void Start()
        {
            // Seeds the flag so a player who spawns on the ground does not get a landing on the
            // first frame.
            wasGrounded = characterController != null && characterController.isGrounded;

            // Attach the seating hook to every pre-placed chair and bench, not just
            // the ones spawned at runtime.
            Project.Interaction.SeatableChair.SetupSceneChairs();
        }

        /// <summary>
        /// Resets crouch and motion and snaps the capsule and eyes back to their standing values at
        /// once. It then disables the controller so nothing moves the body while seated.
        /// </summary>
        public void EnterSeat()
        {
            isSeated = true;
            // Seated counts as fully stopped.
            isSprinting = false;
            isCrouching = false;
            horizontalVelocity = Vector3.zero;
            horizontalSpeed = 0f;
            targetHeight = standingHeight;
            characterController.height = standingHeight;
            characterController.center = standingCenter;

            if (cameraTransform != null)
            {
                // Shifts by the difference instead of assigning, matching how HandleCrouch applies
                // eye height.
                cameraTransform.localPosition += Vector3.up * (standingCameraLocalY - cameraEyeY);
                cameraEyeY = standingCameraLocalY;
                cameraEyeVelocity = 0f;
            }

            // Disabled last, after the capsule size has been restored.
            characterController.enabled = false;
        }

        /// <summary>
        /// Re-enables the controller unconditionally. Zeroed vertical speed and air time, plus
        /// wasGrounded set to true, keep the next grounded frame from counting as a landing.
        /// </summary>
        public void ExitSeat()
        {
            isSeated = false;
            verticalVelocity = 0f;
            airTime = 0f;
            characterController.enabled = true;
            wasGrounded = true;
        }

        /// <summary>
        /// Captures the field of view only when none is saved. Focusing on a new target therefore
        /// keeps the original baseline rather than the already narrowed view.
        /// </summary>
        public void FocusOn(Transform target, float turnSpeed = -1f)
        {
            focusTarget = target;
            activeFocusSpeed = turnSpeed > 0f ? turnSpeed : focusTurnSpeed;
            if (focusCamera == null && cameraTransform != null)
            {
                focusCamera = cameraTransform.GetComponent<Camera>();
            }

            if (focusCamera != null && baseFieldOfView < 0f)
            {
                baseFieldOfView = focusCamera.fieldOfView;
            }
        }

        public void Push(Vector3 velocity)
        {
            // Horizontal only: a shove must not hover the player in the air.
            velocity.y = 0f;
            externalPush += velocity;
        }

        // Applied before the movement lock returns below: a shove during a
        // dialog still moves the body instead of queueing up for later.
        private void ApplyExternalPush()
        {
            // A squared magnitude of 0.0004 is 0.02 m/s; any push below that is dropped.
            if (externalPush.sqrMagnitude < 0.0004f)
            {
                externalPush = Vector3.zero;
                return;
            }

            float dt = Time.deltaTime;
            // A seated player or a disabled controller still lets the push decay, so a shove
            // received while seated is spent rather than applied after standing.
            if (!isSeated && characterController != null && characterController.enabled)
            {
                characterController.Move(externalPush * dt);
            }

            // Decays linearly at 11 m/s per second. A 5.5 m/s shove fades in 0.5 s and moves the
            // body about 1.4 m.
            externalPush = Vector3.MoveTowards(externalPush, Vector3.zero, 11f * dt);
        }

        /// <summary>
        /// Keeps baseFieldOfView so UpdateFocus can ease the view back before releasing it.
        /// </summary>
        public void ClearFocus()
        {
            focusTarget = null;
            activeFocusSpeed = focusTurnSpeed;
        }

        private void UpdateFocus()
        {
            if (focusCamera == null || baseFieldOfView < 0f)
            {
                return;
            }

            // Uses unscaled time, so turning continues while the game's time scale is zero or
            // slowed.
            float dt = Time.unscaledDeltaTime;
            // 1 − exp(−speed × dt) makes the approach independent of frame rate. At speed 5 and 60
            // fps each frame closes about 8% of the gap.
            float blend = 1f - Mathf.Exp(-(activeFocusSpeed > 0f ? activeFocusSpeed : focusTurnSpeed) * dt);
            if (focusTarget != null && cameraTransform != null)
            {
                Vector3 toTarget = GetFocusPoint(focusTarget) - cameraTransform.position;
                Vector3 flatToTarget = new Vector3(toTarget.x, 0f, toTarget.z);
                // Skips turning when the target is almost straight above or below, where a flat
                // look direction has no length.
                if (flatToTarget.sqrMagnitude > 0.0001f)
                {
                    Quaternion desiredBodyRotation = Quaternion.LookRotation(flatToTarget);
                    transform.rotation = Quaternion.Slerp(transform.rotation, desiredBodyRotation, blend);
                    // Negated because a positive camera X rotation looks down. A target 1 m higher
                    // at 1.73 m horizontal distance gives -30°.
                    float targetPitch = -Mathf.Atan2(toTarget.y, flatToTarget.magnitude) * Mathf.Rad2Deg;
                    targetPitch = Mathf.Clamp(targetPitch, minPitchAngle, maxPitchAngle);
                    currentPitch = Mathf.LerpAngle(currentPitch, targetPitch, blend);
                    cameraTransform.localEulerAngles = new Vector3(currentPitch, 0f, 0f);
                }
            }

            float desiredFov = focusTarget != null
                ? baseFieldOfView * focusFovMultiplier
                : baseFieldOfView;
            focusCamera.fieldOfView = Mathf.Lerp(focusCamera.fieldOfView, desiredFov, blend);
            // Once released, baseFieldOfView returns to -1, which stops UpdateFocus and lets
            // HandleZoom run again.
            if (focusTarget == null && Mathf.Abs(focusCamera.fieldOfView - baseFieldOfView) < 0.05f)
            {
                focusCamera.fieldOfView = baseFieldOfView;
                baseFieldOfView = -1f;
            }
        }

        /// <summary>
        /// Picks the look point in this order: the NPC head bone plus 6 cm, else 13% of the
        /// collider height below its top, else 0.75 m above the pivot. A collider 1.8 m tall gives
        /// a point 0.234 m below its top.
        /// </summary>
        private static Vector3 GetFocusPoint(Transform target)
        {
            // A person's world-space bounds include Unity's default square plane,
            // so using them as a look target can point the camera at the floor.
            Project.NPC.NPCController npc = target.GetComponent<Project.NPC.NPCController>();
            if (npc != null && npc.HeadBone != null)
            {
                return npc.HeadBone.position + Vector3.up * 0.06f;
            }

            // A disabled collider is passed over in favour of the pivot offset.
            Collider characterCollider = target.GetComponentInChildren<Collider>();
            if (characterCollider != null && characterCollider.enabled)
            {
                Bounds bounds = characterCollider.bounds;
                return new Vector3(bounds.center.x, bounds.max.y - bounds.size.y * 0.13f, bounds.center.z);
            }

            return target.position + Vector3.up * 0.75f;
        }

        /// <summary>
        /// Focus and pushes run before the lock check so they still work during dialogs. Look runs
        /// before the seat check so a seated player can still look around.
        /// </summary>
        private void Update()
        {
            UpdateFocus();
            ApplyExternalPush();

            if (isMovementLocked || !GameManager.IsGameplayInputAllowed)
            {
                horizontalVelocity = Vector3.zero;
                horizontalSpeed = 0f;
                isSprinting = false;
                UpdateStamina(false);
                return;
            }

            HandleLook();

            if (isSeated)
            {
                // Sitting still: sight can still come in or go out, body cannot.
                HandleZoom();
                UpdateStamina(false);
                return;
            }

            HandleCrouch();
            HandleMovement();
            HandleZoom();
        }

        // Z tightens the view without exaggerating distance or using a second
        // world camera. This is the familiar light-zoom terrain/aiming pattern.
        private void HandleZoom()
        {
            // Yields to conversation focus while focus owns the field of view.
            if (zoomCamera == null || baseFieldOfView >= 0f)
            {
                return;
            }

            float desired = (Input.GetKey(zoomKey) || GameInput.PadZoomHeld) ? 1f : 0f;
            // Nothing to do at rest with the key up, which also stops zoomBaseFov being recaptured
            // every frame.
            if (zoomBlend <= 0f && desired <= 0f)
            {
                return;
            }
            // Captures the base only when starting from fully out, so a partly zoomed view is
            // never taken as the baseline.
            if (zoomBlend <= 0f)
            {
                zoomBaseFov = zoomCamera.fieldOfView;
            }

            zoomBlend = Mathf.MoveTowards(
                zoomBlend,
                desired,
                Time.deltaTime / Mathf.Max(0.01f, zoomDuration));
            float eased = zoomBlend * zoomBlend * (3f - 2f * zoomBlend);
            zoomCamera.fieldOfView = zoomBaseFov * Mathf.Lerp(1f, zoomFovMultiplier, eased);
        }

        private void HandleCrouch()
        {
            // Crouch is held, not toggled. Releasing it stands up only when CanStandUp finds
            // headroom; otherwise the crouch stays on.
            if (GameInput.CrouchHeld)
            {
                isCrouching = true;
            }
            else if (isCrouching && CanStandUp())
            {
                isCrouching = false;
            }

            targetHeight = isCrouching ? crouchHeight : standingHeight;

            float currentHeight = characterController.height;
            if (!Mathf.Approximately(currentHeight, targetHeight))
            {
                currentHeight = Mathf.MoveTowards(
                    currentHeight,
                    targetHeight,
                    crouchTransitionSpeed * Time.deltaTime);

                characterController.height = currentHeight;

                // CharacterController grows from its center, but the capsule must remain
                // anchored to the feet when shortening or standing up.
                float bottomY = standingCenter.y - standingHeight * 0.5f;
                float newCenterY = bottomY + currentHeight * 0.5f;
                characterController.center = new Vector3(
                    standingCenter.x,
                    newCenterY,
                    standingCenter.z);
            }

            if (cameraTransform != null)
            {
                // Crouching lowers the eyes less than the capsule (the head does
                // not shrink with the body), then trails them down.
                float desiredEyeY = isCrouching
                    ? standingCameraLocalY - (standingHeight - crouchHeight) * 0.75f
                    : standingCameraLocalY;
                float newEyeY = Mathf.SmoothDamp(
                    cameraEyeY,
                    desiredEyeY,
                    ref cameraEyeVelocity,
                    0.11f);
                // Writes only real changes, and as a delta so other offsets on the camera stay
                // intact.
                if (!Mathf.Approximately(newEyeY, cameraEyeY))
                {
                    cameraTransform.localPosition += Vector3.up * (newEyeY - cameraEyeY);
                    cameraEyeY = newEyeY;
                }
            }
        }

        /// <summary>
        /// Casts a sphere upward from the centre of the current capsule's upper hemisphere over the
        /// missing height plus 0.1 m. Any non-trigger hit outside the Ignore Raycast layer blocks
        /// standing.
        /// </summary>
        private bool CanStandUp()
        {
            if (characterController == null)
            {
                return true;
            }

            // Within 2 cm of full height there is nothing left to check.
            float requiredClearance = standingHeight - characterController.height;
            if (requiredClearance <= 0.02f)
            {
                return true;
            }

            Vector3 originWorld = transform.position
                + characterController.center
                + Vector3.up * (characterController.height * 0.5f - characterController.radius);

            // The sphere is 0.85 of the capsule radius, so walls already touching the capsule's
            // sides are less likely to register.
            return !Physics.SphereCast(
                originWorld,
                characterController.radius * 0.85f,
                Vector3.up,
                out _,
                requiredClearance + 0.1f,
                ~LayerMask.GetMask("Ignore Raycast"),
                QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// The order matters: jump timers, ground state and gravity come first, then the jump, then
        /// speed and acceleration, one Move, and finally stamina and footsteps from the delivered
        /// speed.
        /// </summary>
        private void HandleMovement()
        {
            float dt = Time.deltaTime;
            // isGrounded reflects the previous Move call, so this frame's choices use last frame's
            // contact.
            bool isGrounded = characterController.isGrounded;

            if (GameInput.JumpPressed)
            {
                jumpBufferTimer = jumpBufferTime;
            }
            else
            {
                jumpBufferTimer -= dt;
            }

            if (isGrounded)
            {
                if (!wasGrounded)
                {
                    HandleLanding();
                }
                coyoteTimer = coyoteTime;
                airTime = 0f;
                if (verticalVelocity < 0f)
                {
                    // A small steady downward pull keeps the body pressed to the ground.
                    verticalVelocity = -2f;
                }
            }
            else
            {
                coyoteTimer -= dt;
                airTime += dt;
                verticalVelocity += gravity * dt;
            }

            // A jump counts as long as the button was pressed recently and the
            // ground was left recently.
            if (jumpBufferTimer > 0f && coyoteTimer > 0f)
            {
                // A crouched jump needs headroom and clears isCrouching. If crouch is still held
                // next frame, HandleCrouch turns it back on.
                if (!isCrouching || CanStandUp())
                {
                    if (isCrouching)
                    {
                        isCrouching = false;
                    }
                    verticalVelocity = Mathf.Sqrt(jumpApexHeight * -2f * gravity);
                    jumpBufferTimer = 0f;
                    coyoteTimer = 0f;
                    stamina = Mathf.Max(0f, stamina - jumpStaminaCost);
                    staminaDelayTimer = staminaRecoveryDelay;
                    PlayJumpFootstep();
                }
            }
            // Stored before Move, so next frame's landing check compares against the state this
            // frame started with.
            wasGrounded = isGrounded;

            Vector2 rawMoveInput = GameInput.Move;
            float x = rawMoveInput.x;
            float y = rawMoveInput.y;
            // Clamping keeps diagonals from exceeding full speed: input (1, 1) becomes about
            // (0.71, 0.71).
            Vector2 moveDirection = Vector2.ClampMagnitude(new Vector2(x, y), 1f);

            bool wantsSprint = (Input.GetKey(sprintKey) || GameInput.PadSprint)
                && y > 0.1f && !isCrouching && isGrounded;
            // Leaves the exhausted state only at the restart threshold, not at the first refill.
            if (staminaExhausted && stamina >= sprintRestartStamina)
            {
                staminaExhausted = false;
            }
            // stamina > 0 also blocks sprinting after a jump has emptied the bar without setting
            // the exhausted flag.
            isSprinting = wantsSprint && !staminaExhausted && stamina > 0f;

            // Normal steps are not sprint with friction applied: walking keeps its
            // own pace, and purchased speed makes it faster too.
            float baseSpeed = isSprinting
                ? walkSpeed * sprintSpeedMultiplier
                : WalkingPace;
            if (isCrouching)
            {
                baseSpeed *= crouchSpeedMultiplier;
            }

            if (landingSlowTimer > 0f)
            {
                landingSlowTimer -= dt;
                baseSpeed *= 1f - landingSlowStrength
                    * Mathf.Clamp01(landingSlowTimer / Mathf.Max(0.01f, landingSlowdownSeconds));
            }

            float forwardMultiplier = moveDirection.y < 0f ? backwardSpeedMultiplier : 1f;
            Vector3 desiredVelocity = transform.right * (moveDirection.x * strafeSpeedMultiplier * baseSpeed)
                + transform.forward * (moveDirection.y * forwardMultiplier * baseSpeed);

            // Accelerate toward the desired velocity rather than snapping to it, and
            // decelerate the same way. Airborne input only nudges direction, so a jump
            // or a fall keeps the carried momentum.
            float rate = !isGrounded
                ? airAcceleration
                : (moveDirection.sqrMagnitude > 0.001f ? groundAcceleration : groundDeceleration);
            // MoveTowards caps the change per frame. At 13 m/s², walking from rest to 3.375 m/s
            // takes about 0.26 s.
            horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, desiredVelocity, rate * dt);

            Vector3 velocity = horizontalVelocity + Vector3.up * verticalVelocity;
            CollisionFlags flags = characterController.Move(velocity * dt);

            // Hitting a ceiling while still rising cancels the jump.
            if ((flags & CollisionFlags.Above) != 0 && verticalVelocity > 0f)
            {
                verticalVelocity = 0f;
            }

            // Read back what the body actually did. Sliding along a wall or walking
            // into one must read as stopping, not as running in place, which is what
            // drives the camera bob, the footsteps and the stamina drain.
            Vector3 deliveredVelocity = characterController.velocity;
            deliveredVelocity.y = 0f;
            horizontalSpeed = deliveredVelocity.magnitude;
            // Keeps the stored velocity within 0.5 m/s of what the wall allowed, so LocalVelocity
            // and the next frame's acceleration start from real motion.
            if ((flags & CollisionFlags.Sides) != 0)
            {
                horizontalVelocity = Vector3.ClampMagnitude(horizontalVelocity, horizontalSpeed + 0.5f);
            }

            // Draining needs real movement above 0.5 m/s, so pushing a sprint into a wall costs no
            // stamina.
            UpdateStamina(isSprinting && horizontalSpeed > 0.5f);
            UpdateFootsteps(isGrounded, dt);
        }

        private void HandleLanding()
        {
            // Runs before the grounded branch sets vertical speed to -2, so it still holds the
            // real fall speed.
            float impactSpeed = Mathf.Max(0f, -verticalVelocity);
            if (airTime < 0.12f || impactSpeed < 2.5f)
            {
                return;
            }

            OnLanded?.Invoke(impactSpeed);
            PlayLandingFootstep();
            float strength = Mathf.InverseLerp(2.5f, 9f, impactSpeed);
            landingSlowStrength = landingSlowdown * strength;
            landingSlowTimer = landingSlowdownSeconds;
        }

        /// <summary>
        /// Either drains and restarts the delay, counts the delay down, or refills, with exactly
        /// one of these per frame. Tiredness updates every time regardless.
        /// </summary>
        private void UpdateStamina(bool draining)
        {
            float dt = Time.deltaTime;
            if (draining)
            {
                if (!DebugInfiniteStamina)
                {
                    stamina = Mathf.Max(0f, stamina - dt / Mathf.Max(0.1f, sprintSeconds));
                }
                staminaDelayTimer = staminaRecoveryDelay;
                if (stamina <= 0f)
                {
                    staminaExhausted = true;
                }
            }
            else if (staminaDelayTimer > 0f)
            {
                staminaDelayTimer -= dt;
            }
            else
            {
                stamina = Mathf.Min(1f, stamina + dt / Mathf.Max(0.1f, staminaRecoverySeconds));
            }

            // Fatigue climbs quicker than it settles, and drains at a fixed rate
            // rather than tracking stamina one-to-one, so watching the stamina bar
            // refill does not make you feel suddenly fine again.
            float exhaustion = 1f - stamina;
            // Tiredness moves toward 1 − stamina at 0.6 per second when rising and 0.14 when
            // falling. After a full drain it reaches 1 in about 1.7 s but needs about 7.1 s to
            // settle back to 0.
            float fatigueRate = exhaustion > tiredness ? 0.6f : 0.14f;
            tiredness = Mathf.MoveTowards(tiredness, exhaustion, fatigueRate * dt);
        }

        private void UpdateFootsteps(bool isGrounded, float dt)
        {
            // Below 0.25 m/s the phase stops advancing, so a stop keeps the partial step for when
            // motion resumes.
            if (!isGrounded || horizontalSpeed < 0.25f)
            {
                return;
            }

            float stride = isCrouching ? crouchStride : (isSprinting ? sprintStride : walkStride);
            float previousPhase = stepPhase;
            stepPhase += horizontalSpeed * dt / Mathf.Max(0.1f, stride);

            // One footfall per crossed stride. Running up the volume and the
            // noise that travels makes fast play genuinely loud.
            if (Mathf.FloorToInt(stepPhase) != Mathf.FloorToInt(previousPhase))
            {
                if (isCrouching)
                {
                    PlayRandomFootstep(footstepVolume * 0.5f);
                    OnFootstep?.Invoke(0.45f);
                }
                else if (isSprinting)
                {
                    PlayRandomFootstep(footstepVolume * 1.25f);
                    OnFootstep?.Invoke(1.5f);
                }
                else
                {
                    PlayRandomFootstep(footstepVolume);
                    OnFootstep?.Invoke(1f);
                }
            }

            // Wrapping by a whole number keeps the fractional position and the next floor
            // comparison intact.
            if (stepPhase > 1000f)
            {
                stepPhase -= 1000f;
            }
        }

        private void PlayRandomFootstep(float volume)
        {
            if (footstepClips == null || footstepClips.Length == 0 || footstepAudioSource == null)
            {
                return;
            }

            int index = UnityEngine.Random.Range(0, footstepClips.Length);
            // With more than one clip, a repeated index moves to the next one (wrapping), so the
            // same index never plays twice in a row.
            if (footstepClips.Length > 1 && index == lastFootstepIndex)
            {
                index = (index + 1) % footstepClips.Length;
            }

            lastFootstepIndex = index;
            AudioClip clip = footstepClips[index];
            if (clip != null)
            {
                // A small random pitch change per step keeps identical clips from sounding
                // mechanical.
                footstepAudioSource.pitch = UnityEngine.Random.Range(0.93f, 1.07f);
                footstepAudioSource.PlayOneShot(clip, volume);
            }
        }

        private void PlayJumpFootstep()
        {
            PlayRandomFootstep(footstepVolume * 0.85f);
        }

        private void PlayLandingFootstep()
        {
            PlayRandomFootstep(footstepVolume * 1.25f);
        }

        private void HandleLook()
        {
            // Look stops whenever the cursor is not locked, so a free cursor cannot turn the view.
            if (Cursor.lockState != CursorLockMode.Locked)
            {
                return;
            }

            // Zoom lowers turning speed as well as field of view, exactly as a gun
            // scope does, so the view stops whipping across the screen while aiming.
            float sensitivity = mouseSensitivity
                * Mathf.Lerp(1f, zoomSensitivityMultiplier, zoomBlend);
            // Pad look is added to the mouse axes before scaling, so both share the sensitivity
            // and the zoom reduction.
            Vector2 pad = GameInput.PadLook;
            float mouseX = (Input.GetAxis("Mouse X") + pad.x) * sensitivity;
            float mouseY = (Input.GetAxis("Mouse Y") + pad.y) * sensitivity;

            // Yaw turns the whole body, which also turns the movement directions, while pitch
            // stays on the camera alone.
            transform.Rotate(Vector3.up * mouseX);

            // Subtracted because a positive camera X rotation looks down.
            currentPitch -= mouseY;
            currentPitch = Mathf.Clamp(currentPitch, minPitchAngle, maxPitchAngle);

            if (cameraTransform != null)
            {
                cameraTransform.localEulerAngles = new Vector3(currentPitch, 0f, 0f);
            }
        }
    }
}
