// Plain stand-in for Unity's events, uGUI, TextMeshPro and the EventSystem: the state the game reads and writes, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        protected List<Delegate> calls = new List<Delegate>();

        public void RemoveAllListeners() => calls.Clear();
        protected void Each(Action<Delegate> call) { foreach (Delegate d in calls.ToArray()) call(d); }

        /// <summary>A copy whose listeners on cloned objects point at the clones, as Instantiate does.</summary>
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate d in calls)
                copy.calls.Add(d.Target is Object t && map.TryGetValue(t, out Object clone) ? Delegate.CreateDelegate(d.GetType(), clone, d.Method) : d);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() => Each(d => ((UnityAction)d)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) => Each(d => ((UnityAction<T0>)d)(arg0));
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => calls.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Each(d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        void Awake() { current = this; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>
        /// Always returns false in this stub; Unity raycasts the pointer against the UI, so pointer
        /// checks never block input here.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Slider : Selectable
    {
        public float minValue = 0;
        public float maxValue = 1;
        public bool wholeNumbers;
        [SerializeField] float sliderValue;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get => sliderValue;
            set
            {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == sliderValue) return;
                sliderValue = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public Vector2 normalizedPosition;
    }

    public class LayoutGroup : Behaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, so no sizes or positions are recalculated; Unity recomputes the
        /// layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        [UnityEngine.SerializeField] string fieldText = "";
        public UnityEngine.UI.Graphic placeholder;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => fieldText;
            set
            {
                if (fieldText == (value ?? "")) return;
                fieldText = value ?? "";
                onValueChanged.Invoke(fieldText);
            }
        }

        public void ActivateInputField() => EventSystem.current.SetSelectedGameObject(gameObject);
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Empty: ServerBrowser imports the namespace and calls nothing in it.</summary>
    public static class Assert { }
}
