/*
 * Drives one hostile creature through a per-frame state machine: lurking in ambush, patrolling or
 * roaming, investigating sounds, hunting staff, infiltrating a target, alerted, chasing and
 * attacking the player, until it is neutralized. Update measures distance and line of sight to the
 * player each frame. A running dodge or a pending flank strike takes over first; otherwise Update
 * dispatches on currentState. Every state switch except neutralization goes through ChangeState,
 * which resets timers, clears per-state targets and sets the body's eyes and pose. Movement uses a
 * NavMeshAgent that stays disabled until EnsureAgent can place it on the mesh, with direct
 * transform movement as the fallback. Other systems steer it through the public setters, the
 * static ReportNoise over the list of enabled creatures, and its events; all its sounds are
 * synthesized in code when it wakes.
 */
using System.Collections.Generic;
using Project.Checkpoint;
using Project.Core;
using Project.Interaction;
using Project.Level;
using Project.NPC;
using Project.Player;
using Project.Skinwalker;
using Project.UI;
using UnityEngine;
using UnityEngine.AI;

namespace Project.Creature
{
    /// <summary>
    /// A Collider is required because Neutralize disables it and EnsureAgent measures the foot
    /// offset from its bounds. Only one controller per object is allowed, since Awake and
    /// SetupAudio add an agent and several audio sources to the same object.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [DisallowMultipleComponent]
    public class CreatureController : MonoBehaviour
    {
        [Header("Movement")]
        [Tooltip("Oyuncuyu ve personeli kovalama hızı. Yürüyen oyuncudan hızlı, koşan oyuncuyla neredeyse eşit.")]
        [SerializeField] private float chaseSpeed = 5.2f;
        /// <summary>
        /// Base for several travel speeds: 1.25 times for a forced ambush goal, 1.2 times when
        /// infiltrating and 1.35 times when investigating. With the default 3.2 these are 4, 3.84
        /// and 4.32 m/s.
        /// </summary>
        [SerializeField] private float patrolSpeed = 3.2f;
        /// <summary>
        /// Used as a Slerp factor per second in RotateTowards, so turning eases toward the target
        /// rather than running at a fixed angular rate.
        /// </summary>
        [SerializeField] private float rotationSpeed = 8f;
        /// <summary>
        /// Roam targets come from Random.insideUnitSphere, so the vertical offset is random as
        /// well. CanWalkTo then snaps the point to the NavMesh within 2 m or rejects it.
        /// </summary>
        [Tooltip("Devriye noktası yoksa seçilen rastgele hedeflerin yarıçapı (m).")]
        [SerializeField] private float roamRadius = 12f;

        [Header("Patrol")]
        private const string AnchorsPath = "Facility_Graybox/Anchors";
        private static readonly string[] PatrolPointNames =
        {
            "Infiltration_Spawn", "Waypoint_Inside", "Ambush_StairsBottom",
            "Ambush_GeneratorDoor", "Ambush_CellCorridor", "Creature_Direct_Spawn"
        };
        /// <summary>
        /// Rolled separately for each Ambush_ candidate in PickNextPatrolGoal; an escapee uses a
        /// fixed 0.12 instead of this value.
        /// </summary>
        [Tooltip("Pusu noktasına varınca orada pusuya yatma olasılığı.")]
        [SerializeField, Range(0f, 1f)] private float lurkChance = 0.45f;
        /// <summary>
        /// Each of these Vector2 ranges is read as minimum in x and maximum in y for Random.Range.
        /// lurkSeconds applies to ordinary patrol lurks, ambushSeconds to goals set by GoLurkAt,
        /// and ambusherLurkSeconds to an ambusher's own picks.
        /// </summary>
        [SerializeField] private Vector2 lurkSeconds = new Vector2(10f, 22f);
        [Tooltip("Takvimle kurulan pusuda bekleme süresi (sn).")]
        [SerializeField] private Vector2 ambushSeconds = new Vector2(45f, 90f);
        /// <summary>
        /// Pause after reaching a plain patrol point, during which Patrol stands still and sways
        /// its heading.
        /// </summary>
        [SerializeField] private Vector2 patrolPauseSeconds = new Vector2(0.8f, 2.5f);
        [Tooltip("Pusucu (kılığını atıp içeri sızan) Skinwalker'ın her pusuda bekleme süresi (sn).")]
        [SerializeField] private Vector2 ambusherLurkSeconds = new Vector2(40f, 90f);

        [Header("Perception")]
        [SerializeField] private float sightRange = 14f;
        /// <summary>
        /// This is the full width of the view cone; HasLineOfSight compares against half of it. The
        /// default 200 therefore accepts targets up to 100 degrees off forward, slightly behind the
        /// shoulders.
        /// </summary>
        [Tooltip("Görüş açısı (derece). Yakın mesafenin altında açıdan bağımsız fark eder.")]
        [SerializeField] private float sightAngle = 200f;
        /// <summary>
        /// Inside this distance the angle test is skipped, but walls still block sight.
        /// </summary>
        [SerializeField] private float closeAwareness = 3.5f;
        [Tooltip("Fark ettikten sonra saldırıya geçmeden önceki duraksama (sn).")]
        [SerializeField] private float alertPause = 0.25f;
        /// <summary>
        /// Counted from lastSeenTime. ChangeState into Chasing also refreshes that time, so each
        /// fresh chase gets the full memory before it turns into a search.
        /// </summary>
        [Tooltip("Oyuncuyu bu kadar süre göremezse son gördüğü yeri aramaya gider (sn).")]
        [SerializeField] private float pursuitMemorySeconds = 10f;
        [Tooltip("Koşan oyuncunun ayak sesini duyduğu mesafe (m).")]
        [SerializeField] private float sprintHearingDistance = 9f;

        /// <summary>
        /// These values govern the Hidden state. ShouldBurstFromAmbush uses the burst and stare
        /// settings, HearNoise the gunshot distance, and UpdateLurk the eye and sound distances.
        /// The lunge and first-strike values apply to the chase and attack that follow a burst.
        /// </summary>
        [Header("Ambush Jumpscare")]
        [Tooltip("Pusudayken oyuncu bu kadar yaklaşırsa fırlar (m). Kısa tutulur: yaratık son ana kadar saklanır.")]
        [SerializeField] private float ambushBurstDistance = 2.4f;
        [Tooltip("Oyuncu bu mesafede doğrudan ona bakarsa (fark edildiğini anlar) fırlar (m).")]
        [SerializeField] private float ambushStareDistance = 5f;
        [Tooltip("Fark edilmek için oyuncunun ona kesintisiz bakması gereken süre (sn).")]
        [SerializeField] private float ambushStareSeconds = 0.7f;
        [Tooltip("Bu mesafeden yakın silah sesi pusuyu bozar: yaratık beklemeden saldırır (m). Daha uzak ses pusuyu bozmaz.")]
        [SerializeField] private float ambushGunshotBurstDistance = 8f;
        [Tooltip("Gözler oyuncu bu kadar yaklaşınca açılır (m).")]
        [SerializeField] private float ambushEyesOpenDistance = 4f;
        [Tooltip("Pusudaki nefes ve tıkırtının duyulduğu en uzak mesafe (m).")]
        [SerializeField] private float lurkSoundDistance = 8f;
        [Tooltip("Pusudan fırlarken atılma hızı (m/sn).")]
        [SerializeField] private float lungeSpeed = 9.5f;
        [SerializeField] private float lungeSeconds = 0.8f;
        /// <summary>
        /// PerformAttack uses this damage only when its first swing comes within ambushStrikeWindow
        /// of the burst. That first swing consumes the window even when the player is already dead.
        /// </summary>
        [Tooltip("Pusudan sonraki ilk vuruşun hasarı (normal vuruş: damagePerHit).")]
        [SerializeField] private float ambushStrikeDamage = 60f;
        [Tooltip("İlk vuruş bonusu bu süre içinde gelmezse kaybolur (sn).")]
        [SerializeField] private float ambushStrikeWindow = 3f;
        [Tooltip("Pusu darbesinde oyuncunun geri savrulma hızı (m/sn). ~2.5 m geriye iter.")]
        [SerializeField] private float ambushKnockback = 7.5f;
        [Tooltip("Pusu darbesinden sonra yaratığın toparlanma süresi (sn): oyuncu kaçabilsin.")]
        [SerializeField] private float ambushRecoverSeconds = 0.9f;

        [Header("Seen In The Open")]
        [Tooltip("Açıkta duran yaratığa oyuncu bu kadar bakıp vurmazsa kaybolur ve arkasında belirir (sn).")]
        [SerializeField] private float seenVanishSeconds = 1.5f;
        [Tooltip("Kaybolup arkada belirme en fazla bu sıklıkla olur (sn).")]
        [SerializeField] private float vanishCooldown = 45f;
        [Tooltip("Oyuncunun ne kadar arkasında belirir (m).")]
        [SerializeField] private float flankDistance = 1.6f;
        [Tooltip("Belirdikten sonra vurmadan önceki hırıltı payı (sn).")]
        [SerializeField] private float flankWindupSeconds = 0.35f;
        [SerializeField] private float flankDamage = 45f;
        [Tooltip("Arkada belirme yalnızca oyuncu bu mesafeden yakınsa olur (m). ~merdivenin başı ile sonu arası.")]
        [SerializeField] private float maxVanishDistance = 9f;
        /// <summary>
        /// seenTimer is the accumulated stare time toward a vanish. nextVanishAllowed is the
        /// earliest Time.time for the next vanish; it is set as soon as the timer fills, even if no
        /// flank spot is then found.
        /// </summary>
        private float seenTimer;
        private float nextVanishAllowed;

        [Header("Booth Line Kill")]
        [Tooltip("Oyuncuyu kulübeye kadar kovalarsa önce sıradaki ilk kişiyi öldürür; aday bu mesafede olmalı (m).")]
        [SerializeField] private float boothVictimRange = 18f;
        [Tooltip("Sıradakini öldürdükten sonra oyuncuya dönmeden önceki duraksama (sn): mermi alma payı.")]
        [SerializeField] private float boothKillPause = 2.5f;
        [Tooltip("İki sıra öldürmesi arasındaki en kısa süre (sn).")]
        [SerializeField] private float boothKillCooldown = 20f;
        /// <summary>
        /// Non-null only while hunting someone from the checkpoint lineup. It switches
        /// UpdateStaffHunt to the lineup validity rule and, after a kill, sends the creature back
        /// to chasing the player.
        /// </summary>
        private NPCController boothVictim;
        private float nextBoothKillAllowed;
        /// <summary>
        /// Set by the first TryDodge call and never cleared in this class, so the dodge roll
        /// happens once per creature.
        /// </summary>
        private bool firstHitResolved;
        [Tooltip("Arkadan darbede oyuncunun ileri savrulma hızı (m/sn).")]
        [SerializeField] private float flankKnockback = 8.5f;

