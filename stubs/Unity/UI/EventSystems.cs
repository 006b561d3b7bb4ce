// Stand-in of Unity (UnityEngine.EventSystems): not the real engine; only what src/ uses.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: Unity's messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    /// <summary>Holds the selected GameObject and tells Selectables when they gain or lose it.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable()
        {
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            // Unlike Unity, where another enabled EventSystem then becomes current, current stays
            // null here until an EventSystem is enabled while it is null.
            if (ReferenceEquals(current, this)) current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var data = new BaseEventData(this);
            var old = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (old != null)
                foreach (var s in old.GetComponents<UI.Selectable>()) s.OnDeselect(data);
            if (selected != null)
                foreach (var s in selected.GetComponents<UI.Selectable>()) s.OnSelect(data);
        }
    }
}
