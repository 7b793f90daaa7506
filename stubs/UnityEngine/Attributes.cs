// Stand-in for Unity's script attributes: the Inspector ones are plain markers; the host reads
// RuntimeInitializeOnLoadMethod, RequireComponent and DefaultExecutionOrder; JsonUtility and
// Instantiate read SerializeField.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has AfterAssembliesLoaded and BeforeSplashScreen (2 and 3), which this
    /// stub lacks, while SubsystemRegistration keeps Unity's value 4.
    /// </summary>
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        internal readonly RuntimeInitializeLoadType loadType;
        /// <summary>
        /// Unity also offers a parameterless constructor defaulting to AfterSceneLoad, but here the
        /// load type must be given.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        internal readonly int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class ExecuteAlways : Attribute { }

    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}
