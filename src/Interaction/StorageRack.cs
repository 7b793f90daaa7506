using System.Collections.Generic;
using Project.Data;
using Project.Inventory;
using Project.Player;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Procedurally constructs the facility's supply rack in place of the scene's
    /// simple placeholder object: a metal four-shelf shell with collected
    /// resources pre-stocked on the upper shelves. Each shelf holds three slots
    /// where the player can place the selected item. The placeholder is
    /// deactivated.
    /// </summary>
    public static class StorageRack
    {
        /// <summary>
        /// The placeholder is found by this exact name; if it is renamed in the scene, no rack is
        /// built.
        /// </summary>
        private const string PlaceholderName = "Booth_EquipmentRack";
        private const float Width = 2.4f;   // along Z
        private const float Depth = 0.5f;   // along X
        private const float Height = 1.9f;
        private const float Post = 0.04f;
        private const float ShelfThickness = 0.025f;
        private const int SlotsPerShelf = 3;

        // Shelf heights measured from the floor.
        private static readonly float[] ShelfHeights = { 0.14f, 0.62f, 1.10f, 1.58f };

        // Starting stock: (item, count) kept on the rack.
        private static readonly (ItemType Type, int Count)[] StartingStock =
        {
            (ItemType.Ammo, 2),
            (ItemType.GeneratorTool, 1),
            (ItemType.UVDetector, 1)
        };

        // Slots of the most recently built rack.
        private static readonly List<RackSlot> ActiveSlots = new List<RackSlot>();

        /// <summary>Items currently resting on the rack.</summary>
        public static List<ItemDataSO> GetContents()
        {
            List<ItemDataSO> contents = new List<ItemDataSO>();
            foreach (RackSlot slot in ActiveSlots)
            {
                // Unity's null check also skips slots and items that have been destroyed, so empty
                // lanes add nothing to the list.
                if (slot != null && slot.Occupant != null && slot.Occupant.ItemData != null)
                {
                    contents.Add(slot.Occupant.ItemData);
                }
            }

            return contents;
        }

        /// <summary>
        /// Clears the rack and spawns the given items onto its slots, starting
        /// on the upper shelves.
        /// </summary>
        /// <param name="items">Items to place on the rack.</param>
        public static void RestoreContents(List<ItemDataSO> items)
        {
            foreach (RackSlot slot in ActiveSlots)
            {
                if (slot != null)
                {
                    slot.ClearOccupant();
                }
            }

            // Four shelves of three slots make twelve, so index 6 is the first slot of the third
            // shelf; after index 11 the cursor wraps to the lowest shelf.
            int cursor = 6; // start above the two lowest shelves
            foreach (ItemDataSO data in items)
            {
                // Before any Build the slot list is empty and nothing is spawned.
                if (ActiveSlots.Count == 0) break;
                if (data == null) break;
                RackSlot slot = ActiveSlots[cursor % ActiveSlots.Count];
                // Spawned 0.2 m above the marker; Occupy then moves it down onto the shelf
                // surface.
                slot.Occupy(PlayerItemHolder.SpawnWorldItem(
                    data, slot.transform.position + Vector3.up * 0.2f));
                cursor++;
            }
        }

        /// <summary>
        /// Keeps up to the starting count of each stocked kind from the pickups
        /// found, records what is still missing and destroys the rest.
        /// </summary>
        /// <param name="found">Resource pickups found in the scene.</param>
        /// <param name="missing">Receives items needing a fresh spawn.</param>
        /// <returns>Pickups to settle onto the rack.</returns>
        private static List<WorldItem> ApplyStartingStock(List<WorldItem> found, List<ItemDataSO> missing)
        {
            List<WorldItem> settled = new List<WorldItem>();
            // Kinds not listed in StartingStock are never kept, so the loop below destroys them.
            foreach ((ItemType type, int count) in StartingStock)
            {
                int kept = 0;
                foreach (WorldItem candidate in found)
                {
                    // Pickups are taken in the order found, and the first count matches of each
                    // kind win.
                    if (candidate.ItemData != null && candidate.ItemData.ItemType == type && kept < count)
                    {
                        settled.Add(candidate);
                        kept++;
                    }
                }

                if (kept < count)
                {
                    ItemDataSO data = FindItemData(type);
                    // When no asset of that kind is loaded, nothing is queued and that kind stays
                    // short.
                    for (int k = kept; k < count && data != null; k++)
                    {
                        missing.Add(data);
                    }
                }
            }

            // Pickups beyond the starting stock vanish.
            foreach (WorldItem pickup in found)
            {
                if (!settled.Contains(pickup))
                {
                    Object.Destroy(pickup.gameObject);
                }
            }

            return settled;
        }

        private static ItemDataSO FindItemData(ItemType type)
        {
            // FindObjectsOfTypeAll also returns loaded assets that are not placed in the scene;
            // the first match of the kind is used.
            foreach (ItemDataSO asset in Resources.FindObjectsOfTypeAll<ItemDataSO>())
            {
                if (asset != null && asset.ItemType == type)
                {
                    return asset;
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces the placeholder with the built rack and stocks it.
        /// </summary>
        public static void Build()
        {
            GameObject anchor = GameObject.Find(PlaceholderName);
            if (anchor == null)
            {
                return;
            }

            // Read before the placeholder is deactivated below, since a disabled collider reports
            // empty bounds. Without a collider the scale is used as the size, which fits a unit
            // cube.
            Bounds placeholderBounds = anchor.GetComponent<Collider>() != null
                ? anchor.GetComponent<Collider>().bounds
                : new Bounds(anchor.transform.position, anchor.transform.lossyScale);
            float floorY = placeholderBounds.min.y;

            // Gather supply items placed around the placeholder, keeping the
            // starting stock, topping up per type, then building a fresh rack.
            List<WorldItem> found = new List<WorldItem>();
            Bounds near = placeholderBounds;
            // Expand grows the total size, so this reaches 0.15 m past each side and 1 m above and
            // below.
            near.Expand(new Vector3(0.3f, 2.0f, 0.3f));
            foreach (WorldItem pickup in Object.FindObjectsByType<WorldItem>(FindObjectsSortMode.None))
            {
                if (near.Contains(pickup.transform.position))
                {
                    found.Add(pickup);
                }
            }

            List<ItemDataSO> missing = new List<ItemDataSO>();
            found = ApplyStartingStock(found, missing);

            anchor.SetActive(false);

            GameObject rack = new GameObject("Booth_MetalShelving");
            // Origin is on the floor, the back face is flush with the placeholder's +X side, and
            // the rack is centred along Z.
            rack.transform.position = new Vector3(placeholderBounds.max.x - Depth * 0.5f, floorY, placeholderBounds.center.z);

            Material metal = new Material(
                Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard"));
            Color metalColor = new Color(0.34f, 0.36f, 0.38f);
            if (metal.HasProperty("_BaseColor")) metal.SetColor("_BaseColor", metalColor);
            if (metal.HasProperty("_Color")) metal.SetColor("_Color", metalColor);
            if (metal.HasProperty("_Metallic")) metal.SetFloat("_Metallic", 0.6f);
            if (metal.HasProperty("_Smoothness")) metal.SetFloat("_Smoothness", 0.35f);

            // Posts are inset by half their thickness so their outer faces meet the shelf edges:
            // 0.23 and 1.18 from the centre.
            float back = Depth * 0.5f - Post * 0.5f;
            float z = Width * 0.5f - Post * 0.5f;
            foreach (float px in new[] { -back, back })
            foreach (float pz in new[] { -z, z })
            {
                Part(rack.transform, "Post", new Vector3(px, Height * 0.5f, pz),
                     new Vector3(Post, Height, Post), metal, true);
            }

            // Cross-braces so the back reads as one welded panel rather than
            // free-floating poles.
            Part(rack.transform, "BackBrace_Top", new Vector3(back, Height - 0.02f, 0f),
                 new Vector3(0.024f, 0.024f, Width), metal, false);
            // Like the top brace, this one gets no collider, so only posts and shelves block
            // movement.
            Part(rack.transform, "BackBrace_Low", new Vector3(back, 0.40f, 0f),
                 new Vector3(0.024f, 0.024f, Width), metal, false);

            // Only the newest rack's slots are tracked, and GetContents and RestoreContents ignore
            // any earlier rack. The local below is the same list.
            ActiveSlots.Clear();
            List<RackSlot> slots = ActiveSlots;
            // The posts take 0.08 m, leaving three lanes of about 0.773 m; slot centres sit at
            // −0.773, 0 and +0.773 along Z.
            float lane = (Width - Post * 2f) / SlotsPerShelf;

            for (int level = 0; level < ShelfHeights.Length; level++)
            {
                float shelfY = ShelfHeights[level];
                Part(rack.transform, $"Shelf_{level}", new Vector3(0f, shelfY, 0f),
                     new Vector3(Depth, ShelfThickness, Width), metal, true);

                // Markers sit on the shelf's top face, half its thickness above its centre.
                float itemY = shelfY + ShelfThickness * 0.5f;
                // Trigger height is the gap up to the next shelf's underside, e.g. 0.62 − 0.14 −
                // 0.025 = 0.455; the top shelf gets a fixed 0.32.
                float clearance = level + 1 < ShelfHeights.Length
                    ? ShelfHeights[level + 1] - shelfY - ShelfThickness
                    : 0.32f;

                for (int slot = 0; slot < SlotsPerShelf; slot++)
                {
                    float lateral = -Width * 0.5f + Post + lane * (slot + 0.5f);
                    GameObject marker = new GameObject($"Slot_{level}_{slot}");
                    marker.transform.SetParent(rack.transform, false);
                    marker.transform.localPosition = new Vector3(0f, itemY, lateral);
                    BoxCollider trigger = marker.AddComponent<BoxCollider>();
                    trigger.isTrigger = true;
                    // Raised by half the clearance so the trigger fills the space above the shelf;
                    // lanes are 96% wide to leave gaps between neighbouring triggers.
                    trigger.center = new Vector3(0f, clearance * 0.5f, 0f);
                    trigger.size = new Vector3(Depth, clearance, lane * 0.96f);
                    slots.Add(marker.AddComponent<RackSlot>());
                }
            }

            // Kept pickups, then freshly spawned ones, fill consecutive slots from here; the four
            // starting items land on slots 6 to 9.
            int cursor = 6; // skip the two lowest shelves
            foreach (WorldItem pickup in found)
            {
                if (slots.Count == 0) break;
                slots[cursor % slots.Count].Occupy(pickup);
                cursor++;
            }

            // The cursor continues from the kept pickups, so spawned items take the next free
            // positions.
            foreach (ItemDataSO data in missing)
            {
                if (slots.Count == 0) break;
                RackSlot slot = slots[cursor % slots.Count];
                slot.Occupy(PlayerItemHolder.SpawnWorldItem(
                    data, slot.transform.position + Vector3.up * 0.2f));
                cursor++;
            }
        }

        private static void Part(Transform parent, string name, Vector3 localPosition,
                                 Vector3 size, Material material, bool collider)
        {
            GameObject part = GameObject.CreatePrimitive(PrimitiveType.Cube);
            part.name = name;
            part.transform.SetParent(parent, false);
            part.transform.localPosition = localPosition;
            part.transform.localScale = size;
            part.GetComponent<Renderer>().sharedMaterial = material;
            if (!collider)
            {
                // The cube primitive comes with a BoxCollider; removing it leaves a part that is
                // only visual.
                Object.Destroy(part.GetComponent<Collider>());
            }
        }
    }
}
