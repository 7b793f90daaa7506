using System;
using System.Collections.Generic;
using Project.Data;
using UnityEngine;

namespace Project.Inventory
{
    /// <summary>
    /// Manages the core inventory state, slot assignments, and item operations.
    /// </summary>
    [DisallowMultipleComponent]
    public class InventoryManager : MonoBehaviour
    {
        [Header("Capacity Settings")]
        [Tooltip("Maximum number of inventory slots available to the player.")]
        [Min(1)]
        [SerializeField] private int maxSlots = 4;

        [Header("Selection Settings")]
        [SerializeField] private int selectedSlotIndex;

        [Header("Runtime Slots")]
        [SerializeField] private List<InventorySlot> slots = new List<InventorySlot>();

        public static InventoryManager Instance { get; private set; }

        /// <summary>
        /// Triggered when an inventory slot's content changes. (slotIndex, newItem)
        /// </summary>
        public event Action<int, ItemDataSO> OnSlotChanged;

        /// <summary>
        /// Triggered when the active selected slot index changes. (newSlotIndex)
        /// </summary>
        public event Action<int> OnSelectedSlotChanged;

        /// <summary>
        /// Triggered when an item is successfully added to inventory. (item)
        /// </summary>
        public event Action<ItemDataSO> OnItemAdded;

        /// <summary>
        /// Triggered when an item is dropped from inventory. (dropped item)
        /// </summary>
        public event Action<ItemDataSO> OnItemDropped;

        /// <summary>
        /// Triggered when trying to add an item to a full inventory.
        /// </summary>
        public event Action OnInventoryFull;

        public int MaxSlots => maxSlots;

        /// <summary>
        /// Adds extra capacity and creates empty slots for the new capacity.
        /// </summary>
        public void ExpandMaxSlots(int additionalSlots)
        {
            if (additionalSlots <= 0)
            {
                return;
            }

            // maxSlots and slots.Count grow together. Existing items keep their slots and the new
            // slots go at the end.
            maxSlots += additionalSlots;
            for (int i = 0; i < additionalSlots; i++)
            {
                slots.Add(new InventorySlot());
            }
        }
        public int SelectedSlotIndex => selectedSlotIndex;
        public IReadOnlyList<InventorySlot> Slots => slots;

        /// <summary>
        /// Gets the currently selected inventory slot.
        /// </summary>
        public InventorySlot SelectedSlot
        {
            get
            {
                // Returns null rather than throwing when the index is outside the list.
                if (selectedSlotIndex < 0 || selectedSlotIndex >= slots.Count)
                {
                    return null;
                }
                return slots[selectedSlotIndex];
            }
        }

        /// <summary>
        /// Gets the currently selected item data (null if slot is empty).
        /// </summary>
        public ItemDataSO SelectedItem => SelectedSlot?.ItemData;

        private void Awake()
        {
            // A duplicate destroys its whole GameObject, not just this component.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Any slots set in the inspector are discarded and replaced with maxSlots empty ones.
            InitializeSlots();
        }

        private void Start()
        {
            // The starting loadout is given only to an empty inventory. FindObjectsOfTypeAll also
            // returns assets that are loaded but not in the scene. Each item is added only if a
            // match exists.
            if (IsEmpty())
            {
                ItemDataSO[] allItems = Resources.FindObjectsOfTypeAll<ItemDataSO>();
                ItemDataSO shotgun = Array.Find(allItems, it => it != null && it.ItemType == ItemType.Shotgun);
                ItemDataSO ammo = Array.Find(allItems, it => it != null && it.ItemType == ItemType.Ammo);

                if (shotgun != null)
                {
                    TryAddItem(shotgun);
                }

                if (ammo != null)
                {
                    TryAddItem(ammo);
                }
            }
        }

        public bool IsEmpty()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                // Null slots count as empty here. CanAddItem and TryAddItem read IsEmpty on every
                // slot without a null check.
                if (slots[i] != null && !slots[i].IsEmpty)
                {
                    return false;
                }
            }

