// Stand-in for Unity's UI controls (Selectable, Button, Toggle, Slider, Scrollbar, InputField): their state, and events that fire.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor, disabledColor;
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public bool interactable = true;
		public Transition transition = Transition.ColorTint;
		public ColorBlock colors = new ColorBlock { normalColor = Color.white, disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f) };
		Image m_Image;

		// The control's own Image (a control always shows one).
		public Image image
		{
			get
			{
				if (!m_Image) m_Image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
				return m_Image;
			}
			set => m_Image = value;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		bool m_IsOn = true;

		// Setting a new value sends onValueChanged, as a tap does.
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

	public class Slider : Selectable
	{
		public RectTransform fillRect;
		public float maxValue = 1;
		float m_Value;

		public class SliderEvent : UnityEvent<float> { }

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		// Kept within 0..maxValue; a new value sends onValueChanged, as a drag does.
		public float value
		{
			get => m_Value;
			set
			{
				float v = System.Math.Clamp(value, 0, maxValue);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		// A slider's fill shows an Image.
		void Awake()
		{
			if (fillRect && !fillRect.GetComponent<Image>()) fillRect.gameObject.AddComponent<Image>();
		}
	}

	// Nothing is laid out here, so a scrollbar's content fits its view: the handle fills the bar (size 1), as Unity shows it.
	public class Scrollbar : Selectable
	{
		public float size = 1, value;
	}

	public class InputField : Selectable
	{
		string m_Text = "";

		public UnityEvent<string> onValueChange { get; set; } = new UnityEvent<string>();
		// The Text that shows what is typed.
		public Text textComponent { get; set; }

		// Setting the text shows it and sends onValueChange, as typing does.
		public string text
		{
			get => m_Text;
			set
			{
				if (m_Text == (value ?? "")) return;
				m_Text = value ?? "";
				if (textComponent) textComponent.text = m_Text;
				onValueChange.Invoke(m_Text);
			}
		}
	}
}
