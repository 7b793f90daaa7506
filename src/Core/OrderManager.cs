/*
 * Sells catalog entries for tokens and turns purchases into packages at the exit door. For an
 * ordinary entry, TryOrder finds the matching ItemDataSO, charges the price and queues a
 * PendingOrder. The order is due at the current TimeManager minute plus the delivery time. Update
 * delivers orders once that minute is reached, and each new day from DayManager delivers whatever
 * is still waiting. A service entry brings no item: it charges a price scaled by the item's wear
 * and resets that wear at once through ItemUsageManager. Delivered packages are laid out in a
 * three-wide grid in front of the exit door, with a synthesized sound and a HUD notice.
 */
using System.Collections.Generic;
using Project.Data;
using Project.Interaction;
using Project.UI;
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Gündüz katalogdan sipariş verilir; eşya birkaç oyun dakikası sonra çıkış kapısının
    /// önüne paket olarak gelir. Bakım siparişleri eşya getirmez, eskimeyi anında sıfırlar.
    /// Bekleyen siparişler yeni gün başladığında hemen teslim edilir.
    /// </summary>
    [DisallowMultipleComponent]
    public class OrderManager : MonoBehaviour
    {
        /// <summary>
        /// Katalogdaki bir satır: satın alınabilir bir eşya ya da bir bakım hizmeti.
        /// </summary>
        [System.Serializable]
        public class CatalogEntry
        {
            /// <summary>
            /// For an item entry, this is the type FindItem delivers. For a service entry, it is
            /// the type whose wear is read and then reset.
            /// </summary>
            public ItemType itemType;
            public string displayName;
            public string description;
            /// <summary>
            /// This is the price before the SupplierContract discount. For services, the discounted
            /// price is also multiplied by the current wear.
            /// </summary>
            public int basePrice;
            [Tooltip("Bakım: eşya gelmez, eskime anında sıfırlanır. Fiyat eskimeyle orantılıdır.")]
            public bool isService;
        }

        /// <summary>
        /// Floor for a service's rounded price, so a barely worn item still costs something.
        /// Ordinary entries have a floor of 1.
        /// </summary>
        private const int MinServicePrice = 3;
        /// <summary>Bu eskimenin altındaki bir eşya için hizmet siparişi verilmez.</summary>
        private const float MinServiceWear = 0.05f;

        /// <summary>
        /// The first instance to run Awake claims this. Any later instance destroys its own
        /// component.
        /// </summary>
        public static OrderManager Instance { get; private set; }

        [Header("Delivery")]
        [Tooltip("Siparişin kapıya gelme süresi (oyun dakikası).")]
        [SerializeField] private int deliveryMinutes = 25;
        /// <summary>
        /// Added to the door position to give the centre column of the first row.
        /// </summary>
        [Tooltip("Paketlerin kapının önündeki konumu.")]
        [SerializeField] private Vector3 doorOffset = new Vector3(0f, 0f, 0.85f);
        /// <summary>
        /// Distance between neighbouring grid columns, and also between rows.
        /// </summary>
        [SerializeField] private float packageSpacing = 0.55f;

        [Header("Catalog")]
        [SerializeField] private List<CatalogEntry> catalog = new List<CatalogEntry>
        {
            new CatalogEntry { itemType = ItemType.Ammo, displayName = "Shell Box", description = "Reloads the shotgun once.", basePrice = 12 },
            new CatalogEntry { itemType = ItemType.GeneratorTool, displayName = "Repair Kit", description = "Fresh generator tool, 3 repairs.", basePrice = 22 },
            new CatalogEntry
            {
                itemType = ItemType.Shotgun, displayName = "Shotgun Overhaul",
                description = "Clears the wear. Price rises with wear.", basePrice = 45, isService = true
            },
            new CatalogEntry
            {
                itemType = ItemType.UVDetector, displayName = "UV Recalibration",
                description = "Clears the wear. Price rises with wear.", basePrice = 35, isService = true
            },
            new CatalogEntry { itemType = ItemType.Shotgun, displayName = "New Shotgun", description = "Replaces a broken weapon.", basePrice = 70 },
            new CatalogEntry { itemType = ItemType.UVDetector, displayName = "New UV Detector", description = "Replaces a broken detector.", basePrice = 55 }
        };

        /// <summary>
        /// This list is unsorted, so Update checks every entry each frame.
        /// </summary>
        private readonly List<PendingOrder> pendingOrders = new List<PendingOrder>();
        /// <summary>
        /// Picked-up packages become destroyed objects that Unity compares equal to null. They are
        /// pruned before counting or choosing a new spot, so freed spots get reused.
        /// </summary>
        private readonly List<DeliveryPackage> packagesAtDoor = new List<DeliveryPackage>();
        private Dictionary<ItemType, ItemDataSO> itemLookup;
        /// <summary>
        /// Kept so OnDestroy unsubscribes from the same DayManager it subscribed to.
        /// </summary>
        private DayManager boundDayManager;
        private AudioSource audioSource;
        private AudioClip deliveryClip;

        public IReadOnlyList<CatalogEntry> Catalog => catalog;
        public IReadOnlyList<PendingOrder> PendingOrders => pendingOrders;
        public int PackagesAtDoor
        {
            get
            {
                packagesAtDoor.RemoveAll(p => p == null);
                return packagesAtDoor.Count;
            }
        }

        public class PendingOrder
        {
            public ItemDataSO Item;
            public int DueShiftMinute;
        }

        private void Awake()
        {
            // Only this component is destroyed; the GameObject and its other components stay.
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;

            // A spatialBlend of 0 makes the delivery sound fully 2D, so it is heard at the same
            // volume wherever the player is.
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f;
            deliveryClip = CreateDeliveryClip();
        }

        private void Start()
        {
            // Without a GameManager and DayManager here, nothing subscribes, and orders arrive
            // only through Update's time check.
            if (GameManager.Instance != null && GameManager.Instance.DayManager != null)
            {
                boundDayManager = GameManager.Instance.DayManager;
                boundDayManager.OnDayStarted += HandleDayStarted;
            }
        }

        private void OnDestroy()
        {
            if (boundDayManager != null)
            {
                boundDayManager.OnDayStarted -= HandleDayStarted;
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (pendingOrders.Count == 0 || TimeManager.Instance == null)
            {
                return;
            }

            int elapsed = TimeManager.Instance.ElapsedMinutes;
            // Looping backwards means RemoveAt(i) shifts only entries that were already checked.
            // With due minutes [30, 10] at minute 20, index 1 is delivered and removed, then index
            // 0 stays.
            for (int i = pendingOrders.Count - 1; i >= 0; i--)
            {
                if (elapsed >= pendingOrders[i].DueShiftMinute)
                {
                    Deliver(pendingOrders[i]);
                    pendingOrders.RemoveAt(i);
                }
            }
        }

        private void HandleDayStarted(int day)
        {
            // Orders are delivered whatever their due minute, and the list is cleared only after
            // every one has been handed off.
            foreach (var order in pendingOrders)
            {
                Deliver(order);
            }

            pendingOrders.Clear();
        }

        /// <summary>Tedarikçi Sözleşmesi'nin her seviyesi fiyatlardan %15 indirir.</summary>
        public int PriceOf(CatalogEntry entry)
        {
            // Worked example: "Shotgun Overhaul" at tier 1 gives 45 × 0.85 = 38.25. At 50% wear
            // that becomes 19.125, which rounds to 19 tokens.
            int tier = UpgradeManager.Instance != null ? UpgradeManager.Instance.TierOf("SupplierContract") : 0;
            float price = entry.basePrice * (1f - 0.15f * tier);

            // Bir servis siparişi yalnızca aktif olarak aşınmış bir şey için verilebilir
            // (<see cref="IsAvailable"/>) ve onu aldığında eskime sıfırlanır; fiyat ne
            // kadar yıpranmışsa o kadar yükselir (neredeyse tam aşınmışsa en yüksek).
            if (entry.isService)
            {
                price *= WearOf(entry);
            }

            // Rounding happens after the wear multiplier. At 5% wear the same service gives 38.25
            // × 0.05 ≈ 1.9, which rounds to 2 and is raised to the floor of 3.
            return Mathf.Max(entry.isService ? MinServicePrice : 1, Mathf.RoundToInt(price));
        }

        /// <summary>0..1, ne kadar yıpranmış (1 = tam aşınmış).</summary>
        public float WearOf(CatalogEntry entry)
        {
            // With no usage manager, wear reads as 0, which keeps every service unavailable.
            if (Inventory.ItemUsageManager.Instance == null)
            {
                return 0f;
            }

            return Inventory.ItemUsageManager.Instance.WearOf(entry.itemType);
        }

        /// <summary>Bakım yalnızca eşya <see cref="MinServiceWear"/> kadar aşınmışsa sipariş edilebilir;
        /// normal eşyalar her zaman sipariş edilebilir.</summary>
        public bool IsAvailable(CatalogEntry entry)
        {
            return !entry.isService || WearOf(entry) >= MinServiceWear;
        }

        /// <summary>Express Kurye'nin her seviyesi teslimat süresini %30 kısaltır (en az 5 dakika).</summary>
        public int CurrentDeliveryMinutes
        {
            get
            {
                int tier = UpgradeManager.Instance != null ? UpgradeManager.Instance.TierOf("ExpressCourier") : 0;
                // With the default 25 minutes, tier 1 gives 17.5, which rounds to 18. Tier 2 gives
                // 10. Tier 3 gives 2.5, which rounds to 2 and is raised to the 5-minute floor.
                return Mathf.Max(5, Mathf.RoundToInt(deliveryMinutes * (1f - 0.3f * tier)));
            }
        }

        public bool TryOrder(CatalogEntry entry, out string feedback)
        {
            // Services skip the item lookup and the delivery queue entirely.
            if (entry.isService)
            {
                return TryService(entry, out feedback);
            }

            // Stock is checked before any tokens are spent, so a missing item costs nothing.
            ItemDataSO item = FindItem(entry.itemType);
            if (item == null)
            {
                feedback = "<color=#ff5544>" + entry.displayName + " is out of stock.</color>";
                return false;
            }

            int price = PriceOf(entry);
            // A missing EconomyManager is reported with the same "not enough tokens" message as a
            // failed spend.
            if (EconomyManager.Instance == null ||
                !EconomyManager.Instance.TrySpendTokens(price, "Order: " + entry.displayName))
            {
                feedback = "<color=#ff5544>NOT ENOUGH TOKENS (" + price + " T)</color>";
                return false;
            }

            // The delivery time is fixed when the order is placed, so a later ExpressCourier
            // upgrade does not speed up orders already queued. Without a TimeManager, Update never
            // delivers, so the order waits for the next day start.
            int now = TimeManager.Instance != null ? TimeManager.Instance.ElapsedMinutes : 0;
            pendingOrders.Add(new PendingOrder { Item = item, DueShiftMinute = now + CurrentDeliveryMinutes });
            if (UpgradeManager.Instance != null)
            {
                UpgradeManager.Instance.PlayPurchaseSound();
            }
            feedback = entry.displayName + " ordered.";
            return true;
        }

        private bool TryService(CatalogEntry entry, out string feedback)
        {
            if (!IsAvailable(entry))
            {
                feedback = "No wear to service.";
                return false;
            }

            int price = PriceOf(entry);
            if (EconomyManager.Instance == null || !EconomyManager.Instance.TrySpendTokens(price, entry.displayName))
            {
                feedback = "<color=#ff5544>NOT ENOUGH TOKENS (" + price + " T)</color>";
                return false;
            }

            // The instance cannot be null here. Without it WearOf returns 0, which is below
            // MinServiceWear, so IsAvailable would already have rejected the order.
            Inventory.ItemUsageManager.Instance.ServiceItem(entry.itemType);
            if (UpgradeManager.Instance != null)
            {
                UpgradeManager.Instance.PlayPurchaseSound();
            }

            feedback = entry.displayName + " complete.";
            return true;
        }

        private ItemDataSO FindItem(ItemType type)
        {
            if (itemLookup == null)
            {
                itemLookup = new Dictionary<ItemType, ItemDataSO>();
            }

            // A cached entry whose asset has been destroyed compares as null, which triggers a
            // fresh scan.
            if (itemLookup.TryGetValue(type, out ItemDataSO cached) && cached != null)
            {
                return cached;
            }

            // This returns the first loaded asset with a matching type. A miss is not cached, so
            // every lookup for that type scans again.
            var all = Resources.FindObjectsOfTypeAll<ItemDataSO>();
            foreach (var item in all)
            {
                if (item != null && item.ItemType == type)
                {
                    itemLookup[type] = item;
                    return item;
                }
            }

            return null;
        }

        private void Deliver(PendingOrder order)
        {
            // An order with no item spawns nothing, yet callers still remove it from the queue.
            if (order.Item == null)
            {
                return;
            }

            packagesAtDoor.RemoveAll(p => p == null);
            // The index is taken after pruning, so the new package fills the next free grid
            // position.
            int index = packagesAtDoor.Count;
            DeliveryPackage package = DeliveryPackage.Create(order.Item, DeliverySpot(index));
            packagesAtDoor.Add(package);

            if (deliveryClip != null)
            {
                audioSource.PlayOneShot(deliveryClip, 0.7f);
            }

            if (PlayerHUD.Instance != null)
            {
                PlayerHUD.Instance.ShowNotice("DELIVERY AT THE EXIT DOOR");
            }
        }

        private Vector3 DeliverySpot(int index)
        {
            var door = FindAnyObjectByType<ShiftExitDoor>();
            Vector3 basePos = door != null ? door.transform.position : transform.position;
            // The column runs -1, 0, 1 around the door offset, and each row holds three packages.
            // Index 4 gives column 0, row 1.
            int column = index % 3 - 1;
            int row = index / 3;
            Vector3 spot = basePos + doorOffset + new Vector3(column * packageSpacing, 0f, row * packageSpacing);

            float groundY = 0f;
            // The ray starts 1.2 units above the door's height and checks 5 units down on all
            // layers, ignoring triggers. If it hits nothing, the ground is taken as y = 0.
            if (Physics.Raycast(new Vector3(spot.x, basePos.y + 1.2f, spot.z), Vector3.down,
                out RaycastHit hit, 5f, ~0, QueryTriggerInteraction.Ignore))
            {
                groundY = hit.point.y;
            }

            // The package is placed half a unit above the ground that was found.
            return new Vector3(spot.x, groundY + 0.5f, spot.z);
        }

        private static AudioClip CreateDeliveryClip()
        {
            int sampleRate = 44100;
            float duration = 0.7f;
            // 44100 × 0.7 gives 30870 mono samples.
            int samples = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                // alçak bir tok vuruş + gecikmeli tiz ton, hızlı sönüm
                float low = Mathf.Sin(2f * Mathf.PI * 70f * t) * Mathf.Exp(-t * 14f) * 0.8f;
                // A 990 Hz tone that starts at 0.25 s and decays from that moment, giving a
                // second, higher note.
                float high = t > 0.25f
                    ? Mathf.Sin(2f * Mathf.PI * 990f * t) * Mathf.Exp(-(t - 0.25f) * 8f) * 0.18f
                    : 0f;
                data[i] = low + high;
            }

            // The clip is mono and not streamed; SetData then fills it from sample 0.
            var clip = AudioClip.Create("Delivery", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
