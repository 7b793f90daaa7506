/*
 * Lets the player sit on a chair model and stand up again. Interact calls SitDown or StandUp.
 * SitDown locks the controller through EnterSeat, glides the player onto the seat and starts
 * turning the chair so its back ends up behind the player. StandUp glides the player back to where
 * they stood and then releases the seat. Update rotates the chair around its bounds centre by the
 * player's yaw change plus the remaining alignment turn, and lets a jump press stand up. The
 * static Occupied property allows one seated chair at a time, and a new day forces the seat free.
 */
using UnityEngine;
using Project.Player;
using Project.Core;

namespace Project.Interaction
{
    /// <summary>
    /// Oturulabilir sandalye: oyuncu oturunca modelin oturma yüzeyine taşınır, kalkınca eski yerine
    /// döner. Sahne açılışında bütün "office_chair_alt" örneklerine eklenir (SetupSceneChairs).
    /// FirstPersonController'ın EnterSeat/ExitSeat ve IsMovementLocked davranışlarını kullanır.
    /// Oturunca sandalye, sırtlığı oyuncunun arkasına gelecek şekilde döner ve sonra oyuncunun
    /// Y eksenindeki dönüşünü izler.
    /// </summary>
    [DisallowMultipleComponent]
    public class SeatableChair : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Active scene objects whose names start with this prefix get the component in
        /// SetupSceneChairs.
        /// </summary>
        private const string SceneChairName = "office_chair_alt";

        [Tooltip("Oturma yüzeyinin modelin yüksekliğine oranı.")]
        [SerializeField, Range(0.2f, 0.8f)] private float seatHeightRatio = 0.48f;
        [Tooltip("Oturulunca gözün oturma yüzeyinden yüksekliği (m).")]
        [SerializeField] private float seatedEyeHeight = 0.72f;
        [SerializeField] private float transitionSeconds = 0.4f;

        [Tooltip("Sırtlığın modelin kendi eksenlerindeki yönü (office_chair_alt geometrisinde -Y).")]
        [SerializeField] private Vector3 localBackDirection = new Vector3(0f, -1f, 0f);

        /// <summary>
        /// Signed degrees the chair still has to turn to put its back opposite the player's view.
        /// alignSpeed is the degrees per second that finishes this within transitionSeconds.
        /// </summary>
        private float alignRemaining;
        private float alignSpeed;

        /// <summary>
        /// Set to the chair the player sits on and cleared on release or destruction. While it is
        /// set, every other chair refuses interaction.
        /// </summary>
        public static SeatableChair Occupied { get; private set; }

        private FirstPersonController player;
        private Vector3 standPosition;
        private float lastPlayerYaw;
        /// <summary>
        /// Chair bounds centre captured at sit time. All seated rotation turns around it so the
        /// chair spins in place.
        /// </summary>
        private Vector3 pivot;
        private bool isSeated;
        private bool isMoving;
        private Coroutine moveRoutine;
        private DayManager boundDayManager;
        private AudioSource audioSource;
        private AudioClip creakClip;

        /// <summary>
        /// Blocked during the glide in either direction, and blocked for free chairs while another
        /// chair is taken.
        /// </summary>
        public bool CanInteract => !isMoving && (isSeated || Occupied == null);

        public string GetInteractionPrompt()
        {
            return isSeated ? "E - Stand Up" : "E - Sit Down";
        }

        public static void SetupSceneChairs()
        {
            Transform[] transforms = FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (Transform t in transforms)
            {
                // Objects already carrying the component are skipped, so calling this again adds
                // no duplicates.
                if (!t.name.StartsWith(SceneChairName) || t.GetComponent<SeatableChair>() != null)
                    continue;
                // A renderer is required because WorldBounds reads the first renderer when the
                // component's Awake builds its collider.
                if (t.GetComponentInChildren<Renderer>() == null)
                    continue;
                t.gameObject.AddComponent<SeatableChair>();
            }
        }

        private void Awake()
        {
            BuildCollider();
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.7f;
            audioSource.maxDistance = 10f;
            creakClip = CreateCreakClip();
        }

