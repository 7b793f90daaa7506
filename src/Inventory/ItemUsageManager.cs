using Project.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Project.Inventory
{
    /// <summary>
    /// Manages the intrinsic usage states of items:
    /// - Cigarette pack charges
    /// - Shotgun ammo magazine rounds
    /// </summary>
    [DisallowMultipleComponent]
    public class ItemUsageManager : MonoBehaviour
    {
        [Header("Shotgun Ammunition")]
        [SerializeField] private int currentShotgunAmmo = 2;
        [SerializeField] private int maxShotgunAmmo = 2;

        /// <summary>
        /// Multiplies the shotgun's lifespan in shots. 1 = base.
        /// </summary>
        public float ShotgunDurabilityMultiplier { get; set; } = 1f;

        /// <summary>Multiplies the UV detector's lifespan in seconds. 1 = base.</summary>
        public float UVDurabilityMultiplier { get; set; } = 1f;

        [Header("Wear")]
        [Tooltip("Pompalının kırılmadan önce atabileceği atış sayısı.")]
        [SerializeField] private int shotgunLifespanShots = 8;
        [Tooltip("UV dedektörünün kırılmadan önce tarayabileceği süre (sn).")]
        [SerializeField] private float uvLifespanSeconds = 20f;
        [Tooltip("Pil yükseltmesinin tam seviyesinde ulaşılan süre (sn).")]
        [SerializeField] private float uvMaxLifespanSeconds = 50f;

        public static ItemUsageManager Instance { get; private set; }

        /// <summary>
        /// Triggered when usage state (ammo, durability charges) changes.
        /// </summary>
        public event System.Action OnItemUsageChanged;

        /// <summary>
        /// Fired when an item's wear runs out and it breaks — the item is removed
        /// from inventory. The payload is the broken type.
        /// </summary>
        public event System.Action<ItemType> OnItemBroken;

        [Header("Food Box Rations")]
        [SerializeField] private int foodRationsInCrate = 3;
        [SerializeField] private int maxFoodRations = 3;

        [Header("Generator Tool Durability")]
        [Tooltip("Yeni bir tamir aletinin kullanım hakkı. Her alet kendi kalan hakkını envanter yuvasında taşır.")]
        [SerializeField] private int maxToolUses = 3;

        [Header("Cigarettes")]
        [SerializeField] private int cigarettesPerPack = 20;

        /// <summary>
        /// An unopened pack stores -1 and reads as cigarettesPerPack, so changing the pack size
        /// also changes unopened packs.
        /// </summary>
        private int cigarettesLeft = -1; // -1 = unopened pack (counts as full), 0 = empty
        private int shotgunShotsFired;   // Servisle sıfırlanır.
        private float uvSecondsUsed;     // Aktif kullanımda biriken süre.

        /// <summary>
        /// Current unconsumed cigarettes in pack.
        /// </summary>
        public int CigarettesLeft => cigarettesLeft < 0 ? cigarettesPerPack : cigarettesLeft;

        public int ShotgunShotsFired => shotgunShotsFired;
        public float UVSecondsUsed => uvSecondsUsed;

        /// <summary>
        /// Consumes one cigarette instance if charges remain.
        /// </summary>
        public bool TryTakeCigarette()
        {
            if (CigarettesLeft <= 0)
            {
                return false;
            }

            // The first take from an unopened pack of 20 stores 19.
            cigarettesLeft = CigarettesLeft - 1;
            return true;
        }

        /// <summary>
        /// Restocks cigarette pack back to full capacity.
        /// </summary>
        public void OpenNewCigarettePack()
        {
            cigarettesLeft = cigarettesPerPack;
        }

        /// <summary>
        /// Restores saved usage state.
        /// </summary>
        public void RestoreUsage(int shotgunAmmo, int shotsFired, float uvUsed, int foodRations, int toolUses)
        {
            currentShotgunAmmo = Mathf.Clamp(shotgunAmmo, 0, maxShotgunAmmo);
            shotgunShotsFired = Mathf.Max(0, shotsFired);
            uvSecondsUsed = Mathf.Max(0f, uvUsed);
            // A crate never stores 0 rations. The last ration removes the crate and resets the
            // count instead.
            foodRationsInCrate = Mathf.Clamp(foodRations, 1, maxFoodRations);
            // A value of 0 or less leaves tool charges untouched. Otherwise it applies only to the
            // active tool stack.
            if (toolUses > 0)
            {
                SetToolUses(toolUses);
            }

            OnItemUsageChanged?.Invoke();
        }

        /// <summary>
        /// A battery upgrade level (0..maxTier) extends the UV detector's lifespan
        /// between the base and the maximum lifespan. Used UV seconds are kept and
        /// re-judged against the new lifespan.
        /// </summary>
        public void SetUVBatteryLevel(int tier, int maxTier)
        {
            // A maxTier of 0 or less gives t = 0 and multiplier 1. For example, base 20 s, max 50
            // s and tier 1 of 2: t = 0.5, the lerp gives 35, and 35 / 20 = 1.75, so the lifespan
            // is 35 s.
            float t = maxTier > 0 ? Mathf.Clamp01((float)tier / maxTier) : 0f;
            UVDurabilityMultiplier = Mathf.Lerp(
                uvLifespanSeconds, uvMaxLifespanSeconds, t) / Mathf.Max(1f, uvLifespanSeconds);
        }

        /// <summary>1 = sağlam, 0 = kırılacak.</summary>
        public float ShotgunCondition =>
            1f - Mathf.Clamp01(shotgunShotsFired / Mathf.Max(1f, shotgunLifespanShots * ShotgunDurabilityMultiplier));

        /// <summary>
        /// Mathf.Max(1, ...) keeps the divisor from reaching zero. With 20 s and multiplier 1, 15 s
        /// used gives 0.25.
        /// </summary>
        public float UVCondition =>
            1f - Mathf.Clamp01(uvSecondsUsed / Mathf.Max(1f, uvLifespanSeconds * UVDurabilityMultiplier));

        /// <summary>Eşyanın şu anki yıpranması (0 = sapasağlam, 1 = kırılmak üzere).</summary>
        public float WearOf(ItemType type)
        {
            if (type == ItemType.Shotgun) return 1f - ShotgunCondition;
            if (type == ItemType.UVDetector) return 1f - UVCondition;
            return 0f;
        }

        /// <summary>
        /// Bakım: eşyanın yıpranması sıfırlanır.
        /// </summary>
        public void ServiceItem(ItemType type)
        {
            if (type == ItemType.Shotgun) shotgunShotsFired = 0;
            else if (type == ItemType.UVDetector) uvSecondsUsed = 0f;
            OnItemUsageChanged?.Invoke();
        }

        public int CurrentShotgunAmmo => currentShotgunAmmo;
        public int MaxShotgunAmmo => maxShotgunAmmo;
        public bool CanFireShotgun => currentShotgunAmmo > 0;

        public int FoodRationsInCrate => foodRationsInCrate;
        public int MaxFoodRations => maxFoodRations;

        /// <summary>
        /// Remaining uses on the active repair tool (the stack selected in the hand), 0..MaxToolUses.
        /// </summary>
        public int ToolUsesRemaining
        {
            get
            {
                int slot = ActiveToolSlot();
                // With no tool held this reports full uses, so ToolDurabilityPercent reads 1.
                return slot < 0 ? maxToolUses : ToolUsesInSlot(slot);
            }
        }

        public int MaxToolUses => maxToolUses;

        public float ToolDurabilityPercent =>
            maxToolUses > 0 ? Mathf.Clamp01((float)ToolUsesRemaining / maxToolUses) : 0f;

        /// <summary>
        /// Uses left on the repair-tool stack in slot <paramref name="index"/>; a fresh tool
        /// (never charged) counts as fully intact. 0 when the slot holds no tool.
        /// </summary>
        public int ToolUsesInSlot(int index)
        {
            InventorySlot slot = ToolSlotAt(index);
            if (slot == null)
            {
                return 0;
            }

            // A stored count is clamped to at least 1, so a stack always reads as usable until
            // TryConsumeToolUse removes it.
            return slot.Charges >= 0 ? Mathf.Clamp(slot.Charges, 1, maxToolUses) : maxToolUses;
        }

        private static InventorySlot ToolSlotAt(int index)
        {
            InventoryManager inventory = InventoryManager.Instance;
            if (inventory == null || index < 0 || index >= inventory.Slots.Count)
            {
                return null;
            }

            InventorySlot slot = inventory.Slots[index];
            return slot != null && !slot.IsEmpty && slot.ItemData.ItemType == ItemType.GeneratorTool
                ? slot
                : null;
        }

        /// <summary>
        /// The repair-tool stack the player is currently going at — the selected slot if
        /// it holds one, otherwise the stack closest to breaking; -1 without any tool.
        /// </summary>
        private int ActiveToolSlot()
        {
            InventoryManager inventory = InventoryManager.Instance;
            if (inventory == null)
            {
                return -1;
            }

            // The selected slot wins. Otherwise the stack with the fewest uses is chosen, and on a
            // tie (strict <) the lowest index.
            if (ToolSlotAt(inventory.SelectedSlotIndex) != null)
            {
                return inventory.SelectedSlotIndex;
            }

            int best = -1;
            for (int i = 0; i < inventory.Slots.Count; i++)
            {
                if (ToolSlotAt(i) != null && (best < 0 || ToolUsesInSlot(i) < ToolUsesInSlot(best)))
                {
                    best = i;
                }
            }

            return best;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void RegisterSceneHook()
        {
            // Unsubscribing first keeps the handler to one subscription when statics survive
            // between play sessions.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // On every scene load, a manager is created if none exists yet.
            if (Instance == null && FindFirstObjectByType<ItemUsageManager>() == null)
            {
                GameObject host = new GameObject("ItemUsageManager");
                host.AddComponent<ItemUsageManager>();
            }
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Consumes 1 round when the player fires the shotgun.
        /// </summary>
        public void ConsumeShotgunAmmo()
        {
            if (currentShotgunAmmo > 0)
            {
                currentShotgunAmmo--;
                OnItemUsageChanged?.Invoke();
            }
        }

        /// <summary>
        /// Checks if player has ammo in inventory to reload and consumes it.
        /// </summary>
        public bool TryReloadShotgun()
        {
            // A reload uses up one whole Ammo item and refills to max, however many rounds were
            // missing.
            if (currentShotgunAmmo >= maxShotgunAmmo)
            {
                return false; // Already full
            }

            if (InventoryManager.Instance == null)
            {
                return false;
            }

            if (!InventoryManager.Instance.HasItem(ItemType.Ammo))
            {
                return false;
            }

            if (InventoryManager.Instance.RemoveItemByType(ItemType.Ammo))
            {
                // Reload sets ammo to the max; SetMaxShotgunAmmo leaves the current ammo as it is.
                currentShotgunAmmo = maxShotgunAmmo;
                OnItemUsageChanged?.Invoke();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the shotgun magazine capacity.
        /// </summary>
        public void SetMaxShotgunAmmo(int capacity)
        {
            maxShotgunAmmo = Mathf.Max(1, capacity);
            OnItemUsageChanged?.Invoke();
        }

        /// <summary>
        /// Her atışta pompalıya yıpranma eklenir; ömür dolunca sayaç sıfırlanır,
        /// pompalı envanterden çekilir ve OnItemBroken tetiklenir.
        /// </summary>
        public void RegisterShotgunWear()
        {
            shotgunShotsFired++;
            // The check comes after the increment. With 8 shots and multiplier 1, the 8th shot
            // brings condition to 0 and breaks the gun.
            if (ShotgunCondition <= 0f)
            {
                // The counter is reset before BreakItem, so OnItemBroken handlers see a fresh
                // counter.
                shotgunShotsFired = 0;
                BreakItem(ItemType.Shotgun);
            }

            OnItemUsageChanged?.Invoke();
        }

        /// <summary>
        /// Aktif UV taramasının süresini yıpranmaya ekler; ömür dolunca dedektör bozulur.
        /// </summary>
        public void RegisterUVWear(float seconds)
        {
            uvSecondsUsed += seconds;
            // OnItemUsageChanged fires only on a break, not on every per-frame call.
            if (UVCondition <= 0f)
            {
                uvSecondsUsed = 0f;
                BreakItem(ItemType.UVDetector);
                OnItemUsageChanged?.Invoke();
            }
        }

        private void BreakItem(ItemType type)
        {
            if (InventoryManager.Instance != null)
            {
                // Removes the first item of this type in slot order. OnItemBroken fires even when
                // no inventory exists.
                InventoryManager.Instance.RemoveItemByType(type);
            }

            OnItemBroken?.Invoke(type);
        }

        /// <summary>
        /// Sets the shotgun ammo in the absolute magazine directly.
        /// </summary>
        public void SetShotgunAmmo(int ammo)
        {
            currentShotgunAmmo = Mathf.Clamp(ammo, 0, maxShotgunAmmo);
            OnItemUsageChanged?.Invoke();
        }

        /// <summary>
        /// Consumes 1 ration from the player's Food Box item instance.
        /// </summary>
        public bool TryConsumeFoodRation()
        {
            if (InventoryManager.Instance == null || !InventoryManager.Instance.HasItem(ItemType.Food))
            {
                return false;
            }

            // With 3 rations the count goes 3 → 2 → 1, and the third ration removes the crate.
            if (foodRationsInCrate > 1)
            {
                foodRationsInCrate--;
                OnItemUsageChanged?.Invoke();
                return true;
            }
            else
            {
                foodRationsInCrate = maxFoodRations;
                InventoryManager.Instance.RemoveItemByType(ItemType.Food);
                OnItemUsageChanged?.Invoke();
                return true;
            }
        }

        /// <summary>
        /// Sets the food box rations count directly.
        /// </summary>
        public void SetFoodRations(int count)
        {
            foodRationsInCrate = Mathf.Clamp(count, 1, maxFoodRations);
            OnItemUsageChanged?.Invoke();
        }

        /// <summary>
        /// Spends one use of the repair tool at hand; the stack breaks on its last use.
        /// </summary>
        public bool TryConsumeToolUse()
        {
            int slot = ActiveToolSlot();
            if (slot < 0)
            {
                return false;
            }

            // A fresh stack (-1) reads as maxToolUses. With 3 uses it stores 2, then 1, and the
            // use at 1 clears the slot.
            int uses = ToolUsesInSlot(slot);
            if (uses > 1)
            {
                InventoryManager.Instance.Slots[slot].Charges = uses - 1;
            }
            else
            {
                InventoryManager.Instance.RemoveItemAt(slot);
            }

            OnItemUsageChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Sets the active tool stack's remaining uses. Without a tool in hand
        /// the value is simply not persisted.
        /// </summary>
        public void SetToolUses(int count)
        {
            int slot = ActiveToolSlot();
            if (slot >= 0)
            {
                InventoryManager.Instance.Slots[slot].Charges = Mathf.Clamp(count, 1, maxToolUses);
            }

            OnItemUsageChanged?.Invoke();
        }
    }
}