        [Header("Escaped / Ambusher Behaviour")]
        [Tooltip("Kafesten kaçan Skinwalker'ın kılığa girmeyi denemeden önce dolaştığı süre (sn).")]
        [SerializeField] private Vector2 escapeeDisguiseSeconds = new Vector2(35f, 80f);
        [Tooltip("Kaçağın personeli fark etme menzili çarpanı (avlanmaya meyilli).")]
        [SerializeField] private float escapeeStaffRangeMultiplier = 1.6f;
        [Tooltip("Dışarıdan giren pusucu bu kadar rahatsız edilmeden beklerse bir kafesi açmaya gider (sn).")]
        [SerializeField] private float freeCellAfterSeconds = 35f;
        [Tooltip("Oyuncu bu mesafeden yakına gelirse pusucu rahatsız edilmiş sayılır (m).")]
        [SerializeField] private float undisturbedDistance = 14f;
        /// <summary>
        /// SetEscapee and SetAmbusher keep escapee and prefersAmbush from being set together.
        /// disguiseAt is the Time.time after which TryDisguiseAsStaff may act. undisturbedSeconds
        /// and freedCell drive TryLeaveToFreeCell. releaseTarget marks a patrol goal that is a cell
        /// to open rather than a point to rest at.
        /// </summary>
        private bool escapee;
        private float disguiseAt;
        private float undisturbedSeconds;
        private bool freedCell;
        private CellFeedingSlot releaseTarget;

        [Tooltip("Bu mesafe içinde fırlarsa kamera yaratığa kilitlenir (yarı jumpscare) (m).")]
        [SerializeField] private float jumpscareDistance = 5.5f;
        [Tooltip("Jumpscare sırasında kameranın kilitli kaldığı süre (sn).")]
        [SerializeField] private float jumpscareLockSeconds = 0.45f;
        /// <summary>
        /// Time.time at which the camera lock from StartJumpscare is lifted. A value of -1 means
        /// this creature holds no lock, and Update only acts on values above zero.
        /// </summary>
        private float releaseJumpscareAt = -1f;
        [Header("Dodge")]
        [Tooltip("Kendisine isabet eden ilk mermiyi yana sıyrılarak atlatma olasılığı.")]
        [SerializeField, Range(0f, 1f)] private float firstShotDodgeChance = 0.25f;
        [Tooltip("Yana sıyrılma mesafesi (m).")]
        [SerializeField] private float dodgeDistance = 1.6f;
        [Tooltip("Yana sıyrılma süresi (sn): çok hızlı ama ışınlanma değil.")]
        [SerializeField] private float dodgeSeconds = 0.24f;
        /// <summary>
        /// A value of -1 means no dodge is in progress. BeginDodge sets it to 0 and UpdateDodge
        /// counts it up, so IsDodging is true from the first frame of a dodge.
        /// </summary>
        private float dodgeElapsed = -1f;
        public bool IsEscapee => escapee;
        public bool IsAmbusher => prefersAmbush;
        public bool IsDodging => dodgeElapsed >= 0f;

        [Header("Staff Hunting")]
        [SerializeField] private float staffSightRange = 12f;
        /// <summary>
        /// TryStartStaffHunt scans all NPCs at most once per this interval, and the throttle
        /// applies even when a scan finds nobody.
        /// </summary>
        [SerializeField] private float staffScanInterval = 0.3f;

        [Header("Combat Settings")]
        [Tooltip("Saldiri yapabilecegi yakinlik mesafesi.")]
        [SerializeField] private float attackDistance = 1.6f;
        [Tooltip("Tek vurusluk darbe hasari (Varsayilan 40: 3 vurusta oldurur).")]
        [SerializeField] private float damagePerHit = 40f;
        [Tooltip("Vuruslar arasi bekleme suresi.")]
        [SerializeField] private float attackInterval = 0.9f;
        [Tooltip("Vurulunca ragdoll'a verilen darbe (N·s).")]
        [SerializeField] private float deathImpulse = 160f;

        /// <summary>
        /// Starts as Hidden with hiddenUntil at 0. A newly placed creature therefore lurks until a
        /// burst, a staff hunt, a vanish, a cell run or an outside call moves it on.
        /// </summary>
        [Header("State")]
        [SerializeField] private CreatureState currentState = CreatureState.Hidden;

        private Transform playerTransform;
        private Transform playerEye;
        private PlayerHealth playerHealth;
        private FirstPersonController playerController;
        private NavMeshAgent agent;
        private Collider creatureCollider;
        private Transform infiltrationTarget;
        private SkinwalkerBody body;
        /// <summary>
        /// Filled by SetHitInfo and read only by Neutralize, to aim the fall and the ragdoll
        /// impulse.
        /// </summary>
        private Vector3? hitDirection;
        private Vector3? hitPoint;
        private float nextAttackTime;
        /// <summary>
        /// Seconds spent in the current state; ChangeState zeroes it. Detected compares it with
        /// alertPause, and an investigation stops travelling once it passes 12.
        /// </summary>
        private float stateTimer;
        private float lastSeenTime;
        /// <summary>
        /// Earliest time MoveTo may call SetDestination again. ChangeState zeroes it so that a new
        /// state repaths on its first frame.
        /// </summary>
        private float nextPathTime;
        private Vector3 lastKnownPlayerPos;
        private List<Transform> patrolPoints;
        /// <summary>
        /// Remembered so PickNextPatrolGoal does not choose the same anchor or door twice in a row.
        /// </summary>
        private Transform lastPatrolPoint;
        /// <summary>
        /// These fields hold the current patrol destination and how to treat it on arrival.
        /// goalIsLurkSpot makes arrival enter Hidden, and goalIsForcedAmbush picks the longer
        /// ambush range and a faster walk. patrolPauseUntil holds Patrol still until that time.
        /// hiddenUntil ends a lurk, and 0 means the lurk has no timed end.
        /// </summary>
        private Vector3? patrolGoal;
        private bool goalIsLurkSpot;
        private bool goalIsForcedAmbush;
        private float patrolPauseUntil;
        private float hiddenUntil;
        private bool prefersAmbush;
        private Vector3 investigatePoint;
        /// <summary>
        /// Its meaning depends on the sign. While travelling it is negative and stores minus the
        /// hold length; once the creature has arrived it is positive and stores the Time.time at
        /// which the search ends.
        /// </summary>
        private float investigateHoldUntil;
        private NPCController staffTarget;
        private float nextStaffScanTime;
        private AudioSource audioSource;
        private AudioClip detectGrowlClip;
        private AudioClip attackBiteClip;
        private AudioSource lurkSource;
        private AudioSource screamSource;
        private AudioSource stingerSource;
        private AudioClip lurkClip;
        private AudioClip screamClip;
        private AudioClip stingerClip;
        private float stareTimer;
        private float lungeUntil;
        private float ambushStrikeUntil;
        private float recoverUntil;
        /// <summary>
        /// lurkFacePoint is the point the creature turns toward while Hidden. The pending values
        /// are staged by SetLurkGoal and take effect only in ArriveAtPatrolGoal. lurkTrigger is the
        /// door whose doorway sets off a burst.
        /// </summary>
        private Vector3? lurkFacePoint;
        private Vector3? pendingLurkFace;
        private DoorAmbushTrigger lurkTrigger;
        private DoorAmbushTrigger pendingLurkTrigger;

        // Katil ozellikleri
        private float flankStrikeAt = -1f;
        /// <summary>
        /// Static, so it halts every creature at once: Update stops movement and skips the rest of
        /// its logic while it is set.
        /// </summary>
        public static bool DebugFrozen { get; set; }
        /// <summary>
        /// Raised by Neutralize for any creature, before that creature's own OnNeutralized event.
        /// </summary>
        public static event System.Action<CreatureController> OnAnyCreatureNeutralized;

        /// <summary>
        /// Per-instance events. OnPlayerDetected also fires on an ambush burst, and OnAttackLanded
        /// fires on each hit that damages the player, including a flank strike.
        /// </summary>
        public event System.Action<CreatureController> OnPlayerDetected;
        public event System.Action<CreatureController> OnAttackLanded;
        public event System.Action<CreatureController> OnNeutralized;
        public event System.Action<CreatureController> OnReachedRestrictedArea;

        public CreatureState CurrentState => currentState;
        public bool IsNeutralized => currentState == CreatureState.Neutralized;
        /// <summary>
        /// Returns the anchors found under the root, in the order of PatrolPointNames, and skips
        /// any missing name. The list is empty when the root object does not exist.
        /// </summary>
        public static List<Transform> FindPatrolPoints()
        {
            var points = new List<Transform>();
            GameObject anchors = GameObject.Find(AnchorsPath);
            if (anchors == null) return points;
            foreach (string patrolName in PatrolPointNames)
            {
                Transform candidate = anchors.transform.Find(patrolName);
                if (candidate != null) points.Add(candidate);
            }
            return points;
        }

        /// <summary>
        /// Registry read by ReportNoise; OnEnable and OnDisable limit it to enabled creatures.
        /// </summary>
        private static readonly List<CreatureController> Active = new List<CreatureController>();

        /// <summary>
        /// The radius is measured from the noise to each creature. Every creature inside it gets
        /// HearNoise, which decides by its own state whether to react.
        /// </summary>
        public static void ReportNoise(Vector3 position, float radius)
        {
            foreach (CreatureController creature in Active)
            {
                if (creature != null && Vector3.Distance(creature.transform.position, position) <= radius)
                    creature.HearNoise(position);
            }
        }

        /// <summary>
        /// The agent is created if it is missing but is left disabled. It stays disabled until
        /// EnsureAgent finds a NavMesh point within 2.5 m and warps it there.
        /// </summary>
        private void Awake()
        {
            creatureCollider = GetComponent<Collider>();
            agent = GetComponent<NavMeshAgent>();
            if (agent == null) agent = gameObject.AddComponent<NavMeshAgent>();
            agent.enabled = false;

            body = GetComponent<SkinwalkerBody>();
            SetupAudio();
        }

        private void OnEnable() { Active.Add(this); }
        /// <summary>
        /// Disabling the creature in the middle of a jumpscare releases the camera and movement
        /// lock, so the player is not left frozen.
        /// </summary>
        private void OnDisable() { Active.Remove(this); ReleaseJumpscare(); }

        // Yalnizca bu yaratigin kurdugu jumpscare kilidini cozer.
        private void ReleaseJumpscare()
        {
            // The sentinel is reset before the player check, so the release runs at most once per
            // lock even when the player reference is gone.
            if (releaseJumpscareAt < 0f) return;
            releaseJumpscareAt = -1f;
            if (playerController == null) return;
            playerController.ClearFocus();
            playerController.IsMovementLocked = false;
        }

        /// <summary>
        /// Patrol points are looked up once here, so anchors created later are not picked up.
        /// </summary>
        private void Start()
        {
            FindPlayer();
            patrolPoints = FindPatrolPoints();
        }

        public void SetHidden()
        {
            // Zero means no timed end: the Hidden case only returns to Idle when hiddenUntil is
            // above zero and has passed.
            hiddenUntil = 0f;
            ChangeState(CreatureState.Hidden);
        }

