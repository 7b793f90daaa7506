/*
 * Tracks every way a Skinwalker gets loose in the facility, and keeps the loose count and the
 * indices of breached cells. Each frame, Update runs two checks. The first is an exposure timer:
 * once the open-door conditions hold long enough, it walks the waiting checkpoint NPC inside. The
 * second is a pending return, which respawns the loose creatures at patrol points once a shift
 * minute is reached. Failed feeding and generator tasks, subscribed in Start, empty a cell through
 * EscapeFromCell, which ends the game when every cell is empty. Every creature spawned here goes
 * through SpawnCreature, so its neutralization lowers the loose count.
 */
using System.Collections.Generic;
using Project.Checkpoint;
using Project.Core;
using Project.Interaction;
using Project.NPC;
using Project.Player;
using Project.Tasks;
using Project.UI;
using UnityEngine;

namespace Project.Creature
{
    /// <summary>
    /// Sızma, hücre kaçışları, sıra pusuları ve personel ölümlerini yöneten sahne üstü tek instance.
    ///
    /// Kapı sızması: kapı açık, kontrol noktasında bekleyen bir Skinwalker var, oyuncu kulübede
    /// değil ve kontrol noktasına bakmıyorsa süre dolunca Skinwalker içeri yürür ve gizli
    /// dönüşüme başlar (CovertSkinwalker).
    ///
    /// Besleme veya jeneratör görevi başarısız olunca dolu bir hücreden Skinwalker kaçar;
    /// bütün hücreler boşalınca oyun kaybedilir. Serbest kalanlar sonraki gecelerde
    /// devriye noktalarında yeniden belirir.
    /// </summary>
    [DisallowMultipleComponent]
    public class CreatureEncounterManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; other components such as LineSkinwalker read it
        /// to reach the manager.
        /// </summary>
        public static CreatureEncounterManager Instance { get; private set; }

        [Header("Infiltration Settings")]
        [Tooltip("Guvenlik kapisi referansi.")]
        [SerializeField] private Door securityDoor;

        /// <summary>
        /// Compared with exposedTime, which drops back to zero the moment any condition lapses, so
        /// the conditions must hold without a break for the whole delay.
        /// </summary>
        [Tooltip("Sızma koşulları kesintisiz bu kadar sürerse bekleyen Skinwalker içeri girer (s).")]
        [SerializeField] private float doorOpenInfiltrationDelay = 8f;

        /// <summary>
        /// Read only by TriggerInfiltration; when it is unassigned, that method arms an ambush
        /// instead of spawning.
        /// </summary>
        [Tooltip("Takvimle tetiklenen sızmada yaratığın belirdiği nokta (kapının koridor tarafı).")]
        [SerializeField] private Transform infiltrationSpawnPoint;

        [Tooltip("Spawn edilecek yaratin prefab'i.")]
        [SerializeField] private GameObject creaturePrefab;

        /// <summary>
        /// Uses the collider's world-space bounds; when unassigned, IsPlayerInBooth is always
        /// false.
        /// </summary>
        [Tooltip("Oyuncunun 'kulübede' sayıldığı bölge. Oyuncu buradayken sızma sayacı işlemez.")]
        [SerializeField] private BoxCollider boothZone;

        [Tooltip("Sızan yaratığın ulaşmaya çalıştığı yasak alan (lab / Authority Area kapısı).")]
        [SerializeField] private Transform restrictedAreaPoint;

        /// <summary>
        /// ArmRandomAmbush claims one of these per call, and ResetForNewDay releases all of them.
        /// </summary>
        [Header("Ambush Trackers")]
        [SerializeField] private DoorAmbushTrigger[] activeAmbushTriggers;

        [Header("Loose Skinwalkers")]
        [Tooltip("Önceki gecelerden kalanların yeni gecede koridorlarda belirdiği vardiya dakikası.")]
        [SerializeField] private int looseReturnMinute = 15;

        [Header("Staff Kills")]
        [Tooltip("Bir gecede Skinwalker'ın öldürebileceği personel; her biri 1 hata.")]
        [SerializeField] private int maxStaffKillsPerNight = 2;

        [Tooltip("Koridorda öldürülen her personel için oyuncudan kesilen jeton.")]
        [SerializeField] private int staffKilledFine = 5;

