/*
 * Moves a visitor NPC along routes of waypoints, using a NavMeshAgent where it can and
 * straight-line stepping otherwise, and raises events when it reaches the booth, passes inside,
 * leaves or is shot. Public commands such as MoveToCheckpoint, AllowPassage or Dismiss set the
 * state and give SetRoute a target, optional door-crossing points and a callback. Update then runs
 * HandleMovement, which works through the route one leg at a time and fires that callback after
 * the last point. While the NPC waits at the booth, movement pauses and UpdateFacing turns it
 * toward a conversation target and later back to its stored yaw. UpdateAnimator derives walk speed
 * from how far the NPC moved each frame. Neutralize stops everything, disables colliders and
 * either activates a ragdoll or runs a scripted fall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Project.Core;
using Project.Data;
using Project.Level;

namespace Project.NPC
{
    /// <summary>
    /// Drives a visitor walking toward, waiting at and leaving the guard booth.
    /// </summary>
    [DisallowMultipleComponent]
    public class NPCController : MonoBehaviour
    {
        /// <summary>
        /// Initialize replaces this card. Its employee name drives the appearance, and its photo
        /// colour tints the badge and the clothing.
        /// </summary>
        [Header("Identity Data")]
        [Tooltip("ID card credentials carried and presented by this NPC.")]
        [SerializeField] private IDCardData cardData = new IDCardData();

        /// <summary>
        /// moveSpeed is used both as the NavMeshAgent speed and as the metres per second of
        /// straight-line steps.
        /// </summary>
        [Header("Movement Settings")]
        [SerializeField] private float moveSpeed = 2.5f;
        /// <summary>
        /// This is a Slerp factor per second for straight-line legs, not degrees; at 6 and 60 fps
        /// each frame closes about a tenth of the remaining angle.
        /// </summary>
        [SerializeField] private float rotationSpeed = 6.0f;
        /// <summary>
        /// Straight-line legs end within this distance. Agent legs use at least 0.25 m because
        /// HandleAgentMovement takes the larger value, so the default 0.15 only matters off the
        /// NavMesh.
        /// </summary>
        [SerializeField] private float arrivalThreshold = 0.15f;
        /// <summary>
        /// When true, Awake finds or adds a NavMeshAgent but leaves it disabled;
        /// EnsureAgentOnNavMesh enables it when a non-direct leg begins.
        /// </summary>
        [Tooltip("NavMesh varsa NavMeshAgent ile yol bularak yürür (duvarlardan geçmez). " +
                 "NavMesh yoksa düz çizgi hareketine düşer.")]
        [SerializeField] private bool useNavMesh = true;

        /// <summary>
        /// walkClipSpeed divides the smoothed speed to give MoveRate: walking at 2.5 m/s with 1.4
        /// gives about 1.79, inside the 0.5–2 clamp.
        /// </summary>
        [Header("Character Animation")]
        [Tooltip("Yürüme animasyonunun doğal hızı (m/sn); ayak kaymasın diye animasyon hızı buna göre ayarlanır.")]
        [SerializeField] private float walkClipSpeed = 1.4f;
        /// <summary>
        /// 0 makes the clothing tint white and 1 makes it the full photo colour; 0.4 blends 40% of
        /// the photo colour into white.
        /// </summary>
        [Tooltip("Kartın fotoğraf renginin giysiye karışma oranı (NPC'ler birbirinden ayrılsın).")]
        [SerializeField, Range(0f, 1f)] private float outfitTint = 0.4f;

        /// <summary>
        /// This is used only by the scripted fall, and a raycast can shorten it when something
        /// stands in the shot direction.
        /// </summary>
        [Header("Death (Shotgun)")]
        [Tooltip("Vurulunca atış yönünde savrulma mesafesi (m).")]
        [SerializeField] private float deathKnockbackDistance = 1.3f;
        /// <summary>
        /// DeathFallRoutine clamps this to at least 0.05 s, so zero or negative values still finish
        /// within a few frames.
        /// </summary>
        [Tooltip("Geriye devrilme süresi (sn).")]
        [SerializeField] private float deathFallDuration = 0.55f;
        /// <summary>
        /// This is passed to NPCRagdoll.TryActivate and has no effect when the scripted fall runs
        /// instead.
        /// </summary>
        [Tooltip("Ragdoll'a verilen atış darbesi (N·s). Beden yaklaşık 70 kg.")]
        [SerializeField] private float deathImpulse = 160f;

        /// <summary>
        /// This is optional. When assigned, its material colour is set to the card's photo colour
        /// in Awake and on each Initialize.
        /// </summary>
        [Header("Visual Feedback")]
        [SerializeField] private Renderer badgeRenderer;

        /// <summary>
        /// This is in degrees per second for RotateTowards; at 220 a 180° turn takes about 0.82 s.
        /// </summary>
        [Header("Conversation")]
        [Tooltip("Konuşmada oyuncuya dönme hızı (derece/sn).")]
        [SerializeField] private float faceTurnSpeed = 220f;

        /// <summary>
        /// These are Animator parameter and state names, and they must match the controller for
        /// SetFloat, SetTrigger and Play to drive anything.
        /// </summary>
        public const string AnimSpeed = "Speed";
        public const string AnimMoveRate = "MoveRate";
        public const string AnimGreet = "Greet";
        public const string AnimNod = "Nod";
        /// <summary>
        /// Idle is a state name passed to Animator.Play, not a parameter.
        /// </summary>
        public const string AnimIdleState = "Idle";

        /// <summary>
        /// Every movement command overwrites this state. Most of them return early once it is
        /// Neutralized.
        /// </summary>
        private NPCState currentState = NPCState.Idle;
        /// <summary>
        /// These are the ordered legs of the current route, and SetRoute always adds the
        /// destination waypoint as the final entry.
        /// </summary>
        private readonly List<RoutePoint> route = new List<RoutePoint>();
        /// <summary>
        /// A value of -1 means no active route, and HasRoute also treats an index past the end as
        /// no route.
        /// </summary>
        private int routeIndex = -1;
        /// <summary>
        /// This is the yaw of the destination transform, which is snapped onto the NPC when the
        /// final leg completes.
        /// </summary>
        private float? arrivalYaw;
        /// <summary>
        /// True while the current leg is walked in a straight line with the agent disabled.
        /// </summary>
        private bool walkingDirect;
        /// <summary>
        /// This holds a single pending callback. A new SetRoute replaces it, so the callback of an
        /// interrupted command never fires.
        /// </summary>
        private Action onWaypointReached;
        private NavMeshAgent agent;
        /// <summary>
        /// SetHitDirection stores this, and the next Neutralize consumes and clears it.
        /// </summary>
        private Vector3? pendingHitDirection;
        private Vector3? pendingHitPoint;
        /// <summary>
        /// faceTarget is the transform to turn toward while waiting at the booth, and null after
        /// StopFacing or EndFacing.
        /// </summary>
        private Transform faceTarget;
        /// <summary>
        /// Only the first FaceTarget call stores this, so after StopFacing the NPC turns back to
        /// the heading it had before any facing began.
        /// </summary>
        private float? faceReturnYaw;
        /// <summary>
        /// Awake finds this in the children, and it is replaced when appearance.Apply returns a
        /// different skeleton.
        /// </summary>
        private Animator animator;
        private NPCAppearance appearance;
        /// <summary>
        /// lastPosition and smoothedSpeed feed the speed estimate in UpdateAnimator, and
        /// smoothedSpeed also gates PlayGesture.
        /// </summary>
        private Vector3 lastPosition;
        private float smoothedSpeed;

        /// <summary>Booth'a varınca bildirilir.</summary>
        public event Action<NPCController> OnArrivedAtBooth;
        /// <summary>
        /// This is raised when an AllowPassage route ends, before onInsideReached runs or the
        /// object is scheduled for destruction.
        /// </summary>
        public event Action<NPCController> OnPassedThrough;
        /// <summary>
        /// AllowExitToOutside and Dismiss raise this on arrival, just before the object is
        /// scheduled for destruction.
        /// </summary>
        public event Action<NPCController> OnLeftFacility;
        /// <summary>Ölünce bildirilir.</summary>
        public event Action<NPCController> OnNeutralized;

        // ------------------------------------------------------------------
        // Animation
        // ------------------------------------------------------------------

        /// <summary>Humanoid Animator'dan kafa kemiği; yoksa null.</summary>
        public Transform HeadBone
        {
            get
            {
                if (animator != null && animator.isHuman)
                {
                    return animator.GetBoneTransform(HumanBodyBones.Head);
                }

                return null;
            }
        }

        /// <summary>NPC'nin geçerli durumu.</summary>
        public NPCState CurrentState => currentState;

        /// <summary>Bu NPC'nin taşıdığı kimlik kartı.</summary>
        public IDCardData CardData => cardData;

        /// <summary>Booth'ta kimlik kontrolü için bekliyor mu.</summary>
        public bool IsWaitingAtBooth => currentState == NPCState.WaitingAtBooth;

        private void Awake()
        {
            // This enables the root collider; Neutralize later disables it together with every
            // child collider.
            Collider ownCollider = GetComponent<Collider>();
            if (ownCollider != null)
            {
                ownCollider.enabled = true;
            }

            if (useNavMesh)
            {
                agent = GetComponent<NavMeshAgent>();
                if (agent == null)
                {
                    // An agent is added when none is present, so useNavMesh also works on prefabs
                    // without one.
                    agent = gameObject.AddComponent<NavMeshAgent>();
                }

                // Önce pozisyonu NavMesh'e yapıştırıp sonra aç: yürümeye başlayınca
                // ışınlanma olmaz, direkt yürür.
                agent.enabled = false;
            }

            appearance = GetComponent<NPCAppearance>();
            animator = GetComponentInChildren<Animator>();
            // This seeds the previous position, so the first UpdateAnimator frame measures real
            // movement instead of a jump from the origin.
            lastPosition = transform.position;

            if (HasAnimator)
            {
                // The idle state starts at a random normalized time so that a group of NPCs does
                // not animate in sync.
                animator.Play(AnimIdleState, 0, UnityEngine.Random.value);
            }

            // This runs with the serialized card, so the badge, appearance and tint are in place
            // before any Initialize call.
            ApplyBadgeVisual();
        }

        /// <summary>
        /// A controller is required as well, because without one the Animator has no states or
        /// parameters to drive.
        /// </summary>
        private bool HasAnimator => animator != null && animator.runtimeAnimatorController != null;

        /// <summary>
        /// Ajanı NavMesh'e bağlar; yola yakın noktayı da uygun olarak kabul eder
        /// (spawn noktası tam yolun üzerinde olmayabilir).
        /// </summary>
        private bool EnsureAgentOnNavMesh()
        {
            if (agent == null)
            {
                return false;
            }

            // An agent that is already placed keeps its current settings and path.
            if (agent.enabled && agent.isOnNavMesh)
            {
                return true;
            }

            // The sample uses the runtime-baked agent type when RuntimeNavMeshBaker provides one,
            // and the agent's own type otherwise.
            NavMeshQueryFilter filter = new NavMeshQueryFilter
            {
                agentTypeID = RuntimeNavMeshBaker.AgentTypeId ?? agent.agentTypeID,
                areaMask = NavMesh.AllAreas
            };

            // This accepts a NavMesh point within 2.5 m. Beyond that the agent stays disabled, and
            // HandleMovement falls back to straight-line movement.
            if (!NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 2.5f, filter))
            {
                return false;
            }

            // Pivot ile çarpıştırıcının tabanı arasındaki mesafe baseOffset olarak verilir.
            Collider bodyCollider = GetComponent<Collider>();
            // feetOffset is the pivot height above the collider bottom: a pivot at y 1.0 with
            // bounds min 0.1 gives 0.9, which keeps the model standing on the mesh.
            float feetOffset = bodyCollider != null ? transform.position.y - bodyCollider.bounds.min.y : 0f;

            // Çalışma zamanında pişirilen NavMesh'in ajan türü kullanılır.
            if (RuntimeNavMeshBaker.AgentTypeId.HasValue)
            {
                agent.agentTypeID = RuntimeNavMeshBaker.AgentTypeId.Value;
            }

            agent.enabled = true;
            agent.baseOffset = Mathf.Max(0f, feetOffset);

            // These values are applied on every successful placement and overwrite whatever the
            // agent component had set.
            agent.speed = moveSpeed;
            agent.angularSpeed = 360f;
            agent.acceleration = 12f;
            agent.radius = 0.35f;
            // With a zero stopping distance, the 0.25 m check in HandleAgentMovement is what
            // decides when a leg ends.
            agent.stoppingDistance = 0f;
            agent.autoBraking = true;

            // Warp moves the NPC onto the sampled point, and the return value reports whether the
            // agent actually ended up on the mesh.
            agent.Warp(hit.position);
            return agent.isOnNavMesh;
        }

        /// <summary>
        /// The order matters: movement runs first, facing then overrides rotation, and the animator
        /// measures the position change made this frame.
        /// </summary>
        private void Update()
        {
            HandleMovement();
            UpdateFacing();
            UpdateAnimator();
        }

        // ------------------------------------------------------------------
        // Conversation and gestures
        // ------------------------------------------------------------------

        /// <summary>
        /// Booth'ta beklerken hedefe döner; <see cref="StopFacing"/> sonrasında eski yönüne geri döner.
        /// </summary>
        public void FaceTarget(Transform target)
        {
            // This is ignored unless the NPC is waiting at the booth, and UpdateFacing also ends
            // facing as soon as the state changes.
            if (target == null || currentState != NPCState.WaitingAtBooth)
            {
                return;
            }

            faceTarget = target;
            // Switching between targets keeps the original return yaw.
            if (faceReturnYaw == null)
            {
                faceReturnYaw = transform.eulerAngles.y;
            }

            // Dönüşü ajan değil bu script yönetir
            if (agent != null)
            {
                agent.updateRotation = false;
            }
        }

        /// <summary>
        /// This clears only the target. faceReturnYaw stays set, so UpdateFacing turns the NPC back
        /// before it ends.
        /// </summary>
        public void StopFacing()
        {
            faceTarget = null;
        }

        private void UpdateFacing()
        {
            // There is nothing to do when neither a target nor a pending return turn exists.
            if (faceTarget == null && faceReturnYaw == null)
            {
                return;
            }

            // Leaving the booth state cancels both the facing and the return turn and hands
            // rotation back to the agent.
            if (currentState != NPCState.WaitingAtBooth)
            {
                EndFacing();
                return;
            }

            Quaternion desired;
            if (faceTarget != null)
            {
                Vector3 flat = faceTarget.position - transform.position;
                flat.y = 0f;
                // A target directly above or at the NPC gives no usable horizontal direction, so
                // this frame is skipped.
                if (flat.sqrMagnitude < 0.0001f)
                {
                    return;
                }

                desired = Quaternion.LookRotation(flat);
            }
            else
            {
                desired = Quaternion.Euler(0f, faceReturnYaw.Value, 0f);
            }

            // This turns at most faceTurnSpeed × deltaTime degrees per frame, about 3.7° at 220
            // and 60 fps.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, desired,
                faceTurnSpeed * Time.deltaTime);

            // Only the return turn ends here, snapping exactly once it is within half a degree.
            // Facing a target lasts until StopFacing or a state change.
            if (faceTarget == null && Quaternion.Angle(transform.rotation, desired) < 0.5f)
            {
                transform.rotation = desired;
                EndFacing();
            }
        }

        /// <summary>
        /// This gives back the agent rotation control that FaceTarget turned off.
        /// </summary>
        private void EndFacing()
        {
            faceTarget = null;
            faceReturnYaw = null;
            if (agent != null)
            {
                agent.updateRotation = true;
            }
        }

        private void UpdateAnimator()
        {
            // A zero deltaTime, as in a paused game, also skips the update so that the speed
            // division cannot divide by zero.
            if (!HasAnimator || currentState == NPCState.Neutralized || Time.deltaTime <= 0f)
            {
                return;
            }

            // Only horizontal displacement counts, so vertical snapping or slopes do not register
            // as walking.
            Vector3 delta = transform.position - lastPosition;
            delta.y = 0f;
            lastPosition = transform.position;
            float instantSpeed = delta.magnitude / Time.deltaTime;

            // Ani hızlanma/yavaşlama yumuşatılır
            float responsiveness = 1f - Mathf.Exp(-12f * Time.deltaTime);
            // This is frame-rate independent exponential smoothing: at 60 fps responsiveness is 1
            // − e^(−0.2) ≈ 0.18, so about 18% of the gap closes per frame.
            smoothedSpeed = Mathf.Lerp(smoothedSpeed, instantSpeed, responsiveness);

            animator.SetFloat(AnimSpeed, smoothedSpeed);
            // MoveRate matches clip playback to ground speed, and Max(0.1) keeps a zero
            // walkClipSpeed from causing a division by zero.
            animator.SetFloat(AnimMoveRate,
                Mathf.Clamp(smoothedSpeed / Mathf.Max(0.1f, walkClipSpeed), 0.5f, 2f));
        }

        /// <summary>Selamlama / başıyla onaylama anı — yürürken oynamaz (üst üste binmesin).</summary>
        public void PlayGesture(string trigger)
        {
            // Above 0.15 m/s of smoothed speed the NPC counts as walking and no gesture plays.
            if (!HasAnimator || currentState == NPCState.Neutralized || smoothedSpeed > 0.15f)
            {
                return;
            }

            animator.SetTrigger(trigger);
        }

        /// <summary>Applies identity credentials to this instance.</summary>
        public void Initialize(IDCardData identity)
        {
            // Every visual derived from the card is reapplied, so calling this again with another
            // card changes the badge, the appearance and the clothing.
            cardData = identity;
            ApplyBadgeVisual();
        }

        private void ApplyBadgeVisual()
        {
            // Fotoğraf bloğu kimlik fotoğrafında kalır; gövde de aynı renkle (giysi olarak)
            // boyanır ki rozetten bakıldığında kişi net ayırt edilsin.
            if (badgeRenderer != null && cardData != null)
            {
                // Reading material creates a per-renderer instance, so other objects that share
                // the material keep their colour.
                badgeRenderer.material.color = cardData.PhotoColorPlaceholder;
            }

            // Appearance runs before the tint so that the tint reaches whatever child renderers
            // exist after Apply.
            ApplyAppearance();
            ApplyOutfitTint();
        }

        /// <summary>
        /// Kartın adına göre deterministik görünüm uygular — kart aynıysa hep aynı kişi.
        /// </summary>
        private void ApplyAppearance()
        {
            if (appearance == null || cardData == null)
            {
                return;
            }

            // appearance.Apply receives the employee name and may return a different Animator,
            // which then replaces the cached one.
            Animator skeleton = appearance.Apply(cardData.EmployeeName);
            if (skeleton == null || skeleton == animator)
            {
                return; // Animasyon zaten aynı iskelette (ilk kurulum).
            }

            animator = skeleton; // Yeni iskeletin Animator'ı kullanılır.
            if (HasAnimator)
            {
                animator.Play(AnimIdleState, 0, UnityEngine.Random.value);
            }
        }

        private void ApplyOutfitTint()
        {
            // Özel görünümü olan NPC'lerin rengine dokunulmaz.
            if (appearance != null && appearance.HasCustomLook)
            {
                return;
            }

            if (cardData == null)
            {
                return;
            }

            Color photo = cardData.PhotoColorPlaceholder;
            // Alpha is forced to 1. With outfitTint 0.4 and a photo colour of (1, 0, 0), the tint
            // is (1, 0.6, 0.6).
            Color tint = Color.Lerp(Color.white, new Color(photo.r, photo.g, photo.b, 1f), outfitTint);

            // Passing false skips inactive children, and materials returns instanced copies, so
            // each NPC gets its own tint.
            foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>(false))
            {
                foreach (Material material in smr.materials)
                {
                    // URP Lit _BaseColor, diğer shader'lar _Color kullanır.
                    if (material.HasProperty("_BaseColor"))
                    {
                        material.SetColor("_BaseColor", tint);
                    }
                    else if (material.HasProperty("_Color"))
                    {
                        material.SetColor("_Color", tint);
                    }
                }
            }
        }

        // ------------------------------------------------------------------
        // Movement commands
        // ------------------------------------------------------------------

        /// <summary>
        /// Walks toward the given checkpoint; switches to <see cref="NPCState.WaitingAtBooth"/> on arrival.
        /// </summary>
        public void MoveToCheckpoint(Transform boothWaypoint)
        {
            // The target waypoint's yaw becomes the NPC's facing once it has arrived.
            currentState = NPCState.MovingToCheckpoint;
            SetWaypoint(boothWaypoint, () =>
            {
                // Speed is zeroed on arrival so that PlayGesture's 0.15 m/s check passes on this
                // same frame and the greeting plays.
                currentState = NPCState.WaitingAtBooth;
                smoothedSpeed = 0f;
                if (HasAnimator)
                {
                    animator.SetFloat(AnimSpeed, 0f);
                }
                PlayGesture(AnimGreet);
                // The event fires after the state switch, so listeners see IsWaitingAtBooth as
                // true and can call FaceTarget.
                OnArrivedAtBooth?.Invoke(this);
            });
        }

        /// <summary>
        /// Walks past the booth and into the facility, then is destroyed.
        /// </summary>
        public void AllowPassage(Transform insideWaypoint, Action onInsideReached = null, Vector3[] doorCrossing = null)
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            // Optional door-crossing points come before the inside waypoint. Only the first of
            // them is reached with NavMesh pathing, and the rest are walked in straight lines.
            currentState = NPCState.PassingThrough;
            SetRoute(insideWaypoint, doorCrossing, () =>
            {
                // Geri çağırma verilmediyse NPC kısa süre sonra yok edilir;
                // verildiyse akışı çağıran devralır.
                OnPassedThrough?.Invoke(this);
                if (onInsideReached != null)
                {
                    onInsideReached();
                }
                else
                {
                    Destroy(gameObject, 2f);
                }
            });
        }

        /// <summary>
        /// Bekleme sırasındaki yerine yürür ve orada durur. Öldürülebilir kalır.
        /// </summary>
        public void QueueAt(Transform slot)
        {
            if (currentState == NPCState.Neutralized || slot == null)
            {
                return;
            }

            // The state is MovingToCheckpoint while walking and becomes Idle in the slot, so the
            // NPC never counts as waiting at the booth here.
            currentState = NPCState.MovingToCheckpoint;
            SetWaypoint(slot, () =>
            {
                currentState = NPCState.Idle;
                smoothedSpeed = 0f;
                if (HasAnimator)
                {
                    animator.SetFloat(AnimSpeed, 0f);
                }
            });
        }

        /// <summary>Verilen noktaya yürür; varınca geri çağırma çalışır.</summary>
        public void WalkTo(Transform target, Action onArrived)
        {
            if (currentState == NPCState.Neutralized || target == null)
            {
                return;
            }

            // This reuses PassingThrough, and on arrival only the caller's onArrived runs; the
            // state is left as it is.
            currentState = NPCState.PassingThrough;
            SetWaypoint(target, onArrived);
        }

        /// <summary>İçerideki NPC dışarı yürür; varınca onOut çağrılır.</summary>
        public void ComeOutFromInside(Transform outsideDoorPoint, Vector3[] doorCrossing, Action onOut)
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            // Tesisten çıkıyor olarak işaretlenir.
            IsExitingFacility = true;
            // The object is reactivated so that Update and movement run even if the NPC had been
            // hidden with SetActive(false).
            gameObject.SetActive(true);
            currentState = NPCState.MovingToCheckpoint;

            SetRoute(outsideDoorPoint, doorCrossing, () =>
            {
                currentState = NPCState.Idle;
                onOut?.Invoke();
            });
        }

        /// <summary>
        /// İç rota boyunca booth checkpointine geri döner.
        /// Varış: WaitingAtBooth + OnArrivedAtBooth.
        /// </summary>
        public void ReturnToBoothFromInside(Transform boothWaypoint, Action onArrived = null, Vector3[] doorCrossing = null)
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            // Tesisten çıkıyor olarak işaretlenir.
            IsExitingFacility = true;
            gameObject.SetActive(true);
            currentState = NPCState.MovingToCheckpoint;

            SetRoute(boothWaypoint, doorCrossing, () =>
            {
                // Unlike MoveToCheckpoint, arrival here neither zeroes the speed nor greets. The
                // caller's callback runs before the booth event.
                currentState = NPCState.WaitingAtBooth;
                onArrived?.Invoke();
                OnArrivedAtBooth?.Invoke(this);
            });
        }

        /// <summary>
        /// Walks outside to the exit waypoint and is destroyed — reports the facility-left event.
        /// </summary>
        public void AllowExitToOutside(Transform exitWaypoint)
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            // On arrival the object is destroyed after 2 s; Dismiss does the same with a 1 s
            // delay.
            currentState = NPCState.LeavingFacility;
            SetWaypoint(exitWaypoint, () =>
            {
                OnLeftFacility?.Invoke(this);
                Destroy(gameObject, 2f);
            });
        }

        /// <summary>Dışarı yürüyüp kaybolur; varınca OnLeftFacility bildirilir.</summary>
        public void Dismiss(Transform exitWaypoint)
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            currentState = NPCState.LeavingFacility;
            SetWaypoint(exitWaypoint, () => { OnLeftFacility?.Invoke(this); Destroy(gameObject, 1f); });
        }

        /// <summary>İçeri yürür, gizlenir ve yok edilir.</summary>
        public void DismissToInside(Transform insideWaypoint)
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            currentState = NPCState.PassingThrough;
            SetWaypoint(insideWaypoint, () =>
            {
                // This hides the NPC at once, and the delayed Destroy removes the object
                // afterwards.
                gameObject.SetActive(false);
                Destroy(gameObject, 2f);
            });
        }

        /// <summary>
        /// Atış darbesinden hemen önce yönü (ve varsa darbenin isabet noktasını) verir;
        /// Neutralize bunu ölüm yönü olarak kullanır.
        /// </summary>
        public void SetHitDirection(Vector3 worldDirection, Vector3? hitPoint = null)
        {
            // The direction is flattened to the ground plane, and a near-vertical shot leaves any
            // earlier direction in place. The hit point is overwritten every time, even with null.
            worldDirection.y = 0f;
            if (worldDirection.sqrMagnitude > 0.0001f)
            {
                pendingHitDirection = worldDirection.normalized;
            }

            pendingHitPoint = hitPoint;
        }

        /// <summary>Called when the shotgun hits this NPC.</summary>
        public void Neutralize()
        {
            if (currentState == NPCState.Neutralized)
            {
                return;
            }

            // The state is set first, so any re-entry from an OnNeutralized listener returns
            // early.
            currentState = NPCState.Neutralized;
            ClearRoute();
            // The pending arrival callback is dropped, so the interrupted command's event or
            // Destroy does not run.
            onWaypointReached = null;

            if (agent != null)
            {
                // Disabling the agent frees the transform for the ragdoll or the scripted fall.
                agent.enabled = false;
            }

            // Yürüme klibi ölüm sırasında sürmesin.
            if (animator != null)
            {
                animator.speed = 0f;
            }

            // Gövdenin tabanı ve yarıçapı — ölüm devrilmesi bu değerlere göre hesaplanır.
            Collider body = GetComponent<Collider>();
            // These are read before the loop below disables this collider.
            float feetY = body != null ? body.bounds.min.y : transform.position.y;
            float bodyRadius = body != null ? Mathf.Min(body.bounds.extents.x, body.bounds.extents.z) : 0.3f;

            // Çarpıştırıcılar kapatılır (arkadan gelenlere takılmasın).
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c != null)
                {
                    c.enabled = false;
                }
            }

            foreach (Renderer rendered in GetComponentsInChildren<Renderer>())
            {
                if (rendered != null && rendered.material != null)
                {
                    // Each renderer's instanced material turns dark red.
                    rendered.material.color = new Color(0.2f, 0.05f, 0.05f);
                }
            }

            // Without a recorded shot direction, the NPC falls backward relative to where it
            // faces.
            Vector3 direction = pendingHitDirection ?? (-transform.forward);
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f)
            {
                direction = Vector3.back;
            }

            direction.Normalize();
            pendingHitDirection = null;
            // Both pending values are cleared here, so they apply to this death only.
            Vector3? hitPoint = pendingHitPoint;
            pendingHitPoint = null;

            // Önce fizikli (ragdoll) ölüm denenir; olmazsa scripted devrilmeye düşülür.
            if (!NPCRagdoll.TryActivate(animator, transform, direction, hitPoint, deathImpulse))
            {
                // The scripted fall receives the foot height and radius that were measured before
                // the colliders were disabled.
                StartCoroutine(DeathFallRoutine(direction, feetY, bodyRadius));
            }

            // When AudioManager.Instance is null, no sound plays and the event is still raised.
            AudioManager.Instance?.PlayNeutralizedSound();
            OnNeutralized?.Invoke(this);
        }

        /// <summary>
        /// Atış yönünde savrulur ve ayak tabanı etrafında geriye doğru devrilir.
        /// </summary>
        private IEnumerator DeathFallRoutine(Vector3 direction, float feetY, float bodyRadius)
        {
            Vector3 startPos = transform.position;
            Quaternion startRot = transform.rotation;
            // The pivot is the point under the NPC at foot height, and the body rotates around it
            // like a toppling plank.
            Vector3 startPivot = new Vector3(startPos.x, feetY, startPos.z);

            // Atış yönünde engel varsa savrulma mesafesi kısaltılır.
            float footDistance = Mathf.Max(0.5f, (startPos.y - feetY) * 2f); // merkez→ayak mesafesi
            // footDistance is twice the pivot-to-feet height with a 0.5 m floor, and it
            // approximates how far the fallen body reaches: a pivot 0.9 m above the feet gives 1.8
            // m.
            float knockback = deathKnockbackDistance;
            // The ray starts 0.4 m above the feet and covers the knockback plus the body length
            // and radius, so walls at the landing spot are found too.
            if (Physics.Raycast(startPivot + Vector3.up * 0.4f, direction,
                out RaycastHit obstacle, knockback + footDistance + bodyRadius, Physics.AllLayers,
                QueryTriggerInteraction.Ignore))
            {
                // Knockback shrinks so the far end of the body stops before the obstacle: a hit at
                // 2.5 m with footDistance 1.8 and radius 0.3 leaves 0.4 m.
                knockback = Mathf.Max(0f, obstacle.distance - footDistance - bodyRadius);
            }

            // Rotating about up × direction tips the top of the body toward the shot direction.
            Vector3 axis = Vector3.Cross(Vector3.up, direction);
            float duration = Mathf.Max(0.05f, deathFallDuration);
            float t = 0f;
            while (t < 1f)
            {
                // Progress runs from 0 to 1, and the Min makes the last frame land exactly on 1.
                t = Mathf.Min(1f, t + Time.deltaTime / duration);
                // The slide eases out while the tilt eases in: at t 0.5 the slide is 75% done, but
                // the body has tilted only 22.5°.
                float ease = 1f - (1f - t) * (1f - t);
                float fall = t * t;
                Quaternion rotation = Quaternion.AngleAxis(90f * fall, axis);
                Vector3 pivot = startPivot + direction * (knockback * ease);
                // The pivot-to-body offset rotates with the body, and a lift of up to bodyRadius
                // leaves the lying centre bodyRadius above foot height.
                transform.SetPositionAndRotation(
                    pivot + rotation * (startPos - startPivot) + Vector3.up * (bodyRadius * fall),
                    rotation * startRot);
                yield return null;
            }
        }

        // ------------------------------------------------------------------
        // Route handling
        // ------------------------------------------------------------------

        private struct RoutePoint
        {
            /// <summary>
            /// Direct legs are walked in a straight line with the agent off, and other legs use the
            /// NavMesh when the agent can be placed.
            /// </summary>
            public Vector3 Position;
            public bool Direct;
        }

        private void SetWaypoint(Transform waypoint, Action onReached)
        {
            SetRoute(waypoint, null, onReached);
        }

        private void SetRoute(Transform waypoint, Vector3[] via, Action onReached)
        {
            // Old legs are cleared first. With a null waypoint the callback is still stored, but
            // no leg starts, so it does not fire.
            ClearRoute();
            onWaypointReached = onReached;

            if (waypoint == null)
            {
                return;
            }

            if (via != null)
            {
                for (int i = 0; i < via.Length; i++)
                {
                    // With three door points the legs are NavMesh, direct and direct, and then
                    // NavMesh again to the final waypoint.
                    route.Add(new RoutePoint { Position = via[i], Direct = i > 0 });
                }
            }

            route.Add(new RoutePoint { Position = waypoint.position, Direct = false });
            arrivalYaw = waypoint.eulerAngles.y;
            routeIndex = 0;
            BeginLeg();
        }

        private void ClearRoute()
        {
            // This leaves onWaypointReached alone, because AdvanceRoute and Neutralize handle the
            // callback themselves.
            route.Clear();
            routeIndex = -1;
            arrivalYaw = null;
            walkingDirect = false;
        }

        private bool HasRoute => routeIndex >= 0 && routeIndex < route.Count;

        private void BeginLeg()
        {
            RoutePoint point = route[routeIndex];

            if (point.Direct)
            {
                // The agent is disabled so it does not pull the transform back while
                // HandleMovement moves it directly.
                walkingDirect = true;
                if (agent != null && agent.enabled)
                {
                    agent.enabled = false;
                }
                return;
            }

            walkingDirect = false;
            // If the agent cannot be placed, walkingDirect stays false. The disabled agent still
            // sends HandleMovement to straight-line movement.
            if (EnsureAgentOnNavMesh())
            {
                agent.isStopped = false;
                agent.SetDestination(point.Position);
            }
        }

        private void HandleAgentMovement()
        {
            // This waits for the path computation, since remainingDistance does not describe the
            // new path until it exists.
            if (agent.pathPending)
            {
                return;
            }

            // A leg ends once the remaining distance is within the larger of arrivalThreshold and
            // 0.25 m of its destination.
            if (agent.remainingDistance > Mathf.Max(arrivalThreshold, 0.25f))
            {
                return;
            }

            AdvanceRoute();
        }

        private void AdvanceRoute()
        {
            routeIndex++;
            if (routeIndex < route.Count)
            {
                BeginLeg();
                return;
            }

            // Only an enabled agent that is on the mesh can be stopped.
            if (agent != null && agent.enabled && agent.isOnNavMesh)
            {
                agent.isStopped = true;
            }

            if (arrivalYaw != null)
            {
                // This snaps to the destination's yaw, so a waypoint transform decides which way
                // the NPC faces after arrival.
                transform.rotation = Quaternion.Euler(0f, arrivalYaw.Value, 0f);
            }

            ClearRoute();

            // The callback field is cleared before invoking, so a callback that starts a new route
            // keeps that route's own callback.
            Action callback = onWaypointReached;
            onWaypointReached = null;
            callback?.Invoke();
        }

        private void HandleMovement()
        {
            // Waiting at the booth suspends movement even if a route is set.
            if (!HasRoute || currentState == NPCState.Neutralized || currentState == NPCState.WaitingAtBooth)
            {
                return;
            }

            if (!walkingDirect && agent != null && agent.enabled && agent.isOnNavMesh)
            {
                HandleAgentMovement();
                return;
            }

            // Düz çizgi hareketi (NavMesh yoksa ya da direkt yollar için)
            Vector3 wp = route[routeIndex].Position;
            // The target's height is replaced by the NPC's own, so straight-line legs stay level
            // and close only x and z.
            Vector3 flatWp = new Vector3(wp.x, transform.position.y, wp.z);
            Vector3 direction = (flatWp - transform.position).normalized;

            if (Vector3.Distance(transform.position, flatWp) > arrivalThreshold)
            {
                if (direction != Vector3.zero)
                {
                    Quaternion targetRotation = Quaternion.LookRotation(direction);
                    transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation,
                        rotationSpeed * Time.deltaTime);
                }

                // MoveTowards does not overshoot, so the distance check on a later frame ends the
                // leg.
                transform.position = Vector3.MoveTowards(transform.position, flatWp,
                    moveSpeed * Time.deltaTime);
            }
            else
            {
                AdvanceRoute();
            }
        }

        /// <summary>NPC tesisten çıkış yolunda mı.</summary>
        public bool IsExitingFacility { get; set; }
        /// <summary>Tesisten çıkınca dönüşecek mi.</summary>
        public bool BecomesSkinwalkerOnExit { get; set; }

        /// <summary>
        /// Planlanan ayrılış vardiya dakikası (-1: planlanmamış).
        /// </summary>
        public int ScheduledDepartureShiftMinute { get; set; } = -1;
    }
}
