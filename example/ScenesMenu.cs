/*
 * Builds the menu scene under a root tagged GameController that holds the MenuController, with a
 * main canvas and a popup canvas beneath it. The main canvas carries the status texts and one
 * panel for each list (quests, gear, action skills, combos, body skills, shop). Each list is a
 * ScrollList built by List with its own row prefab. The popup canvas holds the detail, sell, mix,
 * sort, settings and buy panels, and each one is created inactive. A Stage-tagged player built
 * with inMenu set supplies the controller's character.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
	static void Menu() {
		Common();
		GameObject root = Go("Menu", null);
		root.tag = "GameController";
		MenuController mc = root.AddComponent<MenuController>();
		Transform c = Canvas(root.transform), pop = Go("CanvasPopup", root.transform).transform;
		// Each counter gets an object named after it with a label named like StaminaText inside.
		foreach (string n in new[] { "Stamina", "Exp", "Money", "Diamond" }) Label(n + "Text", Go(n, c).transform);
		mc.statusLabel = LangLabel("statusLabel", c, "ステータス項目");
		mc.statusText = Label("statusText", c);
		mc.testText = Label("testText", c);

		List("QuestList", Go("questPanel", c).transform, QuestRow(), false);
		Transform items = Go("itemListPanel", c).transform;
		// The gear-type tabs and the back button are plain Selectables, so each one also gets an
		// Image.
		foreach (string n in new[] { "tab_weapon", "tab_armor", "tab_shield", "tab_wing", "backButton" }) Go(n, items, typeof(Selectable));
		List("GearList", items, Auto(Row<GearItem>("GearItem", 720, 150)), true);
		ActionSkillItem a = Row<ActionSkillItem>("ActionSkillItem", 720, 150);
		a.historyItem = Host.Prefab("historyItem");
		a.historyItem.AddComponent<Image>();
		List("ActionSkillList", Go("ActionSkillPanel", c).transform, Auto(a), true);
		List("ComboList", Go("ComboPanel", c).transform, Auto(Row<ComboItem>("ComboItem", 720, 150)), true);
		// Auto makes buyButton, buyText and buyCost as siblings under the row, so the two labels
		// can only be moved after it runs.
		BodySkillItem b = Auto(Row<BodySkillItem>("BodySkillItem", 720, 150));
		b.buyText.transform.SetParent(b.buyButton.transform, false); // the button's own labels, hidden with it
		b.buyCost.transform.SetParent(b.buyButton.transform, false);
		List("BodySkillList", Go("BodySkillPanel", c).transform, b, true);
		Transform shop = Go("shopPanel", c).transform;
		foreach (string n in new[] { "tab_unit", "tab_heart", "tab_money", "tab_diamond", "tab_gear" }) Go(n, shop, typeof(Selectable));
		List("ShopList", shop, Auto(Row<ShopItem>("ShopItem", 720, 150)), true);
		// The debug AddItem panel sits under an inactive Debug object. Its type and value labels
		// start at atk and 10.
		Transform debug = Go("AddItem", Off(Go("Debug", c)).transform).transform;
		Label("itemType", debug, "atk");
		Label("itemValue", debug, "10");

		Transform detail = Off(Go("DetailItem", pop)).transform;
		Auto(New<GearItem>("GearDetailBase", detail));
		Auto(New<GearItem>("GearDetailAdd", detail));
		Transform menu = Off(Go("DetailMenu", pop)).transform;
		Label("price", Go("SellButton", menu, typeof(Selectable)).transform);
		Transform lb = Go("LockButton", menu, typeof(Selectable)).transform;
		Go("LockedImage", lb, typeof(Image));
		Go("UnlockedImage", lb, typeof(Image));
		Label("Text", lb);
		Label("Text", Go("SellLock", menu).transform);
		Transform mix = Off(Go("MixResult", pop)).transform;
		Auto(New<GearItem>("GearDetailMixResult", mix));
		Go("GoButton", mix, typeof(Selectable));
		Go("coin", mix, typeof(Image));
		Go("diamond", mix, typeof(Image));
		Label("TextCost", mix);
		Off(Go("sortPanel", pop));
		Transform set = Off(Go("settingPanel", pop)).transform;
		Label("backupText", set);
		// The volume methods take no argument, so the slider's new value is dropped here and the
		// controller reads it from the slider.
		New<Slider>("BGMSlider", set).onValueChanged.AddListener(v => mc.ChangeBGMVolume());
		New<Slider>("SESlider", set).onValueChanged.AddListener(v => mc.ChangeSEVolume());
		// The buy list gets its own GearItem row prefab, separate from the gear list's.
		List("BuyList", Off(Go("buyItemPanel", pop)).transform, Auto(Row<GearItem>("GearItem", 720, 150)), true);

		GameObject stage = Go("Stage", null);
		stage.tag = "Stage";
		// Only the player's CharacterImpl is handed to the controller. The SelfController stays on
		// the Stage object.
		mc.character = Player(stage.transform, true).character;
	}

	// One area a page: its three stages, each locked or open with its stamina cost.
	static QuestItem QuestRow() {
		// The row is 900 tall, so the horizontal quest list is 900 tall and each page holds one
		// area.
		QuestItem q = Row<QuestItem>("QuestItem", 720, 900);
		Transform main = Go("main", q.transform).transform;
		q.background = New<Image>("background", main);
		q.stageNumText = Label("stageNumText", main);
		q.stageNumText2 = Label("stageNumText2", main);
		// There are exactly three stage buttons. Each has a lock image and a heart image that
		// holds two labels.
		q.questButton = new Selectable[3];
		for (int i = 0; i < 3; i++) {
			GameObject b = Go("stage" + (i + 1), main, typeof(Selectable));
			q.questButton[i] = b.GetComponent<Selectable>();
			Go("LockImage", b.transform, typeof(Image));
			Transform heart = Go("heart", b.transform, typeof(Image)).transform;
			Label("Text", heart);
			Label("Text2", heart);
		}
		return q;
	}
}
