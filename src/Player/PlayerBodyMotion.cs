using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// Companion component that FirstPersonController adds to the player at runtime when the
    /// prefab lacks it. The controller drives the camera bob itself, so this holds no behaviour.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerBodyMotion : MonoBehaviour
    {
    }
}
