/*
 * Builds a cardboard box with physics out of primitive cubes and lets the player open it once to
 * release an item. Create assembles the box, its tape and label strips and a Rigidbody, then
 * stores the item in the component's contents field. Interact clears that field first, plays a
 * generated tearing clip, spawns the item through PlayerItemHolder.SpawnWorldItem and destroys the
 * box. The tearing clip is built on the first open and kept in a static field, so every package
 * after that reuses the same clip.
 */
using Project.Data;
using Project.Player;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// A taped cardboard package. Opening it plays a tearing sound, drops the item it
    /// holds just above where it stood and removes the box.
    /// </summary>
    [DisallowMultipleComponent]
    public class DeliveryPackage : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// World size of the box in metres. The strips in Create are children placed in the cube's
        /// unit local space, so they stay on the faces whatever this size is.
        /// </summary>
        private static readonly Vector3 BoxSize = new Vector3(0.5f, 0.28f, 0.36f);

        /// <summary>
        /// Item released on opening. Null means the box is already opened or was never filled,
        /// which turns off CanInteract and empties the prompt.
        /// </summary>
        private ItemDataSO contents;
        private static AudioClip openClip;

        public bool CanInteract => contents != null;

        public string GetInteractionPrompt()
        {
            if (contents == null) return string.Empty;
            return $"E - Open Package ({contents.ItemName})";
        }

        public void Interact(GameObject interactor)
        {
            if (contents == null) return;
            // Detach before spawning/destroying: a stale component must not be able to
            // "open" the package twice.
            ItemDataSO revealed = contents;
            contents = null;

            if (openClip == null) openClip = CreateOpenClip();
            AudioSource.PlayClipAtPoint(openClip, transform.position, 0.8f);

            // The item appears 0.15 m above the box centre, not at the box's own position.
            Vector3 at = transform.position + Vector3.up * 0.15f;
            PlayerItemHolder.SpawnWorldItem(revealed, at);
            Destroy(gameObject);
        }

        public static DeliveryPackage Create(ItemDataSO item, Vector3 position)
        {
            GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
            box.name = $"Package_{item.ItemName}";
            // Each box gets a random yaw of up to 14 degrees either way around the vertical axis.
            box.transform.SetPositionAndRotation(position, Quaternion.Euler(0f, Random.Range(-14f, 14f), 0f));
            box.transform.localScale = BoxSize;

            // Uses the URP Lit shader when it can be found and falls back to Standard otherwise.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            Material cardboard = NewMaterial(shader, new Color(0.50f, 0.36f, 0.22f));
            box.GetComponent<Renderer>().sharedMaterial = cardboard;

            Material tape = NewMaterial(shader, new Color(0.72f, 0.64f, 0.45f));
            // Offsets are in the cube's unit space: y 0.5 is the top face and x ±0.505 sits just
            // outside the side faces. A scale of 1.01 makes the tape run slightly past the edges,
            // so on a 0.5 m wide box it spans 0.505 m.
            Strip(box.transform, new Vector3(0f, 0.5f, 0f), new Vector3(1.01f, 0.02f, 0.2f), tape);
            Strip(box.transform, new Vector3(0.505f, 0f, 0f), new Vector3(0.01f, 1.01f, 0.2f), tape);
            Strip(box.transform, new Vector3(-0.505f, 0f, 0f), new Vector3(0.01f, 1.01f, 0.2f), tape);

            Material label = NewMaterial(shader, new Color(0.82f, 0.82f, 0.78f));
            Strip(box.transform, new Vector3(-0.28f, 0.505f, 0.28f), new Vector3(0.3f, 0.01f, 0.3f), label);

            Rigidbody body = box.AddComponent<Rigidbody>();
            body.mass = 3f;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            // CanInteract stays false until contents is set on the next line.
            DeliveryPackage package = box.AddComponent<DeliveryPackage>();
            package.contents = item;
            return package;
        }

        private static void Strip(Transform parent, Vector3 localPosition, Vector3 localScale, Material material)
        {
            GameObject strip = GameObject.CreatePrimitive(PrimitiveType.Cube);
            strip.name = "Strip";
            // The strip's own collider is removed, so only the box's collider takes part in
            // physics.
            Destroy(strip.GetComponent<Collider>());
            // With worldPositionStays false, the local position and scale set next are taken
            // relative to the scaled box.
            strip.transform.SetParent(parent, false);
            strip.transform.localPosition = localPosition;
            strip.transform.localScale = localScale;
            strip.GetComponent<Renderer>().sharedMaterial = material;
        }

        private static Material NewMaterial(Shader shader, Color color)
        {
            Material material = new Material(shader);
            // Sets both the URP and the Standard colour property, so whichever shader Create found
            // gets the colour.
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
            if (material.HasProperty("_Color")) material.SetColor("_Color", color);
            if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", 0.1f);
            return material;
        }

        private static AudioClip CreateOpenClip()
        {
            int sampleRate = 44100;
            // 0.35 s at 44100 Hz gives 15435 samples.
            int lengthSamples = Mathf.FloorToInt(sampleRate * 0.35f);
            float[] samples = new float[lengthSamples];
            float noiseState = 0f;
            for (int i = 0; i < lengthSamples; i++)
            {
                float t = i / (float)sampleRate;
                // Moving halfway towards a fresh random value each sample smooths white noise into
                // a duller rasp.
                noiseState = Mathf.Lerp(noiseState, Random.value * 2f - 1f, 0.5f);
                float envelope = Mathf.Exp(-t * 7f);
                // The envelope decays to about 0.086 by the clip's end, and the sine factor swings
                // the level between 0.2 and 1.0.
                samples[i] = noiseState * envelope * (0.6f + 0.4f * Mathf.Sin(t * 180f));
            }
            AudioClip clip = AudioClip.Create("PackageOpen", lengthSamples, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