        public void StartRoaming()
        {
            // Idle is the patrol state. The next Update picks a patrol goal unless it first sees,
            // hears or hunts something.
            ChangeState(CreatureState.Idle);
        }

        public void SetAmbusher(bool enabled)
        {
            // Turning ambush on clears the escapee flag; turning it off leaves escapee as it was.
            prefersAmbush = enabled;
            if (enabled) escapee = false;
        }

        // Kafesten kacan Skinwalker: once bir sure dolasir (personeli avlar),
        // sonra kimsenin gormedigi bir anda personel kiligina girer.
        public void SetEscapee(bool enabled)
        {
            escapee = enabled;
            if (enabled) prefersAmbush = false;
            // The disguise time is drawn even when the flag is being cleared, and the creature is
            // set roaming either way. With the default range, a disguise attempt comes between 35
            // and 80 s later.
            disguiseAt = Time.time + Random.Range(escapeeDisguiseSeconds.x, escapeeDisguiseSeconds.y);
            StartRoaming();
        }

        // Takvimle gelen dis sizma yaratigi / kagittan gelen pusucu icin dogrudan
        // pusu noktasina yonlenir; varinca pusuya yatar (devriyeyi beklemeden).
        public void GoLurkAt(Transform ambushPoint)
        {
            // A door ambush within 12 m of the given point takes priority, giving a reachable spot
            // plus a facing and a doorway trigger. If none fits, the raw point is used with no
            // facing. The forced flag selects ambushSeconds on arrival and a 1.25 times faster
            // walk, and clearing the pause lets Patrol set off at once.
            if (IsNeutralized || ambushPoint == null) return;
            // Pusu noktasina en yakin kapi pususu varsa onun noktasi ve bakis yonu kullanilir.
            if (!SetLurkGoal(DoorAmbushFor(ambushPoint, 12f)))
            {
                patrolGoal = ambushPoint.position;
                pendingLurkFace = null;
                pendingLurkTrigger = null;
            }
            goalIsForcedAmbush = true;
            goalIsLurkSpot = true;
            patrolPauseUntil = 0f;
            ChangeState(CreatureState.Idle);
        }

        public void BeginInfiltration(Transform restrictedArea)
        {
            // A null area falls back to plain roaming.
            infiltrationTarget = restrictedArea;
            ChangeState(restrictedArea != null ? CreatureState.Infiltrating : CreatureState.Idle);
        }

        public void ForceChase()
        {
            if (IsNeutralized) return;
            // lastSeenTime is set so the chase does not expire at once, and ChangeState sets it
            // again. The player lookup covers a call made before Start has run.
            lastSeenTime = Time.time;
            if (playerTransform == null) FindPlayer();
            if (playerTransform != null) lastKnownPlayerPos = playerTransform.position;
            PlayAudio(detectGrowlClip);
            ChangeState(CreatureState.Chasing);
        }

