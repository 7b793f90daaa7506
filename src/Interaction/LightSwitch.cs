/*
 * Toggles one scene light from a lever. Start looks up the light and its fixture by name. Interact
 * flips the on state and switches the light, either through the scene's FacilityLightingEffects or
 * by enabling the Light directly. It also blacks out or restores the fixture's emission colour and
 * plays a synthesized click. Update eases the optional handle toward the rotation matching the
 * state. The switch starts on, and the fixture emission read at Start is kept as its lit colour.
 */
using UnityEngine;
using Project.Environment;

namespace Project.Interaction
{
    /// <summary>
    /// Light switch lever — toggles a facility light via its Light component and darkens the
    /// fixture's emission: on = light live, off = light off. The booth starts lit.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class LightSwitch : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Both targets are found with GameObject.Find by exact name, which returns only active
        /// objects. If the light is not found, CanInteract stays false.
        /// </summary>
        [Header("Target")]
        [SerializeField] private string targetLightName = "Light_Booth";
        [SerializeField] private string targetFixtureName = "Light_Booth_Fixture";

        [Header("Handle")]
        [SerializeField] private Transform handle;

        [Header("Prompts")]
        [SerializeField] private string turnOffPrompt = "E - Turn Off Light";
        [SerializeField] private string turnOnPrompt = "E - Turn On Light";

        [Tooltip("Kapalı konumda kolun açık konuma göre dönüşü (derece).")]
        [SerializeField] private float handleOffAngle = 40f;
        [SerializeField] private float handleSpeed = 12f;

        public bool IsOn => isOn;
        public bool CanInteract => targetLight != null;

        private bool isOn = true;

        private Light targetLight;
        private Material fixtureMaterial;
        private Color fixtureEmission;
        private FacilityLightingEffects lighting;

        private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

        private Quaternion handleOnRotation;
        private Quaternion handleOffRotation;

        private AudioSource audioSource;
        private AudioClip clickClip;

        private void Awake()
        {
            if (handle != null)
            {
                handleOnRotation = handle.localRotation;
                // The off rotation tilts the handle about the switch's right axis, converted into
                // the handle parent's space so it composes with localRotation. This requires the
                // handle to have a parent.
                Vector3 toggleAxis = handle.parent.InverseTransformDirection(transform.right);
                handleOffRotation = Quaternion.AngleAxis(handleOffAngle, toggleAxis) * handleOnRotation;
            }

            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0.8f;
            audioSource.minDistance = 1f;
            audioSource.maxDistance = 10f;
            clickClip = CreateClickClip();
        }

        private void Start()
        {
            lighting = Object.FindFirstObjectByType<FacilityLightingEffects>();

            GameObject lightObject = GameObject.Find(targetLightName);
            if (lightObject != null)
                targetLight = lightObject.GetComponent<Light>();
            if (targetLight == null)
                Debug.LogWarning($"[LightSwitch] '{targetLightName}' ışığı bulunamadı.");

            GameObject fixtureObject = GameObject.Find(targetFixtureName);
            Renderer fixtureRenderer = fixtureObject != null ? fixtureObject.GetComponent<Renderer>() : null;
            if (fixtureRenderer != null)
            {
                // Renderer.material gives this switch its own material instance, so darkening it
                // leaves other objects sharing the material unchanged. OnDestroy destroys that
                // instance.
                fixtureMaterial = fixtureRenderer.material;
                if (fixtureMaterial.HasProperty(EmissionColorId))
                    fixtureEmission = fixtureMaterial.GetColor(EmissionColorId);
            }
        }

        private void Update()
        {
            if (handle == null)
                return;
            Quaternion target = isOn ? handleOnRotation : handleOffRotation;
            // Slerp with a factor of handleSpeed times delta time covers a fixed fraction of the
            // remaining angle each frame (about 0.2 at 60 fps), so the handle slows as it nears
            // its target.
            handle.localRotation = Quaternion.Slerp(handle.localRotation, target, handleSpeed * Time.deltaTime);
        }

        public string GetInteractionPrompt()
        {
            return isOn ? turnOffPrompt : turnOnPrompt;
        }

        public void Interact(GameObject interactor)
        {
            if (!CanInteract)
                return;

            isOn = !isOn;
            // When a lighting effects component exists, the switched-off state is handed to it
            // instead of enabling the Light here.
            if (lighting != null)
                lighting.SetLightSwitchedOff(targetLight, !isOn);
            else
                targetLight.enabled = isOn;
            if (fixtureMaterial != null && fixtureMaterial.HasProperty(EmissionColorId))
                fixtureMaterial.SetColor(EmissionColorId, isOn ? fixtureEmission : Color.black);
            audioSource.PlayOneShot(clickClip, 0.8f);
        }

        private void OnDestroy()
        {
            if (fixtureMaterial != null)
                Destroy(fixtureMaterial);
        }

        /// <summary>One sample-array: short, fast-decaying click tone mixed with noise.</summary>
        private static AudioClip CreateClickClip()
        {
            const float seconds = 0.07f;
            // 0.07 seconds at 44100 Hz gives 3087 samples. The exp(-90t) envelope is near 0.002 at
            // the end, leaving a short 1500 Hz click.
            int count = Mathf.FloorToInt(44100 * seconds);
            float[] samples = new float[count];
            for (int i = 0; i < count; i++)
            {
                float t = i / 44100f;
                float tone = Mathf.Sin(2f * Mathf.PI * 1500f * t);
                float noise = Random.value * 2f - 1f;
                float envelope = Mathf.Exp(-t * 90f);
                samples[i] = (tone * 0.5f + noise * 0.5f) * envelope;
            }
            AudioClip clip = AudioClip.Create("LightSwitchClick", count, 1, 44100, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