        /// <summary>
        /// Found in Start; if no FirstPersonController exists it stays null, the booth check is
        /// false and patrol points stay unsorted.
        /// </summary>
        private Transform player;
        private float exposedTime;
        private int staffKillsTonight;
        /// <summary>
        /// Callers raise this count after a successful spawn, not SpawnCreature, and every
        /// decrement is clamped at zero.
        /// </summary>
        private int looseSkinwalkers;  // serbest dolaşan (kaçan, sızan, pusudaki) Skinwalker sayısı
        /// <summary>
        /// Set by RestoreThreats and ResetForNewDay, then cleared by UpdateLooseReturn, so the
        /// return runs at most once per night.
        /// </summary>
        private bool returnPending;    // serbest kalanların yeni gecede koridorlara dönmesi bekleniyor
        private FeedingTask feedingTask;
        private GeneratorTask[] generatorTasks;
        /// <summary>
        /// Indices follow the x-sorted order of SortedCells and hold no duplicates from
        /// EscapeFromCell; once their number reaches the cell count, the game is lost.
        /// </summary>
        private readonly List<int> emptyCellIndices = new List<int>();

        /// <summary>
        /// Raised only from CompleteCovertTurn, after the ambusher has been spawned.
        /// </summary>
        public event System.Action<CreatureController> OnCreatureInfiltrated;

        /// <summary>Dışarıda serbest dolaşan Skinwalker sayısı.</summary>
        public int LooseSkinwalkers => looseSkinwalkers;

        /// <summary>Kaçış yaşanmış hücrelerin (x'e göre sıralı) indeksleri.</summary>
        public IReadOnlyList<int> EmptyCellIndices => emptyCellIndices;

        public bool CanKillStaff => staffKillsTonight < maxStaffKillsPerNight;

        public bool IsPlayerInBooth => player != null && boothZone != null && boothZone.bounds.Contains(player.position);

        private void Awake()
        {
            // A second manager destroys its whole GameObject and leaves the first as Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            // The door falls back to the checkpoint's door if none is assigned in the inspector.
            if (securityDoor == null && CheckpointManager.Instance != null)
                securityDoor = CheckpointManager.Instance.SecurityDoor;

            FirstPersonController fpc = FindAnyObjectByType<FirstPersonController>();
            if (fpc != null)
                player = fpc.transform;

            if (boothZone == null)
                Debug.LogWarning("[ENCOUNTER MANAGER] Kulübe bölgesi atanmamış; oyuncu her zaman kulübe dışında sayılır.");

            // Only the first FeedingTask found is subscribed, while every GeneratorTask below is
            // subscribed.
            feedingTask = FindFirstObjectByType<FeedingTask>();
            if (feedingTask != null)
                feedingTask.OnTaskFailed += HandleFeedingFailed;

            generatorTasks = FindObjectsByType<GeneratorTask>(FindObjectsSortMode.None);
            foreach (GeneratorTask generator in generatorTasks)
                generator.OnTaskFailed += HandleGeneratorFailed;
        }

        private void OnDestroy()
        {
            // Unsubscribing here stops the tasks from calling handlers on a destroyed manager;
            // Instance is cleared only if it still points here.
            if (feedingTask != null)
                feedingTask.OnTaskFailed -= HandleFeedingFailed;

            if (generatorTasks != null)
            {
                foreach (GeneratorTask generator in generatorTasks)
                {
                    if (generator != null)
                        generator.OnTaskFailed -= HandleGeneratorFailed;
                }
            }

            if (Instance == this)
                Instance = null;
        }

        private void Update()
        {
            UpdateInfiltrationExposure();
            UpdateLooseReturn();
        }

