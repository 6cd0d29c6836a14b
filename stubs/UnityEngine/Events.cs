// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction; engine not available here).
namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

/// <summary>
/// Unity's UnityEvent also runs listeners set in the Inspector; this stub keeps only those added by
/// AddListener.
/// </summary>
public class UnityEvent {
	UnityAction calls;

	public void AddListener(UnityAction call) { calls += call; }
	public void RemoveListener(UnityAction call) { calls -= call; }
	public void Invoke() {
		if (calls != null) calls();
	}
}

public class UnityEvent<T0> {
	UnityAction<T0> calls;

	public void AddListener(UnityAction<T0> call) { calls += call; }
	public void RemoveListener(UnityAction<T0> call) { calls -= call; }
	public void Invoke(T0 arg0) {
		if (calls != null) calls(arg0);
	}
}
