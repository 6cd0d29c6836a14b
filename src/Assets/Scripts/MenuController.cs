/*
 * Runs the home menu scene. Awake finds every panel and scroll list under the root, loads or
 * creates the PlayerStatus and Bag through M, and puts the saved gear and unit back on the
 * character. UI handlers then switch panels, fill ScrollList.data for quests, gear, skills and
 * shop, and change playerStatus and bag, calling M.Save and ShowStatus after each change. Several
 * popups share canvasPopup, so closing one hides the canvas only when no other popup is open,
 * usually after a 0.5 to 0.6 s iTween shrink. Mixing runs in this order: ShowDetail sets the base,
 * StartAdditionSelect picks the mode, SelectGear fills the addition and shows a preview, and DoMix
 * commits it.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{

	/// <summary>
	/// Gets the loaded PlayerStatus in Awake and texture updates from SetGear, SetUnit and
	/// RemoveGear; its parent SelfController also replays skill inputs.
	/// </summary>
	public CharacterImpl character;
	/// <summary>
	/// Assigned once in Awake, either loaded from the 'bag' entry or built fresh; listing, mixing,
	/// selling and shop purchases all edit the gear lists held here.
	/// </summary>
	public Bag bag
	{
		get;
		private set;
	}
	/// <summary>
	/// The in-memory status that purchases and equips edit; handlers call M.Save("playerStatus",
	/// ...) after changing it.
	/// </summary>
	public PlayerStatus playerStatus
	{
		get;
		private set;
	}

	/// <summary>
	/// Each list is fetched in Awake, and a panel's rows are set by assigning its .data.
	/// </summary>
	ScrollList itemList;
	ScrollList buyItemList;
	ScrollList questList;
	ScrollList actionSkillList;
	ScrollList comboList;
	ScrollList bodySkillList;
	ScrollList shopList;
	public Text testText;
	public Text statusLabel;
	public Text statusText;
	Text backupText;

	IAPManager iap;

	Text StaminaText, ExpText, MoneyText, DiamondText;
	GameObject itemListPanel,
		questPanel,
		canvasPopup,
		detailItem, detailMenu, gearDetailBase, gearDetailAdd, mixResult, gearDetailMixResult,
		sortPanel,
		settingPanel,
		buyItemPanel,
		tab_weapon, tab_armor, tab_shield, tab_wing, tab_back;
	GameObject actionSkillPanel, comboPanel, bodySkillPanel;
	GameObject shopPanel, tab_unit, tab_heart, tab_money, tab_diamond, tab_gear;

	/// <summary>
	/// Tab last shown in the gear list; HideDetail and StartAdditionSelect reopen this type, and
	/// CheckItemTabColor highlights it.
	/// </summary>
	string currentItemListType = "weapon";
	/// <summary>
	/// Empty means tapping a gear equips it; the string set by StartAdditionSelect makes SelectGear
	/// fill the mix slot instead. HideDetail and ChangeMenu("gear") reset it.
	/// </summary>
	string gearListMode = string.Empty;
	/// <summary>
	/// The mode passed to StartAdditionSelect; "normalMix" and "texture" choose the currency and
	/// result in ShowMixResult and DoMix.
	/// </summary>
	string mixMode = string.Empty;
	/// <summary>
	/// Filled by AddGettableAttack with attack ids reached while every earlier step on the path was
	/// already learned.
	/// </summary>
	public List<int> gettableAttackSkills = new List<int>();
	/// <summary>
	/// Shortest input sequence found per attack id; PlayActionSkill replays it.
	/// </summary>
	public Dictionary<int, string[]> attackSkillInputs = new Dictionary<int, string[]>();
	List<int> searchedComboIds = new List<int>();
	bool backupped = false;
	/// <summary>
	/// Remembered shop tab: ShowShop("") reuses it so a purchase refreshes the same tab, and
	/// "diamond" is used when none was chosen yet.
	/// </summary>
	string shopMode = string.Empty;
	/// <summary>
	/// Set by StartQuest and not cleared in this class, so a second tap before the scene changes is
	/// ignored.
	/// </summary>
	bool processing = false;
	/// <summary>
	/// Last direction from SortItemsDown/Up (1 or -1), reapplied whenever ShowItems rebuilds the
	/// list; at its starting 0 only the baseId grouping in SortItems has any effect.
	/// </summary>
	int currentSortDir = 0;
	string currentSortType = "atk";
	public int checkedQuestId = 1;

	/// <summary>
	/// Must finish before Start, Update and ShowStatus run, since it fills every UI field and
	/// playerStatus that they read.
	/// </summary>
	void Awake()
	{
		// Application.genuine is Unity's flag for a build that was changed after it was built.
		if (!Application.genuine)
		{
			Application.Quit();
		}

		// These are fixed hierarchy paths: a renamed object makes Find return null and the
		// .gameObject access throw, so scene renames must be made here too.
		StaminaText = transform.root.Find("Canvas/Stamina/StaminaText").gameObject.GetComponent<Text>();
		ExpText = transform.root.Find("Canvas/Exp/ExpText").gameObject.GetComponent<Text>();
		MoneyText = transform.root.Find("Canvas/Money/MoneyText").gameObject.GetComponent<Text>();
		DiamondText = transform.root.Find("Canvas/Diamond/DiamondText").gameObject.GetComponent<Text>();
		itemListPanel = transform.root.Find("Canvas/itemListPanel").gameObject;
		questPanel = transform.root.Find("Canvas/questPanel").gameObject;
		canvasPopup = transform.root.Find("CanvasPopup").gameObject;
		detailItem = transform.root.Find("CanvasPopup/DetailItem").gameObject;
		detailMenu = transform.root.Find("CanvasPopup/DetailMenu").gameObject;
		gearDetailBase = transform.root.Find("CanvasPopup/DetailItem/GearDetailBase").gameObject;
		gearDetailAdd = transform.root.Find("CanvasPopup/DetailItem/GearDetailAdd").gameObject;
		mixResult = transform.root.Find("CanvasPopup/MixResult").gameObject;
		gearDetailMixResult = mixResult.transform.Find("GearDetailMixResult").gameObject;
		actionSkillPanel = transform.root.Find("Canvas/ActionSkillPanel").gameObject;
		comboPanel = transform.root.Find("Canvas/ComboPanel").gameObject;
		bodySkillPanel = transform.root.Find("Canvas/BodySkillPanel").gameObject;
		shopPanel = transform.root.Find("Canvas/shopPanel").gameObject;
		sortPanel = transform.root.Find("CanvasPopup/sortPanel").gameObject;
		settingPanel = transform.root.Find("CanvasPopup/settingPanel").gameObject;
		buyItemPanel = transform.root.Find("CanvasPopup/buyItemPanel").gameObject;
		tab_weapon = itemListPanel.transform.Find("tab_weapon").gameObject;
		tab_armor = itemListPanel.transform.Find("tab_armor").gameObject;
		tab_shield = itemListPanel.transform.Find("tab_shield").gameObject;
		tab_wing = itemListPanel.transform.Find("tab_wing").gameObject;
		tab_back = itemListPanel.transform.Find("backButton").gameObject;
		tab_unit = shopPanel.transform.Find("tab_unit").gameObject;
		tab_heart = shopPanel.transform.Find("tab_heart").gameObject;
		tab_money = shopPanel.transform.Find("tab_money").gameObject;
		tab_diamond = shopPanel.transform.Find("tab_diamond").gameObject;
		tab_gear = shopPanel.transform.Find("tab_gear").gameObject;
		backupText = settingPanel.transform.Find("backupText").gameObject.GetComponent<Text>();

		// Each panel is switched on briefly because GetComponentInChildren without includeInactive
		// skips inactive objects; it is switched off again so the menu starts with no panel open.
		questPanel.SetActive(true);
		questList = questPanel.GetComponentInChildren<ScrollList>();
		questPanel.SetActive(false);
		itemListPanel.SetActive(true);
		itemList = itemListPanel.GetComponentInChildren<ScrollList>();
		itemListPanel.SetActive(false);
		buyItemPanel.SetActive(true);
		buyItemList = buyItemPanel.GetComponentInChildren<ScrollList>();
		buyItemPanel.SetActive(false);
		bodySkillPanel.SetActive(true);
		bodySkillList = bodySkillPanel.GetComponentInChildren<ScrollList>();
		bodySkillPanel.SetActive(false);
		actionSkillPanel.SetActive(true);
		actionSkillList = actionSkillPanel.GetComponentInChildren<ScrollList>();
		actionSkillPanel.SetActive(false);
		comboPanel.SetActive(true);
		comboList = comboPanel.GetComponentInChildren<ScrollList>();
		comboPanel.SetActive(false);
		shopPanel.SetActive(true);
		shopList = shopPanel.GetComponentInChildren<ScrollList>();
		shopPanel.SetActive(false);

		character.GetComponentInParent<SelfController>().inMenu = true;

		iap = new IAPManager();

		// A missing status entry gives a default PlayerStatus; the bag entry below chooses between
		// the returning-player path and the new-game path.
		if (M.Exists("playerStatus"))
		{
			playerStatus = M.Load<PlayerStatus>("playerStatus");
		}
		else
		{
			playerStatus = new PlayerStatus();
		}

		if (M.Exists("bag"))
		{
			// A saved bag is used only when the 'Key' entry matches M.GetDeviceID(), which the
			// new-game branch writes.
			if (M.Load<string>("Key") != M.GetDeviceID())
			{
				Application.Quit();
			}

			// Runs alongside the rest of Awake and may switch to the title scene once the web
			// reply arrives.
			StartCoroutine(CheckDownNum());

			bag = M.Load<Bag>("bag");

			//装備品をつける
			if (M.Exists("unitName"))
			{
				// With save false each slot is re-equipped from its stored id without writing it
				// back; a slot saved as an empty string goes to SetGear's RemoveGear path.
				SetUnit(M.Load<string>("unitName"));
			}

			if (M.Exists("weapon"))
			{
				SetGear("weapon", M.Load<string>("weapon"), false);
			}
			if (M.Exists("shield"))
			{
				SetGear("shield", M.Load<string>("shield"), false);
			}
			if (M.Exists("armor"))
			{
				SetGear("armor", M.Load<string>("armor"), false);
			}
			if (M.Exists("wing"))
			{
				SetGear("wing", M.Load<string>("wing"), false);
			}
		}
		else
		{
			// New game: grants attacks 1 to 4 at level 1, equips the starter weapon and armor,
			// owns unit 401, and writes the entries that Start and the other branch read.
			bag = (Bag)ScriptableObject.CreateInstance("Bag");

			//最初のスキル
			playerStatus.attackIdList.AddRange(new int[] { 1, 2, 3, 4 });
			playerStatus.attackLVList.Add(1, 1);
			playerStatus.attackLVList.Add(2, 1);
			playerStatus.attackLVList.Add(3, 1);
			playerStatus.attackLVList.Add(4, 1);

			//ゲーム開始時に装備する装備品
			SetGear("weapon", AddBaseGear(400, true), true);     //最初の武器
			SetGear("armor", AddBaseGear(3601, true), true);     //最初のアーマー

			//最初のユニット
			SetUnit("human-male_face_01_normal");
			bag.unit.Add(401);

			M.Save("bag", bag);
			// Writes empty wing and shield entries so that later loads clear those slots.
			RemoveGear("wing");
			RemoveGear("shield");
			// An empty clearedQuest array makes Start open the quest panel, and the shop's rank
			// math falls back to 1.
			M.Save("clearedQuest", new int[0]);
			M.Save("Key", M.GetDeviceID());
			// Starts the counter that CheckDownNum compares with the server's value.
			M.Save("downNum", 0);
		}
		// The volumes restored here are what SetVolumeSlider later shows on the sliders.
		if (M.Exists("bgmVolume")) Sound.BGMVolume = M.Load<float>("bgmVolume");
		if (M.Exists("seVolume")) Sound.SEVolume = M.Load<float>("seVolume");

		// Runs last so the character gets the gear that SetGear assigned above.
		character.SetStatus(playerStatus);
	}

	void Start()
	{
		// Allows both portrait orientations and blocks both landscape ones.
		Screen.orientation = ScreenOrientation.AutoRotation;
		Screen.autorotateToPortraitUpsideDown = true;
		Screen.autorotateToPortrait = true;
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;

		// No cleared quest means a first run, so the quest list opens; otherwise the weapon list
		// is shown.
		int[] clearedQuests = M.LoadArray<int>("clearedQuest");
		if (clearedQuests.Length == 0)
		{
			//はじめのクエスト
			questPanel.SetActive(true);
			ShowQuest();
		}
		else
		{
			//装備品を表示しておく
			ShowItems("weapon", false);
		}

		//ステータス表示
		ShowStatus();

		//サウンド
		Sound.Instance.PlayBGM("home", true);

		testText.text = string.Empty;
	}

	/// <summary>
	/// Stamina text is rewritten every frame from StaminaString(), so the plain number ShowStatus
	/// writes is replaced on the next frame.
	/// </summary>
	void Update()
	{
		StaminaText.text = playerStatus.StaminaString();
	}

	/// <summary>
	/// Compares the local 'downNum' with the count the server reports for this backupID, and does
	/// nothing without a backup id. A request error only calls Log.p and stays in the menu. A
	/// mismatch sets M.levelStatus to "downNumError" and returns to the title scene.
	/// </summary>
	IEnumerator CheckDownNum()
	{
		if (!M.Exists("backupID"))
		{
			yield break;
		}

		string url = M.saveURL + "?filename=" + M.Load<string>("backupID") + "&mode=downNum";

		WWW www = new WWW(url);

		// Yielding the WWW resumes the coroutine only after the response is complete.
		yield return www;

		if (www.error != null)
		{
			Log.p("ダウンテストerror" + www.text + " " + www.error);
		}
		else if (M.Load<int>("downNum") != int.Parse(www.text))
		{
			Log.p("ダウン回数違う   local:" + M.Load<int>("downNum") + "  web:" + www.text);
			M.levelStatus = "downNumError";
			ChangeLevel("title");
		}
		else
			Log.p("ダウンテストok " + www.text);
	}

	/// <summary>
	/// Writes the status at once so the spent stamina is saved even if the scene is left right
	/// away.
	/// </summary>
	public void UseStamina(int value)
	{
		playerStatus.UseStamina(value);
		M.Save("playerStatus", playerStatus);
	}

	void OnApplicationPause(bool pause)
	{
		//MENUのときはBGMを消さずに継続
		if (pause)
		{
			Sound.Instance.StopImmediately();
		}
		else
		{
			Sound.Instance.PlayBGM("home", true, 0);
		}
	}

	/// <summary>
	/// "setting" opens as a popup over whatever panel is showing, so it skips the hide-all block.
	/// Every other mode closes all popups and enables only its matching panel, so an unknown mode
	/// leaves every main panel hidden.
	/// </summary>
	public void ChangeMenu(string mode)
	{
		// Saves the quest scroll position before the panel may be hidden, so ShowQuest can snap
		// back to it.
		if (questPanel.activeSelf)
			M.lastShowQuestAreaIndex = questList.currentShowIndex;

		if (mode != "setting")
		{
			canvasPopup.SetActive(false);
			detailItem.SetActive(false);
			detailMenu.SetActive(false);
			mixResult.SetActive(false);
			settingPanel.SetActive(false);
			buyItemPanel.SetActive(false);
			questPanel.SetActive(mode == "quest");
			itemListPanel.SetActive(mode == "gear");
			actionSkillPanel.SetActive(mode == "actionSkill");
			bodySkillPanel.SetActive(mode == "bodySkill");
			shopPanel.SetActive(mode == "shop");
		}

		//SE
		Sound.Instance.PlaySE("menu");

		switch (mode)
		{
			case "quest":
				ShowQuest();
				break;
			case "gear":
				gearListMode = string.Empty;
				ShowItems("weapon", false);
				break;
			// The caches are cleared first because AddGettableAttack only adds to them; the walk
			// starts at combo 101 with "tap" as the first input and gettable true.
			case "actionSkill":
				gettableAttackSkills.Clear();
				attackSkillInputs.Clear();
				searchedComboIds.Clear();
				var firstCombo = M.master.combo.Find(d => d.id == 101);
				AddGettableAttack(firstCombo, new string[] { }, new int[] { }, "tap", true);
				// Lists every attack with exp above 0, whether or not the walk reached it.
				actionSkillList.data = M.master.attack.FindAll(d => d.exp > 0).ToArray();
				break;
			case "bodySkill":
				bodySkillList.data = new string[] { "hp", "atk", "def" };
				break;
			case "shop":
				ShowShop(string.Empty);
				break;
			case "setting":
				if (!canvasPopup.activeSelf)
					canvasPopup.SetActive(true);
				settingPanel.SetActive(true);
				// Scale y starts at 0 and iTween grows it to 1 over 0.5 s; the sort panel, detail
				// popups and mix result open the same way.
				settingPanel.transform.SetLocalScale(1, 0, 0);
				iTween.ScaleTo(settingPanel, new Vector2(1f, 1f), 0.5f);
				SetVolumeSlider();
				backupped = false;
				break;
		}
	}

	/// <summary>
	/// Depth-first walk of the combo graph: comboIDs is the current path, inputs the inputs taken
	/// so far, and dir this step's input. A combo already on the path ends the branch, which stops
	/// loops. attackSkillInputs keeps the shortest path per attack. Example: 101 via "tap" then a
	/// successor via "up" gives ["tap","up"], and a later three-input route to the same attack is
	/// ignored.
	/// </summary>
	public void AddGettableAttack(Master.COMBO combo, string[] inputs, int[] comboIDs, string dir, bool gettable)
	{
		//ループ判定
		if (Array.IndexOf(comboIDs, combo.id) != -1)
		{
			return;
		}

		string[] array = Array.ConvertAll(comboIDs, value => value.ToString());
		Log.p(string.Join("-", array));

		var newComboIDs = new List<int>(comboIDs);
		newComboIDs.Add(combo.id);
		var newIputs = new List<string>(inputs);
		newIputs.Add(dir);

		if (!gettableAttackSkills.Contains(combo.attackId) && gettable)
		{
			gettableAttackSkills.Add(combo.attackId);
		}

		if (!attackSkillInputs.ContainsKey(combo.attackId) ||
			newIputs.Count < attackSkillInputs[combo.attackId].Length)
		{
			attackSkillInputs[combo.attackId] = newIputs.ToArray();
		}

		// A step other than "no" keeps gettable true beyond it only if the player owns this
		// combo's attack; a "no" step passes gettable through unchanged. If combo 101's attack is
		// missing from attackIdList, every later combo still gets inputs recorded but none is
		// gettable.
		if (dir != "no")
		{
			gettable = gettable && playerStatus.attackIdList.Exists(t => t == combo.attackId);
		}

		// Each nonzero link field is followed with its paired input string (no, tap, up, down,
		// right, left); a zero link means there is no successor that way.
		if (combo.no != 0)
		{
			AddGettableAttack(M.master.combo.Find(d => d.id == combo.no), newIputs.ToArray(), newComboIDs.ToArray(), "no", gettable);
		}

		if (combo.t != 0)
		{
			AddGettableAttack(M.master.combo.Find(d => d.id == combo.t), newIputs.ToArray(), newComboIDs.ToArray(), "tap", gettable);
		}

		if (combo.u != 0)
		{
			AddGettableAttack(M.master.combo.Find(d => d.id == combo.u), newIputs.ToArray(), newComboIDs.ToArray(), "up", gettable);
		}

		if (combo.d != 0)
		{
			AddGettableAttack(M.master.combo.Find(d => d.id == combo.d), newIputs.ToArray(), newComboIDs.ToArray(), "down", gettable);
		}

		if (combo.r != 0)
		{
			AddGettableAttack(M.master.combo.Find(d => d.id == combo.r), newIputs.ToArray(), newComboIDs.ToArray(), "right", gettable);
		}

		if (combo.l != 0)
		{
			AddGettableAttack(M.master.combo.Find(d => d.id == combo.l), newIputs.ToArray(), newComboIDs.ToArray(), "left", gettable);
		}
	}

	/// <summary>
	/// Only attacks reached by the latest actionSkill walk have inputs; other ids do nothing.
	/// </summary>
	public void PlayActionSkill(int actionID)
	{
		if (attackSkillInputs.ContainsKey(actionID))
		{
			character.GetComponentInParent<SelfController>().StartAutoAction(attackSkillInputs[actionID]);
		}
	}

	/// <summary>
	/// newLv is 1 for an id not in attackIdList, otherwise the stored level plus one; cost is
	/// M.getAttackLVupCost(skill.exp, newLv - 1). Example: a skill at level 2 gives newLv 3 and the
	/// cost for index 2. Too little exp returns silently, with no sound.
	/// </summary>
	public void GetActionSkill(Master.ATTACK skill)
	{
		//お金チェック
		int newLv = playerStatus.attackIdList.Contains(skill.id) ? playerStatus.attackLVList[skill.id] + 1 : 1;
		int cost = M.getAttackLVupCost(skill.exp, newLv - 1);
		if (playerStatus.exp < cost)
		{
			return;
		}
		//お金消費
		playerStatus.exp -= cost;

		playerStatus.attackIdList.Add(skill.id);
		if (playerStatus.attackLVList.ContainsKey(skill.id))
			playerStatus.attackLVList[skill.id] += 1;
		else
			playerStatus.attackLVList.Add(skill.id, 1);

		// 派生スキルも覚えさせる
		Master.ATTACK masterSkill = M.master.attack.Find(d => d.id == skill.id);
		// The master row's getToo id, when positive, is learned or levelled up together with the
		// bought skill.
		if(masterSkill.getToo > 0){
			playerStatus.attackIdList.Add(masterSkill.getToo);
			if (playerStatus.attackLVList.ContainsKey(masterSkill.getToo))
				playerStatus.attackLVList[masterSkill.getToo] += 1;
			else
				playerStatus.attackLVList.Add(masterSkill.getToo, 1);
		}

		M.Save("playerStatus", playerStatus);

		//SEを流す
		Sound.Instance.PlaySE("getActionSkill");

		// A newly learned skill can open new combo paths, so the whole actionSkill menu is
		// rebuilt; a level-up only needs the rows redrawn.
		if (newLv == 1)
		{
			ChangeMenu("actionSkill");
		}
		else
		{
			actionSkillList.UpdateItems();
		}

		ShowStatus();
	}

	/// <summary>
	/// Groups quests by area, from 1 up to the area of the last row in M.master.quest, so that
	/// table must end with its highest area. An area shows when its first quest has need 0 or its
	/// need is a cleared id; an area whose first quest needs 205 appears only after 205 is cleared.
	/// The list then snaps to the saved index, or to the last unlocked area when the index is -1.
	/// </summary>
	public void ShowQuest()
	{
		var clearedQuests = new List<int>(M.LoadArray<int>("clearedQuest"));

		//クエストを作る
		List<List<Master.QUEST>> quests = new List<List<Master.QUEST>>();

		for (int i = 1; i <= M.master.quest[M.master.quest.Count - 1].area; i++)
		{
			Master.QUEST firstQuest = M.master.quest.Find(d => d.area == i);
			if (firstQuest.need == 0 || clearedQuests.Exists(d => d == firstQuest.need))
			{
				quests.Add(M.master.quest.FindAll(g => g.area == i));
			}
		}

		questList.data = quests.ToArray();
		questList.SnapToIndex(M.lastShowQuestAreaIndex == -1 ? quests.Count - 1 : M.lastShowQuestAreaIndex);
	}

	/// <summary>
	/// BGM stops at once, and the scene loads once the fade-out time has passed.
	/// </summary>
	public void ChangeLevel(string levelname)
	{
		Sound.Instance.StopBGM();
		StartCoroutine(ChangeLevelSub(levelname));
	}
	IEnumerator ChangeLevelSub(string levelname)
	{
		// Needs a GameObject named "Fading" with a Fading component in the scene.
		float fadeTime = GameObject.Find("Fading").GetComponent<Fading>().FadeOut();
		yield return new WaitForSeconds(fadeTime);
		SceneManager.LoadScene(levelname);
	}

	/// <summary>
	/// Stamina is spent and saved before the quest scene loads; M.currentQuestID carries the chosen
	/// quest into that scene.
	/// </summary>
	public void StartQuest(Master.QUEST dat)
	{
		if (playerStatus.stamina < dat.stamina || processing)
		{
			return;
		}
		processing = true;

		playerStatus.UseStamina(dat.stamina);
		M.Save("playerStatus", playerStatus);
		M.currentQuestID = dat.id;
		M.lastShowQuestAreaIndex = questList.currentShowIndex;
		ChangeLevel("quest");
	}

	/// <summary>
	/// Button entry point: shows the same list as the two-argument overload and adds the sort
	/// sound.
	/// </summary>
	public void ShowItems(string type)
	{
		ShowItems(type, false);
		Sound.Instance.PlaySE("sort");
	}

	/// <summary>
	/// With isAdditionSelect the list holds only unlocked gear of this type other than the base
	/// item (compared by id), as mixing candidates. Otherwise it holds the full bag list, with
	/// shield and wing led by M.MakeEmptyGear's entry. A type that matches no case leaves
	/// itemList.data as it was, and the last sort is always reapplied.
	/// </summary>
	public void ShowItems(string type, bool isAdditionSelect)
	{
		currentItemListType = type;
		itemListPanel.SetActive(true);

		if (isAdditionSelect)
		{
			GearItem baseItem = gearDetailBase.GetComponent<GearItem>();

			switch (type)
			{
				case "weapon":
					itemList.data = bag.weapon.FindAll(d => !d.locked && d.id != baseItem.data.id).ToArray();
					break;
				case "armor":
					itemList.data = bag.armor.FindAll(d => !d.locked && d.id != baseItem.data.id).ToArray();
					break;
				case "shield":
					itemList.data = bag.shield.FindAll(d => !d.locked && d.id != baseItem.data.id).ToArray();
					break;
				case "wing":
					itemList.data = bag.wing.FindAll(d => !d.locked && d.id != baseItem.data.id).ToArray();
					break;
			}
		}
		else
		{
			switch (type)
			{
				case "weapon":
					itemList.data = bag.weapon.ToArray();
					break;
				case "armor":
					itemList.data = bag.armor.ToArray();
					break;
				case "shield":
					var items = new List<BagGear>();
					items.Add(M.MakeEmptyGear("shield"));
					items.InsertRange(1, bag.shield.ToArray());
					itemList.data = items.ToArray();
					break;
				case "wing":
					items = new List<BagGear>();
					items.Add(M.MakeEmptyGear("wing"));
					items.InsertRange(1, bag.wing.ToArray());
					itemList.data = items.ToArray();
					break;
			}
		}

		CheckItemTabColor(true);
		SortItems(currentSortType, currentSortDir);
	}

	public void OpenSortMenu()
	{
		Sound.Instance.PlaySE("button");
		if (!canvasPopup.activeSelf)
			canvasPopup.SetActive(true);
		sortPanel.SetActive(true);
		sortPanel.transform.SetLocalScale(1, 0, 0);
		iTween.ScaleTo(sortPanel, new Vector2(1f, 1f), 0.5f);
	}

	/// <summary>
	/// Direction 1 puts higher values first; the choice is stored so ShowItems can reapply it.
	/// </summary>
	public void SortItemsDown(string type)
	{
		Sound.Instance.PlaySE("sort");
		SortItems(type, 1);
		currentSortType = type;
		currentSortDir = 1;
	}
	public void SortItemsUp(string type)
	{
		Sound.Instance.PlaySE("sort");
		SortItems(type, -1);
		currentSortType = type;
		currentSortDir = -1;
	}

	/// <summary>
	/// Sorts a copy of the visible list's data, using the buy list when buyItemPanel is active.
	/// Items with baseId below 10 always come first. Other items compare by the chosen field: for
	/// the pair (atk 5, atk 8) with direction 1 the comparer returns 1, so 8 comes first; -1
	/// reverses this. Ties fall back to id times direction. An unknown type writes the list back
	/// unsorted.
	/// </summary>
	public void SortItems(string type, int direction = 1)
	{
		var items = new List<BagGear>((buyItemPanel.activeSelf ? buyItemList : itemList).data.Clone() as BagGear[]);

		switch (type)
		{
			case "atk":
				items.Sort((a, b) => a.baseId < 10 || b.baseId < 10 ? (b.baseId < 10).CompareTo(a.baseId < 10) : a.atk == b.atk ? a.id.CompareTo(b.id) * direction : a.atk < b.atk ? direction : -direction);
				break;
			case "def":
				items.Sort((a, b) => a.baseId < 10 || b.baseId < 10 ? (b.baseId < 10).CompareTo(a.baseId < 10) : a.def == b.def ? a.id.CompareTo(b.id) * direction : a.def < b.def ? direction : -direction);
				break;
			case "new":
				items.Sort((a, b) => a.baseId < 10 || b.baseId < 10 ? (b.baseId < 10).CompareTo(a.baseId < 10) : a.id.CompareTo(b.id) * direction);
				break;
			case "baseId":
				items.Sort((a, b) => a.baseId < 10 || b.baseId < 10 ? (b.baseId < 10).CompareTo(a.baseId < 10) : a.baseId == b.baseId ? a.id.CompareTo(b.id) * direction : a.baseId < b.baseId ? direction : -direction);
				break;
			case "plus":
				items.Sort((a, b) => a.baseId < 10 || b.baseId < 10 ? (b.baseId < 10).CompareTo(a.baseId < 10) : a.plus == b.plus ? a.id.CompareTo(b.id) * direction : a.plus < b.plus ? direction : -direction);
				break;
		}

		(buyItemPanel.activeSelf ? buyItemList : itemList).data = items.ToArray();

		// The sort panel shares canvasPopup with the buy and detail popups, so the canvas is
		// hidden only when neither of them is open.
		if (sortPanel.activeSelf)
		{
			iTween.ScaleTo(sortPanel, new Vector2(0f, 0f), 0.5f);

			if (buyItemPanel.activeSelf)
			{
				StartCoroutine(M.Wait(
				() =>
				{
					sortPanel.SetActive(false);
				}, 0.5f));
			}
			else if (!detailItem.activeSelf)
			{
				StartCoroutine(M.Wait(
				() =>
				{
					canvasPopup.SetActive(false);
					sortPanel.SetActive(false);
				}, 0.5f));
			}
		}
	}

	/// <summary>
	/// Looks the id up in the bag list for that slot, and an empty id unequips instead. The gear
	/// found, or null for an unknown type or id, goes to the BagGear overload.
	/// </summary>
	public void SetGear(string type, string gearId, bool save = true)
	{
		if (gearId == string.Empty)
		{
			RemoveGear(type);
			return;
		}

		BagGear gearData = null;
		switch (type)
		{
			case "weapon":
				gearData = bag.weapon.Find(g => g.id == gearId);
				break;
			case "shield":
				gearData = bag.shield.Find(g => g.id == gearId);
				break;
			case "armor":
				gearData = bag.armor.Find(g => g.id == gearId);
				break;
			case "wing":
				gearData = bag.wing.Find(g => g.id == gearId);
				break;
		}

		SetGear(gearData, save);
	}

	/// <summary>
	/// The slot comes from the master gear's type, found by baseId, not from the caller. Textures
	/// update first, and a "unit" type stops there with no status refresh or save. Awake passes
	/// save false when restoring.
	/// </summary>
	public void SetGear(BagGear gearData, bool save = true)
	{
		Master.GEAR gear = M.master.gear.Find(g => g.id == gearData.baseId);

		character.UpdateTextures(gear.type, gearData.texture);

		switch (gear.type)
		{
			case "weapon":
				playerStatus.weapon = gearData;
				break;
			case "shield":
				playerStatus.shield = gearData;
				break;
			case "armor":
				playerStatus.armor = gearData;
				break;
			case "wing":
				playerStatus.wing = gearData;
				break;
			case "unit":
				return;
		}
		ShowStatus();

		if (save)
		{
			// Each slot writes two entries, its own name and name + "Name", which Awake reads and
			// RemoveGear clears.
			M.Save(gear.type, gearData.id);
			M.Save(gear.type + "Name", gearData.texture);
			M.Save("playerStatus", playerStatus);
		}
	}

	/// <summary>
	/// The stored name is what Awake reapplies on the next load.
	/// </summary>
	public void SetUnit(string name)
	{
		character.UpdateTextures("unit", name);
		M.Save("unitName", name);
	}

	public void RemoveGear(string type)
	{
		switch (type)
		{
			case "weapon":
				playerStatus.weapon = null;
				break;
			case "shield":
				playerStatus.shield = null;
				break;
			case "armor":
				playerStatus.armor = null;
				break;
			case "wing":
				playerStatus.wing = null;
				break;
		}

		M.Save(type, string.Empty);
		M.Save(type + "Name", string.Empty);

		character.UpdateTextures(type, string.Empty);
	}

	/// <summary>
	/// Makes the gear from master id baseid with M.MakeGear, adds it to bag and returns the new
	/// instance id for SetGear.
	/// </summary>
	public string AddBaseGear(int baseid, bool isFirst = false)
	{
		BagGear gear = M.MakeGear(baseid, true, isFirst);
		M.PutGearIntoBag(bag, gear);
		return gear.id;
	}

	/// <summary>
	/// cri, hit and speed are divided by 10 for display, so cri 125 shows as 12.5%; criD is printed
	/// as it is.
	/// </summary>
	void ShowStatus()
	{
		statusText.text = playerStatus.hp + "\n"
		+ playerStatus.atk + "\n"
		+ playerStatus.def + "\n"
		+ playerStatus.power + "\n"
		+ playerStatus.cri / 10f + "%\n"
		+ playerStatus.criD + "%\n"
		+ playerStatus.hit / 10f + "%\n"
		+ playerStatus.speed / 10f + "%";

		StaminaText.text = playerStatus.stamina.ToString();
		ExpText.text = playerStatus.exp.ToString();
		MoneyText.text = playerStatus.money.ToString();
		DiamondText.text = playerStatus.diamond.ToString();
	}

	/// <summary>
	/// Tap handler for list rows; what it does depends on gearListMode, and any other mode value
	/// does nothing.
	/// </summary>
	public void SelectGear(BagGear gearData)
	{
		switch (gearListMode)
		{
			case "":
				SetGear(gearData);
				Sound.Instance.PlaySE("equip");
				break;
			case "付与選択":
				GearItem addItem = gearDetailAdd.GetComponent<GearItem>();
				addItem.SetData(gearData);
				Sound.Instance.PlaySE("button");
				ShowMixResult();
				break;
			default:
				break;
		}
	}

	// dataがnullで表示するのは無しのアイテムの詳細
	public void ShowDetail(BagGear data)
	{
		// The item popup animates only on the first open, but the menu part animates on every
		// call. With null data the base slot keeps its earlier item and the price shows 0. The
		// addition slot is always reset, and the list hides once the 0.5 s grow ends.
		Sound.Instance.PlaySE("button");
		if (!canvasPopup.activeSelf)
		{
			canvasPopup.SetActive(true);
			detailItem.SetActive(true);
			detailItem.transform.SetLocalScale(1, 0, 0);
			iTween.ScaleTo(detailItem, new Vector2(1f, 1f), 0.5f);
		}
		detailMenu.SetActive(true);
		detailMenu.transform.SetLocalScale(1, 0, 0);
		iTween.ScaleTo(detailMenu, new Vector2(1f, 1f), 0.5f);
		mixResult.SetActive(false);

		if (data != null)
		{
			GearItem baseItem = gearDetailBase.GetComponent<GearItem>();
			baseItem.SetData(data);

			detailMenu.transform.Find("SellButton/price").GetComponent<Text>().text = M.CalcSellPrice(data).ToString();
		}
		else
			detailMenu.transform.Find("SellButton/price").GetComponent<Text>().text = "0";

		GearItem addItem = gearDetailAdd.GetComponent<GearItem>();
		addItem.SetData(null);

		StartCoroutine(M.Wait(
			() => { itemListPanel.SetActive(false); }, 0.5f));

		RefreshDetailMenu();
	}

	public void ShowBaseDetail()
	{
		ShowDetail(null);
	}

	/// <summary>
	/// The list is rebuilt first so it shows under the shrinking popup. The canvas goes at 0.5 s
	/// and the detail item at 0.6 s, just after the shrink. Nothing happens when the canvas is
	/// already hidden.
	/// </summary>
	public void HideDetail(bool playSE = true)
	{
		if (playSE)
			Sound.Instance.PlaySE("button");

		if (canvasPopup.activeSelf)
		{
			ShowItems(currentItemListType, false);

			iTween.ScaleTo(detailItem, new Vector2(1f, 0f), 0.5f);
			iTween.ScaleTo(detailMenu, new Vector2(1f, 0f), 0.5f);

			StartCoroutine(M.Wait(
				() => { detailItem.SetActive(false); }, 0.6f));

			StartCoroutine(M.Wait(
				() => { canvasPopup.SetActive(false); }, 0.5f));

			gearListMode = "";
		}
	}

	/// <summary>
	/// Shrinks the result popup and brings the list back so another addition can be picked.
	/// </summary>
	public void HideMixResult()
	{
		if (mixResult.activeSelf)
		{
			StartCoroutine(HideByScaleTo(0.5f, mixResult));
			itemListPanel.SetActive(true);
		}
	}

	/// <summary>
	/// Stores the mode for ShowMixResult and DoMix, hides the result and detail menu, lists the
	/// candidates, and swaps the type tabs for the back button so the type can't change mid-mix.
	/// </summary>
	public void StartAdditionSelect(string mode)
	{
		Sound.Instance.PlaySE("button");
		mixMode = mode;

		HideMixResult();
		StartCoroutine(HideByScaleTo(0.5f, detailMenu));

		gearListMode = "付与選択";
		ShowItems(currentItemListType, true);
		CheckItemTabColor(false);
	}

	/// <summary>
	/// Previews the mix without touching the bag. normalMix shows M.MixGear's result and costs
	/// money; texture keeps the base stats with the addition's texture and costs diamonds. The Go
	/// button is enabled only when that currency covers the cost.
	/// </summary>
	public void ShowMixResult()
	{
		mixResult.SetActive(true);
		mixResult.transform.SetLocalScale(1, 0, 0);
		iTween.ScaleTo(mixResult, new Vector2(1f, 1f), 0.5f);
		StartCoroutine(M.Wait(
			() => { itemListPanel.SetActive(false); }, 0.5f));

		GearItem baseItem = gearDetailBase.GetComponent<GearItem>();
		GearItem addItem = gearDetailAdd.GetComponent<GearItem>();
		GearItem resultItem = gearDetailMixResult.GetComponent<GearItem>();
		Selectable mixButton = mixResult.transform.Find("GoButton").GetComponent<Selectable>();

		int cost = M.CalcMixCost(mixMode, baseItem.data, addItem.data);

		mixResult.transform.Find("coin").gameObject.SetActive(mixMode == "normalMix");
		mixResult.transform.Find("diamond").gameObject.SetActive(mixMode == "texture");

		switch (mixMode)
		{
			case "normalMix":
				resultItem.SetData(M.MixGear(baseItem.data, addItem.data));
				mixButton.interactable = playerStatus.money >= cost;
				break;
			case "texture":
				resultItem.data.CopyFrom(baseItem.data);
				resultItem.data.texture = addItem.data.texture;
				resultItem.Refresh();
				mixButton.interactable = playerStatus.diamond >= cost;
				break;
		}
		mixResult.transform.Find("TextCost").GetComponent<Text>().text = "- " + cost;
	}

	/// <summary>
	/// Locked gear is left out of addition lists and gets the sell-lock overlay; the bag is saved
	/// right after the flip.
	/// </summary>
	public void ToggleLock()
	{
		GearItem baseItem = gearDetailBase.GetComponent<GearItem>();

		baseItem.data.locked = !baseItem.data.locked;

		RefreshDetailMenu();

		M.Save("bag", bag);

		Sound.Instance.PlaySE("mix");
	}

	/// <summary>
	/// The cost is checked again because the currency may have changed since the preview. Base data
	/// is overwritten with the result, and then the addition is removed from the bag.
	/// </summary>
	public void DoMix()
	{
		GearItem itemBase = gearDetailBase.GetComponent<GearItem>();
		GearItem itemAdd = gearDetailAdd.GetComponent<GearItem>();
		GearItem resultItem = gearDetailMixResult.GetComponent<GearItem>();

		int cost = M.CalcMixCost(mixMode, itemBase.data, itemAdd.data);

		if ((mixMode == "normalMix" && playerStatus.money < cost) ||
		    (mixMode == "texture" && playerStatus.diamond < cost))
		{
			Sound.Instance.PlaySE("error");
			return;
		}

		// These checks run before DestroyGear: if the result or the consumed addition is equipped,
		// the base is re-equipped so the slot and status point at the item that remains.
		itemBase.data.CopyFrom(resultItem.data);

		if (M.EquipThis(playerStatus, resultItem.data.id) ||
			M.EquipThis(playerStatus, itemAdd.data.id))
		{
			SetGear(itemBase.data);
		}

		switch (mixMode)
		{
			case "normalMix":
				playerStatus.money -= cost;
				break;
			case "texture":
				playerStatus.diamond -= cost;
				break;
		}
		// DestroyGear also saves the bag, so only the status needs saving below.
		DestroyGear(itemAdd.data);

		M.Save("playerStatus", playerStatus);

		Sound.Instance.PlaySE("mix");

		ShowDetail(itemBase.data);
	}

	/// <summary>
	/// Pays M.CalcSellPrice for the base item, removes it from the bag, and closes the detail popup
	/// without a second sound.
	/// </summary>
	public void SellItem()
	{
		GearItem itemBase = gearDetailBase.GetComponent<GearItem>();

		playerStatus.money += M.CalcSellPrice(itemBase.data);
		DestroyGear(itemBase.data);
		M.Save("playerStatus", playerStatus);

		Sound.Instance.PlaySE("sell");
		HideDetail(false);
	}

	/// <summary>
	/// Removes the instance from its master type's bag list by reference; an unmatched type removes
	/// nothing but still saves the bag.
	/// </summary>
	public void DestroyGear(BagGear item)
	{
		Master.GEAR gearData = M.master.gear.Find(d => d.id == item.baseId);

		switch (gearData.type)
		{
			case "weapon":
				bag.weapon.Remove(item);
				break;
			case "armor":
				bag.armor.Remove(item);
				break;
			case "shield":
				bag.shield.Remove(item);
				break;
			case "wing":
				bag.wing.Remove(item);
				break;
		}
		ShowStatus();
		M.Save("bag", bag);
	}

	/// <summary>
	/// LockedImage shows while the item is unlocked and UnlockedImage while it is locked, and the
	/// label comes from M.Str. The sell-lock overlay covers locked or equipped gear, and its text
	/// says which, with the lock taking priority.
	/// </summary>
	void RefreshDetailMenu()
	{
		GearItem gearItem = gearDetailBase.GetComponent<GearItem>();

		gearItem.Refresh();

		detailMenu.transform.Find("LockButton/LockedImage").gameObject.SetActive(!gearItem.data.locked);
		detailMenu.transform.Find("LockButton/UnlockedImage").gameObject.SetActive(gearItem.data.locked);
		detailMenu.transform.Find("LockButton/Text").GetComponent<Text>().text = M.Str(gearItem.data.locked ? "解除" : "保護");

		detailMenu.transform.Find("SellLock").gameObject.SetActive(gearItem.data.locked || M.EquipThis(playerStatus, gearItem.data.id));
		if (detailMenu.transform.Find("SellLock").gameObject.activeSelf)
		{
			detailMenu.transform.Find("SellLock/Text").GetComponent<Text>().text = M.Str(gearItem.data.locked ? "保護中" : "装備中");
		}
	}

	/// <summary>
	/// false swaps the type tabs for the back button; true shows the tabs at 0.3 alpha with the
	/// current type in full white.
	/// </summary>
	void CheckItemTabColor(bool enable)
	{
		if (enable == false)
		{
			tab_weapon.SetActive(false);
			tab_armor.SetActive(false);
			tab_shield.SetActive(false);
			tab_wing.SetActive(false);
			tab_back.SetActive(true);
		}
		else
		{
			tab_weapon.SetActive(true);
			tab_armor.SetActive(true);
			tab_shield.SetActive(true);
			tab_wing.SetActive(true);
			tab_back.SetActive(false);

			tab_weapon.GetComponent<Selectable>().interactable = true;
			tab_armor.GetComponent<Selectable>().interactable = true;
			tab_shield.GetComponent<Selectable>().interactable = true;
			tab_wing.GetComponent<Selectable>().interactable = true;
			tab_weapon.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
			tab_armor.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
			tab_shield.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
			tab_wing.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
			switch (currentItemListType)
			{
				case "weapon":
					tab_weapon.GetComponent<Image>().color = Color.white;
					break;
				case "armor":
					tab_armor.GetComponent<Image>().color = Color.white;
					break;
				case "shield":
					tab_shield.GetComponent<Image>().color = Color.white;
					break;
				case "wing":
					tab_wing.GetComponent<Image>().color = Color.white;
					break;
			}
		}

	}

	/// <summary>
	/// Static, so any MonoBehaviour can run it; it deactivates the object 0.1 s after the tween
	/// time so the shrink can finish.
	/// </summary>
	public static IEnumerator HideByScaleTo(float time, GameObject g)
	{
		iTween.ScaleTo(g, new Vector2(1f, 0f), time);
		yield return new WaitForSeconds(time + 0.1f);
		g.SetActive(false);
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the index is always valid; the result of
	/// CalcGearDrop is not used.
	/// </summary>
	public void CheckQuestDrop()
	{
		M.CalcGearDrop(M.master.quest[UnityEngine.Random.Range(0, M.master.quest.Count)]);
	}

	/// <summary>
	/// Reads the bodySkill row for the next level of this type and pays its exp: atkLv 2 reads the
	/// row with type "atk", lv 3. Any other type uses level 0 and raises no level. Too little exp
	/// returns silently.
	/// </summary>
	public void BuyBodySkill(string type)
	{
		//現在のレベルを調べる
		int currentLv = 0;
		switch (type)
		{
			case "hp":
				currentLv = playerStatus.hpLv;
				break;
			case "atk":
				currentLv = playerStatus.atkLv;
				break;
			case "def":
				currentLv = playerStatus.defLv;
				break;

		}

		Master.BODYSKILL skillData = M.master.bodySkill.Find(d => d.type == type && d.lv == currentLv + 1);
		if (playerStatus.exp < skillData.exp)
		{
			return;
		}

		playerStatus.exp -= skillData.exp;

		switch (type)
		{
			case "hp":
				playerStatus.hpLv += 1;
				break;
			case "atk":
				playerStatus.atkLv += 1;
				break;
			case "def":
				playerStatus.defLv += 1;
				break;
		}
		// UpdateStatus runs before the save so the values ShowStatus displays use the new level;
		// ChangeMenu then rebuilds the list.
		playerStatus.UpdateStatus();
		M.Save("playerStatus", playerStatus);
		ShowStatus();
		Sound.Instance.PlaySE("powerup");

		ChangeMenu("bodySkill");
	}

	/// <summary>
	/// An empty type keeps the previous tab.
	/// </summary>
	public void ShowShop(string type = "")
	{
		shopPanel.SetActive(true);

		if (type != string.Empty)
		{
			shopMode = type;
		}
		if (shopMode == string.Empty)
		{
			shopMode = "diamond";
		}

		switch (shopMode)
		{
			case "unit":
				// Owned units come before unowned ones, each group in master order.
				List<Master.UNIT> units = M.master.unit.FindAll(d => bag.unit.Contains(d.id));
				units.AddRange(M.master.unit.FindAll(d => !bag.unit.Contains(d.id)));
				shopList.data = units.ToArray();
				break;
			case "heart":
				shopList.data = M.master.shop.FindAll(d => d.type == "heart").ToArray();
				break;
			case "money":
				// Money offers scale with progress: floor is the last cleared quest id / 100,
				// capped at 15, or 1 when nothing is cleared. num becomes num * (13 + floor) / 28
				// in integer math, so floor 15 keeps num and floor 5 turns 1000 into 642. The
				// results are written into the list returned by Lib.DeepClone.
				List<Master.SHOP> tempList = Lib.DeepClone(M.master.shop.FindAll(d => d.type == "money")) as List<Master.SHOP>;
				int[] clearedQuests = M.LoadArray<int>("clearedQuest");
				int floor = Mathf.Min(15, clearedQuests.Length == 0 ? 1 : clearedQuests[clearedQuests.Length-1]/100);
				foreach (var data in tempList)
				{
					data.num = (data.num * (13 + floor)) / 28;
				}
				shopList.data = tempList.ToArray();
				break;
			case "diamond":
				shopList.data = iap.GetList();
				break;
			case "gear":
				shopList.data = M.master.shop.FindAll(d => d.type == "gear").ToArray();
				break;
		}

		CheckShopTabColor(true);
		Sound.Instance.PlaySE("button");
	}

	void CheckShopTabColor(bool enable)
	{
		tab_unit.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
		tab_heart.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
		tab_money.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
		tab_gear.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
		tab_diamond.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);

		switch (shopMode)
		{
			case "unit":
				tab_unit.GetComponent<Image>().color = Color.white;
				break;
			case "heart":
				tab_heart.GetComponent<Image>().color = Color.white;
				break;
			case "money":
				tab_money.GetComponent<Image>().color = Color.white;
				break;
			case "gear":
				tab_gear.GetComponent<Image>().color = Color.white;
				break;
			case "diamond":
				tab_diamond.GetComponent<Image>().color = Color.white;
				break;
		}
	}

	/// <summary>
	/// Takes the unit's diamond price, records that the unit is owned, equips it, and saves status
	/// and bag before rebuilding the unit tab.
	/// </summary>
	public void OnBuyUnit(Master.UNIT dat)
	{
		Sound.Instance.PlaySE("shop");
		playerStatus.diamond -= dat.price;
		bag.unit.Add(dat.id);

		SetUnit(dat.name);
		ShowStatus();
		M.Save("playerStatus", playerStatus);
		M.Save("bag", bag);
		ShowShop("unit");
	}

	public void OnBuyDiamond(string id)
	{
		iap.PurchaseItem(id);
	}

	/// <summary>
	/// Maps a store product id to a diamond amount. Only Complete confirms the purchase; an unknown
	/// id or any exception returns Pending, which Unity IAP leaves unconfirmed so the purchase can
	/// be delivered again.
	/// </summary>
	public UnityEngine.Purchasing.PurchaseProcessingResult OnPurchaseSuccess(string id)
	{
		try
		{
			int addValue = 0;
			switch (id)
			{
				case "diamond_10":
					addValue = 10;
					break;
				case "diamond_45":
					addValue = 45;
					break;
				case "diamond_120":
					addValue = 120;
					break;
				case "diamond_400":
					addValue = 400;
					break;
				case "diamond_1000":
					addValue = 1000;
					break;
				default:
					return UnityEngine.Purchasing.PurchaseProcessingResult.Pending;
			}

			playerStatus.diamond += addValue;
			Sound.Instance.PlaySE("shop");
			ShowStatus();
			M.Save("playerStatus", playerStatus);

			return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
		}
		catch (Exception)
		{
			return UnityEngine.Purchasing.PurchaseProcessingResult.Pending;
		}
	}

	/// <summary>
	/// The heart, money and gear branches check the diamond cost first and on failure return with
	/// the error sound, skipping the shared refresh and save. Gear draws dat.num items in ranks
	/// minRank to minRank + 3, capped at 18, where minRank is the last cleared id / 100, capped at
	/// 15. A last cleared id of 1402 gives ranks 14 to 17.
	/// </summary>
	public void OnBuyShop(Master.SHOP dat)
	{
		switch (dat.type)
		{
			case "diamond":
				playerStatus.diamond += dat.num;
				break;
			case "heart":
				if (playerStatus.diamond < dat.cost)
				{
					Sound.Instance.PlaySE("error");
					return;
				}
				playerStatus.AddStamina(dat.num);
				playerStatus.diamond -= dat.cost;
				break;
			case "money":
				if (playerStatus.diamond < dat.cost)
				{
					Sound.Instance.PlaySE("error");
					return;
				}
				playerStatus.money += dat.num;
				playerStatus.diamond -= dat.cost;
				break;
			case "gear":
				if (playerStatus.diamond < dat.cost)
				{
					Sound.Instance.PlaySE("error");
					return;
				}
				playerStatus.diamond -= dat.cost;
				var items = new List<BagGear>();
				int[] clearedQuests = M.LoadArray<int>("clearedQuest");
				int minRank = Mathf.Min(15, clearedQuests.Length == 0 ? 1 : clearedQuests[clearedQuests.Length-1]/100);
				int maxRank = Mathf.Min(minRank + 3, 18);
				for (int i = 0; i < dat.num; i++)
				{
					items.Add(AddGearRandom(minRank, maxRank));
				}
				if (!canvasPopup.activeSelf)
					canvasPopup.SetActive(true);
				// AddGearRandom adds each item to the bag, so the bag is saved once after all
				// draws, and the buy panel lists only the new items.
				M.Save("bag", bag);

				buyItemPanel.SetActive(true);
				buyItemList.data = items.ToArray();
				buyItemPanel.transform.SetLocalScale(0, 0, 0);
				iTween.ScaleTo(buyItemPanel, new Vector2(1f, 1f), 0.5f);
				break;
		}

		Sound.Instance.PlaySE("shop");
		ShowStatus();
		ShowShop("");
		M.Save("playerStatus", playerStatus);
	}

	/// <summary>
	/// The canvas goes at 0.6 s, the same moment the panel is deactivated (0.5 + 0.1 s).
	/// </summary>
	public void HideBuyItemPanel()
	{
		StartCoroutine(HideByScaleTo(0.5f, buyItemPanel));
		StartCoroutine(M.Wait(
			() =>
			{
				canvasPopup.SetActive(false);
			}, 0.6f));
	}

	/// <summary>
	/// Picks a weighted rank, then a random master gear with that buyRank, excluding type "staff"
	/// and name "empty". difRanks holds running sums inserted at the front, so index 0 is the
	/// total. With a fraction of 0.5 and ranks 3 to 5 it is [1.75, 1.5, 1]: rand 0.8 gives index 2,
	/// rank 5; 1.2 gives rank 4; 1.6 gives rank 3.
	/// </summary>
	public BagGear AddGearRandom(int minRank, int maxRank)
	{
		var difRanks = new List<float>();
		for (int i = 0; i <= (maxRank - minRank); i++)
		{
			difRanks.Insert(0, Mathf.Pow(M.fractionUpperRank, i) + (i > 0 ? difRanks[0] : 0));
		}

		float rand = UnityEngine.Random.Range(0f, difRanks[0]);
		int rank = difRanks.FindLastIndex(d => rand <= d) + minRank;

		var gears = M.master.gear.FindAll(g => g.buyRank == rank && g.type != "staff" && g.name != "empty");
		Master.GEAR newGear = gears[UnityEngine.Random.Range(0, gears.Count)];

		BagGear newBagGear = M.MakeGear(newGear.id, false, false);
		// The gear goes into bag here, and the caller saves the bag.
		M.PutGearIntoBag(bag, newBagGear, false);
		Log.p("addgear random  rank " + rank + "  (" + minRank + "～" + maxRank + ", " + rand + ")  id:" + newGear.id);
		return newBagGear;
	}

	public void ChangeLanguage(string lang)
	{
		M.Save("lang", lang);
		M.ChangeLanguage(lang);
		Sound.Instance.PlaySE("language");
	}

	public void HideSettingPanel()
	{
		StartCoroutine(HideByScaleTo(0.5f, settingPanel));
		StartCoroutine(M.Wait(
			() =>
			{
				canvasPopup.SetActive(false);
			}, 0.6f));
	}
	/// <summary>
	/// Applies the slider value and stores "bgmVolume", which Awake reads back on the next launch.
	/// </summary>
	public void ChangeBGMVolume()
	{
		Slider slider = settingPanel.transform.Find("BGMSlider").GetComponent<Slider>();

		Sound.Instance.ChangeBGMVolume(slider.value);
		M.Save("bgmVolume", slider.value);
	}
	public void ChangeSEVolume()
	{
		Slider slider = settingPanel.transform.Find("SESlider").GetComponent<Slider>();

		Sound.Instance.ChangeSEVolume(slider.value);
		M.Save("seVolume", slider.value);
	}
	/// <summary>
	/// Syncs the sliders with the current Sound volumes each time the settings panel opens.
	/// </summary>
	void SetVolumeSlider()
	{
		Slider sliderBGM = settingPanel.transform.Find("BGMSlider").GetComponent<Slider>();
		sliderBGM.value = Sound.BGMVolume;

		Slider sliderSE = settingPanel.transform.Find("SESlider").GetComponent<Slider>();
		sliderSE.value = Sound.SEVolume;
	}

	/// <summary>
	/// Deletes any earlier file at persistentDataPath + M.menuImagePath, captures the screen to
	/// that name, then starts M.Share on it.
	/// </summary>
	public void ShareMenuImage()
	{
		Sound.Instance.PlaySE("button");
		File.Delete(Application.persistentDataPath + "/" + M.menuImagePath);
		Application.CaptureScreenshot(M.menuImagePath);

		StartCoroutine(M.Share(M.menuImagePath));
	}

	public void UploadSaveData()
	{
		backupText.text = string.Empty;
		StartCoroutine(UploadSaveDataMain());
	}
	/// <summary>
	/// Uploads M.saveFile with ES2Web, passing the current backupID (empty on the first backup) as
	/// webfilename. A request error shows the error code. A reply that isn't JSON with result "ok"
	/// shows the raw text or the result value. On success the returned filename is shown and saved
	/// as backupID, which CheckDownNum uses.
	/// </summary>
	IEnumerator UploadSaveDataMain()
	{
		string backupID = M.Exists("backupID") ? M.Load<string>("backupID") : string.Empty;
		ES2Web web = new ES2Web(M.saveURL + "?webfilename=" + backupID);

		yield return StartCoroutine(web.UploadFile(M.saveFile));

		if (web.isError)
		{
			backupText.text = M.Str("error" + web.errorCode);
			Sound.Instance.PlaySE("error");
			yield break;
		}

		var jsonDict = Json.Deserialize(web.text) as Dictionary<string, object>;
		if (jsonDict == null || !jsonDict.ContainsKey("result") || jsonDict["result"].ToString() != "ok")
		{
			backupText.text = "error : " + M.Str(jsonDict == null || !jsonDict.ContainsKey("result") ? web.text : jsonDict["result"].ToString());
			Sound.Instance.PlaySE("error");
			yield break;
		}

		backupText.text = M.Str("バックアップID") + " : " + jsonDict["filename"].ToString() + "\n" + M.Str("バックアップ注意");
		M.Save("backupID", jsonDict["filename"].ToString());
		backupped = true;
		Log.p("アップロード完了");
	}

	/// <summary>
	/// Adds the current language and, when given, a type parameter to the help URL.
	/// </summary>
	public void ShowHelp(string type = "")
	{
		Application.OpenURL(M.helpURL + "?lan=" + M.language + (type != string.Empty ? "&type=" + type : string.Empty));
	}

	public void AddExp(int value)
	{
		AddValue("exp", value);
	}

	/// <summary>
	/// An unknown type changes nothing but still refreshes and saves the status.
	/// </summary>
	public void AddValue(string type, int value)
	{
		switch (type)
		{
			case "diamond":
				playerStatus.diamond += value;
				break;
			case "money":
				playerStatus.money += value;
				break;
			case "exp":
				playerStatus.exp += value;
				break;
		}
		ShowStatus();
		M.Save("playerStatus", playerStatus);
	}

	/// <summary>
	/// Reads the type and level from the debug Text fields; a non-numeric level makes int.Parse
	/// throw before any gear is made.
	/// </summary>
	public void AddTestItem(int itemID)
	{
		string itemType = transform.root.Find("Canvas/Debug/AddItem/itemType").GetComponent<Text>().text;
		int level = int.Parse(transform.root.Find("Canvas/Debug/AddItem/itemValue").GetComponent<Text>().text);
		BagGear gear = M.MakeGearTest(itemID, itemType, level);
		M.PutGearIntoBag(bag, gear);
		Sound.Instance.PlaySE("mix");
	}
}
