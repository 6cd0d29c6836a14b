// Stand-in for Unity's engine core (UnityEngine): assets (Sprite, Texture2D, AudioClip, ...), Resources, renderers, audio, camera, GUI, Screen, LayerMask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width, height;
	}
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public class Sprite : Object
	{
		public Rect rect;
		public Texture2D texture;
		public Sprite(string name, Rect rect, Texture2D texture) { this.name = name; this.rect = rect; this.texture = texture; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(texture.name, rect, texture);
	}
	public class AudioClip : Object
	{
		float[] data = new float[0];
		public int samples, channels = 1, frequency = 44100;
		public float length => frequency == 0 ? 0 : samples / (float)frequency;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}
		public bool GetData(float[] d, int offsetSamples) { Array.Copy(data, offsetSamples * channels, d, 0, Math.Min(d.Length, data.Length - offsetSamples * channels)); return true; }
		public bool SetData(float[] d, int offsetSamples) { Array.Copy(d, 0, data, offsetSamples * channels, Math.Min(d.Length, data.Length - offsetSamples * channels)); return true; }
	}
	public class Material : Object { }
	public class Mesh : Object { }
	public class Gradient { }
	public struct GradientAlphaKey { }
	public struct GradientColorKey { }
	public struct BoneWeight { }
	public class BoxCollider : Component { }
	public class CapsuleCollider : Component { }
	public class SphereCollider : Component { }
	public class MeshCollider : Component { }

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
	}
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}
	public class Camera : Behaviour
	{
		/// <summary>
		/// Maps points with a fixed 10 world units per viewport height around the camera position;
		/// Unity uses the camera's projection.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 d = p - transform.position;
			return new Vector3(d.x * Screen.height / Screen.width / 10 + 0.5f, d.y / 10 + 0.5f, d.z);
		}
	}
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop, mute;
		bool playing, paused;
		double start;
		public bool isPlaying => playing && !paused && clip != null && (loop || Time.rt - start < clip.length);
		public static readonly List<string> played = new List<string>();
		public void Play() { playing = true; paused = false; start = Time.rt; if (clip != null) Played(clip.name); }
		public void Stop() => playing = false;
		public void Pause() => paused = true;
		/// <summary>
		/// volumeScale is ignored here; Unity scales the one-shot's volume by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) => Played(clip.name);
		// no speaker here: each sound is recorded and written to the log
		static void Played(string name) { played.Add(name); Debug.Log("sound " + name); }
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static int depth;
		public static readonly List<string> drawn = new List<string>();
		/// <summary>
		/// Only records the rectangle, texture name and GUI.color as text; Unity draws the texture.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) => drawn.Add(position + " " + (image == null ? "" : image.name) + " " + color);
	}
	public static class Screen
	{
		/// <summary>
		/// Fixed at 720 by 1280 here; Unity reports the actual screen size in pixels.
		/// </summary>
		public static int width => 720;
		public static int height => 1280;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}
	public struct LayerMask
	{
		static List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		/// <summary>
		/// An unknown name is appended and gets a new index, whereas Unity returns -1.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			if (!names.Contains(layerName)) names.Add(layerName);
			return names.IndexOf(layerName);
		}
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, NumberHandling = JsonNumberHandling.AllowReadingFromString };
		static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path, f = Path.Combine(Root, path);
			Object o;
			if (cache.TryGetValue(key, out o) && o != null) return o;
			if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(f + ".json"))
				World.Defaults(o = (Object)JsonSerializer.Deserialize(File.ReadAllText(f + ".json"), type, json), 0);
			else if (File.Exists(f + ".png") && type.IsAssignableFrom(typeof(Sprite)))
			{
				byte[] b = File.ReadAllBytes(f + ".png");
				int w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
				o = new Sprite(Path.GetFileName(path), new Rect(0, 0, w, h), new Texture2D(w, h) { name = Path.GetFileName(path) });
			}
			else if (File.Exists(f + ".png") && type.IsAssignableFrom(typeof(Texture2D)))
				o = ((Sprite)Load(path, typeof(Sprite))).texture;
			else if (type.IsAssignableFrom(typeof(AudioClip)))
			{
				// Only WAV headers set channels, rate and samples; an ogg or mp3 clip keeps 0
				// samples, so its length is 0, unlike an imported Unity clip.
				string a = new[] { ".wav", ".ogg", ".mp3" }.Select(x => f + x).FirstOrDefault(File.Exists);
				if (a == null) return null;
				AudioClip c = new AudioClip();
				byte[] b = File.ReadAllBytes(a);
				if (a.EndsWith(".wav") && b.Length >= 44)
				{
					c.channels = BitConverter.ToInt16(b, 22);
					c.frequency = BitConverter.ToInt32(b, 24);
					c.samples = (b.Length - 44) / Math.Max(1, c.channels * BitConverter.ToInt16(b, 34) / 8);
				}
				o = c;
			}
			if (o == null) return null;
			o.name = Path.GetFileName(path);
			return cache[key] = o;
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			string d = Path.Combine(Root, path);
			if (!Directory.Exists(d)) return new T[0];
			return Directory.GetFiles(d, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal)
				.Select(x => Path.GetRelativePath(Root, x)).Select(x => Path.ChangeExtension(x, null).Replace('\\', '/')).Distinct()
				.Select(x => Load<T>(x)).Where(x => x != null).ToArray();
		}
	}
}