        private void Start()
        {
            if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
            {
                boundDayManager = GameManager.Instance.DayManager;
                boundDayManager.OnDayStarted += HandleDayStarted;
            }
        }

        private void OnDestroy()
        {
            if (boundDayManager != null)
                boundDayManager.OnDayStarted -= HandleDayStarted;
            if (Occupied == this)
                Occupied = null;
        }

        /// <summary>
        /// Scale'den bağımsız, modelin gerçek görsel boyutuna oturan kutu collider.
        /// </summary>
        private void BuildCollider()
        {
            Bounds worldBounds = WorldBounds();
            GameObject colliderGo = new GameObject("Chair_Collider");
            colliderGo.transform.SetParent(transform, false);
            // The collider child sits at the world bounds centre with a world-aligned rotation.
            colliderGo.transform.SetPositionAndRotation(worldBounds.center, Quaternion.identity);

            Vector3 parentScale = transform.lossyScale;
            // Undoing the parent's lossyScale lets box.size be given in world units: under a
            // parent scaled 0.01 the child gets scale 100, so a 0.9-unit chair gets a 0.9-unit
            // box.
            colliderGo.transform.localScale = new Vector3(
                1f / Mathf.Max(0.0001f, Mathf.Abs(parentScale.x)),
                1f / Mathf.Max(0.0001f, Mathf.Abs(parentScale.y)),
                1f / Mathf.Max(0.0001f, Mathf.Abs(parentScale.z)));

            BoxCollider box = colliderGo.AddComponent<BoxCollider>();
            box.size = worldBounds.size;
        }

