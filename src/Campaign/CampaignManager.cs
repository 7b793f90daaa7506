using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Project.Core;
using Project.Player;
using Project.Skinwalker;
using Project.Tasks;
using Project.Scientist;
using Project.UI;

namespace Project.Campaign
{
    /// <summary>
    /// Kampanya sonu tipleri.
    /// </summary>
    public enum CampaignEndingType
    {
        /// <summary>
        /// Terfi / Tam Yetkili Gozcu (En fazla bir hata, en az bir skinwalker engellendi).
        /// </summary>
        ExemplaryPromotion,
        /// <summary>
        /// Kosullu Stajyer / Deneme Suresi (Birkac hata, skinwalker sizmasi yok).
        /// </summary>
        ConditionalProbation,
        /// <summary>
        /// Guvenlik ihlali (Hata siniri doldu veya bir skinwalker iceri alindi).
        /// </summary>
        SecurityBreach,
        /// <summary>
        /// Canavar tarafindan oldurulme.
        /// </summary>
        KilledInAction
    }

    /// <summary>
    /// Guard Duty oyununun Vertical Slice kampanyasini, gorev zincirini,
    /// hata sinirlarini (Terminated) ve kampanya sonlarini (Termination,
    /// Conditional Probation, Exemplary) yoneten merkezi sistemin API'leri.
    ///
    /// Sorumluluk ayrimi:
    /// - DayManager: vardiya akisini ve saat/gunu yonetir.
    /// - GameManager: oyun durum makinesini (Initializing/ShiftActive/GameOver) yonetir.
    /// - CampaignManager: gunler uzerinden SONU olusturan terfi/kosullu/ihlal
    ///   asamalarini, telemetriyi ve kampanya restart zincirini yonetir.
    /// </summary>
    [DisallowMultipleComponent]
    public class CampaignManager : MonoBehaviour
    {
        // Singleton pattern
        public static CampaignManager Instance { get; private set; }

        /// <summary>
        /// Compared with the day number in HandleShiftEnded. A value of 1 or less makes the first
        /// ended shift the final one.
        /// </summary>
        [Header("Campaign Slice Configuration")]
        [Tooltip("Vertical slice icin tamamlanacak toplam vardiya sayisi (GDD Standardi: 3 gun).")]
        [SerializeField] private int maxCampaignDays = 3;

        [Tooltip("Otomatik olarak CampaignEndingUI bilesenini sahneye ekler.")]
        [SerializeField] private bool autoEnsureEndingUI = true;

        [Header("Campaign Telemetry Stats")]
        [SerializeField] private int shiftsCompleted = 0;
        [SerializeField] private int totalPersonnelProcessed = 0;
        [SerializeField] private int totalCorrectDecisions = 0;
        [SerializeField] private int totalWrongDecisions = 0;
        [SerializeField] private int totalSkinwalkersStopped = 0;
        [SerializeField] private int totalSkinwalkersAdmitted = 0;
        [SerializeField] private int totalTasksCompleted = 0;
        [SerializeField] private int totalTasksFailed = 0;
        [SerializeField] private int memoryContradictionsIdentified = 0;

        private DayManager dayManager;
        private PlayerHealth playerHealth;

        /// <summary>
        /// Kampanyanin toplam gun sayisi.
        /// </summary>
        public int MaxCampaignDays => maxCampaignDays;

        /// <summary>
        /// Tamamlanan toplam vardiya sayisi.
        /// </summary>
        public int ShiftsCompleted => shiftsCompleted;

        /// <summary>
        /// Islenen toplam personel sayisi.
        /// </summary>
        public int TotalPersonnelProcessed => totalPersonnelProcessed;

        /// <summary>
        /// Dogru verilen toplam karar sayisi.
        /// </summary>
        public int TotalCorrectDecisions => totalCorrectDecisions;

        /// <summary>
        /// Yanlis verilen toplam karar sayisi.
        /// </summary>
        public int TotalWrongDecisions => totalWrongDecisions;

        /// <summary>
        /// Engellenen toplam skinwalker sayisi.
        /// </summary>
        public int TotalSkinwalkersStopped => totalSkinwalkersStopped;

