/*
 * Saves and restores the campaign. SaveGame reads state from the day, economy, error, inventory,
 * item-usage, rack, creature, upgrade and scientist systems into one SaveData. It writes that as
 * JSON to a file under the persistent data path and also to a PlayerPrefs key. LoadGame reads the
 * file first and falls back to the PlayerPrefs copy, then pushes the values back in a fixed order:
 * run seed, tokens, day and shift, errors, upgrades, inventory, usage, rack, threats and
 * scientists. Saves happen automatically when a shift ends and when an upgrade is bought outside
 * an active shift. The static helpers let menus check, read or delete a save without an instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Project.Core;
using Project.Data;
using Project.Inventory;
using Project.Interaction;
using Project.Creature;
using Project.Scientist;

namespace Project.Save
{
    /// <summary>
    /// A flat key and tier pair, because JsonUtility cannot serialize a Dictionary. Upgrades are
    /// stored as a list of these entries instead.
    /// </summary>
    [Serializable]
    public class UpgradeSaveEntry
    {
        public string key;
        public int tier;
        public UpgradeSaveEntry() { }
        public UpgradeSaveEntry(string k, int t) { key = k; tier = t; }
    }

    /// <summary>
    /// The whole snapshot that JsonUtility writes and reads. Only public serializable fields are
    /// persisted, so new state must be added as fields here, not as properties.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public int saveVersion = 1;
        public string timestamp = string.Empty;

        // Core Game State
        public int currentDay = 1;
        public int tokens = 0;
        public int currentErrors = 0;
        /// <summary>
        /// Matches the fallback in LoadGame, which uses 3 whenever the saved capacity is zero or
        /// less.
        /// </summary>
        public int maxErrorCapacity = 3;

        // Generator Tool Uses
        public int shotgunAmmo = -1;
        public int shotgunShotsFired = 0;
        public float uvSecondsUsed = 0f;
        public int foodRations = -1;
        public int toolUses = -1;

        // Storage Rack Contents
        public List<string> rackItemIds = new List<string>();
        /// <summary>
        /// SaveGame always sets this to true. LoadGame replaces the rack contents only when the
        /// flag is set.
        /// </summary>
        public bool hasRackState = false;

        // Skinwalkers
        public int looseSkinwalkers = 0;
        /// <summary>
        /// Restored before anything else on load, so the shift plan for the saved run exists before
        /// the day and shift are started.
        /// </summary>
        public int runSeed = 0;
        public List<int> emptyCells = new List<int>();

        // Inventory
        public List<string> inventoryItemIds = new List<string>();
        /// <summary>
        /// On load this value can only grow the inventory. If it is smaller than the current
        /// MaxSlots, nothing shrinks.
        /// </summary>
        public int inventoryMaxSlots = 4;

        // Upgrades (key -> tier)
        public List<UpgradeSaveEntry> upgrades = new List<UpgradeSaveEntry>();

        // Scientist Memory & Contradiction State (GDD 10.6)
        public List<ScientistRuntimeState> scientistStates = new List<ScientistRuntimeState>();

        public SaveData()
        {
            inventoryItemIds = new List<string>();
            upgrades = new List<UpgradeSaveEntry>();
            scientistStates = new List<ScientistRuntimeState>();
        }
    }

    [DisallowMultipleComponent]
    public class SaveManager : MonoBehaviour
    {
        /// <summary>
        /// The static and instance methods each build the full path from this name, so both always
        /// point at the same file.
        /// </summary>
        private const string SAVE_FILE_NAME = "project_nightwatch_save.json";
        private const string PREFS_BACKUP_KEY = "NIGHTWATCH_SAVE_DATA_JSON";

        /// <summary>
        /// Null until Awake runs. The instance checks treat an empty path as no file, and the
        /// PlayerPrefs copy is still checked.
        /// </summary>
        private string? saveFilePath;
        /// <summary>
        /// Item assets gathered in Awake, so saved ItemId strings can be turned back into
        /// ItemDataSO references.
        /// </summary>
        private List<ItemDataSO> cachedItemDatabase = new List<ItemDataSO>();

        public static SaveManager? Instance { get; private set; }

        // Events
        public event Action? OnGameSaved;
        public event Action<SaveData>? OnGameLoaded;

        /// <summary>
        /// A duplicate manager destroys itself before it sets the path or the cache, so only the
        /// first instance ever handles saves.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            saveFilePath = Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
            
            // Cache item definitions in Resources for matching IDs
            CacheItemDatabase();
        }

        /// <summary>
        /// Static so it survives a scene load. A menu sets it before loading the gameplay scene,
        /// and Start consumes it once.
        /// </summary>
        public static bool LoadSaveOnSceneStart { get; set; } = false;

        /// <summary>
        /// True when a campaign save exists (player has progressed at least once).
        /// </summary>
        public static bool SaveExists()
        {
            // A save exists if either copy is present, even when the file has been removed but the
            // PlayerPrefs backup remains.
            return File.Exists(Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME))
                || PlayerPrefs.HasKey(PREFS_BACKUP_KEY);
        }

        /// <summary>
        /// Reads the currentDay from the save file without loading it.
        /// Returns false if no valid save exists.
        /// </summary>
        public static bool TryGetSavedDay(out int day)
        {
            // Set first so the out value is defined on every return path, including the catch
            // block.
            day = 0;
            try
            {
                string path = Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
                // The file takes precedence. PlayerPrefs is read only when the file is missing,
                // not when the file exists but holds bad JSON.
                string json = File.Exists(path)
                    ? File.ReadAllText(path)
                    : PlayerPrefs.GetString(PREFS_BACKUP_KEY, string.Empty);

                if (string.IsNullOrEmpty(json)) return false;

                var data = JsonUtility.FromJson<SaveData>(json);
                if (data == null) return false;

                day = data.currentDay;
                // A day of zero or less counts as no valid save. JSON that cannot be parsed
                // throws, and the catch returns false.
                return day > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes save file and PlayerPrefs backup for a fresh New Game.
        /// </summary>
        public static void DeleteSaveFiles()
        {
            // Builds the path itself instead of using the instance field, so it works even when no
            // SaveManager has run Awake.
            string path = Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME);
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            if (PlayerPrefs.HasKey(PREFS_BACKUP_KEY))
            {
                PlayerPrefs.DeleteKey(PREFS_BACKUP_KEY);
                // Writes the PlayerPrefs change to disk at once, so the deleted backup cannot come
                // back after a crash.
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Binding happens in Start rather than Awake, so the GameManager and UpgradeManager
        /// singletons have had their own Awake first. If either is still null here, that auto-save
        /// is never bound.
        /// </summary>
        private void Start()
        {
            // Start auto-saving when gameplay starts
            BindAutoSaveEvents();

            if (LoadSaveOnSceneStart)
            {
                // The flag is cleared before the coroutine starts, so a later scene load does not
                // load the save again unless the flag is set anew.
                LoadSaveOnSceneStart = false;
                StartCoroutine(LoadAfterBoot());
            }
        }

        private System.Collections.IEnumerator LoadAfterBoot()
        {
            // Wait one frame so ShiftPlanGenerator listens to ShiftEnded before LoadGame starts the shift.
            yield return null;
            LoadGame();
        }

        private void OnDestroy()
        {
            // Unsubscribes from the same singletons, so events from surviving managers do not call
            // a destroyed component.
            UnbindAutoSaveEvents();
        }

        private void BindAutoSaveEvents()
        {
            if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
            {
                GameManager.Instance.DayManager.OnShiftEnded += HandleShiftEndedAutoSave;
            }
            if (UpgradeManager.Instance != null)
            {
                UpgradeManager.Instance.OnUpgradePurchased += HandleUpgradePurchasedAutoSave;
            }
        }

        private void UnbindAutoSaveEvents()
        {
            if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
            {
                GameManager.Instance.DayManager.OnShiftEnded -= HandleShiftEndedAutoSave;
            }
            if (UpgradeManager.Instance != null)
            {
                UpgradeManager.Instance.OnUpgradePurchased -= HandleUpgradePurchasedAutoSave;
            }
        }

        /// <summary>
        /// Fires when a shift ends to auto-save the game automatically.
        /// </summary>
        private void HandleShiftEndedAutoSave(int dayNumber)
        {
            Debug.Log($"[SAVE SYSTEM] Shift {dayNumber} ended. Triggering automatic campaign save...");
            SaveGame();
        }

        /// <summary>
        /// Auto-save when upgrades are purchased at MarketUI.
        /// </summary>
        private void HandleUpgradePurchasedAutoSave(string upgradeKey, int newTier)
        {
            // Saving is skipped while a shift runs, so a purchase cannot write mid-shift state.
            // The shift-end auto-save records it later.
            var dm = GameManager.Instance != null ? GameManager.Instance.DayManager : null;
            if (dm != null && dm.IsShiftActive)
            {
                return;
            }

            Debug.Log($"[SAVE SYSTEM] Upgrade '{upgradeKey}' purchased. Triggering auto-save...");
            SaveGame();
        }

        /// <summary>
        /// Gathers all currently loaded ItemDataSO assets from Resources folder for deserialization lookups.
        /// </summary>
        private void CacheItemDatabase()
        {
            cachedItemDatabase.Clear();
            // FindObjectsOfTypeAll returns only item assets already loaded in memory, so items
            // loaded after Awake are absent from the cache. The cache is rebuilt only when it is
            // empty.
            ItemDataSO[] allItems = Resources.FindObjectsOfTypeAll<ItemDataSO>();
            if (allItems != null)
            {
                cachedItemDatabase.AddRange(allItems);
            }
        }

        // ---- SERIALIZATION & SAVE ACTIONS ----

        /// <summary>
        /// Checks if a save file exists.
        /// </summary>
        public bool HasSaveGame()
        {
            // Same check as the static SaveExists, but through the cached path, so it returns
            // false for the file before Awake.
            return (!string.IsNullOrEmpty(saveFilePath) && File.Exists(saveFilePath)) || PlayerPrefs.HasKey(PREFS_BACKUP_KEY);
        }

        /// <summary>
        /// Serializes and saves the current game state.
        /// </summary>
        public void SaveGame()
        {
            try
            {
                SaveData data = new SaveData();
                data.runSeed = ShiftPlanGenerator.RunSeed;
                data.timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Example: with CurrentDay 4, an active shift saves day 4 and a finished shift
                // saves day 5. LoadGame then calls StartDay and StartShift on that saved day.
                if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
                {
                    DayManager dm = GameManager.Instance.DayManager;
                    // Always save as the next campaign day. If the player saves while
                    // a shift is active, restore starts that shift again (same planned day).
                    data.currentDay = dm.IsShiftActive ? dm.CurrentDay : dm.CurrentDay + 1;
                }

                if (EconomyManager.Instance != null)
                {
                    data.tokens = EconomyManager.Instance.CurrentTokens;
                }

                if (ErrorManager.Instance != null)
                {
                    data.currentErrors = ErrorManager.Instance.CurrentErrors;
                    data.maxErrorCapacity = ErrorManager.Instance.MaxErrorCapacity;
                }

                // Inventory Items (slots + max capacity)
                if (InventoryManager.Instance != null)
                {
                    data.inventoryMaxSlots = InventoryManager.Instance.MaxSlots;
                    // Empty slots are skipped, so the saved list holds only the items, in slot
                    // order. Gaps between slots are not kept.
                    foreach (var slot in InventoryManager.Instance.Slots)
                    {
                        if (slot != null && slot.ItemData != null)
                        {
                            data.inventoryItemIds.Add(slot.ItemData.ItemId);
                        }
                    }
                }

                // Item Usages
                if (ItemUsageManager.Instance != null)
                {
                    var usage = ItemUsageManager.Instance;
                    data.shotgunAmmo = usage.CurrentShotgunAmmo;
                    data.shotgunShotsFired = usage.ShotgunShotsFired;
                    data.uvSecondsUsed = usage.UVSecondsUsed;
                    data.foodRations = usage.FoodRationsInCrate;
                    data.toolUses = usage.ToolUsesRemaining;
                }

                // Rack Contents
                data.hasRackState = true;
                // The rack is read through a static accessor, so its contents are saved even when
                // none of the manager singletons exist.
                foreach (var item in StorageRack.GetContents())
                {
                    data.rackItemIds.Add(item.ItemId);
                }

                // Skinwalkers
                if (CreatureEncounterManager.Instance != null)
                {
                    data.looseSkinwalkers = CreatureEncounterManager.Instance.LooseSkinwalkers;
                    // Copied into a new list, so the save does not share the manager's live
                    // collection.
                    data.emptyCells = new List<int>(CreatureEncounterManager.Instance.EmptyCellIndices);
                }

                // Upgrades
                if (UpgradeManager.Instance != null)
                {
                    foreach (var up in UpgradeManager.Instance.AllUpgrades)
                    {
                        // Every upgrade is written, including those still at tier 0, so loading
                        // can set each tier back explicitly.
                        data.upgrades.Add(new UpgradeSaveEntry(up.key, up.currentTier));
                    }
                }

                // Scientist Runtime State
                if (ScientistSystem.Instance != null)
                {
                    // Replaces the empty list from the constructor with one entry per scientist
                    // state known to the system.
                    data.scientistStates = ScientistSystem.Instance.ExportRuntimeStates();
                }

                string jsonString = JsonUtility.ToJson(data, true);
                // If saveFilePath is null or the write throws, control jumps to the catch, and the
                // PlayerPrefs backup below is not updated for that save.
                File.WriteAllText(saveFilePath, jsonString);

                // Also save to PlayerPrefs as fallback (e.g. mobile devices where file access might be restricted)
                PlayerPrefs.SetString(PREFS_BACKUP_KEY, jsonString);
                PlayerPrefs.Save();

                Debug.Log($"<color=#55ff55>[SAVE SYSTEM] Campaign saved successfully! Day {data.currentDay} | Tokens: {data.tokens} | File: {saveFilePath}</color>");
                // Raised only after both writes succeed. A failed save logs an error and raises
                // nothing.
                OnGameSaved?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"[SAVE SYSTEM] Error saving game: {e.Message}");
            }
        }

        /// <summary>
        /// Loads and deserializes saved game state, applying it to all managers.
        /// </summary>
        public bool LoadGame()
        {
            try
            {
                string jsonString = string.Empty;
                // Same order as TryGetSavedDay: the file first, then the PlayerPrefs copy, and
                // nothing if neither has data.
                if (!string.IsNullOrEmpty(saveFilePath) && File.Exists(saveFilePath))
                {
                    jsonString = File.ReadAllText(saveFilePath);
                }
                else if (PlayerPrefs.HasKey(PREFS_BACKUP_KEY))
                {
                    jsonString = PlayerPrefs.GetString(PREFS_BACKUP_KEY);
                }

                if (string.IsNullOrEmpty(jsonString))
                {
                    Debug.LogWarning("[SAVE SYSTEM] No save data found to load.");
                    return false;
                }

                SaveData data = JsonUtility.FromJson<SaveData>(jsonString);
                if (data == null)
                {
                    Debug.LogError("[SAVE SYSTEM] Failed to deserialize save data.");
                    return false;
                }

                // 0. Restore the saved run's shift plan (must run before day/events).
                ShiftPlanGenerator.RestoreRun(data.runSeed);

                // 1. Restore Economy
                if (EconomyManager.Instance != null)
                {
                    // Tokens are reset to zero before adding, so the balance ends equal to the
                    // saved value instead of the saved value plus the current one.
                    EconomyManager.Instance.ResetTokens();
                    EconomyManager.Instance.AddTokens(data.tokens, "Save Data Restored");
                }

                // 2. Restore Day progression
                if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
                {
                    // Starting the shift here is why loading on scene start waits a frame: the
                    // shift-end listener in ShiftPlanGenerator must be subscribed first.
                    GameManager.Instance.DayManager.StartDay(data.currentDay);
                    GameManager.Instance.DayManager.StartShift();
                }

                // 3. Restore Errors
                if (ErrorManager.Instance != null)
                {
                    ErrorManager.Instance.ResetErrors();
                    // Errors are cleared, and capacity falls back to 3 when the saved value is
                    // zero or less.
                    ErrorManager.Instance.MaxErrorCapacity = data.maxErrorCapacity > 0 ? data.maxErrorCapacity : 3;
                }

                // 4. Restore Upgrades (before inventory so extra slots are purchasable)
                if (UpgradeManager.Instance != null && data.upgrades != null)
                {
                    // Keys that GetUpgrade does not know are skipped. Upgrades missing from the
                    // save keep their current tier.
                    foreach (var entry in data.upgrades)
                    {
                        var upgrade = UpgradeManager.Instance.GetUpgrade(entry.key);
                        if (upgrade != null)
                        {
                            upgrade.currentTier = entry.tier;
                        }
                    }
                    // Applied once, after every tier is set, so effects such as extra inventory
                    // slots reflect the full saved state.
                    UpgradeManager.Instance.ApplyAllActiveUpgrades();
                }

                // 5. Restore Inventory
                if (InventoryManager.Instance != null && data.inventoryItemIds != null)
                {
                    // Example: saved 6 slots with a current MaxSlots of 4 expands by 2. With a
                    // saved 4 and a current 6, nothing changes.
                    if (data.inventoryMaxSlots > InventoryManager.Instance.MaxSlots)
                    {
                        InventoryManager.Instance.ExpandMaxSlots(data.inventoryMaxSlots - InventoryManager.Instance.MaxSlots);
                    }

                    // Empties the inventory first so the saved items replace the current ones
                    // instead of being added to them.
                    ClearInventory();
                    foreach (string id in data.inventoryItemIds)
                    {
                        ItemDataSO item = FindItemById(id);
                        if (item != null)
                        {
                            // IDs with no matching cached asset are skipped.
                            InventoryManager.Instance.TryAddItem(item);
                        }
                    }
                }

                // 6. Restore Item Usages
                if (ItemUsageManager.Instance != null && data.shotgunAmmo >= 0)
                {
                    // Passes all five saved usage values back in one call.
                    ItemUsageManager.Instance.RestoreUsage(
                        data.shotgunAmmo,
                        data.shotgunShotsFired,
                        data.uvSecondsUsed,
                        data.foodRations,
                        data.toolUses
                    );
                }

                // 7. Restore Rack Contents
                if (data.hasRackState)
                {
                    // The list is built in full and passed in one call. Unresolved IDs are
                    // dropped, so the rack may end up with fewer items than were saved.
                    List<ItemDataSO> restoredRackContents = new List<ItemDataSO>();
                    foreach (string id in data.rackItemIds)
                    {
                        ItemDataSO item = FindItemById(id);
                        if (item != null)
                        {
                            restoredRackContents.Add(item);
                        }
                    }
                    StorageRack.RestoreContents(restoredRackContents);
                }

                // 8. Restore Skinwalkers (must run after run seed restore + duplicate cleanup)
                if (CreatureEncounterManager.Instance != null)
                {
                    // Passes the loose count and the empty cell indices exactly as saved.
                    CreatureEncounterManager.Instance.RestoreThreats(data.looseSkinwalkers, data.emptyCells);
                }

                // 9. Restore Scientist States (GDD 10.6)
                if (ScientistSystem.Instance != null && data.scientistStates != null)
                {
                    // ImportRuntimeStates clears the existing states and keeps only entries that
                    // have an employee ID.
                    ScientistSystem.Instance.ImportRuntimeStates(data.scientistStates);
                }

                Debug.Log($"<color=#55ff55>[SAVE SYSTEM] Campaign loaded successfully! Day: {data.currentDay} | Tokens: {data.tokens}</color>");
                // Raised only when every step has finished. Listeners receive the raw SaveData
                // that was applied.
                OnGameLoaded?.Invoke(data);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"[SAVE SYSTEM] Error loading game: {e.Message}");
                // Steps that ran before the exception stay applied, so a failed load can leave the
                // game partly restored.
                return false;
            }
        }

        /// <summary>
        /// Helper method to safely empty all inventory slots.
        /// </summary>
        private void ClearInventory()
        {
            // Calls the four type-specific removals once for each slot index, up to the current
            // MaxSlots, to empty the inventory.
            if (InventoryManager.Instance == null) return;
            for (int i = 0; i < InventoryManager.Instance.MaxSlots; i++)
            {
                InventoryManager.Instance.RemoveItemByType(ItemType.Food);
                InventoryManager.Instance.RemoveItemByType(ItemType.GeneratorTool);
                InventoryManager.Instance.RemoveItemByType(ItemType.Shotgun);
                InventoryManager.Instance.RemoveItemByType(ItemType.UVDetector);
            }
        }

        /// <summary>
        /// Searches the database for an ItemDataSO with the given ItemId.
        /// </summary>
        private ItemDataSO? FindItemById(string itemId)
        {
            // Rebuilds the cache only when it is empty, which covers lookups made before anything
            // was cached.
            if (cachedItemDatabase.Count == 0)
            {
                CacheItemDatabase();
            }

            foreach (var item in cachedItemDatabase)
            {
                // Linear search, where the first asset with a matching ItemId wins. Destroyed or
                // null entries are skipped.
                if (item != null && item.ItemId == itemId)
                {
                    return item;
                }
            }
            // Callers treat null as an unknown ID and leave that item out.
            return null;
        }

        /// <summary>
        /// Deletes the existing save file.
        /// </summary>
        public void DeleteSaveGame()
        {
            // Uses the instance path, so before Awake only the PlayerPrefs copy is removed.
            // DeleteSaveFiles builds the path itself instead.
            if (!string.IsNullOrEmpty(saveFilePath) && File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
            }
            
            if (PlayerPrefs.HasKey(PREFS_BACKUP_KEY))
            {
                PlayerPrefs.DeleteKey(PREFS_BACKUP_KEY);
                PlayerPrefs.Save();
            }

            Debug.Log("[SAVE SYSTEM] Existing save file deleted.");
        }
    }
}
