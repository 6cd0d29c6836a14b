// Stand-in for the iTween tweening library (global namespace): a component on the target moves its value linearly over the time.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {
	/// <summary>
	/// Only three ease types are defined here, and no method reads one.
	/// </summary>
	public enum EaseType { linear, easeOutBack, easeOutBounce }

	static List<iTween> running = new List<iTween>();
	string kind;
	Vector3 from, to;
	float time, delay, elapsed;
	SpriteRenderer[] renderers;
	float[] alphas;

	public static Hashtable Hash(params object[] args) {
		Hashtable h = new Hashtable();
		// An odd final argument is dropped here, whereas iTween itself logs an error and returns
		// null.
		for(int i = 0; i + 1 < args.Length; i += 2) {
			h[args[i]] = args[i + 1];
		}
		return h;
	}

	static float Get(Hashtable h, string key, float v) {
		return h.ContainsKey(key) ? Convert.ToSingle(h[key]) : v;
	}

	static Vector3 With(Vector3 v, Hashtable h) {
		return new Vector3(Get(h, "x", v.x), Get(h, "y", v.y), Get(h, "z", v.z));
	}

	// A new tween of the same kind on the same object replaces the running one.
	static iTween Add(GameObject g, string kind, Vector3 from, Vector3 to, float time, float delay) {
		running.RemoveAll(t => t == null);
		foreach(iTween t in running.ToArray()) {
			if(t.gameObject == g && t.kind == kind) t.Kill();
		}
		iTween tw = g.AddComponent<iTween>();
		tw.kind = kind;
		tw.from = from;
		tw.to = to;
		tw.time = time;
		tw.delay = delay;
		running.Add(tw);
		return tw;
	}

	static iTween Add(GameObject g, string kind, Vector3 from, Vector3 to, Hashtable h) {
		return Add(g, kind, from, to, Get(h, "time", 1f), Get(h, "delay", 0f));
	}

	public static void MoveTo(GameObject g, Vector3 position, float time) {
		Add(g, "move", g.transform.position, position, time, 0f);
	}

	public static void MoveTo(GameObject g, Hashtable h) {
		Add(g, "move", g.transform.position, With(g.transform.position, h), h);
	}

	public static void MoveFrom(GameObject g, Vector3 position, float time) {
		Vector3 p = g.transform.position;
		g.transform.position = position;
		Add(g, "move", position, p, time, 0f);
	}

	public static void MoveFrom(GameObject g, Hashtable h) {
		Vector3 p = g.transform.position, f = With(p, h);
		g.transform.position = f;
		Add(g, "move", f, p, h);
	}

	public static void ScaleTo(GameObject g, Vector3 scale, float time) {
		Add(g, "scale", g.transform.localScale, scale, time, 0f);
	}

	public static void ScaleTo(GameObject g, Hashtable h) {
		Add(g, "scale", g.transform.localScale, With(g.transform.localScale, h), h);
	}

	// The scale swings by the amounts given and settles back where it was.
	public static void PunchScale(GameObject g, Hashtable h) {
		Add(g, "punch", g.transform.localScale, With(Vector3.zero, h), h);
	}

	public static void FadeTo(GameObject g, float alpha, float time) {
		iTween tw = Add(g, "fade", Vector3.zero, new Vector3(alpha, 0f, 0f), time, 0f);
		tw.renderers = g.GetComponentsInChildren<SpriteRenderer>();
		tw.alphas = Array.ConvertAll(tw.renderers, r => r.color.a);
	}

	public static void Stop(GameObject g) {
		foreach(iTween t in running.ToArray()) {
			if(t != null && t.gameObject == g) t.Kill();
		}
	}

	void Kill() {
		running.Remove(this);
		kind = null;
		Destroy(this);
	}

	void Update() {
		if(kind == null) {
			Destroy(this);
			return;
		}
		elapsed += Time.deltaTime;
		if(elapsed < delay) return;
		// Progress is always linear here, ignoring any easetype key, whereas iTween eases with
		// easeOutExpo by default.
		float p = time > 0f ? Mathf.Min(1f, (elapsed - delay) / time) : 1f;
		switch(kind) {
		case "move":
			transform.position = from + (to - from) * p;
			break;
		case "scale":
			transform.localScale = from + (to - from) * p;
			break;
		case "punch":
			transform.localScale = from + to * ((float)Math.Sin(p * Math.PI * 4) * (1f - p));
			break;
		case "fade":
			for(int i = 0; i < renderers.Length; i++) {
				if(!renderers[i]) continue;
				Color c = renderers[i].color;
				c.a = alphas[i] + (to.x - alphas[i]) * p;
				renderers[i].color = c;
			}
			break;
		}
		if(p >= 1f) Kill();
	}
}
