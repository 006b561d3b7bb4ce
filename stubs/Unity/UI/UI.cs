// Stand-in of Unity (UnityEngine.UI): not the real engine; only what src/ uses.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas: what GraphicRaycaster hits.</summary>
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public class AnimationTriggers
        {
            public string normalTrigger = "Normal";
        }

        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public Transition transition = Transition.ColorTint;
        public bool interactable = true;
        public AnimationTriggers animationTriggers = new AnimationTriggers();

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        /// <summary>
        /// Reads only the interactable flag and IsActive; Unity's IsInteractable does not read
        /// IsActive but also needs any parent CanvasGroup to allow interaction.
        /// </summary>
        protected bool IsInteractable() => interactable && IsActive();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click (the host's pointer or submit) on an active, interactable button.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any click counts here; Unity's Button returns unless the click comes from the left
            // pointer button.
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            bool was = m_IsOn;
            m_IsOn = value;
            // A group that may not be left empty keeps its last toggle on.
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, notify);
                }
            }
            // Only a real change is reported here; Unity invokes onValueChanged whenever notify is
            // set, even when the group turned the toggle back on.
            if (notify && m_IsOn != was) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) m_Group.RegisterToggle(this);
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        /// <summary>A click (the host's pointer or submit): flips an active, interactable toggle.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, the pointer button is not checked here, unlike Unity.
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        [NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) => m_Toggles.Remove(toggle);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var toggle in m_Toggles.ToArray())
            {
                if (sendCallback) toggle.isOn = false;
                else toggle.SetIsOnWithoutNotify(false);
            }
            allowSwitchOff = oldAllowSwitchOff;
        }

        public bool AnyTogglesOn() => m_Toggles.Exists(t => t.isOn);

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A toggle that is not registered with the group is accepted here; Unity throws an
            // ArgumentException for it.
            foreach (var other in m_Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] float m_Value;

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Math.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.RoundToInt(v);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    /// <summary>Keeps the vertical normalized position (1 top, 0 bottom); nothing is drawn.</summary>
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public Scrollbar verticalScrollbar;
        public float verticalNormalizedPosition = 1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
    }

    /// <summary>Hits the active Graphics under its canvas whose world rectangle holds the point.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var corners = new Vector3[4];
            // Hits come out in hierarchy order; Unity's raycaster skips Graphics with
            // raycastTarget off and sorts the hits so the topmost comes first.
            foreach (var graphic in GetComponentsInChildren<Graphic>())
            {
                if (!graphic.isActiveAndEnabled || graphic.transform is not RectTransform rt) continue;
                rt.GetWorldCorners(corners);
                var p = eventData.position;
                if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
                    resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject });
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Stand-in: no layout groups run here, sizes are what was set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
