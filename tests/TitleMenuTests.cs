/*
 * Drives the title and menu scenes through Program.Act command lines such as click, slide, row and
 * swipe. It checks the outcome by reading UI text and active flags at scene paths. Menu loads the
 * menu scene again on each call, so a save changed between two calls is read by the second one.
 * Fresh adds a reset of three M statics to the shared scene reset.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The title and the menu, played through the example's actions on the scenes it builds.
public class TitleMenuTests {
	/// <summary>
	/// These M statics are set here on top of SceneTests.Fresh, so the language, level status and
	/// quest area index of one test do not carry into the next.
	/// </summary>
	static void Fresh() {
		SceneTests.Fresh();
		M.ChangeLanguage("en");
		M.levelStatus = string.Empty;
		M.lastShowQuestAreaIndex = -1;
	}

	/// <summary>
	/// The line is split on spaces with empty parts dropped, and both the parts and the whole line
	/// are passed on. Two frames then let the UI catch up before anything is asserted.
	/// </summary>
	static void Do(string line) {
		Program.Act(line.Split(' ', StringSplitOptions.RemoveEmptyEntries), line);
		Host.Frames(2);
	}

	static MenuController Menu() {
		Host.LoadScene("menu");
		Host.Seconds(1);
		return GameObject.FindWithTag("GameController").GetComponent<MenuController>();
	}

	/// <summary>
	/// Splits only at the first slash. "Menu/Canvas/statusText" becomes GameObject.Find("Menu") and
	/// then transform.Find("Canvas/statusText"). Transform.Find also reaches inactive children, so
	/// panels that are hidden can be checked, as long as the root object is active.
	/// </summary>
	static Transform At(string path) {
		string[] p = path.Split('/', 2);
		return GameObject.Find(p[0]).transform.Find(p[1]);
	}

	static string Txt(string path) => At(path).GetComponent<Text>().text;

	static string Stat(int line) => Txt("Menu/Canvas/statusText").Split('\n')[line];

	/// <summary>
	/// Reads the item name of row k by default; quest rows pass main/stageNumText instead.
	/// </summary>
	static string Row(string list, int k, string child = "main/itemName") => Program.Row(list, k).transform.Find(child).GetComponent<Text>().text;

	// the gear of the rows that show the worn mark
	static BagGear[] Marked() => At("Menu/Canvas/itemListPanel/GearList").GetComponentsInChildren<GearItem>().Where(g => g.data != null && g.equipMark.activeInHierarchy).Select(g => g.data).ToArray();

	[Fact]
	public void TitleAppliesTheSavedLanguageShowsTheDownNumErrorAndFadesToTheMenu() {
		Fresh();
		M.Save("lang", "jp");
		M.levelStatus = "downNumError";
		Host.LoadScene("title");
		Host.Seconds(1);
		Assert.False(Host.QuitRequested);
		Assert.Equal(SystemLanguage.Japanese, M.language);
		Assert.Equal("このデータは他の端末で復元されました", Txt("Canvas/errorText"));
		// The menu does not exist right after the click; it appears within 3 s, and levelStatus is
		// cleared by then.
		Do("click /Title ChangeLevel");
		Assert.Null(GameObject.Find("Menu"));
		Host.Seconds(3);
		Assert.NotNull(GameObject.Find("Menu"));
		Assert.Equal(string.Empty, M.levelStatus);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void FirstLaunchMakesANewSaveWearingTheFirstGearAndShowsTheQuests() {
		Fresh();
		MenuController mc = Menu();
		PlayerStatus ps = M.Load<PlayerStatus>("playerStatus");
		Bag bag = M.Load<Bag>("bag");
		// A new save starts with attacks 1 to 4, each at level 1.
		Assert.Equal(new[] { 1, 2, 3, 4 }, ps.attackIdList);
		Assert.All(ps.attackIdList, id => Assert.Equal(1, ps.attackLVList[id]));
		Assert.Equal(400, bag.weapon.Single().baseId);
		Assert.Equal(3601, bag.armor.Single().baseId);
		Assert.Equal(new[] { 401 }, bag.unit);
		Assert.Equal(bag.weapon[0].id, M.Load<string>("weapon"));
		Assert.Equal(bag.armor[0].id, M.Load<string>("armor"));
		Assert.Equal(bag.weapon[0].id, mc.playerStatus.weaponId());
		Assert.Equal("leather-a_armor_01_0", mc.character.armor);
		Assert.Equal("human-male_face_01_normal", M.Load<string>("unitName"));
		Assert.Equal("unit-human-male-human-male_face_00_normal", mc.character.GetComponentsInChildren<SpriteRenderer>(true).First(r => r.name == "head").sprite.name);
		Assert.Equal("", M.Load<string>("shield") + M.Load<string>("wing") + mc.playerStatus.shieldId() + mc.playerStatus.wingId());
		Assert.Empty(M.LoadArray<int>("clearedQuest"));
		Assert.Equal(M.GetDeviceID(), M.Load<string>("Key"));
		Assert.Equal(0, M.Load<int>("downNum"));
		Assert.Equal((30 + 12) + "", Stat(1));
		Assert.Equal((10 + 5) + "", Stat(2));
		Assert.True(At("Menu/Canvas/questPanel").gameObject.activeSelf);
		Assert.Equal("1", Row("Menu/Canvas/questPanel/QuestList", 0, "main/stageNumText"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void LaterLaunchLoadsTheSaveWearsItAgainRestoresVolumesAndShowsTheGear() {
		Fresh();
		string weapon = Menu().playerStatus.weaponId();
		Do("click /Menu ChangeMenu setting");
		// The volumes are set through the setting sliders. The Sound statics are then set to 1, so
		// the reloaded menu has to bring back 0.3 and 0.6 from the save.
		Do("slide BGMSlider 0.3");
		Do("slide SESlider 0.6");
		M.Save("clearedQuest", new[] { 101 });
		M.Save("unitName", "goblin_face_01_normal");
		Sound.BGMVolume = Sound.SEVolume = 1;
		MenuController mc = Menu();
		Assert.Equal(0.3f, Sound.BGMVolume);
		Assert.Equal(0.6f, Sound.SEVolume);
		Assert.Single(mc.bag.weapon);
		Assert.Equal(weapon, mc.playerStatus.weaponId());
		Assert.Equal(mc.bag.armor[0].id, mc.playerStatus.armorId());
		Assert.Equal("leather-a_armor_01_0", mc.character.armor);
		Assert.Equal("goblin", mc.character.unit);
		Assert.Equal("42", Stat(1));
		// On this later launch the quest panel stays closed, unlike on first launch.
		Assert.False(At("Menu/Canvas/questPanel").gameObject.activeSelf);
		Assert.Equal("sword_01", Row("Menu/Canvas/itemListPanel/GearList", 0));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void StatusShowsStatsStaminaTickingUpToTheCapExpMoneyAndDiamonds() {
		Fresh();
		Menu();
		PlayerStatus ps = M.Load<PlayerStatus>("playerStatus");
		ps.hpLv = 1;
		ps.exp = 123;
		ps.money = 456;
		ps.diamond = 7;
		ps.baseStamina = 5;
		ps.staminaTime = DateTime.UtcNow.Ticks - 100 * TimeSpan.TicksPerSecond;
		M.Save("playerStatus", ps);
		MenuController mc = Menu();
		Assert.Equal(new[] { "330", "42", "15", "100", "5%", "150%", "90%", "100%" }, Txt("Menu/Canvas/statusText").Split('\n'));
		Assert.Equal("123 456 7", Txt("Menu/Canvas/Exp/ExpText") + " " + Txt("Menu/Canvas/Money/MoneyText") + " " + Txt("Menu/Canvas/Diamond/DiamondText"));
		Assert.Matches("^5  3:[0-2]\\d$", Txt("Menu/Canvas/Stamina/StaminaText"));
		mc.playerStatus.staminaTime -= 300 * TimeSpan.TicksPerSecond;
		Host.Frames(1);
		Assert.Matches("^6  3:[0-2]\\d$", Txt("Menu/Canvas/Stamina/StaminaText"));
		mc.playerStatus.staminaTime -= 3000 * 300 * TimeSpan.TicksPerSecond;
		Host.Frames(1);
		Assert.Equal("20", Txt("Menu/Canvas/Stamina/StaminaText"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void QuestsShowOpenAreasPageAndStartAStageOnlyWithEnoughStamina() {
		Fresh();
		Menu();
		PlayerStatus ps = M.Load<PlayerStatus>("playerStatus");
		// This leaves 3 stamina. The quest on the second area's first stage shows a heart of 4 and
		// is greyed and not interactable, so selecting it loads no quest. Quest 101 on the first
		// area starts and leaves stamina at 0.
		ps.UseStamina(M.maxStamina - 3);
		M.Save("playerStatus", ps);
		M.Save("clearedQuest", new[] { 101, 102, 103 });
		Menu();
		string list = "Menu/Canvas/questPanel/QuestList";
		Do("click /Menu ChangeMenu quest");
		Host.Seconds(1);
		// With 101 to 103 cleared, the quest list opens on the second area.
		Assert.Equal("2", Row(list, 0, "main/stageNumText"));
		Transform stage = Program.Row(list, 0).transform.Find("main/stage1");
		Assert.Equal("4", stage.Find("heart/Text").GetComponent<Text>().text);
		Assert.Equal(new Color(0.6f, 0.6f, 0.6f), stage.Find("heart").GetComponent<Image>().color);
		Assert.False(stage.GetComponent<Selectable>().interactable);
		Assert.True(stage.parent.Find("stage2/LockImage").gameObject.activeSelf);
		Assert.False(At("Menu/Canvas/questPanel/next").gameObject.activeSelf);
		Do("row " + list + " 0 OnSelectQuest 0");
		Host.Seconds(2);
		Assert.Null(GameObject.Find("Quest"));
		Do("click " + list + " SnapToPrevious");
		Host.Seconds(1);
		Assert.Equal("1", Row(list, 0, "main/stageNumText"));
		Assert.True(At("Menu/Canvas/questPanel/next").gameObject.activeSelf);
		Assert.False(At("Menu/Canvas/questPanel/prev").gameObject.activeSelf);
		Do("click " + list + " SnapToNext");
		Host.Seconds(1);
		Assert.Equal("2", Row(list, 0, "main/stageNumText"));
		// A swipe of -0.6 moves back one page, the same as SnapToPrevious.
		Do("swipe " + list + " -0.6");
		Host.Seconds(1);
		Assert.Equal("1", Row(list, 0, "main/stageNumText"));
		Assert.Equal(Color.white, Program.Row(list, 0).transform.Find("main/stage1/heart").GetComponent<Image>().color);
		Do("row " + list + " 0 OnSelectQuest 0");
		Host.Seconds(2);
		Assert.NotNull(GameObject.Find("Quest"));
		Assert.Equal(101, M.currentQuestID);
		Assert.Equal(0, M.Load<PlayerStatus>("playerStatus").stamina);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void GearTabsSortAndWearingIsShownAndSaved() {
		Fresh();
		MenuController mc = Menu();
		string list = "Menu/Canvas/itemListPanel/GearList";
		foreach (int id in new[] { 404, 1601, 3602 }) Do("click /Menu AddTestItem " + id);
		Do("click /Menu ChangeMenu gear");
		Do("click /Menu OpenSortMenu");
		Assert.True(At("Menu/CanvasPopup/sortPanel").gameObject.activeSelf);
		// down: the larger value first, equal values by id ascending (only atk and baseId differ here)
		foreach (string t in new[] { "atk", "def", "new", "baseId", "plus" }) {
			bool big = t == "atk" || t == "baseId";
			Do("click /Menu SortItemsDown " + t);
			// Row(...)[^1] is the last digit of the item name. Putting t in front of both sides
			// makes a failing assert name the sort key.
			Assert.Equal(t + (big ? 5 : 1), t + Row(list, 0)[^1]);
			Do("click /Menu SortItemsUp " + t);
			Assert.Equal(t + (big ? 1 : 5), t + Row(list, 0)[^1]);
		}
		Host.Seconds(1);
		Assert.False(At("Menu/CanvasPopup/sortPanel").gameObject.activeSelf);
		Assert.Equal(new[] { mc.playerStatus.weapon }, Marked());
		Do("row " + list + " 0 OnSelect");
		Assert.Equal("120", Stat(1));
		Assert.Equal(new[] { mc.playerStatus.weapon }, Marked());
		Assert.Equal(mc.bag.weapon.Find(g => g.baseId == 404).id, M.Load<string>("weapon"));
		Do("click /Menu ShowItems armor");
		Do("row " + list + " 0 OnSelect");
		Assert.Equal("leather-a_armor_02_1", mc.character.armor);
		Assert.Equal("leather-a_armor_02_1", M.Load<string>("armorName"));
		Assert.Equal("20", Stat(2));
		Do("click /Menu ShowItems wing");
		Assert.Equal("empty", Row(list, 0));
		Do("click /Menu ShowItems shield");
		Assert.Equal("empty", Row(list, 0));
		Do("row " + list + " 1 OnSelect");
		Assert.Equal("23", Stat(2));
		Assert.Equal(mc.bag.shield[0].id, M.Load<string>("shield"));
		Assert.Equal(new[] { mc.bag.shield[0] }, Marked());
		Do("row " + list + " 0 OnSelect");
		Assert.Equal("20", Stat(2));
		Assert.Equal("", M.Load<string>("shield"));
		Assert.Equal("", mc.playerStatus.shieldId());
		// with the empty shield in the list: it stays first, the shields by their defence
		foreach (int id in new[] { 1603, 1602 }) Do("click /Menu AddTestItem " + id);
		Do("click /Menu ShowItems shield");
		Do("click /Menu SortItemsDown def");
		Assert.Equal(new[] { "empty", "shield_03", "shield_02", "shield_01" }, Enumerable.Range(0, 4).Select(k => Row(list, k)));
		Do("click /Menu SortItemsUp def");
		Assert.Equal(new[] { "empty", "shield_01", "shield_02", "shield_03" }, Enumerable.Range(0, 4).Select(k => Row(list, k)));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void GearDetailLocksSellsAndGuardsWornOrLockedGear() {
		Fresh();
		MenuController mc = Menu();
		string list = "Menu/Canvas/itemListPanel/GearList", menu = "Menu/CanvasPopup/DetailMenu/";
		Do("click /Menu AddTestItem 404");
		Do("click /Menu ChangeMenu gear");
		Do("click /Menu SortItemsDown atk");
		BagGear gear = mc.bag.weapon.Find(g => g.baseId == 404);
		// The price is read before the sale. On a fresh save both the money text and the saved
		// money then equal this price.
		int price = M.CalcSellPrice(gear);
		Do("row " + list + " 0 OnDetail");
		Host.Seconds(1);
		Assert.True(At("Menu/CanvasPopup/DetailItem").gameObject.activeInHierarchy);
		Assert.Equal("sword_05", Txt("Menu/CanvasPopup/DetailItem/GearDetailBase/main/itemName"));
		Assert.Equal(price + "", Txt(menu + "SellButton/price"));
		Assert.False(At(menu + "SellLock").gameObject.activeSelf);
		Do("click /Menu ToggleLock");
		// ToggleLock writes the bag at once, so the lock can be read from a fresh load.
		Assert.True(M.Load<Bag>("bag").weapon.Find(g => g.id == gear.id).locked);
		Assert.Equal("Unlock", Txt(menu + "LockButton/Text"));
		Assert.Equal("Locked", Txt(menu + "SellLock/Text"));
		Do("click /Menu ToggleLock");
		Assert.False(M.Load<Bag>("bag").weapon.Find(g => g.id == gear.id).locked);
		Assert.False(At(menu + "SellLock").gameObject.activeSelf);
		Do("click /Menu SellItem");
		Host.Seconds(1);
		Assert.Equal(price + "", Txt("Menu/Canvas/Money/MoneyText"));
		Assert.Equal(price, M.Load<PlayerStatus>("playerStatus").money);
		Assert.DoesNotContain(M.Load<Bag>("bag").weapon, g => g.id == gear.id);
		Assert.False(At("Menu/CanvasPopup").gameObject.activeSelf);
		// After the sale the popup closes and row 0 is sword_01, the worn weapon, so its detail
		// reads Equipped.
		Assert.Equal("sword_01", Row(list, 0));
		Do("row " + list + " 0 OnDetail");
		Assert.Equal("Equipped", Txt(menu + "SellLock/Text"));
		Do("click /Menu ShowBaseDetail");
		// In the base detail view the sell price reads 0.
		Assert.Equal("0", Txt(menu + "SellButton/price"));
		Host.Seconds(1);
		Do("click /Menu HideDetail");
		Host.Seconds(1);
		Assert.False(At("Menu/CanvasPopup").gameObject.activeSelf);
		Assert.True(At("Menu/Canvas/itemListPanel").gameObject.activeSelf);
		Assert.Empty(Host.Errors);
	}
}
