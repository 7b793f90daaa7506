using UnityEngine;
using Project.NPC;
using Project.Player;
using Project.Data;
using Project.Skinwalker;
using Project.UI;
using Project.Inventory;
using Project.Interaction;

namespace Project.Scientist
{
    /// <summary>
    /// Main component for a scientist NPC waiting at the export booth.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(NPCController))]
    public class ScientistComponent : MonoBehaviour, IInteractable
    {
        [Header("Scientist Static Knowledge")]
        [Tooltip("The ScriptableObject defining this scientist's identity and true answers.")]
        [SerializeField] private ScientistDataSO scientistData;

        [Header("Threat Reaction")]
        [Tooltip("Tepki için silahın kesintisiz doğrultulu kalması gereken süre (sn).")]
        [SerializeField] private float aimSecondsBeforeReaction = 0.6f;
        [Tooltip("Bir tepkiden sonra yenisi için geçmesi gereken süre (sn). Silahı çekip yeniden doğrultmak yeni cümle getirmez.")]
        [SerializeField] private float threatCooldownSeconds = 14f;

        private NPCController npcController;
        private PlayerInteraction playerInteraction;
        private PlayerUVScanner uvScanner;
        private float aimTimer;
        private float nextThreatTime;

        // Process-wide "torba" (bag) shuffle: aynı bekçi tüm threat cümlelerini
        // tükettikten sonra torba yeniden karıştırılır.
        private static readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> ThreatBags
            = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();

        // Bir turun sonraki tekrarda ilk oynatılmasını engellemek için SON
        // oynatılan cümleyi tut.
        private static readonly System.Collections.Generic.Dictionary<string, string> LastThreatLine
            = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// The associated static data.
        /// </summary>
        public ScientistDataSO ScientistData => scientistData;

        /// <summary>
        /// The associated NPC controller.
        /// </summary>
        public NPCController Controller => npcController;

        /// <summary>
        /// True while this component can currently receive interaction input.
        /// </summary>
        public bool CanInteract => npcController != null && npcController.IsWaitingAtBooth && !ScientistDialogueUI.IsOpen;

        private void Awake()
        {
            npcController = GetComponent<NPCController>();
        }

        private void Update()
        {
            // Data may arrive later through Initialize, so reactions stay off until then.
            if (scientistData == null || npcController == null)
            {
                return;
            }

            // Sadece sandalyede durup sıra bekleyen bekçi tepki verir.
            if (!npcController.IsWaitingAtBooth || ScientistDialogueUI.IsOpen || !IsBeingThreatened())
            {
                // Any break in the aim resets the timer, so the aim must be held without
                // interruption. nextThreatTime is not reset, so re-aiming cannot skip the
                // cooldown.
                aimTimer = 0f;
                return;
            }

            aimTimer += Time.deltaTime;
            // With the defaults, aiming from t=10 gives a line at 10.6, and the next line comes no
            // earlier than 24.6.
            if (aimTimer < aimSecondsBeforeReaction || Time.time < nextThreatTime)
            {
                return;
            }

            string line = NextThreatLine();
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            // The cooldown starts only when a line was found. With no reactions, the lookup runs
            // again every frame while aimed.
            nextThreatTime = Time.time + threatCooldownSeconds;
            string speaker = scientistData.IdentityData != null ? scientistData.IdentityData.EmployeeName : "Scientist";
            if (PlayerHUD.Instance != null)
            {
                PlayerHUD.Instance.ShowSubtitle(speaker, line);
            }
        }

