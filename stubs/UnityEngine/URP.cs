// Stand-in for Unity's post-processing volumes (Core RP / URP): only what the game's scripts call;
// profiles hold their overrides and nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public bool overrideState;
        public T value;
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) { this.value = value; }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// Ignores overrides, whereas Unity sets each new parameter's overrideState from it.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T c = CreateInstance<T>();
            components.Add(c);
            return c;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal;
        public float priority;
        public VolumeProfile sharedProfile;
        /// <summary>
        /// Returns the shared profile itself, where Unity gives the volume its own copy.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }
}
