/*
 * Keeps the player's Token balance as a scene singleton, paying rewards and taking fines when
 * checkpoint decisions, task results and neutralized threats come in. Awake claims the singleton,
 * seeds the balance and builds a chime clip in memory. Start subscribes to the other managers'
 * events, and OnDestroy removes those subscriptions. Every balance change raises OnTokensChanged
 * with the delta and the new total. Earnings and fines also set a short notification (amount,
 * reason and a four-second timer), which Update counts down and clears; Tokens are only spent when
 * a caller asks through TrySpendTokens.
 */
using System;
using UnityEngine;
using Project.Checkpoint;
using Project.NPC;
using Project.Tasks;
using Project.Skinwalker;
using Project.Creature;

namespace Project.Core
{
    [DisallowMultipleComponent]
    public class EconomyManager : MonoBehaviour
    {
        [Header("Reward Balances")]
        [Tooltip("Dogru checkpoint kararinda kazanilan Token.")]
        [SerializeField] private int decisionReward = 4;
        
        [Tooltip("Basariyla tamamlanan tesis gorevinde kazanilan Token.")]
        [SerializeField] private int taskReward = 6;
        
        [Tooltip("Notralize edilen Skinwalker / yaratik basina savunma primi.")]
        [SerializeField] private int threatBounty = 10;

        [Header("Fines")]
        [Tooltip("Yanlis checkpoint kararinda kesilen Token.")]
        [SerializeField] private int wrongDecisionFine = 5;
        
        [Tooltip("Basarisiz gorevde kesilen Token.")]
        [SerializeField] private int failedTaskFine = 4;

        [Header("Starting Economy")]
        [Tooltip("Oyuncunun baslangicta sahip olacagi Token bakiyesi.")]
        [SerializeField] private int startingBalance = 20;

        [Header("Runtime State")]
        [SerializeField] private int currentTokens;
        
        private AudioSource audioSource;
        private AudioClip tokenEarnedClip;
        /// <summary>
        /// Positive for an earning and negative for a fine, so one readout can show both; it is
        /// reset to zero when earnedNotificationTimer runs out.
        /// </summary>
        private int lastEarnedAmount = 0;
        private string lastEarnedReason = string.Empty;
        private float earnedNotificationTimer = 0f;

        public static EconomyManager Instance { get; private set; }

        public event Action<int, int> OnTokensChanged; // (delta, newTotal)

        public int CurrentTokens => currentTokens;
        /// <summary>
        /// Gated on the timer, so a UI can poll it every frame and get zero once the four-second
        /// window has passed.
        /// </summary>
        public int LastEarnedAmount => earnedNotificationTimer > 0f ? lastEarnedAmount : 0;
        public string LastEarnedReason => lastEarnedReason;
        public float EarnedNotificationTimer => earnedNotificationTimer;

        private void Awake()
        {
            // A second copy destroys its whole GameObject and returns early, so it neither
            // replaces Instance nor adds any components.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // currentTokens is serialized, so a balance set in the Inspector survives Awake; only
            // zero or less is replaced, e.g. 0 becomes 20 with the defaults.
            if (currentTokens <= 0)
            {
                currentTokens = startingBalance;
            }

            SetupAudio();

            // Müdürlük Sistemi bileşenlerini otomatik enjekte et
            if (FindFirstObjectByType<UpgradeManager>() == null) gameObject.AddComponent<UpgradeManager>();
            // Each manager is added to this GameObject only when none exists anywhere in the
            // scene, so an instance already placed in the scene takes precedence.
            if (FindFirstObjectByType<OrderManager>() == null) gameObject.AddComponent<OrderManager>();
        }

        private void SetupAudio()
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // A spatialBlend of 0.25 keeps the chime mostly two-dimensional, so it stays audible
            // wherever the listener stands relative to this object.
            audioSource.spatialBlend = 0.25f;

