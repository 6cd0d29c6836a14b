// Stand-in for Unity's engine core (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		internal bool destroyed;
		public virtual string name { get; set; } = "";
		internal virtual bool Dead => destroyed;
		public int GetInstanceID() => id;
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.Dead, bn = ReferenceEquals(b, null) || b.Dead;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => o != null;
		public override bool Equals(object o) => o == null ? Dead : ReferenceEquals(this, o);
		public override int GetHashCode() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public static void Destroy(Object o, float t = 0) => World.Destroy(o, t);
		public static void DestroyImmediate(Object o) => World.DestroyNow(o);
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject g = World.GO(o);
			// Marks the root so a child's whole tree is kept; Unity accepts only root objects and
			// otherwise warns and keeps nothing.
			if (g != null) g.transform.root.gameObject.keep = true;
		}
		public static Object Instantiate(Object original) => World.Clone(original, null, null, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => World.Clone(original, null, position, rotation);
		public static Object Instantiate(Object original, Transform parent) => World.Clone(original, parent, null, default);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => World.all.Where(World.Live).SelectMany(g => g.comps).OfType<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool self = true, keep, prefab;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }
		public GameObject(string name)
		{
			this.name = name;
			// Every GameObject here gets a RectTransform, while Unity gives a new object a plain
			// Transform.
			transform = new RectTransform();
			Attach(transform);
			World.all.Add(this);
		}
		internal void Attach(Component c) { c.go = this; comps.Add(c); }
		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => self && (transform.par == null || transform.par.gameObject.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (self == value) return;
			self = value;
			World.Refresh(this);
		}
		public bool CompareTag(string t) => tag == t;
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(t);
			Attach(c);
			World.Defaults(c, 0);
			World.Wake(c);
			return c;
		}
		public Component GetComponent(Type t) => comps.FirstOrDefault(t.IsInstanceOfType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> l = new List<T>();
			Collect(this, includeInactive, l);
			return l.ToArray();
		}
		static void Collect<T>(GameObject g, bool inactive, List<T> l)
		{
			if (!inactive && !g.activeInHierarchy) return;
			foreach (Component c in g.comps) if (c is T) l.Add((T)(object)c);
			foreach (Transform k in g.transform.kids) Collect(k.gameObject, inactive, l);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.par)
			{
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeInHierarchy) return;
			bool got = false;
			foreach (Component c in comps.ToArray())
				if (c is MonoBehaviour) got |= World.Send(c, methodName, value, true);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogWarning("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool got = false;
			for (Transform t = transform; t != null; t = t.par)
				if (t.gameObject.activeInHierarchy)
					foreach (Component c in t.gameObject.comps.ToArray())
						if (c is MonoBehaviour) got |= World.Send(c, methodName, value, true);
			if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogWarning("SendMessage " + methodName + " has no receiver!");
		}
		public static GameObject Find(string name)
		{
			bool abs = name.StartsWith("/");
			string[] p = name.Trim('/').Split('/');
			return World.all.FirstOrDefault(g => World.Live(g) && PathIs(g.transform, p, p.Length - 1, abs));
		}
		static bool PathIs(Transform t, string[] p, int i, bool abs)
		{
			if (t == null || t.name != p[i]) return false;
			return i == 0 ? !abs || t.par == null : PathIs(t.par, p, i - 1, abs);
		}
		/// <summary>
		/// A tag that is not defined just finds nothing here, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindWithTag(string tag) => World.all.FirstOrDefault(g => World.Live(g) && g.tag == tag);
		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }
		internal override bool Dead => destroyed || go != null && go.destroyed;
		public bool CompareTag(string t) => go.tag == t;
		public Component GetComponent(Type t) => go.GetComponent(t);
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessageUpwards(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool en = true, on, started;
		public bool enabled
		{
			get { return en; }
			set
			{
				if (en == value) return;
				en = value;
				if (go == null || !awoken) return;
				if (value) World.Wake(this);
				else if (on) { on = false; World.Call(this, "OnDisable"); }
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => World.StartCo(this, routine);
		public void StopAllCoroutines() => World.cos.RemoveAll(c => c.owner == this);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
		public static ScriptableObject CreateInstance(string typeName)
		{
			Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(x => x != null);
			return t == null ? null : (ScriptableObject)Activator.CreateInstance(t, true);
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform par;
		internal List<Transform> kids = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		public Transform parent { get { return par; } set { SetParent(value); } }
		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if (ReferenceEquals(p, par)) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p == null ? ws : Div(ws, p.lossyScale);
			}
			World.Refresh(gameObject);
		}
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		public Vector3 position
		{
			get { return par == null ? localPosition : par.TransformPoint(localPosition); }
			set { localPosition = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return par == null ? localRotation : par.rotation * localRotation; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale => par == null ? localScale : Vector3.Scale(par.lossyScale, localScale);
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return par == null ? v : par.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (par != null) p = par.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string s in path.Split('/'))
				if ((t = t.kids.FirstOrDefault(k => k.name == s)) == null) return null;
			return t;
		}
		public Transform GetChild(int index) => kids[index];
		public int childCount => kids.Count;
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();
		public void SetSiblingIndex(int index)
		{
			if (par == null) return;
			par.kids.Remove(this);
			par.kids.Insert(Math.Max(0, Math.Min(index, par.kids.Count)), this);
		}
		public Transform root => par == null ? this : par.root;
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 sizeDelta = new Vector2(100, 100), anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		/// <summary>
		/// Built from sizeDelta and pivot only; Unity's rect also depends on the anchors and the
		/// parent's size, which matters when anchorMin and anchorMax differ.
		/// </summary>
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			// Writes size straight into sizeDelta; Unity subtracts the parent's anchored span, so
			// the two agree only when both anchors sit at one point.
			if (axis == Axis.Horizontal) sizeDelta.x = size;
			else sizeDelta.y = size;
		}
	}
}
