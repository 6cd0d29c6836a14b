using System.IO;
using System.Linq;
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle, played in the quest scene as the example builds it, reached after a first launch of the menu.
public class QuestBattleTests {
	/// <summary>
	/// Set by Quest on every scene load, so each load refreshes both.
	/// </summary>
	QuestController q;
	SelfController self;

	static void Menu() {
		SceneTests.Fresh();
		Host.LoadScene("menu");
		Host.Seconds(0.5f);
	}

	/// <summary>
	/// The id is set before the scene loads and the random seed is fixed so enemy rolls repeat; two
	/// frames let the scene finish starting before the controller is looked up.
	/// </summary>
	void Quest(int id) {
		M.currentQuestID = id;
		UnityEngine.Random.InitState(7);
		Host.LoadScene("quest");
		Host.Frames(2);
		q = Object.FindObjectOfType<QuestController>();
		self = q.selfCharacter;
	}

	// A quest with the tutorial seen, the first enemy come and the player's crit rolls off.
	EnemyController Fight(int id, params int[] learn) {
		// The save is edited only after the menu has made it, so the added attack ids and the
		// tutorial flag are what the quest reads.
		Menu();
		PlayerStatus ps = M.Load<PlayerStatus>("playerStatus");
		ps.attackIdList.AddRange(learn);
		M.Save("playerStatus", ps);
		M.Save("tutorialFinished", true);
		Quest(id);
		// Crits off so a plain hit's damage falls in a known range.
		self.character.status.cri = 0;
		// Just past the one second the first enemy takes to come.
		Host.Seconds(1.05f);
		return Active().Single();
	}

	/// <summary>
	/// `true` includes pooled, still-inactive enemies, so the count covers the whole pool.
	/// </summary>
	EnemyController[] Enemies() => q.stage.GetComponentsInChildren<EnemyController>(true);
	IEnumerable<EnemyController> Active() => Enemies().Where(e => e.gameObject.activeSelf);
	static Slider Bar(string n) => GameObject.Find("/CanvasBack").transform.Find(n).GetComponent<Slider>();
	static void Tap() => Object.FindObjectOfType<TapGesture>().RaiseTapped();
	/// <summary>
	/// 200 units along the named axis; any other string flicks a zero vector.
	/// </summary>
	static void Flick(string d) => Object.FindObjectOfType<FlickGesture>().RaiseFlicked(new Vector2(d == "right" ? 200 : d == "left" ? -200 : 0, d == "up" ? 200 : d == "down" ? -200 : 0));
	static Image Icon(string n) => GameObject.Find("/Canvas/" + n).GetComponent<Image>();
	static Transform History => GameObject.Find("/CanvasBack/inputHistory").transform;
	/// <summary>
	/// Filtering by colour tells player, enemy, miss and critical texts apart.
	/// </summary>
	static Text[] Damages(params Color[] colors) => GameObject.FindWithTag("Canvas").GetComponentsInChildren<Text>()
		.Where(t => t.name == "DamageText(Clone)" && colors.Contains(t.color)).ToArray();
	/// <summary>
	/// The tests bound a hit between this and the value at damage×1.1, plus one for the int
	/// truncation.
	/// </summary>
	static int Dmg(float d, int atk, int def) => (int)M.CalcDamageByDef(d, atk, def);

