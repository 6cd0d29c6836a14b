// The console host: it plays the Unity player's part. It builds the scenes, runs the frames and turns the player's typed actions into input.
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TouchScript.Gestures;
using Object = UnityEngine.Object;

public static class Program {
	// Usage: dotnet run --project example [SAVE_FOLDER] < actions   (or SAVE_DIR=...; default ./save)
	public static void Main(string[] args) {
		// The first argument wins over SAVE_DIR, which wins over ./save; the folder is made
		// absolute once and created before any scene loads.
		Host.PersistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SAVE_DIR") ?? "save");
		Directory.CreateDirectory(Host.PersistentDataPath);
		Host.Report += Console.WriteLine;
		Scenes.Register();
		Host.LoadScene("title");
		// A few frames let the title scene start before the first action is read.
		Host.Frames(5);
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null) {
			line = line.Trim();
			// Blank lines and lines starting with # are skipped without being echoed.
			if (line == "" || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			try {
				Act(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line);
			} catch (Exception e) {
				// A failed action is reported and the script goes on with the next line.
				Console.Error.WriteLine("action failed: " + e.Message);
			}
			// Two frames after every action, so its effects land before the next one is read.
			Host.Frames(2);
		}
	}

	public static void Act(string[] a, string line) {
		switch (a[0]) {
		case "wait": // a 1 ms nap a frame lets network replies arrive as in real play
			Action nap = () => System.Threading.Thread.Sleep(1);
			EngineLoop.AnimationStep += nap;
			try {
				Host.Seconds(Num(a[1]));
			} finally {
				EngineLoop.AnimationStep -= nap;
			}
			break;
		case "click":
			// Two or more arguments go to Call, each converted to its parameter's type. One or
			// none go to Send, which takes the rest of the line as one argument, spaces included.
			if (a.Length > 4) Call(Find(a[1]), a[2], a.Skip(3).ToArray());
			else Send(Find(a[1]), a[2], Rest(line, 3));
			break;
		case "row":
			// K counts from 0.
			Send(Row(a[1], int.Parse(a[2])), a[3], Rest(line, 4));
			break;
		case "type": // an input field, or a Text read as one (the text child of a field in Unity)
			GameObject at = Find(a[1]);
			string typed = Rest(line, 2) ?? "";
			if (at.GetComponent<InputField>() != null) at.GetComponent<InputField>().text = typed;
			else at.GetComponent<Text>().text = typed;
			break;
		case "slide":
			Find(a[1]).GetComponent<Slider>().value = Num(a[2]);
			break;
		case "swipe":
			Swipe(Find(a[1]), Num(a[2]));
			break;
		case "tap":
			// Raises every enabled tap gesture in the scene, since a tap has no target.
			foreach (TapGesture g in Object.FindObjectsOfType<TapGesture>()) if (g.enabled) g.RaiseTapped();
			break;
		case "flick":
			// Any word other than up, down or left flicks right.
			Vector2 v = a[1] == "up" ? new Vector2(0, 200) : a[1] == "down" ? new Vector2(0, -200) : a[1] == "left" ? new Vector2(-200, 0) : new Vector2(200, 0);
			foreach (FlickGesture g in Object.FindObjectsOfType<FlickGesture>()) if (g.enabled) g.RaiseFlicked(v);
			break;
		case "app":
			// "pause" sends true and any other word false. Distinct sends the message once per
			// object. The array is taken before sending, so objects a handler makes or destroys do
			// not change the loop.
			foreach (GameObject g in Object.FindObjectsOfType<MonoBehaviour>().Where(m => m.enabled).Select(m => m.gameObject).Distinct().ToArray())
				g.SendMessage("OnApplicationPause", a[1] == "pause", SendMessageOptions.DontRequireReceiver);
			break;
		case "show":
			foreach (Transform t in a.Length > 1 ? new[] { Find(a[1]).transform } : Roots()) Show(t);
			break;
		default:
			Console.Error.WriteLine("unknown action: " + a[0]);
			break;
		}
	}

	/// <summary>
	/// Invariant culture, so "0.5" parses the same under any locale.
	/// </summary>
	static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	static string Rest(string line, int n) {
		// At most n+1 pieces, so the last keeps the remainder with its inner spaces: Rest("click a
		// b hello world", 3) is "hello world". Fewer words give null.
		string[] p = line.Split(' ', n + 1, StringSplitOptions.RemoveEmptyEntries);
		return p.Length > n ? p[n].Trim() : null;
	}

