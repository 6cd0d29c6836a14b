/*
 * Shortcuts that set a Transform's local or world position, or its local scale, from separate
 * floats; any axis not passed keeps its current value.
 */
using UnityEngine;

public static class TransformExtensions {
	public static void SetLocalScale(this Transform t, float x, float y, float z) {
		t.localScale = new Vector3(x, y, z);
	}
	public static void SetLocalPosition(this Transform t, float x, float y, float z) {
		t.localPosition = new Vector3(x, y, z);
	}
	public static void SetLocalPositionX(this Transform t, float x) {
		// Vector3 is a struct, so the position is read, rebuilt and assigned back;
		// t.localPosition.x cannot be set on its own.
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(x, p.y, p.z);
	}
	public static void SetLocalPositionY(this Transform t, float y) {
		Vector3 p = t.localPosition;
		t.localPosition = new Vector3(p.x, y, p.z);
	}
	public static void SetPosition(this Transform t, float x, float y) {
		t.position = new Vector3(x, y, t.position.z);
	}
	public static void SetPosition(this Transform t, float x, float y, float z) {
		t.position = new Vector3(x, y, z);
	}
	public static void SetPositionX(this Transform t, float x) {
		Vector3 p = t.position;
		t.position = new Vector3(x, p.y, p.z);
	}
}