        private void UpdateLooseReturn()
        {
            // Without a TimeManager, the return stays pending and never fires.
            if (!returnPending || TimeManager.Instance == null || TimeManager.Instance.ElapsedMinutes < looseReturnMinute)
                return;

            returnPending = false;
            List<Transform> points = PatrolPointsByDistance();
            // No increment here, because these creatures are already counted in looseSkinwalkers.
            for (int i = 0; i < looseSkinwalkers; i++)
            {
                if (points.Count == 0)
                {
                    // If there are no patrol points, nothing spawns, and returnPending is already
                    // false for this night.
                    Debug.LogWarning("[ENCOUNTER MANAGER] Devriye noktasi yok (Facility_Graybox/Anchors).");
                    return;
                }

                // Points wrap around: with 5 loose creatures and 3 points, indices run 0,1,2,0,1,
                // so the two farthest points each get two creatures.
                Transform point = points[i % points.Count];
                CreatureController creature = SpawnCreature(point.position, point.rotation);
                if (creature != null)
                    creature.StartRoaming();
            }
        }

        /// <summary>Devriye noktaları, oyuncudan en uzaktan en yakına.</summary>
        private List<Transform> PatrolPointsByDistance()
        {
            List<Transform> points = CreatureController.FindPatrolPoints();
            if (player != null)
            {
                // The comparator measures b before a, so the sort is descending: points at 30, 5
                // and 12 units end up ordered 30, 12, 5.
                points.Sort((a, b) =>
                    Vector3.Distance(b.position, player.position).CompareTo(Vector3.Distance(a.position, player.position)));
            }
            return points;
        }

        /// <summary>
        /// Returns the first creature that is neither neutralized nor infiltrating; with
        /// FindObjectsSortMode.None, which one that is has no set order.
        /// </summary>
        private static CreatureController FindLiveStalker()
        {
            foreach (CreatureController creature in FindObjectsByType<CreatureController>(FindObjectsSortMode.None))
            {
                if (!creature.IsNeutralized && creature.CurrentState != CreatureState.Infiltrating)
                    return creature;
            }

            return null;
        }

        /// <summary>
        /// Every creature spawned through here decrements the loose count on neutralization; the
        /// result is null when the prefab is missing or has no CreatureController.
        /// </summary>
        private CreatureController SpawnCreature(Vector3 position, Quaternion rotation)
        {
            if (creaturePrefab == null)
            {
                Debug.LogWarning("[ENCOUNTER MANAGER] Eksik yaratik prefab'i!");
                return null;
            }

            GameObject spawned = Instantiate(creaturePrefab, position, rotation);
            var ctrl = spawned.GetComponent<CreatureController>();
            if (ctrl != null)
            {
                ctrl.OnNeutralized += HandleLooseNeutralized;
            }
            return ctrl;
        }

        private void HandleLooseNeutralized(CreatureController creature)
        {
            // Unsubscribing first ensures each creature decrements the count at most once.
            creature.OnNeutralized -= HandleLooseNeutralized;
            looseSkinwalkers = Mathf.Max(0, looseSkinwalkers - 1);
        }

        private void HandleFeedingFailed(TaskBase task)
        {
            // The escapee is drawn from unfed cells rather than from any occupied cell.
            List<CellFeedingSlot> unfed = feedingTask.GetUnfedCells();
            if (unfed == null || unfed.Count == 0)
                return;

            EscapeFromCell(unfed[Random.Range(0, unfed.Count)], "CELL BREACH - SKINWALKER ESCAPED");
        }

        private void HandleGeneratorFailed(TaskBase task)
        {
            // If no cell is occupied, the power failure releases nothing.
            CellFeedingSlot cell = RandomOccupiedCell();
            if (cell != null)
                EscapeFromCell(cell, "POWER FAILURE - CELL LOCK RELEASED");
        }

        private static CellFeedingSlot RandomOccupiedCell()
        {
            List<CellFeedingSlot> occupied = new List<CellFeedingSlot>();
            // Because the cells are sorted by x first, the candidate list has a fixed order before
            // the random pick.
            foreach (CellFeedingSlot cell in SortedCells())
            {
                if (cell != null && !cell.IsEmpty)
                    occupied.Add(cell);
            }

            if (occupied.Count <= 0)
                return null;
            // Random.Range with ints excludes the maximum, so with 3 occupied cells it returns
            // index 0, 1 or 2.
            return occupied[Random.Range(0, occupied.Count)];
        }

        public bool TryPickCellToFree(out CellFeedingSlot cell, out Vector3 front)
        {
            // Only picks a cell and changes no state; front is Vector3.zero when the result is
            // false.
            cell = RandomOccupiedCell();
            front = cell != null ? CellFront(cell) : Vector3.zero;
            return cell != null;
        }

