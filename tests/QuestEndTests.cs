using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using TouchScript.Gestures;
using UnityEngine;
using Xunit;

// The end of a quest: clear, game over, the end panel and pause, through the scenes as the example builds them.
public class QuestEndTests {
	/// <summary>
	/// Static and subscribed once in the static constructor; Begin clears it so each test sees only
	/// its own reports.
	/// </summary>
	static readonly List<string> reports = new List<string>();
	static QuestEndTests() { Host.Report += reports.Add; }

	static QuestController Q => GameObject.Find("/Quest").GetComponent<QuestController>();
	static PlayerStatus Saved => M.Load<PlayerStatus>("playerStatus");

	// A new save made by the menu (changed by `edit`), then quest `id` loaded directly (M.currentQuestID), its tutorial closed.
	static void Begin(int id, Action<PlayerStatus> edit = null) {
		SceneTests.Fresh();
		Host.LoadScene("menu");
		Host.Seconds(1);
		PlayerStatus s = Saved;
		if (edit != null) edit(s);
		M.Save("playerStatus", s);
		M.currentQuestID = id;
		UnityEngine.Random.InitState(8);
		Host.LoadScene("quest");
		Host.Frames(2);
		Q.CloseHowto();
		reports.Clear();
	}

	// The enemies (pooled ones too) weakened to 1 hp, as a debugger would; the player taps until the quest ends.
	static void Fight() {
		// The player's 100000 hp outlasts any enemy; 200 taps of 0.5 s cap the fight at 100 s.
		Q.selfCharacter.character.status.hp = 100000;
		foreach (CharacterImpl c in Q.stage.GetComponentsInChildren<CharacterImpl>(true).Where(c => c.tag == "Enemy")) c.status.hp = 1;
		for (int i = 0; i < 200 && Q.status == "play"; i++) {
			UnityEngine.Object.FindObjectOfType<TapGesture>().RaiseTapped();
			Host.Seconds(0.5f);
		}
		Assert.Equal("clear", Q.status);
	}

	// Resume sets the status from a 50 ms timer thread: real time passes, then frames.
	static void Resumed() {
		// Waits up to 2 s of real time for the timer thread, then lets frames apply it.
		SpinWait.SpinUntil(() => Q.status != "pause", 2000);
		Host.Frames(2);
	}

	static int GearCount() {
		Bag b = M.Load<Bag>("bag");
		return b.weapon.Count + b.armor.Count + b.shield.Count + b.wing.Count;
	}

	static void Wait(Func<bool> until, float max) {
		// Polls every 0.1 s for at most `max` seconds; the caller asserts the outcome.
		for (float t = 0; t < max && !until(); t += 0.1f) Host.Seconds(0.1f);
	}

