/*
 * Builds the quest scene and the player and enemy characters it uses. Quest lays out the canvas
 * controls, HP bars and a Stage-tagged player, plus a GameController root whose QuestController
 * receives the panels, effect prefabs and an enemy prefab. Character assembles the tree that
 * players and enemies share: a rigid body with CharacterImpl, an Impl child with legacy Animation
 * clips and an animationController, sprite parts, trigger colliders and per-attack effects. Clips
 * builds the clip list from the master attack table on its first call and caches it, so M.master
 * must be loaded before any character is built.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TouchScript.Gestures;

public static partial class Scenes {
	static void Quest() {
		Common();
		Go("Main Camera", null, typeof(Camera));
		Transform c = Canvas(null);
		foreach (string n in new[] { "up", "down", "right", "left", "tap" }) Go(n, c, typeof(Image));
		Go("Button_pause", c, typeof(Selectable));
		Go("comboImage", c, typeof(Image));
		Label("comboNum", c);
		Transform back = Go("CanvasBack", null).transform;
		Go("inputHistory", back);
		Bar("HPBar", back);
		Bar("HPBarBoss", back);
		Go("AdfurikunMovieRewardUtility", null, typeof(AdfurikunMovieRewardUtility));
		Go("AdfurikunUtility", null, typeof(AdfurikunUtility));
		GameObject stage = Go("Stage", null);
		stage.tag = "Stage";
		SelfController self = Player(stage.transform, false);
		self.transform.localPosition = new Vector3(0, 2.59f, 0);

		GameObject root = Go("Quest", null);
		root.tag = "GameController";
		QuestController q = root.AddComponent<QuestController>();
		q.selfCharacter = self;
		q.stage = stage.transform;
		q.gameoverImage = Off(Go("gameover", stage.transform, typeof(SpriteRenderer))).GetComponent<SpriteRenderer>();
		q.gameClearImage = Off(Go("gameClear", stage.transform, typeof(SpriteRenderer))).GetComponent<SpriteRenderer>();
		q.testText = Label("testText", c);
		q.stateText = Label("stateText", c);
		// Auto fills the end panel's inspector fields with children named after them.
		q.gameEndPanel = Auto(New<GameEndPanel>("GameEndPanel", c));
		q.pausePanel = Off(Go("pausePanel", c));
		LangLabel("Text", q.pausePanel.transform, "ポーズ");
		q.tutorialPanel = Off(Go("tutorialPanel", c));
		LangLabel("Text", q.tutorialPanel.transform, "遊び方");
		q.reviewPanel = Off(Go("reviewPanel", c));
		// Each hit effect is a ParticleSystem prefab, stored in the order of the name array.
		q.hitEffect = new[] { "hit1", "hit2", "enemy2", "dustYellow" }.Select(n => Host.Prefab(n).AddComponent<ParticleSystem>()).ToArray();
		// The damage text prefab is a Text with a Rigidbody2D and a BoxCollider2D.
		GameObject text = Host.Prefab("DamageText");
		q.damageTextPrefab = text.AddComponent<Text>();
		text.AddComponent<Rigidbody2D>();
		text.AddComponent<BoxCollider2D>();
		GameObject enemy = Host.Prefab("Enemy");
		EnemyController ec = enemy.AddComponent<EnemyController>();
		ec.character = Character(enemy.transform, "Enemy", true);
		// The character tree has other BoxCollider2Ds as well, such as the slash and shield boxes,
		// so the name filter is needed to pick body. The head is the only PolygonCollider2D, so
		// the first one found is the head's.
		ec.bodyCollider = ec.character.GetComponentsInChildren<BoxCollider2D>(true).First(b => b.name == "body");
		ec.headCollider = ec.character.GetComponentInChildren<PolygonCollider2D>(true);
		q.enemyPrefab = enemy.transform;
	}

	/// <summary>
	/// An HP bar is a Slider with Fill Area/Fill and Background images as its children.
	/// </summary>
	static void Bar(string name, Transform parent) {
		Slider s = New<Slider>(name, parent);
		Go("Fill", Go("Fill Area", s.transform).transform, typeof(Image));
		Go("Background", s.transform, typeof(Image));
	}

	// The player (menu or quest): gestures and SelfController on the character's parent.
	static SelfController Player(Transform parent, bool inMenu) {
		SelfController s = (SelfController)Go("Player", parent, typeof(TapGesture), typeof(FlickGesture), typeof(SelfController)).GetComponent(typeof(SelfController));
		s.inMenu = inMenu;
		s.character = Character(s.transform, "Player", false);
		return s;
	}

	/// <summary>
	/// The sprite parts are created directly under rot_body, and each one takes the character's
	/// tag.
	/// </summary>
	static readonly string[] Parts = { "head", "eye_normal", "eye_damage", "helm", "body", "neck", "leg_0", "leg_1", "arm-front", "arm-back", "glove_front", "glove_back", "cape" };
	/// <summary>
	/// Names of the effect prefabs, in the order of animationController.effect.
	/// </summary>
	static readonly string[] Effects = { "groundCutter", "burn", "stab_multi", "galeSlash", "slashFly", "slashFly2", "effect6", "throw", "slash_multi", "pull", "slash_triple" };
	/// <summary>
	/// Effects whose clip has two swings. power has three, and every other effect has one.
	/// </summary>
	static readonly string[] TwoParts = { "noPower", "groundCutter", "burn", "rollBurn", "slashFly", "galeSlash", "pull", "slash_triple" };
	/// <summary>
	/// Path from Impl to the shield hit box. Clip uses it as the curve path for that box's enabled
	/// flag.
	/// </summary>
	const string Shield = "root/rot_body/shield_front";

	// The character prefab's part: body with its sprites and colliders, Impl with the animation and its effects; enemies face left.
	static CharacterImpl Character(Transform parent, string tag, bool enemy) {
		// Enemies also get an EdgeCollider2D, which EnemyController.Die switches off.
		GameObject g = Go("character", parent, typeof(Rigidbody2D), typeof(CharacterImpl));
		g.tag = tag;
		if (enemy) g.AddComponent<EdgeCollider2D>();
		CharacterImpl ch = g.GetComponent<CharacterImpl>();
		// This needs M.master with a unit of id 401 whose name has at least three
		// underscore-separated parts. For example, a name like a_x_b gives unit a and face b.
		string[] unit = M.master.unit.Find(u => u.id == 401).name.Split('_');
		ch.unit = unit[0];
		ch.face = unit[2];
		ch.justEffect = New<ParticleSystem>("justEffect", g.transform);
		GameObject impl = Go("Impl", g.transform, typeof(Animation), typeof(animationController));
		// The negative x scale mirrors everything under Impl, hit boxes included, so their 0.7 x
		// offset points to the enemy's left.
		if (enemy) impl.transform.localScale = new Vector3(-1, 1, 1);
		Animation anim = impl.GetComponent<Animation>();
		foreach (AnimationClip clip in Clips()) anim.AddClip(clip, clip.name);
		// The default clip is the first cached one, anim_idle.
		anim.clip = Clips()[0];
		animationController ac = impl.GetComponent<animationController>();
		ac.swingEffect = Enumerable.Range(0, 6).Select(i => New<ParticleSystem>("swing" + i, impl.transform)).ToArray();
		// The slash box under Impl starts disabled. Each clip's curve on the path slash turns it
		// on and off.
		ac.slashData = Hit("slash", impl.transform, tag, false);
		// t starts at rot_body and steps one level deeper per name, so sword_back ends up at
		// rot_body/rot_arm_back/hand_back/rot_sword/pos_sword.
		Transform body = Go("rot_body", Go("root", impl.transform).transform).transform, t = body;
		foreach (string n in "rot_arm_back/hand_back/rot_sword/pos_sword".Split('/')) t = Go(n, t).transform;
		Go("sword_back", t, typeof(SpriteRenderer));
		foreach (string n in Parts) Go(n, body, typeof(SpriteRenderer)).tag = tag;
		Transform b = body.Find("body"), h = body.Find("head");
		// body is placed at 0.5 and head at 1.1 above rot_body.
		b.localPosition = new Vector3(0, 0.5f, 0);
		h.localPosition = new Vector3(0, 1.1f, 0);
		BoxCollider2D bc = b.gameObject.AddComponent<BoxCollider2D>();
		bc.size = new Vector2(0.5f, enemy ? 0.8f : 8); // the player's body and slash reach any height: no gravity here sets a knocked-up or scaled enemy down
		bc.isTrigger = true;
		PolygonCollider2D hc = h.gameObject.AddComponent<PolygonCollider2D>();
		// With two points, the head polygon becomes a diagonal from (-0.25,-0.25) to (0.25,0.25).
		hc.points = new[] { new Vector2(-0.25f, -0.25f), new Vector2(0.25f, 0.25f) };
		hc.isTrigger = true;
		b.gameObject.AddComponent<TriggerSender>();
		h.gameObject.AddComponent<TriggerSender>();
		// The shield box sits under rot_body to match the Shield curve path, and it starts off.
		ac.shieldSlashData = Hit("shield_front", body, tag, false);
		ac.shieldSlashData.gameObject.AddComponent<SpriteRenderer>();
		// Every name in Effects gets its own prefab, and each prefab carries its own slash box
		// with the owner's tag.
		ac.effect = Effects.Select(n => Effect(n, tag)).ToArray();
		return ch;
	}

	/// <summary>
	/// A trigger box with SlashData on it, tagged like its owner. Its offset (0.7, 0.6) puts it
	/// ahead of the owner and above its origin. It is 8 tall for the player and 2 for any other
	/// tag.
	/// </summary>
	static SlashData Hit(string name, Transform parent, string tag, bool on) {
		GameObject g = Go(name, parent, typeof(BoxCollider2D), typeof(SlashData));
		g.tag = tag;
		BoxCollider2D b = g.GetComponent<BoxCollider2D>();
		b.offset = new Vector2(0.7f, 0.6f);
		b.size = new Vector2(1, tag == "Player" ? 8 : 2); // tall enough for a boss, which its scale lifts (no gravity here to set it down)
		b.isTrigger = true;
		b.enabled = on;
		return g.GetComponent<SlashData>();
	}

	// An attack effect: its own hit box, switched off after half a second by its clip.
	static GameObject Effect(string name, string tag) {
		GameObject g = Host.Prefab(name);
		// The fx clip lasts 0.5 seconds and holds its end. Its slash curve keys 1 at time 0 and 0
		// at 0.4, and it has no shield curve (see Clip).
		g.AddComponent<Animation>().clip = Clip("fx", 0.5f, WrapMode.ClampForever, 0, 0.4f);
		Hit("slash", g.transform, tag, true);
		// The throw effect carries its own sword sprite under pos_sword.
		if (name == "throw") Go("sword_back", Go("pos_sword", g.transform).transform, typeof(SpriteRenderer));
		return g;
	}

	/// <summary>
	/// Filled on the first Clips call and kept from then on.
	/// </summary>
	static List<AnimationClip> clips;

	// The animation assets: idle and walk loop; damage, death and one clip per attack animation of the master data hold their last frame.
	static List<AnimationClip> Clips() {
		if (clips != null) return clips;
		clips = new List<AnimationClip> { Clip("anim_idle", 1, WrapMode.Loop), Clip("anim_walk", 0.6f, WrapMode.Loop),
			Clip("anim_damage", 0.4f, WrapMode.ClampForever), Clip("anim_death1", 1, WrapMode.ClampForever) };
		foreach (Master.ATTACK a in M.master.attack) {
			// Attacks with no animation, or with a name already built, are skipped. So each
			// animation name gets one clip, shaped by the first attack that uses it.
			if (a.animation == "none" || clips.Exists(x => x.name == a.animation)) continue;
			int parts = a.effect == "power" ? 3 : Array.IndexOf(TwoParts, a.effect) >= 0 ? 2 : 1;
			// Worked examples: power gives 3 swings, so end = 0.1 + 0.45 = 0.55 and len = 0.85. A
			// TwoParts effect gives end 0.4 and len 0.7. Any other effect gives end 0.25 and len
			// 0.55.
			float end = 0.1f + 0.15f * parts, len = end + 0.3f;
			// The hit box is on from 0.11 until end. For shieldDash the shield box follows the
			// same curve.
			AnimationClip c = Clip(a.animation, len, WrapMode.ClampForever, 0.11f, end, a.effect == "shieldDash");
			for (int i = 0; i < parts; i++) {
				// Swing i fires onSwing at 0.1 + 0.15i and onSlash 0.02 later, both passing i. For
				// example, the second swing fires at 0.25 and 0.27.
				Event(c, 0.1f + 0.15f * i, "onSwing", i);
				Event(c, 0.12f + 0.15f * i, "onSlash", i);
			}
			if (a.effect == "burn" || a.effect == "groundCutter") Event(c, 0.25f, "onSound", 1);
			// The just window runs from len - 0.25 to len - 0.02. For len 0.55 that is 0.30 to
			// 0.53.
			Event(c, len - 0.25f, "onEnableJust", 0);
			Event(c, len - 0.02f, "onDisableJust", 0);
			clips.Add(c);
		}
		return clips;
	}

	// The slash hit box (and the shield's for a shield attack) is on from `on` (just after the first onSwing filled its SlashData) to `off` only.
	static AnimationClip Clip(string name, float length, WrapMode mode, float on = 0, float off = 0, bool shield = false) {
		AnimationClip c = new AnimationClip { name = name, length = length, wrapMode = mode, legacy = true };
		// The keys are 0 at time 0, then 1 at on, then 0 at off. When off is not after on, the
		// middle key is 0. That is the case for idle, walk, damage and death (on = off = 0), so
		// their box stays off.
		AnimationCurve swing = new AnimationCurve(new Keyframe(0, 0), new Keyframe(on, off > on ? 1 : 0), new Keyframe(off, 0));
		c.SetCurve("slash", typeof(BoxCollider2D), "m_Enabled", swing);
		// Every clip except fx keys the shield box too: with the swing curve for shield attacks,
		// and with a constant 0 for any other clip.
		if (name != "fx") c.SetCurve(Shield, typeof(BoxCollider2D), "m_Enabled", shield ? swing : new AnimationCurve(new Keyframe(0, 0)));
		return c;
	}

	static void Event(AnimationClip c, float time, string function, int arg) {
		c.AddEvent(new AnimationEvent { time = time, functionName = function, intParameter = arg });
	}
}
