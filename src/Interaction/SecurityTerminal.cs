/*
 * Puts the player into and out of a security terminal session. Interact or OpenForCutscene opens
 * it: the frame is recorded, this becomes the static ActiveTerminal, the interacting player's
 * movement is locked and OnAccessStateChanged(true) is raised. CloseTerminal reverses these, sets
 * JustClosedThisFrame and raises the event with false. Update closes the session on a back press,
 * E or the pad interact button, except in the opening frame or during a cutscene. When the
 * diegetic display is used, Awake adds a CRTTerminalDisplay.
 */
using System;
using UnityEngine;
using Project.Player;
using Project.Core;
using Project.UI;
using Project.Data;

namespace Project.Interaction
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class SecurityTerminal : MonoBehaviour, IInteractable
    {
        public static SecurityTerminal ActiveTerminal { get; private set; }
        public static bool IsAnyAccessing => ActiveTerminal != null && ActiveTerminal.IsAccessing;
        /// <summary>
        /// True from CloseTerminal until this terminal's LateUpdate, so code running later in the
        /// same frame can tell the terminal was just closed.
        /// </summary>
        public static bool JustClosedThisFrame { get; private set; }

        public event Action<bool> OnAccessStateChanged;

        [Header("Prompts")]
        [SerializeField] private string accessPrompt = "E - Access Security Terminal";

        [Header("Database Reference")]
        [Tooltip("Personnel database asset containing authorized roster for the current shift.")]
        [SerializeField] private PersonnelDatabaseSO personnelDatabase;

        [Header("Display Configuration")]
        [Tooltip("If true, the terminal is driven by the diegetic in-world CRT display and legacy OnGUI is bypassed.")]
        [SerializeField] private bool useDiegeticDisplay = true;

        public bool IsAccessing => isAccessing;
        public bool CanInteract => true;
        public PersonnelDatabaseSO Database => personnelDatabase;
        public bool UseDiegeticDisplay { get => useDiegeticDisplay; set => useDiegeticDisplay = value; }

        private bool isAccessing;
        /// <summary>
        /// Frame of opening, kept so the key press that opened the terminal is not read again as a
        /// close in that frame's Update.
        /// </summary>
        private int openedFrame = -1;
        private FirstPersonController cachedPlayerController;

        private void Awake()
        {
            if (useDiegeticDisplay && GetComponent<CRTTerminalDisplay>() == null)
            {
                gameObject.AddComponent<CRTTerminalDisplay>();
            }
        }

        public string GetInteractionPrompt()
        {
            return isAccessing ? string.Empty : accessPrompt;
        }

        public void Interact(GameObject interactor)
        {
            if (isAccessing) return;
            // Only a FirstPersonController on the interactor object itself is found; without one,
            // movement is not locked.
            cachedPlayerController = interactor.GetComponent<FirstPersonController>();
            OpenTerminal();
        }

        public void OpenForCutscene()
        {
            if (!isAccessing)
            {
                // Clearing the cached controller means a cutscene open locks no movement and its
                // close unlocks none.
                cachedPlayerController = null;
                OpenTerminal();
            }
        }

        public void SetDatabase(PersonnelDatabaseSO database)
        {
            personnelDatabase = database;
        }

        private void OpenTerminal()
        {
            isAccessing = true;
            openedFrame = Time.frameCount;
            ActiveTerminal = this;

            if (cachedPlayerController != null)
            {
                cachedPlayerController.IsMovementLocked = true;
            }

            OnAccessStateChanged?.Invoke(true);
        }

        public void CloseTerminal()
        {
            if (!isAccessing) return;
            isAccessing = false;
            // ActiveTerminal is cleared only if it still points at this terminal.
            if (ActiveTerminal == this) ActiveTerminal = null;

            if (cachedPlayerController != null)
            {
                cachedPlayerController.IsMovementLocked = false;
            }

            JustClosedThisFrame = true;
            OnAccessStateChanged?.Invoke(false);
        }

        private void Update()
        {
            if (!isAccessing)
                return;

            // During a cutscene no input closes the terminal, so CloseTerminal has to be called
            // from elsewhere.
            if (Time.frameCount == openedFrame || GameManager.IsCutscene)
                return;

            if (GameInput.BackPressed
                || Input.GetKeyDown(KeyCode.E)
                || GameInput.PadInteractPressed)
            {
                CloseTerminal();
            }
        }

        private void LateUpdate()
        {
            if (JustClosedThisFrame)
            {
                JustClosedThisFrame = false;
            }
        }

        private void OnGUI()
        {
            // Diegetic display mode drives its own screens directly on world-space CRT geometry;
            // legacy full-screen OnGUI access screen is suppressed to prevent duplicate rendering.
            if (useDiegeticDisplay)
            {
                return;
            }
        }
    }
}
