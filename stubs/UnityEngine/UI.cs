// Stand-in for Unity's UI (UnityEngine.UI, TMPro) and its events (UnityEngine.Events), as the scripts use them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    // A scene's persistent calls: a target object and the name of its public method, called with no argument or the value.
    public class UnityEventBase
    {
        public List<KeyValuePair<Object, string>> calls = new List<KeyValuePair<Object, string>>();
        public void AddPersistentListener(Object target, string method) { calls.Add(new KeyValuePair<Object, string>(target, method)); }
        protected void invoke(object value)
        {
            foreach (KeyValuePair<Object, string> c in calls.ToArray())
            {
                if (!c.Key) continue;
                MethodInfo m = c.Key.GetType().GetMethod(c.Value);
                m.Invoke(c.Key, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }
        internal UnityEventBase copy(Dictionary<object, object> map)
        {
            UnityEventBase e = (UnityEventBase)MemberwiseClone();
            e.calls = new List<KeyValuePair<Object, string>>();
            foreach (KeyValuePair<Object, string> c in calls)
                e.calls.Add(new KeyValuePair<Object, string>(map.ContainsKey(c.Key) ? (Object)map[c.Key] : c.Key, c.Value));
            return e;
        }
    }

    public class UnityEvent<T> : UnityEventBase
    {
        public void Invoke(T value) { invoke(value); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }
    public class Image : Graphic { }
    public class Text : Graphic
    {
        public string text = "";
    }

    public class Toggle : Behaviour
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool _isOn;
        public bool isOn { get { return _isOn; } set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
    }

    public class InputField : Behaviour
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        string _text = "";
        public string text { get { return _text; } set { value = value ?? ""; if (_text == value) return; _text = value; onValueChanged.Invoke(value); } }
    }

    public class Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        public GameObject template;
        int _value;
        /// <summary>
        /// Any number is stored and sent to listeners without clamping to the options range, and no
        /// caption is refreshed; Unity clamps and refreshes.
        /// </summary>
        public int value { get { return _value; } set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }

        // Opens the list: a copy of the template, named "Dropdown List", beside it.
        public void Show()
        {
            // Only a copy of the template is placed under the dropdown, with no item per option
            // and no blocker; Unity builds both under the root canvas.
            GameObject list = Instantiate(template, transform);
            list.name = "Dropdown List";
            list.SetActive(true);
        }
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        public bool childControlHeight, childControlWidth;
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.Events;

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : Behaviour
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        string _text = "";
        public string text { get { return _text; } set { value = value ?? ""; if (_text == value) return; _text = value; onValueChanged.Invoke(value); } }
    }

    public class TMP_Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int _value;
        public int value { get { return _value; } set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); } }
    }
}
