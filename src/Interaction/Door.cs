/*
 * Drives a hinged door. Awake records the closed pose, then each open or close request goes
 * through SetDoorState, which flips the state, plays a generated clip, starts a coroutine that
 * swings the hinge from its current rotation to the target, and raises OnDoorStateChanged. Player
 * interaction, an external button and a proximity zone all reach that same method. The zone uses
 * SetDoorStateAutomatic, which records whether the current opening came from it, so the zone only
 * closes doors it opened itself. The three audio clips are synthesized once in Awake and reused.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Project.Interaction
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class Door : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Raised with the new open state as soon as a change is accepted, before the swing
        /// animation has finished.
        /// </summary>
        public event Action<bool> OnDoorStateChanged;

        [Header("Door Configuration")]
        [Tooltip("The transform that rotates as a hinge. If null, this object itself rotates.")]
        [SerializeField] private Transform doorHinge;
        [Tooltip("Local rotation offset applied when the door is opened.")]
        [SerializeField] private Vector3 openRotationOffset = new Vector3(0f, 90f, 0f);
        [Tooltip("Duration of the opening/closing animation in seconds.")]
        [SerializeField] private float animationDuration = 0.45f;

        [Header("Initial State")]
        [SerializeField] private bool isOpen = false;
        [SerializeField] private bool isLocked = false;

        [Header("Interaction Mode")]
        [Tooltip("False ise kapıya doğrudan E ile basılamaz; yalnızca DoorControlButton ve DoorAutoOpenZone kontrol eder (GDD 10.12 güvenlik kapısı).")]
        [SerializeField] private bool allowDirectInteraction = true;

        [Header("Prompts")]
        [SerializeField] private string openPrompt = "E - Open Door";
        [SerializeField] private string closePrompt = "E - Close Door";
        [SerializeField] private string lockedPrompt = "Door is Locked";

        [Header("Audio Feedback")]
        [SerializeField] private float doorAudioVolume = 0.8f;

        /// <summary>
        /// Hinge local rotation captured in Awake. The open pose is this rotation times the Euler
        /// offset, so the offset is relative to the starting pose.
        /// </summary>
        private Quaternion closedRotation;
        /// <summary>
        /// Non-null while a swing is running. AnimateDoor clears it on completion, and Interact,
        /// CanInteract and SetDoorState use it to detect an in-progress swing.
        /// </summary>
        private Coroutine animationCoroutine;
        private AudioSource audioSource;
        private AudioClip openAudioClip;
        private AudioClip closeAudioClip;
        private AudioClip lockedAudioClip;

        public bool IsOpen => isOpen;
        public bool IsLocked => isLocked;
        public bool CanInteract => allowDirectInteraction && !isLocked && animationCoroutine == null;

        /// <summary>Kapı otomatik olarak açıldıysa true.</summary>
        public bool IsOpenedAutomatically { get; private set; }

        /// <summary>Kapalı durumdaki kapı konumu.</summary>
        public Vector3 ClosedCenter { get; private set; }

        /// <summary>Kapalı durumdaki ileri yön (forward). NPC perimeter dönüşü için.</summary>
        public Vector3 ClosedNormal { get; private set; }

        private void Awake()
        {
            // With no hinge assigned the whole object rotates, so its collider swings along with
            // it.
            if (doorHinge == null)
            {
                doorHinge = transform;
            }

            // The closed pose, centre and normal are captured before the initial open rotation
            // below is applied, so a door that starts open still reports its closed values.
            closedRotation = doorHinge.localRotation;
            ClosedCenter = transform.position;
            ClosedNormal = transform.forward;

            if (isOpen)
            {
                doorHinge.localRotation = closedRotation * Quaternion.Euler(openRotationOffset);
            }

            SetupAudio();
        }

        private void SetupAudio()
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            // Mostly 3D: full volume within 1.5 units, fading out up to 15 units.
            audioSource.spatialBlend = 0.9f; // 3D spatial sound
            audioSource.minDistance = 1.5f;
            audioSource.maxDistance = 15f;

            openAudioClip = GenerateDoorClip(open: true);
            closeAudioClip = GenerateDoorClip(open: false);
            lockedAudioClip = GenerateLockedRattleClip();
        }

        public string GetInteractionPrompt()
        {
            // Locked takes priority over the open state, so a locked open door still shows the
            // locked prompt.
            if (isLocked) return lockedPrompt;
            return isOpen ? closePrompt : openPrompt;
        }

        public void Interact(GameObject interactor)
        {
            if (isLocked)
            {
                // A locked door only rattles here and never changes state, even while an animation
                // is running.
                PlayAudio(lockedAudioClip);
                return;
            }

            // Input is ignored mid-swing, so repeated presses cannot reverse the door through this
            // path; SetDoorState itself does allow reversal.
            if (animationCoroutine != null) return;

            ToggleDoor();
        }

        public void ToggleDoor() => SetDoorState(!isOpen);

        /// <summary>Otomatik kapı bölgesi (NPC geçişi / alarm) için.</summary>
        public void SetDoorStateAutomatic(bool open)
        {
            if (open)
            {
                // An already open door keeps its current flag, whether it was opened by hand or
                // automatically, so a later automatic close will not shut a door someone opened
                // manually.
                if (isOpen)
                {
                    return;
                }

                SetDoorState(true);
                // SetDoorState clears IsOpenedAutomatically, so the flag must be set after that
                // call and not before.
                IsOpenedAutomatically = true;
            }
            else if (isOpen && IsOpenedAutomatically)
            {
                // Closes only when the current opening came from the automatic path; any manual
                // SetDoorState in between has cleared the flag.
                SetDoorState(false);
            }
        }

        public void SetDoorState(bool open)
        {
            // Returns only when the state already matches and nothing is moving. If a swing is
            // running, even a request for the same state restarts it: calling SetDoorState(true)
            // halfway through opening replays the open sound and runs a full-duration swing from
            // the current angle.
            if (isOpen == open && animationCoroutine == null) return;

            isOpen = open;
            IsOpenedAutomatically = false;

            // Starting from the current rotation, not from a fixed pose, lets an interrupted swing
            // reverse smoothly from wherever it stopped.
            Quaternion fromRot = doorHinge.localRotation;
            Quaternion toRot = isOpen
                ? closedRotation * Quaternion.Euler(openRotationOffset)
                : closedRotation;

            PlayAudio(isOpen ? openAudioClip : closeAudioClip);

            // The stopped coroutine never reaches its own reset, so its handle is simply
            // overwritten by the new one.
            if (animationCoroutine != null) StopCoroutine(animationCoroutine);
            animationCoroutine = StartCoroutine(AnimateDoor(fromRot, toRot));

            OnDoorStateChanged?.Invoke(isOpen);
        }

        public void SetLocked(bool locked)
        {
            // Only gates future interaction; it neither moves the door nor stops a running swing.
            isLocked = locked;
        }

        private void PlayAudio(AudioClip clip)
        {
            if (audioSource != null && clip != null)
            {
                audioSource.PlayOneShot(clip, doorAudioVolume);
            }
        }

        private IEnumerator AnimateDoor(Quaternion from, Quaternion to)
        {
            float elapsed = 0f;
            // If animationDuration is zero or negative the loop is skipped and the hinge snaps
            // straight to the target.
            while (elapsed < animationDuration)
            {
                elapsed += Time.deltaTime;
                // t is clamped so the final frame lands exactly on 1. SmoothStep eases both ends:
                // a quarter of the way through, t = 0.25 gives 0.15625, and halfway gives 0.5.
                float t = Mathf.Clamp01(elapsed / animationDuration);
                float smoothT = Mathf.SmoothStep(0f, 1f, t);
                
                doorHinge.localRotation = Quaternion.Slerp(from, to, smoothT);
                yield return null;
            }

            // Snapping to the target removes any leftover Slerp error before the handle is
            // cleared.
            doorHinge.localRotation = to;
            animationCoroutine = null;
        }

        // Procedural Audio Generation Methods
        private AudioClip GenerateDoorClip(bool open)
        {
            int sampleRate = 44100;
            float duration = 0.42f;
            // About 18,500 mono samples at 44.1 kHz.
            int samples = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[samples];

            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                // Heavy hinge creak frequencies
                float hingeFreq = open ? 120f : 85f;
                // By the end of the clip this is near exp(-14 × 0.42) ≈ 0.003 of its starting
                // level.
                float envelope = Mathf.Exp(-t * 14f);
                float creak = Mathf.Sin(Mathf.PI * 2f * hingeFreq * t) * envelope;
                
                // Low-pass friction rumble
                float rumble = (UnityEngine.Random.value * 2f - 1f) * 0.25f * Mathf.Clamp01(1f - (t / duration));
                
                // Mechanical lock impact spring resonance
                float spring = Mathf.Sin(Mathf.PI * 2f * 340f * t) * Mathf.Exp(-t * 28f) * 0.4f;

                // Weighted mix: the creak peaks at 0.5, the noise adds at most about 0.06, and the
                // spring tone dies out twice as fast as the creak.
                data[i] = (creak * 0.5f) + (rumble * 0.25f) + (spring * 0.35f);
            }

            // Opening and closing differ only in creak pitch (120 Hz vs 85 Hz). Random noise makes
            // each generated clip slightly different.
            AudioClip clip = AudioClip.Create(open ? "DoorOpen" : "DoorClose", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private AudioClip GenerateLockedRattleClip()
        {
            int sampleRate = 44100;
            float duration = 0.22f;
            int samples = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[samples];

            for (int i = 0; i < samples; i++)
            {
                float t = (float)i / sampleRate;
                // Steep decay: by the end of the 0.22 s clip the tone is near exp(-6.6) ≈ 0.001 of
                // its start.
                float envelope = Mathf.Exp(-t * 30f);
                
                float freq = 520f;
                float rattle = Mathf.Sin(Mathf.PI * 2f * freq * t) * envelope;
                float noise = (UnityEngine.Random.value * 2f - 1f) * 0.3f * Mathf.Exp(-t * 40f);

                data[i] = (rattle * 0.6f) + (noise * 0.4f);
            }

            AudioClip clip = AudioClip.Create("DoorLockedRattle", samples, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