        /// <summary>
        /// Iceri izin verilen (infiltrate) toplam skinwalker sayisi.
        /// </summary>
        public int TotalSkinwalkersAdmitted => totalSkinwalkersAdmitted;

        /// <summary>
        /// Tamamlanan toplam gorev sayisi.
        /// </summary>
        public int TotalTasksCompleted => totalTasksCompleted;

        /// <summary>
        /// Basarisiz olan toplam gorev sayisi.
        /// </summary>
        public int TotalTasksFailed => totalTasksFailed;

        /// <summary>
        /// Bulunan toplam bilimsel hafiza celiskisi sayisi.
        /// </summary>
        public int MemoryContradictionsIdentified => memoryContradictionsIdentified;

        /// <summary>
        /// Kampanya sona erdiginde tetiklenen olay.
        /// </summary>
        public event Action<CampaignEndingType> OnCampaignEnded;

        /// <summary>
        /// Awake only sets up the singleton and the UI components. Lookups and event subscriptions
        /// wait for Start.
        /// </summary>
        private void Awake()
        {
            // A duplicate destroys its whole GameObject, not just this component. It returns
            // before adding any UI components.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Sahnede CampaignEndingUI yoksa otomatik ekle
            if (autoEnsureEndingUI && FindFirstObjectByType<CampaignEndingUI>() == null)
            {
                // Added to this GameObject, so the ending UI shares this object's lifetime.
                gameObject.AddComponent<CampaignEndingUI>();
            }

            // Sahnede ShiftReportUI yoksa otomatik ekle (kullanici hicbir sey kurmak zorunda kalmasin)
            if (FindFirstObjectByType<ShiftReportUI>() == null)
            {
                // Unlike the ending UI, this ignores autoEnsureEndingUI. Because of this, the
                // direct final evaluation in HandleShiftEnded runs only while no
                // ShiftReportUI.Instance exists.
                gameObject.AddComponent<ShiftReportUI>();
            }
        }

        /// <summary>
        /// Unity runs every Awake before any Start, so the other managers' Instance properties are
        /// already assigned here.
        /// </summary>
        private void Start()
        {
            dayManager = FindFirstObjectByType<DayManager>();
            playerHealth = FindFirstObjectByType<PlayerHealth>();
            // Subscribing is tried once. A manager whose Instance is null at this point is never
            // listened to.
            BindEvents();
        }

        private void OnDestroy()
        {
            // Unsubscribes so that publishers which outlive this component stop calling into it.
            UnbindEvents();
        }

        private void BindEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftEnded += HandleShiftEnded;
            }

            if (Checkpoint.CheckpointManager.Instance != null)
            {
                Checkpoint.CheckpointManager.Instance.OnDecisionEvaluated += HandleDecisionEvaluated;
            }

