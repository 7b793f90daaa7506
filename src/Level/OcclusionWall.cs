using UnityEngine;

namespace Project.Level
{
    /// <summary>
    /// Bir kolideri "görüş engelleyici" duvar olarak işaretleyen bileşen.
    /// </summary>
    [DisallowMultipleComponent]
    public class OcclusionWall : MonoBehaviour
    {
        /// <summary>
        /// Verilen kolideri bir OcclusionWall "sahipleniyor" mu — yani isabet
        /// bileşeni kendisi ya da bir üst nesnesi bu sınıfı taşıyan bir kolider
        /// mi? Tetikleyiciler hesaba katılmaz (görüş engeli değiller).
        /// </summary>
        public static bool Blocks(Collider hitCollider)
        {
            // Trigger colliders never block, even under an OcclusionWall. A wall on any parent
            // also covers child colliders.
            return hitCollider != null && !hitCollider.isTrigger
                && hitCollider.GetComponentInParent<OcclusionWall>() != null;
        }
    }
}
