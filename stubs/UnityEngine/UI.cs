// Stand-in for Unity's UI (UnityEngine.UI) and UnityEvent: plain widgets; the host clicks a Button by
// invoking its onClick. A UnityEvent copied with a prefab points its listeners at the copy's components.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }

        internal UnityEvent Copy(Dictionary<object, object> map)
        {
            object target;
            var copy = (UnityEvent)MemberwiseClone();
            copy.listeners = listeners.Select(l => l.Target != null && map.TryGetValue(l.Target, out target)
                ? (UnityAction)System.Delegate.CreateDelegate(typeof(UnityAction), target, l.Method) : l).ToList();
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return transform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        /// <summary>
        /// Preferred width here is a fixed estimate of half the font size per character (10
        /// characters at size 14 give 70), unlike Unity, which measures the laid-out glyphs of the
        /// font.
        /// </summary>
        public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }

    public class Slider : MonoBehaviour
    {
        public float minValue, maxValue = 1;
        float current;
        public float value { get { return current; } set { current = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public Vector2 velocity;
    }
}
