/*
 * Keeps one scene-wide registry of impostor components and offers three notification events for
 * the outcomes of a screening. SkinwalkerComponent adds and removes itself here. Other code
 * reports each outcome through the Handle methods, which log it and raise the matching event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Project.NPC;

namespace Project.Skinwalker
{
    /// <summary>
    /// Lifecycle manager for Skinwalker impostors.
    /// Tracks registered impostors and raises events when they are allowed entry,
    /// neutralized, or dismissed.
    /// </summary>
    [DisallowMultipleComponent]
    public class SkinwalkerManager : MonoBehaviour
    {
        /// <summary>
        /// Holds components, not NPCs. IsSkinwalker does not consult this set.
        /// </summary>
        private readonly HashSet<SkinwalkerComponent> activeSkinwalkers = new HashSet<SkinwalkerComponent>();

        /// <summary>
        /// registeredCount only mirrors activeSkinwalkers.Count for the Inspector and is refreshed
        /// after each add or remove.
        /// </summary>
        [Header("Debug / Runtime Monitor")]
        [SerializeField] [Tooltip("Number of registered active Skinwalkers in the scene.")]
        private int registeredCount;

        public static SkinwalkerManager Instance { get; private set; }

        public event Action<NPCController> OnSkinwalkerInfiltrated;
        public event Action<NPCController> OnSkinwalkerNeutralized;
        public event Action<NPCController> OnSkinwalkerDismissed;

        private void Awake()
        {
            // A second manager destroys its whole GameObject, including any other components on
            // it, and returns before touching Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        public void RegisterSkinwalker(SkinwalkerComponent skinwalker)
        {
            if (skinwalker != null && !activeSkinwalkers.Contains(skinwalker))
            {
                activeSkinwalkers.Add(skinwalker);
                registeredCount = activeSkinwalkers.Count;
            }
        }

        public void UnregisterSkinwalker(SkinwalkerComponent skinwalker)
        {
            if (skinwalker != null)
            {
                // Removing a component that was never added does nothing to the set, and the count
                // is still refreshed.
                activeSkinwalkers.Remove(skinwalker);
                registeredCount = activeSkinwalkers.Count;
            }
        }

        public bool IsSkinwalker(NPCController npc)
        {
            if (npc == null)
            {
                return false;
            }

            // Reads the component straight from the NPC's GameObject. An NPC therefore counts as
            // an impostor whenever the flag is set, whether or not it was registered.
            SkinwalkerComponent comp = npc.GetComponent<SkinwalkerComponent>();
            return comp != null && comp.IsSkinwalker;
        }

        /// <summary>
        /// Handles infiltration event when the player successfully allows passage.
        /// </summary>
        public void HandleSkinwalkerAllowed(NPCController npc)
        {
            // Logged as an error, unlike the two defensive outcomes, so an infiltration stands out
            // in the console. A null CardData prints an empty name.
            Debug.LogError($"[SECURITY BREACH] Skinwalker '{npc.CardData?.EmployeeName}' has successfully infiltrated the facility!");
            OnSkinwalkerInfiltrated?.Invoke(npc);
        }

        /// <summary>
        /// Handles defense success when the player neutralizes with lethal force.
        /// </summary>
        public void HandleSkinwalkerNeutralized(NPCController npc)
        {
            Debug.Log($"[SECURITY DEFENSE] Skinwalker '{npc.CardData?.EmployeeName}' neutralized with lethal force.");
            OnSkinwalkerNeutralized?.Invoke(npc);
        }

        /// <summary>
        /// Handles dialogue resolution when they are denied entry.
        /// </summary>
        public void HandleSkinwalkerDismissed(NPCController npc)
        {
            Debug.Log($"[SECURITY DEFENSE] Skinwalker '{npc.CardData?.EmployeeName}' was denied entry and turned away.");
            OnSkinwalkerDismissed?.Invoke(npc);
        }
    }
}
