// Stand-in for the Unity engine API: the uGUI controls (UnityEngine.UI) and the event-system types
// (UnityEngine.EventSystems, imported but unused). No pixels: the controls keep their values and raise
// their events as Unity does.
using System;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;

        static Material defaultGraphicMaterial => s_DefaultMaterial ??= new Material { name = "Default UI Material" };

        public virtual Color color { get => m_Color; set => m_Color = value; }
        /// <summary>The assigned material, or the default UI material when none (null resets it).</summary>
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set => m_Material = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        static readonly Regex s_Tags = new Regex("<[^<>]*>");

        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public TextAnchor alignment { get => m_Alignment; set => m_Alignment = value; }

        /// <summary>Width the text wants: its longest line (rich-text tags left out) at about 0.55 em a character.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in s_Tags.Replace(m_Text, "").Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * m_FontSize * 0.55f;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn = true;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a different value raises onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Setting a different text raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
        /// <summary>Would focus the field for typing; nothing to focus here.</summary>
        public void ActivateInputField() { }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField] TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    }

    public class HorizontalLayoutGroup : LayoutGroup { }
}

// The scripts import UnityEngine.EventSystems but use none of its types; an empty namespace would
// not be visible from another assembly, so it holds the base handler interface.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
}
