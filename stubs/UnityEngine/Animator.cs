// Stand-in for Unity's Animator: only what the game's scripts call; keeps parameters and animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, Spine, Chest, Neck, Head,
        LeftUpperArm, LeftLowerArm, LeftHand, RightUpperArm, RightLowerArm, RightHand,
        LeftUpperLeg, LeftLowerLeg, LeftFoot, RightUpperLeg, RightLowerLeg, RightFoot
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        Dictionary<string, float> floats;
        HashSet<string> triggers;
        string state;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A skeleton counts as humanoid when it has a hips bone.
        public bool isHuman => GetBoneTransform(HumanBodyBones.Hips) != null;

        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
        public void SetFloat(string name, float value) => (floats ??= new Dictionary<string, float>())[name] = value;
        public void SetTrigger(string name) => (triggers ??= new HashSet<string>()).Add(name);

        // The descendant named after the bone ("Head", or with a rig prefix such as "mixamorig:Head").
        public Transform GetBoneTransform(HumanBodyBones bone) => FindBone(transform, bone.ToString());

        static Transform FindBone(Transform t, string bone)
        {
            if (t.name == bone || t.name.EndsWith(":" + bone)) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                Transform found = FindBone(t.GetChild(i), bone);
                if (found != null) return found;
            }
            return null;
        }
    }
}
