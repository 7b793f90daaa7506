/*
 * Slides two gate leaves open while any NPC not in the Neutralized state is close, and slides them
 * shut once none has been seen for a while. Update polls NPCs at most once per checkInterval, and
 * each hit pushes holdUntil forward, which keeps wantsOpen true until that deadline passes.
 * openAmount then moves between 0 and 1 over slideSeconds and is eased before each leaf is offset
 * from its captured closed position. A generated sound plays each time wantsOpen changes.
 */
using System.Collections.Generic;
using Project.NPC;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Hands-free street gate: while an NPC that is not neutralized stands
    /// within openDistance the two leaves slide apart, and shortly after the
    /// last one leaves they slide shut again.
    /// </summary>
    [DisallowMultipleComponent]
    public class StreetGateDoor : MonoBehaviour
    {
        [SerializeField] private Transform leafA;
        [SerializeField] private Transform leafB;
        [Tooltip("Kanatların duvara çekilme yönü ve mesafesi (A için; B ters yöne gider).")]
        [SerializeField] private Vector3 slideOffset = new Vector3(0f, 0f, -0.92f);
        [SerializeField] private float openDistance = 3.2f;
        [SerializeField] private float slideSeconds = 0.8f;
        [SerializeField] private float checkInterval = 0.15f;
        [SerializeField] private float holdOpenSeconds = 0.8f;

        /// <summary>
        /// World positions captured in Awake and Configure; the leaves always slide relative to these.
        /// </summary>
        private Vector3 closedA;
        private Vector3 closedB;
        /// <summary>
        /// Runs from 0 (closed) to 1 (fully open) and is eased before it moves the leaves.
        /// </summary>
        private float openAmount;
        private bool wantsOpen;
        /// <summary>
        /// Last seen wantsOpen, so the slide sound plays once per change rather than every frame.
        /// </summary>
        private bool wasOpening;
        private float nextCheck;
        private float holdUntil;
        private AudioSource audioSource;
        private AudioClip slideClip;

        /// <summary>Assigns the leaves and the direction they slide.</summary>
        public void Configure(Transform a, Transform b, Vector3 offset)
        {
            leafA = a;
            leafB = b;
            slideOffset = offset;
            // The current positions become the closed reference, so calling this with a leaf slid
            // partway leaves that offset as its new closed spot.
            if (leafA != null)
            {
                closedA = leafA.position;
            }

            if (leafB != null)
            {
                closedB = leafB.position;
            }
        }

        /// <summary>
        /// Colliders the navigation mesh should ignore: both leaves and the
        /// sibling player blocker.
        /// </summary>
        public void CollectNavMeshIgnoredColliders(List<Collider> results)
        {
            if (leafA != null)
            {
                results.AddRange(leafA.GetComponentsInChildren<Collider>(true));
            }

            if (leafB != null)
            {
                results.AddRange(leafB.GetComponentsInChildren<Collider>(true));
            }

            // The blocker is found by name among this object's siblings; with no parent, nothing
            // is added for it.
            var blocker = transform.parent != null
                ? transform.parent.Find("Gate_PlayerBlocker")
                : null;
            if (blocker != null)
            {
                results.AddRange(blocker.GetComponentsInChildren<Collider>(true));
            }
        }

        private void Awake()
        {
            if (leafA != null)
            {
                closedA = leafA.position;
            }

            if (leafB != null)
            {
                closedB = leafB.position;
            }

            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.9f;
            audioSource.minDistance = 1.5f;
            audioSource.maxDistance = 18f;
            slideClip = CreateSlideClip();
        }

        private void Update()
        {
            // nextCheck starts at 0, so the first frame always polls.
            if (Time.time >= nextCheck)
            {
                nextCheck = Time.time + checkInterval;
                if (AnyNpcNearby())
                {
                    holdUntil = Time.time + holdOpenSeconds;
                }

                // For example, an NPC seen at time 5.0 with holdOpenSeconds 0.8 sets holdUntil to
                // 5.8, and wantsOpen turns false at the first poll at or after 5.8 with no NPC
                // nearby.
                wantsOpen = Time.time < holdUntil;
            }

            // Both fields start false, so a closed gate at startup makes no sound.
            if (wantsOpen != wasOpening)
            {
                wasOpening = wantsOpen;
                if (audioSource != null && slideClip != null)
                {
                    audioSource.PlayOneShot(slideClip, 0.7f);
                }
            }

            float target = wantsOpen ? 1f : 0f;
            // Once settled at the target, the leaves are not rewritten.
            if (Mathf.Approximately(openAmount, target))
            {
                return;
            }

            // The divisor is floored at 0.05 so a zero slideSeconds can't divide by zero; at 0.8 s
            // and 60 fps each step is about 0.021.
            openAmount = Mathf.MoveTowards(openAmount, target, Time.deltaTime / Mathf.Max(0.05f, slideSeconds));
            // Smoothstep easing: openAmount 0.25 gives 0.15625 and 0.5 gives 0.5.
            float eased = openAmount * openAmount * (3f - 2f * openAmount);

            if (leafA != null)
            {
                leafA.position = closedA + slideOffset * eased;
            }

            if (leafB != null)
            {
                // Leaf B moves by the same amount in the opposite direction.
                leafB.position = closedB - slideOffset * eased;
            }
        }

        private bool AnyNpcNearby()
        {
            Vector3 center = transform.position;
            foreach (NPCController npc in Object.FindObjectsByType<NPCController>(FindObjectsSortMode.None))
            {
                if (npc.CurrentState == NPCState.Neutralized)
                {
                    continue;
                }

                Vector3 offset = npc.transform.position - center;
                // Height is ignored, and squared distances avoid a square root: openDistance 3.2
                // compares against 10.24.
                offset.y = 0f;
                if (offset.sqrMagnitude <= openDistance * openDistance)
                {
                    return true;
                }
            }

            return false;
        }

        private static AudioClip CreateSlideClip()
        {
            const int sampleRate = 44100;
            // 0.8 s at 44100 Hz gives 35280 samples.
            int samples = Mathf.FloorToInt(sampleRate * 0.8f);
            float[] data = new float[samples];
            float rumble = 0f;

            for (int i = 0; i < samples; i++)
            {
                float progress = (float)i / samples;
                // Smoothed noise for the rolling leaves plus a low hum.
                rumble = Mathf.Lerp(rumble, Random.value * 2f - 1f, 0.25f);
                float hum = Mathf.Sin(2f * Mathf.PI * 62f * i / sampleRate);
                // The sine envelope is zero at both ends and peaks mid-clip, so the sound fades in
                // and out without clicks.
                data[i] = (rumble * 0.3f + hum * 0.18f) * Mathf.Sin(Mathf.PI * progress);
            }

            AudioClip clip = AudioClip.Create("StreetGateSlide", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
