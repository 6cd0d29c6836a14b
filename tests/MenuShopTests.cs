/*
 * Drives the menu scene through its UI the way a player would: gear mixing, action and body
 * skills, the shop, settings, sharing, the debug panel and leaving to the title. Each test gets a
 * fresh save and a menu loaded in the constructor. It then sends the controller's or a row's
 * message, runs one second, and checks both the live objects and what was saved. Sounds are
 * cleared before each step, so an "error" among the played sounds belongs to that step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu from mixing to leaving, played through the menu scene as the example builds it.
public class MenuShopTests {
	MenuController menu;

	public MenuShopTests() {
		SceneTests.Fresh();
		Host.LoadScene("menu");
		Host.Frames(2);
		menu = UnityEngine.Object.FindObjectOfType<MenuController>();
	}

	/// <summary>
	/// Paths are relative to the menu object's transform, and null is returned when nothing is
	/// there.
	/// </summary>
	Transform At(string path) => menu.transform.Find(path);
	string Text(string path) => At(path).GetComponent<Text>().text;
	/// <summary>
	/// First throws when no row under the list matches, which fails the test at once.
	/// </summary>
	T Row<T>(string list, Func<T, bool> f) where T : Component => At("Canvas/" + list).GetComponentsInChildren<T>().First(f);
	/// <summary>
	/// Reloads the saved status on each read, so the asserts see what was written to disk, not just
	/// the live object.
	/// </summary>
	PlayerStatus Saved => M.Load<PlayerStatus>("playerStatus");

	/// <summary>
	/// Runs a full second after the message, so delayed UI and coroutines have finished before the
	/// asserts.
	/// </summary>
	void Send(string method, object arg = null) {
		AudioSource.played.Clear();
		menu.SendMessage(method, arg);
		Host.Seconds(1);
	}

	void Buy(Component row, string method = "OnBuy") {
		AudioSource.played.Clear();
		row.SendMessage(method);
		Host.Seconds(1);
	}

	/// <summary>
	/// The worn weapon is the only candidate for a normal mix. The first DoMix fails on the
	/// starting money, which plays the error sound and keeps both weapons. With cost + 7 it
	/// succeeds and leaves exactly 7.
	/// </summary>
	[Fact]
	public void MixMergesPaysAndKeepsTheWornGearWorn() {
		BagGear worn = menu.playerStatus.weapon;
		string baseId = menu.AddBaseGear(401);
		Send("ChangeMenu", "gear");
		Buy(Row<GearItem>("itemListPanel", g => g.data.id == baseId), "OnDetail");
		Send("StartAdditionSelect", "normalMix");
		BagGear b = menu.bag.weapon.Find(g => g.id == baseId);
		Assert.Equal(new[] { worn }, At("Canvas/itemListPanel/GearList").GetComponent<ScrollList>().data);
		Buy(Row<GearItem>("itemListPanel", g => g.data == worn), "OnSelect");
		BagGear mixed = M.MixGear(b, worn);
		int cost = M.CalcMixCost("normalMix", b, worn);
		Assert.Equal("+" + mixed.plus, Text("CanvasPopup/MixResult/GearDetailMixResult/main/plus"));
		Assert.Equal("- " + cost, Text("CanvasPopup/MixResult/TextCost"));
		Send("DoMix");
		Assert.Contains("error", AudioSource.played);
		Assert.Equal(2, menu.bag.weapon.Count);
		menu.playerStatus.money = cost + 7;
		Send("DoMix");
		Assert.Equal(7, Saved.money);
		// The worn weapon is used up, and the equipped weapon key moves to the mixed base.
		Assert.Equal(new[] { baseId }, M.Load<Bag>("bag").weapon.Select(g => g.id));
		Assert.Equal(mixed.plus, b.plus);
		Assert.Equal(baseId, M.Load<string>("weapon"));

		string look = menu.bag.weapon[0].texture, other = menu.AddBaseGear(402);
		// The texture mix takes gear 402's look. The first try fails and leaves the texture as it
		// was; with 50 diamonds it succeeds, saves weaponName and uses up 402.
		Send("StartAdditionSelect", "texture");
		Buy(Row<GearItem>("itemListPanel", g => g.data.id == other), "OnSelect");
		Send("DoMix");
		Assert.Contains("error", AudioSource.played);
		Send("HideMixResult");
		Assert.False(At("CanvasPopup/MixResult").gameObject.activeSelf);
		Assert.Equal(look, b.texture);
		menu.playerStatus.diamond = 50;
		Buy(Row<GearItem>("itemListPanel", g => g.data.id == other), "OnSelect");
		Send("DoMix");
		// The texture cost is asked with no addition, so it depends on the base alone.
		Assert.Equal(50 - M.CalcMixCost("texture", b, null), Saved.diamond);
		Assert.Equal("sword_03", b.texture);
		Assert.Equal("sword_03", M.Load<string>("weaponName"));
		Assert.Single(menu.bag.weapon);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ActionSkillsAreLearnedAlongKnownAttacksAndPlayed() {
		Send("ChangeMenu", "actionSkill");
		ActionSkillItem five = Row<ActionSkillItem>("ActionSkillPanel", r => r.data.id == 5), six = Row<ActionSkillItem>("ActionSkillPanel", r => r.data.id == 6);
		// Attack 5 is learnable for 100 and shows one history icon for each of its inputs that is
		// not "no".
		Assert.Equal(M.Str("習得可能"), five.buyText.text);
		Assert.Equal("- 100", five.buyCost.text);
		Assert.Equal(menu.attackSkillInputs[5].Count(i => i != "no"), five.inputHistory.childCount);
		Assert.Equal(M.Str("習得不可"), six.buyText.text);
		menu.playerStatus.exp = 1000;
		// Attack 6 is locked, and its button stays disabled even with 1000 exp.
		Assert.False(six.buyButton.interactable);
		Buy(five);
		// The row is looked up again because the list is rebuilt after each purchase. Learning 5
		// for 100 unlocks 6, which costs 200, leaving 1000 - 100 - 200 = 700, and 6 opens attack 7
		// at level 1.
		Buy(Row<ActionSkillItem>("ActionSkillPanel", r => r.data.id == 6));
		Assert.Equal(700, Saved.exp);
		Assert.Contains(7, Saved.attackIdList);
		Assert.Equal(1, Saved.attackLVList[7]);
		// Buying a known attack raises its level and charges getAttackLVupCost(100, 1).
		Buy(Row<ActionSkillItem>("ActionSkillPanel", r => r.data.id == 5));
		Assert.Equal(2, Saved.attackLVList[5]);
		Assert.Equal(700 - M.getAttackLVupCost(100, 1), Saved.exp);
		Assert.Equal((700 - M.getAttackLVupCost(100, 1)).ToString(), Text("Canvas/Exp/ExpText"));

		Row<ActionSkillItem>("ActionSkillPanel", r => r.data.id == 5).SendMessage("OnPlay");
		bool played = false;
		// The attack animation may start a few frames late, so up to 120 frames are checked for it
		// at any point.
		for (int i = 0; i < 120; i++, Host.Frames(1)) played |= menu.character.IsPlaying("anim_attack_2");
		Assert.True(played);
		Host.Seconds(3);
		Assert.True(menu.character.isIdle);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void BodySkillsSpendExpAndRaiseTheStatus() {
		// HP costs 100, so 150 exp buys one level and leaves 50, which is too little for atk,
		// whose level stays 0.
		menu.playerStatus.exp = 150;
		Send("ChangeMenu", "bodySkill");
		BodySkillItem hp = Row<BodySkillItem>("BodySkillPanel", r => r.data == "hp");
		Assert.Equal("LV:0   " + M.Str("hp_s"), hp.skillName.text);
		Assert.Equal("- 100", hp.buyCost.text);
		int before = menu.playerStatus.hp;
		Buy(hp);
		hp = Row<BodySkillItem>("BodySkillPanel", r => r.data == "hp");
		Assert.Equal("LV:1   " + M.Str("hp_s"), hp.skillName.text);
		Assert.Equal("+ 30", hp.status.text);
		Assert.Equal(1, Saved.hpLv);
		Assert.Equal(50, Saved.exp);
		// The status text begins with the new hp, 30 above the old value.
		Assert.StartsWith(before + 30 + "\n", menu.statusText.text);
		Buy(Row<BodySkillItem>("BodySkillPanel", r => r.data == "atk"));
		Assert.Equal(0, Saved.atkLv);
		Assert.Equal("50", Text("Canvas/Exp/ExpText"));
	}

	/// <summary>
	/// Shop rows are found by the name they show.
	/// </summary>
	ShopItem Shop(string name) => Row<ShopItem>("shopPanel", r => r.itemName.text == name);

	[Fact]
	public void ShopSellsForDiamondsAndTheStoreAnswersUnpaid() {
		Send("ChangeMenu", "shop");
		// The store answers the diamond pack unpaid, so nothing is added.
		Buy(Shop("diamond_10"));
		Assert.Contains("error", AudioSource.played);
		Assert.Equal(0, menu.playerStatus.diamond);
		Send("ShowShop", "heart");
		// With no diamonds, hearts fail and stamina stays at 20.
		Buy(Shop(M.Str("heart") + " +10"));
		Assert.Contains("error", AudioSource.played);
		Assert.Equal(20, menu.playerStatus.stamina);
		menu.playerStatus.diamond = 100;
		Send("ShowShop", "heart");
		Buy(Shop(M.Str("heart") + " +10"));
		Assert.Equal(30, Saved.stamina);
		Send("ShowShop", "money");
		Buy(Shop(M.Str("money") + " +500"));
		Assert.Equal(500, Saved.money);
		Send("ShowShop", "gear");
		Func<int> gear = () => menu.bag.weapon.Count + menu.bag.armor.Count + menu.bag.shield.Count + menu.bag.wing.Count;
		int had = gear();
		Buy(Shop(M.Str("gear") + " +1"));
		// The gear bought is counted across all four bag kinds, because its kind is random.
		Assert.Equal(had + 1, M.Load<Bag>("bag").weapon.Count + M.Load<Bag>("bag").armor.Count + M.Load<Bag>("bag").shield.Count + M.Load<Bag>("bag").wing.Count);
		Assert.Single(At("CanvasPopup/buyItemPanel/BuyList").GetComponent<ScrollList>().data);
		Send("HideBuyItemPanel");
		Assert.False(At("CanvasPopup").gameObject.activeSelf);
		// Hearts, money and gear took 15 of the 100 diamonds, and the unit then takes 30 more,
		// leaving 55.
		Assert.Equal(85, Saved.diamond);
		Send("ShowShop", "unit");
		Buy(Shop(M.Str("goblin_face_01_normal")));
		Assert.Equal(55, Saved.diamond);
		Assert.Contains(402, M.Load<Bag>("bag").unit);
		Assert.Equal("goblin_face_01_normal", M.Load<string>("unitName"));
		// An owned unit shows 所持 in place of a price.
		Assert.Equal(M.Str("所持"), Shop(M.Str("goblin_face_01_normal")).price.text);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void SettingsSaveVolumesAndLanguage() {
		List<string> said = new List<string>();
		Action<string> r = said.Add;
		Host.Report += r;
		Send("ChangeMenu", "setting");
		// Setting a slider's value fires onValueChanged, and that saves the volume.
		At("CanvasPopup/settingPanel/BGMSlider").GetComponent<Slider>().value = 0.3f;
		At("CanvasPopup/settingPanel/SESlider").GetComponent<Slider>().value = 0.6f;
		Assert.Equal(0.3f, Sound.BGMVolume);
		Assert.Equal(0.3f, M.Load<float>("bgmVolume"));
		Assert.Equal(0.6f, M.Load<float>("seVolume"));
		Text t = At("Canvas/statusLabel").GetComponent<Text>();
		Send("ChangeLanguage", "jp");
		Assert.Equal("jp", M.Load<string>("lang"));
		Assert.StartsWith("HP\n攻撃\n防御", t.text);
		Assert.Equal("攻撃", M.Str("atk_s"));
		// Help is opened while Japanese is on, so the reported URL carries lan=Japanese.
		Send("ShowHelp", "");
		Send("ChangeLanguage", "en");
		Assert.StartsWith("HP\nATK\nDEF", t.text);
		Send("HideSettingPanel");
		Host.Report -= r;
		Assert.Contains("open url " + M.helpURL + "?lan=Japanese", said);
		Assert.False(At("CanvasPopup").gameObject.activeSelf);
		// The volumes are static, so they are reset to 1 for the tests that follow.
		Sound.BGMVolume = Sound.SEVolume = 1;
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ShareMenuImageWritesTheScreenshotThenShares() {
		List<string> said = new List<string>();
		Action<string> r = said.Add;
		Host.Report += r;
		Send("ShareMenuImage");
		Host.Report -= r;
		string file = Path.Combine(Application.persistentDataPath, M.menuImagePath);
		Assert.True(File.Exists(file));
		// The screenshot is reported before the share, and the shared file is the one written
		// under persistentDataPath.
		Assert.Equal(new[] { "screenshot " + M.menuImagePath, "share " + M.Str("ハッシュタグ") + " " + M.shareURL + "?lan=" + M.language + " " + file }, said);
	}

	[Fact]
	public void DebugPanelAddsValuesAndTestGear() {
		// 5 from AddExp and 1 from AddValue make 6 exp.
		Send("AddExp", 5);
		menu.AddValue("diamond", 7);
		menu.AddValue("money", 9);
		menu.AddValue("exp", 1);
		Assert.Equal(new[] { "6", "9", "7" }, new[] { "Exp", "Money", "Diamond" }.Select(n => Text("Canvas/" + n + "/" + n + "Text")));
		Assert.Equal(new[] { 6, 9, 7 }, new[] { Saved.exp, Saved.money, Saved.diamond });
		At("Canvas/Debug/AddItem/itemType").GetComponent<Text>().text = "def";
		At("Canvas/Debug/AddItem/itemValue").GetComponent<Text>().text = "4";
		// The debug fields set the added stat def 4 on a new shield made from base 1601.
		Send("AddTestItem", 1601);
		BagGear g = M.Load<Bag>("bag").shield.Single();
		Assert.Equal(1601, g.baseId);
		Assert.Equal(new[] { "def" }, g.addType);
		Assert.Equal(new[] { 4 }, g.addValue);
		// Twenty drop checks add no shield.
		for (int i = 0; i < 20; i++) menu.SendMessage("CheckQuestDrop");
		Assert.Single(M.Load<Bag>("bag").shield);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void ChangeLevelTitleGoesBackToTheTitle() {
		Send("ChangeLevel", "title");
		// Two more seconds let the scene change finish before the check.
		Host.Seconds(2);
		Assert.Null(UnityEngine.Object.FindObjectOfType<MenuController>());
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<TitleController>());
		Assert.Empty(Host.Errors);
	}
}