        public void PlayStrike(Vector3 target)
        {
            if (IsNeutralized) return;
            // Only turns the creature, plays the bite sound and plays the attack animation; it
            // deals no damage.
            Vector3 facing = target - transform.position;
            facing.y = 0f;
            if (facing.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(facing.normalized);
            PlayAudio(attackBiteClip);
            if (body != null) body.PlayAttack();
        }

        public void SetHitInfo(Vector3 direction, Vector3? point)
        {
            // Nothing but Neutralize reads these values, so they must be set before it runs for
            // the body to fall away from the shot.
            hitDirection = direction;
            hitPoint = point;
        }

        public void Neutralize()
        {
            // The state is written directly instead of through ChangeState. From here on
            // ChangeState refuses every change, so the creature stays neutralized.
            if (IsNeutralized) return;

            ReleaseJumpscare();
            if (lurkSource != null) lurkSource.Stop();
            currentState = CreatureState.Neutralized;
            // The agent and collider are switched off so pathing and further hits stop before the
            // events run.
            if (agent != null) agent.enabled = false;
            if (creatureCollider != null) creatureCollider.enabled = false;
            // The static event fires while the body component is still enabled; the per-instance
            // event comes last.
            OnAnyCreatureNeutralized?.Invoke(this);
            if (body != null) body.enabled = false;

            // The fall follows the recorded shot direction, flattened to the ground. Without a
            // recorded hit it falls backward from the creature's facing.
            Vector3 fallDirection = hitDirection ?? -transform.forward;
            fallDirection.y = 0f;
            // When no ragdoll can be activated, the creature is tipped over by 90 degrees, lowered
            // 0.4 m and destroyed after 4 s.
            if (!NPCRagdoll.TryActivate(GetComponentInChildren<Animator>(), transform,
                    fallDirection.normalized, hitPoint, deathImpulse))
            {
                transform.Rotate(new Vector3(-90f, 0f, 0f));
                transform.position += Vector3.down * 0.4f;
                Destroy(gameObject, 4f);
            }
            Debug.Log("<color=#55ff55>[CREATURE NEUTRALIZED] Yaratik pompali tufekle etkisiz hale getirildi.</color>");
            OnNeutralized?.Invoke(this);
        }

        private void Update()
        {
            // The jumpscare timer runs before the neutralized check, so a lock is still lifted on
            // frames when the rest of Update is skipped.
            if (releaseJumpscareAt > 0f && Time.time >= releaseJumpscareAt) ReleaseJumpscare();
            if (IsNeutralized) return;
            if (DebugFrozen) { StopMoving(); return; }
            // Without a player nothing else runs, and the lookup is retried every frame.
            if (playerTransform == null)
            {
                FindPlayer();
                return;
            }
            // A dodge or a pending flank strike takes the whole frame, so perception and the state
            // machine pause until it ends.
            if (IsDodging) { UpdateDodge(); return; }
            if (flankStrikeAt > 0f) { UpdateFlankStrike(); return; }

            stateTimer += Time.deltaTime;
            float distance = Vector3.Distance(transform.position, playerTransform.position);
            // Sight is sampled once per frame and shared by the branches below. Seeing the player
            // refreshes the memory that Chasing and the search after it rely on.
            bool seesPlayer = CanSeePlayer(distance);
            if (seesPlayer)
            {
                lastSeenTime = Time.time;
                lastKnownPlayerPos = playerTransform.position;
            }

            // Devriyede, arastirirken veya pusudayken oyuncu ona uzun sure bakarsa
            // kaybolur ve oyuncunun arkasinda belirir.
            if (currentState == CreatureState.Idle || currentState == CreatureState.Investigating
                || currentState == CreatureState.Hidden)
            {
                // A vanish changes state and moves the creature, so the rest of the frame is
                // skipped when one happens.
                if (UpdateSeenVanish(distance)) return;
            }
            switch (currentState)
            {
                case CreatureState.Hidden:
                    StopMoving();
                    if (lurkFacePoint.HasValue) RotateTowards(lurkFacePoint.Value);
                    UpdateLurk(distance);
                    // For an ambusher left alone long enough, the cell run ends the lurk before
                    // any burst check.
                    if (TryLeaveToFreeCell(distance)) break; // yola koyuldu, pusu biter
                    // The burst check comes before the staff scan. The timed exit to Idle is tried
                    // only when neither a burst nor a staff hunt within 4 m happened.
                    if (ShouldBurstFromAmbush(distance, seesPlayer))
                    {
                        BurstFromAmbush(distance);
                    }
                    else if (!TryStartStaffHunt(4f) && hiddenUntil > 0f && Time.time >= hiddenUntil)
                    {
                        ChangeState(CreatureState.Idle);
                    }
                    break;

                case CreatureState.Idle:
                    // Priority order is sight first, then a sprinting player's footsteps or a
                    // visible huntable staff member, then an escapee's disguise attempt. The
                    // creature patrols only when none of these fired.
                    if (seesPlayer) BeginDetect();
                    else if (ListenForPlayer(distance) || TryStartStaffHunt()) { /* Sese yonelir veya avlamaya gider */ }
                    else if (TryDisguiseAsStaff()) { /* bu an aramiyordu, kiligina girdi */ }
                    else Patrol();
                    break;

                case CreatureState.Investigating:
                    // Same priorities as Idle, with the search itself as the fallback.
                    // ListenForPlayer ignores footsteps while the point already being searched is
                    // near.
                    if (seesPlayer) BeginDetect();
                    else if (ListenForPlayer(distance) || TryStartStaffHunt()) { }
                    else if (TryDisguiseAsStaff()) { }
                    else UpdateInvestigation();
                    break;

                // In an ordinary hunt the creature switches to the player only if it sees them no
                // farther away than its target; a lineup victim is pursued regardless. The player
                // distance here is 3D, while the target distance is flat.
                case CreatureState.HuntingStaff:
                    // Oyuncu hedef personelden daha yakindaysa ona doner.
                    if (boothVictim == null && seesPlayer
                        && distance <= FlatDistance(staffTarget != null ? staffTarget.transform.position : transform.position))
                    {
                        BeginDetect();
                        break;
                    }
                    UpdateStaffHunt();
                    break;

                case CreatureState.Infiltrating:
                    if (seesPlayer) BeginDetect();
                    else MoveTowardsInfiltrationTarget();
                    break;

                case CreatureState.Detected:
                    StopMoving();
                    RotateTowards(playerTransform.position);
                    // Stands and faces the player for alertPause seconds before chasing, whether
                    // or not the player stays in sight.
                    if (stateTimer >= alertPause) ChangeState(CreatureState.Chasing);
                    break;

                case CreatureState.Chasing:
                    // Recovery also follows a flank strike and a lineup kill, so the player gets a
                    // head start in each of these cases.
                    if (Time.time < recoverUntil)
                    {
                        // Pusu darbesi sonrasi toparlanma: kisa sureligina durur.
                        StopMoving();
                        RotateTowards(playerTransform.position);
                        break;
                    }
                    // The lineup check runs on every chase frame, throttled by its own cooldown,
                    // and takes precedence over attacking.
                    if (TryHuntBoothVictim()) break; // oyuncu kulubeye saklandi: once siradakini
                    if (distance <= attackDistance)
                    {
                        ChangeState(CreatureState.Attacking);
                    }
                    else if (Time.time - lastSeenTime > pursuitMemorySeconds)
                    {
                        // Once the player has been out of sight for longer than
                        // pursuitMemorySeconds, the creature searches the last known spot for 2.5
                        // s.
                        Investigate(lastKnownPlayerPos, 2.5f);
                    }
                    else
                    {
                        // Heads for the live position while it sees the player and for the
                        // remembered one otherwise. During the lunge after a burst it runs at
                        // lungeSpeed.
                        MoveTo(seesPlayer ? playerTransform.position : lastKnownPlayerPos,
                            Time.time < lungeUntil ? lungeSpeed : chaseSpeed);
                    }
                    break;

                case CreatureState.Attacking:
                    StopMoving();
                    // The extra 0.5 m stops it from flipping between Attacking and Chasing at the
                    // edge of reach. With defaults it attacks from 1.6 m and gives up past 2.1 m.
                    if (distance > attackDistance + 0.5f)
                    {
                        ChangeState(CreatureState.Chasing);
                    }
                    else
                    {
                        RotateTowards(playerTransform.position);
                        if (Time.time >= nextAttackTime) PerformAttack();
                    }
                    break;
            }
        }

        /// <summary>
        /// Refused once the creature is neutralized. Entering a state resets the timers and clears
        /// staff targets unless the new state is HuntingStaff. Unless the new state is Hidden, it
        /// also clears the lurk data and stops the lurk loop. Entering Chasing restarts pursuit
        /// memory and the undisturbed counter.
        /// </summary>
        private void ChangeState(CreatureState next)
        {
            if (IsNeutralized) return;
            currentState = next;
            stateTimer = 0f;
            nextPathTime = 0f;
            if (next == CreatureState.Chasing)
            {
                lastSeenTime = Time.time;
                undisturbedSeconds = 0f;
            }
            if (next != CreatureState.HuntingStaff)
            {
                staffTarget = null;
                boothVictim = null;
            }
            if (next != CreatureState.Hidden)
            {
                stareTimer = 0f;
                lurkTrigger = null;
                if (lurkSource != null && lurkSource.isPlaying) lurkSource.Stop();
            }
            if (body != null)
            {
                // Eyes open in every state except Hidden. While Hidden, UpdateLurk then opens them
                // by distance each frame.
                body.SetEyesOpen(next != CreatureState.Hidden);
                body.SetLurking(next == CreatureState.Hidden);
                body.SetAgitated(next == CreatureState.Chasing || next == CreatureState.Attacking
                    || next == CreatureState.HuntingStaff);
            }
        }

        private void BeginDetect()
        {
            // The sound and the event fire at detection, not when the chase starts after the alert
            // pause.
            PlayAudio(detectGrowlClip);
            OnPlayerDetected?.Invoke(this);
            Debug.Log("<color=#ff8800>[CREATURE] Oyuncuyu fark etti! Saldiriya geciyor.</color>");
            ChangeState(CreatureState.Detected);
        }

        private bool CanSeePlayer(float distance)
        {
            // Olen oyuncu gorunmez.
            if (playerHealth != null && playerHealth.IsDead) return false;
            // Beyond sightRange the angle and raycast checks are skipped entirely. The ray aims at
            // the player's camera, or 1.6 m above the player root when there is no camera.
            if (distance > sightRange) return false;

            Vector3 target = playerEye != null ? playerEye.position : playerTransform.position + Vector3.up * 1.6f;
            return HasLineOfSight(target, distance);
        }

        private bool HasLineOfSight(Vector3 target, float distance)
        {
            // The ray starts 1.4 m above the creature root. The distance argument only decides
            // whether the view-cone test applies; the ray itself runs the full length to the
            // target.
            Vector3 eye = transform.position + Vector3.up * 1.4f;
            Vector3 toTarget = target - eye;

            if (distance > closeAwareness)
            {
                Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
                if (Vector3.Angle(transform.forward, flat) > sightAngle * 0.5f) return false;
            }

            // Every hit along the ray is checked, not just the first, so colliders belonging to
            // the creature can be skipped. Only a collider that OcclusionWall.Blocks accepts
            // breaks sight, and triggers are ignored.
            RaycastHit[] obstacles = Physics.RaycastAll(eye, toTarget.normalized, toTarget.magnitude, ~0, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit obstacle in obstacles)
            {
                if (!obstacle.collider.transform.IsChildOf(transform)
                    && OcclusionWall.Blocks(obstacle.collider))
                    return false;
            }

            return true;
        }

        private bool ListenForPlayer(float distance)
        {
            // Only sprinting is heard, within sprintHearingDistance. The search then targets the
            // player's current position with a 1.2 s hold.
            if (playerController == null || !playerController.IsSprinting || distance > sprintHearingDistance)
                return false;

            // Zaten sesin geldigi yeri arastiriyorsa yeniden baslamaz.
            if (currentState == CreatureState.Investigating && FlatDistance(investigatePoint) < 3f)
                return false;

            Investigate(playerTransform.position, 1.2f);
            return true;
        }

        private void HearNoise(Vector3 position)
        {
            // While hiding, a noise within ambushGunshotBurstDistance of the creature bursts the
            // ambush, and any farther noise is ignored. Noises are also ignored while alerted,
            // chasing, attacking, hunting or infiltrating, so only Idle and Investigating
            // creatures go to look.
            if (IsNeutralized) return;
            if (currentState == CreatureState.Hidden)
            {
                // Pusudan yakin bir silah sesi onu bozar: bekleme olmadan saldirir.
                if (playerTransform != null && FlatDistance(position) <= ambushGunshotBurstDistance)
                {
                    BurstFromAmbush(Vector3.Distance(transform.position, playerTransform.position));
                }
                return;
            }
            // Takipte iken ses onu yarim birakmasin.
            if (currentState == CreatureState.Idle || currentState == CreatureState.Hidden || currentState == CreatureState.Investigating)
                Investigate(position, 1.5f);
        }

        /// <summary>
        /// Horizontal distance only, so stairs and floor height do not affect arrival and range
        /// checks.
        /// </summary>
        private float FlatDistance(Vector3 point)
        {
            Vector3 delta = point - transform.position;
            delta.y = 0f;
            return delta.magnitude;
        }

        private void Patrol()
        {
            // Nothing happens until the agent is on the NavMesh, because patrolling works only
            // through agent paths.
            if (!EnsureAgent()) return;

            if (Time.time < patrolPauseUntil)
            {
                StopMoving();
                // While paused, the creature sweeps its heading back and forth along a sine of
                // time.
                transform.Rotate(0f, Mathf.Sin(Time.time * 1.7f) * 70f * Time.deltaTime, 0f);
                return;
            }

            if (!patrolGoal.HasValue && !PickNextPatrolGoal()) return;

            // Travel to a forced ambush is 25% faster, which is 4 m/s with the default patrol
            // speed.
            agent.speed = goalIsForcedAmbush ? patrolSpeed * 1.25f : patrolSpeed;
            agent.isStopped = false;
            // Waits while the agent is still computing a path, so an unfinished request is not
            // taken for a failure.
            if (agent.pathPending) return;

            // Lurk spots need a tighter 0.4 m arrival so the creature settles on the ambush point;
            // other goals count as reached within 1 m.
            float arriveDistance = goalIsLurkSpot ? 0.4f : 1f;
            // With no path, it requests one if the goal is still far, or falls through to arrival
            // if it is already close.
            if (!agent.hasPath)
            {
                if (FlatDistance(patrolGoal.Value) > arriveDistance)
                {
                    agent.SetDestination(patrolGoal.Value);
                    return;
                }
            }
            else if (agent.pathStatus != NavMeshPathStatus.PathComplete)
            {
                if (releaseTarget != null)
                {
                    // Kafese yol bulunamadi: kafes acma denemesi yeniden yapilabilir.
                    releaseTarget = null;
                    freedCell = false;
                }
                // An unreachable goal is dropped together with its flags, so the next frame picks
                // a new one.
                patrolGoal = null;
                goalIsForcedAmbush = false;
                goalIsLurkSpot = false;
                StopMoving();
                return;
            }
            if (FlatDistance(patrolGoal.Value) <= arriveDistance)
            {
                ArriveAtPatrolGoal();
            }
        }

        /// <summary>
        /// The goal flags are read before being cleared. Clearing the goal lets the next Patrol
        /// call choose afresh, while the saved flags decide what happens now.
        /// </summary>
        private void ArriveAtPatrolGoal()
        {
            bool wasForcedAmbush = goalIsForcedAmbush;
            // A cell goal opens the cell through the encounter manager, then pauses 1.5 s and
            // returns to patrolling; the creature never lurks there.
            if (releaseTarget != null)
            {
                // Kafese vardi: kafesi acar.
                CreatureEncounterManager.Instance?.FreeCellByCreature(releaseTarget);
                releaseTarget = null;
                patrolGoal = null;
                goalIsForcedAmbush = false;
                goalIsLurkSpot = false;
                patrolPauseUntil = Time.time + 1.5f;
                return;
            }
            bool wasLurkSpot = goalIsLurkSpot;
            patrolGoal = null;
            goalIsForcedAmbush = false;
            goalIsLurkSpot = false;
            lurkFacePoint = wasLurkSpot ? pendingLurkFace : null;

            DoorAmbushTrigger lurkDoor = wasLurkSpot ? pendingLurkTrigger : null;
            pendingLurkFace = null;
            pendingLurkTrigger = null;

            if (wasLurkSpot)
            {
                // With defaults, forced ambushes wait 45 to 90 s, an ambusher's own lurks 40 to 90
                // s and ordinary lurks 10 to 22 s.
                Vector2 pause = wasForcedAmbush
                    ? ambushSeconds
                    : (prefersAmbush ? ambusherLurkSeconds : lurkSeconds);
                hiddenUntil = Time.time + Random.Range(pause.x, pause.y);
                ChangeState(CreatureState.Hidden);
                // The doorway trigger is set after entering Hidden. Any later change to a state
                // other than Hidden clears it.
                lurkTrigger = lurkDoor;
            }
            else
            {
                patrolPauseUntil = Time.time + Random.Range(patrolPauseSeconds.x, patrolPauseSeconds.y);
            }
        }

        /// <summary>
        /// Tries three sources in order: door ambush spots for an ambusher, then the named anchors,
        /// then a random roam point. It returns false only when the roam point also fails.
        /// </summary>
        private bool PickNextPatrolGoal()
        {
            // Pusucu once kapi pusularindan birini secer.
            if (prefersAmbush)
            {
                var doors = DoorAmbushSpots();
                // Both scans start at a random index and wrap around, so each candidate is tried
                // once in a random rotation. Max keeps the range valid when no door exists, in
                // which case the loop does not run.
                int startDoor = Random.Range(0, Mathf.Max(1, doors.Count));
                for (int i = 0; i < doors.Count; i++)
                {
                    DoorAmbushTrigger door = doors[(startDoor + i) % doors.Count];
                    // The previous door is skipped unless it is the only one.
                    if (door.AmbushPoint == lastPatrolPoint && doors.Count > 1) continue;
                    if (SetLurkGoal(door))
                    {
                        lastPatrolPoint = door.AmbushPoint;
                        return true;
                    }
                }
            }

            if (patrolPoints != null && patrolPoints.Count > 0)
            {
                int start = Random.Range(0, patrolPoints.Count);
                for (int i = 0; i < patrolPoints.Count; i++)
                {
                    Transform candidate = patrolPoints[(start + i) % patrolPoints.Count];
                    // The previous anchor is always skipped, so with a single anchor every second
                    // goal is a roam point.
                    if (candidate == lastPatrolPoint) continue;

                    bool isDoorAmbush = candidate.name.StartsWith("Ambush_");
                    // Only Ambush_ anchors can become lurks, and only when the roll passes and a
                    // door ambush lies within 6 m. Otherwise the anchor is used as a plain walk
                    // target.
                    if (isDoorAmbush && Random.value < (escapee ? 0.12f : lurkChance)
                        && SetLurkGoal(DoorAmbushFor(candidate, 6f)))
                    {
                        lastPatrolPoint = candidate;
                        return true;
                    }
                    if (CanWalkTo(candidate.position, out Vector3 reachable))
                    {
                        patrolGoal = reachable;
                        lastPatrolPoint = candidate;
                        goalIsLurkSpot = false;
                        pendingLurkFace = null;
                        pendingLurkTrigger = null;
                        return true;
                    }
                }
            }

            // Roams around the current position. If the sample or the path fails, Patrol simply
            // tries again on the next frame.
            Vector3 roam = transform.position + Random.insideUnitSphere * roamRadius;
            if (CanWalkTo(roam, out Vector3 roamReachable))
            {
                patrolGoal = roamReachable;
                goalIsLurkSpot = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A point counts as walkable only if it snaps to the NavMesh within 2 m and a complete
        /// path reaches it from the current position. On success, reachable is the snapped point;
        /// otherwise it is the input unchanged.
        /// </summary>
        private bool CanWalkTo(Vector3 position, out Vector3 reachable)
        {
            reachable = position;
            if (!NavMesh.SamplePosition(position, out NavMeshHit hit, 2f, QueryFilter())) return false;

            NavMeshPath path = new NavMeshPath();
            if (!NavMesh.CalculatePath(transform.position, hit.position, QueryFilter(), path)) return false;
            if (path.status != NavMeshPathStatus.PathComplete) return false;

            reachable = hit.position;
            return true;
        }

        /// <summary>
        /// The hold length is stored negated to mark the travel phase, so it must be positive.
        /// UpdateInvestigation converts it into an end time on arrival.
        /// </summary>
        private void Investigate(Vector3 point, float holdSeconds)
        {
            investigatePoint = point;
            investigateHoldUntil = -holdSeconds;
            ChangeState(CreatureState.Investigating);
        }

        private void UpdateInvestigation()
        {
            // Arrival means within 1.5 m or after 12 s in the state, so even an unreachable point
            // ends its search.
            bool arrived = FlatDistance(investigatePoint) <= 1.5f || stateTimer > 12f;

            if (investigateHoldUntil < 0f)
            {
                if (arrived)
                {
                    // Turns the stored negative hold into an end time. For example, a 2.5 s hold
                    // on arrival at Time.time 100 gives 100 - (-2.5) = 102.5.
                    investigateHoldUntil = Time.time - investigateHoldUntil;
                    StopMoving();
                }
                else
                {
                    MoveTo(investigatePoint, patrolSpeed * 1.35f);
                }
            }
            else
            {
                StopMoving();
                // While holding, it scans around with a faster, wider sway than during the patrol
                // pause.
                transform.Rotate(0f, Mathf.Sin(Time.time * 2.3f) * 110f * Time.deltaTime, 0f);
                if (Time.time >= investigateHoldUntil) ChangeState(CreatureState.Idle);
            }
        }

        /// <summary>
        /// Takes the first qualifying NPC from an unsorted scene search, not the nearest one. A
        /// positive maxDistance caps the range, and the default -1 leaves it uncapped.
        /// </summary>
        private bool TryStartStaffHunt(float maxDistance = -1f)
        {
            if (Time.time < nextStaffScanTime) return false;
            nextStaffScanTime = Time.time + staffScanInterval;

            var encounters = CreatureEncounterManager.Instance;
            if (encounters == null || !encounters.CanKillStaff) return false;

            foreach (NPCController npc in FindObjectsByType<NPCController>(FindObjectsSortMode.None))
            {
                if (!IsHuntable(npc)) continue;
                // Kacak personeli daha uzaktan fark eder.
                float range = staffSightRange * (escapee ? escapeeStaffRangeMultiplier : 1f);
                if (maxDistance > 0f) range = Mathf.Min(range, maxDistance);
                float distance = Vector3.Distance(transform.position, npc.transform.position);
                if (distance > range) continue;
                // Sight is tested at 0.5 m above the NPC root, with the same view cone and wall
                // rules as for the player.
                if (!HasLineOfSight(npc.transform.position + Vector3.up * 0.5f, distance)) continue;
                if (!CanWalkTo(npc.transform.position, out _)) continue;

                staffTarget = npc;
                PlayAudio(detectGrowlClip);
                Debug.Log("<color=#ff8800>[CREATURE] Personeli gordu: " + npc.CardData?.EmployeeName + "</color>");
                ChangeState(CreatureState.HuntingStaff);
                staffTarget = npc;
                return true;
            }
            return false;
        }

        // Yalnizca tesisten gecen veya cikan personel avlanir; skinwalker'lar haric.
        private static bool IsHuntable(NPCController npc)
        {
            // Null or inactive NPCs and any known skinwalker are excluded. When no skinwalker
            // manager exists, every departing NPC qualifies.
            if (npc == null || !npc.gameObject.activeInHierarchy) return false;
            bool departing = npc.CurrentState == NPCState.PassingThrough
                || (npc.CurrentState == NPCState.MovingToCheckpoint && npc.IsExitingFacility);
            if (!departing) return false;
            var skinwalkers = Skinwalker.SkinwalkerManager.Instance;
            return skinwalkers == null || !skinwalkers.IsSkinwalker(npc);
        }

        // Oyuncu kulubeye saklanirsa once siradaki kisiyi oldurur.
        private bool TryHuntBoothVictim()
        {
            // Runs only while the encounter manager allows staff kills and reports the player in
            // the booth, and at most once per boothKillCooldown. The cooldown starts only when a
            // victim is found.
            if (Time.time < nextBoothKillAllowed) return false;
            var encounters = CreatureEncounterManager.Instance;
            var checkpoint = CheckpointManager.Instance;
            if (encounters == null || checkpoint == null || !encounters.CanKillStaff || !encounters.IsPlayerInBooth)
                return false;

            // The NPC at the checkpoint comes first, then the waiting line in order. A null
            // current NPC is filtered out by IsBoothVictimValid.
            var lineup = new List<NPCController> { checkpoint.CurrentNPC };
            lineup.AddRange(checkpoint.WaitingLine);
            foreach (NPCController candidate in lineup)
            {
                if (!IsBoothVictimValid(candidate)) continue;
                if (Vector3.Distance(transform.position, candidate.transform.position) > boothVictimRange) continue;
                if (!CanWalkTo(candidate.transform.position, out _)) continue;

                nextBoothKillAllowed = Time.time + boothKillCooldown;
                PlayAudio(detectGrowlClip);
                Debug.LogWarning("<color=#ff2222><b>[CREATURE] Kulubeye kadar kovaladi, siradaki "
                    + candidate.CardData?.EmployeeName + " hedefinde!</b></color>");
                ChangeState(CreatureState.HuntingStaff);
                staffTarget = candidate;
                boothVictim = candidate;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike IsHuntable, this accepts anyone in the lineup whatever their heading, as long as
        /// they are active, not neutralized and not a known skinwalker.
        /// </summary>
        private static bool IsBoothVictimValid(NPCController npc)
        {
            if (npc == null || !npc.gameObject.activeInHierarchy || npc.CurrentState == NPCState.Neutralized)
                return false;
            var skinwalkers = Skinwalker.SkinwalkerManager.Instance;
            return skinwalkers == null || !skinwalkers.IsSkinwalker(npc);
        }

        private void UpdateStaffHunt()
        {
            var encounters = CreatureEncounterManager.Instance;
            // A lineup hunt is recognised by staffTarget still being boothVictim. A lost lineup
            // target sends the creature back after the player; a lost ordinary target sends it
            // back to patrolling.
            bool onCheckpoint = boothVictim != null && staffTarget == boothVictim;
            bool targetValid = onCheckpoint ? IsBoothVictimValid(staffTarget) : IsHuntable(staffTarget);
            if (!targetValid || encounters == null || !encounters.CanKillStaff)
            {
                ChangeState(onCheckpoint ? CreatureState.Chasing : CreatureState.Idle);
                return;
            }

            Vector3 victimPos = staffTarget.transform.position;
            // Closes in at chase speed and strikes only within attackDistance on flat ground. The
            // kill itself is handed to the encounter manager, along with the direction from the
            // creature to the victim.
            if (FlatDistance(victimPos) > attackDistance)
            {
                MoveTo(victimPos, chaseSpeed);
                return;
            }

            StopMoving();
            RotateTowards(victimPos);
            PlayAudio(attackBiteClip);
            if (body != null) body.PlayAttack();

            encounters.HandleStaffKilled(staffTarget, victimPos - transform.position);
            // Kacak avindan sonra kiligina girmeyi cok geciktirmez.
            if (escapee) disguiseAt = Mathf.Min(disguiseAt, Time.time + 8f);

            // Kulube sirasindan biri olduruldu: kisa bir moladan sonra oyuncuyu kovalar.
            if (onCheckpoint)
            {
                // With defaults it stands still for 2.5 s after a lineup kill and cannot bite
                // until 0.4 s after that.
                recoverUntil = Time.time + boothKillPause;
                nextAttackTime = recoverUntil + 0.4f;
                lastSeenTime = Time.time;
                lastKnownPlayerPos = playerTransform.position;
                ChangeState(CreatureState.Chasing);
                return;
            }
            // After an ordinary kill it lingers at the body for 2.5 s as a search, then returns to
            // Idle.
            Investigate(victimPos, 2.5f);
        }

        // ---- Kapı pusuları --------------------------------------------------
        static List<DoorAmbushTrigger> DoorAmbushSpots()
        {
            // Rebuilt from a scene search on every call; triggers without an ambush point are left
            // out.
            var spots = new List<DoorAmbushTrigger>();
            foreach (DoorAmbushTrigger trigger in FindObjectsByType<DoorAmbushTrigger>(FindObjectsSortMode.None))
                if (trigger != null && trigger.AmbushPoint != null) spots.Add(trigger);
            return spots;
        }

        // Verilen noktaya en yakın kapı pususu (tam eşleşme öncelikli).
        static DoorAmbushTrigger DoorAmbushFor(Transform point, float maxDistance)
        {
            // A trigger whose ambush point is the given transform is returned at once. Otherwise
            // the closest one strictly inside maxDistance wins, and null means none was that
            // close.
            DoorAmbushTrigger best = null;
            float bestDist = maxDistance;
            foreach (DoorAmbushTrigger trigger in DoorAmbushSpots())
            {
                if (trigger.AmbushPoint == point) return trigger;
                float dist = Vector3.Distance(trigger.AmbushPoint.position, point.position);
                if (dist < bestDist) { bestDist = dist; best = trigger; }
            }
            return best;
        }

        bool SetLurkGoal(DoorAmbushTrigger trigger)
        {
            // Fails without touching the goal when the trigger is null or its ambush point is
            // unreachable, and callers then fall back to another goal. The facing and trigger are
            // staged here and applied on arrival.
            if (trigger == null || !CanWalkTo(trigger.AmbushPoint.position, out Vector3 reachable)) return false;
            patrolGoal = reachable;
            goalIsLurkSpot = true;
            // Pusuda kapinin merkezine bakar.
            pendingLurkFace = trigger.transform.position;
            pendingLurkTrigger = trigger;
            return true;
        }

        private bool PlayerInLurkDoorway()
        {
            if (lurkTrigger == null || playerTransform == null) return false;
            // Bounds.Expand grows the total size, so the trigger box widens by 0.6 m on each
            // horizontal side and by 1.5 m up and down. The player root position must lie inside
            // the grown box.
            Collider col = lurkTrigger.GetComponent<Collider>();
            if (col == null) return false;
            Bounds bounds = col.bounds;
            bounds.Expand(new Vector3(1.2f, 3f, 1.2f));
            return bounds.Contains(playerTransform.position);
        }

        /// <summary>
        /// Only counts while the player is alive, between 3 m and maxVanishDistance away, and the
        /// cooldown has passed; otherwise the timer resets to zero.
        /// </summary>
        private bool UpdateSeenVanish(float distance)
        {
            // Olen oyuncu gorunmez.
            if (Time.time < nextVanishAllowed || distance < 3f || distance > maxVanishDistance
                || (playerHealth != null && playerHealth.IsDead))
            {
                seenTimer = 0f;
                return false;
            }

            // The timer rises while the player looks and falls at the same rate otherwise. With
            // 1.5 s needed, looking for 1 s, away for 0.5 s, then another 1 s triggers it.
            if (PlayerSight.CanSee(transform, 30f))
                seenTimer += Time.deltaTime;
            else
                seenTimer = Mathf.Max(0f, seenTimer - Time.deltaTime);

            if (seenTimer < seenVanishSeconds) return false;

            seenTimer = 0f;
            // The cooldown starts on the trigger itself, so even a failed vanish waits
            // vanishCooldown before the next try.
            nextVanishAllowed = Time.time + vanishCooldown;
            return VanishBehindPlayer();
        }

        /// <summary>
        /// Candidates lie flankDistance from the player's NavMesh position: straight behind first,
        /// then 40 and 75 degrees to either side. The first candidate that snaps within 0.8 m with
        /// no NavMesh edge between it and the player is used.
        /// </summary>
        private bool VanishBehindPlayer()
        {
            if (!EnsureAgent()) return false;
            Vector3 behind = -playerTransform.forward;
            behind.y = 0f;
            if (behind.sqrMagnitude < 0.0001f) return false;
            behind.Normalize();

            NavMeshQueryFilter filter = QueryFilter();
            if (!NavMesh.SamplePosition(playerTransform.position, out NavMeshHit playerHit, 1.5f, filter)) return false;
            Vector3 origin = playerHit.position;

            foreach (float angle in new[] { 0f, 40f, -40f, 75f, -75f })
            {
                Vector3 dir = Quaternion.Euler(0f, angle, 0f) * behind;
                Vector3 candidate = origin + dir * flankDistance;
                if (!NavMesh.SamplePosition(candidate, out NavMeshHit hit, 0.8f, filter)) continue;
                if (NavMesh.Raycast(origin, hit.position, out _, filter)) continue;

                StopMoving();
                // Warp moves the agent instantly without a path, which is how the creature
                // vanishes and reappears.
                agent.Warp(hit.position);
                Vector3 vanishFacing = playerTransform.position - hit.position;
                vanishFacing.y = 0f;
                if (vanishFacing.sqrMagnitude > 0.0001f)
                    transform.rotation = Quaternion.LookRotation(vanishFacing.normalized);
                ChangeState(CreatureState.Chasing);
                // Arkada belirince hemen vurmaz, once hırıltıyla duyurur.
                flankStrikeAt = Time.time + flankWindupSeconds;
                PlayAudio(detectGrowlClip);
                if (stingerSource != null && stingerClip != null)
                    stingerSource.PlayOneShot(stingerClip, 0.6f);
                Debug.LogWarning("<color=#ff2222><b>[CREATURE] Kayboldu, oyuncunun arkasinda belirdi!</b></color>");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds position facing the player until the windup ends, then strikes once. Damage lands
        /// only if the player is alive and within attackDistance + 1.4 m on flat ground, 3.0 m with
        /// defaults. Either way the creature then recovers and chases.
        /// </summary>
        private void UpdateFlankStrike()
        {
            StopMoving();
            RotateTowards(playerTransform.position);
            if (Time.time < flankStrikeAt) return;

            flankStrikeAt = -1f;
            PlayAudio(attackBiteClip);
            if (body != null) body.PlayAttack();
            if (playerHealth != null && !playerHealth.IsDead
                && FlatDistance(playerTransform.position) <= attackDistance + 1.4f)
            {
                playerHealth.TakeDamage(flankDamage);
                OnAttackLanded?.Invoke(this);
                CameraShake.Instance?.AddTrauma(1f);
                PlayerHUD.Instance?.FlashJumpscare();
                Vector3 pushDir = playerTransform.position - transform.position;
                pushDir.y = 0f;
                // The player is pushed away from the creature, or forward along their own facing
                // when both stand at the same spot.
                if (pushDir.sqrMagnitude < 0.0001f) pushDir = playerTransform.forward;
                if (playerController != null) playerController.Push(pushDir.normalized * flankKnockback);
            }
            recoverUntil = Time.time + ambushRecoverSeconds;
            nextAttackTime = Time.time + ambushRecoverSeconds + 0.4f;
            lastSeenTime = Time.time;
            lastKnownPlayerPos = playerTransform.position;
            ChangeState(CreatureState.Chasing);
        }

        // Uzun sure rahatsiz edilmeyen pusucu bir kafesi acmaya gider.
        private bool TryLeaveToFreeCell(float playerDistance)
        {
            // Only an ambusher that has not yet tried to free a cell takes part. With defaults, 35
            // s with the player beyond 14 m starts the run, and any frame with the player closer
            // resets the count.
            if (!prefersAmbush || freedCell) return false;

            // Rahatsiz edilme: oyuncu uzaklasmissa sayac artar; yakin gelirse sifirlanir.
            undisturbedSeconds = playerDistance > undisturbedDistance ? undisturbedSeconds + Time.deltaTime : 0f;
            if (undisturbedSeconds < freeCellAfterSeconds) return false;

            // The attempt is marked as used before the lookup, so a missing manager, no free cell
            // or an unreachable cell ends further attempts. Only a cell goal whose path later
            // proves incomplete in Patrol reopens them.
            freedCell = true;
            CreatureEncounterManager encounters = CreatureEncounterManager.Instance;
            if (encounters == null || !encounters.TryPickCellToFree(out var cell, out Vector3 cellPos)) return false;
            if (!CanWalkTo(cellPos, out Vector3 reachable)) return false;

            // The cell becomes an ordinary patrol goal flagged by releaseTarget, and Idle makes
            // Patrol walk there without a pause.
            releaseTarget = cell;
            patrolGoal = reachable;
            goalIsLurkSpot = false;
            goalIsForcedAmbush = false;
            pendingLurkFace = null;
            pendingLurkTrigger = null;
            patrolPauseUntil = 0f;
            Debug.Log("<color=#ff8855>[CREATURE]</color> Pusucu rahatsiz edilmedi, " + cell.name + " kafesini acmaya gidiyor.");
            ChangeState(CreatureState.Idle);
            return true;
        }

        // Kacak bir sure dolastiktan sonra kimse bakmiyorken personel kiligina girer.
        private bool TryDisguiseAsStaff()
        {
            // Returns true only when the encounter manager has disguised the creature. If the
            // player can see it, the attempt moves 4 s later; if the manager refuses, it moves 20
            // s later.
            if (!escapee || Time.time < disguiseAt) return false;

            // Oyuncu goruyorsa biraz daha bekler.
            if (PlayerSight.CanSee(transform, 40f))
            {
                disguiseAt = Time.time + 4f;
                return false;
            }

            var encounters = CreatureEncounterManager.Instance;
            if (encounters != null && encounters.TryDisguiseEscapee(this))
            {
                return true;
            }
            disguiseAt = Time.time + 20f;
            return false;
        }

        /// <summary>
        /// Horizontal distance between two points, used by TryDodge on NavMesh positions.
        /// </summary>
        private static float FlatDistanceBetween(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        // Ilk isabette bir kez yana sıyrılmayı dener.
        public bool TryDodge(Vector3 shotDirection)
        {
            // Returning true tells the caller that the shot missed. While a dodge is running,
            // every hit returns true. Otherwise only the first call rolls firstShotDodgeChance,
            // and all later calls return false.
            if (IsNeutralized) return false;
            if (IsDodging) return true;          // ayni merminin geri kalaninin penceresi
            if (firstHitResolved)
            {
                return false;
            }
            firstHitResolved = true;
            if (Random.value >= firstShotDodgeChance) return false;

            // Crossing up with the shot direction gives the horizontal perpendicular. A straight
            // vertical shot yields no side and no dodge.
            Vector3 side = Vector3.Cross(Vector3.up, shotDirection);
            side.y = 0f;
            if (side.sqrMagnitude < 0.0001f) return false;
            side.Normalize();

            bool agentReady = EnsureAgent();
            Vector3 origin = agentReady ? agent.nextPosition : transform.position;
            // One side is picked at random, and the other side is the fallback.
            float firstSide = Random.value < 0.5f ? 1f : -1f;
            foreach (float sign in new[] { firstSide, -firstSide })
            {
                Vector3 destination = origin + side * sign * dodgeDistance;

                // Yolda engel varsa sıyrılma engelde biter; cok kisaysa diger taraf denenir.
                if (agentReady && NavMesh.Raycast(origin, destination, out NavMeshHit dodgeHit, QueryFilter()))
                {
                    // An obstacle shortens the dodge to the hit point. If that leaves less than
                    // 55% of dodgeDistance (0.88 m with defaults), the other side is tried; if
                    // both are that short, no dodge happens. Without a ready agent no obstacle
                    // check is made.
                    if (FlatDistanceBetween(dodgeHit.position, origin) < dodgeDistance * 0.55f) continue;
                    destination = dodgeHit.position;
                }
                // The sign of the dot product with the creature's right tells the body which way
                // to play the dodge animation.
                BeginDodge(origin, destination, Vector3.Dot(side * sign, transform.right));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the path and clears the easing progress without changing state. The creature
        /// keeps its current state until UpdateDodge ends the dodge in Chasing.
        /// </summary>
        private void BeginDodge(Vector3 from, Vector3 to, float bodySide)
        {
            StopMoving();
            dodgeFrom = from;
            dodgeTo = to;
            dodgeElapsed = 0f;
            dodgeEased = 0f;
            if (lurkSource != null) lurkSource.Stop();
            PlayAudio(detectGrowlClip);
            if (body != null)
            {
                body.SetEyesOpen(true);
                body.PlayDodge(bodySide);
            }
        }

        private float dodgeEased;
        private Vector3 dodgeFrom;
        private Vector3 dodgeTo;

        /// <summary>
        /// Moves by the change in eased progress each frame, so the steps add up exactly to the
        /// full offset whatever the frame times. With this cubic ease-out, half the time covers 1 -
        /// 0.5³ = 0.875 of the distance. dodgeSeconds below 0.05 is treated as 0.05.
        /// </summary>
        private void UpdateDodge()
        {
            dodgeElapsed += Time.deltaTime;
            float t = Mathf.Clamp01(dodgeElapsed / Mathf.Max(0.05f, dodgeSeconds));
            // Hizli baslayip yavaslayan egri.
            float eased = 1f - Mathf.Pow(1f - t, 3f);
            Vector3 step = (dodgeTo - dodgeFrom) * (eased - dodgeEased);
            dodgeEased = eased;
            // Agent.Move keeps the agent on the mesh; the transform is moved directly only when no
            // active agent is on the NavMesh.
            if (agent != null && agent.enabled && agent.isOnNavMesh) agent.Move(step);
            else transform.position += step;
            if (playerTransform != null) RotateTowards(playerTransform.position);
            if (t >= 1f)
            {
                dodgeElapsed = -1f;
                lastSeenTime = Time.time;
                if (playerTransform != null) lastKnownPlayerPos = playerTransform.position;
                ChangeState(CreatureState.Chasing);
            }
        }

        // Pusuda gozler kapali; oyuncu yaklasinca acilip parlar ve nefes duyulur.
        private void UpdateLurk(float distance)
        {
            // Runs on every Hidden frame. Each time the loop starts, it begins at a random point
            // within the first 90% of the clip.
            if (body != null) body.SetEyesOpen(distance <= ambushEyesOpenDistance);

            if (lurkSource == null || lurkClip == null) return;
            if (!lurkSource.isPlaying)
            {
                lurkSource.clip = lurkClip;
                lurkSource.time = Random.Range(0f, lurkClip.length * 0.9f);
                lurkSource.Play();
            }
            // Volume grows with the square of closeness: 0.05 at 8 m, 0.6 at 2.4 m, and at the
            // halfway distance of 5.2 m it is 0.05 + 0.55 × 0.25 ≈ 0.19.
            float near = Mathf.InverseLerp(lurkSoundDistance, ambushBurstDistance, distance);
            lurkSource.volume = Mathf.Lerp(0.05f, 0.6f, near * near);
        }

        /// <summary>
        /// Checks run in order: dead player, doorway, sight, burst distance, then the stare timer.
        /// </summary>
        private bool ShouldBurstFromAmbush(float distance, bool seesPlayer)
        {
            if (playerHealth != null && playerHealth.IsDead) return false;

            // Oyuncu pusu kapisindan gecerse hemen fırlar.
            if (PlayerInLurkDoorway()) return true;
            if (!seesPlayer)
            {
                stareTimer = 0f;
                return false;
            }
            if (distance <= ambushBurstDistance) return true;
            // Staring within ambushStareDistance builds the timer, and anything else drains it
            // twice as fast. With 0.7 s needed, a 0.5 s look followed by 0.1 s away leaves 0.3 s.
            if (distance <= ambushStareDistance && PlayerIsLookingAtMe())
                stareTimer += Time.deltaTime;
            else
                stareTimer = Mathf.Max(0f, stareTimer - Time.deltaTime * 2f);
            return stareTimer >= ambushStareSeconds;
        }

        /// <summary>
        /// True when the camera's forward is within 14 degrees of the line to a point 1.1 m above
        /// the creature root. No wall check is made here, but the caller only counts it while the
        /// creature sees the player.
        /// </summary>
        private bool PlayerIsLookingAtMe()
        {
            if (playerEye == null) return false;
            Vector3 toTarget = (transform.position + Vector3.up * 1.1f) - playerEye.position;
            return Vector3.Angle(playerEye.forward, toTarget) < 14f;
        }

        /// <summary>
        /// Only a Hidden creature can burst, so repeated triggers in one frame do nothing. It ends
        /// the lurk, starts the lunge and the first-strike window, and zeroes nextAttackTime so the
        /// first bite can land as soon as the player is in reach.
        /// </summary>
        private void BurstFromAmbush(float distance)
        {
            if (IsNeutralized || currentState != CreatureState.Hidden) return;
            hiddenUntil = 0f;
            stareTimer = 0f;
            lungeUntil = Time.time + lungeSeconds;
            ambushStrikeUntil = Time.time + ambushStrikeWindow;
            nextAttackTime = 0f;

            if (lurkSource != null) lurkSource.Stop();
            // Within jumpscareDistance the burst adds the stinger, a stronger camera shake and the
            // camera lock; the scream plays at any distance.
            bool closeBurst = distance <= jumpscareDistance;
            if (screamSource != null && screamClip != null)
                screamSource.PlayOneShot(screamClip, 1f);
            if (closeBurst && stingerSource != null && stingerClip != null)
                stingerSource.PlayOneShot(stingerClip, 0.85f);
            CameraShake.Instance?.AddTrauma(closeBurst ? 0.85f : 0.5f);
            if (closeBurst) StartJumpscare();

            Debug.LogWarning("<color=#ff2222><b>[CREATURE] Pusudan firladi!</b></color>");
            lastSeenTime = Time.time;
            if (playerTransform != null) lastKnownPlayerPos = playerTransform.position;
            OnPlayerDetected?.Invoke(this);
            // ChangeState opens the eyes and sets the agitated pose before PlayReveal runs.
            ChangeState(CreatureState.Chasing);
            if (body != null) body.PlayReveal();
        }

        /// <summary>
        /// Locks movement and points the camera at the creature. Update lifts the lock after
        /// jumpscareLockSeconds, and an ambush hit lifts it sooner.
        /// </summary>
        private void StartJumpscare()
        {
            if (playerController == null) return;
            if (playerHealth != null && playerHealth.IsDead) return;

            playerController.FocusOn(transform, 24f);
            playerController.IsMovementLocked = true;
            releaseJumpscareAt = Time.time + jumpscareLockSeconds;
            PlayerHUD.Instance?.FlashJumpscare();
            GameInput.Rumble(1f, 1f, 0.5f);
        }

        /// <summary>
        /// Heads for the target at 1.2 times patrol speed. Reaching within 1.5 m on flat ground
        /// raises the event once, clears the target and returns the creature to Idle.
        /// </summary>
        private void MoveTowardsInfiltrationTarget()
        {
            if (infiltrationTarget == null)
            {
                ChangeState(CreatureState.Idle);
                return;
            }

            MoveTo(infiltrationTarget.position, patrolSpeed * 1.2f);

            Vector3 delta = infiltrationTarget.position - transform.position;
            delta.y = 0f;
            if (delta.magnitude <= 1.5f)
            {
                Debug.LogWarning("<color=#ff2222><b>[CREATURE] Sizan Skinwalker yasak alana ulasti!</b></color>");
                OnReachedRestrictedArea?.Invoke(this);
                infiltrationTarget = null;
                ChangeState(CreatureState.Idle);
            }
        }

        /// <summary>
        /// With an agent it repaths at most every 0.2 s. Without one it steers straight at the
        /// target at its current height, ignoring walls.
        /// </summary>
        private void MoveTo(Vector3 destination, float speed)
        {
            if (EnsureAgent())
            {
                agent.speed = speed;
                // Speeds above chaseSpeed, such as the lunge, get a much higher acceleration so
                // the agent reaches them quickly.
                agent.acceleration = speed > chaseSpeed ? 80f : 22f;
                agent.isStopped = false;
                if (Time.time >= nextPathTime)
                {
                    agent.SetDestination(destination);
                    nextPathTime = Time.time + 0.2f;
                }
            }
            else
            {
                RotateTowards(destination);
                Vector3 flatDestination = new Vector3(destination.x, transform.position.y, destination.z);
                transform.position = Vector3.MoveTowards(transform.position, flatDestination, speed * Time.deltaTime);
            }
        }

        private void StopMoving()
        {
            // Only an agent on the NavMesh can be stopped. In fallback movement, the creature
            // stays still as long as MoveTo is not called.
            if (agent != null && agent.enabled && agent.isOnNavMesh)
            {
                agent.isStopped = true;
                agent.ResetPath();
            }
        }

        private void RotateTowards(Vector3 point)
        {
            Vector3 direction = point - transform.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f) return;

            Quaternion targetRotation = Quaternion.LookRotation(direction.normalized);
            // Slerp by rotationSpeed × deltaTime covers a fraction of the remaining angle each
            // frame: at 60 fps with speed 8, about 13%.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }

        private NavMeshQueryFilter QueryFilter()
        {
            // Queries use the agent type from RuntimeNavMeshBaker when it has one, otherwise the
            // agent's own, and cover all areas.
            return new NavMeshQueryFilter
            {
                agentTypeID = RuntimeNavMeshBaker.AgentTypeId ?? agent.agentTypeID,
                areaMask = NavMesh.AllAreas
            };
        }

        /// <summary>
        /// Enables the agent lazily. Once the creature is within 2.5 m of the NavMesh, the agent
        /// adopts the baked agent type, receives its base settings and warps onto the mesh.
        /// </summary>
        private bool EnsureAgent()
        {
            if (agent == null) return false;
            if (agent.enabled && agent.isOnNavMesh) return true;

            if (!NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 2.5f, QueryFilter())) return false;

            // baseOffset is the gap between the root and the collider's lowest point, clamped at
            // zero. For example, it is 1 when the root sits 1 m above that point.
            float footOffset = creatureCollider != null ? transform.position.y - creatureCollider.bounds.min.y : 0f;
            if (RuntimeNavMeshBaker.AgentTypeId.HasValue) agent.agentTypeID = RuntimeNavMeshBaker.AgentTypeId.Value;
            agent.enabled = true;
            agent.baseOffset = Mathf.Max(0f, footOffset);
            agent.radius = 0.35f;
            agent.angularSpeed = 480f;
            agent.acceleration = 22f;
            agent.stoppingDistance = 0.2f;
            agent.Warp(hit.position);
            return agent.isOnNavMesh;
        }

        /// <summary>
        /// Caches the first FirstPersonController found, along with its health and camera. Update
        /// keeps calling this until a player exists.
        /// </summary>
        private void FindPlayer()
        {
            FirstPersonController player = FindAnyObjectByType<FirstPersonController>();
            if (player == null) return;

            playerController = player;
            playerTransform = player.transform;
            playerHealth = player.GetComponent<PlayerHealth>();
            Camera eyeCamera = player.GetComponentInChildren<Camera>();
            playerEye = eyeCamera != null ? eyeCamera.transform : null;
        }

        /// <summary>
        /// The attack timer advances and the animation plays even when the player is dead. The
        /// ambush strike applies only inside the window after a burst, and this swing consumes that
        /// window.
        /// </summary>
        private void PerformAttack()
        {
            nextAttackTime = Time.time + attackInterval;
            PlayAudio(attackBiteClip);
            if (body != null) body.PlayAttack();

            bool ambushStrike = Time.time < ambushStrikeUntil;
            ambushStrikeUntil = 0f;
            if (playerHealth == null || playerHealth.IsDead) return;

            // With defaults the damage is 60 for the ambush strike and 40 otherwise.
            playerHealth.TakeDamage(ambushStrike ? ambushStrikeDamage : damagePerHit);
            OnAttackLanded?.Invoke(this);
            if (!ambushStrike) return;

            // Pusudan sonraki ilk darbe: sarsinti, savrulma ve kisa toparlanma.
            CameraShake.Instance?.AddTrauma(1f);
            CameraShake.Instance?.DoHitStop(0.09f, 0.05f);
            // The first strike also lifts the jumpscare lock so the knockback and the player's
            // escape can play out.
            ReleaseJumpscare();
            Vector3 pushDir = playerTransform.position - transform.position;
            pushDir.y = 0f;
            if (pushDir.sqrMagnitude < 0.0001f) pushDir = transform.forward;
            if (playerController != null) playerController.Push(pushDir.normalized * ambushKnockback);
            // With defaults a 0.9 s recovery holds the chase still, and the next bite waits 0.4 s
            // past that.
            recoverUntil = Time.time + ambushRecoverSeconds;
            nextAttackTime = Time.time + ambushRecoverSeconds + 0.4f;
            ChangeState(CreatureState.Chasing);
        }

        /// <summary>
        /// The main source is reused if present and plays the growl and the bite. Three more
        /// sources are always added: a looping lurk source with linear rolloff that goes silent at
        /// lurkSoundDistance, a partly spatial scream source and a fully 2D stinger source.
        /// </summary>
        private void SetupAudio()
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.95f;
            audioSource.minDistance = 2f;
            audioSource.maxDistance = 16f;
            // Every clip is generated once per creature when it wakes.
            detectGrowlClip = GenerateGrowlClip(true);
            attackBiteClip = GenerateSlashClip();

            lurkSource = gameObject.AddComponent<AudioSource>();
            lurkSource.playOnAwake = false;
            lurkSource.loop = true;
            lurkSource.spatialBlend = 1f;
            lurkSource.rolloffMode = AudioRolloffMode.Linear;
            lurkSource.minDistance = 1f;
            lurkSource.maxDistance = lurkSoundDistance;

            screamSource = gameObject.AddComponent<AudioSource>();
            screamSource.playOnAwake = false;
            screamSource.spatialBlend = 0.6f;
            screamSource.minDistance = 4f;
            screamSource.maxDistance = 35f;

            stingerSource = gameObject.AddComponent<AudioSource>();
            stingerSource.playOnAwake = false;
            stingerSource.spatialBlend = 0f;

            lurkClip = GenerateLurkClip();
            screamClip = GenerateScreamClip();
            stingerClip = GenerateStingerClip();
        }

        // Pence savurma: filtrelenmis gurultu, citirti ve kisa bir darbe.
        private static AudioClip GenerateSlashClip()
        {
            // Builds 0.38 s of mono audio at 44100 Hz, 16758 samples. The fixed seed gives the
            // same clip every time.
            const int sampleRate = 44100;
            int samples = Mathf.FloorToInt(sampleRate * 0.38f);
            float[] data = new float[samples];
            var rng = new System.Random(2027);
            float filtered = 0f;
            float slowFiltered = 0f;
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                float noise = (float)rng.NextDouble() * 2f - 1f;
                // The smoothing factor rises over the first 0.12 s so the noise brightens.
                // Subtracting the slower filter leaves a band of noise, which a half-sine over
                // 0.16 s then shapes.
                float cutoff = Mathf.Lerp(0.05f, 0.45f, Mathf.Clamp01(t / 0.12f));
                filtered += (noise - filtered) * cutoff;
                slowFiltered += (filtered - slowFiltered) * 0.08f;
                float swish = (filtered - slowFiltered) * Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 0.16f));
                // After 0.12 s, random crackle spikes, a decaying low sine and a decaying noise
                // tail are added to the mix.
                float crackle = t > 0.11f && rng.NextDouble() < 0.02 ? noise * 2.2f : 0f;
                float thud = t > 0.12f ? Mathf.Sin(389.5575f * (t - 0.12f)) * Mathf.Exp(-(t - 0.12f) * 28f) : 0f;
                float tear = t > 0.12f ? noise * Mathf.Exp(-(t - 0.12f) * 18f) * 0.35f : 0f;
                // Tanh soft-clips the sum, and 0.8 scales the peak.
                data[i] = (float)System.Math.Tanh((swish * 1.4f + crackle + thud * 0.9f + tear) * 1.6f) * 0.8f;
            }
            AudioClip clip = AudioClip.Create("CreatureSlash", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // Pusudaki nefes ve arada bir tikirti; uclari yumusatilmis dongu.
        private static AudioClip GenerateLurkClip()
        {
            // A 3.2 s loop at 22050 Hz. The breath envelope repeats every 1.6 s, giving two
            // breaths per loop.
            const int sampleRate = 22050;
            int samples = Mathf.FloorToInt(sampleRate * 3.2f);
            float[] data = new float[samples];
            var rng = new System.Random(4401);
            float breathNoise = 0f;
            float click = 0f;
            float clickFrequency = 1800f;
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                breathNoise = Mathf.Lerp(breathNoise, (float)rng.NextDouble() * 2f - 1f, 0.12f);
                float breath = Mathf.Pow(Mathf.Sin(Mathf.PI * (t % 1.6f) / 1.6f), 2f) * breathNoise * 0.55f;
                // A new click can start only after the last one has decayed below 0.01. Each click
                // has a random pitch between 1300 and 2700 Hz and fades by a factor of 0.993 per
                // sample.
                if (click < 0.01f && rng.NextDouble() < 0.0009)
                {
                    click = 1f;
                    clickFrequency = 1300f + (float)rng.NextDouble() * 1400f;
                }
                click *= 0.993f;
                float clicking = Mathf.Sin(2f * Mathf.PI * clickFrequency * t) * click * click * 0.35f;
                data[i] = breath + clicking;
            }
            // 1102 samples is about 0.05 s at this rate. Both ends ramp from and to silence, so
            // the loop seam has no sudden jump.
            int fadeSamples = 1102;
            for (int i = 0; i < fadeSamples; i++)
            {
                float fade = (float)i / fadeSamples;
                data[i] *= fade;
                data[samples - 1 - i] *= fade;
            }
            AudioClip clip = AudioClip.Create("SkinwalkerLurk", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // Yukselen, bozulmus bir ciglik.
        private static AudioClip GenerateScreamClip()
        {
            // Pitch is added into the phase on every sample, so the rising pitch bends smoothly
            // instead of jumping. It climbs from 640 to 1080 Hz along a square-root curve, with a
            // ±90 Hz wobble on top.
            const int sampleRate = 44100;
            int samples = Mathf.FloorToInt(sampleRate * 1.25f);
            float[] data = new float[samples];
            var rng = new System.Random(913);
            float phase = 0f;
            float phaseFifth = 0f;
            float phaseHigh = 0f;
            float phaseLow = 0f;
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                float progress = t / 1.25f;
                float pitch = Mathf.Lerp(640f, 1080f, Mathf.Sqrt(progress)) + Mathf.Sin(47.12389f * t) * 90f;
                phase += 2f * Mathf.PI * pitch / sampleRate;
                phaseFifth += 2f * Mathf.PI * pitch * 1.49f / sampleRate;
                phaseHigh += 2f * Mathf.PI * pitch * 2.03f / sampleRate;
                phaseLow += 2f * Mathf.PI * (72f + Mathf.Sin(t * 40f) * 8f) / sampleRate;
                // Partials at 1.49 and 2.03 times the pitch, a low tone near 72 Hz and noise are
                // mixed, then soft-clipped by tanh.
                float sample = Mathf.Sin(phase) * 0.5f + Mathf.Sin(phaseFifth) * 0.3f + Mathf.Sin(phaseHigh) * 0.22f
                    + Mathf.Sin(phaseLow) * 0.45f + ((float)rng.NextDouble() * 2f - 1f) * 0.3f;
                sample = (float)System.Math.Tanh(sample * 2.6f);
                // A 20 ms attack, then a decay that reaches zero at the end of the clip.
                float envelope = Mathf.Min(1f, t / 0.02f) * Mathf.Pow(1f - progress, 0.6f);
                data[i] = sample * envelope * 0.85f;
            }
            AudioClip clip = AudioClip.Create("SkinwalkerScream", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        // Ani korku vurgusu: dusen ton, derin gumburtu ve gurultu patlamasi.
        private static AudioClip GenerateStingerClip()
        {
            // A 0.7 s clip combining a high tone that sweeps down from 2200 to 240 Hz, a low tone
            // falling from 60 to 38 Hz and a noise burst. Each part has its own exponential decay,
            // and the clip opens with a 4 ms attack.
            const int sampleRate = 44100;
            int samples = Mathf.FloorToInt(sampleRate * 0.7f);
            float[] data = new float[samples];
            var rng = new System.Random(77);
            float phaseHigh = 0f;
            float phaseLow = 0f;
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                float progress = t / 0.7f;
                phaseHigh += 2f * Mathf.PI * Mathf.Lerp(2200f, 240f, Mathf.Sqrt(progress)) / sampleRate;
                phaseLow += 2f * Mathf.PI * Mathf.Lerp(60f, 38f, progress) / sampleRate;
                float burst = ((float)rng.NextDouble() * 2f - 1f) * Mathf.Exp(-t * 9f);
                float sweep = Mathf.Sin(phaseHigh) * Mathf.Exp(-t * 4f) * 0.6f;
                float boom = Mathf.Sin(phaseLow) * Mathf.Exp(-t * 3.5f);
                float sample = (float)System.Math.Tanh((burst * 0.8f + sweep + boom) * 2.2f);
                data[i] = sample * Mathf.Min(1f, t / 0.004f) * 0.9f;
            }
            AudioClip clip = AudioClip.Create("SkinwalkerStinger", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private void PlayAudio(AudioClip clip)
        {
            // One-shots on the main source can overlap each other.
            if (audioSource != null && clip != null) audioSource.PlayOneShot(clip, 0.9f);
        }

        /// <summary>
        /// Uses UnityEngine.Random, so each creature gets a slightly different clip. The detect
        /// version lasts 0.65 s with its frequency value falling from 90 toward 70.5; the other
        /// lasts 0.4 s with a wobble around 160. A half-sine envelope starts and ends in silence.
        /// </summary>
        private AudioClip GenerateGrowlClip(bool isDetect)
        {
            int sampleRate = 44100;
            float length = isDetect ? 0.65f : 0.4f;
            int samples = Mathf.FloorToInt(sampleRate * length);
            float[] data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                float frequency = isDetect ? 90f - t * 30f : 160f + Mathf.Sin(t * 80f) * 40f;
                float tone = Mathf.Sin(2f * Mathf.PI * frequency * t) * (Random.value * 0.4f + 0.6f);
                float noise = (Random.value * 2f - 1f) * 0.35f;
                float envelope = Mathf.Sin(Mathf.PI * (t / length));
                data[i] = (tone * 0.65f + noise * 0.35f) * envelope;
            }
            AudioClip clip = AudioClip.Create(isDetect ? "CreatureGrowl" : "CreatureBite", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
