/*
 * A static helper class for game-wide tuning values and colors, a tag-keyed save layer, coroutine
 * timers, text translation against the master "Data" asset, and the gear economy. Gear flows from
 * CalcGearDrop, which picks a base id, into MakeGear, which rolls stats and options through
 * GetOptionType and GetOptionValue; PutGearIntoBag then stores it, and MixGear, CalcMixCost and
 * CalcSellPrice work on such items later. Translation shares state: AddLocalizableText records
 * each Text's original key so that ChangeLanguage can run Str on it again after changing the
 * static language field. Every master lookup reads the static master field, which is loaded when
 * the class initializes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class M : object {

	// ステータス計算用DB
	static Dictionary<string, int> effectDB_types;
	static Dictionary<string, int> effectDB_quests;
	static Dictionary<string, int> effectDB_items;
	static Dictionary<string, int> effectDB_status;
	static Dictionary<string, int> effectDB_abilities;
	static Dictionary<string, int> effectDB_animalEffect;
	static Dictionary<string, int> effectDB_jobs;

	/// <summary>
	/// Loaded once during static initialization; Str and every gear or enemy Find below read from
	/// it.
	/// </summary>
	public static Master master = Resources.Load<Master>("Data");
	public static int maxStamina = 20;
	public static int maxAttackLV = 99;
	public static int staminaRecoverySeconds = 300;
	public static int intersAdFrequency = 4;
	public static int staminaByVideoAd = 5;
	// ランダムで1/10のみ動画広告を表示
	public static int VideoAdUnityRate = 10;
	// ランクマッチ上層の割合、3の場合は上層1/3が該当
	public static float fractionUpperRank = 3f;
	public static Color playerDamageColor = new Color(0.7f,0f,0f);
	public static Color playerCriticalColor = new Color(1f,0f,0f);
	public static Color playerMissColor = new Color(0.7f,0.7f,0.7f);
	public static Color enemyDamageColor = new Color(1f,1f,0f);
	public static Color enemyCriticalColor = new Color(1f,0.5f,0.9f);
	public static Color enemyMissColor = new Color(0.7f,0.7f,0.2f);
	public static int currentQuestID = 1500;
	public static int lastShowQuestAreaIndex = -1;
	/// <summary>
	/// Starts as the device language; ChangeLanguage overwrites it and Str reads it on every call.
	/// </summary>
	public static SystemLanguage language = Application.systemLanguage;
	public static string clearImagePath = "clearImage.png";
	public static string menuImagePath = "menuImage.png";
	public static string androidURL = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
	public static string iosURL = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
	public static string levelStatus = string.Empty;

	public static string helpURL = "http://203.0.113.10/slash/help.php";
	public static string saveURL = "http://203.0.113.10/slash/ES2.php";
	public static string shareURL = "http://203.0.113.10/slash/about.php";

	// 他と大体被らなそうなキーワード
	public static string saveFile = "jfsa2i0sl";

	// 翻訳用、エディタ上にあるオブジェクト用　
	private static Dictionary<Text, string> textObjects = new Dictionary<Text, string>();
	/// <summary>
	/// Weights used by MixGear: the base item keeps 90% of an option value, and the added item
	/// contributes 70%.
	/// </summary>
	private static float MixBaseRate = 0.90f;
	private static float MixAddRate = 0.70f;

	// ES2 wrapper
	public static void Save(string tag, object data){
		// Each wrapper builds the same key shape, saveFile plus "?tag=" plus the tag, so all tags
		// share one save file and differ only by tag.
		ES2.Save(data, saveFile + "?tag=" + tag);
	}
	public static void Save(string tag, int[] data){
		ES2.Save(data, saveFile + "?tag=" + tag);
	}
	public static T Load<T>(string tag){
		return ES2.Load<T>(saveFile + "?tag=" + tag);
	}
	public static T[] LoadArray<T>(string tag){
		return ES2.LoadArray<T>(saveFile + "?tag=" + tag);
	}
	/// <summary>
	/// Passes outData to ES2 to be filled, rather than returning a new value.
	/// </summary>
	public static void LoadT<T>(string tag, T outData) where T : class{
		ES2.Load(saveFile + "?tag=" + tag, outData);
	}
	public static bool Exists(string tag){
		return ES2.Exists(saveFile + "?tag=" + tag);
	}
	public static void Delete(string tag){
		ES2.Delete(saveFile + "?tag=" + tag);
	}
	// ES2 wrapper ここまで

	/// デバイスのIDを取る
	public static string GetDeviceID(){
		// Reads the secure "android_id" setting through the Java bridge via the current activity's
		// content resolver, so it depends on running in the Android player.
		AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject obj_bContenResolver = obj_Activity.Call<AndroidJavaObject> ("getContentResolver");
		AndroidJavaClass cls_Secure = new AndroidJavaClass ("android.provider.Settings$Secure");
		string android_id = cls_Secure.CallStatic<string>("getString",obj_bContenResolver,"android_id");
		return android_id;
	}

	// スリープ等
	public static IEnumerator Wait(System.Action action, float waitTime){
		yield return new WaitForSeconds (waitTime);
		action();
	}
	/// <summary>
	/// Polls unscaled real time every frame, so the action still fires when Time.timeScale is 0,
	/// unlike Wait, which uses scaled WaitForSeconds.
	/// </summary>
	public static IEnumerator WaitForRealSeconds(System.Action action, float time){
		float start = Time.realtimeSinceStartup;
		while(Time.realtimeSinceStartup < start + time){
			yield return null;
		}
		action();
	}

	// フェードアウト中にオブジェクトを削除する
	public static IEnumerator FadeOut(float time, GameObject g){
		yield return new WaitForSeconds (time);
		// The fade and the second wait both last 0.3 seconds, so Destroy runs only after the fade
		// has finished.
		iTween.FadeTo (g, 0f, 0.3f);
		yield return new WaitForSeconds (0.3f);
		Object.Destroy (g);
	}

	public static IEnumerator Share(string name){
		// ファイルが完成するのを待つ
		long filesize = 0;
		int count = 0;
		yield return new WaitForSeconds(0.1f);
		// After a 0.1 second wait, polls for up to 30 frames until the file has a nonzero length;
		// exceptions such as a not-yet-existing file are logged and retried, and the share runs
		// even if the size never became nonzero.
		while(filesize == 0 && count++ < 30){
			yield return null;
			try{
				System.IO.FileInfo fi = new System.IO.FileInfo (Application.persistentDataPath+"/"+name);
				if(fi != null){
					filesize = fi.Length;
				}
			}catch(System.Exception e){
				Log.p(e.Message);
			}
		}
		string body = M.Str ("ハッシュタグ");
		SocialConnector.Share (body, shareURL + "?lan="+language, Application.persistentDataPath+"/"+name);
	}

	// 翻訳系
	public static void AddLocalizableText(Text obj){
		// Stores the untranslated text as the key so later language changes translate from the
		// original; adding the same Text twice throws in Dictionary.Add.
		textObjects.Add (obj, obj.text);
		obj.text = Str (obj.text);
	}
	public static void ChangeLanguage(string lang){
		// An unrecognized code leaves language unchanged, but every registered text is still
		// refreshed.
		switch(lang){
		case "jp":
			language = SystemLanguage.Japanese;
			break;
		case "en":
			language = SystemLanguage.English;
			break;
		case "de":
			language = SystemLanguage.German;
			break;
		case "kr":
			language = SystemLanguage.Korean;
			break;
		case "cn":
			language = SystemLanguage.Chinese;
			break;
		}
		// The keys are copied first because removing destroyed Text entries while enumerating Keys
		// directly would throw.
		var list = new List<Text> (M.textObjects.Keys);
		foreach (Text text in list)
		{
			if (text == null)
				textObjects.Remove (text);
			else
				text.text = M.Str (textObjects [text]);
		}
	}
	// {文字列}は配列で展開して後で翻訳する
	public static string Str(string type){
		// Braced segments are replaced from last to first so earlier match indices stay valid
		// after Remove and Insert, and each inner key is translated recursively; for "{a} x {b}",
		// only a and b are looked up, and " x " is kept as is.
		var reg = new System.Text.RegularExpressions.Regex ("{[^}]*}");
		var captures = reg.Matches(type);
		if(captures.Count > 0){
			var ret = type;
			for(int i=captures.Count-1;i>=0;i--){
				var group = captures[i].Groups[0];
				Log.p(group.Index + group.Value);
				ret = ret.Remove(group.Index, group.Length);
				ret = ret.Insert(group.Index, Str(group.Value.Substring(1,group.Length-2)));
			}
			return ret;
		}
		// When no entry matches, the key itself is returned untranslated.
		Master.LANG lang = master.lang.Find(d=>d.type == type);
		if (lang == null)
			return type;
		switch(language){
		case SystemLanguage.Japanese:
			return lang.jp;
		case SystemLanguage.German:
			// German, Korean and Chinese fall back to English when their entry is empty, Japanese
			// has no fallback, and any other language gets English.
			return lang.de==string.Empty ? lang.en : lang.de;
		case SystemLanguage.Korean:
			return lang.kr==string.Empty ? lang.en : lang.kr;
		case SystemLanguage.Chinese:
			return lang.cn==string.Empty ? lang.en : lang.cn;
		default:
			return lang.en;
		}
	}

	public static string StatusValue(string type, int value){
		string r = M.Str(type + "_s") + " ";
		switch(type){
		case "hit":
		case "cri":
		case "speed":
			// These stats are stored in tenths, so 125 shows as "12.5"; input is stored in
			// hundredths of a second, so 150 shows as "1.5" followed by the translated "秒".
			r += (value/10f).ToString();
			break;
		case "input":
			r += (value/100f).ToString() + M.Str("秒");
			break;
		default:
			r += value.ToString();
			break;
		}
		return r;
	}

	/// クエストのレア度とアイテムのレア度でマッチング
	public static int DropRateFromDropRank(int questDropRank, int gearDropRank){
		// Uses the difference of gear rank minus quest rank: -2 or less gives 10, -1 or 0 gives
		// 100, 1 to 4 give 50, 20, 8 and 3, and 5 or more gives 0; quest 3 with gear 5 gives 20.
		if(gearDropRank - questDropRank <= -2) return 10;
		switch(gearDropRank - questDropRank) {
		case -1:
		case 0:
			return 100;
		case 1:
			return 50;
		case 2:
			return 20;
		case 3:
			return 8;
		case 4:
			return 3;
		default:
			return 0;
		}
	}

	/// クエストの討伐レア配列からランダムに1つ返す(おおげの場合は複数)
	public static int CalcGearDrop(Master.QUEST questData){
		
		// ドロップ率抽選
		if(Random.Range(1,101) > questData.dropRate){
			// dropRate acts as a percent because the roll is 1 to 100; 30 gives a 30% chance, and
			// 100 or more always passes.
			Log.p("------ドロップなし-----  quest:" + questData.id);
			return 0;
		}
		// クエストに出てくる敵を全員取り出す
		List<int> gearList = new List<int>();
		// Slots 0 to 3 come from the enemy array and slot 4 is the boss, with 0 marking an empty
		// slot; duplicates are kept, so gear carried by several enemies is likelier in the final
		// pick.
		for(int i=0;i<5;i++){
			Master.ENEMY enemyData;
			if(i==4){
				if(questData.boss==0) continue;
				enemyData = master.enemy.Find(e=>e.id == questData.boss);
			}else{
				if(questData.enemy[i]==0) continue;
				enemyData = master.enemy.Find(e=>e.id == questData.enemy[i]);
			}

			if(enemyData.weapon!=0) gearList.Add(enemyData.weapon);
			if(enemyData.armor!=0) gearList.Add(enemyData.armor);
			if(enemyData.shield!=0) gearList.Add(enemyData.shield);
			if(enemyData.wing!=0) gearList.Add(enemyData.wing);
			// ドロップアイテムもドロップすることがある
			if(enemyData.drop!=0) gearList.Add(enemyData.drop);
		}
		// 重複する部分を外して重み付けして配列を作る
		int maxRate = 0;
		// Holds one weight per distinct dropRank, taken from its first occurrence; its iteration
		// order drives the roulette below.
		var list = new Dictionary<int, int>();
		foreach(int id in gearList){
			Master.GEAR gearData = master.gear.Find(d=>d.id == id);
			if(list.ContainsKey(gearData.dropRank)) continue;
			int rate = DropRateFromDropRank (questData.dropRank, gearData.dropRank);
			list.Add(gearData.dropRank, rate);
			maxRate += rate;
		}
		// 重み付け中でアイテムを選択
		int dropRank = 0;
		// Roulette selection: with {2:100, 4:20}, maxRate is 120, so r=110 passes rank 2, leaving
		// r=10, which selects rank 4. If maxRate is 0, dropRank stays 0.
		int r = Random.Range(1, maxRate + 1);
		foreach (KeyValuePair<int, int> d in list) {
			if (d.Value >= r) {
				dropRank = d.Key;
				break;
			}else{
				r -= d.Value;
			}
		}
		// 選択したdropRankに1致する装備の中から1つ選択
		List<int> gearList2 = gearList.FindAll(d=>master.gear.Find(g=>g.id==d).dropRank==dropRank);
		if(gearList2.Count == 0) return 0;
		int dropID = gearList2[Random.Range (0, gearList2.Count)];
		Log.p("------ドロップ○-----  quest:" + questData.id + "  " + dropID + "  " + master.gear.Find(g=>g.id==dropID).name);
		return(dropID);
	}

	public static int CalcMixCost(string type, BagGear baseItem, BagGear addItem){
		Master.GEAR gearData = master.gear.Find(d=>d.id==baseItem.baseId);
		switch(type){
		// 通常合成
		case "normalMix":
			// Scales price by 100% plus both pluses: price 1000 with pluses 1 and 2 costs
			// 1000*103/100 = 1030.
			return (int)(gearData.price * (100 + baseItem.plus + addItem.plus) / 100f);
		// 強化石
		case "texture":
			// Integer price/20 capped at 20: 300 gives 15, and 1000 gives 20.
			return Mathf.Min(20, gearData.price / 20);
		default:
			return 0;
		}
	}

	public static int CalcSellPrice(BagGear item){
		Master.GEAR gearData = master.gear.Find(d=>d.id==item.baseId);
		// Each add or fix option multiplies the price by 1.5: price 1000, plus 1 and one add
		// option gives 1000*6/10*1.5 = 900.
		return (int)(gearData.price * (5 + item.plus) / 10 * (1 + item.addType.Count * 0.5) * (1 + item.fixType.Count * 0.5));
	}

	public static BagGear MakeEmptyGear(string type){
		return (new BagGear () {
			baseId = master.gear.Find(d=>d.type==type && d.name=="empty").id
		});
	}

	/// 装備やそのオプションは乱数で求める
	public static BagGear MakeGear(int baseId, bool isBaseItem=false, bool isFirst=false){
		Master.GEAR gearData = master.gear.Find(g=>g.id==baseId);
		if(baseId == 0) return null;
		BagGear gear = new BagGear ();
		// The id is the current UTC tick count as a string.
		gear.id = System.DateTime.UtcNow.Ticks.ToString();
		gear.texture = gearData.name;
		gear.baseId = baseId;
		// Non-base items get a random 0–25% bonus on attack and defense, truncated to int.
		gear.baseAtk = (int)(gearData.atk * (1 + (isBaseItem ? 0 : Random.Range(0f, 0.25f))));
		gear.baseDef = (int)(gearData.def * (1 + (isBaseItem ? 0 : Random.Range(0f, 0.25f))));

		// 強化は通常で0.3／適正1／プレミアム2
		int plusRate = Random.Range (1, 101);
		// First items always get 0.3; otherwise a roll of 1–50 gives 0.3, 51–90 gives 1, and
		// 91–100 gives 2.
		gear.plus = isFirst || plusRate <= 50 ? 0.3f : plusRate <= 90 ? 1 : 2;

		// 追加効果と固定ダメージを作成 addTypeとfixTypeは同じかも知らないのでかぶっても修正しない
		int rank = Mathf.Min (gearData.buyRank, gearData.dropRank);
		// Only items that are neither base nor first can get an add option, with a chance of
		// addRate percent.
		if(!isBaseItem && !isFirst && Random.Range (1, 101) <= gearData.addRate) {
			var type = GetOptionType();
			gear.addType.Add (type);
			gear.addValue.Add (GetOptionValue (gearData.type, type, rank));
		}
		// A first item always gets an "input" fix at four times the value; other items, base items
		// included, get a random fix at fixRate percent and double the value.
		if(Random.Range (1, 101) <= gearData.fixRate || isFirst) {
			var type = isFirst ? "input" : GetOptionType();
			gear.fixType.Add (type);
			gear.fixValue.Add (GetOptionValue (gearData.type, type, rank) * (isFirst ? 4 : 2));
		}
		return gear;
	}

	/// オプションタイプをランダムに返す
	public static string GetOptionType(){
		var types = new string[]{"hp", "atk", "def", "cri", "criD", "hit", "power", "speed", "input"};
		return types [Random.Range (0, types.Length)];
	}
	/// オプションの値（武器は値が高い）
	public static int GetOptionValue(string itemType, string optionType, int itemRank){
		// Unknown item types keep 0 here, which makes every option value 0.
		float gearRate = 0f;
		switch(itemType){
		case "weapon":
			gearRate = 1f;
			break;
		case "armor":
			gearRate = 1f;
			break;
		case "shield":
			gearRate = 0.7f;
			break;
		case "wing":
			gearRate = 0.7f;
			break;
		}
		double baseValue;
		switch(optionType){
		case "hp":
			// For rank 10: hp is 88, atk or def is 100/8=12+5=17 by integer division, power or
			// speed is 12, input is 8, and other types are 17; each is then multiplied by gearRate
			// and 1.00–1.30 and truncated, so weapon hp ranges from 88 to 114.
			baseValue = itemRank * itemRank * 0.63 + 25;
			break;
		case "atk":
		case "def":
			baseValue = (itemRank * itemRank / 8) + 5;
			break;
		case "power":
		case "speed":
			baseValue = itemRank * 0.7 + 5;
			break;
		case "input":
			baseValue = 8;
			break;
		default:
			baseValue = itemRank + 7;
			break;
		}
		return (int)(baseValue * gearRate * Random.Range (1.00f, 1.30f));
	}

	/// 装備をバッグに追加
	public static void PutGearIntoBag(Bag bag, BagGear item, bool save=true){
		Master.GEAR gearData = master.gear.Find(g=>g.id==item.baseId);
		// An unknown type is added to no list, but the bag is still saved whole under the "bag"
		// tag.
		switch(gearData.type){
		case "weapon":
			bag.weapon.Add (item);
			break;
		case "armor":
			bag.armor.Add (item);
			break;
		case "shield":
			bag.shield.Add (item);
			break;
		case "wing":
			bag.wing.Add (item);
			break;
		}
		Log.p("アイテム追加　" + gearData.name);
		if(save) Save ("bag", bag);
	}
	/// 2つを混ぜる
	public static BagGear MixGear(BagGear baseGear, BagGear addGear){
		BagGear result = Lib.DeepClone (baseGear) as BagGear;
		result.plus += addGear.plus;

		// 追加効果の混ぜ合わせ
		if(addGear.addType.Count > 0){
			for(int i=0;i<result.addType.Count;i++){
				// A shared type gives base*0.9 + add*0.7, rounded half away from zero: 10 and 6
				// give 13.2, which becomes 13; a type only on the base gives 10*0.9 = 9.
				float add = (baseGear.addValue [i] * MixBaseRate);
				if(addGear.addType.IndexOf (baseGear.addType[i]) >= 0){
					add += addGear.addValue [addGear.addType.IndexOf (baseGear.addType [i])] * MixAddRate;
				}
				result.addValue [i] = (int)System.Math.Round(add, System.MidpointRounding.AwayFromZero);
			}
			for(int i=0;i<addGear.addType.Count;i++){
				if(baseGear.addType.IndexOf(addGear.addType[i]) == -1){
					// New types are inserted before the first existing type ranked later by
					// AddTypeStringValue, so [hp, cri] plus def gives [hp, def, cri].
					int newIndex = result.addType.FindIndex (d=>CompareAddType(d, addGear.addType [i]) > 0);
					result.addType.Insert (newIndex == -1 ? result.addType.Count : newIndex, addGear.addType[i]);
					result.addValue.Insert (newIndex == -1 ? result.addValue.Count : newIndex, (int)System.Math.Round ((addGear.addValue [i] * MixAddRate), System.MidpointRounding.AwayFromZero));
				}
			}
		}
		// Only the first fix option of addGear carries over, and only while the result has fewer
		// than three.
		if(result.fixType.Count < 3 && addGear.fixType.Count > 0){
			result.fixType.Add(addGear.fixType[0]);
			result.fixValue.Add(addGear.fixValue[0]);
		}
		return result;
	}
	private static int CompareAddType(string a, string b){
		return AddTypeStringValue (a) - AddTypeStringValue (b); 
	}
	/// <summary>
	/// Fixed sort order for add options; unknown strings rank 9, after all known ones.
	/// </summary>
	private static int AddTypeStringValue(string s){
		switch(s){
		case "hp":
			return 0;
		case "atk":
			return 1;
		case "def":
			return 2;
		case "power":
			return 3;
		case "cri":
			return 4;
		case "criD":
			return 5;
		case "hit":
			return 6;
		case "speed":
			return 7;
		case "input":
			return 8;
		}
		return 9;
	}

	/// 装備しているかどうかを返す
	public static bool EquipThis(PlayerStatus status, string gearId){
		return status.weaponId () == gearId || status.armorId () == gearId || status.shieldId () == gearId || status.wingId () == gearId;
	}

	/// 防御力でダメージを軽減
	public static float CalcDamageByDef(float damage, int atk, int def){
		// ダメージ計算式　(ダメージ^1.4)* 50/( 守備^ 1.2 + ダメージ+ 200) 
		float r = Mathf.Round(Mathf.Pow(damage, 1.4f)* 50/( Mathf.Pow(def,1.2f) + damage+ 200));
		return r;
	}

	public static int getAttackLVupCost(int baseCost, int lv){
		// Level 0 costs baseCost; otherwise the cost is integer baseCost*(lv+20)/40, so base 100
		// gives 52 at level 1, 100 at level 20 and 200 at level 60.
		return (lv == 0 ? baseCost : baseCost * (lv + 20) / 40);
	}

	public static int getSkillDamage(int baseDamage, int lv){
		// Starts at 95% and adds 5% per level: level 1 gives 100%, and level 11 turns 100 into
		// 150.
		return (int)(baseDamage * (0.95 + (lv * 0.05)));
	}

	// testcode
	public static BagGear MakeGearTest(int baseId, string addType, int addValue){
		// Unlike MakeGear, nothing is random: stats come straight from the master data, plus is
		// 0.3, and exactly the given add option is attached.
		Master.GEAR gearData = master.gear.Find(g=>g.id==baseId);
		if(baseId == 0) return null;
		BagGear gear = new BagGear ();
		gear.id = System.DateTime.UtcNow.Ticks.ToString();
		gear.texture = gearData.name;
		gear.baseId = baseId;
		gear.baseAtk = gearData.atk;
		gear.baseDef = gearData.def;
		gear.plus = 0.30f;
		gear.addType.Add (addType);
		gear.addValue.Add (addValue);
		return gear;
	}

}
