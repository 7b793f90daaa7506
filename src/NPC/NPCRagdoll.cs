/*
 * Turns a humanoid NPC into a physics ragdoll when it is hit, then freezes it once it comes to
 * rest. TryActivate checks the rig, disables the Animator and adds this component. Build then
 * fills the shared bodies and colliders lists with a Rigidbody, a collider and a CharacterJoint
 * for each main bone. ApplyImpulse uses those lists to push the part nearest the hit.
 * SettleRoutine raises damping frame by frame until all bodies rest or a time limit passes, then
 * makes them kinematic and disables their colliders. Build must run first, because both later
 * steps read the lists it fills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Project.NPC
{
    /// <summary>
    /// TryActivate also refuses an Animator that already carries this component, so a second hit
    /// cannot build a second ragdoll.
    /// </summary>
    [DisallowMultipleComponent]
    public class NPCRagdoll : MonoBehaviour
    {
        /// <summary>
        /// Filled by Build in creation order, starting with the hips. ApplyImpulse reads them to
        /// find the hit target, and SettleRoutine reads them to damp and freeze the bodies;
        /// SettleRoutine skips destroyed entries.
        /// </summary>
        readonly List<Rigidbody> bodies = new();
        readonly List<Collider> colliders = new();
        /// <summary>
        /// Created on first use and then shared by the colliders of every ragdoll.
        /// </summary>
        static PhysicsMaterial bodyMaterial;

        /// <summary>
        /// Layer 2 is Unity's built-in Ignore Raycast layer, so the new colliders stay out of
        /// raycasts that use the default layer mask.
        /// </summary>
        const int IgnoreRaycastLayer = 2;
        const float MaxSimulationSeconds = 5.0f;
        const float MinSimulationSeconds = 1.2f;
        /// <summary>
        /// Speeds in m/s and rad/s below which an awake body counts as resting; RestAngularSpeed is
        /// also reused as each body's starting angular damping.
        /// </summary>
        const float RestLinearSpeed = 0.12f;
        const float RestAngularSpeed = 0.6f;
        const float RestHoldSeconds = 0.3f;

        /// <summary>
        /// Returns false and changes nothing when the Animator is missing, not humanoid, inactive,
        /// already ragdolled, or lacks any of the required bones. Chest, neck, hands and feet are
        /// optional because Build and the limb helpers fall back to other bones.
        /// </summary>
        public static bool TryActivate(Animator animator, Transform npcRoot, Vector3 direction, Vector3? hitPoint, float impulse)
        {
            if (animator == null || !animator.isHuman || !animator.gameObject.activeInHierarchy) return false;
            if (animator.GetComponent<NPCRagdoll>() != null) return false;
            HumanBodyBones[] required =
            {
                HumanBodyBones.Hips, HumanBodyBones.Spine, HumanBodyBones.Head,
                HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm,
                HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm,
                HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg,
                HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg
            };
            foreach (var bone in required)
                if (animator.GetBoneTransform(bone) == null) return false;

            // Root scale is reset before any physics component is added, so bodies and joints are
            // built on the final world pose.
            MakeRootScaleUniform(npcRoot);
            // The Animator is stopped before the bodies move; otherwise it would keep writing bone
            // poses over the simulation.
            animator.enabled = false;
            // Each skinned mesh recomputes its bounds every frame, so a body thrown far from its
            // animated pose is not culled by stale bounds.
            foreach (var renderer in animator.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                renderer.updateWhenOffscreen = true;
            var ragdoll = animator.gameObject.AddComponent<NPCRagdoll>();
            // Build runs before ApplyImpulse and SettleRoutine because both read the lists it
            // fills.
            ragdoll.Build(animator);
            ragdoll.ApplyImpulse(animator, direction, hitPoint, impulse);
            ragdoll.StartCoroutine(ragdoll.SettleRoutine());
            return true;
        }

        static void MakeRootScaleUniform(Transform root)
        {
            // A missing root or a root already at unit scale needs no work.
            if (root == null || root.localScale == Vector3.one) return;
            var children = new List<Transform>();
            foreach (Transform child in root) children.Add(child);
            // Detaching with worldPositionStays true keeps each child's world pose. Reattaching
            // after the reset moves the old root scale into the children: a root scale of 2 turns
            // a child's local scale of 1 into 2.
            foreach (var child in children) child.SetParent(null, true);
            root.localScale = Vector3.one;
            foreach (var child in children) child.SetParent(root, true);
        }

        void Build(Animator animator)
        {
            Transform Bone(HumanBodyBones bone) => animator.GetBoneTransform(bone);
            var hips = Bone(HumanBodyBones.Hips);
            var spine = Bone(HumanBodyBones.Spine);
            var chest = Bone(HumanBodyBones.Chest);
            var neck = Bone(HumanBodyBones.Neck);
            var head = Bone(HumanBodyBones.Head);
            var leftUpperLeg = Bone(HumanBodyBones.LeftUpperLeg);
            var rightUpperLeg = Bone(HumanBodyBones.RightUpperLeg);

            // right points from the left thigh to the right thigh. forward is the hips-to-head
            // direction with its component along right removed, and sideNormal is perpendicular to
            // both; these directions become the joint axes.
            var right = (rightUpperLeg.position - leftUpperLeg.position).normalized;
            var forward = Vector3.ProjectOnPlane(head.position - hips.position, right).normalized;
            var sideNormal = Vector3.Cross(right, forward);
            // size scales all radii against a reference hips-to-head distance of 0.75. A distance
            // of 0.6 gives 0.8, so the hips capsule radius becomes 0.104; the clamp keeps size
            // between 0.5 and 2.
            float size = Mathf.Clamp(Vector3.Distance(hips.position, head.position) / 0.75f, 0.5f, 2.0f);

            // The hips get a body but no joint, so they are the root the other joints hang from.
            // Masses total 71 with a chest bone and 59 without one.
            AddBody(hips, 12);
            AddCapsule(hips, leftUpperLeg.position + forward * 0.04f * size, rightUpperLeg.position + forward * 0.04f * size, 0.13f * size);
            // The spine capsule ends at the chest, or else the neck, or else the head, so it
            // reaches the next body whichever optional bones exist.
            var torsoEnd = chest != null ? chest : neck != null ? neck : head;
            AddBody(spine, 10);
            AddCapsule(spine, spine.position, torsoEnd.position, 0.13f * size);
            // AddJoint connects to the nearest ancestor that has a Rigidbody, so the spine links
            // to the hips.
            AddJoint(spine, right, sideNormal, -20f, 20f, 10f);
            if (chest != null)
            {
                AddBody(chest, 12);
                AddCapsule(chest, chest.position, (neck != null ? neck : head).position, 0.15f * size);
                AddJoint(chest, right, sideNormal, -15f, 15f, 10f);
            }
            AddBody(head, 5);
            // Angular damping of 3 instead of the 0.6 set in AddBody slows the head's rotation.
            head.GetComponent<Rigidbody>().angularDamping = 3.0f;
            AddSphere(head, head.position + forward * 0.09f * size, 0.11f * size);
            // The head joint connects to the chest when a chest bone exists, and to the spine
            // otherwise.
            AddJoint(head, right, sideNormal, -40f, 25f, 25f);

            // sideNormal is passed as the limb helpers' forward parameter and becomes the swing
            // axis of each limb joint.
            AddArm(Bone(HumanBodyBones.LeftUpperArm), Bone(HumanBodyBones.LeftLowerArm), Bone(HumanBodyBones.LeftHand), right, sideNormal, size);
            AddArm(Bone(HumanBodyBones.RightUpperArm), Bone(HumanBodyBones.RightLowerArm), Bone(HumanBodyBones.RightHand), right, sideNormal, size);
            AddLeg(leftUpperLeg, Bone(HumanBodyBones.LeftLowerLeg), Bone(HumanBodyBones.LeftFoot), right, sideNormal, size);
            AddLeg(rightUpperLeg, Bone(HumanBodyBones.RightLowerLeg), Bone(HumanBodyBones.RightFoot), right, sideNormal, size);

            if (bodyMaterial == null)
            {
                // Maximum friction combine makes contacts use the larger of the two frictions.
                // Minimum bounce combine with 0 bounciness means no bounce, whatever the other
                // surface is.
                bodyMaterial = new PhysicsMaterial("NPCRagdoll")
                {
                    dynamicFriction = 0.8f,
                    staticFriction = 0.9f,
                    bounciness = 0,
                    frictionCombine = PhysicsMaterialCombine.Maximum,
                    bounceCombine = PhysicsMaterialCombine.Minimum
                };
            }
            // The first CharacterController found is excluded from colliding with every ragdoll
            // part.
            var player = FindFirstObjectByType<CharacterController>();
            for (int i = 0; i < colliders.Count; i++)
            {
                colliders[i].sharedMaterial = bodyMaterial;
                if (player != null) Physics.IgnoreCollision(player, colliders[i]);
                // Every pair of the ragdoll's own colliders ignores each other, so capsules that
                // overlap at the joints do not push each other apart. With a chest bone there are
                // 12 colliders, giving 66 pairs.
                for (int j = i + 1; j < colliders.Count; j++) Physics.IgnoreCollision(colliders[i], colliders[j]);
            }
        }

        void AddArm(Transform upper, Transform lower, Transform hand, Vector3 right, Vector3 forward, float size)
        {
            AddBody(upper, 3);
            AddCapsule(upper, upper.position, lower.position, 0.05f * size);
            AddJoint(upper, right, forward, -40, 100, 40);

            // Some rigs do not define a Hand bone. Derive a short tip for the collider.
            Vector3 end = hand != null ? hand.position : lower.position + (lower.position - upper.position) * 0.9f;
            AddBody(lower, 2);
            AddCapsule(lower, lower.position, end, 0.045f * size);
            AddJoint(lower, right, forward, -5, 100, 3);
        }

        void AddLeg(Transform upper, Transform lower, Transform foot, Vector3 right, Vector3 forward, float size)
        {
            AddBody(upper, 7);
            AddCapsule(upper, upper.position, lower.position, 0.075f * size);
            AddJoint(upper, right, forward, -20, 70, 30);

            // Without a foot bone, the shin capsule extends past the knee by the full thigh
            // length.
            Vector3 end = foot != null ? foot.position : lower.position + (lower.position - upper.position);
            AddBody(lower, 4);
            AddCapsule(lower, lower.position, end, 0.055f * size);
            AddJoint(lower, right, forward, -80, 5, 3);
        }

        void AddBody(Transform bone, float mass)
        {
            var body = bone.gameObject.AddComponent<Rigidbody>();
            body.mass = mass;
            body.linearDamping = 0.05f;
            // The starting damping is low so the body reacts freely to the impulse; SettleRoutine
            // later ramps it up.
            body.angularDamping = RestAngularSpeed;
            body.maxAngularVelocity = 14f;
            body.maxDepenetrationVelocity = 2f;
            body.sleepThreshold = 0.08f;
            body.solverIterations = 16;
            body.solverVelocityIterations = 4;
            // Interpolation smooths the rendered bone poses between physics steps.
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            bodies.Add(body);
        }

        void AddCapsule(Transform bone, Vector3 worldStart, Vector3 worldEnd, float radius)
        {
            Vector3 aim = worldEnd - worldStart;
            float height = aim.magnitude;
            // LookRotation points local Z along the segment, which matches capsule direction 2
            // below. A segment of nearly zero length falls back to the bone's rotation, because
            // LookRotation needs a non-zero vector.
            Quaternion rotation = height > 0.001f ? Quaternion.LookRotation(aim) : bone.rotation;
            var go = CreateColliderObject(bone, "RagdollCapsule", (worldStart + worldEnd) * 0.5f, rotation);
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.direction = 2; // Z axis
            capsule.radius = radius;
            // The length is extended by two radii so the rounded caps reach the segment's end
            // points: a 0.3 segment with radius 0.05 gives height 0.4.
            capsule.height = height + radius * 2f; // hemispherical endcaps close the gaps
            colliders.Add(capsule);
        }

        void AddSphere(Transform bone, Vector3 worldCenter, float radius)
        {
            var go = CreateColliderObject(bone, "RagdollSphere", worldCenter, Quaternion.identity);
            var sphere = go.AddComponent<SphereCollider>();
            sphere.radius = radius;
            colliders.Add(sphere);
        }

        static GameObject CreateColliderObject(Transform bone, string name, Vector3 position, Quaternion rotation)
        {
            var go = new GameObject(name) { layer = IgnoreRaycastLayer };
            // Bones often have non-unit scale. Keep world size by scaling collider dimensions instead of the
            // collider transform, otherwise capsules/spheres inherit skeleton scale and detach from the body.
            go.transform.SetParent(bone, false);
            go.transform.SetPositionAndRotation(position, rotation);
            var scale = bone.lossyScale;
            // The inverse of the bone's lossyScale cancels the skeleton scale: a lossy scale of
            // 0.01 gives 100, for a net scale of about 1, so radius and height are in world units.
            // Max prevents division by zero, and Abs drops the sign of mirrored axes.
            go.transform.localScale = new Vector3(
                1f / Mathf.Max(0.0001f, Mathf.Abs(scale.x)),
                1f / Mathf.Max(0.0001f, Mathf.Abs(scale.y)),
                1f / Mathf.Max(0.0001f, Mathf.Abs(scale.z)));
            return go;
        }

        static void AddJoint(Transform bone, Vector3 axis, Vector3 swingAxis, float lowTwist, float highTwist, float swing)
        {
            // Walks up to the nearest ancestor with a Rigidbody; with none found, the bone stays
            // unjointed.
            var parentBody = FindParentBody(bone);
            if (parentBody == null) return;

            var joint = bone.gameObject.AddComponent<CharacterJoint>();
            joint.connectedBody = parentBody;
            // CharacterJoint axes are read in the bone's local space, so the world directions are
            // converted first.
            joint.axis = bone.InverseTransformDirection(axis);
            joint.swingAxis = bone.InverseTransformDirection(swingAxis);
            joint.lowTwistLimit = new SoftJointLimit { limit = lowTwist };
            joint.highTwistLimit = new SoftJointLimit { limit = highTwist };
            joint.swing1Limit = new SoftJointLimit { limit = swing };
            joint.swing2Limit = new SoftJointLimit { limit = swing };
            joint.enablePreprocessing = false;
            // Projection snaps the body back toward its joint once it drifts more than 0.05 in
            // distance or 30 degrees in angle.
            joint.enableProjection = true;
            joint.projectionDistance = 0.05f;
            joint.projectionAngle = 30f;
        }

        static Rigidbody FindParentBody(Transform bone)
        {
            for (Transform parent = bone.parent; parent != null; parent = parent.parent)
                if (parent.TryGetComponent(out Rigidbody body)) return body;
            return null;
        }

        void ApplyImpulse(Animator animator, Vector3 direction, Vector3? hitPoint, float impulse)
        {
            // A slight upward lift is added before normalizing: a direction of (1, 0, 0) becomes
            // about (0.989, 0.148, 0).
            var force = (direction + Vector3.up * 0.15f).normalized;
            var hips = animator.GetBoneTransform(HumanBodyBones.Hips).GetComponent<Rigidbody>();
            var torso = animator.GetBoneTransform(HumanBodyBones.Chest);
            if (torso == null) torso = animator.GetBoneTransform(HumanBodyBones.Spine);
            var bodyTarget = torso.GetComponent<Rigidbody>();
            // Without a hit point, the force lands on the chest, or the spine when there is no
            // chest, at its centre of mass.
            Vector3 point = bodyTarget.worldCenterOfMass;
            if (hitPoint.HasValue)
            {
                point = hitPoint.Value;
                // Darbe noktasına en yakın gövde parçasını bul.
                float best = float.MaxValue;
                // Picks the body whose centre of mass is nearest the hit by squared distance; on a
                // tie the earlier body in the list wins.
                foreach (var body in bodies)
                {
                    float distance = (body.worldCenterOfMass - point).sqrMagnitude;
                    if (distance < best) { best = distance; bodyTarget = body; }
                }
            }
            // With an impulse of 10, 7 goes to the hit part at the hit point and 3 to the hips'
            // centre; when the hit part is the hips, they receive all 10.
            bodyTarget.AddForceAtPosition(force * (impulse * 0.7f), point, ForceMode.Impulse);
            hips.AddForce(force * (impulse * 0.3f), ForceMode.Impulse);
        }

        IEnumerator SettleRoutine()
        {
            // No rest check happens during the first 1.2 seconds, so the ragdoll always moves for
            // at least that long.
            yield return new WaitForSeconds(MinSimulationSeconds);
            float elapsed = MinSimulationSeconds;
            float restTimer = 0f;
            // The loop ends after 0.3 seconds of unbroken rest, or after 5 seconds in total.
            while (elapsed < MaxSimulationSeconds && restTimer < RestHoldSeconds)
            {
                float dt = Time.deltaTime;
                elapsed += dt;
                // A pose can pass through a brief low-motion frame while an impulse is still moving
                // the body, so require the short hold above before settling.
                restTimer = AllBodiesAtRest() ? restTimer + dt : 0f;
                foreach (var body in bodies)
                {
                    if (body == null) continue;
                    // Damping rises at a fixed rate each frame: angular damping goes from 0.6 to
                    // 12 in about 1.9 seconds, and linear damping from 0.05 to 1.5 in about 1.8
                    // seconds.
                    body.angularDamping = Mathf.MoveTowards(body.angularDamping, 12f, 6f * dt);
                    body.linearDamping = Mathf.MoveTowards(body.linearDamping, 1.5f, 0.8f * dt);
                }
                yield return null;
            }
            // Kinematic bodies keep their last pose, and with the colliders disabled the frozen
            // body no longer collides with anything.
            foreach (var body in bodies) if (body != null) body.isKinematic = true;
            foreach (var collider in colliders) if (collider != null) collider.enabled = false;
        }

        bool AllBodiesAtRest()
        {
            foreach (var body in bodies)
            {
                if (body == null) continue;
                // A sleeping body counts as resting. An empty or all-destroyed list also returns
                // true.
                if (body.IsSleeping()) continue;
                // Squared speeds are compared with squared limits, which avoids a square root for
                // each body.
                if (body.linearVelocity.sqrMagnitude > RestLinearSpeed * RestLinearSpeed) return false;
                if (body.angularVelocity.sqrMagnitude > RestAngularSpeed * RestAngularSpeed) return false;
            }
            return true;
        }
    }
}
