/*
 * Runs one battle scene. Start builds a pool of inactive enemy objects from the quest data. A
 * one-second coroutine releases them onto the stage, and each Update resolves the hits gathered
 * through AddHitCandidate, moves the enemies toward the player and queues their attacks. The
 * string field status ("play", "tutorial", "pause", "gameover", "clear", "changingScene") gates
 * the spawning, the per-frame loops and the end sequence. GameEnd switches into an end state only
 * once: it slows time, grants and saves rewards, and LateUpdate later shows either an interstitial
 * ad or the result panel. Pausing, resuming, scene changes and the rewarded-video callbacks all go
 * back through status.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TouchScript;
using TouchScript.Gestures;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;

public class QuestController : MonoBehaviour
{
    public static int comboNum = 0;
	/// <summary>
	/// Enemies that are active on the stage. The movement loop in Update, the spawn weighting in
	/// AddEnemy and the clear check in onEnemyDie all read this list.
	/// </summary>
	List<Transform> enemyList = new List<Transform>();
	/// <summary>
	/// Key i holds the unspawned objects for quest enemy slot i, and key questData.enemy.Length
	/// holds the boss when there is one. Every slot gets a list, even an empty one, so the keys
	/// from 0 upward have no gaps.
	/// </summary>
	Dictionary<int, List<Transform>> enemyPool = new Dictionary<int, List<Transform>>();
	public string status = "play";
	/// <summary>
	/// Holds the status that Stop replaces with "pause", so OnApplicationPause can hand it back to
	/// Resume.
	/// </summary>
	string prevStatus = "play";
	float enemyStartX = 2.5f;
	public int comboCount { get; private set; }

    /// <summary>
    /// Targets each slash has touched since the last Update. A target appears only once per slash,
    /// and the whole table is cleared at the end of every Update.
    /// </summary>
    Dictionary<SlashData, List<CharacterImpl>> hitCandidates = new Dictionary<SlashData, List<CharacterImpl>>();
	Dictionary<string, Image> inputableIcon = new Dictionary<string, Image>();
    public AdfurikunUtility ad;
    public AdfurikunMovieRewardUtility videoAd;
    public Text comboText;
    GameObject comboImage;
	public Text stateText;
	Camera camera;
    public SpriteRenderer gameoverImage;
    public SpriteRenderer gameClearImage;
    public GameEndPanel gameEndPanel;
    public GameObject reviewPanel;
    public GameObject pausePanel;
    public GameObject pauseButton;
    public Transform stage;
	public ParticleSystem[] hitEffect;
	public Transform enemyPrefab;
	public Text damageTextPrefab;
    public SelfController selfCharacter;
    Slider HPBar;
    Slider HPBarBoss;
    PlayerStatus playerStatus;
    int hitSumCount = 0;
    public Text testText;
    float endTime;
    Master.QUEST questData;
    Transform inputHistory;
    float startTime;
    public GameObject tutorialPanel;
    bool showingInterAd = false;

	/// <summary>
	/// Runs before Start, so the saved status and equipment textures reach the self character
	/// first. Each key is applied only when M.Exists reports it. The UI objects below are looked up
	/// by absolute scene path, so renaming or moving any of them breaks this lookup.
	/// </summary>
	void Awake(){
        if (M.Exists("playerStatus"))
        {
            selfCharacter.character.SetStatus(M.Load<PlayerStatus>("playerStatus"));
        }
        if (M.Exists("unitName"))
        {
            selfCharacter.character.UpdateTextures("unit", M.Load<string>("unitName"));
        }
        if (M.Exists("weaponName"))
        {
            selfCharacter.character.UpdateTextures("weapon", M.Load<string>("weaponName"));
        }
        if (M.Exists("armorName"))
        {
            selfCharacter.character.UpdateTextures("armor", M.Load<string>("armorName"));
        }
        if (M.Exists("shieldName"))
        {
            selfCharacter.character.UpdateTextures("shield", M.Load<string>("shieldName"));
        }
        if (M.Exists("wingName"))
        {
            selfCharacter.character.UpdateTextures("wing", M.Load<string>("wingName"));
        }

		// These keys are the input names that ShowInputable and ShowInputHistory use to index the
		// icons.
		inputableIcon.Add("up", GameObject.Find("/Canvas/up").GetComponent<Image>());
		inputableIcon.Add("down", GameObject.Find("/Canvas/down").GetComponent<Image>());
		inputableIcon.Add("right", GameObject.Find("/Canvas/right").GetComponent<Image>());
		inputableIcon.Add("left", GameObject.Find("/Canvas/left").GetComponent<Image>());
		inputableIcon.Add("tap", GameObject.Find("/Canvas/tap").GetComponent<Image>());
	    inputHistory = GameObject.Find("/CanvasBack/inputHistory").transform;
        HPBar = GameObject.Find("/CanvasBack/HPBar").GetComponent<Slider>();
        HPBarBoss = GameObject.Find("/CanvasBack/HPBarBoss").GetComponent<Slider>();

        camera = GameObject.Find("/Main Camera").GetComponent<Camera>();
        pauseButton = GameObject.Find("/Canvas/Button_pause");
        comboImage = GameObject.Find("/Canvas/comboImage");
        comboImage.SetActive(false);
        comboText = GameObject.Find("/Canvas/comboNum").GetComponent<Text>();
        comboText.gameObject.SetActive(false);
	}

	/// <summary>
	/// questData must be set before PoolEnemys, which reads its enemy ids and counts. AddEnemy
	/// decrements questData.enemyNum, and GameEnd compares those counts against the master quest
	/// entry, so questData holds the result of Lib.DeepClone and not the master entry itself.
	/// </summary>
	void Start () {
        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        videoAd = GameObject.Find("/AdfurikunMovieRewardUtility").GetComponent<AdfurikunMovieRewardUtility>();
        ad = GameObject.Find("/AdfurikunUtility").GetComponent<AdfurikunUtility>();
        questData = (Master.QUEST)Lib.DeepClone(M.master.quest.Find(d => d.id == M.currentQuestID));
        playerStatus = M.Load<PlayerStatus>("playerStatus");
        PoolEnemys();
        StartCoroutine(UpdateEnemy());
        Log.p("クエストスタート  " + M.currentQuestID);
        ShowInputable();
        // Random.Range(0, 2) returns 0 or 1, so "battle" and "battle2" are equally likely. Update
        // uses the same choice when it restarts the music after a pause.
        Sound.Instance.PlayBGM("battle" + (UnityEngine.Random.Range(0, 2) == 1 ? "2" : ""), false, 0);
		comboCount = 0;
        gameEndPanel.gameObject.SetActive(false);
        showingInterAd = false;
        // Clears the previous screenshot so the one GameEnd captures is the only one that
        // ShareClearImage can send.
        System.IO.File.Delete(Application.persistentDataPath + "/" + M.clearImagePath);
        startTime = Time.time;
        ShowHPBar(true);
        UpdateBossHPBar();
        // The tutorial sets status to "tutorial". UpdateEnemy keeps looping in that state but
        // spawns nothing, and Update returns before any battle logic.
        if(!M.Exists("tutorialFinished")) {
            OpenHowto();
        }
	}

	/// <summary>
	/// When the app comes back and the saved status was "play", nothing resumes here; the pause
	/// panel stays up until Resume is called from it.
	/// </summary>
	void OnApplicationPause(bool pause) {
		if (pause) {
			Stop();
		} else if (prevStatus != "play") {
			Resume(prevStatus);
		}
	}

    public void OpenHowto() {
        tutorialPanel.gameObject.SetActive(true);
        status = "tutorial";
    }

    /// <summary>
    /// Returns to play and records the tutorial flag, so Start will not open the tutorial again.
    /// </summary>
    public void CloseHowto() {
        tutorialPanel.gameObject.SetActive(false);
        status = "play";
        M.Save("tutorialFinished", true);
    }

	/// <summary>
	/// The lowercase ids of the current combo name the normal follow-up for each input, and the
	/// uppercase ids name the just-timing follow-up. If the input was already chosen (lastDir with
	/// nextInputFinished), its icon is filled: "_just_fill" yellow when a just mode is queued,
	/// "_just_fill" pale cyan when the just window is open and that attack is learned, otherwise
	/// "_fill". An input not yet chosen shows "_just" yellow in the just window, the plain sprite
	/// when the follow-up is learned, or black. The argument "no" skips the redraw.
	/// </summary>
	public void ShowInputable(string nextDir = "") {
		if (nextDir == "no") return;
		string[] inputs = new[] { "tap", "up", "down", "right", "left" };
		int[] justIds = new[] { selfCharacter.currentCombo.T, selfCharacter.currentCombo.U, selfCharacter.currentCombo.D, selfCharacter.currentCombo.R, selfCharacter.currentCombo.L };
		int[] comboIds = new[] { selfCharacter.currentCombo.t, selfCharacter.currentCombo.u, selfCharacter.currentCombo.d, selfCharacter.currentCombo.r, selfCharacter.currentCombo.l };
        var justFrame = selfCharacter.GetComponentInChildren<animationController>().justFrame;
        for (int i = 0; i < inputs.Length; i ++){
			// An id of 0 is checked before attackId is read (through the short-circuit &&), so a
			// combo lookup that finds nothing is never dereferenced for that input.
			var nextCombo = M.master.combo.Find(d => d.id == comboIds[i]);
			var nextJustCombo = M.master.combo.Find(d => d.id == justIds[i]);
			// Tap uses the circle sprite, and the four directions share the "up" sprites.
			string filename = inputs[i] == "tap" ? "circle" : "up";
            if (selfCharacter.lastDir == inputs[i] && selfCharacter.nextInputFinished) {
                if (selfCharacter.character.nextJustMode != "") {
                    inputableIcon[inputs[i]].sprite = Resources.Load<Sprite>("Texture/" + filename + "_just_fill");
                    inputableIcon[inputs[i]].color = Color.yellow;
                } else if(justFrame && (justIds[i] > 0 && playerStatus.attackIdList.Contains(nextJustCombo.attackId))){
                    inputableIcon[inputs[i]].sprite = Resources.Load<Sprite>("Texture/" + filename + "_just_fill");
                    inputableIcon[inputs[i]].color = new Color(0.7f, 1, 1);
                }else{
                    inputableIcon[inputs[i]].sprite = Resources.Load<Sprite>("Texture/" + filename + "_fill");
                    inputableIcon[inputs[i]].color = new Color(0.7f, 1, 1);
                }
            } else if (justFrame && (justIds[i] > 0 && playerStatus.attackIdList.Contains(nextJustCombo.attackId))) {
                inputableIcon[inputs[i]].sprite = Resources.Load<Sprite>("Texture/" + filename + "_just");
                inputableIcon[inputs[i]].color = Color.yellow;
			} else if (comboIds[i] > 0 && (playerStatus.attackIdList.Contains(nextCombo.attackId))) {
				inputableIcon[inputs[i]].sprite = Resources.Load<Sprite>("Texture/" + filename);
                // Green marks follow-ups from the neutral combo (attackId 0). Pale cyan marks
                // follow-ups in the middle of a chain.
                inputableIcon[inputs[i]].color = selfCharacter.currentCombo.attackId == 0? new Color(0f, 1f, 0) : new Color(0.7f, 1, 1);
			} else {
				inputableIcon[inputs[i]].sprite = Resources.Load<Sprite>("Texture/" + filename);
				inputableIcon[inputs[i]].color = Color.black;
			}
        }
	}


	/// <summary>
	/// Adds a filled copy of the input's icon to the history row. The first icon is green, a just
	/// input is yellow and any other is pale cyan. Once the row has more than 10 children the
	/// oldest is destroyed. Every call except "no" adds one to comboCount.
	/// </summary>
	public void ShowInputHistory(string dir = "") {
        if (dir != "no") {
            var filename = dir == "tap" ? "circle" : "up";
            var temp = Instantiate(inputableIcon[dir]);
            temp.sprite = Resources.Load<Sprite>("Texture/" + filename + (selfCharacter.character.currentJustMode != "" ? "_just":"") +"_fill");
            temp.color = inputHistory.childCount == 0 ? Color.green : ( selfCharacter.character.currentJustMode != "" ? Color.yellow : new Color(0.7f, 1, 1));
            temp.transform.SetParent(inputHistory, false);
            if (inputHistory.childCount > 10) Destroy(inputHistory.GetChild(0).gameObject);
            comboCount ++;
        }
    }

    /// <summary>
    /// Ends the current chain: it empties the history row, hides the combo counter and resets both
    /// comboCount and hitSumCount.
    /// </summary>
    public void onSelfCharacterIdle() {
        foreach(Transform child in inputHistory)  {
            Destroy(child.gameObject);
        }
        comboText.gameObject.SetActive(false);
        comboImage.SetActive(false);
        comboCount = 0;
        hitSumCount = 0;
    }

	/// <summary>
	/// Ticks once per second of scaled time. The loop ends for good once status is anything other
	/// than "play" or "tutorial" when it is checked.
	/// </summary>
	IEnumerator UpdateEnemy() {
		while (this.status == "play" || this.status =="tutorial") {
			yield return new WaitForSeconds(1.0f);
            if (status != "tutorial")AddEnemy();
		}
	}

	/// <summary>
	/// Creates one inactive object for each counted enemy in each slot. A slot with id 0 or count 0
	/// keeps an empty list, so onEnemyDie can index every key from 0 to Count-1. The boss is scaled
	/// by bossSize/100, so 150 gives 1.5.
	/// </summary>
	void PoolEnemys() {
        // 雑魚と敵と敵数をつっこむ
        for (int i = 0; i < questData.enemy.Length; i++) {
            enemyPool.Add(i, new List<Transform>());
            if (questData.enemy[i] == 0 || questData.enemyNum[i] == 0) continue;
            var enemy = M.master.enemy.Find(d => d.id == questData.enemy[i]);
            for(int j = 0; j < questData.enemyNum[i]; j++) {
                enemyPool[i].Add(PoolEnemy(enemy));
            }
        }
        if (questData.boss > 0) {
            enemyPool.Add(questData.enemy.Length, new List<Transform>());
            var boss = M.master.enemy.Find(d => d.id == questData.boss);
            enemyPool[questData.enemy.Length].Add(PoolEnemy(boss, questData.bossSize/100f, true));
        }
	}

    /// <summary>
    /// Places the instance under stage and copies speed, attack interval, attack id, SA and boss
    /// flag from the enemy data. The x position is randomized between 2.5 and 2.8. A boss also sets
    /// the boss bar's maximum to its starting hp.
    /// </summary>
    Transform PoolEnemy(Master.ENEMY enemyDat, float size = 1, bool isBoss = false) {
		Transform item = Instantiate(enemyPrefab, new Vector3(0, 1.13f, 0), Quaternion.identity) as Transform;
		item.SetParent(stage, false);
		item.gameObject.SetActive(true);
		CharacterImpl character = item.GetComponentInChildren<CharacterImpl>();
        character.setEnemyData(enemyDat, isBoss);
		character.transform.SetLocalPositionX(enemyStartX + UnityEngine.Random.Range(0f, 0.3f));
		character.transform.SetLocalPositionY(1.46f);
		EnemyController enemyController = item.GetComponent<EnemyController>();
        enemyController.move = enemyDat.speed;
        enemyController.attackInterval = enemyDat.attackInterval;
        enemyController.attackID = enemyDat.attackID;
        enemyController.SA = enemyDat.SA;
        enemyController.isBoss = isBoss;
        enemyController.transform.SetLocalScale(size, size,1);
		item.gameObject.SetActive(false);
        if (isBoss) {
            HPBarBoss.maxValue = character.status.hp;
        }
		return item;
	}

	/// <summary>
	/// Each slot that still has enemies left rolls once per tick. With no enemy on stage the roll
	/// is 0, so every such slot spawns one. Otherwise the roll is 1 to 100, and the slot spawns
	/// when enemyRate times adjust reaches it. adjust is 2 with one enemy, 1 with two, 0.5 with
	/// three, then falls by 0.1 per extra enemy down to 0 at eight. Example: rate 30 with four
	/// enemies gives 12, which is a 12% chance. enemyList grows inside the loop, so later slots see
	/// the updated count.
	/// </summary>
	void AddEnemy() {
        for(int i = 0; i < questData.enemy.Length; i++) {
            if (questData.enemy[i] == 0 || questData.enemyNum[i] == 0) continue;
            var rand = enemyList.Count == 0 ? 0 : UnityEngine.Random.Range(1, 101);
            var adjust = enemyList.Count == 1 ? 2f : enemyList.Count >= 3 ? Mathf.Max(0, 0.5f - (enemyList.Count - 3) * 0.1f) : 1;
            var pool = enemyPool[i];
            if (questData.enemyRate[i] * adjust < rand) continue;
            // Taking pool[0] depends on enemyNum[i] matching the pool size; both go down together,
            // one line apart.
            var enemy = pool[0];
            pool.RemoveAt(0);
			enemy.gameObject.SetActive(true);
            this.enemyList.Add(enemy);
            questData.enemyNum[i]--;
        }
        // ボスは敵が1体以下不可能性なら出す
        int all = 0;
        for(int i = 0; i < questData.enemy.Length; i++) {
            all += questData.enemyNum[i];
        }
        if (enemyList.Count + all <= 1 && questData.boss > 0 && enemyPool[questData.enemy.Length].Count > 0) {
            var pool = enemyPool[questData.enemy.Length];
            var enemy = pool[0];
            pool.RemoveAt(0);
			enemy.gameObject.SetActive(true);
            this.enemyList.Add(enemy);
            UpdateBossHPBar(true, -1);
        }
	}

	/// <summary>
	/// A target listed twice for one slash would be hit twice in Update, so duplicates are dropped.
	/// </summary>
	public void AddHitCandidate(SlashData slash, CharacterImpl c) {
		if (hitCandidates.ContainsKey(slash)) {
			if (hitCandidates[slash].Contains(c)) return;
			hitCandidates[slash].Add(c);
		} else {
			hitCandidates.Add(slash, new List<CharacterImpl>() { c });
		}
	}

	/// <summary>
	/// Update restores time when status is back to "play", "gameover" or "clear" but Stop had set
	/// timeScale to 0. For play and clear it also restarts music that Stop silenced. The tutorial
	/// state returns early, which freezes hits and movement.
	/// </summary>
	void Update () {
        if(status == "play" && Time.timeScale == 0) {
            Time.timeScale = 1;
            Sound.Instance.PlayBGM("battle" + (UnityEngine.Random.Range(0, 2) == 1 ? "2" : ""), false, 0);
        }
        if (status == "tutorial")return;
        if (status == "gameover" && Time.timeScale == 0) {
            Time.timeScale = 1;
        }
        if (status == "clear" && Time.timeScale == 0) {
            Time.timeScale = 1;
            Sound.Instance.PlayBGM("home");
        }
		// The keys are copied so the loop does not enumerate the live key collection while the
		// onAttacked handlers run.
		foreach (SlashData slash in new List<SlashData>(hitCandidates.Keys)) {
			// Targets are sorted by x, left first, so a slash with few hits left spends them on
			// the leftmost targets. Position gaps under 0.00001 truncate to 0 and count as equal.
			hitCandidates[slash].Sort((CharacterImpl a, CharacterImpl b) =>
				(int)(100000f*(a.transform.position.x - b.transform.position.x)));
			for (var i = 0; i < hitCandidates[slash].Count;i++){
				var impl = hitCandidates[slash][i];
                Log.p(impl.gameObject.tag + " impl  attackk可能性  自分order=" + impl.myid + "   相手index=" + slash.attackIndex + "    残hp:" + impl.status.hp);
                // When a slash has no hits left, it zeroes its entry in the target's attackedList
                // instead of dealing damage.
                if (slash.restHitNum <= 0) {
                    if (impl.attackedList.ContainsKey(slash.UniqueAttackIndex())) {
                        impl.attackedList[slash.UniqueAttackIndex()] = 0;
                    }
                    continue;
                }
				// Hit and avoid are on a 1000 scale. With hit 950 and avoid 100, a roll of 851 to
				// 1000 misses, which is 15%. A crit happens when cri is at least the roll, so cri
				// 50 gives 5%. A miss still deals 0.3 times the damage, a crit multiplies by
				// criDamage, and the base damage varies from 1.0 to 1.1 times.
				var isMiss = slash.hit - impl.status.avoid < UnityEngine.Random.Range(1, 1001);
				var isCritical = slash.cri >= UnityEngine.Random.Range(1, 1001);
				int damage = (int)(M.CalcDamageByDef(slash.damage * UnityEngine.Random.Range(1, 1.1f), slash.atk, impl.status.def) * (isMiss ? 0.3f : (isCritical? slash.criDamage : 1)));
                slash.restHitNum--;
                if (slash.tag == "Player")hitSumCount++;
                // そいつがattackされたときに記録
                if (impl.attackedList.ContainsKey(slash.UniqueAttackIndex())) {
                    impl.attackedList[slash.UniqueAttackIndex()] = slash.interval;
                } else {
                    impl.attackedList.Add(slash.UniqueAttackIndex(), slash.interval);
                }
                impl.status.hp -= damage;
				Log.p(impl.gameObject.tag + " impl  attackされた  自分order=" + impl.myid + "   相手index=" + slash.attackIndex  + "    残hp:" + impl.status.hp);
				// Knockback power varies from 1.0 to 1.2 times and is halved on a miss. It pushes
				// the damage text and is also passed on to onAttacked.
				var power = UnityEngine.Random.Range(1, 1.2f) * slash.power * (isMiss ? 0.5f: 1f);
				if (damage > 0) {
                    // The direction runs from a point at y = -3 under the slash to the target, so
                    // the text flies up and away from the attacker.
                    var dir = impl.transform.position - new Vector3(slash.transform.position.x, -3);
					var damageText = Instantiate(damageTextPrefab, dir, Quaternion.identity) as Text;
					damageText.text = damage.ToString();
					damageText.transform.SetParent(GameObject.FindGameObjectWithTag("Canvas").transform, false);
		            damageText.transform.SetSiblingIndex(0);
					damageText.transform.SetPosition(impl.transform.position.x, impl.transform.position.y + 1, 0);
                    damageText.GetComponent<Rigidbody2D>().AddForce(dir.normalized * Mathf.Min(power, 500));
                    // Raises the collider by 0, 10, 20, 30 or 40 so damage texts landing together
                    // do not stack exactly.
                    damageText.GetComponent<BoxCollider2D>().offset = new Vector2(damageText.GetComponent<BoxCollider2D>().offset.x, damageText.GetComponent<BoxCollider2D>().offset.y + UnityEngine.Random.Range(0, 5) * 10);
					if (impl.gameObject.tag == "Player") {
						damageText.color = isMiss ? M.playerMissColor : (isCritical ? M.playerCriticalColor : M.playerDamageColor);
					} else {
						damageText.color = isMiss ? M.enemyMissColor : (isCritical ? M.enemyCriticalColor : M.enemyDamageColor);
					}
					// Lifetime is 1 + power/400/mass seconds, so power 400 on mass 2 lives 1.5 s.
					Destroy(damageText.gameObject, 1 + power / 400 / impl.rb.mass); 
				}
				var hitObj = getHitEffect(slash.data.hitEffect);
				hitObj.gameObject.SetActive (true);
                hitObj.transform.SetPosition(impl.transform.position.x, impl.transform.position.y + 0.5f);
				hitObj.Play ();
                Sound.Instance.PlaySE(slash.data.hitSE);
                object[] arg = new object[]{
                    slash,
                    power,
                    isMiss
                };
                // The target's parent gets the slash, the power and the miss flag packed in one
                // object array.
                impl.transform.parent.SendMessage("onAttacked", arg);
			}
			hitCandidates[slash].Clear();
		}
		hitCandidates.Clear();
        ShowHPBar();
		for(int i = 0; i < enemyList.Count; i++){
            var enemy = enemyList[i].GetComponent<EnemyController>();
			enemy.stopTime -= Time.deltaTime;
            // An enemy that has fallen below -100 is destroyed once the battle has ended. During
            // the battle it is put back on the stage instead. i-- keeps the index on the next
            // enemy after the removal.
            if (enemy.character.transform.localPosition.y < -100){
                if(status == "gameover" || status == "clear"){
                    enemyList.Remove(enemy.transform);
                    i--;
                    Destroy(enemy.gameObject);
                }else{
                    enemy.character.transform.SetLocalPosition(0, 0.43f, 0);
                    enemy.character.rb.velocity = new Vector2(0, 0);
                    enemy.character.transform.SetLocalPosition(UnityEngine.Random.Range(0, 5) / 10f, 2, 0);
                }
            }
            // The boss bar shows the boss's current hp and follows it on screen, because the
            // viewport point is used as both anchors.
            if (enemy.isBoss)  {
                UpdateBossHPBar(true, enemy.character.status.hp);
                var point = camera.WorldToViewportPoint(enemy.character.transform.position);
                HPBarBoss.GetComponent<RectTransform>().anchorMin = point;
                HPBarBoss.GetComponent<RectTransform>().anchorMax = point;
            }
            // A positive stopTime freezes the enemy. When it drops below zero, an idle enemy that
            // is not walking starts its walk animation.
            if (enemy.stopTime > 0) continue;
            if (enemy.stopTime < 0 && enemy.character.isIdle && !enemy.character.isWalking)enemy.character.CrossFade("anim_walk", 0.2f);
            var dis = enemy.character.transform.position.x - selfCharacter.character.transform.position.x;
            var attackDistance = 2f;
            // Walking moves the enemy left at move units per second. During play an enemy to the
            // left of the player walks right instead; after the battle ends every enemy walks
            // left.
            if(enemy.character.isWalking)enemy.character.transform.SetPositionX(enemy.character.transform.position.x - enemy.move * Time.deltaTime * (dis < 0 && status == "play" ? -1 : 1));
            if (status != "play") continue;
            // An enemy attacks when it is less than 2 units to the right of the player (or
            // anywhere to its left), its interval since prevAttackTime has passed, and it is
            // walking or idle.
            if (enemy.attackable && dis < attackDistance && (Time.time - enemy.character.prevAttackTime > enemy.attackInterval)) {
                if (enemy.character.isWalking || enemy.character.isIdle) {
                    Log.p("攻撃開始　距離：" + dis + "   " + enemy.character.transform.position.x);
                    var attack = M.master.attack.Find(d => d.id == enemy.attackID);
                    enemy.character.AddAttackQue(enemy.attackID, attack.animation);
                    enemy.character.prevAttackTime = Time.time;
                }
            }
		}
        // The counter appears from a two-input chain. Its color is white below 10, yellow below 20
        // and orange after that.
        if (!comboImage.activeSelf && comboCount >= 2) {
            comboImage.SetActive(true);
            comboText.gameObject.SetActive(true);
        }
        if (comboText.gameObject.activeSelf) {
            comboText.text = comboCount.ToString();
            comboText.color = comboCount < 10 ? Color.white : (comboCount < 20 ? Color.yellow : new Color(1f, 0.5f, 0));
        }

	}

	/// <summary>
	/// The quest is cleared only when the stage is empty and every pool list, the boss pool
	/// included, is empty.
	/// </summary>
	public void onEnemyDie(Transform enemyObject){
		enemyList.Remove (enemyObject);

        if (enemyList.Count > 0)return; 
        for(int i = 0; i < enemyPool.Count; i++){
            if (enemyPool[i].Count > 0)return;
        }
        if (HPBarBoss.gameObject.activeSelf)UpdateBossHPBar(true, 0);
        GameEnd("clear");
	}

    /// <summary>
    /// The first call sets the bar's maximum from the saved status and paints it green. Later calls
    /// recolor only when hp crosses a threshold, by comparing the new ratio with the bar's previous
    /// value. Example: max 100, previous 25, new 15 gives 0.15 &lt; 0.2 while 0.25 &gt;= 0.2, so
    /// the bar turns red. Healing back above a threshold does not recolor it.
    /// </summary>
    void ShowHPBar(bool isFirst = false) {
        float dangerRate = 0.4f;
        float pinchRate = 0.2f;
        if (isFirst) {
            HPBar.maxValue = playerStatus.hp;
            HPBar.value = HPBar.maxValue;
            var Fill = HPBar.transform.Find("Fill Area/Fill").GetComponent<Image>();
            Fill.color = new Color(0.5f,0.9f,0.5f);
            var Background = HPBar.transform.Find("Background").GetComponent<Image>();
            Background.color = new Color(0, 0.6f, 0.15f);
        } else if(selfCharacter.character.status.hp / HPBar.maxValue < pinchRate) {
            // 危機になったときしかcolor書かない
            if (HPBar.value / HPBar.maxValue >= pinchRate) {
                var Fill = HPBar.transform.Find("Fill Area/Fill").GetComponent<Image>();
                Fill.color = new Color(1, 0.5f, 0.5f);
                var Background = HPBar.transform.Find("Background").GetComponent<Image>();
                Background.color = new Color(0.7f, 0f, 0);
            }
        } else if (selfCharacter.character.status.hp / HPBar.maxValue < dangerRate) {
            // 危機になったときしかcolor書かない
            if (HPBar.value / HPBar.maxValue >= dangerRate) {
                var Fill = HPBar.transform.Find("Fill Area/Fill").GetComponent<Image>();
                Fill.color = new Color(1, 1, 0.5f);
                var Background = HPBar.transform.Find("Background").GetComponent<Image>();
                Background.color = new Color(0.6f, 0.6f, 0);
            }
        }
        HPBar.value = selfCharacter.character.status.hp;
    }

    /// <summary>
    /// The bar is hidden unless show is true, and an hp of -1 leaves its value unchanged.
    /// </summary>
    void UpdateBossHPBar(bool show = false, int hp = -1) {
        HPBarBoss.gameObject.SetActive(show);
        if (hp != -1) {
            HPBarBoss.value = hp;
        }
    }

    /// <summary>
    /// After the battle ends, the time scale climbs from 0.1 by 0.04 per frame once 0.15 s have
    /// passed, reaching 1 after 23 frames. After 1.5 s, a player without enough stamina to replay
    /// gets an interstitial with a 1 in intersAdFrequency chance; otherwise the result panel opens.
    /// showingInterAd and the panel check keep this from firing again.
    /// </summary>
    void LateUpdate() {
        if (status == "changingScene")return;
        if (status == "gameover" || status == "clear") {
            if (Time.timeScale < 1 && Time.time - endTime > 0.15f) {
                Time.timeScale = Mathf.Min(1, Time.timeScale + 0.04f);
            }
            if (!showingInterAd && !gameEndPanel.gameObject.activeSelf && Time.time - endTime > 1.5f) {
                if (playerStatus.stamina < questData.stamina && UnityEngine.Random.Range(0, M.intersAdFrequency) == 0) {
                    showingInterAd = true;
                    StartCoroutine(M.Wait(ShowInterAd, 2));
                } else {
                    ShowGameEndPanel();
                }
            }
        }
    }

	/// <summary>
	/// A second call after gameover or clear returns at once, so rewards are granted only once.
	/// Money and exp start at the quest values plus up to 10%.
	/// </summary>
	public void GameEnd(string _status){
        if (status == "gameover" || status == "clear") return; 
		status = _status;
        endTime = Time.time;
        Time.timeScale = 0.1f;
        int money = (int)(questData.money * (1 + UnityEngine.Random.Range(0, 0.1f)));
        int exp = (int)(questData.exp * (1 + UnityEngine.Random.Range(0, 0.1f)));
		int diamond = 0;
        BagGear gear = null;
        pauseButton.SetActive(false);
		StartCoroutine(M.Wait(() => {
			Application.CaptureScreenshot(M.clearImagePath);
		} ,0.3f));
		if (status == "gameover") {
            var masterQuest = M.master.quest.Find(d => d.id == M.currentQuestID);
            // Fraction of enemies left: unspawned counts in slots 0 to 3 plus enemies on stage,
            // over the master totals (at least 1). With 20 in total, 5 unspawned and 3 on stage it
            // is 0.4, so money keeps 0.6 × 0.6 = 36% and exp keeps 0.6 × 0.2 = 12%.
            var nokorimashita = (float)(questData.enemyNum[0] + questData.enemyNum[1] + questData.enemyNum[2] + questData.enemyNum[3] + enemyList.Count ) / Mathf.Max(1f, masterQuest.enemyNum[0] + masterQuest.enemyNum[1] + masterQuest.enemyNum[2] + masterQuest.enemyNum[3]);
            money = (int)(money *  (1 - nokorimashita) * 0.6 );
            exp = (int)(exp * (1 - nokorimashita) * 0.2);
            gameoverImage.gameObject.SetActive(true);
            iTween.MoveFrom(gameoverImage.gameObject, iTween.Hash("y", 8, "easetype", "easeOutBounce", "time", 2f));
            Sound.Instance.PlayBGM("gameover", false, 1);
            testText.text = "ゲームオーバー　残り敵 " + nokorimashita + "   時間:" + (Time.time - startTime) + "frame";
        } else if(status == "clear"){
            gameClearImage.gameObject.SetActive(true);
            iTween.PunchScale(gameClearImage.gameObject, iTween.Hash("y", 2, "x", 2, "time", 2f));
            var clearedQuest = new List<int>(M.LoadArray<int>("clearedQuest"));
            // A first clear gives firstDiamond and sends an analytics event. A repeat clear cuts
            // exp to 0.3 × exp + 1.5 (100 becomes 31) and gives 1 diamond with a diamondRate
            // percent chance. The review dialog can open only after 40 cleared quests with zero
            // stamina.
            if (!clearedQuest.Exists(d => d == questData.id)) {
                clearedQuest.Add(questData.id);
                M.Save("clearedQuest", clearedQuest.ToArray());
                diamond = questData.firstDiamond;
                var eventName = "firstCleared";
                var parameters = new Dictionary<string, object>(){
                    { "questID", questData.id },
                    { "atk", playerStatus.atk },
                    { "def", playerStatus.def },
                    { "hp", playerStatus.hp },
                    { "money", playerStatus.money },
                    { "diamond", playerStatus.diamond },
                    { "exp", playerStatus.exp }
                };
                Analytics.CustomEvent(eventName, parameters);
            } else {
                exp = (int)(exp * 0.3 + 1.5);
                if(clearedQuest.Count >= 40 && playerStatus.stamina == 0 && !M.Exists("review")) {
                    StartCoroutine(M.Wait(ShowReviewDialog, 1));
                }
                if(questData.diamondRate >= UnityEngine.Random.Range(1, 101)) diamond = 1;

            }
            // A nonzero gear drop id becomes a gear that goes into the bag and is also passed to
            // the result panel.
            var gearDrop = M.CalcGearDrop(questData);
            if(gearDrop != 0) {
                gear = M.MakeGear(gearDrop, false, false);
                M.PutGearIntoBag(M.Load<Bag>("bag"), gear, true);
            }
            Sound.Instance.PlayBGM("clear", true);
            // Uses real seconds because the time scale is still below 1 right after the clear.
            StartCoroutine(M.WaitForRealSeconds(() => {
                Sound.Instance.PlayBGM("home", true);
            }, 6));
            testText.text = "クリア　残りHP " + (100 * selfCharacter.character.status.hp / selfCharacter.playerStatus.hp) + "   時間:" + (Time.time - startTime) + "frame";
        }
        // Rewards are added and saved before the panel opens, so leaving the scene early still
        // keeps them.
        playerStatus.exp += exp;
        playerStatus.money += money;
        playerStatus.diamond += diamond;
        M.Save("playerStatus", playerStatus);
        gameEndPanel.SetReward(money, exp, diamond, gear, questData);
	}

    /// <summary>
    /// Reads the cleared list again so the panel can tell whether this quest has been cleared
    /// before.
    /// </summary>
    void ShowGameEndPanel() {
        var clearedQuest = new List<int>(M.LoadArray<int>("clearedQuest"));
        gameEndPanel.gameObject.SetActive(true);
        gameEndPanel.ShowReward(clearedQuest.Exists(d => d == questData.id));
        iTween.MoveFrom(gameEndPanel.gameObject, iTween.Hash("y", -8, "easetype", "easeOutBack", "time", 1f));
    }

    /// <summary>
    /// The next stage is the next entry in the master quest list. It does nothing when stamina is
    /// short; otherwise it spends stamina, saves and reloads the quest scene.
    /// </summary>
    public void StartNextStage() {
        var index = M.master.quest.FindIndex(d => d.id == questData.id);
        var nextQuest = M.master.quest[index + 1];
        if (playerStatus.stamina < nextQuest.stamina) return;
        Sound.Instance.StopBGM();
        gameEndPanel.gameObject.SetActive(false);
        status = "changingScene";
        playerStatus.UseStamina(nextQuest.stamina);
        M.currentQuestID = nextQuest.id;
        M.Save("playerStatus", playerStatus);
        StartCoroutine(ChangeLevelSub("quest"));
    }

    /// <summary>
    /// Replays the same quest with the same stamina check, charge and scene reload as
    /// StartNextStage.
    /// </summary>
    public void Restart(){
        if (playerStatus.stamina < questData.stamina)return;
        Log.p("スタミナ"+playerStatus.stamina);
        playerStatus.UseStamina(questData.stamina);
        M.Save("playerStatus", playerStatus);
        Log.p("スタミナ" + playerStatus.stamina);
        Sound.Instance.StopBGM();
        status = "changingScene";
        gameEndPanel.gameObject.SetActive(false);
        StartCoroutine(ChangeLevelSub("quest"));
	}

	/// <summary>
	/// The time scale is reset first, because ChangeLevelSub waits in scaled time and would stall
	/// at 0.
	/// </summary>
	public void GoHome () {
        Time.timeScale = 1;
		status = "changingScene";
        gameEndPanel.gameObject.SetActive(false);
        StartCoroutine(ChangeLevelSub("menu"));
	}

    /// <summary>
    /// Waits for the fade-out length in scaled time before loading the scene.
    /// </summary>
    IEnumerator ChangeLevelSub(string name) {
        var fadeTime = GameObject.Find("Fading").GetComponent<Fading>().FadeOut();
        yield return new WaitForSeconds(fadeTime);
        SceneManager.LoadScene(name);
    }

    /// <summary>
    /// A value of 60 means normal speed, so 30 gives 0.5.
    /// </summary>
    public void SetFPS(int value) {
		Time.timeScale = value/60f;
	}

	/// <summary>
	/// Any unknown effect type falls back to the first effect.
	/// </summary>
	public ParticleSystem getHitEffect(string type) {
		switch (type) {
		case "hit1":
			return Instantiate(hitEffect[0]);
		case "hit2":
			return Instantiate(hitEffect[1]);
		case "enemy2":
			return Instantiate(hitEffect[2]);
		case "dustYellow":
			return Instantiate(hitEffect[3]);
		default:
			return Instantiate(hitEffect[0]);
		}
	}

    /// <summary>
    /// Stop is ignored in the tutorial or when already paused, so prevStatus is never overwritten
    /// with "pause". The pause panel does not open over the result panel.
    /// </summary>
    public void Stop() {
        if (status == "tutorial" || status == "pause")return;
        Time.timeScale = 0;
        prevStatus = status;
        status = "pause";
        if(!gameEndPanel.gameObject.activeSelf)pausePanel.SetActive(true);
        Sound.Instance.StopImmediately();
        Log.p("stop");
    }

    /// <summary>
    /// The panel hides at once, but the status comes back only after the EasyTimer delay. Update
    /// then brings time and music back according to that status.
    /// </summary>
    public void Resume(string _status = "play") {
        pausePanel.SetActive(false);
        EasyTimer.SetTimeout(() => status = _status, 50);
        Log.p("resume  " + _status);
    }

    /// <summary>
    /// Skipped if the game is back in play by the time the delayed call runs.
    /// </summary>
    public void ShowInterAd() {
        if (status == "play")return;
        ad.showIntersAd(gameObject, 0);
    }

    /// <summary>
    /// Every way an interstitial can end, closed, custom-closed or never shown, leads to the result
    /// panel.
    /// </summary>
    void AdfurikunIntersAdClose(int index){
        ShowGameEndPanel();
        Log.p("AdfurikunIntersAdClose");
    }
    void AdfurikunIntersAdCustomClose(int index){
        ShowGameEndPanel();
        Log.p("AdfurikunIntersAdCustomClose");
    }
    void AdfurikunIntersAdNotDisplayed(int index){
        ShowGameEndPanel();
        Log.p("AdfurikunIntersAdNotDisplayed");
    }

    /// <summary>
    /// Unity Ads is used when it is ready and either wins the VideoAdUnityRate percent roll or the
    /// other provider is not prepared. Otherwise the other provider plays if it is prepared. Either
    /// way Stop pauses first; with neither ready nothing happens.
    /// </summary>
    public void ShowVideoAd() {
        Log.p("showvideo " + Advertisement.IsReady("rewardedVideo") + "  adfr " + videoAd.isPreparedMovieReward());
        if (Advertisement.IsReady("rewardedVideo") && (M.VideoAdUnityRate >= UnityEngine.Random.Range(1,101) || !videoAd.isPreparedMovieReward())) {
            Stop();
            var options = new ShowOptions { resultCallback = VideoAdResultUnity };
            Advertisement.Show("rewardedVideo", options);
        } else if(videoAd.isPreparedMovieReward()) {
            videoAd.setMovieRewardSrcObject(gameObject);
            Stop();
            videoAd.playMovieReward();
        }
    }
    /// <summary>
    /// The Unity path always resumes into "clear" after handling the result.
    /// </summary>
    void VideoAdResultUnity(ShowResult result) {
        VideoAdResult(result);
        Resume("clear");
    }

    /// <summary>
    /// Only a finished view grants stamina, saves and refreshes the panel.
    /// </summary>
    void VideoAdResult(ShowResult result) {
        switch (result) {
        case ShowResult.Finished:
            Log.p("The ad was successfully shown.");
            playerStatus.AddStamina(M.staminaByVideoAd);
            Sound.Instance.PlaySE("shop");
            M.Save("playerStatus", playerStatus);
            gameEndPanel.UpdatePanel();
            break;
        case ShowResult.Skipped:
            Log.p("The ad was skipped before reaching the end.");
            break;
        case ShowResult.Failed:
            Log.p("The ad failed to be shown.");
            break;
        }
    }

    /// <summary>
    /// vars[0] is the provider's status code. FinishedPlaying grants the reward without resuming;
    /// resuming into "clear" happens on FailedPlaying or AdClose.
    /// </summary>
    void MovieRewardCallback(System.Collections.ArrayList vars) {
        int movieStatus =(int)vars[0];
        string adnetworkKey =(string)vars[1];
        string maxWatchYes =(string)vars[2];
        Log.p("questController  MovieRewardCallback  "+ movieStatus);
        switch( (AdfurikunMovieRewardUtility.ADF_MovieStatus)movieStatus ) {
        case AdfurikunMovieRewardUtility.ADF_MovieStatus.PrepareSuccess:
            break;
        case AdfurikunMovieRewardUtility.ADF_MovieStatus.StartPlaying:
            break;
        case AdfurikunMovieRewardUtility.ADF_MovieStatus.FinishedPlaying:
            VideoAdResult(ShowResult.Finished);
            break;
        case AdfurikunMovieRewardUtility.ADF_MovieStatus.FailedPlaying:
            Resume("clear");
            break;
        case AdfurikunMovieRewardUtility.ADF_MovieStatus.AdClose:
            Resume("clear");
            break;
        }
    }

    public void ShareClearImage() {
        Sound.Instance.PlaySE("button");
        StartCoroutine(M.Share(M.clearImagePath));
    }

    /// <summary>
    /// The panel starts at scale zero and grows to full size.
    /// </summary>
    public void ShowReviewDialog() {
        reviewPanel.SetActive(true);
        reviewPanel.transform.localScale = new Vector3(0, 0, 0);
        iTween.ScaleTo(reviewPanel, iTween.Hash("x", 1, "y", 1, "time", 0.8f, "easeType", "easeOutBack"));
    }

    public void OpenReviewPage() {
        Application.OpenURL(M.androidURL);
        CloseReviewDialog();
    }

    /// <summary>
    /// The saved flag stops GameEnd from scheduling the dialog again.
    /// </summary>
    public void CloseReviewDialog() {
        iTween.ScaleTo(reviewPanel, iTween.Hash("x", 0, "y", 0, "time", 0.5f, "easeType", "easeOut"));
        M.Save("review", true);
    }
}