        private Bounds WorldBounds()
        {
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            // Starts from the first renderer's bounds and grows to cover the rest; only active
            // renderers are included.
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer r in renderers)
                bounds.Encapsulate(r.bounds);
            return bounds;
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract)
                return;

            if (isSeated)
            {
                StandUp();
                return;
            }

            FirstPersonController controller = interactor != null
                ? interactor.GetComponentInParent<FirstPersonController>()
                : null;
            if (controller != null)
                SitDown(controller);
        }

        private void SitDown(FirstPersonController controller)
        {
            player = controller;
            // The standing position is remembered so StandUp can return the player there.
            standPosition = player.transform.position;

            player.EnterSeat();

            Bounds worldBounds = WorldBounds();
            pivot = worldBounds.center;
            // The camera's height above the player root, with 0.6 used when there is no camera
            // transform.
            float eyeOffset = player.CameraTransform != null
                ? player.CameraTransform.position.y - player.transform.position.y
                : 0.6f;
            float seatSurfaceY = worldBounds.min.y + worldBounds.size.y * seatHeightRatio;
            // The player root is placed so the camera ends up seatedEyeHeight above the seat. For
            // example, bounds from 0 to 1 with ratio 0.48 give a seat at 0.48 and a camera at
            // 1.20; with an eyeOffset of 0.6 the root sits at 0.60.
            Vector3 seatedPos = new Vector3(pivot.x, seatSurfaceY + seatedEyeHeight - eyeOffset, pivot.z);

            Occupied = this;
            isSeated = true;

            lastPlayerYaw = player.transform.eulerAngles.y;
            BeginAlignBackToPlayer();
            audioSource.PlayOneShot(creakClip, 0.7f);
            // The glide and the chair's alignment turn share transitionSeconds, so they finish
            // together.
            moveRoutine = StartCoroutine(MovePlayer(seatedPos, false));
        }

        /// <summary>
        /// Sırtı (localBackDirection) oyuncunun baktığı yönün tam tersine getirecek tek Y eksenli
        /// dönüşü başlatır — MovePlayer ile aynı sürede tamamlanır.
        /// </summary>
        private void BeginAlignBackToPlayer()
        {
            Vector3 currentBackDir = Vector3.ProjectOnPlane(transform.TransformDirection(localBackDirection), Vector3.up);
            Vector3 targetBackDir = Vector3.ProjectOnPlane(-player.transform.forward, Vector3.up);

            // Both directions are flattened onto the ground plane before measuring. A chair whose
            // back already points opposite the player's view gets 0 and does not turn.
            alignRemaining = Vector3.SignedAngle(currentBackDir, targetBackDir, Vector3.up);
            // For example, 90 degrees over 0.4 seconds gives 225 degrees per second. Durations
            // under 0.05 are treated as 0.05.
            alignSpeed = Mathf.Abs(alignRemaining) / Mathf.Max(0.05f, transitionSeconds);
        }

        private void StandUp()
        {
            audioSource.PlayOneShot(creakClip, 0.45f);
            moveRoutine = StartCoroutine(MovePlayer(standPosition, true));
        }

        private System.Collections.IEnumerator MovePlayer(Vector3 target, bool leaving)
        {
            isMoving = true;
            Vector3 start = player.transform.position;
            float t = 0f;
            while (t < 1f)
            {
                t = Mathf.Min(1f, t + Time.deltaTime / Mathf.Max(0.05f, transitionSeconds));
                // Smoothstep easing, so the glide starts and ends slowly.
                float eased = t * t * (3f - 2f * t);
                player.transform.position = Vector3.Lerp(start, target, eased);
                yield return null;
            }
            isMoving = false;
            moveRoutine = null;
            // Only the return glide releases the seat. After sitting down, the player stays seated
            // until the next Interact, a jump or a day start.
            if (leaving)
                Release();
        }

        private void Release()
        {
            if (player != null)
                player.ExitSeat();
            player = null;
            isSeated = false;
            alignRemaining = 0f;
            if (Occupied == this)
                Occupied = null;
        }

        private void HandleDayStarted(int day)
        {
            if (!isSeated)
                return;
            // A new day frees the seat at once, stopping any glide and leaving the player where
            // they are rather than moving them back to standPosition.
            if (moveRoutine != null)
                StopCoroutine(moveRoutine);
            moveRoutine = null;
            isMoving = false;
            Release();
        }

        private void Update()
        {
            if (!isSeated || player == null)
                return;

            float currentYaw = player.transform.eulerAngles.y;
            // DeltaAngle takes the short way round, so a yaw going from 350 to 10 degrees counts
            // as +20 rather than -340.
            float playerYawDelta = Mathf.DeltaAngle(lastPlayerYaw, currentYaw);
            lastPlayerYaw = currentYaw;
            float nextRemaining = Mathf.MoveTowards(alignRemaining, 0f, alignSpeed * Time.deltaTime);
            // The part of the alignment turn consumed this frame is added to the player's yaw
            // change, so one RotateAround applies both.
            playerYawDelta += alignRemaining - nextRemaining;
            alignRemaining = nextRemaining;
            if (Mathf.Abs(playerYawDelta) > 0.001f)
                transform.RotateAround(pivot, Vector3.up, playerYawDelta);

            // Jump stands up only outside a glide, while gameplay input is allowed and the
            // controller's movement is not locked.
            if (!isMoving && GameManager.IsGameplayInputAllowed && !player.IsMovementLocked
                && GameInput.JumpPressed)
            {
                StandUp();
            }
        }

        /// <summary>
        /// Yumuşatılmış gürültü ve frekansı salınan bir tondan oluşan kısa gıcırtı.
        /// </summary>
        private static AudioClip CreateCreakClip()
        {
            const int sampleRate = 22050;
            const float seconds = 0.3f;
            int count = Mathf.FloorToInt(sampleRate * seconds);
            float[] samples = new float[count];
            float lastNoise = 0f;
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)sampleRate;
                float noise = Random.value * 2f - 1f;
                // Blending each new noise value 20 percent into the previous one smooths the noise
                // into a duller rustle.
                lastNoise = Mathf.Lerp(lastNoise, noise, 0.2f);
                // The frequency term swings between 120 and 360 Hz as the inner sine oscillates.
                float tone = Mathf.Sin(2f * Mathf.PI * (240f + 120f * Mathf.Sin(t * 30f)) * t);
                // The half-sine window rises from zero, peaks at 0.15 seconds and returns to zero
                // at 0.3 seconds, which is 6615 samples at 22050 Hz.
                samples[i] = (lastNoise * 0.5f + tone * 0.25f) * Mathf.Sin(Mathf.PI * t / seconds);
            }
            AudioClip clip = AudioClip.Create("ChairCreak", count, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
