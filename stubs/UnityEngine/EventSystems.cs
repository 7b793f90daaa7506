// Stand-in for Unity's EventSystems: only what the game's scripts call. The current EventSystem
// hands the console player's clicks (HostInput.Click) to the pointer handlers in its Update.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; private set; }

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }
        void Update() { if (current == this) HostInput.DeliverUiClick(); }

        public bool IsPointerOverGameObject() => HostInput.UiAt(HostInput.Pointer) != null;
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule { }

    public class PointerEventData
    {
        public Vector2 position { get; internal set; }
        public Camera pressEventCamera { get; internal set; }
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
