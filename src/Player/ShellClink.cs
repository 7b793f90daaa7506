using UnityEngine;

namespace Project.Player
{
    // Kovan bir yüzeye çarptığında en fazla iki kez çınlama sesi çalar;
    // Clip atanmamışsa hiçbir şey yapmaz.
    [DisallowMultipleComponent]
    public class ShellClink : MonoBehaviour
    {
        public AudioClip Clip;
        private int bounces;

        private void OnCollisionEnter(Collision collision)
        {
            // A third or later contact stays silent, and so does one slower than 0.4 m/s. The
            // second clink plays at about half volume.
            if (Clip == null || bounces >= 2 || collision.relativeVelocity.magnitude < 0.4f) return;
            bounces++;
            AudioSource.PlayClipAtPoint(Clip, transform.position, bounces == 1 ? 0.35f : 0.18f);
        }
    }
}
