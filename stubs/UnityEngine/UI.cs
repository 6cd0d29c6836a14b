// Stand-in for Unity's UnityEngine.UI (Graphic, Image, Text, Selectable, Slider, InputField, ScrollRect; engine not available here).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour {
	public Color color = Color.white;

	public RectTransform rectTransform { get { return (RectTransform)transform; } }
}

public class Image : Graphic {
	public Sprite sprite;
	public bool preserveAspect;
}

public class Text : Graphic {
	public string text = "";
	public FontStyle fontStyle;
}

public struct ColorBlock {
	public Color normalColor, highlightedColor, pressedColor, disabledColor;
	public float colorMultiplier, fadeDuration;

	public static ColorBlock defaultColorBlock { get {
			return new ColorBlock {
				normalColor = Color.white,
				highlightedColor = new Color(0.96f, 0.96f, 0.96f),
				pressedColor = new Color(0.78f, 0.78f, 0.78f),
				disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
				colorMultiplier = 1f,
				fadeDuration = 0.1f
			};
		}
	}
}

public class Selectable : MonoBehaviour {
	public bool interactable = true;
	public Graphic targetGraphic;
	public ColorBlock colors = ColorBlock.defaultColorBlock;

	public Image image {
		get {
			if (targetGraphic == null) targetGraphic = GetComponent<Image>();
			return targetGraphic as Image;
		}
		set { targetGraphic = value; }
	}
}

/// <summary>
/// Unity's Slider also has wholeNumbers, which rounds each value it is set to; this stub has no
/// such field and never rounds.
/// </summary>
public class Slider : Selectable {
	public class SliderEvent : UnityEvent<float> {}

	[SerializeField] float m_MinValue;
	[SerializeField] float m_MaxValue = 1f;
	[SerializeField] float m_Value;
	public SliderEvent onValueChanged = new SliderEvent();

	public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
	public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
	public float value { get { return m_Value; } set { Set(value); } }

	void Set(float v) {
		v = Mathf.Clamp(v, m_MinValue, m_MaxValue);
		if (v == m_Value) return;
		m_Value = v;
		onValueChanged.Invoke(v);
	}
}

public class InputField : Selectable {
	public string text = "";
}

/// <summary>
/// Unity's ScrollRect defaults to Elastic movement, which lets the content overshoot its range and
/// spring back; this stub always clamps the content inside the range, as Unity's Clamped movement
/// does.
/// </summary>
public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public RectTransform content;
	public RectTransform viewport;
	public bool horizontal = true;
	public bool vertical = true;
	public bool inertia = true;
	public float decelerationRate = 0.135f;
	public Vector2 velocity;
	bool dragging;

	// how far the content can move: content size minus viewport size, per axis
	Vector2 range { get {
			Rect v = (viewport != null ? viewport : (RectTransform)transform).rect;
			Rect c = content.rect;
			return new Vector2(Mathf.Max(0f, c.width - v.width), Mathf.Max(0f, c.height - v.height));
		}
	}

	// setting a normalized position (a change over 0.01; NaN moves nothing) stops the inertia on that axis, as in Unity
	public float horizontalNormalizedPosition {
		get {
			float r = range.x;
			return r > 0f ? -content.anchoredPosition.x / r : 0f;
		}
		set {
			Vector2 p = content.anchoredPosition;
			float x = -value * range.x;
			if (!(Mathf.Abs(x - p.x) > 0.01f)) return;
			p.x = x;
			content.anchoredPosition = p;
			velocity.x = 0f;
		}
	}

	public float verticalNormalizedPosition {
		get {
			float r = range.y;
			return r > 0f ? 1f - content.anchoredPosition.y / r : 0f;
		}
		set {
			Vector2 p = content.anchoredPosition;
			float y = (1f - value) * range.y;
			if (!(Mathf.Abs(y - p.y) > 0.01f)) return;
			p.y = y;
			content.anchoredPosition = p;
			velocity.y = 0f;
		}
	}

	public void OnBeginDrag(PointerEventData eventData) {
		dragging = true;
		velocity = Vector2.zero;
	}

	public void OnDrag(PointerEventData eventData) {
		dragging = true;
		Vector2 d = new Vector2(horizontal ? eventData.delta.x : 0f, vertical ? eventData.delta.y : 0f);
		Move(d);
		velocity = d / (Time.unscaledDeltaTime > 0f ? Time.unscaledDeltaTime : 1f / 60f);
	}

	public void OnEndDrag(PointerEventData eventData) {
		dragging = false;
	}

	protected void LateUpdate() {
		if (content == null || dragging) return;
		float dt = Time.unscaledDeltaTime;
		velocity = inertia ? velocity * Mathf.Pow(decelerationRate, dt) : Vector2.zero;
		if (velocity.magnitude < 1f) velocity = Vector2.zero;
		Move(velocity * dt);
	}

	// moves the content and keeps it inside its range on the scrolling axes
	void Move(Vector2 d) {
		Vector2 r = range, p = content.anchoredPosition + d;
		if (horizontal) p.x = Mathf.Clamp(p.x, -r.x, 0f);
		if (vertical) p.y = Mathf.Clamp(p.y, 0f, r.y);
		content.anchoredPosition = p;
	}
}
