// Stand-in for the Unity engine, not Unity itself: the UI controls and event triggers that src/ calls,
// written from those callers. The host taps, drags and presses them.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Image : MonoBehaviour
    {
    }

    public class Text : MonoBehaviour
    {
        public string text;
        public int fontSize;
        public TextAnchor alignment;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors;

        // A tap from the host
        public virtual void OnPointerClick(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();

        public override void OnPointerClick(BaseEventData eventData)
        {
            // Any event data, null included, presses the button here; Unity's button takes pointer
            // event data and reacts only to the left button.
            if (interactable)
            {
                onClick.Invoke();
            }
        }

        internal override void Cloned()
        {
            onClick = new UnityEvent();
        }
    }

    public class Toggle : Selectable
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        private bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public override void OnPointerClick(BaseEventData eventData)
        {
            if (interactable)
            {
                isOn = !isOn;
            }
        }

        internal override void Cloned()
        {
            onValueChanged = new UnityEvent<bool>();
        }
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        private float current;

        public float value
        {
            get { return current; }
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                if (clamped != current)
                {
                    current = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }

        internal override void Cloned()
        {
            onValueChanged = new UnityEvent<float>();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public enum EventTriggerType
    {
        PointerDown,
        PointerUp
    }

    public class EventTrigger : MonoBehaviour
    {
        public List<Entry> triggers = new List<Entry>();

        public class Entry
        {
            public EventTriggerType eventID;
            public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
        }

        // Pointer down and up from the host
        public void OnPointerDown(BaseEventData eventData)
        {
            Execute(EventTriggerType.PointerDown, eventData);
        }

        public void OnPointerUp(BaseEventData eventData)
        {
            Execute(EventTriggerType.PointerUp, eventData);
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers)
            {
                if (entry.eventID == id)
                {
                    entry.callback.Invoke(eventData);
                }
            }
        }

        internal override void Cloned()
        {
            triggers = new List<Entry>();
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
        }
    }
}
