// Stand-in for the player's hand on the mouse and feet (not Unity API): `aim` turns the view onto a named
// object with mouse movement only, `goto` puts the player in front of it as walking there would. The
// console player and the tests use the same moves.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public static class HostMoves
    {
        // Finds the object by name as a tester names it: exact name first, then a name containing it;
        // active objects before inactive ones, the nearest to the camera among equals.
        public static GameObject Find(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go != null) return go;
            Vector3 eye = Camera.main != null ? Camera.main.transform.position : Vector3.zero;
            return Resources.FindObjectsOfTypeAll<Transform>()
                .Where(t => t != null && t.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(t => string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(t => t.gameObject.activeInHierarchy ? 0 : 1)
                .ThenBy(t => (t.position - eye).sqrMagnitude)
                .Select(t => t.gameObject).FirstOrDefault();
        }

        // What the eye aims at: the object's solid colliders, else any colliders, else renderers, else its origin.
        static Bounds Shape(GameObject go)
        {
            Bounds[] b = go.GetComponentsInChildren<Collider>().Where(c => !c.isTrigger).Select(c => c.bounds).ToArray();
            if (b.Length == 0) b = go.GetComponentsInChildren<Collider>().Select(c => c.bounds).ToArray();
            if (b.Length == 0) b = go.GetComponentsInChildren<Renderer>().Select(r => r.bounds).ToArray();
            if (b.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
            Bounds all = b[0];
            foreach (Bounds x in b) all.Encapsulate(x);
            return all;
        }

        static float Yaw(Vector3 v) => MathF.Atan2(v.x, v.z) * 180f / MathF.PI;
        static float Pitch(Vector3 v) => MathF.Asin(Math.Clamp(v.normalized.y, -1f, 1f)) * 180f / MathF.PI;
        static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }

        // Turns the view with mouse movement only, learning how far the game turns per unit of movement.
        public static string Aim(string name) => Aim(Find(name), name);

        static string Aim(GameObject go, string name)
        {
            if (go == null) return "aim: nothing named " + name;
            Vector3 target = Shape(go).center;
            float gx = 0, gy = 0, px = 4, py = 4, ey = 0, ep = 0;
            int frames = 0, still = 0;
            for (; Host.Running; frames++)
            {
                Camera cam = Camera.main;
                if (cam == null) return "aim: no main camera";
                Vector3 f0 = cam.transform.forward, dir = target - cam.transform.position;
                ey = Wrap(Yaw(dir) - Yaw(f0));
                ep = Pitch(dir) - Pitch(f0);
                if ((MathF.Abs(ey) < 1f && MathF.Abs(ep) < 1f) || frames >= 60 || still >= 5) break;
                float dx = MathF.Abs(ey) < 0.5f ? 0 : gx != 0 ? ey / gx : MathF.Sign(ey) * px;
                float dy = MathF.Abs(ep) < 0.5f ? 0 : gy != 0 ? ep / gy : MathF.Sign(ep) * py;
                HostInput.MouseMove(dx, dy);
                Host.Step(1);
                if (Camera.main == null) continue;
                Vector3 f1 = Camera.main.transform.forward;
                float ty = Wrap(Yaw(f1) - Yaw(f0)), tp = Pitch(f1) - Pitch(f0);
                bool moved = false;
                if (dx != 0 && MathF.Abs(ty) > 0.01f) { gx = ty / dx; moved = true; } else if (dx != 0 && gx == 0) px *= 4;
                if (dy != 0 && MathF.Abs(tp) > 0.01f) { gy = tp / dy; moved = true; } else if (dy != 0 && gy == 0) py *= 4;
                still = moved ? 0 : still + 1;
            }
            float off = MathF.Sqrt(ey * ey + ep * ep);
            return $"aim: {go.name} {off.ToString("0.0", CultureInfo.InvariantCulture)} deg off after {frames} frames"
                + (still >= 5 ? " (the view does not turn further)" : "");
        }

        // Puts the player 1.2 m in front of the object on the side it stands, on the floor there, then aims.
        public static string GoTo(string name)
        {
            GameObject go = Find(name);
            if (go == null) return "goto: nothing named " + name;
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player == null) return "goto: no object tagged Player";
            Transform p = player.transform;
            Bounds b = Shape(go);
            Vector3 d = p.position - b.center;
            d.y = 0;
            if (d.sqrMagnitude < 0.01f) { d = go.transform.forward; d.y = 0; }
            if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
            d = d.normalized;
            CharacterController cc = player.GetComponent<CharacterController>();
            float feet = Floor(p.position + Vector3.up * 0.5f, player) ?? (cc != null ? cc.bounds.min.y : p.position.y);
            float above = p.position.y - feet;
            // On another floor the floor is looked for from just above the target's own bottom.
            float probe = MathF.Abs(b.min.y - feet) < 2f ? p.position.y + 0.5f : b.min.y + 0.5f;
            // The player's side first; where there is no floor within reach there, or a wall hides the
            // object, the other sides.
            Vector3 dest = Vector3.zero;
            foreach (Vector3 side in new[] { d, -d, new Vector3(d.z, 0, -d.x), new Vector3(-d.z, 0, d.x) })
            {
                float edge = MathF.Min(MathF.Abs(side.x) > 1e-4f ? b.extents.x / MathF.Abs(side.x) : float.MaxValue,
                                       MathF.Abs(side.z) > 1e-4f ? b.extents.z / MathF.Abs(side.z) : float.MaxValue);
                Vector3 at = b.center + side * (edge + 1.2f);
                float? floor = Floor(new Vector3(at.x, probe, at.z), player);
                if (side == d) dest = new Vector3(at.x, (floor ?? feet) + above, at.z);
                if (floor == null || probe - floor >= 3f) continue;
                at.y = floor.Value + 1.6f;
                Vector3 look = b.center - at;
                if (Physics.RaycastAll(at, look.normalized, look.magnitude, ~0, QueryTriggerInteraction.Ignore)
                    .All(h => h.collider.transform.IsChildOf(go.transform) || h.collider.transform.IsChildOf(p)))
                {
                    dest = new Vector3(at.x, floor.Value + above, at.z);
                    break;
                }
            }
            bool was = cc != null && cc.enabled;
            if (cc != null) cc.enabled = false;
            p.position = dest;
            if (cc != null) cc.enabled = was;
            Host.Step(1);
            return Aim(go, name);
        }

        // Height of the nearest surface below a point, not counting the player's own colliders.
        static float? Floor(Vector3 from, GameObject player)
        {
            RaycastHit[] hits = Physics.RaycastAll(from, Vector3.down, 20f, ~0, QueryTriggerInteraction.Ignore);
            float? y = null;
            foreach (RaycastHit h in hits)
                if (!h.collider.transform.IsChildOf(player.transform) && (y == null || h.point.y > y)) y = h.point.y;
            return y;
        }
    }
}
