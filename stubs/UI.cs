// Stand-ins for the engine's UI packages: UnityEngine.Events, UnityEngine.UI, the ReorderableList of
// UnityEngine.UI.Extensions and TextMeshPro (TMPro). They keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public class UnityEvent {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action listener) => listeners.Add(listener);
        public void Invoke() => listeners.ToList().ForEach(listener => listener());
    }

    public class UnityEvent<T> {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> listener) => listeners.Add(listener);
        public void Invoke(T value) => listeners.ToList().ForEach(listener => listener(value));
    }
}

namespace UnityEngine.UI {
    public class Button : Behaviour {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Behaviour {
        [SerializeField] string current = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public string text {
            get => current;
            set {
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : Behaviour { }

    public class Image : Behaviour {
        public Color color;
    }

    public class Slider : Behaviour {
        [SerializeField] float current;
        public float minValue = 0;
        public float maxValue = 1;
        /// <summary>
        /// Setting the value here only clamps it and fires no event; Unity's Slider also invokes
        /// onValueChanged when the value changes.
        /// </summary>
        public float value { get => current; set => current = Math.Clamp(value, minValue, maxValue); }
    }
}

namespace UnityEngine.UI.Extensions {
    public class ReorderableList : Behaviour {
        public struct ReorderableListEventStruct {
            public GameObject DroppedObject;
        }

        public bool IsDraggable = true;
        public UnityEvent<ReorderableListEventStruct> OnElementDropped = new UnityEvent<ReorderableListEventStruct>();

        /// <summary>The drop a drag ends in: the element takes that place in its list. Refused while not draggable.</summary>
        public bool Drop(GameObject element, int position) {
            if (!IsDraggable) return false;
            element.transform.SetSiblingIndex(position);
            OnElementDropped.Invoke(new ReorderableListEventStruct { DroppedObject = element });
            return true;
        }
    }
}

namespace TMPro {
    public enum FontStyles { Normal, Bold }

    public class TMP_Text : UnityEngine.Behaviour {
        public string text = "";
        public FontStyles fontStyle;
    }
}