        public void FreeCellByCreature(CellFeedingSlot cell)
        {
            // An already-empty cell is ignored, so repeated calls cannot release it twice.
            if (cell == null || cell.IsEmpty)
                return;

            EscapeFromCell(cell, "CONTAINMENT ALARM - A CELL WAS OPENED");
        }

        /// <summary>Hücrenin önündeki doğma noktası.</summary>
        private static Vector3 CellFront(CellFeedingSlot cell)
        {
            // The offset is in world axes, so it does not turn with the cell: a cell at (4, 2, 10)
            // spawns at (4, 1.1, 8.7).
            return cell.transform.position + new Vector3(0f, -0.9f, -1.3f);
        }

        /// <summary>Kaçan yaratığı içerideki bir personelin kılığına sokar.</summary>
        public bool TryDisguiseEscapee(CreatureController creature)
        {
            if (creature == null || creature.IsNeutralized || CheckpointManager.Instance == null)
                return false;

            // The int overload of Random.Range gives a value from 3 to 10 inclusive.
            NPCController disguise = CheckpointManager.Instance.DisguiseInsideStaff(Random.Range(3, 11));
            if (disguise == null)
                return false;

            // The creature's handler is removed before it is destroyed; the disguised NPC now
            // carries its place in the loose count.
            creature.OnNeutralized -= HandleLooseNeutralized;
            Destroy(creature.gameObject);
            disguise.OnNeutralized += HandleDisguisedEscapeeEnded;
            disguise.OnLeftFacility += HandleDisguisedEscapeeEnded;
            return true;
        }

        private void HandleDisguisedEscapeeEnded(NPCController npc)
        {
            if (npc == null)
                return;

            // Both events are dropped together, so whichever fires first decrements the count
            // once.
            npc.OnNeutralized -= HandleDisguisedEscapeeEnded;
            npc.OnLeftFacility -= HandleDisguisedEscapeeEnded;
            looseSkinwalkers = Mathf.Max(0, looseSkinwalkers - 1);
        }

        private void EscapeFromCell(CellFeedingSlot cell, string notice)
        {
            // The index comes from the same x-sorted order that RestoreThreats uses, so saved
            // indices point back to the same cells.
            int cellIndex = System.Array.IndexOf(SortedCells(), cell);
            if (cellIndex >= 0 && !emptyCellIndices.Contains(cellIndex))
                emptyCellIndices.Add(cellIndex);
            cell.MarkEscaped();

            CreatureController creature = SpawnCreature(CellFront(cell), Quaternion.Euler(0f, 180f, 0f));
            if (creature == null)
                return;

            // The count rises only after a creature actually spawns, though the cell has already
            // been marked escaped above.
            looseSkinwalkers++;
            creature.SetEscapee(true);
            PlayerHUD.Instance?.ShowNotice(notice);
            int cellCount = SortedCells().Length;
            // The cellCount > 0 guard stops a scene with no cells from ending the game; with 4
            // cells, the fourth distinct breach triggers the ending.
            if (cellCount > 0 && emptyCellIndices.Count >= cellCount)
            {
                Debug.LogWarning("<color=#ff2222><b>[CELL BREACH] Butun hucreler bos. Oyun kaybedildi.</b></color>");
                Campaign.CampaignManager.Instance?.TriggerEnding(Campaign.CampaignEndingType.SecurityBreach, "Every containment cell has been breached. All Skinwalkers are loose.");
            }
            Debug.LogWarning(string.Format("<color=#ff2222><b>[CELL BREACH] {0} aç kaldı, Skinwalker kaçtı. Serbest: {1}</b></color>", cell.name, looseSkinwalkers));
        }

