/*
 * Acts as a pressable remote for a Door. Each interaction is forwarded to Door.SetDoorState with
 * the opposite of the door's current state, and plays the press animation of a visual that
 * registered itself through Visual. The door comes from the inspector or SetTargetDoor; failing
 * both, Start takes the CheckpointManager's security door. The button goes inert once its door is
 * missing or locked.
 */
using Project.Checkpoint;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Güvenlik kapısıyla eşleştirilmiş kumanda düğmesi.
    /// Etkileşimli (E) bir düğme olarak kapıyı açar veya kapatır; tüm state
    /// değişimi tek noktada (Door.SetDoorState) toplanır.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class DoorControlButton : MonoBehaviour, IInteractable
    {
        [Header("Target")]
        [SerializeField] private Door targetDoor;

        [Header("Prompts")]
        [SerializeField] private string openPrompt = "E - Open Security Door";
        [SerializeField] private string closePrompt = "E - Close Security Door";

        [Header("Visual")]
        [SerializeField] private Color buttonColor = new Color(1f, 0.75f, 0.1f);

        public Door TargetDoor => targetDoor;
        public Color ButtonColor => buttonColor;

        /// <summary>DeskButtonVisual Awake içinde set eder; Press animasyonu bu üzerinden tetiklenir.</summary>
        public DeskButtonVisual Visual { get; set; }

        /// <summary>Kapı sonradan SetLocked(true) edilirse buton da pasife geçer.</summary>
        public bool CanInteract => targetDoor != null && !targetDoor.IsLocked;

        private void Start()
        {
            if (targetDoor == null && CheckpointManager.Instance != null)
            {
                targetDoor = CheckpointManager.Instance.SecurityDoor;
                if (targetDoor == null)
                {
                    Debug.LogWarning($"[DoorControlButton] '{name}' bir kapıya bağlı değil ve CheckpointManager'da güvenlik kapısı yok.");
                }
            }
        }

        private void Awake()
        {
            // Tints the first renderer found on this object or its children. Unity's material
            // getter gives that renderer its own material instance, so other objects sharing the
            // asset keep their colour.
            Renderer paint = GetComponentInChildren<Renderer>();
            if (paint != null)
            {
                paint.material.color = buttonColor;
            }
        }

        public void SetTargetDoor(Door door)
        {
            targetDoor = door;
        }

        public string GetInteractionPrompt()
        {
            if (targetDoor == null) return string.Empty;
            if (targetDoor.IsOpen) return closePrompt;
            // The staff note is added only while the door is closed, because the open case
            // returned above.
            if (CheckpointManager.Instance != null && CheckpointManager.Instance.IsNPCWaitingForDoor)
            {
                return openPrompt + " (staff waiting)";
            }
            return openPrompt;
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract) return;
            if (Visual != null)
            {
                Visual.Press();
            }
            // Unlike Door.Interact, this does not wait for a running swing, so a press mid-swing
            // reverses the door from its current angle. It also does not consult the door's
            // allowDirectInteraction setting.
            targetDoor.SetDoorState(!targetDoor.IsOpen);
        }
    }
}