	// A button's call: the argument as a number or true/false when it reads as one, else as text; none: the parameter's default.
	static void Send(GameObject g, string method, string arg) {
		int i;
		float f;
		bool b;
		// int is tried before float, so "3" arrives as an int and "3.5" as a float.
		object o = arg == null ? null : int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i
			: float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : bool.TryParse(arg, out b) ? b : (object)arg;
		if (arg == null) o = g.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject == g)
			.SelectMany(m => m.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(m => m.Name == method && m.GetParameters().Length == 1 && m.GetParameters()[0].HasDefaultValue)
			.Select(m => m.GetParameters()[0].DefaultValue).FirstOrDefault();
		if (!g.activeInHierarchy) Console.Error.WriteLine("host: " + PathOf(g.transform) + " is inactive");
		g.SendMessage(method, o);
	}

	// A button wired to a method of several parameters: each ARG converted to its parameter's type.
	static void Call(GameObject g, string method, string[] args) {
		// Every matching method of every behaviour on g is invoked, not just the first. An
		// argument that cannot convert throws, and Main reports it.
		foreach (MonoBehaviour m in g.GetComponentsInChildren<MonoBehaviour>(true).Where(m => m.gameObject == g))
			foreach (MethodInfo f in m.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.Name == method && f.GetParameters().Length == args.Length))
				f.Invoke(m, f.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
	}

	static IEnumerable<Transform> Roots() => Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);

	static string PathOf(Transform t) => (t.parent == null ? "" : PathOf(t.parent)) + "/" + t.name;

	// GameObject.Find, else any object (inactive too) whose path is or ends with PATH.
	static GameObject Find(string path) {
		// GameObject.Find sees only active objects, hence the fallback search.
		GameObject g = GameObject.Find(path);
		if (g != null) return g;
		foreach (Transform r in Roots())
			foreach (Transform t in r.GetComponentsInChildren<Transform>(true))
				if (PathOf(t) == path || PathOf(t).EndsWith("/" + path)) return t.gameObject;
		throw new ArgumentException("no object at " + path);
	}

	// The K-th shown row of a ScrollList: active rows of its content from the list's start on, in their order along it.
	public static GameObject Row(string path, int k) {
		ScrollList l = Find(path).GetComponent<ScrollList>();
		RectTransform c = l.GetComponent<ScrollRect>().content;
		Func<RectTransform, float> at = r => l.isVertical ? -r.anchoredPosition.y - c.anchoredPosition.y : r.anchoredPosition.x + c.anchoredPosition.x;
		Func<RectTransform, float> size = r => l.isVertical ? r.sizeDelta.y : r.sizeDelta.x;
		// Rows more than half past the start are skipped. An index past the last row throws.
		return c.Cast<RectTransform>().Where(r => r.gameObject.activeSelf && at(r) > -size(r) / 2).OrderBy(at).ElementAt(k).gameObject;
	}

	// A drag of FRACTION of the list's page, in five moves a frame apart.
	static void Swipe(GameObject g, float fraction) {
		RectTransform r = (RectTransform)g.transform;
		PointerEventData e = new PointerEventData(EventSystem.current);
		// Each move is a fifth of the drag, so five moves total FRACTION of the list's size:
		// fraction 1 on a 720-wide list gives -144 x per move.
		e.delta = g.GetComponent<ScrollList>().isVertical ? new Vector2(0, fraction * r.sizeDelta.y / 5) : new Vector2(-fraction * r.sizeDelta.x / 5, 0);
		Component[] cs = g.GetComponentsInChildren<Component>().Where(c => c.gameObject == g).ToArray();
		foreach (IBeginDragHandler h in cs.OfType<IBeginDragHandler>()) h.OnBeginDrag(e);
		for (int i = 0; i < 5; i++) {
			foreach (IDragHandler h in cs.OfType<IDragHandler>()) h.OnDrag(e);
			Host.Frames(1);
		}
		foreach (IEndDragHandler h in cs.OfType<IEndDragHandler>()) h.OnEndDrag(e);
	}

	static void Show(Transform t) {
		if (!t.gameObject.activeInHierarchy) return;
		Text x = t.GetComponent<Text>();
		// Newlines become " | " so each text stays on one output line.
		if (x != null && x.enabled && x.text != "") Console.WriteLine(PathOf(t) + ": " + x.text.Replace("\n", " | "));
		foreach (Transform k in t) Show(k);
	}
}