        /// <summary>Sahnedeki hücreler, x konumuna göre sıralı.</summary>
        private static CellFeedingSlot[] SortedCells()
        {
            CellFeedingSlot[] cells = FindObjectsByType<CellFeedingSlot>(FindObjectsSortMode.None);
            // Cells are sorted by world x so that indices stay stable between runs while the cells
            // stay in place.
            System.Array.Sort(cells, (a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
            return cells;
        }

        /// <summary>İçeri alınan Skinwalker gizli dönüşüme başlar.</summary>
        public void TurnAdmittedSkinwalker(NPCController npc, bool infiltratedThroughOpenDoor)
        {
            if (npc == null)
                return;

            // Counted here at admission; CompleteCovertTurn or HandleCovertEnded later undo this
            // if the creature never takes the field.
            looseSkinwalkers++;
            CovertSkinwalker covert = npc.GetComponent<CovertSkinwalker>();
            // An existing CovertSkinwalker is reused rather than adding a second one.
            if (covert == null)
                covert = npc.gameObject.AddComponent<CovertSkinwalker>();
            covert.Begin(this);
        }

        /// <summary>Gizli dönüşüm tamamlandıktan sonra katil bekleyen NPC'den aktive edilir.</summary>
        public void CompleteCovertTurn(NPCController npc)
        {
            if (npc == null) return;

            Vector3 pos = npc.transform.position;
            Quaternion rot = npc.transform.rotation;
            Destroy(npc.gameObject);

            // The creature takes the NPC's last position and facing, which are captured above
            // before the NPC is destroyed.
            CreatureController creature = SpawnCreature(pos, rot);
            if (creature == null)
            {
                // Undoes the increment made in TurnAdmittedSkinwalker, because no creature came
                // out of the turn.
                looseSkinwalkers = Mathf.Max(0, looseSkinwalkers - 1);
                return;
            }

            creature.SetAmbusher(true);
            Transform ambush = NearestAmbushPoint(pos);
            if (ambush != null)
                creature.GoLurkAt(ambush);
            else
                creature.StartRoaming();
            OnCreatureInfiltrated?.Invoke(creature);
            Debug.Log("<color=#ff8855>[COVERT SKINWALKER]</color> Gozden uzakta kiligini atti, pusuya yatiyor: " + (ambush != null ? ambush.name : "devriye"));
        }

        /// <summary>Sıradaki Skinwalker önündekini öldürüp tesise girer.</summary>
        public void LineAmbush(NPCController skinwalker, NPCController victim)
        {
            if (skinwalker == null)
                return;

            CheckpointManager checkpoint = CheckpointManager.Instance;
            // The Skinwalker leaves the line before its object is destroyed.
            if (checkpoint != null)
                checkpoint.RemoveFromLine(skinwalker);

            Vector3 position = skinwalker.transform.position;
            Vector3 direction = victim != null ? victim.transform.position - position : skinwalker.transform.forward;
            // The facing is flattened so the creature turns only around the vertical axis.
            direction.y = 0f;
            // LookRotation cannot use a near-zero vector, as happens when the victim stands on the
            // same spot, so the old rotation is kept.
            Quaternion rotation = direction.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(direction.normalized)
                : skinwalker.transform.rotation;
            Destroy(skinwalker.gameObject);

            CreatureController creature = SpawnCreature(position, rotation);
            if (creature == null)
                return;

            looseSkinwalkers++;
            creature.SetAmbusher(true);
            if (victim != null)
            {
                // The strike plays even when HandleStaffKilled returns early because the night's
                // kill cap is reached.
                creature.PlayStrike(victim.transform.position);
                HandleStaffKilled(victim, direction);
            }

            // A locked or already-open door is left as it is.
            if (securityDoor != null && !securityDoor.IsOpen && !securityDoor.IsLocked)
                securityDoor.SetDoorState(true);

            // The checkpoint's inside waypoint is the destination here, not restrictedAreaPoint.
            InfiltrateOrRoam(creature, checkpoint != null ? checkpoint.InsideWaypoint : null);

            Debug.LogWarning("<color=#ff2222><b>[LINE AMBUSH] Siradaki Skinwalker onundekini oldurup tesise girdi.</b></color>");
        }

        public CreatureController DebugSpawn(Vector3 position, DebugSpawnKind kind)
        {
            CreatureController creature = SpawnCreature(position, Quaternion.identity);
            if (creature == null)
                return null;

            // Debug spawns count as loose, so neutralizing one lowers the count again.
            looseSkinwalkers++;
            switch (kind)
            {
                case DebugSpawnKind.Ambusher:
                    creature.SetAmbusher(true);
                    Transform ambush = NearestAmbushPoint(position);
                    if (ambush != null)
                        creature.GoLurkAt(ambush);
                    else
                        creature.StartRoaming();
                    break;

                case DebugSpawnKind.Escapee:
                    creature.SetEscapee(true);
                    break;

                default:
                    creature.StartRoaming();
                    break;
            }
            return creature;
        }

        public bool DebugReleaseCell()
        {
            CellFeedingSlot cell = RandomOccupiedCell();
            if (cell == null)
                return false;

            EscapeFromCell(cell, "DEBUG - CELL OPENED");
            return true;
        }

        public void HandleCovertEnded()
        {
            // Clamped like every other decrement, so extra calls cannot push the count below zero.
            looseSkinwalkers = Mathf.Max(0, looseSkinwalkers - 1);
        }

        /// <summary>"Ambush_" ile başlayan en yakın devriye noktası.</summary>
        private static Transform NearestAmbushPoint(Vector3 position)
        {
            Transform nearest = null;
            float nearestDistance = float.MaxValue;
            foreach (Transform point in CreatureController.FindPatrolPoints())
            {
                // Only patrol points whose names start with "Ambush_" qualify; if none exist, the
                // result is null and callers fall back to roaming.
                if (point == null || !point.name.StartsWith("Ambush_"))
                    continue;

                float distance = Vector3.Distance(point.position, position);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = point;
                }
            }
            return nearest;
        }

        /// <summary>Kayıttan serbest Skinwalker sayısını ve boş hücreleri geri yükler.</summary>
        public void RestoreThreats(int loose, IEnumerable<int> emptyCells)
        {
            // A negative saved count becomes zero, and the return is armed only when creatures are
            // loose.
            looseSkinwalkers = Mathf.Max(0, loose);
            returnPending = looseSkinwalkers > 0;
            emptyCellIndices.Clear();
            if (emptyCells == null)
                return;

            CellFeedingSlot[] cells = SortedCells();
            foreach (int index in emptyCells)
            {
                // Indices outside the current cell array are skipped, so a save made with more
                // cells cannot go out of range.
                if (index >= 0 && index < cells.Length)
                {
                    emptyCellIndices.Add(index);
                    // Restored cells are marked escaped again, so their emptiness carries over
                    // with the saved count.
                    cells[index].MarkEscaped();
                }
            }
        }

        public void HandleStaffKilled(NPCController npc, Vector3 hitDirection)
        {
            if (npc == null || !CanKillStaff)
                return;

            staffKillsTonight++;
            // The name is read before the NPC is killed, for use in the error and fine messages.
            string employeeName = npc.CardData?.EmployeeName;
            // The hit point sits 0.4 units above the NPC's origin.
            npc.SetHitDirection(hitDirection, npc.transform.position + Vector3.up * 0.4f);
            if (CheckpointManager.Instance != null)
                CheckpointManager.Instance.HandleNPCKilledByCreature(npc);
            else
                npc.Neutralize();

            PlayerHUD.Instance?.ShowNotice("STAFF KILLED IN THE FACILITY");
            ErrorManager.Instance?.AddError(1, "Staff killed by a Skinwalker: " + employeeName);
            EconomyManager.Instance?.ApplyFine(staffKilledFine, "Staff killed: " + employeeName);
        }

        private void UpdateInfiltrationExposure()
        {
            // Every condition must hold at once: the door is open, a Skinwalker is waiting at the
            // checkpoint, the player is outside the booth, and the player is not watching.
            bool exposed = securityDoor != null && securityDoor.IsOpen &&
                           CheckpointManager.Instance != null &&
                           CheckpointManager.Instance.IsSkinwalkerWaitingAtCheckpoint &&
                           !IsPlayerInBooth && !IsPlayerWatchingCheckpoint();
            exposedTime = exposed ? exposedTime + Time.deltaTime : 0f;
            if (exposedTime >= doorOpenInfiltrationDelay)
            {
                // The timer is reset before the infiltration, so a second one needs a further full
                // delay.
                exposedTime = 0f;
                InfiltrateWaitingSkinwalker();
            }
        }

        private bool IsPlayerWatchingCheckpoint()
        {
            NPCController current = CheckpointManager.Instance != null ? CheckpointManager.Instance.CurrentNPC : null;
            if (current == null)
                return false;

            // The player counts as watching when the current checkpoint NPC is visible within 25
            // units, or while the UV scanner is on within 12 units of it.
            if (PlayerSight.CanSee(current.transform, 25f))
                return true;

            PlayerUVScanner scanner = player != null ? player.GetComponentInChildren<PlayerUVScanner>() : null;
            return scanner != null && scanner.IsScanning &&
                   Vector3.Distance(player.position, current.transform.position) < 12f;
        }

        private void InfiltrateWaitingSkinwalker()
        {
            if (CheckpointManager.Instance == null) return;

            NPCController npc = CheckpointManager.Instance.ReleaseCurrentNPCForInfiltration();
            if (npc == null) return;

            Debug.LogWarning("<color=#ff2222><b>[SECURITY BREACH] Kapi acik birakildi! Skinwalker '" + npc.CardData?.EmployeeName + "' kiliginda tesise sizdi.</b></color>");

            // TurnAdmittedSkinwalker is passed as the callback and starts the covert turn.
            CheckpointManager.Instance.WalkNPCInside(npc, () => TurnAdmittedSkinwalker(npc, true));
        }

        public void TriggerInfiltration()
        {
            // While a live creature is already loose, or no spawn point is set, no new creature is
            // spawned and a live one is sent to an ambush instead.
            if (FindLiveStalker() != null || infiltrationSpawnPoint == null)
            {
                ArmRandomAmbush();
                return;
            }

            CreatureController creature = SpawnCreature(infiltrationSpawnPoint.position, infiltrationSpawnPoint.rotation);
            if (creature == null)
                return;

            looseSkinwalkers++;
            // Goes to restrictedAreaPoint, or roams if that point is unassigned.
            InfiltrateOrRoam(creature, restrictedAreaPoint);
        }

        // The creature heads for the restricted area and reports reaching it; without one it roams.
        private void InfiltrateOrRoam(CreatureController creature, Transform restrictedArea)
        {
            if (restrictedArea != null)
            {
                creature.OnReachedRestrictedArea += HandleCreatureReachedRestrictedArea;
                creature.BeginInfiltration(restrictedArea);
            }
            else
                creature.StartRoaming();
        }

        private void HandleCreatureReachedRestrictedArea(CreatureController creature)
        {
            // Unsubscribing means each creature adds at most one restricted-area error.
            creature.OnReachedRestrictedArea -= HandleCreatureReachedRestrictedArea;
            ErrorManager.Instance?.AddError(1, "Skinwalker infiltrated and reached the restricted area");
        }

        /// <summary>Canlı bir yaratığı rastgele, henüz kullanılmamış bir pusu noktasına gönderir.</summary>
        public void ArmRandomAmbush()
        {
            CreatureController stalker = FindLiveStalker();
            if (stalker == null || activeAmbushTriggers == null || activeAmbushTriggers.Length == 0)
                return;

            // The scan starts at a random index and wraps; with 4 triggers and start 2, it checks
            // 2, 3, 0, 1 and claims the first free one.
            int start = Random.Range(0, activeAmbushTriggers.Length);
            for (int i = 0; i < activeAmbushTriggers.Length; i++)
            {
                DoorAmbushTrigger trigger = activeAmbushTriggers[(start + i) % activeAmbushTriggers.Length];
                if (trigger == null || trigger.HasTriggered || trigger.AmbushPoint == null)
                    continue;

                trigger.MarkClaimed();
                stalker.GoLurkAt(trigger.AmbushPoint);
                return;
            }
        }

        public void DebugTriggerDirectAmbush()
        {
            ArmRandomAmbush();
        }

        public void ResetForNewDay()
        {
            // The loose count and the empty cells carry over to the new day; the return is
            // re-armed only if creatures remain loose.
            exposedTime = 0f;
            staffKillsTonight = 0;
            returnPending = looseSkinwalkers > 0;
            if (activeAmbushTriggers == null)
                return;

            foreach (DoorAmbushTrigger trigger in activeAmbushTriggers)
            {
                if (trigger != null)
                    trigger.ResetTrigger();
            }
        }

        public enum DebugSpawnKind
        {
            Roamer = 0,
            Ambusher = 1,
            Escapee = 2,
        }
    }
}