        private bool IsBeingThreatened()
        {
            if (playerInteraction == null)
            {
                // Lookups repeat each frame until a player is found, then stay cached.
                playerInteraction = FindAnyObjectByType<PlayerInteraction>();
            }
            if (uvScanner == null)
            {
                uvScanner = FindAnyObjectByType<PlayerUVScanner>();
            }
            // Only the scientist the player is currently targeting counts as threatened.
            if (playerInteraction == null || playerInteraction.CurrentInteractable != (IInteractable)this)
            {
                return false;
            }

            // With no inventory manager, only the UV scanner can count as a threat.
            ItemDataSO held = InventoryManager.Instance != null ? InventoryManager.Instance.SelectedItem : null;
            bool shotgunThreat = held != null && held.ItemType == ItemType.Shotgun;
            bool uvThreat = uvScanner != null && uvScanner.IsScanning;
            return shotgunThreat || uvThreat;
        }

        // Static bag shuffle — every threat reaction line plays exactly once
        // per process before any repeat, and repeats are never back-to-back.
        private string NextThreatLine()
        {
            // Bags are static and keyed by this id, so all scientists sharing an EmployeeId, or
            // the same asset name when there is no identity, draw from one bag and one last line.
            string id = scientistData.IdentityData != null ? scientistData.IdentityData.EmployeeId : scientistData.name;
            if (!ThreatBags.TryGetValue(id, out var bag) || bag.Count == 0)
            {
                bag = scientistData.AllThreatReactions();
                if (bag.Count == 0)
                {
                    return null;
                }
                // Fisher-Yates shuffle. The int overload of Random.Range excludes its maximum, so
                // j runs from 0 to i inclusive and every ordering is equally likely.
                for (int i = bag.Count - 1; i > 0; i--)
                {
                    int j = Random.Range(0, i + 1);
                    (bag[i], bag[j]) = (bag[j], bag[i]);
                }
                // Önceki turun son cümlesi yeni turun başında gelmesin —
                // başa düştüyse sona aktarıyoruz.
                if (bag.Count > 1 && LastThreatLine.TryGetValue(id, out string last) && bag[0] == last)
                {
                    (bag[0], bag[bag.Count - 1]) = (bag[bag.Count - 1], bag[0]);
                }
                // The bag empties as lines are taken. Once it is empty, the next call reshuffles a
                // fresh list from the data.
                ThreatBags[id] = bag;
            }

            string line = bag[0];
            bag.RemoveAt(0);
            LastThreatLine[id] = line;
            return line;
        }

        /// <summary>
        /// Initializes the scientist with the provided data.
        /// </summary>
        /// <param name="data">The scientist data blueprint.</param>
        public void Initialize(ScientistDataSO data)
        {
            scientistData = data;
            // npcController is assigned in Awake, so the identity is passed to it only if Awake
            // has already run.
            if (npcController != null && scientistData != null && scientistData.IdentityData != null)
            {
                npcController.Initialize(scientistData.IdentityData);
            }
        }

        /// <inheritdoc />
        public string GetInteractionPrompt()
        {
            string npcName = scientistData != null && scientistData.IdentityData != null ? scientistData.IdentityData.EmployeeName : "Scientist";
            if (npcController != null && npcController.IsExitingFacility)
            {
                return $"E - Talk to {npcName} (Exit)";
            }
            return $"E - Talk to {npcName}";
        }

        /// <inheritdoc />
        public void Interact(GameObject interactor)
        {
            // Interact can still be called after the booth state or dialogue has changed.
            if (!CanInteract)
            {
                return;
            }
            ScientistDialogueUI.Instance?.OpenDialogue(this);
        }

        /// <summary>
        /// Resolves an answer to a given question.
        /// </summary>
        /// <param name="question">The question data being asked.</param>
        /// <returns>The line to be spoken.</returns>
        public virtual string AnswerQuestion(DialogueQuestionSO question)
        {
            var skinwalker = GetComponent<SkinwalkerComponent>();
            // An impostor's fake answer replaces the scientist's true data.
            if (skinwalker != null && skinwalker.IsSkinwalker)
            {
                return skinwalker.GetFakeAnswer(question);
            }

            return scientistData != null ? scientistData.GetLegitimateAnswer(question) : "I don't know.";
        }
    }
}
