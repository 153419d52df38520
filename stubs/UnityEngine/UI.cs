// A plain stand-in of the Unity engine's UI: events, and the Image, Text and Button components.
// Nothing is drawn; each keeps what it is told, and a click is onClick.Invoke().
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { if (call != null) m_calls.Add(call); }
        public void RemoveAllListeners() { m_calls.Clear(); }

        /// <summary>Each listener in turn; one that throws is logged and the rest still run.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in m_calls.ToArray())
            {
                try { call(); }
                catch (Exception e) { World.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        float m_fillAmount = 1f;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
        /// <summary>Nothing to size: nothing is drawn.</summary>
        public void SetNativeSize() { }
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        [NonSerialized] ButtonClickedEvent m_onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_onClick; } set { m_onClick = value; } }
        /// <summary>The Image on the same object.</summary>
        public Image image { get { return GetComponent<Image>(); } }
    }
}