            tokenEarnedClip = GenerateTokenChimeClip();
        }

        private void Start()
        {
            // Binding in Start rather than Awake gives the other managers' Awake calls a chance to
            // run first; a source whose Instance is still null here is never bound and pays
            // nothing.
            BindEconomyEvents();
        }

        private void Update()
        {
            if (earnedNotificationTimer > 0f)
            {
                earnedNotificationTimer -= Time.deltaTime;
                if (earnedNotificationTimer <= 0f)
                {
                    // On expiry both the amount and the reason are cleared, so LastEarnedReason
                    // empties along with the amount.
                    lastEarnedAmount = 0;
                    lastEarnedReason = string.Empty;
                }
            }
        }

        private void OnDestroy()
        {
            UnbindEconomyEvents();
        }

        private void BindEconomyEvents()
        {
            if (CheckpointManager.Instance != null) CheckpointManager.Instance.OnDecisionEvaluated += HandleCheckpointDecision;
            if (TaskManager.Instance != null) TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            if (SkinwalkerManager.Instance != null) SkinwalkerManager.Instance.OnSkinwalkerNeutralized += HandleSkinwalkerNeutralized;
            // This event is reached through the CreatureController type rather than through an
            // instance, so it needs no null check.
            CreatureController.OnAnyCreatureNeutralized += HandleCreatureNeutralized;
        }

        private void UnbindEconomyEvents()
        {
            if (CheckpointManager.Instance != null) CheckpointManager.Instance.OnDecisionEvaluated -= HandleCheckpointDecision;
            if (TaskManager.Instance != null) TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            if (SkinwalkerManager.Instance != null) SkinwalkerManager.Instance.OnSkinwalkerNeutralized -= HandleSkinwalkerNeutralized;
            CreatureController.OnAnyCreatureNeutralized -= HandleCreatureNeutralized;
        }

        // --- RESOURCE TRANSACTIONS ---

        public void AddTokens(int amount, string reason)
        {
            // Zero or negative amounts are ignored entirely: there is no balance change,
            // notification, chime or event.
            if (amount <= 0) return;

            currentTokens += amount;
            lastEarnedAmount = amount;
            lastEarnedReason = reason;
            // Every earning restarts the four-second window, so two quick rewards show only the
            // latter amount, not their sum.
            earnedNotificationTimer = 4f;

            PlayTokenChime();
            Debug.Log($"<color=#ffff55>[ECONOMY] +{amount} TOKENS EARNED!</color> Sebep: {reason} | Toplam Bakiye: {currentTokens}");
            OnTokensChanged?.Invoke(amount, currentTokens);
        }

        public bool TrySpendTokens(int amount, string reason)
        {
            // Fails without touching the balance when the amount is zero or less or exceeds the
            // balance; e.g. with 3 Tokens, spending 5 returns false and 3 remain. Spending sets no
            // notification and plays no chime.
            if (amount <= 0 || currentTokens < amount)
            {
                Debug.LogWarning($"[ECONOMY] Yetersiz bakiye! Gerekli: {amount}, Mevcut: {currentTokens}");
                return false;
            }

            currentTokens -= amount;
            Debug.Log($"[ECONOMY] -{amount} Tokens harcandi. Sebep: {reason} | Kalan: {currentTokens}");
            OnTokensChanged?.Invoke(-amount, currentTokens);
            return true;
        }

        public void ApplyFine(int amount, string reason)
        {
            // A fine never drives the balance below zero: with 3 Tokens a fine of 5 takes 3, and
            // with 0 Tokens nothing happens and no event fires.
            int actualFine = Mathf.Min(amount, currentTokens);
            if (actualFine <= 0) return;

            currentTokens -= actualFine;
            // Stored as a negative number so the notification readout can tell fines from
            // earnings; unlike AddTokens, no chime is played.
            lastEarnedAmount = -actualFine;
            lastEarnedReason = reason;
            earnedNotificationTimer = 4f;

            Debug.Log($"[ECONOMY] -{actualFine} Tokens ceza. Sebep: {reason} | Kalan: {currentTokens}");
            OnTokensChanged?.Invoke(-actualFine, currentTokens);
        }