            return true;
        }

        private void Update()
        {
            if (!Project.Core.GameManager.IsGameplayInputAllowed)
            {
                return;
            }
            HandleSlotSelectionInput();
        }

        private void InitializeSlots()
        {
            slots.Clear();
            for (int i = 0; i < maxSlots; i++)
            {
                slots.Add(new InventorySlot());
            }
        }

        private void HandleSlotSelectionInput()
        {
            // Number keys 1 – 9 (only first maxSlots are valid)
            for (int i = 0; i < maxSlots && i < 9; i++)
            {
                if (Input.GetKeyDown(KeyCode.Alpha1 + i))
                {
                    SelectSlot(i);
                    return;
                }
            }

            // Step through slots via the global slot-step input
            int step = Project.Core.GameInput.SlotStep;
            if (step < 0)
            {
                // Adding maxSlots keeps the value non-negative. With 4 slots and index 0: (0 - 1 +
                // 4) % 4 = 3, so it wraps to the last slot.
                int prev = (selectedSlotIndex - 1 + maxSlots) % maxSlots;
                SelectSlot(prev);
            }
            else if (step > 0)
            {
                int next = (selectedSlotIndex + 1) % maxSlots;
                SelectSlot(next);
            }
        }

        /// <summary>
        /// Manually select a slot by index.
        /// </summary>
        public void SelectSlot(int index)
        {
            // Reselecting the current slot does nothing, so OnSelectedSlotChanged fires only on a
            // real change.
            if (index < 0 || index >= maxSlots || index == selectedSlotIndex)
            {
                return;
            }

            selectedSlotIndex = index;
            OnSelectedSlotChanged?.Invoke(selectedSlotIndex);
        }

        public bool CanAddItem()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].IsEmpty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries to add an item to the first empty slot.
        /// </summary>
        public bool TryAddItem(ItemDataSO itemData, int charges = -1)
        {
            // Items never stack; each one takes its own slot. Charges -1 means a full lifespan.
            // OnSlotChanged fires before OnItemAdded.
            if (itemData == null)
            {
                return false;
            }

            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i].IsEmpty)
                {
                    slots[i].SetItem(itemData, charges);
                    OnSlotChanged?.Invoke(i, itemData);
                    OnItemAdded?.Invoke(itemData);
                    return true;
                }
            }

            // The HUD's "INVENTORY FULL" warning is driven by this event.
            OnInventoryFull?.Invoke();
            return false;
        }

        /// <summary>
        /// Drops the item in the currently selected slot.
        /// </summary>
        public ItemDataSO DropSelectedItem()
        {
            int charges;
            return DropSelectedItem(out charges);
        }

        public ItemDataSO DropSelectedItem(out int charges)
        {
            // The out value stays -1 when nothing is dropped.
            charges = -1;
            if (SelectedSlot == null || SelectedSlot.IsEmpty)
            {
                return null;
            }

            // Read before ClearSlot, because ClearSlot resets charges to -1.
            charges = SelectedSlot.Charges;
            ItemDataSO droppedItem = SelectedSlot.ClearSlot();
            OnSlotChanged?.Invoke(selectedSlotIndex, null);
            OnItemDropped?.Invoke(droppedItem);

            return droppedItem;
        }

        /// <summary>
        /// Checks whether the player's inventory contains at least one item of the specified type.
        /// </summary>
        /// <param name="type">Target ItemType to verify.</param>
        /// <returns>True if the item is found; otherwise, false.</returns>
        public bool HasItem(ItemType type)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (!slots[i].IsEmpty && slots[i].ItemData.ItemType == type)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Locates and removes the first item matching the specified type from the player's inventory slots.
        /// </summary>
        /// <param name="type">Target ItemType to remove.</param>
        /// <returns>True if an item was successfully removed; otherwise, false.</returns>
        public bool RemoveItemByType(ItemType type)
        {
            // Clears the whole slot of the first match in slot order, whatever its charges.
            return TryConsumeItem(type);
        }

        /// <summary>
        /// Removes the item in the given slot, if any. True when a stack was cleared.
        /// </summary>
        public bool RemoveItemAt(int index)
        {
            if (index < 0 || index >= slots.Count || slots[index].IsEmpty)
            {
                return false;
            }

            slots[index].ClearSlot();
            OnSlotChanged?.Invoke(index, null);
            return true;
        }

        /// <summary>
        /// Locates and consumes (removes) the first instance of the specified item type from inventory slots.
        /// </summary>
        /// <param name="type">Target ItemType to consume.</param>
        /// <returns>True if the item was found and consumed; otherwise, false.</returns>
        public bool TryConsumeItem(ItemType type)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                if (!slots[i].IsEmpty && slots[i].ItemData.ItemType == type)
                {
                    slots[i].ClearSlot();
                    OnSlotChanged?.Invoke(i, null);
                    return true;
                }
            }
            return false;
        }

        public void DebugSetCapacity(int newCapacity)
        {
            // Every item is discarded and no OnSlotChanged is raised per slot. Only the selection
            // event fires.
            maxSlots = Mathf.Max(1, newCapacity);
            InitializeSlots();
            selectedSlotIndex = 0;
            OnSelectedSlotChanged?.Invoke(selectedSlotIndex);
        }

        public void DebugClearInventory()
        {
            for (int i = 0; i < slots.Count; i++)
            {
                slots[i].ClearSlot();
                OnSlotChanged?.Invoke(i, null);
            }
        }
    }

    /// <summary>
    /// Represents a single inventory slot containing one item (or none).
    /// </summary>
    [Serializable]
    public class InventorySlot
    {
        [SerializeField] private ItemDataSO itemData;
        /// <summary>
        /// -1 means untouched. Tool stacks store remaining uses here.
        /// </summary>
        [SerializeField] private int charges = -1;

        /// <summary>
        /// Uses left on a tool stack; -1 means the item's full lifespan is still intact.
        /// </summary>
        public int Charges
        {
            get { return charges; }
            set { charges = value; }
        }

        public ItemDataSO ItemData => itemData;
        public bool IsEmpty => itemData == null;

        public InventorySlot()
        {
            itemData = null;
        }

        public InventorySlot(ItemDataSO initialItem)
        {
            itemData = initialItem;
        }

        public void SetItem(ItemDataSO newItem, int newCharges = -1)
        {
            itemData = newItem;
            charges = newCharges;
        }

        /// <summary>
        /// Charges are reset so the next item placed here does not inherit the old count.
        /// </summary>
        public ItemDataSO ClearSlot()
        {
            ItemDataSO oldItem = itemData;
            itemData = null;
            charges = -1;
            return oldItem;
        }
    }
}