	// Rewards, the cleared list, the drop into the bag (seed 8 drops), the panel after 1.5 s; a later clear; 40 clears at 0 stamina: the interstitial and the review dialog.
	[Fact]
	public void AClearRewardsSavesAndShowsTheEndPanel() {
		Begin(101);
		int gears = GearCount();
		Fight();
		PlayerStatus s = Saved;
		// First clear: 100 to 110 money and 60 to 66 exp, up to a 10% spread.
		Assert.InRange(s.money, 100, 110);
		Assert.InRange(s.exp, 60, 66);
		Assert.Equal(3, s.diamond);
		Assert.Equal(new[] { 101 }, M.LoadArray<int>("clearedQuest"));
		GameEndPanel p = Q.gameEndPanel;
		// The panel comes at 1.5 s, so hidden at 1 s and shown at 2 s.
		Host.Seconds(1);
		Assert.False(p.gameObject.activeSelf);
		Host.Seconds(1);
		Assert.True(p.gameObject.activeSelf);
		Assert.Equal("+" + s.money, p.moneyText.text);
		Assert.Equal("+" + s.exp, p.expText.text);
		Assert.Equal("+3", p.diamondText.text);
		// The bag gains a gear exactly when the panel shows a gear item.
		Assert.Equal(gears + (p.gearItem.gameObject.activeSelf ? 1 : 0), GearCount());

		M.currentQuestID = 101;
		Host.LoadScene("quest");
		Fight();
		PlayerStatus later = Saved;
		// A repeat clear earns 19 to 21 exp and at most one diamond.
		Assert.InRange(later.exp - s.exp, 19, 21);
		Assert.InRange(later.diamond - s.diamond, 0, 1);
		Assert.Single(M.LoadArray<int>("clearedQuest"));
		Assert.Empty(Host.Errors);

		// Zero stamina and 40 quests cleared are the conditions for the interstitial and review
		// dialog.
		Begin(101, x => x.UseStamina(x.stamina));
		M.Save("clearedQuest", Enumerable.Range(101, 40).ToArray());
		Fight();
		System.Reflection.FieldInfo ad = typeof(QuestController).GetField("showingInterAd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		// the interstitial comes now and then: while it is not rolled the panel is hidden again, and LateUpdate rolls anew
		for (int i = 0; i < 600 && !(bool)ad.GetValue(Q); i++) {
			Q.gameEndPanel.gameObject.SetActive(false);
			Host.Frames(1);
		}
		Assert.True((bool)ad.GetValue(Q));
		Assert.True(Q.reviewPanel.activeSelf);
		Wait(() => Q.gameEndPanel.gameObject.activeSelf, 3);
		Assert.True(Q.gameEndPanel.gameObject.activeSelf);
		// Scale 1 while shown; OpenReviewPage shrinks it to 0.
		Assert.Equal(1, Q.reviewPanel.transform.localScale.x, 2);
		Q.OpenReviewPage();
		Host.Seconds(1);
		Assert.Equal(0, Q.reviewPanel.transform.localScale.x, 2);
		Assert.Contains("open url " + M.androidURL, reports);
		Assert.True(M.Load<bool>("review"));
		Assert.Empty(Host.Errors);
	}

	// The player's hp at 0 with 2 of 3 enemies left: the death animation, money ×1/3×0.6 and exp ×1/3×0.2, the panel.
	[Fact]
	public void GameOverCutsTheRewardsByTheEnemiesLeft() {
		Begin(101);
		// Four seconds so all three enemies are out.
		Host.Seconds(4);
		EnemyController[] es = UnityEngine.Object.FindObjectsOfType<EnemyController>().OrderBy(e => e.character.transform.position.x).ToArray();
		Assert.Equal(3, es.Length);
		// Only the nearest can die, leaving 2 of 3.
		foreach (EnemyController e in es) e.character.status.hp = e == es[0] ? 1 : 100000;
		for (int i = 0; i < 60 && es[0].character.status.hp > 0; i++) {
			UnityEngine.Object.FindObjectOfType<TapGesture>().RaiseTapped();
			Host.Seconds(0.5f);
		}
		Q.selfCharacter.character.status.hp = 1;
		Wait(() => Q.status != "play", 60);
		Assert.Equal("gameover", Q.status);
		Assert.True(Q.selfCharacter.GetComponentInChildren<Animation>().IsPlaying("anim_death1"));
		Assert.True(Q.gameoverImage.gameObject.activeSelf);
		PlayerStatus s = Saved;
		// From a clear's 100 to 110 money: ×1/3×0.6 gives 20 to 22; 60 exp ×1/3×0.2 gives 4.
		Assert.InRange(s.money, 20, 22);
		Assert.Equal(4, s.exp);
		Assert.Equal(0, s.diamond);
		Assert.Empty(M.LoadArray<int>("clearedQuest"));
		Host.Seconds(2);
		Assert.True(Q.gameEndPanel.gameObject.activeSelf);
		Assert.Equal("+" + s.money, Q.gameEndPanel.moneyText.text);
		Assert.Empty(Host.Errors);

		// the boss alone, and the player dies: nothing is earned
		Master.QUEST boss = M.master.quest.Find(x => x.id == 103);
		int[] num = boss.enemyNum;
		// All zero counts leave only the boss.
		boss.enemyNum = new int[4];
		try {
			Begin(103);
			Host.Seconds(2);
			Q.selfCharacter.character.status.hp = 1;
			Wait(() => Q.status != "play", 60);
		} finally {
			boss.enemyNum = num;
		}
		Assert.Equal("gameover", Q.status);
		Assert.Equal((0, 0), (Saved.money, Saved.exp));
	}

	// The end panel's buttons: video ad, share, next stage, restart (not when short; no next after the last quest), home.
	[Fact]
	public void TheEndPanelButtonsWork() {
		Begin(101);
		Fight();
		Host.Seconds(2);
		GameEndPanel p = Q.gameEndPanel;
		Assert.True(p.nextButton.interactable && p.retryButton.interactable);
		int stamina = Saved.stamina;
		Q.ShowVideoAd();
		// The video ad gives 5 stamina.
		Assert.Equal(stamina + 5, Saved.stamina);
		Assert.Equal(Saved.StaminaString(), p.staminaText.text);
		Resumed();
		Assert.Equal("clear", Q.status);
		Q.ShareClearImage();
		Host.Seconds(1);
		Assert.Contains(reports, r => r.StartsWith("share ") && r.EndsWith(M.clearImagePath));
		Q.StartNextStage();
		Host.Seconds(2);
		Assert.Contains("scene quest", reports);
		Assert.Equal(102, M.currentQuestID);
		// +5 from the ad, 3 spent on quest 102, net +2.
		Assert.Equal(stamina + 2, Saved.stamina);
		Fight();
		Host.Seconds(2);
		reports.Clear();
		Q.Restart();
		Host.Seconds(2);
		Assert.Contains("scene quest", reports);
		Assert.Equal(102, M.currentQuestID);
		// The restart spends 3 more: +2 becomes −1.
		Assert.Equal(stamina - 1, Saved.stamina);
		Assert.Empty(Host.Errors);

		Begin(203);
		Fight();
		Host.Seconds(2);
		Assert.False(Q.gameEndPanel.nextButton.interactable);
		Assert.True(Q.gameEndPanel.retryButton.interactable);
		Q.GoHome();
		Host.Seconds(2);
		Assert.Contains("scene menu", reports);

		// Leaves 2 stamina, too few to start.
		Begin(101, x => x.UseStamina(x.stamina - 2));
		Fight();
		Wait(() => Q.gameEndPanel.gameObject.activeSelf, 5);
		Assert.False(Q.gameEndPanel.retryButton.interactable);
		reports.Clear();
		Q.Restart();
		// Both refused: the status stays clear and no scene loads.
		Q.StartNextStage();
		Host.Seconds(2);
		Assert.Equal("clear", Q.status);
		Assert.True(Q.gameEndPanel.gameObject.activeSelf);
		Assert.DoesNotContain("scene quest", reports);
		Assert.Equal(2, Saved.stamina);
		Assert.Empty(Host.Errors);
	}

	// Stop and Resume; the app going to the background during play and after the end; SetFPS.
	[Fact]
	public void PauseStopsTimeUntilResumed() {
		Begin(101);
		Host.Seconds(2);
		Q.Stop();
		float t = Time.time;
		Host.Frames(30);
		// 30 frames pass with no game time.
		Assert.Equal(t, Time.time);
		Assert.True(Q.pausePanel.activeSelf);
		Q.Resume();
		Assert.False(Q.pausePanel.activeSelf);
		Resumed();
		Assert.Equal("play", Q.status);
		Assert.True(Time.time > t);

		Q.gameObject.SendMessage("OnApplicationPause", true);
		Assert.True(Q.pausePanel.activeSelf);
		Q.gameObject.SendMessage("OnApplicationPause", false);
		// Longer than the 50 ms timer; returning alone does not resume, the status stays "pause".
		Thread.Sleep(100);
		Host.Frames(2);
		Assert.Equal("pause", Q.status);
		Assert.Equal(0, Time.timeScale);
		Q.Resume();
		Resumed();
		Assert.Equal(1, Time.timeScale);

		Q.SetFPS(30);
		// 30 fps runs at half speed, 30/60.
		Assert.Equal(0.5f, Time.timeScale);
		Q.SetFPS(60);
		Fight();
		Host.Seconds(2);
		// After the end, going to the background stops time but shows no pause panel, and
		// returning resumes.
		Q.gameObject.SendMessage("OnApplicationPause", true);
		Assert.Equal(0, Time.timeScale);
		Assert.False(Q.pausePanel.activeSelf);
		Q.gameObject.SendMessage("OnApplicationPause", false);
		Resumed();
		Assert.Equal("clear", Q.status);
		Assert.Equal(1, Time.timeScale);
		Assert.Empty(Host.Errors);
	}
}