        // --- ACTION BINDINGS ---

        private void HandleCheckpointDecision(NPCController npc, CheckpointDecisionType decision, bool isCorrect)
        {
            if (isCorrect)
            {
                // A correct decision on an NPC already leaving the facility earns nothing, while a
                // wrong decision is fined whatever the NPC's state.
                if (npc != null && npc.IsExitingFacility) return;
                AddTokens(decisionReward, $"Checkpoint Decision ({npc.CardData?.EmployeeName})");
            }
            else
            {
                ApplyFine(wrongDecisionFine, "Wrong decision fine");
            }
        }

        private void HandleTaskResolved(TaskBase task)
        {
            if (task == null) return;

            if (task.CurrentState == TaskState.Completed)
            {
                // GeneratorTask and FeedingTask get fixed reason texts, and any other task type is
                // named by its TaskName. States other than Completed and Failed earn and cost
                // nothing.
                AddTokens(taskReward, task is GeneratorTask ? "Generator repaired" : task is FeedingTask ? "Cells fed" : $"Task completed: {task.TaskName}");
            }
            else if (task.CurrentState == TaskState.Failed)
            {
                ApplyFine(failedTaskFine, "Task failed fine");
            }
        }

        private void HandleSkinwalkerNeutralized(NPCController npc)
        {
            AddTokens(threatBounty, $"Skinwalker Neutralized ({npc.CardData?.EmployeeName})");
        }

        private void HandleCreatureNeutralized(CreatureController creature)
        {
            // Uses the same threatBounty as a Skinwalker, so both kinds of threat are worth 10
            // Tokens by default.
            AddTokens(threatBounty, $"Creature Neutralized");
        }

        public void ResetTokens()
        {
            // Sets the balance to zero rather than to startingBalance and reports a delta of 0, so
            // listeners must read the new total; the notification fields are left as they are.
            currentTokens = 0;
            OnTokensChanged?.Invoke(0, currentTokens);
        }

        // --- PROCEDURAL AUDIO ---

        private void PlayTokenChime()
        {
            if (audioSource != null && tokenEarnedClip != null)
            {
                // PlayOneShot lets overlapping rewards layer their chimes instead of cutting each
                // other off.
                audioSource.PlayOneShot(tokenEarnedClip, 0.75f);
            }
        }

        private AudioClip GenerateTokenChimeClip()
        {
            int sampleRate = 44100;
            float duration = 0.32f;
            // 44100 × 0.32 floors to 14112 mono samples.
            int sampleCount = Mathf.FloorToInt(sampleRate * duration);
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float time = (float)i / sampleRate;
                
                // Two-tone arpeggio chime (Bright musical tones)
                float frequency = time < 0.12f ? 987.77f : 1318.51f; // B5 -> E6 arpeggio
                // The mix peaks at 0.45 + 0.15 = 0.6, keeping samples well inside the −1 to 1
                // range.
                float mainTone = Mathf.Sin(2f * Mathf.PI * frequency * time) * 0.45f;
                float harmonic = Mathf.Sin(2f * Mathf.PI * (frequency * 2f) * time) * 0.15f;
                
                // Quick bright decay envelope
                float envelope = Mathf.Exp(-(time % 0.12f) * 18f);
                
                // The modulo restarts the decay every 0.12 s, at the pitch change and again at
                // 0.24 s, so the higher note is struck twice; each strike falls to about
                // exp(−2.16) ≈ 0.12 of its start before the next one.
                samples[i] = (mainTone + harmonic) * envelope;
            }

            // Built once in SetupAudio, and the same clip is reused for every chime.
            AudioClip clip = AudioClip.Create("TokenRewardChime", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
