/*
 * Checks the master-data rules on the M class: gear drop rates and drop picks, making gear from
 * base ids, mixing two gear, sell price and mix cost, translated text and skill costs. Random is
 * seeded where results are random, and the drop pick is also checked by counting many draws
 * against its weights. Gear builds a BagGear from plain arrays and Quest copies a master quest
 * with its own drop rate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MasterDataTests {
	/// <summary>
	/// ToList gives the gear its own lists, so a test can cut them without touching the arrays.
	/// </summary>
	static BagGear Gear(int baseId, float plus, string[] add, int[] addV, string[] fix, int[] fixV) {
		return new BagGear { baseId = baseId, plus = plus, addType = add.ToList(), addValue = addV.ToList(), fixType = fix.ToList(), fixValue = fixV.ToList() };
	}

	static Master.QUEST Quest(int id, int dropRate) {
		var q = M.master.quest.Find(x => x.id == id);
		// Enemy, boss and drop ranks come from the master quest; only dropRate is the caller's.
		return new Master.QUEST { id = id, enemy = q.enemy, boss = q.boss, dropRank = q.dropRank, dropRate = dropRate };
	}

	[Fact]
	public void GearDropFollowsQuestEnemiesAndDropRanks() {
		Random.InitState(1);
		// The second argument is the drop rank: with 1 first, ranks 1, 2, 4 and 6 give 100, 50, 8
		// and 0.
		Assert.Equal(100, M.DropRateFromDropRank(1, 1));
		Assert.Equal(10, M.DropRateFromDropRank(3, 1));
		Assert.Equal(50, M.DropRateFromDropRank(1, 2));
		Assert.Equal(8, M.DropRateFromDropRank(1, 4));
		Assert.Equal(0, M.DropRateFromDropRank(1, 6));
		// A rate of 0 never drops, and at 100 quest 101 always drops 400 or 1601.
		for (int i = 0; i < 200; i++) Assert.Equal(0, M.CalcGearDrop(Quest(101, 0)));
		for (int i = 0; i < 200; i++) Assert.Contains(M.CalcGearDrop(Quest(101, 100)), new[] { 400, 1601 });
		// no enemy wearing gear: nothing drops
		Assert.Equal(0, M.CalcGearDrop(new Master.QUEST { enemy = new int[4], dropRate = 100 }));
		// quest 103: enemies 1, 2 and boss 5 wear ranks 1 (400, 1601, 5601), 2 (3602), 4 (403, 3604), 5 (404): weights 100, 50, 8, 3
		var byRank = new Dictionary<int, int>();
		// The rank weights sum to 161, so 1610 draws expect 1000, 500, 80 and 30 for ranks 1, 2, 4
		// and 5, and the ranges below bracket those counts.
		for (int i = 0; i < 1610; i++) {
			int id = M.CalcGearDrop(Quest(103, 100));
			Assert.Contains(id, new[] { 400, 1601, 5601, 3602, 403, 3604, 404 });
			int rank = M.master.gear.Find(g => g.id == id).dropRank;
			byRank[rank] = byRank.GetValueOrDefault(rank) + 1;
		}
		Assert.Equal(new[] { 1, 2, 4, 5 }, byRank.Keys.OrderBy(k => k));
		Assert.InRange(byRank[1], 900, 1100);
		Assert.InRange(byRank[2], 420, 580);
		Assert.InRange(byRank[4], 45, 120);
		Assert.InRange(byRank[5], 10, 55);
	}

	[Fact]
	public void MakeGearFirstAndBase() {
		Random.InitState(2);
		// Base id 0 gives no gear.
		Assert.Null(M.MakeGear(0));
		for (int i = 0; i < 20; i++) {
			var first = M.MakeGear(400, true, true);
			// The first weapon has fixed stats and exactly one fixed input bonus, between 32 and
			// 40 in steps of 4.
			Assert.Equal(new object[] { 400, 12, 0, 0.3f, "sword_01" }, new object[] { first.baseId, first.baseAtk, first.baseDef, first.plus, first.texture });
			Assert.Empty(first.addType);
			Assert.Equal(new[] { "input" }, first.fixType);
			Assert.True(first.fixValue[0] % 4 == 0 && first.fixValue[0] >= 32 && first.fixValue[0] <= 40, "input 8..10 x4");
			var armor = M.MakeGear(3602, true);
			Assert.Equal(new object[] { 0, 10, "leather-a_armor_02_1" }, new object[] { armor.baseAtk, armor.baseDef, armor.texture });
			Assert.Empty(armor.addType);
			// A base 404 weapon's atk is random between 80 and 100.
			Assert.InRange(M.MakeGear(404).baseAtk, 80, 100);
		}
	}

	[Fact]
	public void MixGearBlendsInsertsAndCapsFixed() {
		var b = Gear(400, 1, new[] { "atk", "cri" }, new[] { 10, 20 }, new[] { "hp", "atk", "def" }, new[] { 1, 2, 3 });
		var a = Gear(401, 2, new[] { "speed", "cri", "hp" }, new[] { 20, 10, 10 }, new[] { "input" }, new[] { 9 });
		// plus adds up, 1 + 2 = 3. Added stats keep the base's order, and the addition's new types
		// are inserted around them: hp, atk, cri, speed with values 7, 9, 25 and 14.
		var r = M.MixGear(b, a);
		Assert.Equal(3f, r.plus);
		Assert.Equal(new[] { "hp", "atk", "cri", "speed" }, r.addType);
		Assert.Equal(new[] { 7, 9, 25, 14 }, r.addValue);
		// With three fixed stats on the base, the addition's input is not taken.
		Assert.Equal(new[] { "hp", "atk", "def" }, r.fixType);
		// The base's own lists stay unchanged after a mix.
		Assert.Equal(2, b.addType.Count);
		b.fixType.RemoveRange(1, 2);
		b.fixValue.RemoveRange(1, 2);
		// With the base cut to one fixed stat, the addition's input 9 follows hp 1.
		r = M.MixGear(b, a);
		Assert.Equal(new[] { "hp", "input" }, r.fixType);
		Assert.Equal(new[] { 1, 9 }, r.fixValue);
	}

	[Fact]
	public void SellPriceAndMixCost() {
		var g = Gear(401, 1, new[] { "atk" }, new[] { 5 }, new[] { "hp", "def" }, new[] { 1, 1 });
		// One added and two fixed stats raise the price of gear 401 at plus 1 from 180 to 540.
		Assert.Equal(540, M.CalcSellPrice(g));
		Assert.Equal(180, M.CalcSellPrice(Gear(401, 1, new string[0], new int[0], new string[0], new int[0])));
		var add = Gear(3601, 2, new string[0], new int[0], new string[0], new int[0]);
		Assert.Equal(309, M.CalcMixCost("normalMix", g, add));
		// A texture mix costs 15 for gear 401 and 20 for gear 404, and a mix type not known costs
		// 0.
		Assert.Equal(15, M.CalcMixCost("texture", g, add));
		Assert.Equal(20, M.CalcMixCost("texture", Gear(404, 0, new string[0], new int[0], new string[0], new int[0]), add));
		Assert.Equal(0, M.CalcMixCost("other", g, add));
	}

	[Fact]
	public void StrTranslatesAndFallsBack() {
		// The language is shared state, so finally switches back to English for the check after
		// the block and for other tests.
		try {
			M.ChangeLanguage("en");
			Assert.Equal("HP", M.Str("hp_s"));
			// Each {key} inside a text is replaced by its translation.
			Assert.Equal("HP / ATK!", M.Str("{hp_s} / {atk_s}!"));
			Assert.Equal("Slash", M.Str("斬り"));
			// A text with no entry comes back unchanged.
			Assert.Equal("no such text", M.Str("no such text"));
			Assert.Equal("HP 250", M.StatusValue("hp", 250));
			// hit 905 shows as 90.5 and input 150 as 1.5 s.
			Assert.Equal("Hit 90.5", M.StatusValue("hit", 905));
			Assert.Equal("Input time 1.5s", M.StatusValue("input", 150));
			M.ChangeLanguage("de");
			Assert.Equal("Level up", M.Str("レベルアップ"));
			M.ChangeLanguage("jp");
			Assert.Equal("防御+1", M.Str("{def_s}+1"));
			Assert.Equal("攻撃 12", M.StatusValue("atk", 12));
			Assert.Equal("no such text", M.Str("no such text"));
		} finally {
			M.ChangeLanguage("en");
		}
		Assert.Equal("Locked", M.Str("保護中"));
	}

	[Fact]
	public void SkillDamageAndLevelUpCost() {
		// Attack 6 opens attack 7; its damage is 130 at level 1 and 143 at level 3, and its
		// level-up cost is 200 at levels 0 and 20 but 110 at level 2.
		var a6 = M.master.attack.Find(a => a.id == 6);
		Assert.Equal(7, a6.getToo);
		Assert.Equal(130, M.getSkillDamage(a6.damage, 1));
		Assert.Equal(143, M.getSkillDamage(a6.damage, 3));
		Assert.Equal(200, M.getAttackLVupCost(a6.exp, 0));
		Assert.Equal(110, M.getAttackLVupCost(a6.exp, 2));
		Assert.Equal(200, M.getAttackLVupCost(a6.exp, 20));
		// The four starting attacks have no exp cost.
		Assert.All(M.master.attack.Where(a => a.id >= 1 && a.id <= 4), a => Assert.Equal(0, a.exp));
	}
}
