// Stand-in for Unity's legacy animation (UnityEngine.Animation, AnimationClip, AnimationState, AnimationEvent, AnimationCurve).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, ClampForever = 8 }
	public enum QueueMode { PlayNow = 2 }

	public struct Keyframe {
		public float time;
		public float value;
		public Keyframe(float time, float value) {
			this.time = time;
			this.value = value;
		}
	}

	// Step curve: the value of the last key at or before the time.
	public class AnimationCurve {
		public Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) {
			this.keys = keys;
		}
		/// <summary>
		/// Between keys the value stays at the earlier key, while Unity's curve interpolates
		/// between keys using tangents, which this Keyframe does not carry.
		/// </summary>
		public float Evaluate(float time) {
			float v = keys.Length > 0 ? keys[0].value : 0f;
			foreach(Keyframe k in keys) {
				if(k.time <= time) v = k.value;
			}
			return v;
		}
	}

	public class AnimationEvent {
		public float time;
		public string functionName;
		public int intParameter;
	}

	public class AnimationClip : Object {
		public float length;
		public WrapMode wrapMode;
		public bool legacy;
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		internal List<(string path, Type type, AnimationCurve curve)> curves = new List<(string, Type, AnimationCurve)>();
		public void AddEvent(AnimationEvent e) {
			events.Add(e);
		}
		// Only "m_Enabled" of a Behaviour (e.g. a Collider2D) is animated.
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) {
			if(propertyName == "m_Enabled") curves.Add((relativePath, type, curve));
		}
	}

	public class AnimationState {
		public AnimationClip clip;
		public string name;
		public float time;
		public float speed = 1f;
		public bool enabled;
		public WrapMode wrapMode;
		internal float fade = -1f;
		internal bool copy;
		public float length { get { return clip.length; } }
		public float normalizedTime {
			get { return length > 0 ? time / length : 1f; }
			set { time = value * length; }
		}
		public static implicit operator bool(AnimationState s) {
			return s != null;
		}
	}

	// Time runs on past the clip's end in every wrap mode (Loop wraps only when sampling): attacks hold their last frame.
	public class Animation : Behaviour {
		public AnimationClip clip;
		public bool playAutomatically = true;
		[SerializeField] List<AnimationClip> clips = new List<AnimationClip>();
		[SerializeField] List<string> clipNames = new List<string>();
		List<AnimationState> states;

		static Animation() {
			EngineLoop.AnimationStep += Step;
		}

		List<AnimationState> States {
			get {
				if(states == null) {
					states = new List<AnimationState>();
					if(clip != null && !clips.Contains(clip)) AddClip(clip, clip.name);
					for(int i = 0; i < clips.Count; i++) {
						states.Add(NewState(clips[i], clipNames[i]));
					}
					if(playAutomatically && clip != null) Play(clip.name);
				}
				return states;
			}
		}

		static AnimationState NewState(AnimationClip c, string name) {
			return new AnimationState { clip = c, name = name, wrapMode = c.wrapMode };
		}

		public void AddClip(AnimationClip c, string newName) {
			if(!c.legacy) {
				Debug.LogWarning("The AnimationClip '" + c.name + "' used by the Animation component must be marked as Legacy.");
				return;
			}
			clips.Add(c);
			clipNames.Add(newName);
			if(states != null) states.Add(NewState(c, newName));
		}

		public AnimationState this[string name] {
			get { return States.Find(s => s.name == name && !s.copy); }
		}

		/// <summary>
		/// A clip played with WrapMode.Once stays enabled past its end here, so this keeps
		/// returning true; Unity stops such a clip and rewinds it when it reaches its end.
		/// </summary>
		public bool IsPlaying(string name) {
			return States.Exists(s => s.enabled && s.name == name);
		}

		public void Play(string name) {
			CrossFade(name, 0f);
		}

		// The old states fade out over fadeLength (their time runs on meanwhile); the new one is at full weight at once.
		public void CrossFade(string name, float fadeLength = 0.3f) {
			AnimationState s = this[name];
			if(s == null) {
				Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
				return;
			}
			if(!s.enabled) s.time = 0f;
			Begin(s, fadeLength);
		}

		public AnimationState CrossFadeQueued(string name, float fadeLength, QueueMode queue) {
			AnimationState o = this[name];
			AnimationState s = NewState(o.clip, name);
			s.copy = true;
			s.speed = o.speed;
			states.Add(s);
			Begin(s, fadeLength);
			return s;
		}

		public void Stop() {
			foreach(AnimationState s in States) {
				s.enabled = false;
				s.time = 0f;
			}
			states.RemoveAll(s => s.copy);
		}

		void Begin(AnimationState s, float fade) {
			foreach(AnimationState o in states) {
				if(o != s && o.enabled && (o.fade < 0 || o.fade > fade)) o.fade = fade;
			}
			s.enabled = true;
			s.fade = -1f;
			states.Remove(s);
			states.Add(s);
		}

		static void Step() {
			foreach(Animation a in FindObjectsOfType<Animation>()) {
				if(a.enabled) a.Advance(Time.deltaTime);
			}
		}

		void Advance(float dt) {
			foreach(AnimationState s in States.ToArray()) {
				if(!s.enabled) continue;
				if(s.fade >= 0) {
					s.fade -= dt;
					if(s.fade < 0) {
						s.enabled = false;
						if(s.copy) states.Remove(s);
						continue;
					}
				}
				float p = s.time, len = s.length;
				s.time += dt * s.speed;
				foreach(AnimationEvent e in s.clip.events.ToArray()) {
					int n = p <= e.time && e.time < s.time ? 1 : 0;
					if(s.wrapMode == WrapMode.Loop && len > 0) n = (int)(Math.Ceiling((s.time - e.time) / len) - Math.Ceiling((p - e.time) / len));
					for(int i = 0; i < n; i++) {
						// The receiver always gets intParameter here; Unity passes a float, int,
						// string, object reference or the AnimationEvent itself, chosen by the
						// receiving method's parameter type.
						gameObject.SendMessage(e.functionName, e.intParameter, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			foreach(AnimationState s in states.ToArray()) {
				if(!s.enabled) continue;
				float len = s.length;
				float t = s.wrapMode == WrapMode.Loop && len > 0 ? s.time % len : Mathf.Min(s.time, len);
				foreach(var c in s.clip.curves) {
					Transform tr = c.path == "" ? transform : transform.Find(c.path);
					Behaviour b = tr == null ? null : tr.GetComponent(c.type) as Behaviour;
					if(b != null) b.enabled = c.curve.Evaluate(t) != 0f;
				}
			}
		}
	}
}