            if (SkinwalkerManager.Instance != null)
            {
                SkinwalkerManager.Instance.OnSkinwalkerNeutralized += HandleSkinwalkerNeutralized;
                SkinwalkerManager.Instance.OnSkinwalkerDismissed += HandleSkinwalkerDismissed;
                SkinwalkerManager.Instance.OnSkinwalkerInfiltrated += HandleSkinwalkerInfiltrated;
            }

            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            }

            if (ScientistSystem.Instance != null)
            {
                ScientistSystem.Instance.OnConsistencyEvaluated += HandleConsistencyEvaluated;
            }

            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnMaxErrorsReached += HandleMaxErrorsReached;
            }

            if (playerHealth != null)
            {
                playerHealth.OnPlayerDied += HandlePlayerDied;
            }
        }

        private void UnbindEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftEnded -= HandleShiftEnded;
            }

            if (Checkpoint.CheckpointManager.Instance != null)
            {
                Checkpoint.CheckpointManager.Instance.OnDecisionEvaluated -= HandleDecisionEvaluated;
            }

            if (SkinwalkerManager.Instance != null)
            {
                SkinwalkerManager.Instance.OnSkinwalkerNeutralized -= HandleSkinwalkerNeutralized;
                SkinwalkerManager.Instance.OnSkinwalkerDismissed -= HandleSkinwalkerDismissed;
                SkinwalkerManager.Instance.OnSkinwalkerInfiltrated -= HandleSkinwalkerInfiltrated;
            }

            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            }

            if (ScientistSystem.Instance != null)
            {
                ScientistSystem.Instance.OnConsistencyEvaluated -= HandleConsistencyEvaluated;
            }

            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnMaxErrorsReached -= HandleMaxErrorsReached;
            }

            if (playerHealth != null)
            {
                playerHealth.OnPlayerDied -= HandlePlayerDied;
            }
        }

        private void HandleDecisionEvaluated(Project.NPC.NPCController npc, Checkpoint.CheckpointDecisionType decision, bool isCorrect)
        {
            // Every evaluated decision counts once, so processed always equals correct plus wrong.
            totalPersonnelProcessed++;
            if (isCorrect)
            {
                totalCorrectDecisions++;
            }
            else
            {
                totalWrongDecisions++;
            }
        }

        private void HandleSkinwalkerNeutralized(Project.NPC.NPCController npc)
        {
            // Neutralized and dismissed both count as stopped, and both feed the
            // ExemplaryPromotion check.
            totalSkinwalkersStopped++;
        }

        private void HandleSkinwalkerDismissed(Project.NPC.NPCController npc)
        {
            totalSkinwalkersStopped++;
        }

        private void HandleSkinwalkerInfiltrated(Project.NPC.NPCController npc)
        {
            totalSkinwalkersAdmitted++;
        }

        private void HandleTaskResolved(TaskBase task)
        {
            if (task == null) return;
            
            // Only final states are counted. Inactive and Active resolutions leave both totals
            // unchanged.
            if (task.CurrentState == TaskState.Completed)
            {
                totalTasksCompleted++;
            }
            else if (task.CurrentState == TaskState.Failed)
            {
                totalTasksFailed++;
            }
        }

        private void HandleConsistencyEvaluated(string employeeId, string questionId, bool isConsistent)
        {
            // Only inconsistent answers are counted. Consistent ones are ignored.
            if (!isConsistent)
            {
                memoryContradictionsIdentified++;
                Debug.Log($"<color=#55ffff>[CAMPAIGN] Bilim insani hafiza celiskisi tespit edildi! ({employeeId})</color>");
            }
        }

        private void HandleShiftEnded(int day)
        {
            // Max keeps the count from moving backwards. A late end for day 2 after day 3 leaves
            // it at 3.
            shiftsCompleted = Mathf.Max(shiftsCompleted, day);

            // Son gunde rapor ekrani yoksa kampanya sonu hemen degerlendirilir.
            if (day >= maxCampaignDays && ShiftReportUI.Instance == null)
            {
                EvaluateFinalCampaignEnding();
            }
        }

        private void HandleMaxErrorsReached()
        {
            // Ends the campaign at once, without waiting for the final day.
            TriggerEnding(CampaignEndingType.SecurityBreach, "Maximum security violation limit reached.");
        }

        private void HandlePlayerDied()
        {
            // Death ends the run immediately, whatever the day or the other counters.
            TriggerEnding(CampaignEndingType.KilledInAction, "You were killed by an entity in a doorway or corridor.");
        }

        // --- Son Gun ve Kampanya Karar Mekanizmasi ---
        
        /// <summary>
        /// Kampanyanin son gunu (maxCampaignDays) bittiginde cagirilir.
        /// Oyuncunun savunma ve dogruluk verilerine gore kampanya basari/basarisizlik
        /// skenaryosunu degerlendirir.
        /// </summary>
        public void EvaluateFinalCampaignEnding()
        {
            // Without an ErrorManager, errors read as 0 and the cap as 3. Breach can then only
            // come from an admitted skinwalker.
            int currentErrors = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;
            int maxErrors = ErrorManager.Instance != null ? ErrorManager.Instance.MaxErrorCapacity : 3;

            // 1. Bir skinwalker iceri izin verildiyse (infiltrate) veya hata siniri doldu:
            //    Security Breach
            if (totalSkinwalkersAdmitted > 0 || currentErrors >= maxErrors)
            {
                TriggerEnding(CampaignEndingType.SecurityBreach);
                return;
            }

            // 2. En fazla bir hata ve yanlis karar, en az bir engellenen skinwalker: Exemplary Promotion
            if (currentErrors <= 1 && totalWrongDecisions <= 1 && totalSkinwalkersStopped >= 1)
            {
                TriggerEnding(CampaignEndingType.ExemplaryPromotion);
            }
            // 3. Hatalar var ama sizma olmadi: Conditional Probation
            else
            {
                TriggerEnding(CampaignEndingType.ConditionalProbation);
            }
        }

        /// <summary>
        /// Verilen kampanya sonu senaryosunu GameManager'a bildirip oyunu duraklatarak UI tetikler.
        /// </summary>
        public void TriggerEnding(CampaignEndingType endingType, string reason = "")
        {
            // The visible ending UI is the only duplicate guard, so the first ending shown wins. A
            // later death or error limit is ignored.
            if (CampaignEndingUI.Instance != null && CampaignEndingUI.Instance.IsEndingVisible)
            {
                return;
            }

            if (GameManager.Instance != null)
            {
                // The game state switches to GameOver before listeners and the UI are told.
                GameManager.Instance.TriggerGameOver($"Campaign ending: {endingType}");
            }

            Debug.Log($"<color=#ffff55><b>[CAMPAIGN ENDING] Kampanya Sonu Tetiklendi: {endingType}</b></color>");
            
            // Subscribers hear about the ending before the ending screen is shown.
            OnCampaignEnded?.Invoke(endingType);

            if (CampaignEndingUI.Instance != null)
            {
                CampaignEndingUI.Instance.ShowEnding(endingType, reason);
            }
        }

        /// <summary>
        /// Kampanya genel dereceli profilini (Grade) string olarak dondurur.
        /// </summary>
        public string CalculateCampaignGrade()
        {
            // Grades are checked top-down and the first match wins. For example, 1 error and 0
            // wrong decisions gives A, 2 errors gives B, and 3 errors below the limit gives C.
            int currentErrors = ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0;

            // F uses HasReachedMaxErrors rather than comparing with a cap, unlike
            // EvaluateFinalCampaignEnding.
            if (totalSkinwalkersAdmitted > 0 || (ErrorManager.Instance != null && ErrorManager.Instance.HasReachedMaxErrors))
            {
                return "F (TERMINATED)";
            }
            // S also requires no failed tasks. A tasks failure drops a perfect run to A.
            if (currentErrors == 0 && totalWrongDecisions == 0 && totalTasksFailed == 0)
            {
                return "S (EXEMPLARY)";
            }
            if (currentErrors <= 1 && totalWrongDecisions <= 1)
            {
                return "A (COMMENDED)";
            }
            if (currentErrors <= 2)
            {
                return "B (ADEQUATE)";
            }
            return "C (PROBATIONARY)";
        }

        /// <summary>
        /// Kampanyayi ve tum dinamik run verilerini sifirlayip sahneyi yeniden baslatir.
        /// </summary>
        public void RestartCampaign()
        {
            // 1. Kampanya telemetri sayaclarini sifirla
            shiftsCompleted = 0;
            totalPersonnelProcessed = 0;
            totalCorrectDecisions = 0;
            totalWrongDecisions = 0;
            totalSkinwalkersStopped = 0;
            totalSkinwalkersAdmitted = 0;
            totalTasksCompleted = 0;
            totalTasksFailed = 0;
            memoryContradictionsIdentified = 0;

            // 2. Hata ve ekonomi sistemlerini sifirla
            if (ErrorManager.Instance != null)
            {
                // Resets run before the scene reload so that the reloaded scene starts from
                // cleared error and token state.
                ErrorManager.Instance.ResetErrors();
            }

            if (EconomyManager.Instance != null)
            {
                EconomyManager.Instance.ResetTokens();
            }

            // 3. Yeni plan ve run olustur
            ShiftPlanGenerator.NewRun();
            
            // 4. Sahneyi yeniden yukle
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
}
