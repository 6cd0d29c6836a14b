/*
 * Builds each scene's object tree in code, so the game scripts find the objects, tags and
 * inspector fields they look up. Register binds the three scene names to their builder methods.
 * The builders share a few helpers: Go makes a named child with components, Auto fills a view's
 * unset serialized fields with children named after them, and List puts together a ScrollList with
 * its ScrollRect, content and row prefab. Common is called first by every builder.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

// The scenes as the Unity editor saved them: the objects and inspector-set fields that the scripts look up.
public static partial class Scenes {
	public static void Register() {
		Host.RegisterScene("title", Title);
		Host.RegisterScene("menu", Menu);
		Host.RegisterScene("quest", Quest);
	}

	/// <summary>
	/// Any Selectable type gets an Image added before it, so every button-like object also has a
	/// graphic. Components are added in the order given. SetParent with false keeps the child's
	/// local values, so it sits at its parent's origin.
	/// </summary>
	static GameObject Go(string name, Transform parent, params Type[] comps) {
		GameObject g = new GameObject(name);
		if (parent != null) g.transform.SetParent(parent, false);
		foreach (Type t in comps) {
			if (typeof(Selectable).IsAssignableFrom(t)) g.AddComponent<Image>();
			g.AddComponent(t);
		}
		return g;
	}

	static T New<T>(string name, Transform parent) where T : Component {
		return (T)Go(name, parent, typeof(T)).GetComponent(typeof(T));
	}

	static Text Label(string name, Transform parent, string text = "") {
		Text t = New<Text>(name, parent);
		t.text = text;
		return t;
	}

	// A fixed label: its text is a lang key, registered as the scene does so that a change of language translates it.
	static Text LangLabel(string name, Transform parent, string key) {
		Text t = Label(name, parent, key);
		M.AddLocalizableText(t);
		return t;
	}

	static GameObject Off(GameObject g) {
		g.SetActive(false);
		return g;
	}

	static RectTransform Size(GameObject g, float w, float h) {
		RectTransform r = (RectTransform)g.transform;
		r.sizeDelta = new Vector2(w, h);
		return r;
	}

	/// <summary>
	/// Sets a field through reflection, non-public ones included. A misspelled name makes GetField
	/// return null, and the call then throws.
	/// </summary>
	static void Set(object o, string field, object v) {
		o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, v);
	}

	static Transform Canvas(Transform parent) {
		GameObject g = Go("Canvas", parent);
		g.tag = "Canvas";
		return g.transform;
	}

	// Gives each unset inspector field of a view (objects, texts, images, buttons, a GearItem) a child named like it; "main" holds the others.
	static T Auto<T>(T c) where T : Component {
		Transform under = c.transform;
		// OrderBy on Name != "main" sorts false before true, so the main field is made first and
		// every later field can be put under it.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			.Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).OrderBy(f => f.Name != "main")) {
			Type t = f.FieldType;
			// A field that already holds a live object is kept. Unity's bool test is false for
			// null or destroyed objects, so those get replaced.
			if (f.GetValue(c) is Object o && o) continue;
			GameObject g;
			// GameObject and Transform-family fields get a bare child. UI components and GearItem
			// get a child that carries that component. Fields of any other type stay unset.
			if (t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t)) g = Go(f.Name, under);
			else if (t.Namespace == "UnityEngine.UI" || t == typeof(GearItem)) g = Go(f.Name, under, t);
			else continue;
			// Stores the value in the form the field expects: the GameObject itself, its
			// transform, or the component.
			f.SetValue(c, t == typeof(GameObject) ? g : typeof(Transform).IsAssignableFrom(t) ? g.transform : (object)g.GetComponent(t));
			// A GearItem field is a view of its own, so its fields are filled under it
			// recursively.
			if (t == typeof(GearItem)) Auto(g.GetComponent<GearItem>());
			if (f.Name == "main") under = g.transform;
		}
		return c;
	}

	/// <summary>
	/// These objects head every scene. The fade overlay gets a 4x4 texture for OnGUI to draw.
	/// </summary>
	static void Common() {
		Go("ES2Init", null, typeof(ES2Init));
		New<Fading>("Fading", null).fadeOutTexture = new Texture2D(4, 4);
		Go("EventSystem", null, typeof(EventSystem));
	}

	/// <summary>
	/// A row prefab from the host, sized w by h, with the row script added. List hands its
	/// transform to the ScrollList as the item prefab.
	/// </summary>
	static T Row<T>(string name, float w, float h) where T : Component {
		GameObject g = Host.Prefab(name);
		Size(g, w, h);
		return g.AddComponent<T>();
	}

	// A ScrollList on a ScrollRect, its content, a row prefab; horizontal lists page (prev/next buttons), vertical ones scroll.
	static ScrollList List(string name, Transform parent, Component row, bool vertical) {
		GameObject g = Go(name, parent, typeof(ScrollRect));
		// A vertical list shows 720 by 900. A horizontal one is exactly one row tall, so each page
		// is one row.
		Size(g, 720, vertical ? 900 : ((RectTransform)row.transform).sizeDelta.y);
		RectTransform content = Size(Go("Content", g.transform), 720, 900);
		ScrollRect sr = g.GetComponent<ScrollRect>();
		sr.content = content;
		sr.horizontal = !vertical;
		sr.vertical = vertical;
		ScrollList l = g.AddComponent<ScrollList>();
		l.isVertical = vertical;
		l.snapSpeed = 10;
		l.inertiaCutoffMagnitude = 300;
		l.snapInV = false;
		// itemPrefab and content are written through Set, which also reaches non-public fields.
		Set(l, "itemPrefab", row.transform);
		Set(l, "content", content);
		if (!vertical) {
			// The paging buttons are siblings of the list under the same parent, not children of
			// it.
			l.prevButton = New<Selectable>("prev", parent);
			l.nextButton = New<Selectable>("next", parent);
		}
		return l;
	}

	static void Title() {
		Common();
		Transform c = Canvas(null);
		TitleController tc = New<TitleController>("Title", null);
		GameObject fx = Host.Prefab("TouchEffect");
		fx.AddComponent<ParticleSystem>();
		GameObject start = Go("StartButton", c, typeof(Selectable), typeof(Button));
		start.GetComponent<Button>().effectToPlay = fx.transform;
		LangLabel("Text", start.transform, "スタート");
		LangLabel("Text", Go("DownloadButton", c, typeof(Selectable)).transform, "バックアップ復元");
		tc.errorText = Label("errorText", c);
		// downloadPanel is assigned, and its transform becomes the parent of the three key fields
		// and the result label.
		Transform p = (tc.downloadPanel = Go("downloadPanel", c)).transform;
		tc.downloadKey1 = New<InputField>("key1", p);
		tc.downloadKey2 = New<InputField>("key2", p);
		tc.downloadKey3 = New<InputField>("key3", p);
		tc.resultText = Label("resultText", p);
		LangLabel("Text", Go("DownloadButton", p, typeof(Selectable)).transform, "ダウンロード");
	}
}
