// Stand-in for Unity's CharacterController: only what the game's scripts call. The capsule is a
// world-aligned box; Move slides it axis by axis, stops at solid colliders, steps up small ledges
// and is grounded when it lands on something.
using System;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        float stepOffset = 0.3f;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = new Vector3(radius, height, 0f); }

        internal override Box ComputeBox() => new Box
        {
            col = this, c = transform.TransformPoint(center),
            a0 = new Vector3(radius, 0f, 0f), a1 = new Vector3(0f, MathF.Max(height * 0.5f, radius), 0f), a2 = new Vector3(0f, 0f, radius),
        };

        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live) return CollisionFlags.None;
            Box me = WorldBox();
            Vector3 pc = me.c, ph = new Vector3(me.a0.x, me.a1.y, me.a2.z);
            Vector3 reach = new Vector3(MathF.Abs(motion.x), MathF.Abs(motion.y), MathF.Abs(motion.z)) + Vector3.one * (2f * stepOffset);
            var near = Physics.Obstacles(transform, new Bounds(pc + motion * 0.5f, ph * 2f + reach), new Collider[] { this });
            var flags = Physics.MoveBox(near, ref pc, ph, motion, stepOffset, isGrounded);
            transform.position += pc - me.c;
            velocity = Time.deltaTime > 0f ? (pc - me.c) / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }
}
