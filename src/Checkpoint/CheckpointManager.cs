/*
 * Runs one checkpoint booth. Arriving NPCs go to the booth or queue behind it, and the player's
 * Allow or Shoot decision is scored against the personnel database and the skinwalker registry.
 * Admitted NPCs cross the security door and are hidden, then come back out later on a shift-minute
 * schedule. Update runs three steps in a fixed order: door passages, then inside-exit scheduling,
 * then advancing the line. Those steps share a few pieces of state. currentNPC is the booth slot,
 * waitingLine holds queued NPCs, exitWaiter is the single inside NPC waiting for the door, and
 * pendingPassage is a passage deferred until the door is open. isProcessingDecision blocks both
 * new decisions and line advancement until the current decision has fully played out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Project.Core;
using Project.Data;
using Project.Interaction;
using Project.NPC;
using Project.UI;

namespace Project.Checkpoint
{
    /// <summary>
    /// Only one per GameObject; Awake also destroys the GameObject of any second instance, so
    /// Instance always refers to the first one that woke.
    /// </summary>
    [DisallowMultipleComponent]
    public class CheckpointManager : MonoBehaviour
    {
        [Header("Scene References")]
        [Tooltip("The secure checkpoint access door leading inside the facility.")]
        [SerializeField] private Door securityDoor;
        [Tooltip("Physical ID badge model on the guard desk.")]
        [SerializeField] private IDCardPhysical physicalCard;
        [Tooltip("Authorized personnel database for legitimate identity verification.")]
        [SerializeField] private PersonnelDatabaseSO personnelDatabase;

        [Header("Waypoints")]
        [SerializeField] private Transform boothWaypoint;
        [SerializeField] private Transform insideWaypoint;
        /// <summary>
        /// Only used as the target for NPCs let out through the booth by ExecuteAllow.
        /// </summary>
        [SerializeField] private Transform exitWaypoint;

        /// <summary>
        /// The booth slot. It is set only by BeginAtBooth and cleared only through
        /// CleanupCurrentNPC, which also removes the arrival subscription.
        /// </summary>
        private NPCController currentNPC;
        /// <summary>
        /// At most one reactivated inside NPC waits at the door. While this is set,
        /// CheckInsideNPCExitQueue schedules no further exits.
        /// </summary>
        private NPCController exitWaiter;
        /// <summary>
        /// Created lazily on the first walk-out and repositioned for every later exit waiter.
        /// </summary>
        private Transform doorExitPoint;
        /// <summary>
        /// Set when an Allow or Shoot is accepted. For an entry Allow it stays true until the door
        /// opens and ProcessPendingPassage starts the walk, which keeps AdvanceLine from filling
        /// the booth early.
        /// </summary>
        private bool isProcessingDecision;

        [Header("Error Weights (GDD 10.22)")]
        [Tooltip("Normal hata: skinwalker geçirmek, masum personeli vurmak, yanlış geri çevirmek.")]
        [SerializeField] private int standardErrorWeight = 1;
        [Tooltip("Ağır hata: gerçek bilim insanını vurmak veya bilim insanı skinwalker'ını geçirmek.")]
        [SerializeField] private int scientistErrorWeight = 2;
        [Tooltip("Çıkışta salınan kılıklı Skinwalker tesisten ayrılınca kesilen token cezası.")]
        [SerializeField] private int escapedSkinwalkerFine = 8;

        [Header("Inside Personnel Exit")]
        [Tooltip("In-game minutes an admitted NPC stays inside before returning to exit (random range).")]
        [SerializeField] private Vector2Int insideStayMinutesRange = new Vector2Int(35, 50);
        [Tooltip("From this many in-game minutes before shift end, everyone still inside heads out.")]
        [SerializeField] private int forceExitMinutesBeforeShiftEnd = 45;
        /// <summary>
        /// Admitted, deactivated NPCs paired with the shift minute at which they come back out.
        /// </summary>
        private List<InsideNPCRecord> insideFacilityNPCs = new List<InsideNPCRecord>();

        /// <summary>
        /// A passage chosen at the booth but held back until the security door is open.
        /// </summary>
        private PendingPassage pendingPassage;

        [Header("Security Door Passage")]
        [Tooltip("NPC kapıdan geçerken kapı boşluğunun iki yanında durduğu mesafe (m).")]
        [SerializeField] private float doorApproachDistance = 1.1f;

        [Header("Waiting Line")]
        [Tooltip("Gişedeki kişiyle bu kadar süre (sn) ilgilenilmezse arkasına sıradaki gelebilir.")]
        [SerializeField] private float lineFormsAfterSeconds = 40f;
        [Tooltip("Sıraya iki geliş arasındaki en kısa süre (sn).")]
        [SerializeField] private float minLineArrivalGapSeconds = 25f;
        [Tooltip("Gişedekinin arkasında en fazla kaç kişi bekler.")]
        [SerializeField] private int maxLineLength = 2;
        [Tooltip("Sıradaki kişiler arası mesafe (m).")]
        [SerializeField] private float lineSpacing = 1.3f;
        /// <summary>
        /// Index 0 is the NPC next in line for the booth. Entries that are destroyed or neutralized
        /// are pruned each frame by AdvanceLine.
        /// </summary>
        private readonly List<NPCController> waitingLine = new List<NPCController>();
        /// <summary>
        /// Slot transforms are created on demand and kept. The list only grows, and LineSlot
        /// repositions a slot each time it is requested.
        /// </summary>
        private readonly List<Transform> lineSlots = new List<Transform>();
        /// <summary>
        /// Starts far in the past so the arrival-gap check in CanQueueAnotherNPC passes for the
        /// first arrival.
        /// </summary>
        private float lastLineArrivalTime = -999f;
        private float currentAssignedTime;

        public static CheckpointManager Instance { get; private set; }

        // Event triggered when an NPC arrives at the booth for inspection
        public event Action<NPCController> OnNPCArrivedAtBooth;

        // Event triggered when a decision is evaluated (true when it was correct)
        public event Action<NPCController, CheckpointDecisionType, bool> OnDecisionEvaluated;

        public NPCController CurrentNPC => currentNPC;
        /// <summary>
        /// True only after the assigned NPC has reached the booth and is waiting, not while it is
        /// still walking there.
        /// </summary>
        public bool HasNPCAtBooth => currentNPC != null && currentNPC.IsWaitingAtBooth;
        public bool IsProcessingDecision => isProcessingDecision;
        public Door SecurityDoor => securityDoor;
        public bool IsNPCWaitingForDoor => IsNPCWaitingToExit || IsNPCWaitingToEnter;
        public bool IsNPCWaitingToExit => exitWaiter != null;
        /// <summary>
        /// True between an entry Allow and the door opening, while pendingPassage holds
        /// AdmitInside.
        /// </summary>
        public bool IsNPCWaitingToEnter => currentNPC != null && pendingPassage == PendingPassage.AdmitInside;
        public Transform BoothWaypoint => boothWaypoint;
        public Transform InsideWaypoint => insideWaypoint;
        public int QueueCount => waitingLine.Count;
        public IReadOnlyList<NPCController> WaitingLine => waitingLine;

        /// <summary>
        /// Gişedeki kişi uzun süredir karar bekliyorsa ve sıra dolu değilse
        /// yeni biri sıraya gelebilir.
        /// </summary>
        public bool CanQueueAnotherNPC =>
            currentNPC != null && waitingLine.Count < maxLineLength &&
            Time.time - currentAssignedTime >= lineFormsAfterSeconds &&
            Time.time - lastLineArrivalTime >= minLineArrivalGapSeconds;

        public bool IsInLine(NPCController npc) => npc != null && waitingLine.Contains(npc);

        /// <summary>Sıradaki kişinin önündeki kişi (sıranın başındaysa gişedeki); sırada değilse null.</summary>
        public NPCController InFrontOf(NPCController npc)
        {
            // Example: with line [A, B], B's front is A and A's front is the booth NPC. An NPC not
            // in the line gets null.
            int i = waitingLine.IndexOf(npc);
            if (i < 0) return null;
            return i == 0 ? currentNPC : waitingLine[i - 1];
        }

        /// <summary>Kişiyi sıradan çıkarır ve sırayı yeniden dizer.</summary>
        public void RemoveFromLine(NPCController npc)
        {
            // Remove returns false for an NPC not in the line, so the line is only re-slotted when
            // something actually left.
            if (waitingLine.Remove(npc))
                RepositionLine();
        }

        /// <summary>
        /// Is a skinwalker at the booth or in the middle of a passage right now?
        /// </summary>
        public bool IsSkinwalkerWaitingAtCheckpoint =>
            currentNPC != null && currentNPC.CurrentState != NPCState.Neutralized &&
            (currentNPC.IsWaitingAtBooth || pendingPassage != PendingPassage.None) &&
            Skinwalker.SkinwalkerManager.Instance != null &&
            Skinwalker.SkinwalkerManager.Instance.IsSkinwalker(currentNPC);

        public PersonnelDatabaseSO Database => personnelDatabase;
        public IReadOnlyList<InsideNPCRecord> InsideFacilityNPCs => insideFacilityNPCs;

        public void SetDatabase(PersonnelDatabaseSO database) => personnelDatabase = database;

        private void Awake()
        {
            // Simple singleton: a later duplicate destroys its own GameObject and returns before
            // it can overwrite Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        /// <summary>
        /// Builds scene helpers once and links the door on the navmesh. The link joins the two
        /// outer points of the booth-to-inside crossing.
        /// </summary>
        private void Start()
        {
            // On-screen prompt over the closed door so the player sees what to do
            if (securityDoor != null && UnityEngine.Object.FindAnyObjectByType<DoorWaitIndicator>() == null)
                DoorWaitIndicator.CreateAbove(securityDoor, boothWaypoint);

            DeskButtonConsole.Build();

            StorageRack.Build();

            // A door in the wall isn't a navmesh gap — link it so NPCs walk through the door.
            Vector3[] crossing = insideWaypoint != null && boothWaypoint != null
                ? BuildDoorCrossing(boothWaypoint.position, insideWaypoint) : null;
            // BuildDoorCrossing returns three points (approach, gap, far side) or null. The link
            // uses the first and last of them.
            if (crossing != null && crossing.Length >= 3)
                SecurityDoorNavLink.Create(securityDoor, crossing[0], crossing[crossing.Length - 1]);
        }

        private void Update()
        {
            // Passages run first, so an open door releases the exit waiter before a new exit is
            // picked. The line advances last, so a booth freed earlier in the frame is refilled in
            // the same frame.
            ProcessPendingPassage();
            CheckInsideNPCExitQueue();
            AdvanceLine();
        }

        /// <summary>Gelen NPC gişeye yönlendirilir; gişe doluysa sıraya alınır.</summary>
        public void AssignNPC(NPCController npc)
        {
            // If the booth is occupied or anyone is already queued, the newcomer queues, so nobody
            // jumps ahead of people already waiting.
            if (npc == null) return;
            // Gişede biri varsa ya da sırada bekleyen varsa — yeni geleni sıraya al.
            if (currentNPC != null || waitingLine.Count > 0)
            {
                JoinLine(npc);
                return;
            }
            BeginAtBooth(npc);
        }

        /// <summary>
        /// Subscribes to the NPC's arrival. The subscription is removed in CleanupCurrentNPC, so
        /// every route that empties the booth goes through that method.
        /// </summary>
        private void BeginAtBooth(NPCController npc)
        {
            currentNPC = npc;
            currentAssignedTime = Time.time;
            currentNPC.OnArrivedAtBooth += HandleNPCArrivedAtBooth;
            currentNPC.MoveToCheckpoint(boothWaypoint);
        }

        /// <summary>
        /// Sıraya gir: gişedekinin arkasındaki ilk boş slota dizilir.
        /// </summary>
        private void JoinLine(NPCController npc)
        {
            // Sıranın uzandığı yön, dışarıdan sıraya ilk gelenin konumundan alınır.
            if (!lineApproachFrom.HasValue && !npc.IsExitingFacility)
                lineApproachFrom = npc.transform.position;
            // lineApproachFrom is set by the first NPC queuing from outside and is never cleared
            // afterwards. ResetForNewDay keeps it too, so the line keeps extending toward that
            // first position.
            waitingLine.Add(npc);
            lastLineArrivalTime = Time.time;
            // The new NPC takes the slot just behind the current last one; slot 0 sits one spacing
            // behind the booth.
            npc.QueueAt(LineSlot(waitingLine.Count - 1));
            // Sıraya giren skinwalker sıradaki davranış bileşenini alır.
            if (!npc.IsExitingFacility && Skinwalker.SkinwalkerManager.Instance != null &&
                Skinwalker.SkinwalkerManager.Instance.IsSkinwalker(npc) &&
                npc.GetComponent<Creature.LineSkinwalker>() == null)
                npc.gameObject.AddComponent<Creature.LineSkinwalker>();
        }

        /// <summary>Gişe boşalınca sıradaki kişiyi gişeye al.</summary>
        private void AdvanceLine()
        {
            // Drops destroyed or neutralized entries and re-slots the rest. The front entry moves
            // to the booth only when the booth is empty and no decision is still playing out.
            int before = waitingLine.Count;
            waitingLine.RemoveAll(n => n == null || n.CurrentState == NPCState.Neutralized);
            if (waitingLine.Count != before) RepositionLine();
            // isProcessingDecision matters for an admitted NPC waiting for the door: the booth is
            // occupied until the passage starts.
            if (currentNPC != null || isProcessingDecision || waitingLine.Count == 0) return;
            NPCController next = waitingLine[0];
            waitingLine.RemoveAt(0);
            BeginAtBooth(next);
            RepositionLine();
        }

        /// <summary>
        /// Re-targets every queued NPC to the slot matching its current index after the list
        /// changed.
        /// </summary>
        private void RepositionLine()
        {
            for (int i = 0; i < waitingLine.Count; i++)
            {
                if (waitingLine[i] != null)
                    waitingLine[i].QueueAt(LineSlot(i));
            }
        }

        // Sıra, gişeye yaklaşma rotasının üzerindedir: sıradaki k. kişinin hedefi, gişeden
        // rota boyunca (k+1)*aralık kadar geride olan noktadır.
        private Transform LineSlot(int index)
        {
            // Creates missing slot objects up to the requested index as children of this manager.
            while (lineSlots.Count <= index)
            {
                var slot = new GameObject($"LineSlot_{lineSlots.Count}");
                slot.transform.SetParent(transform, false);
                lineSlots.Add(slot.transform);
            }
            Transform slotTransform = lineSlots[index];
            if (boothWaypoint == null) return slotTransform;
            var path = ApproachPath();
            // Walks back along the approach path by (index+1)*lineSpacing. Example: spacing 1.3
            // with index 1 gives 2.6 m. If the first segment is 2 m long, the slot lands 0.6 m
            // into the second segment.
            float remaining = (index + 1) * lineSpacing;
            // If the path is shorter than the required distance, the slot stays at the far end of
            // the path.
            Vector3 pos = path[path.Count - 1];
            Vector3 dir = boothWaypoint.forward;
            for (int i = 1; i < path.Count; i++)
            {
                Vector3 seg = path[i] - path[i - 1];
                float len = seg.magnitude;
                if (len < 0.001f) continue;
                if (remaining <= len)
                {
                    pos = path[i - 1] + seg / len * remaining;
                    // The path runs from the booth outward, so -seg points back toward the booth
                    // and the slot faces it.
                    dir = -seg;
                    break;
                }
                remaining -= len;
                dir = -seg;
            }
            // Flattened so the rotation stays upright on sloped paths.
            dir.y = 0f;
            slotTransform.position = pos;
            // Falls back to the booth's own rotation when every segment was degenerate.
            slotTransform.rotation = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir.normalized) : boothWaypoint.rotation;
            return slotTransform;
        }

        // Sıranın uzandığı nokta: dışarıdan sıraya ilk gelenin konumu.
        private Vector3? lineApproachFrom;

        /// <summary>
        /// Returns points from the booth out to lineApproachFrom, or to 10 m behind the booth's
        /// forward direction. It uses navmesh corners when both ends sample within 2 m and 3 m and
        /// a path exists, and a straight two-point line otherwise.
        /// </summary>
        private List<Vector3> ApproachPath()
        {
            Vector3 from = boothWaypoint.position;
            Vector3 to = lineApproachFrom ?? (from - boothWaypoint.forward * 10f);
            var points = new List<Vector3> { from };
            // All navmesh areas are allowed. The agent type comes from the runtime baker when it
            // has one.
            var filter = new UnityEngine.AI.NavMeshQueryFilter { areaMask = ~0 };
            if (Project.Level.RuntimeNavMeshBaker.AgentTypeId.HasValue)
                filter.agentTypeID = Project.Level.RuntimeNavMeshBaker.AgentTypeId.Value;
            var path = new UnityEngine.AI.NavMeshPath();
            if (UnityEngine.AI.NavMesh.SamplePosition(from, out var start, 2f, filter) &&
                UnityEngine.AI.NavMesh.SamplePosition(to, out var end, 3f, filter) &&
                UnityEngine.AI.NavMesh.CalculatePath(start.position, end.position, filter, path) &&
                path.corners.Length >= 2)
            {
                points.Clear();
                points.AddRange(path.corners);
            }
            else
            {
                // Straight fallback: booth position then target, so LineSlot still has one segment
                // to measure along.
                points.Add(to);
            }
            return points;
        }

        /// <summary>
        /// Runs on the NPC's own arrival event, so it fires once per assignment.
        /// </summary>
        private void HandleNPCArrivedAtBooth(NPCController npc)
        {
            // NPC'nin kimlik kartı masaya sunulur.
            if (physicalCard != null && npc.CardData != null)
                physicalCard.PresentFrom(npc.CardData, npc.transform);

            // Scientists are reported to ScientistSystem by employee id and name from their
            // attached data.
            var sc = npc.GetComponent<Project.Scientist.ScientistComponent>();
            if (sc != null && sc.ScientistData != null && Project.Scientist.ScientistSystem.Instance != null)
            {
                Project.Scientist.ScientistSystem.Instance.NotifyScientistArrived(
                    sc.ScientistData.IdentityData.EmployeeId,
                    sc.ScientistData.IdentityData.EmployeeName
                );
            }

            // Subscribers are notified after the badge is already on the desk.
            OnNPCArrivedAtBooth?.Invoke(npc);
        }

        /// <summary>Player executes manual checkpoint decision.</summary>
        public void MakeDecision(CheckpointDecisionType decision)
        {
            // Ignored unless the booth NPC has arrived and no earlier decision is still running.
            if (currentNPC == null || isProcessingDecision || !currentNPC.IsWaitingAtBooth) return;

            switch (decision)
            {
                case CheckpointDecisionType.Allow:
                case CheckpointDecisionType.Shoot:
                    // Returns before the flag is set, so the player can decide again once a
                    // database is assigned.
                    if (personnelDatabase == null)
                    {
                        Debug.LogError("[CheckpointManager] PersonnelDatabaseSO reference is MISSING!");
                        return;
                    }

                    // Set before any scoring so a re-entrant call through HandleNPCShot cannot
                    // process a second decision.
                    isProcessingDecision = true;

                    // Evaluate against the authorized personnel database
                    int weight = EvaluateDecision(currentNPC, decision, out string reason);
                    ReportDecision(currentNPC, decision, weight, reason);

                    switch (decision)
                    {
                        case CheckpointDecisionType.Allow:
                            ExecuteAllow();
                            break;

                        case CheckpointDecisionType.Shoot:
                            ExecuteShoot();
                            break;
                    }
                    break;

                // Any other decision type is logged and leaves all state unchanged.
                default:
                    Debug.LogWarning($"[CheckpointManager] Desteklenmeyen karar yok sayıldı: {decision}");
                    break;
            }
        }

        /// <summary>
        /// Bir NPC vuruldu. Gişede karar bekliyorsa masadaki VUR kararıyla aynı yoldan işlenir;
        /// değilse karar doğrudan değerlendirilip raporlanır ve NPC etkisiz hale getirilir.
        /// </summary>
        public void HandleNPCShot(NPCController npc)
        {
            // Already-neutralized NPCs are ignored, so a second shot scores nothing.
            if (npc == null || npc.CurrentState == NPCState.Neutralized) return;
            bool atBooth = npc == currentNPC;
            // A waiting booth NPC is routed through MakeDecision so feedback matches the desk
            // button. Shots at queued, walking or exiting NPCs are scored directly below.
            if (atBooth && npc.IsWaitingAtBooth && !isProcessingDecision)
            {
                // Gişedekini masadaki VUR butonuyla aynı yoldan vur — karar geri bildirimi aynı olsun.
                MakeDecision(CheckpointDecisionType.Shoot);
                return;
            }
            int weight = EvaluateDecision(npc, CheckpointDecisionType.Shoot, out string reason);
            ReportDecision(npc, CheckpointDecisionType.Shoot, weight, reason);
            npc.Neutralize();
            // A dead exit waiter is released so ProcessPendingPassage does not try to walk it out.
            if (npc == exitWaiter) exitWaiter = null;
            // Shooting the booth NPC mid-passage cancels the deferred passage and frees the booth
            // for AdvanceLine.
            if (atBooth)
            {
                pendingPassage = PendingPassage.None;
                CleanupCurrentNPC();
                isProcessingDecision = false;
            }
        }

        /// <summary>
        /// Bir yaratık NPC'yi öldürdü: karar değerlendirilmez, yalnız NPC etkisiz hale getirilir
        /// ve gişe/çıkış durumu temizlenir.
        /// </summary>
        public void HandleNPCKilledByCreature(NPCController npc)
        {
            // No call to EvaluateDecision, so no error or skinwalker handling is triggered; only
            // slot cleanup happens.
            if (npc == null || npc.CurrentState == NPCState.Neutralized) return;
            bool wasAtBooth = npc == currentNPC;
            npc.Neutralize();
            if (npc == exitWaiter) exitWaiter = null;
            if (wasAtBooth)
            {
                pendingPassage = PendingPassage.None;
                CleanupCurrentNPC();
                isProcessingDecision = false;
            }
        }

        /// <summary>
        /// Returns an error weight, with zero meaning correct. Skinwalker outcomes are forwarded to
        /// SkinwalkerManager as a side effect, so it must run once per decision. Example: shooting
        /// a non-skinwalker scientist returns scientistErrorWeight, which is 2 by default.
        /// </summary>
        private int EvaluateDecision(NPCController npc, CheckpointDecisionType decision, out string reason)
        {
            bool isAuthorized = npc.CardData != null && personnelDatabase != null && personnelDatabase.VerifyCard(npc.CardData, out var realRecord);
            bool isSkinwalker = Skinwalker.SkinwalkerManager.Instance != null && Skinwalker.SkinwalkerManager.Instance.IsSkinwalker(npc);
            bool isScientist = npc.GetComponent<Project.Scientist.ScientistComponent>() != null;
            string claimedName = npc.CardData?.EmployeeName;

            // Stays empty whenever the returned weight is zero.
            reason = string.Empty;

            if (isSkinwalker)
            {
                // Gerçek bir skinwalker: geçirme veya vurma skinwalker akışını tetikler, hata yazılmaz.
                switch (decision)
                {
                    case CheckpointDecisionType.Allow:
                        Skinwalker.SkinwalkerManager.Instance?.HandleSkinwalkerAllowed(npc);
                        break;

                    case CheckpointDecisionType.Shoot:
                        Skinwalker.SkinwalkerManager.Instance?.HandleSkinwalkerNeutralized(npc);
                        break;
                }
                return 0;
            }

            switch (decision)
            {
                case CheckpointDecisionType.Allow:
                    // Allowing a non-skinwalker is correct only when the card verifies against the
                    // database.
                    if (isAuthorized) return 0;
                    
                    reason = $"Unauthorized Person Admitted: {claimedName}";
                    return standardErrorWeight;

                case CheckpointDecisionType.Shoot:
                    // Shooting any non-skinwalker is an error; scientists carry the heavier
                    // weight.
                    if (isScientist)
                    {
                        reason = $"Real Scientist Shot: {claimedName}";
                        return scientistErrorWeight;
                    }
                    
                    reason = $"Innocent Staff Shot: {claimedName}";
                    return standardErrorWeight;
            }

            // Reached only for decision types other than Allow and Shoot.
            return 0;
        }

        private void ReportDecision(NPCController npc, CheckpointDecisionType decision, int errorWeight, string reason)
        {
            // The bool is true exactly when no error weight was assigned.
            OnDecisionEvaluated?.Invoke(npc, decision, errorWeight == 0);

            if (errorWeight > 0)
            {
                ErrorManager.Instance?.AddError(errorWeight, reason);
            }
        }

        /// <summary>
        /// Hands the badge back before the NPC leaves the booth, in both the exit and the entry
        /// case.
        /// </summary>
        private void ExecuteAllow()
        {
            // Hand the badge back to the NPC
            ReturnDeskBadgeTo(currentNPC);

            // Exiting NPCs leave at once without waiting for the door, and the booth is freed in
            // the same call.
            if (currentNPC.IsExitingFacility)
            {
                // A skinwalker let out is tracked so its escape can be penalised.
                if (Skinwalker.SkinwalkerManager.Instance != null &&
                    Skinwalker.SkinwalkerManager.Instance.IsSkinwalker(currentNPC))
                    currentNPC.OnLeftFacility += HandleSkinwalkerEscaped;

                currentNPC.AllowExitToOutside(exitWaypoint);
                CleanupCurrentNPC();
                isProcessingDecision = false;
            }
            else
            {
                // Entry passage starts once the security door is open
                pendingPassage = PendingPassage.AdmitInside;
            }
        }

        /// <summary>Fired once when a tracked skinwalker walks out of the facility.</summary>
        private void HandleSkinwalkerEscaped(NPCController npc)
        {
            // Unsubscribes first so the error and fine are applied once per NPC.
            if (npc == null) return;
            npc.OnLeftFacility -= HandleSkinwalkerEscaped;
            string claimedName = npc.CardData?.EmployeeName;
            PlayerHUD.Instance?.ShowNotice("DISGUISED SKINWALKER LEFT THE FACILITY");
            ErrorManager.Instance?.AddError(standardErrorWeight,
                $"Disguised Skinwalker released: {claimedName}");
            EconomyManager.Instance?.ApplyFine(escapedSkinwalkerFine,
                $"Skinwalker released: {claimedName}");
        }

        /// <summary>
        /// Nothing moves until the door is open. With no door assigned, passages run immediately.
        /// </summary>
        private void ProcessPendingPassage()
        {
            if (securityDoor != null && !securityDoor.IsOpen) return;
            // Inside personnel waiting to come out go first once the door is open.
            if (exitWaiter != null)
                ReleaseExitWaiter();
            if (pendingPassage == PendingPassage.None || currentNPC == null) return;
            var npc = currentNPC;
            PendingPassage passage = pendingPassage;
            // Cleared before the switch so the passage starts only once even though the door stays
            // open across frames.
            pendingPassage = PendingPassage.None;
            // Geçiş ancak kapı açıldıktan sonra başlar.
            switch (passage)
            {
                case PendingPassage.AdmitInside:
                    // The booth is freed before the walk, so AdvanceLine can bring the next NPC
                    // forward while the admitted one crosses.
                    CleanupCurrentNPC();
                    isProcessingDecision = false;
                    // On reaching the inside, skinwalkers go to CreatureEncounterManager. Other
                    // NPCs are deactivated and given an exit time.
                    npc.AllowPassage(insideWaypoint, () =>
                    {
                        if (npc != null && Skinwalker.SkinwalkerManager.Instance != null &&
                            Skinwalker.SkinwalkerManager.Instance.IsSkinwalker(npc) &&
                            Creature.CreatureEncounterManager.Instance != null)
                        {
                            Creature.CreatureEncounterManager.Instance.TurnAdmittedSkinwalker(npc, false);
                        }
                        else if (npc != null)
                        {
                            npc.gameObject.SetActive(false);
                            RegisterInsideNPCForExit(npc);
                        }
                    }, BuildDoorCrossing(npc.transform.position, insideWaypoint));
                    break;

                case PendingPassage.ReturnFromInside:
                    // Walks the booth NPC back across the door toward the booth, without a
                    // completion callback.
                    npc.ReturnToBoothFromInside(boothWaypoint, null, BuildDoorCrossing(npc.transform.position, boothWaypoint));
                    break;
            }
        }

        // ─── Inside Personnel Exit Queue Processing ───
        private void CheckInsideNPCExitQueue()
        {
            // Only one NPC waits at the door at a time.
            if (exitWaiter != null || insideFacilityNPCs.Count == 0) return;

            // Without a TimeManager, no exits are scheduled.
            TimeManager timeManager = TimeManager.Instance;
            if (timeManager == null) return;

            int elapsed = timeManager.ElapsedMinutes;
            // Endgame only applies when the shift length is positive; it makes every remaining
            // record due regardless of its own time.
            bool isEndgame = timeManager.TotalShiftMinutes > 0 && elapsed >= timeManager.TotalShiftMinutes - forceExitMinutesBeforeShiftEnd;

            for (int i = 0; i < insideFacilityNPCs.Count; i++)
            {
                InsideNPCRecord record = insideFacilityNPCs[i];
                // Records whose NPC was destroyed are removed, and the index steps back so the
                // next record is not skipped.
                if (record.npc == null)
                {
                    insideFacilityNPCs.RemoveAt(i);
                    i--;
                    continue;
                }

                if (elapsed >= record.scheduledExitShiftMinute || isEndgame)
                {
                    insideFacilityNPCs.RemoveAt(i);
                    TriggerNPCExitReturn(record.npc);
                    // Stops after the first due record, because exitWaiter is now set and only one
                    // NPC may wait at the door.
                    break; // Process one exit at a time
                }
            }
        }

        /// <summary>
        /// Turns an inside NPC into the exit waiter: it reveals a disguised skinwalker, marks the
        /// NPC as exiting, teleports it to the inside waypoint and reactivates it.
        /// </summary>
        private void TriggerNPCExitReturn(NPCController npc)
        {
            if (npc.BecomesSkinwalkerOnExit)
            {
                // The disguised skinwalker shows its true nature on the way out.
                var skScript = npc.GetComponent<Project.Skinwalker.SkinwalkerComponent>();
                if (skScript != null)
                {
                    // Enables the skinwalker flags that DisguiseInsideStaff left off when it
                    // attached the component.
                    skScript.SetSkinwalker(true);
                    skScript.SetUVTrace(true);
                }
            }

            exitWaiter = npc;
            npc.IsExitingFacility = true;

            // Position NPC at the inside waypoint before reactivating it
            if (insideWaypoint != null)
            {
                // Moved while still inactive, so it appears at the door rather than where it was
                // hidden.
                npc.transform.position = insideWaypoint.position;
            }
            npc.gameObject.SetActive(true);

            Debug.Log($"<color=#ffff55>[CHECKPOINT EXIT]</color> {npc.CardData?.EmployeeName} çıkış için güvenlik kapısının açılmasını bekliyor.");
        }

        /// <summary>
        /// Neutralizes and frees the booth in one step, with no door wait.
        /// </summary>
        private void ExecuteShoot()
        {
            if (currentNPC != null)
            {
                currentNPC.Neutralize();
            }
            CleanupCurrentNPC();
            isProcessingDecision = false;
        }

        private void ClearDeskBadge()
        {
            if (physicalCard != null) physicalCard.HideCard();
        }

        /// <summary>
        /// Passes null when the NPC is gone, leaving the handling to IDCardPhysical.
        /// </summary>
        private void ReturnDeskBadgeTo(NPCController npc)
        {
            if (physicalCard != null)
                physicalCard.ReturnTo(npc != null ? npc.transform : null);
        }

        /// <summary>
        /// The only place currentNPC is cleared. Unsubscribing here stops a later arrival event
        /// from presenting a badge for an NPC that is no longer assigned.
        /// </summary>
        private void CleanupCurrentNPC()
        {
            if (currentNPC != null)
            {
                currentNPC.OnArrivedAtBooth -= HandleNPCArrivedAtBooth;
                currentNPC = null;
            }
        }

        /// <summary>
        /// Resets the checkpoint booth for a brand-new day: no NPC at the desk, entry door
        /// closed, any half-finished passage or queued exit cancelled, and everyone still
        /// inside removed.
        /// </summary>
        public void ResetForNewDay()
        {
            // Clears timing and passage state, closes the door and empties the booth. Queued NPCs
            // are only dropped from the list, while NPCs still inside are destroyed.
            StopAllCoroutines();
            pendingPassage = PendingPassage.None;
            exitWaiter = null;

            // Sıra da sıfırlanır — önceki günden kalan kimse sırada beklemesin.
            waitingLine.Clear();
            // Restores the initial value so the first queue arrival of the day is not held back by
            // the gap rule.
            lastLineArrivalTime = -999f;

            if (securityDoor != null)
                securityDoor.SetDoorState(false);

            ClearDeskBadge();
            CleanupCurrentNPC();

            // Hidden inside NPCs are destroyed, since nothing else would reactivate them after the
            // records are cleared.
            foreach (var record in insideFacilityNPCs)
            {
                if (record.npc != null)
                    Destroy(record.npc.gameObject);
            }
            insideFacilityNPCs.Clear();
            isProcessingDecision = false;
        }

        /// <summary>
        /// Gişedeki NPC'yi checkpoint akışından çıkarır: yarım kalan geçiş iptal edilir,
        /// rozet sahibine döner ve gişe boşalır. Döner: serbest bırakılan NPC.
        /// </summary>
        public NPCController ReleaseCurrentNPCForInfiltration()
        {
            // Frees the booth without scoring and hands the NPC back to the caller, which takes
            // over its movement.
            if (currentNPC == null) return null;
            var npc = currentNPC;
            pendingPassage = PendingPassage.None;
            ReturnDeskBadgeTo(npc); // rozeti sahibine geri ver
            CleanupCurrentNPC();
            isProcessingDecision = false;
            return npc;
        }

        /// <summary>
        /// NPC'yi güvenlik kapısının boşluğundan geçirerek içeriye yürütür.
        /// </summary>
        public void WalkNPCInside(NPCController npc, Action onInsideReached)
        {
            // Same door crossing as an admission, but the NPC is not registered for exit; the
            // caller's callback decides what happens inside.
            if (npc == null) return;
            npc.AllowPassage(insideWaypoint, onInsideReached, BuildDoorCrossing(npc.transform.position, insideWaypoint));
        }

        /// <summary>
        /// İçerideki tüm NPC'lerin çıkış zamanını hemen şimdiye çeker.
        /// </summary>
        public void DebugForceExitsNow()
        {
            // Zero makes every record due on the next CheckInsideNPCExitQueue pass, still one NPC
            // at a time.
            foreach (var record in insideFacilityNPCs)
                record.scheduledExitShiftMinute = 0;
        }

        public NPCController ExitWaiter => exitWaiter;

        /// <summary>
        /// Called when an NPC dies by any source. Keeps the two slots honest:
        /// a dead exit-waiter is released (so ProcessPendingPassage isn't stuck
        /// waiting on a corpse), and if the NPC was the one at the booth,
        /// that slot is cleared too.
        /// </summary>
        public void NotifyNPCNeutralized(NPCController npc)
        {
            // Only clears exitWaiter when it matches the neutralized NPC.
            if (npc != null && npc == exitWaiter)
                exitWaiter = null;

            // Also runs when the booth is already empty. That resets pendingPassage and the
            // decision flag even if this NPC was elsewhere.
            if (currentNPC == npc || currentNPC == null)
            {
                pendingPassage = PendingPassage.None;
                CleanupCurrentNPC();
                isProcessingDecision = false;
            }
        }

        // Walks the waiting inside NPC out through the door, then sends it to the booth or the line.
        private void ReleaseExitWaiter()
        {
            // Cleared first so the waiter is handed off once. A neutralized waiter, or a missing
            // booth waypoint, just ends the wait.
            NPCController npc = exitWaiter;
            exitWaiter = null;
            if (npc == null || npc.CurrentState == NPCState.Neutralized || boothWaypoint == null) return;

            Vector3[] crossing = BuildDoorCrossing(npc.transform.position, boothWaypoint);
            // Without a door crossing, the NPC claims the booth or line directly from where it
            // stands.
            if (crossing == null || crossing.Length < 2)
            {
                npc.IsExitingFacility = true;
                ClaimBoothOrQueue(npc);
                return;
            }

            if (doorExitPoint == null)
            {
                doorExitPoint = new GameObject("DoorExitPoint").transform;
                doorExitPoint.SetParent(transform, false);
            }
            // The last crossing point is on the booth side, because the crossing is built toward
            // boothWaypoint.
            Vector3 doorSide = crossing[crossing.Length - 1];
            Vector3 toBooth = boothWaypoint.position - doorSide;
            toBooth.y = 0f;
            // Points toward the booth. If the booth sits on top of the door-side point, it falls
            // back to the crossing direction.
            Vector3 fwd = toBooth.sqrMagnitude > 0.0001f ? toBooth.normalized : (doorSide - crossing[0]).normalized;
            // Stops at most kioskApproachBeforeDoor past the door and never past halfway to the
            // booth. Example: 3 m to the booth gives min(0.8, 1.5) = 0.8 m; 1 m gives 0.5 m.
            doorExitPoint.position = doorSide + fwd * Mathf.Min(kioskApproachBeforeDoor, toBooth.magnitude * 0.5f);
            if (fwd.sqrMagnitude > 0.0001f)
                doorExitPoint.rotation = Quaternion.LookRotation(fwd);

            // After walking out, the NPC either takes the booth or queues, depending on the state
            // at that moment.
            npc.ComeOutFromInside(doorExitPoint, crossing, () => ClaimBoothOrQueue(npc));
        }

        // How far past the door (towards the booth) an NPC coming out stops, at most.
        private const float kioskApproachBeforeDoor = 0.8f;

        private void ClaimBoothOrQueue(NPCController npc)
        {
            if (npc == null || npc.CurrentState == NPCState.Neutralized) return;
            // The booth is taken only when it is empty, nobody is queued and no decision is still
            // playing out; otherwise the NPC joins the line.
            if (currentNPC == null && waitingLine.Count == 0 && !isProcessingDecision)
            {
                BeginAtBooth(npc);
                return;
            }
            JoinLine(npc);
        }

        /// <summary>
        /// Builds a three-point path through the door centre: approach, gap, far side. Example:
        /// with doorApproachDistance 1.1, the outer points lie 1.1 m on each side of the gap along
        /// the door normal.
        /// </summary>
        private Vector3[] BuildDoorCrossing(Vector3 from, Transform destination)
        {
            if (securityDoor == null || destination == null) return null;

            // Walk through the centre of the door gap (at the destination's height),
            // stopping short on both sides of the door.
            Vector3 center = securityDoor.ClosedCenter;
            Vector3 normal = securityDoor.ClosedNormal;
            normal.y = 0f;
            // A vertical door normal leaves no horizontal crossing direction, so no path is built.
            if (normal.sqrMagnitude < 0.0001f) return null;
            normal.Normalize();
            // Flips the normal so the points run from the start side to the destination side.
            if (Vector3.Dot(destination.position - from, normal) < 0f)
                normal = -normal;

            // Uses the destination's height so the points sit at floor level on that side.
            Vector3 gap = new Vector3(center.x, destination.position.y, center.z);
            return new[]
            {
                gap - normal * doorApproachDistance,
                gap,
                gap + normal * doorApproachDistance
            };
        }

        /// <summary>
        /// Picks a random idle inside worker (not at the booth, not already disguised,
        /// not already on its way out, not a skinwalker, not neutralized) and turns it
        /// into a disguised skinwalker that comes to the checkpoint when it exits.
        /// Its exit is brought forward to at most minutesUntilExit (at least one minute) from now.
        /// Returns null when no one qualifies.
        /// </summary>
        public NPCController DisguiseInsideStaff(int minutesUntilExit)
        {
            // Without a TimeManager, the current minute counts as 0.
            TimeManager tm = TimeManager.Instance;
            int nowMinute = tm != null ? tm.ElapsedMinutes : 0;

            List<InsideNPCRecord> candidates = new List<InsideNPCRecord>();
            foreach (var record in insideFacilityNPCs)
            {
                if (record?.npc == null) continue;
                if (record.npc == currentNPC) continue;
                if (record.npc.BecomesSkinwalkerOnExit) continue;
                // Active NPCs are skipped, because records stay inactive while hidden inside; an
                // active one is already the exit waiter or walking.
                if (record.npc.gameObject.activeSelf) continue;
                if (record.npc.CurrentState == NPCState.Neutralized) continue;
                if (Skinwalker.SkinwalkerManager.Instance != null && Skinwalker.SkinwalkerManager.Instance.IsSkinwalker(record.npc))
                    continue;
                candidates.Add(record);
            }

            if (candidates.Count == 0) return null;

            // Picks uniformly among the qualifying records.
            InsideNPCRecord chosen = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            NPCController candidate = chosen.npc;

            candidate.BecomesSkinwalkerOnExit = true;

            // Attached dormant; TriggerNPCExitReturn switches the skinwalker and UV flags on when
            // the NPC comes out.
            if (candidate.GetComponent<Project.Skinwalker.SkinwalkerComponent>() == null)
            {
                var sk = candidate.gameObject.AddComponent<Project.Skinwalker.SkinwalkerComponent>();
                sk.SetSkinwalker(false);
                sk.SetUVTrace(false);
            }

            // Only moves the exit earlier. Example: scheduled 120, now 60, minutesUntilExit 10
            // gives min(120, 70) = 70; zero or negative becomes now + 1.
            chosen.scheduledExitShiftMinute = Mathf.Min(chosen.scheduledExitShiftMinute, nowMinute + Mathf.Max(1, minutesUntilExit));

            Debug.Log($"<color=#ff8855>[ESCAPED SKINWALKER]</color> {candidate.CardData?.EmployeeName} kılığına girdi; çıkışta kulübeye gelecek.");
            return candidate;
        }

        /// <summary>
        /// Called when an admitted NPC reaches the inside, after it has been deactivated.
        /// </summary>
        private void RegisterInsideNPCForExit(NPCController npc)
        {
            if (npc == null) return;

            TimeManager timeManager = TimeManager.Instance;
            int nowMinute = timeManager != null ? timeManager.ElapsedMinutes : 0;

            // A preset departure time takes priority over the random stay
            int scheduledExit;
            if (npc.ScheduledDepartureShiftMinute >= 0)
            {
                // A preset departure is kept but forced to at least the next minute, so a past
                // preset does not fire on the same frame.
                scheduledExit = Mathf.Max(npc.ScheduledDepartureShiftMinute, nowMinute + 1);
            }
            else
            {
                // Example: with a range of 35 to 50, the stay is anywhere from 35 to 50 minutes
                // inclusive, added to the current minute.
                int randomStayMinutes = UnityEngine.Random.Range(insideStayMinutesRange.x, insideStayMinutesRange.y + 1);
                scheduledExit = nowMinute + randomStayMinutes;
            }

            insideFacilityNPCs.Add(new InsideNPCRecord(npc, scheduledExit));

            string formattedTime = timeManager != null ? timeManager.FormatShiftMinutes(scheduledExit) : scheduledExit.ToString();
            Debug.Log($"<color=#55ffff>[CHECKPOINT EXIT QUEUE]</color> {npc.CardData?.EmployeeName} tesise giriş yaptı. Çıkış dönüşü planlandı: {formattedTime}");
        }

        /// <summary>
        /// AdmitInside is set by ExecuteAllow; ProcessPendingPassage handles both non-None values.
        /// </summary>
        private enum PendingPassage
        {
            None = 0,
            AdmitInside = 1,
            ReturnFromInside = 2
        }
    }
}
