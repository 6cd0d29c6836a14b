/*
 * Unit tests of the game's data classes with no scene behind them: PlayerStatus stamina recovery
 * and stat totals, the numbers SlashData takes from an attack and a status, and a diamond purchase
 * through the menu. Stamina is driven by moving staminaTime back rather than waiting, so each
 * check follows from whole or partial recovery steps. The purchase test alone loads the menu scene
 * and sets the purchasing module's test approval flag, then clears it again.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class GameClassTests
{
	/// <summary>
	/// One recovery step in ticks: moving staminaTime back by n * Step stands for n points of
	/// recovery time having passed.
	/// </summary>
	static readonly long Step = M.staminaRecoverySeconds * TimeSpan.TicksPerSecond;

	[Fact]
	public void StaminaRecoversUpToTheCapAndUseKeepsThePartialPoint()
	{
		var s = new PlayerStatus();
		int max = M.maxStamina;
		Assert.Equal(max, s.stamina);
		Assert.Equal(max.ToString(), s.StaminaString());
		s.UseStamina(5);
		Assert.Equal(max - 5, s.stamina);
		Assert.Contains(":", s.StaminaString());
		// Two and a half steps back: max - 5 recovers to max - 3, and the half step is kept.
		s.staminaTime -= 2 * Step + Step / 2;
		Assert.Equal(max - 3, s.stamina);
		s.UseStamina(1);
		Assert.Equal(max - 4, s.stamina);
		// the half point already run stays: half a step more gives one point
		s.staminaTime -= Step / 2 + 10 * TimeSpan.TicksPerSecond;
		Assert.Equal(max - 3, s.stamina);
		// However long the wait, recovery stops at max.
		s.staminaTime -= 100 * Step;
		Assert.Equal(max, s.stamina);
		// AddStamina may go above max, and the cap on recovery does not cut it back.
		s.AddStamina(5);
		Assert.Equal(max + 5, s.stamina);
		s.UseStamina(5);
		Assert.Equal(max, s.stamina);
	}

	[Fact]
	public void UpdateStatusAddsBodySkillsGearAndOptions()
	{
		var s = new PlayerStatus();
		int atk0 = s.atk, def0 = s.def, hp0 = s.hp, cri0 = s.cri, input0 = s.input;
		// The master bodySkill value for a type and level; a level's gain is its row minus the
		// level 0 row.
		Func<string, int, int> row = (t, lv) => M.master.bodySkill.Find(d => d.type == t && d.lv == lv).value;
		s.atkLv = 1;
		s.hpLv = 1;
		s.UpdateStatus();
		int atk1 = atk0 + row("atk", 1) - row("atk", 0);
		Assert.Equal(atk1, s.atk);
		Assert.Equal(hp0 + row("hp", 1) - row("hp", 0), s.hp);

		var w = new BagGear { id = "w1", baseAtk = 20, baseDef = 5, plus = 1 };
		w.addType.Add("cri"); w.addValue.Add(30);
		w.fixType.Add("atk"); w.fixValue.Add(7);
		s.weapon = w;
		// Setting weapon updates the totals at once: its own atk, the fixed atk 7, and the added
		// cri 30 counted into cri.
		Assert.Equal(atk1 + w.atk + 7, s.atk);
		Assert.Equal(def0 + w.def, s.def);
		Assert.Equal(cri0 + 30, s.cri);
		Assert.Equal("w1", s.weaponId());

		var a = new BagGear { id = "a1", baseDef = 40 };
		a.fixType.Add("input"); a.fixValue.Add(32);
		s.armor = a;
		Assert.Equal(def0 + w.def + 40, s.def);
		Assert.Equal(input0 + 32, s.input);
		Assert.True(M.EquipThis(s, "a1"));

		// Taking the weapon off removes its atk and cri and leaves the body skill gain.
		s.weapon = null;
		Assert.Equal(atk1, s.atk);
		Assert.Equal(cri0, s.cri);
		Assert.Equal(string.Empty, s.weaponId());
	}

	[Fact]
	public void SlashDataFromAnAttackAndAStatus()
	{
		var go = new GameObject("slash");
		var sd = go.AddComponent<SlashData>();
		var attack = new Master.ATTACK { id = 5, damage = 200, power = 150, hit = 50, hitNum = 2, interval = 0.5f };
		var st = new CharacterStatus { atk = 100, hit = 900, cri = 50, criD = 150, power = 100, speed = 2000 };
		// attack.damage 200 is kept as is with no just mode and combo 0. At speed 2000 the
		// interval 0.5 becomes 0.25, hit is 900 + 50 = 950, and criD 150 gives a multiplier of
		// 1.5.
		sd.setData(3, attack, st, "", 0);
		Assert.Same(attack, sd.data);
		Assert.Equal(200f, sd.damage, 3);
		Assert.Equal(0.25f, sd.interval, 3);
		Assert.Equal(100, sd.atk);
		Assert.Equal(950, sd.hit);
		Assert.Equal(50, sd.cri);
		Assert.Equal(1.5f, sd.criDamage, 3);
		Assert.Equal(150f, sd.power, 3);
		Assert.Equal(2, sd.restHitNum);
		int id = sd.UniqueAttackIndex();

		// The just mode raises damage but keeps the same unique index; the first argument changes
		// the index, and a longer combo gives more damage.
		sd.setData(3, attack, st, "justA", 0);
		float just = sd.damage;
		Assert.True(just > 200f);
		Assert.Equal(id, sd.UniqueAttackIndex());
		sd.setData(4, attack, st, "", 5);
		float combo5 = sd.damage;
		Assert.True(combo5 > 200f);
		Assert.NotEqual(id, sd.UniqueAttackIndex());
		sd.setData(4, attack, st, "", 20);
		Assert.True(sd.damage > combo5);
		// another attacker's attack 3 is another attack
		sd.setData(3, attack, new CharacterStatus { atk = 100, speed = 1000 }, "", 0);
		Assert.NotEqual(id, sd.UniqueAttackIndex());
		Assert.Equal(0.5f, sd.interval, 3);
		sd.ChangeInterval(1, st);
		Assert.Equal(0.5f, sd.interval, 3);
		UnityEngine.Object.DestroyImmediate(go);
	}

	[Fact]
	public void DiamondPurchaseDeclinedThenApprovedByTheTest()
	{
		SceneTests.Fresh();
		Host.LoadScene("menu");
		Host.Frames(2);
		var menu = GameObject.FindWithTag("GameController").GetComponent<MenuController>();
		Assert.Equal(new[] { "diamond_10", "diamond_45", "diamond_120", "diamond_400", "diamond_1000" },
			Array.ConvertAll(new IAPManager().GetList(), p => p.definition.id));
		int d0 = menu.playerStatus.diamond;

		// Unapproved, the purchase adds nothing.
		menu.OnBuyDiamond("diamond_45");
		Assert.Equal(d0, menu.playerStatus.diamond);

		// The flag is static, so finally clears it again even when OnBuyDiamond throws, leaving
		// later tests with declined purchases.
		StandardPurchasingModule.ApprovePurchasesForTest = true;
		try
		{
			menu.OnBuyDiamond("diamond_45");
		}
		finally
		{
			StandardPurchasingModule.ApprovePurchasesForTest = false;
		}
		Assert.Equal(d0 + 45, menu.playerStatus.diamond);
		Assert.Equal(d0 + 45, M.Load<PlayerStatus>("playerStatus").diamond);
	}
}
