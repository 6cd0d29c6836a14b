/*
 * DeepClone copies an object graph by reflection, recursing into array elements, list items and
 * every instance field of the type and its base types; strings, value types and null come back
 * unchanged. FromHexString forwards to Convert.FromHexString.
 */
using System;
using System.Collections;
using System.Reflection;

public static class Lib {
	/// 深いコピー（[Serializable]なマスター行、そのリスト、BagGear）。実行時の型のまま、フィールドをコピー
	public static object DeepClone(object src) {
		if (src == null || src is string || src.GetType().IsValueType) return src;
		Type t = src.GetType();
		if (src is Array) {
			Array a = (Array)((Array)src).Clone();
			for (int i = 0; i < a.Length; i++) a.SetValue(DeepClone(a.GetValue(i)), i);
			return a;
		}
		// Needs a parameterless constructor, public or not.
		object dst = Activator.CreateInstance(t, true);
		if (src is IList) {
			foreach (object x in (IList)src) ((IList)dst).Add(DeepClone(x));
			return dst;
		}
		for (; t != null; t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				f.SetValue(dst, DeepClone(f.GetValue(src)));
			}
		}
		return dst;
	}

	public static byte[] FromHexString(string hex) {
		return Convert.FromHexString(hex);
	}
}
