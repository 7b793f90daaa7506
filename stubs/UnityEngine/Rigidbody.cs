// Stand-in for Unity's Rigidbody and joints: only what the game's scripts call. No physics engine:
// a non-kinematic body falls under gravity as a world-aligned box (its colliders' bounds), stops on
// solid colliders and slides to rest; it does not rotate, and bodies under another body (ragdoll
// limbs) move with it. Joints only hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        bool touching, resting;

        public bool IsSleeping() => resting;

        public Vector3 worldCenterOfMass
        {
            get
            {
                var own = Solids();
                if (own.Count == 0) return transform.position;
                Bounds b = own[0].bounds;
                foreach (Collider c in own) b.Encapsulate(c.bounds);
                return b.center;
            }
        }

        Vector3 Delta(Vector3 f, ForceMode mode) => mode switch
        {
            ForceMode.Force => f * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / mass,
            _ => f,
        };

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { linearVelocity += Delta(force, mode); resting = false; }
        /// <summary>
        /// The position is ignored here, so no torque is added, while Unity also turns the body by
        /// the force's lever arm.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Delta(torque, mode);

        List<Collider> Solids()
        {
            var list = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>()) if (c.Live && !c.isTrigger) list.Add(c);
            return list;
        }

        internal void Step(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            // A body under another moving body (a ragdoll's limbs) moves with it.
            for (Transform p = transform.parent; p != null; p = p.parent)
            {
                Rigidbody r = p.GetComponent<Rigidbody>();
                if (r != null && !r.isKinematic) { linearVelocity = angularVelocity = Vector3.zero; resting = true; return; }
            }
            Vector3 v = (linearVelocity + Physics.gravity * dt) / (1f + linearDamping * dt);
            angularVelocity /= 1f + angularDamping * dt;
            Vector3 motion = v * dt;
            var own = Solids();
            if (own.Count == 0) { transform.position += motion; linearVelocity = v; return; }

            Bounds b = own[0].bounds;
            foreach (Collider c in own) b.Encapsulate(c.bounds);
            Vector3 pc = b.center, reach = new Vector3(MathF.Abs(motion.x), MathF.Abs(motion.y), MathF.Abs(motion.z)) + Vector3.one * 0.1f;
            var near = Physics.Obstacles(transform, new Bounds(pc + motion * 0.5f, b.size + reach), own);
            var flags = Physics.MoveBox(near, ref pc, b.extents, motion, MathF.Max(0.05f, b.extents.y), false);
            Vector3 moved = pc - b.center;
            transform.position += moved;

            for (int i = 0; i < 3; i++)
                if (MathF.Abs(moved[i]) < MathF.Abs(motion[i]) * 0.5f) v[i] = 0f;
            bool grounded = (flags & CollisionFlags.Below) != 0;
            if (grounded)
            {
                float keep = MathF.Max(0f, 1f - 8f * dt);
                v.x *= keep; v.z *= keep;
                angularVelocity *= keep;
            }
            if (flags != CollisionFlags.None && !touching) SendCollision(linearVelocity);
            touching = flags != CollisionFlags.None;
            resting = grounded && v.sqrMagnitude < 1e-4f;
            linearVelocity = v;
        }

        void SendCollision(Vector3 relativeVelocity)
        {
            // Only relativeVelocity is filled, and only this body's own GameObject gets the
            // message, while Unity also gives contact details and calls the other collider's
            // scripts.
            var collision = new Collision { relativeVelocity = relativeVelocity };
            foreach (Component c in gameObject.components.ToArray())
                if (c is MonoBehaviour mb) mb.Send("OnCollisionEnter", collision);
        }
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class CharacterJoint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 axis { get; set; }
        public Vector3 swingAxis { get; set; }
        public SoftJointLimit lowTwistLimit { get; set; }
        public SoftJointLimit highTwistLimit { get; set; }
        public SoftJointLimit swing1Limit { get; set; }
        public SoftJointLimit swing2Limit { get; set; }
        public bool enablePreprocessing { get; set; }
        public bool enableProjection { get; set; }
        public float projectionDistance { get; set; }
        public float projectionAngle { get; set; }
    }
}
