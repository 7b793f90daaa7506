/*
 * Authored item definition holding an id, a display name, a gameplay type and the prefabs and
 * sizes used to show the item in hand and on the floor. Every field is private and serialized,
 * exposed only through getter properties, so runtime code reads these values through this type and
 * cannot change them. No value is checked here.
 */
using UnityEngine;

namespace Project.Data
{
    /// <summary>
    /// Represents a unique collectible or equippable item in the game world (e.g., Log Sticks, Key Cards, Lantern).
    /// </summary>
    [CreateAssetMenu(fileName = "Item_New", menuName = "Project/Data/Item Data")]
    public class ItemDataSO : ScriptableObject
    {
        [Header("Identification")]
        [Tooltip("Unique string identifier for this item.")]
        [SerializeField] private string itemId = "item_id";

        [Tooltip("Display name shown on HUD and prompts.")]
        [SerializeField] private string itemName = "Item Name";

        [Tooltip("Core gameplay type of the item.")]
        [SerializeField] private ItemType itemType = ItemType.None;

        [Header("Visual & Prefab References")]
        [Tooltip("3D world prefab spawned when this item is dropped onto the floor.")]
        [SerializeField] private GameObject worldPrefab;

        [Tooltip("Sadece görsel model prefab'ı (collider/script yok). Eldeki görünüm ve worldPrefab'ı olmayan bırakılmış eşya için kullanılır.")]
        [SerializeField] private GameObject modelPrefab;

        [Tooltip("Eldeyken modelin en uzun kenarı (metre). Modeller farklı boyutta içe aktarıldığı için ölçek bu değere göre otomatik hesaplanır.")]
        [SerializeField] private float heldModelSize = 0.35f;

        [Tooltip("Model eldeyken uygulanan yerel dönüş (derece). Örn. namlusu +X'e bakan pompalı için Y = -90.")]
        [SerializeField] private Vector3 heldModelEuler = Vector3.zero;

        [Tooltip("Eldeyken tutma noktasına göre ek konum kaydırması (metre).")]
        [SerializeField] private Vector3 heldModelOffset = Vector3.zero;

        [Tooltip("Yere bırakıldığında modelin en uzun kenarı (metre).")]
        [SerializeField] private float droppedModelSize = 0.4f;

        [Tooltip("Optional color tint for placeholder visual representation.")]
        [SerializeField] private Color debugColor = Color.white;

        [TextArea(2, 4)]
        [SerializeField] private string description = string.Empty;

        public string ItemId => itemId;
        public string ItemName => itemName;
        public ItemType ItemType => itemType;
        /// <summary>
        /// These return references to the assigned prefab assets, not instances.
        /// </summary>
        public GameObject WorldPrefab => worldPrefab;
        public GameObject ModelPrefab => modelPrefab;
        public float HeldModelSize => heldModelSize;
        public Vector3 HeldModelEuler => heldModelEuler;
        public Vector3 HeldModelOffset => heldModelOffset;
        public float DroppedModelSize => droppedModelSize;
        public Color DebugColor => debugColor;
        public string Description => description;
    }
}