	[Fact]
	public void StartWearsTheSaveHoldsEnemiesForTheTutorialThenBringsThemAndTheBoss() {
		Menu();
		M.Save("unitName", "goblin_face_01_normal");
		PlayerStatus ps = M.Load<PlayerStatus>("playerStatus");
		Quest(103);
		CharacterImpl me = self.character;
		Assert.Equal((ps.hp, ps.atk, ps.def), (me.status.hp, me.status.atk, me.status.def));
		// "goblin_face_01_normal" gives unit "goblin" and face "01".
		Assert.Equal(("goblin", "01", M.Load<string>("armorName")), (me.unit, me.face, me.armor));
		Slider hp = Bar("HPBar"), boss = Bar("HPBarBoss");
		Assert.Equal(ps.hp, (int)hp.maxValue);
		Assert.Equal(hp.maxValue, hp.value);
		// 2 + 2 enemies and the boss pooled; the tutorial holds them back until it is closed
		Assert.Equal(5, Enemies().Length);
		Assert.True(q.tutorialPanel.activeSelf);
		Host.Seconds(3);
		Assert.Empty(Active());
		q.SendMessage("CloseHowto");
		Assert.True(M.Load<bool>("tutorialFinished"));
		Host.Seconds(1.05f);
		// the first of each kind at once (enemy 1 attacks with 101, enemy 2 with 102)
		Assert.Equal(new[] { 1, 2 }, Active().Select(e => e.attackID - 100).OrderBy(i => i));
		// each second more come by their rate; the boss only when at most one enemy is left
		while (!boss.gameObject.activeSelf) {
			// Fails after 30 s of game time instead of looping forever.
			Assert.True(Time.time < 30);
			EnemyController e = Active().FirstOrDefault(x => x.character.status.hp > 0);
			if (e) {
				// With hp at 0 the enemy dies through its touch handling, not a slash.
				e.character.status.hp = 0;
				e.SendMessage("onTouched", me);
			}
			Host.Seconds(1);
			// Checked every second: a boss is never out while two or more live enemies remain.
			Assert.False(Active().Any(x => x.isBoss) && Enemies().Count(x => !x.isBoss && x.character.status.hp > 0) > 1);
		}
		EnemyController b = Active().Single(x => x.isBoss);
		Assert.Equal((600, 1.5f), ((int)boss.maxValue, b.transform.localScale.x));
		Assert.Equal(b.character.status.hp, (int)boss.value);
		Assert.Empty(Host.Errors);
		// tutorialFinished was saved on closing, so this load skips the panel.
		Quest(103);
		Assert.False(q.tutorialPanel.activeSelf);
		// an enemy with no face (0) is pooled with none
		Master.ENEMY one = M.master.enemy.Find(x => x.id == 1);
		int face = one.face;
		one.face = 0;
		try {
			Quest(101);
		} finally {
			one.face = face;
		}
		Assert.Equal("", Enemies()[0].character.face);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void InputsFollowTheLearnedCombosJustBranchesAndResetAtIdle() {
		// Attacks 5 to 8 learned on top of the save's own.
		Fight(101, 5, 6, 7, 8);
		Color light = new Color(0.7f, 1, 1);
		Assert.Equal(("circle", new Color(0, 1, 0)), (Icon("tap").sprite.name, Icon("tap").color));
		Flick("left");
		Assert.Equal(105, self.currentCombo.id);
		Host.Seconds(0.1f);
		Assert.Equal((1, false), (History.childCount, q.comboText.gameObject.activeSelf));
		Tap();
		// 0.8 s after the tap falls inside 101's just window.
		Host.Seconds(0.8f);
		// in the just window of 101: T leads to the learned 121, U to 122 whose attack is not learned
		Assert.Equal(101, self.currentCombo.id);
		Assert.Equal(("circle_just", Color.yellow), (Icon("tap").sprite.name, Icon("tap").color));
		Assert.Equal(("up", light), (Icon("up").sprite.name, Icon("up").color));
		Assert.Equal(Color.black, Icon("right").color);
		Flick("up");
		Tap();
		// The filled icon shows at once on the tap, before the combo moves on.
		Assert.Equal("circle_just_fill", Icon("tap").sprite.name);
		Host.Seconds(0.3f);
		Assert.Equal((121, "just"), (self.currentCombo.id, self.character.currentJustMode));
		Image last = History.GetChild(2).GetComponent<Image>();
		Assert.Equal((3, "circle_just_fill", Color.yellow), (History.childCount, last.sprite.name, last.color));
		Assert.Equal("3", q.comboText.text);
		// 111, then 112 whose `no` follow-up 113 runs by itself
		Tap();
		Host.Seconds(0.5f);
		Tap();
		Host.Seconds(1.5f);
		Assert.Equal((113, 5, 5), (self.currentCombo.id, History.childCount, q.comboCount));
		// Another 1.5 s idle resets the combo, history and count to zero.
		Host.Seconds(1.5f);
		Assert.Equal((0, 0, 0), (self.currentCombo.id, History.childCount, q.comboCount));
		Assert.False(q.comboText.gameObject.activeSelf);
		Flick("down");
		Host.Seconds(0.1f);
		Flick("right");
		// Down then right within 0.1 s reads as one combo, 104.
		Host.Seconds(0.6f);
		Assert.Equal(104, self.currentCombo.id);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ASlashDamagesShowsPushesAndStaggersOncePerSwing() {
		EnemyController e = Fight(101);
		CharacterImpl me = self.character, en = e.character;
		SlashData sd = me.GetComponentInChildren<animationController>().slashData;
		// 1000 hp so none of the three hits kills.
		en.status.hp = 1000;
		List<string> fx = new List<string>();
		// tap, down, right in a row: a plain hit, a miss (no stagger), a critical against super armour
		foreach ((int avoid, int cri, int sa, Color c, string input) in new[] { (0, 0, 0, M.enemyDamageColor, "tap"),
			(5000, 0, 0, M.enemyMissColor, "down"), (0, 1000, 1000, M.enemyCriticalColor, "right") }) {
			en.status.avoid = avoid;
			me.status.cri = cri;
			e.SA = sa;
			Keep(e, 0.8f);
			// From rest, so the push check below sees only this hit.
			en.rb.velocity = Vector2.zero;
			float x = en.transform.position.x;
			int hp = en.status.hp;
			// Cleared so the hit sound found belongs to this swing.
			AudioSource.played.Clear();
			if (input == "tap") Tap(); else Flick(input);
			Host.Seconds(0.5f);
			Assert.Equal((self.currentCombo.attackId, me.status.cri), (sd.data.id, sd.cri));
			int d = hp - en.status.hp, def = en.status.def;
			// A miss deals 0.3 of the damage and a critical criDamage times it; a base of 50 gives
			// 15 to 17 on a miss.
			float rate = avoid > 0 ? 0.3f : cri > 0 ? sd.criDamage : 1;
			Assert.InRange(d, (int)(Dmg(sd.damage, sd.atk, def) * rate), (int)(Dmg(sd.damage * 1.1f, sd.atk, def) * rate) + 1);
			Assert.Equal(d.ToString(), Damages(c).Single().text);
			Assert.True(en.transform.position.x > x);
			// A stagger only when the hit neither misses nor meets super armour.
			Assert.Equal(avoid + sa == 0, en.IsPlaying("anim_damage") && e.stopTime > 0);
			Assert.Contains(sd.data.hitSE, AudioSource.played);
			fx.Add(sd.data.hitEffect);
			// Effects persist, so clones equal the hits so far that used this effect.
			Assert.Equal(fx.Count(f => f == sd.data.hitEffect), Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == sd.data.hitEffect + "(Clone)"));
		}
		// hitNum 1: of two enemies in reach only one is hit
		Host.Seconds(2.5f);
		EnemyController[] two = Active().Take(2).ToArray();
		Keep(two[0], 0.8f);
		// 0.9 is also in reach, so both enemies could be hit.
		two[1].character.transform.SetPositionX(me.transform.position.x + 0.9f);
		int[] hp0 = two.Select(o => o.character.status.hp).ToArray();
		Tap();
		Host.Seconds(0.5f);
		Assert.Single(two.Where((o, i) => o.character.status.hp < hp0[i]));
		// a swing event with no attack under way empties both hit boxes' data, the shield's box kept
		Host.Seconds(2);
		animationController ac = me.GetComponentInChildren<animationController>();
		// An onSwing event outside any attack.
		ac.SendMessage("onSwing", 0);
		Assert.Null(ac.slashData.data);
		Assert.Null(ac.shieldSlashData.data);
		// a damage or death animation empties the attack queue: an overwriting input after it is queued
		me.CrossFade("anim_damage");
		me.AddAttackQue(1, "anim_attack_1", "", true);
		Assert.Empty(Host.Errors);
	}

	// The enemy at dx from the player, the others far off.
	void Keep(EnemyController e, float dx) {
		foreach (EnemyController o in Active()) o.character.transform.SetPositionX(self.character.transform.position.x + (o == e ? dx : 6));
	}

	[Fact]
	public void EnemiesWalkAttackInRangeHurtByTouchAndBreakApartWhenDead() {
		EnemyController e = Fight(101);
		CharacterImpl me = self.character, en = e.character;
		float x = en.transform.position.x;
		Host.Seconds(1);
		// The enemy walks left, toward the player.
		Assert.True(en.transform.position.x < x);
		// held in reach (bodies apart): an attack every attackInterval, each hurting the player once
		List<float> attacks = new List<float>();
		int hp = me.status.hp, hits = 0;
		// Runs until three attacks and a full second after the third, so the third can land.
		while (attacks.Count < 3 || Time.time < attacks[2] + 1) {
			Assert.True(Time.time < 20);
			Keep(e, 1);
			// prevAttackTime keeps its value between attacks, so each one is recorded once.
			if (en.prevAttackTime > 0 && !attacks.Contains(en.prevAttackTime)) attacks.Add(en.prevAttackTime);
			Host.Frames(1);
			// The increment is always above 0, so every drop in hp is counted and must show its
			// number.
			if (me.status.hp < hp && ++hits > 0)
				Assert.Contains(Damages(M.playerDamageColor, M.playerCriticalColor, M.playerMissColor), t => t.text == (hp - me.status.hp).ToString());
			hp = me.status.hp;
		}
		// Pairs each attack with the one before: every gap is attackInterval to attackInterval +
		// 0.1 s.
		Assert.All(attacks.Skip(1).Zip(attacks), p => Assert.InRange(p.First - p.Second, e.attackInterval, e.attackInterval + 0.1f));
		Assert.Equal(3, hits);
		// a touch: bodyAtk (a critical triples it), the enemy pushed off
		Keep(e, 0.2f);
		Host.Frames(2);
		int bodyAtk = en.status.bodyAtk;
		// Low end a plain touch, high end a critical (×3) at the top of the ×1.1 spread.
		Assert.InRange(hp - me.status.hp, Dmg(bodyAtk, bodyAtk, me.status.def), Dmg(bodyAtk * 1.1f, bodyAtk, me.status.def) * 3 + 1);
		Assert.True(en.rb.velocity.x > 0 && e.stopTime > 0);
		// the last blow: its parts fly apart, then it is gone
		en.status.hp = 1;
		Host.Seconds(1);
		Keep(e, 0.8f);
		Tap();
		Host.Seconds(0.4f);
		Assert.Contains("goblin01", AudioSource.played);
		// The head is left tagged Enemy with no parent once the body breaks apart.
		SpriteRenderer head = Object.FindObjectsOfType<SpriteRenderer>().Single(r => r.name == "head" && r.tag == "Enemy" && r.transform.parent == null);
		Assert.NotNull(head.GetComponent<Rigidbody2D>());
		Host.Seconds(2.5f);
		// Destroyed objects compare equal to null in Unity.
		Assert.True(e == null && head == null);
		Assert.Empty(Host.Errors);
	}
}
