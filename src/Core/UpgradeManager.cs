/*
 * A singleton holding a table of tiered upgrades that are bought with tokens through
 * EconomyManager. Each tier's effect is pushed into the player controller, inventory, error,
 * health and item systems. Awake rebuilds the table in code and synthesizes a purchase chime.
 * Start caches baseline walk speed, sprint time and slot count, then reapplies every purchased
 * tier, and does so again on each shift start. Effects are set from those baselines or from
 * tier-only formulas, so reapplying sets values rather than stacking them. TryPurchase checks the
 * key, the max tier and the funds before it changes any tier, then applies the effect and raises
 * OnUpgradePurchased.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Project.Player;
using Project.Inventory;

namespace Project.Core
{
    // ============================================================
    // UPGRADE MANAGER: THE RETRO-INDUSTRIAL REINFORCEMENTS ARSENAL
    // ============================================================

    [DisallowMultipleComponent]
    public class UpgradeManager : MonoBehaviour
    {
        // KEYS — public constants so HUDManager and others reference safely.
        public const string UPGRADE_BOOTS      = "PatrolBoots";
        public const string UPGRADE_RIG        = "InventoryRig";
        public const string UPGRADE_UV         = "UVAmplifier";
        public const string UPGRADE_LICENSE    = "SecurityLicense";
        public const string UPGRADE_ARMOR      = "BodyArmor";
        public const string UPGRADE_MAGAZINE   = "ExtendedMagazine";
        public const string UPGRADE_STOCK      = "ReinforcedShotgun";
        public const string UPGRADE_BATTERY    = "UVBattery";
        public const string UPGRADE_TOOLBELT   = "RepairTraining";
        public const string UPGRADE_COURIER    = "ExpressCourier";
        public const string UPGRADE_SUPPLIER   = "SupplierContract";
        public const string UPGRADE_STAMINA    = "CardioTraining";

        /// <summary>
        /// Cost grows linearly with tier. Patrol Boots (base 40, step 25) costs 40, then 65, then
        /// 90, and IsMaxed turns true at tier 3. A repeatable entry always costs baseCost and never
        /// maxes.
        /// </summary>
        [Serializable]
        public class UpgradeData
        {
            public string key;
            public string displayName;
            public string description;
            public int maxTier = 3;
            public int currentTier = 0;
            public int baseCost = 50;
            public int costMultiplier = 25;
            public bool isRepeatable = false; // repeatable upgrades skip max-tier gating

            public int CurrentCost => isRepeatable ? baseCost : baseCost + (currentTier * costMultiplier);
            public bool IsMaxed => !isRepeatable && currentTier >= maxTier;
        }

        [Header("Upgrade Definitions")]
        [SerializeField] private List<UpgradeData> upgrades = new List<UpgradeData>();
        /// <summary>
        /// Set in Awake by the first instance; later duplicates destroy themselves.
        /// </summary>
        public static UpgradeManager Instance { get; private set; }

        private AudioSource audioSource;
        private AudioClip purchaseChimeClip;
        /// <summary>
        /// Carries the upgrade key and its new tier; raised by both TryPurchase and DebugSetTier.
        /// </summary>
        public event Action<string, int> OnUpgradePurchased;

        // Cached base settings so multipliers stack cleanly from a known floor.
        private float basePlayerWalkSpeed = 4.5f;
        private float basePlayerSprintSeconds = 4.5f;
        /// <summary>
        /// -1 means the slot count has not been captured yet; the Duty Belt case captures it
        /// lazily.
        /// </summary>
        private int baseInventorySlots = -1;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // Returning before Instance is assigned leaves the existing manager and its tiers
                // untouched.
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Clears the list first, so any entries set in the Inspector are replaced by the code
            // definitions.
            InitializeDefaultUpgrades();
            SetupAudio();
        }

        private void Start()
        {
            // New-day reset: re-apply perks when a fresh shift begins.
            if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
            {
                // Subscribes only if GameManager and DayManager already exist at Start; there is
                // no later retry.
                GameManager.Instance.DayManager.OnShiftStarted += HandleShiftStarted;
            }

            // Cache baselines for upgrades that scale off a base value.
            FirstPersonController player = UnityEngine.Object.FindFirstObjectByType<FirstPersonController>();
            if (player != null)
            {
                // Whatever values the player has at Start become the floor, so any change applied
                // earlier would be baked into the baseline.
                basePlayerWalkSpeed = player.WalkSpeed;
                basePlayerSprintSeconds = player.SprintSeconds;
            }

            if (InventoryManager.Instance != null)
            {
                baseInventorySlots = InventoryManager.Instance.MaxSlots;
            }

            // Re-apply already-purchased tiers in case of resets/loads.
            ApplyAllActiveUpgrades();
        }

        private void OnDestroy()
        {
            if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
            {
                // Unsubscribes so DayManager keeps no handler pointing at a destroyed manager.
                GameManager.Instance.DayManager.OnShiftStarted -= HandleShiftStarted;
            }
        }

        // ----------------------------------------------------------
        // AUDIO SETUP — tactile purchase chime
        // ----------------------------------------------------------
        private void SetupAudio()
        {
            // Reuses an AudioSource already on the object, if there is one.
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            // Mostly 2D, so the chime sounds nearly the same wherever the listener stands.
            audioSource.spatialBlend = 0.2f;

            // Synthesized, clipping-safe purchase chime (two-note ascending dyad).
            purchaseChimeClip = GeneratePurchaseChimeClip();
        }

        // ----------------------------------------------------------
        // DEFINE CORE UPGRADES
        // ----------------------------------------------------------
        private void InitializeDefaultUpgrades()
        {
            upgrades.Clear();

            // 1. Patrol Boots
            Define(UPGRADE_BOOTS, "Patrol Boots", "+15% movement speed.", maxTier: 3, baseCost: 40, costStep: 25);

            // 2. Cardio Training (sprint longer)
            Define(UPGRADE_STAMINA, "Cardio Training", "Sprint longer: 4.5 s > 6 > 7.5 > 9 s.", maxTier: 3, baseCost: 30, costStep: 20);

            // 3. Kevlar Vest
            Define(UPGRADE_ARMOR, "Kevlar Vest", "-15% damage taken.", maxTier: 3, baseCost: 45, costStep: 30);

            // 4. Duty Belt
            Define(UPGRADE_RIG, "Duty Belt", "+1 inventory slot.", maxTier: 2, baseCost: 35, costStep: 30);

            // 5. Union Contract — +1 error capacity per tier.
            Define(UPGRADE_LICENSE, "Union Contract", "+1 error light before dismissal (up to 6).", maxTier: 3, baseCost: 100, costStep: 50);

            // 6. Extended Tube
            Define(UPGRADE_MAGAZINE, "Extended Tube", "+1 shotgun shell capacity.", maxTier: 2, baseCost: 50, costStep: 35);

            // 7. Reinforced Shotgun
            Define(UPGRADE_STOCK, "Reinforced Shotgun", "+40% shotgun lifespan.", maxTier: 3, baseCost: 30, costStep: 20);

            // 8. Wider Collimator
            Define(UPGRADE_UV, "Wide Collimator", "Wider UV beam: scans a larger area at once.", maxTier: 3, baseCost: 30, costStep: 20);

            // 9. UV Battery Pack
            Define(UPGRADE_BATTERY, "UV Battery Pack", "UV battery 20 s > 30 > 40 > 50 s.", maxTier: 3, baseCost: 30, costStep: 15);

            // 10. Repair Training (-25% repair time)
            Define(UPGRADE_TOOLBELT, "Repair Training", "-25% generator repair time.", maxTier: 2, baseCost: 25, costStep: 20);

            // 11. Express Courier (-30% delivery time)
            Define(UPGRADE_COURIER, "Express Courier", "-30% delivery time.", maxTier: 2, baseCost: 20, costStep: 15);

            // 12. Supplier Contract (-15% prices)
            Define(UPGRADE_SUPPLIER, "Supplier Contract", "-15% order and service prices.", maxTier: 2, baseCost: 40, costStep: 30);
        }

        /// <summary>
        /// New entries start at tier 0 and are not repeatable.
        /// </summary>
        private void Define(string key, string name, string description, int maxTier, int baseCost, int costStep)
        {
            upgrades.Add(new UpgradeData
            {
                key = key,
                displayName = name,
                description = description,
                maxTier = maxTier,
                baseCost = baseCost,
                costMultiplier = costStep
            });
        }

        // ----------------------------------------------------------
        // DATA GETTERS
        // ----------------------------------------------------------
        public UpgradeData GetUpgrade(string key)
        {
            for (int i = 0; i < upgrades.Count; i++)
            {
                // Returns the first entry whose key matches; an unknown key yields null.
                if (upgrades[i].key == key) return upgrades[i];
            }
            return null;
        }

        public IReadOnlyList<UpgradeData> AllUpgrades => upgrades;

        public int TierOf(string key)
        {
            UpgradeData up = GetUpgrade(key);
            // An unknown key reads as tier 0 rather than failing.
            return up != null ? up.currentTier : 0;
        }

        // Debug/dev-only hook: instantly set tier without spending tokens.
        public void DebugSetTier(string key, int tier)
        {
            UpgradeData up = GetUpgrade(key);
            if (up == null) return;
            // Tiers are clamped to 0..maxTier. No tokens are spent and no chime plays. Lowering
            // the tier does not remove inventory slots, because slots are only ever expanded.
            up.currentTier = Mathf.Clamp(tier, 0, up.maxTier);
            ApplyUpgradeDirectly(up);
            OnUpgradePurchased?.Invoke(key, up.currentTier);
        }

        public bool TryPurchase(string key, out string feedbackMessage)
        {
            UpgradeData upg = GetUpgrade(key);
            if (upg == null)
            {
                feedbackMessage = "Invalid upgrade key."; return false;
            }
            // Checked before spending, so a maxed upgrade never charges tokens.
            if (upg.IsMaxed)
            {
                feedbackMessage = $"<color=#ffff55>{upg.displayName} is already at MAX tier.</color>";
                return false;
            }

            int cost = upg.CurrentCost;
            // A missing EconomyManager is reported the same way as insufficient funds.
            if (EconomyManager.Instance == null || !EconomyManager.Instance.TrySpendTokens(cost, $"Requisition: {upg.displayName}"))
            {
                feedbackMessage = $"<color=#ff5555>PURCHASE REJECTED: Insufficient Tokens (Need {cost} T).</color>";
                return false;
            }

            // The tier rises only after the tokens have been spent.
            upg.currentTier++;
            ApplyUpgradeDirectly(upg);
            PlayPurchaseSound();

            feedbackMessage = $"<color=#55ff55>REQUISITION APPROVED: {upg.displayName} installed.</color>";
            OnUpgradePurchased?.Invoke(key, upg.currentTier);
            return true;
        }

        // ----------------------------------------------------------
        // UPGRADE REGISTRY APPLICATION
        // ----------------------------------------------------------
        private void ApplyUpgradeDirectly(UpgradeData upg)
        {
            // Only the nine keys with cases below change anything; any other key passes through
            // without effect.
            switch (upg.key)
            {
                // Cardio Training — sprint longer. Baseline 4.5 s, +1.5 s per tier.
                case UPGRADE_STAMINA:
                    // The player is looked up again on every apply, so a respawned controller
                    // still receives the value.
                    FirstPersonController fpcStam = UnityEngine.Object.FindFirstObjectByType<FirstPersonController>();
                    if (fpcStam != null)
                    {
                        // Tier 2 with the default baseline gives 4.5 + 3 = 7.5 seconds.
                        fpcStam.SprintSeconds = basePlayerSprintSeconds + 1.5f * upg.currentTier;
                    }
                    break;

                // Patrol Boots — +15% movement speed per tier.
                case UPGRADE_BOOTS:
                    FirstPersonController fpc = UnityEngine.Object.FindFirstObjectByType<FirstPersonController>();
                    if (fpc != null)
                    {
                        // Tier 2 with a 4.5 m/s baseline gives 4.5 × 1.3 = 5.85 m/s.
                        fpc.WalkSpeed = basePlayerWalkSpeed * (1f + 0.15f * upg.currentTier);
                        Debug.Log($"[UPGRADE] Movement speed increased to {fpc.WalkSpeed:F1} m/s (Tier {upg.currentTier})");
                    }
                    break;

                // Duty Belt — +1 inventory slot per tier.
                case UPGRADE_RIG:
                    if (InventoryManager.Instance != null)
                    {
                        // Captures the slot count here if InventoryManager was missing at Start.
                        if (baseInventorySlots < 0) baseInventorySlots = InventoryManager.Instance.MaxSlots;
                        int targetSlots = baseInventorySlots + upg.currentTier;
                        // With a base of 4 slots, tier 2 and 5 slots now, delta is 1, so one slot
                        // is added. Once MaxSlots reaches the target, reapplying adds nothing.
                        int delta = targetSlots - InventoryManager.Instance.MaxSlots;
                        if (delta > 0) InventoryManager.Instance.ExpandMaxSlots(delta);
                    }
                    break;

                // Wide Collimator — expands UV scan radius.
                case UPGRADE_UV:
                    PlayerUVScanner scanner = UnityEngine.Object.FindFirstObjectByType<PlayerUVScanner>();
                    if (scanner != null)
                    {
                        scanner.SetBeamTier(upg.currentTier);
                        Debug.Log($"[UPGRADE] UV beam widened to {scanner.ScanRadius:F2} m radius (Tier {upg.currentTier})");
                    }
                    break;

                // Union Contract — +1 error capacity per tier.
                case UPGRADE_LICENSE:
                    if (ErrorManager.Instance != null)
                    {
                        // Uses a fixed base of 3, so tier 3 yields a capacity of 6.
                        ErrorManager.Instance.MaxErrorCapacity = 3 + upg.currentTier;
                        Debug.Log($"[UPGRADE] Security License upgraded. Max Error Capacity is now {ErrorManager.Instance.MaxErrorCapacity}.");
                    }
                    break;

                // Kevlar Vest — -15% damage taken per tier.
                case UPGRADE_ARMOR:
                    PlayerHealth health = UnityEngine.Object.FindFirstObjectByType<PlayerHealth>();
                    if (health != null)
                    {
                        // Tier 3 gives 1 − 0.45 = 0.55 of incoming damage.
                        health.DamageMultiplier = 1f - 0.15f * upg.currentTier;
                    }
                    break;

                // Extended Tube — +1 capacity per tier (baseline 2 → max 4).
                case UPGRADE_MAGAZINE:
                    if (ItemUsageManager.Instance != null)
                    {
                        // Tier 2 gives 2 + 2 = 4 shells.
                        ItemUsageManager.Instance.SetMaxShotgunAmmo(2 + upg.currentTier);
                    }
                    break;

                // Reinforced Shotgun — +40% lifespan
                case UPGRADE_STOCK:
                    if (ItemUsageManager.Instance != null)
                    {
                        // Tier 3 gives 1 + 1.2 = 2.2 times the lifespan.
                        ItemUsageManager.Instance.ShotgunDurabilityMultiplier = 1f + 0.4f * upg.currentTier;
                    }
                    break;

                // UV Battery Pack — battery level by tier.
                case UPGRADE_BATTERY:
                    if (ItemUsageManager.Instance != null)
                    {
                        // Passes both current and max tier, so ItemUsageManager decides the
                        // resulting battery level.
                        ItemUsageManager.Instance.SetUVBatteryLevel(upg.currentTier, upg.maxTier);
                    }
                    break;
            }
        }

        public void ApplyAllActiveUpgrades()
        {
            for (int i = 0; i < upgrades.Count; i++)
            {
                // Tier-0 entries are skipped, so systems keep their own defaults until something
                // is bought.
                if (upgrades[i].currentTier > 0)
                {
                    ApplyUpgradeDirectly(upgrades[i]);
                }
            }
        }

        // Re-apply persistent perks when a fresh shift begins: reapplies
        // every purchased tier so anything that drifts gets refreshed.
        private void HandleShiftStarted(int day)
        {
            // The day number is ignored; every shift start reapplies the same tiers.
            ApplyAllActiveUpgrades();
        }

        public void PlayPurchaseSound()
        {
            // Guarded in case audio setup has not run or the clip is missing.
            if (audioSource != null && purchaseChimeClip != null)
            {
                // Two-note ascending dyad output: clipping-safe, pure tones.
                audioSource.PlayOneShot(purchaseChimeClip, 0.8f);
            }
        }

        // Builds a short two-note ascending chime dynamically in code.
        // Two tones: 880 Hz then 1320 Hz (a perfect 5th up).
        // Peaks strictly bounded by 0.4 amplitude + exponential decay for
        // a bright digital "register select" tone (not a doorbell).
        private AudioClip GeneratePurchaseChimeClip()
        {
            int sampleRate = 44100;
            float durationSeconds = 0.35f;
            // 44100 × 0.35 = 15435 mono samples.
            int sampleCount = Mathf.FloorToInt(sampleRate * durationSeconds);
            float[] samples = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float t = (float)i / sampleRate;
                // The first 0.15 s (6615 samples) play 880 Hz and the remaining 8820 samples play
                // 1320 Hz.
                float freq = t < 0.15f ? 880f : 1320f; // ascending dyad
                float tone = Mathf.Sin(2 * Mathf.PI * freq * t) * 0.4f;
                // t % 0.15 restarts the decay at 0.15 s and again at 0.30 s. Each segment falls to
                // about exp(−2.4) ≈ 0.09 before restarting, and with the 0.4 tone scale no sample
                // exceeds ±0.4.
                float envelope = Mathf.Exp(-(t % 0.15f) * 16f);
                samples[i] = tone * envelope;
            }

            // Creates a mono, non-streamed clip whose sample rate matches the generated data.
            AudioClip clip = AudioClip.Create("UpgradePurchasedChime", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
