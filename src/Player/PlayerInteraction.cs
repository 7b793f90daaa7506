using Project.Checkpoint;
using Project.Core;
using Project.Interaction;
using Project.Level;
using Project.NPC;
using Project.Scientist;
using Project.UI;
using System;
using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Casts a ray from the player's camera center and detects objects implementing <see cref="IInteractable"/>.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerInteraction : MonoBehaviour
    {
        [Header("References")]

        [Tooltip("Player camera used as the ray origin. If null, finds MainCamera automatically.")]
        [SerializeField] private Camera playerCamera;

        [Header("Raycast Settings")]

        [Tooltip("Maximum interaction distance in meters.")]
        [SerializeField] private float interactionDistance = 5.5f;

        [Tooltip("Physics layers checked for interaction.")]
        [SerializeField] private LayerMask interactionLayer = ~0;

        [Header("Input Settings")]

        [Tooltip("Key used to trigger interactions.")]
        [SerializeField] private KeyCode interactKey = KeyCode.E;

        [Header("Aim Assist")]

        [Tooltip("Kulübedeki bilim insanına bakış için izin verilen sapma (derece).")]
        [SerializeField] private float scientistAimAssistDegrees = 9f;

        private IInteractable currentInteractable;
        private string currentPrompt = string.Empty;

        /// <summary>
        /// Raised when the visible prompt text changes.
        /// </summary>
        public event Action<string> OnPromptUpdated;

        /// <summary>
        /// Current interactable under the crosshair.
        /// </summary>
        public IInteractable CurrentInteractable => currentInteractable;

        /// <summary>
        /// Prompt text of the current interactable, as returned by <see cref="IInteractable.GetInteractionPrompt"/>.
        /// </summary>
        public string CurrentPrompt => currentPrompt;

        /// <summary>
        /// Whether an interactable is currently targeted.
        /// </summary>
        public bool HasInteractableTarget => currentInteractable != null;

        /// <summary>
        /// The camera is looked up first among children, then Camera.main. If both are missing it
        /// stays null, and detection does nothing every frame. A PlayerHUD is added only when none
        /// exists anywhere in the scene.
        /// </summary>
        private void Awake()
        {
            if (playerCamera == null)
            {
                playerCamera = GetComponentInChildren<Camera>();

                if (playerCamera == null)
                {
                    playerCamera = Camera.main;
                }
            }

            if (FindFirstObjectByType<PlayerHUD>() == null)
            {
                gameObject.AddComponent<PlayerHUD>();
            }
        }

        private void Update()
        {
            // Detection runs before input, so a press acts on this frame's target and not last
            // frame's.
            DetectInteractable();
            HandleInteractionInput();
        }

        /// <summary>
        /// Performs a center-screen raycast and records any interactable hit.
        /// </summary>
        private void DetectInteractable()
        {
            if (playerCamera == null)
            {
                return;
            }

            // Viewport (0.5, 0.5) is the screen center at any resolution.
            Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

            // Walk every hit front-to-back: the first usable interactable wins,
            // and the first blocking solid ends the search.
            IInteractable found = null;
            string foundPrompt = string.Empty;

            RaycastHit[] hits = Physics.RaycastAll(ray, interactionDistance, interactionLayer);
            // RaycastAll gives hits in no fixed order. Without this sort, a wall farther away
            // could stop the search before a nearer interactable, or the reverse. No hits leaves
            // the array empty, and found stays null.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                // Searching parents lets a child collider stand for its interactable.
                IInteractable candidate = hit.collider.GetComponentInParent<IInteractable>();

                // An interactable with CanInteract false is passed over. The ray keeps going past
                // it unless it is also a blocking wall.
                if (candidate != null && candidate.CanInteract)
                {
                    found = candidate;
                    foundPrompt = candidate.GetInteractionPrompt();
                    break;
                }

                // Nothing behind a blocking solid is reachable.
                if (OcclusionWall.Blocks(hit.collider))
                {
                    break;
                }
            }

            // Aim assist for the scientist waiting at the booth: when nothing was
            // hit, accept a look within a small angle of the scientist's chest,
            // in range and not behind a wall.
            if (found == null && CheckpointManager.Instance != null)
            {
                NPCController scientist = CheckpointManager.Instance.CurrentNPC;

                if (scientist != null && scientist.IsWaitingAtBooth)
                {
                    ScientistComponent scientistComponent = scientist.GetComponent<ScientistComponent>();

                    if (scientistComponent != null && scientistComponent.CanInteract)
                    {
                        // This aims 0.45 above the scientist's pivot. A pivot at y = 2 gives a
                        // target at y = 2.45.
                        Vector3 chestPoint = scientist.transform.position + Vector3.up * 0.45f;
                        Vector3 toScientist = chestPoint - playerCamera.transform.position;
                        float distance = toScientist.magnitude;

                        // The assist reaches one meter farther than the ray. With the default 5.5
                        // it accepts up to 6.5 m, within 9 degrees of the view direction.
                        if (distance <= interactionDistance + 1f
                            && Vector3.Angle(playerCamera.transform.forward, toScientist) <= scientistAimAssistDegrees
                            && !IsBlockedByWall(playerCamera.transform.position, toScientist, distance, scientist.transform))
                        {
                            found = scientistComponent;
                            foundPrompt = scientistComponent.GetInteractionPrompt();
                        }
                    }
                }
            }

            // While seated, the occupied chair is the fallback target when nothing
            // else was found.
            SeatableChair breakChair = SeatableChair.Occupied;

            // The chair is used only when neither the ray nor the aim assist found anything.
            if (found == null && breakChair != null && breakChair.CanInteract)
            {
                found = breakChair;
                foundPrompt = breakChair.GetInteractionPrompt();
            }

            // Both target and text are compared, because the same target can change its prompt.
            // The event fires only on a change, not every frame.
            if (currentInteractable != found || currentPrompt != foundPrompt)
            {
                currentInteractable = found;
                currentPrompt = foundPrompt;
                OnPromptUpdated?.Invoke(currentPrompt);
            }
        }

        /// <summary>
        /// Whether any <see cref="OcclusionWall"/> sits between the player and the
        /// given point (the scientist's aim assist): ignores the target's own colliders.
        /// </summary>
        /// <param name="origin">Ray origin, the camera.</param>
        /// <param name="direction">Ray direction, origin to target.</param>
        /// <param name="distance">Distance from origin to target.</param>
        /// <param name="ignore">The scientist's own transform.</param>
        /// <returns>True while a wall blocks.</returns>
        private bool IsBlockedByWall(Vector3 origin, Vector3 direction, float distance, Transform ignore)
        {
            // These hits are not sorted, since any blocking wall in the span is enough to return
            // true. Walls on layers outside interactionLayer are not seen.
            foreach (RaycastHit hit in Physics.RaycastAll(origin, direction, distance, interactionLayer))
            {
                // IsChildOf is also true for the scientist's own transform, so its root collider
                // is skipped too.
                if (hit.collider.transform.IsChildOf(ignore))
                {
                    continue;
                }

                if (OcclusionWall.Blocks(hit.collider))
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleInteractionInput()
        {
            // While an overlay is open, or on the frame it closed, the same keys
            // belong to it, so no interaction fires here.
            if (currentInteractable == null
                || ScientistDialogueUI.IsOpen
                || ScientistDialogueUI.JustClosedThisFrame
                || SecurityTerminal.IsAnyAccessing
                || SecurityTerminal.JustClosedThisFrame
                || IDCardPhysical.IsAnyInspecting
                || IDCardPhysical.JustClosedThisFrame
                || !GameManager.IsGameplayInputAllowed)
            {
                // Losing the target, or an overlay opening, cancels a hold in progress and reports
                // zero progress to it.
                ResetHold();
                return;
            }

            // Hold interactables never take the press path. They fire only when a hold completes.
            if (currentInteractable is IHoldInteractable hold)
            {
                HandleHoldInteraction(hold);
                return;
            }

            // Moving from a hold target to a press target clears any leftover hold progress.
            ResetHold();

            // GetKeyDown is true only on the frame of the press, so keeping the key held does not
            // repeat the interaction.
            if (Input.GetKeyDown(interactKey) || GameInput.PadInteractPressed)
            {
                currentInteractable.Interact(gameObject);
            }
        }

        private void HandleHoldInteraction(IHoldInteractable hold)
        {
            if (!Input.GetKey(interactKey) && !GameInput.PadInteractHeld)
            {
                ResetHold();
                return;
            }

            // A new hold target mid-hold restarts the timer and zeroes the old target's progress.
            if (!ReferenceEquals(holdTarget, hold))
            {
                ResetHold();
                holdTarget = hold;
            }

            holdTimer += Time.deltaTime;
            // The 0.01 floor avoids dividing by a zero or negative duration. With HoldDuration 2,
            // half a second of holding gives 0.25.
            float progress = Mathf.Clamp01(holdTimer / Mathf.Max(0.01f, hold.HoldDuration));

            hold.OnHoldProgress(progress);

            if (progress >= 1f)
            {
                // The hold is reset before Interact, so the target sees progress 0 first. If the
                // key stays held on a hold target, a fresh hold starts next frame.
                ResetHold();
                hold.Interact(gameObject);
            }
        }

        private IHoldInteractable holdTarget;
        private float holdTimer;

        private void ResetHold()
        {
            if (holdTarget != null)
            {
                holdTarget.OnHoldProgress(0f);
            }

            holdTarget = null;
            holdTimer = 0f;
        }

        private void OnDrawGizmosSelected()
        {
            if (playerCamera == null)
            {
                return;
            }

            Gizmos.color = Color.cyan;
            Gizmos.DrawRay(playerCamera.transform.position, playerCamera.transform.forward * interactionDistance);
        }
    }
}
