// Stand-in for Unity's UnityEngine.EventSystems (EventSystem, PointerEventData, drag handlers; engine not available here).
namespace UnityEngine.EventSystems;

public class EventSystem : MonoBehaviour {
	public static EventSystem current { get; set; }
	public GameObject currentSelectedGameObject { get; private set; }

	/// <summary>
	/// Only stores it; Unity also sends deselect and select events to the objects.
	/// </summary>
	public void SetSelectedGameObject(GameObject selected) {
		currentSelectedGameObject = selected;
	}

	protected void OnEnable() {
		current = this;
	}

	protected void OnDisable() {
		if ((object)current == this) current = null;
	}
}

public class PointerEventData {
	public Vector2 delta;
	public Vector2 position;

	public PointerEventData(EventSystem eventSystem) {
	}
}

public interface IBeginDragHandler {
	void OnBeginDrag(PointerEventData eventData);
}

public interface IDragHandler {
	void OnDrag(PointerEventData eventData);
}

public interface IEndDragHandler {
	void OnEndDrag(PointerEventData eventData);
}
