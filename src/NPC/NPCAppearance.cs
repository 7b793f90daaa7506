using System.Collections.Generic;
using UnityEngine;

namespace Project.NPC
{
    /// <summary>
    /// NPC'lerin görünüm/model bileşeni: her model child'ı bir çalışan adına bağlanır; Apply anında
    /// eşleşen model gösterilip diğerleri gizlenir. Eşleşme yoksa taban görünüm açılır.
    /// Gösterilen modelin Animator referansı döndürülür.
    /// </summary>
    [DisallowMultipleComponent]
    public class NPCAppearance : MonoBehaviour
    {
        /// <summary>Taban görünüm atanmamışsa bu adlı child aranır.</summary>
        private const string DefaultVisualName = "NPC_Visual";

        /// <summary>Bir çalışan adına bağlı görsel model.</summary>
        [System.Serializable]
        public class Look
        {
            [Tooltip("Karttaki çalışan adı (büyük/küçük harf önemsiz).")]
            public string employeeName;

            [Tooltip("Bu kişinin modeli (prefab içinde kapalı durur).")]
            public GameObject visual;
        }

        [SerializeField] private List<Look> looks = new List<Look>();

        [Tooltip("Eşleşme yoksa görünen taban model.")]
        [SerializeField] private GameObject defaultVisual;

        /// <summary>Apply bir özel model bulup gösterdiyse true.</summary>
        public bool HasCustomLook { get; private set; }

        /// <summary>Çalışan adına uygun modeli açar, diğerlerini gizler. Gösterilen modelin Animator'ünü
        /// (etkin olmasa da) döndürür.</summary>
        public Animator Apply(string employeeName)
        {
            // Null or whitespace becomes empty; otherwise trimmed and lower-cased invariantly, so
            // "  Chef " matches "chef".
            string key = Normalize(employeeName);
            GameObject target = null;
            // An empty key never matches, so looks with blank names are never selected by a blank
            // name.
            if (key.Length > 0)
            {
                foreach (Look look in looks)
                {
                    if (look == null || look.visual == null) continue;
                    // With duplicate names, the first listed look wins.
                    if (Normalize(look.employeeName) == key) { target = look.visual; break; }
                }
            }

            foreach (Look look in looks)
            {
                if (look != null && look.visual != null && look.visual != target) look.visual.SetActive(false);
            }

            GameObject fallback = DefaultVisual();
            if (target != null) target.SetActive(true);
            // The default model is shown only when no look matched, and hidden otherwise.
            if (fallback != null) fallback.SetActive(target == null);
            HasCustomLook = target != null;

            GameObject activeVisual = target != null ? target : fallback;
            // includeInactive finds the Animator even while its object is still inactive.
            return activeVisual != null ? activeVisual.GetComponentInChildren<Animator>(true) : null;
        }

        private GameObject DefaultVisual()
        {
            if (defaultVisual == null)
            {
                // Find searches direct children or a path only. The result is cached in
                // defaultVisual.
                Transform child = transform.Find(DefaultVisualName);
                if (child != null) defaultVisual = child.gameObject;
            }
            return defaultVisual;
        }

        private static string Normalize(string name) =>
            string.IsNullOrWhiteSpace(name) ? string.Empty : name.Trim().ToLowerInvariant();
    }
}
