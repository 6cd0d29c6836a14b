/*
 * Plays BGM, sound effects and voices on three AudioSources of one object, which Instance creates
 * on first use and keeps across scene loads. Clips are loaded by name once and cached; a missing
 * clip is cached as null, so it is not looked up again. Update runs the BGM fade, with fadeSpeed
 * in volume per unscaled second; at zero, Update keeps the volume at BGMVolume.
 */
using System.Collections.Generic;
using UnityEngine;

/// BGM、SE、ボイス。Resources/Sound/ の音を鳴らす（無い音は鳴らさない）。シーンをまたいで1つ
public class Sound : MonoBehaviour {

	public static float BGMVolume = 1f;
	public static float SEVolume = 1f;

	static Sound instance;
	AudioSource bgm, se, voice;
	Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	string bgmName = string.Empty;
	float fadeSpeed = 0; // +:フェードイン -:フェードアウト（音量/秒）

	public static Sound Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("Sound");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<Sound>();
				instance.bgm = go.AddComponent<AudioSource>();
				instance.se = go.AddComponent<AudioSource>();
				instance.voice = go.AddComponent<AudioSource>();
			}
			return instance;
		}
	}

	AudioClip Clip(string name) {
		if (string.IsNullOrEmpty(name)) return null;
		AudioClip c;
		if (!clips.TryGetValue(name, out c)) {
			c = Resources.Load<AudioClip>("Sound/" + name);
			clips[name] = c;
		}
		return c;
	}

	void Update() {
		if (fadeSpeed == 0) {
			bgm.volume = BGMVolume;
			return;
		}
		bgm.volume += fadeSpeed * Time.unscaledDeltaTime;
		if (fadeSpeed < 0 && bgm.volume <= 0) {
			StopImmediately();
		} else if (fadeSpeed > 0 && bgm.volume >= BGMVolume) {
			fadeSpeed = 0;
		}
	}

	// fade: フェードインの秒数
	public void PlayBGM(string name, bool loop = true, float fade = 0) {
		// Requesting the BGM that is already playing does nothing, unless that BGM is fading out;
		// in that case it restarts.
		if (name == bgmName && bgm.isPlaying && fadeSpeed >= 0) return;
		bgm.Stop();
		bgmName = name;
		bgm.clip = Clip(name);
		bgm.loop = loop;
		// BGMVolume 0.8 with fade 2 gives 0.4 per second, reaching full volume after 2 s.
		fadeSpeed = fade > 0 ? BGMVolume / fade : 0;
		bgm.volume = fade > 0 ? 0 : BGMVolume;
		if (bgm.clip != null) bgm.Play();
	}

	// 1秒でフェードアウト
	public void StopBGM() {
		// The 0.01 floor keeps a BGMVolume of 0 from giving speed 0, which would mean no fade and
		// no stop.
		if (bgm.isPlaying) fadeSpeed = -Mathf.Max(BGMVolume, 0.01f);
	}

	public void StopImmediately() {
		bgm.Stop();
		bgmName = string.Empty;
		fadeSpeed = 0;
	}

	public void PlaySE(string name) {
		AudioClip c = Clip(name);
		if (c != null) se.PlayOneShot(c, SEVolume);
	}

	public void PlayVoice(string name) {
		AudioClip c = Clip(name);
		if (c == null) return;
		voice.Stop();
		voice.clip = c;
		voice.volume = SEVolume;
		voice.Play();
	}

	public void ChangeBGMVolume(float value) {
		BGMVolume = value;
		if (fadeSpeed == 0) bgm.volume = value;
	}

	public void ChangeSEVolume(float value) {
		SEVolume = value;
		voice.volume = value;
	}
}
