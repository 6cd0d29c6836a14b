/*
 * Drives one character's animation state and contacts. Attack requests enter two parallel queues
 * of clip names and attack ids, which Update drains whenever the playing clip has run to its end,
 * falling back to idle through a timed cross-fade. Contacts reported by child colliders either
 * pass a slash to the quest controller as a hit candidate or apply body-contact damage to the
 * player, with per-source cooldowns ticked down in Update. UpdateTextures rebuilds the look from
 * sprite names built from unit, face and armor strings. Status must be set before any animation
 * call, since fade lengths divide by speedNormalized.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Assets.Script;

/// <summary>
/// ゲーム内キャラクターのコアクラス。攻撃、idleの状態遷移とか
/// </summary>
public class CharacterImpl:MonoBehaviour {

	/// <summary>
	/// Found in Awake by the GameController tag; receives hit candidates and supplies hit effects
	/// and the damage text prefab.
	/// </summary>
	private QuestController questController;

	public Rigidbody2D rb;
	public int jumpNum = 0;

	public CharacterStatus status { get;private set; }

	private Animation anim;
	/// <summary>
	/// State of the clip now playing: Update polls it to detect the end of an attack, and isWalking
	/// and IsPlaying read it when the queue is empty.
	/// </summary>
	private AnimationState currentAnimationState;

	/// <summary>
	/// キャラクターid。
	/// </summary>
	public int myid;
	/// <summary>
	/// Searched by id in currentAttackData.
	/// </summary>
	public List<Master.ATTACK> attackDataList;
	public int attackIndex = 0;
	/// <summary>
	/// 次のアニメーションキュー　攻撃用
	/// </summary>
	private List<string> animQueue = new List<string>();
	/// <summary>
	/// Kept parallel to animQueue: index 0 is the attack now playing and later entries are waiting.
	/// CrossFade can leave animQueue with an entry but no id here, and currentAttackData then
	/// returns null.
	/// </summary>
	private List<int> attackIDQueue = new List<int>();

	/// <summary>
	/// Keyed by a slash's UniqueAttackIndex; the value is the cooldown in seconds still left before
	/// that slash instance can register on this character again.
	/// </summary>
	public Dictionary<long,float> attackedList = new Dictionary<long, float>();
	/// <summary>
	/// Keyed by the instance id of a character that this one body-touched; the value is the
	/// cooldown left, taken from that character's bodyInterval.
	/// </summary>
	public Dictionary<int,float> bodyAttackedList = new Dictionary<int, float>();
	/// <summary>
	/// Read by other characters: after one touches this character, this value is the wait before
	/// the same contact counts again. Awake replaces it with 0.3.
	/// </summary>
	public float bodyInterval = 0.4f;

	/// <summary>
	/// Ignores the body atk フィールドに出ている現存するボスとかのためのフラグ
	/// </summary>
	public bool ignoreBodyAtk = false;

	public string unit;
	public string face;
	public string armor;
	public string bodyHitSE;

	public float prevAttackTime;

	public ParticleSystem justEffect;

	/// <summary>
	/// Shared by every instance and only ever incremented in the shown code: it gives each
	/// character its myid and raises its sprite order so later spawns draw above earlier ones.
	/// </summary>
	private static int sumCount = 0;

	public void SetStatus(CharacterStatus st)
	{
		this.status = st;
	}

	void Awake()
	{
		bodyInterval = 0.3f;
		rb = GetComponent<Rigidbody2D> ();
		anim = GetComponentInChildren<Animation>();
		// Requires a scene object tagged GameController that carries a QuestController.
		questController = GameObject.FindWithTag("GameController").GetComponent<QuestController>();
		myid = sumCount;
		foreach(SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>(true))
		{
			// Example: the third character created (sumCount 2) adds 40 to every child renderer,
			// inactive ones included.
			sr.sortingOrder += 20 * sumCount;
		}
		sumCount++;
		// Starts from the Animation's default clip so Update and isWalking have a state to read
		// before any attack.
		currentAnimationState = anim[anim.clip.name];   // 最初のアニメーション設定
	}

	/// <summary>
	/// エネミーステータスデータマスターから初期化。
	/// </summary>
	/// <param name="data">Data.</param>
	public void setEnemyData(Master.ENEMY data, bool isBoss)
	{
		// An existing status object is kept and overwritten field by field.
		if (status == null) {
			this.status = new CharacterStatus ();
		}
		// Bosses scale: data.hp 100 becomes 300, atk 50 becomes (int)(50 * 1.3) = 65, and mass is
		// multiplied by 1.5.
		status.hp = data.hp * (isBoss ? 3 : 1);
		status.atk = (int)(data.atk * (isBoss ? 1.3 : 1));
		status.def = data.def;
		status.cri = 150;
		status.criD = 200;
		status.power = 100;
		// Speed 1000 gives speedNormalized 1, so enemy clips play and fade at base rate.
		status.speed = 1000;
		status.hit = 800;
		status.avoid = data.avoid;

		status.bodyAtk = (int)(data.bodyAtk * (isBoss ? 1.3 : 1));
		bodyHitSE = data.bodyHitSE;
		rb.mass = data.mass * (isBoss ? 1.5f : 1f);
		// An id of zero passes an empty name, which clears that part. Unit comes before armor
		// because the armor pass reads the unit and face set here.
		UpdateTextures("unit", data.face==0 ? string.Empty  : M.master.unit.Find((Master.UNIT g) => (g.id == data.face)).name);
		UpdateTextures("weapon", data.weapon==0 ? string.Empty : M.master.gear.Find((Master.GEAR g) => (g.id == data.weapon)).name);
		UpdateTextures("armor", data.armor==0 ? string.Empty : M.master.gear.Find((Master.GEAR g) => (g.id == data.armor)).name);
		UpdateTextures("shield", data.shield==0 ? string.Empty : M.master.gear.Find((Master.GEAR g) => (g.id == data.shield)).name);
		UpdateTextures("wing", data.wing==0 ? string.Empty : M.master.gear.Find((Master.GEAR g) => (g.id == data.wing)).name);
	}

	void Update()
	{
		// 攻撃間隔処理
		foreach (int id in new List<long>(attackedList.Keys)) {
			attackedList[id] -= Time.deltaTime;
			if (attackedList[id] <= 0) {
				attackedList.Remove(id);
			}
		}
		foreach (int id in new List<int>(bodyAttackedList.Keys)) {
			bodyAttackedList[id] -= Time.deltaTime;
			if (bodyAttackedList[id] <= 0) {
				bodyAttackedList.Remove(id);
			}
		}

		// A queued attack starts only after the current state has played through once at its set
		// speed.
		if (animQueue.Count > 0 && currentAnimationState && currentAnimationState.normalizedTime >= 1) {
			DoNextAttack();
		} else if(status != null && status.hp > 0 && fadingToIdle && currentAnimationState.time > currentAnimationState.length + extraInputTime) {
			Idle ();
		}
	}

	/// <summary>
	/// Clearing fadingToIdle first makes isIdle true whenever the queue is empty, so a request made
	/// during the idle grace window plays at once instead of queuing. With overwrite, the last
	/// waiting entry is replaced rather than extended.
	/// </summary>
	public void AddAttackQue(int atkID,string nextAnim,string justMode = "",bool overwrite = false)
	{
		fadingToIdle = false;
		nextJustMode = justMode;
		// 何も攻撃中でないなら即再生
		if (isIdle || fadingToIdle || justMode == "playNow") {
			DoNextAttack (true, nextAnim, atkID);
		} else {
			if (overwrite && attackIDQueue.Count > 0) {
				attackIDQueue.RemoveAt (attackIDQueue.Count - 1);
				animQueue.RemoveAt (animQueue.Count - 1);
			}
			attackIDQueue.Add (atkID);
			animQueue.Add (nextAnim);
			Log.p ("attack queued " + attackIDQueue.Count + "  a:" + currentAttackData().animation + "→" + nextAnim);
		}
	}

	/// <summary>
	/// Precondition when playNew is false: animQueue is not empty, as Update checks, since the
	/// finished head is removed at index 0. With playNew both queues are reset to the single new
	/// entry.
	/// </summary>
	private void DoNextAttack(bool playNew = false, string newAnim = "", int newAttackID = 0)
	{
		string prevAnimName = animQueue.Count > 0 ? animQueue [0] : string.Empty;
		Log.p ("prevAnimName " + prevAnimName + "  isidle:" + isIdle);
		bool wasIdle = this.isIdle;

		this.currentJustMode = nextJustMode;
		nextJustMode = string.Empty;

		if (playNew) {
			animQueue.Clear ();
			animQueue.Add (newAnim);
			attackIDQueue.Clear ();
			attackIDQueue.Add (newAttackID);
		} else {
			animQueue.RemoveAt (0);
			if (attackIDQueue.Count > 0) { 
				attackIDQueue.RemoveAt (0);
			}
		}
		if (animQueue.Count > 0) {
			// Repeating the same clip, or starting from idle, uses CrossFadeQueued with PlayNow so
			// a fresh copy of the state restarts from zero instead of resuming the ended one.
			if (prevAnimName == animQueue[0] || wasIdle) {
				currentAnimationState = anim.CrossFadeQueued(animQueue[0], 0.2f / status.speedNormalized, QueueMode.PlayNow);
			} else {
				// A cut with no fade follows anim_attack_up_jump; other changes fade 0.2 seconds
				// scaled by speed, e.g. speed 2000 gives 0.1 seconds.
				float fadeLength = prevAnimName == "anim_attack_up_jump" ? 0 : 0.2f;
				anim.CrossFade(animQueue[0], fadeLength / status.speedNormalized);
				currentAnimationState = anim[animQueue[0]];
			}
			currentAnimationState.speed = status.speedNormalized;
			if (currentJustMode != string.Empty) {
				justEffect.Play ();
			}
		} else {
			if (tag == "Player") {
				SelfController sc = gameObject.GetComponentInParent<SelfController> ();
				// Example: with a next combo available and input 20, the window is 0.4 + 0.2 = 0.6
				// seconds at speed 1000; without one it is 0.2. The idle fade runs 0.1 seconds
				// longer.
				extraInputTime  = (sc.ExistsNextCombo() ? 0.4f + sc.playerStatus.input / 100f : 0.2f) / status.speedNormalized;
				fadingToIdle = true;
				anim.CrossFade ("anim_idle", extraInputTime + 0.1f);
			} else {
				Idle ();
			}
		}

		Log.p ("アニメーション開始 " + (animQueue.Count > 0 ? animQueue [0] : "idle"));
		// Counted and announced on every call, including the one that empties the queue.
		attackIndex++;
		transform.parent.SendMessage ("onAttackStart");
	}

	// 現在のアニメーションを返す
	public Master.ATTACK currentAttackData()
	{
		// Null when no id is queued or the id is absent from attackDataList.
		return  attackIDQueue.Count == 0 ? null : attackDataList.Find (atk => atk.id == attackIDQueue [0]);
	}

	public void Idle()
	{
		// Only the player cross-fades to anim_idle here; others just clear the fade flag and
		// notify the parent.
		if (tag == "Player") {
			anim.CrossFade ("anim_idle", 0.1f);
			currentAnimationState = anim ["anim_idle"];
		}
		fadingToIdle = false;
		transform.parent.SendMessage ("onIdle");
		Log.p ("idle状態になった impl");
	}

	public bool isIdle 
	{
		get{
			return animQueue.Count == 0 && !fadingToIdle;
		}
	}
	public bool isWalking 
	{
		get {
			// Walking is reported only with an empty attack queue, from the clip last started by
			// CrossFade.
			return animQueue.Count == 0 && (currentAnimationState.name == "anim_walk" || currentAnimationState.name == "anim_walk2");
		}
	}
	public bool IsPlaying(string _anim) {
		// && binds tighter than ||: checks the queue head when there is one, otherwise the current
		// state.
		return animQueue.Count > 0 && animQueue[0] == _anim || animQueue.Count == 0 && currentAnimationState.name == _anim;
	}

	void OnTriggerEnter2D(Collider2D other) {
		OnTriggerStay2D (other);
	}
	void OnTriggerStay2D(Collider2D other) {
	}

	/// <summary>
	/// True for the player between the attack queue emptying and Idle running.
	/// </summary>
	private bool fadingToIdle;
	private float extraInputTime = 0.5f;
	/// <summary>
	/// Set by AddAttackQue and moved to currentJustMode when that attack starts, where a non-empty
	/// value plays justEffect.
	/// </summary>
	public string nextJustMode = string.Empty;
	public string currentJustMode = string.Empty;

	public void OnChildTrigger(GameObject child,Collider2D other)
	{
		// Contacts between objects with the same tag are ignored, so sides never touch each other.
		if (tag == other.tag) {
			return;
		}
		// Contacts reported by this character's own slash child are ignored; only its other parts
		// receive hits.
		if (child.name == "slash") {
			return;
		} else {
			switch (other.name) {
			case "shield_front":
			case "slash":
				SlashData sd = other.GetComponent<SlashData> ();

				// 攻撃範囲ゲッター　攻撃間隔タイムアウト
				if (sd == null || sd.data == null)
					return;
				// The first contact from a slash instance records its interval; further contacts
				// while that cooldown is above zero return early.
				if (attackedList.ContainsKey (sd.UniqueAttackIndex ())) {
					if (attackedList [sd.UniqueAttackIndex ()] > 0) {
						return;
					}
					attackedList [sd.UniqueAttackIndex ()] = sd.interval;
				} else {
					attackedList.Add (sd.UniqueAttackIndex (), sd.interval);
				}

				// Once more than interval seconds have passed since the slash's hitTime, its
				// remaining hit count refills to hitNum and the window restarts at now.
				if (Time.time - sd.hitTime > sd.interval) {
					sd.restHitNum = sd.data.hitNum;
					sd.hitTime = Time.time;
				}

				if (sd.restHitNum <= 0) {
					return;
				}
				// The hit itself is decided by the quest controller; here the slash is only
				// offered as a candidate.
				questController.AddHitCandidate (sd, this);
				Log.p ("ヒット可能性 to " + tag);
				break;
			case "head":
			case "body":
				// 自分の攻撃でその相手の体に触れたら
				CharacterImpl attackedEnemy = other.GetComponentInParent<CharacterImpl> ();
				if (attackedEnemy == null || attackedEnemy.status.hp <= 0 || ignoreBodyAtk || attackedEnemy.ignoreBodyAtk) {
					break;
				}
				// 敵死亡時の判定混入防止
				if (status.hp <= 0 && UnityEngine.Random.value < 0.998f) {
					break;
				}
				// The cooldown is keyed by the other character's instance id and uses that
				// character's bodyInterval.
				if (bodyAttackedList.ContainsKey (attackedEnemy.GetInstanceID ()) && bodyAttackedList [attackedEnemy.GetInstanceID ()] > 0) {
					break;
				}

				if (bodyAttackedList.ContainsKey (attackedEnemy.GetInstanceID ())) {
					bodyAttackedList [attackedEnemy.GetInstanceID ()] = attackedEnemy.bodyInterval;
				} else {
					bodyAttackedList.Add (attackedEnemy.GetInstanceID (), attackedEnemy.bodyInterval);
				}

				// 打たれた判定を
				if (transform.tag == "Player") {
					// ここに体当たり演出を

					var stop = attackedEnemy.GetComponentInParent<EnemyController> ().stopTime;
					// A toucher whose EnemyController has stopTime above zero does no damage, and
					// onTouched is not sent either.
					if (stop > 0)
						break;

					ParticleSystem hitEffect = questController.getHitEffect ("enemy2");
					hitEffect.gameObject.SetActive (true);
					hitEffect.transform.SetPosition (
						transform.position.x,
						transform.position.y + UnityEngine.Random.Range (0f, 0.6f),
						0
					);
					hitEffect.Play ();
					if (status.hp >= 0)
						Sound.Instance.PlaySE (attackedEnemy.bodyHitSE);

					// Range with int bounds excludes the upper bound, so the roll is 1 to 100 and
					// 10 of those values crit: 10%.
					bool isCritical = UnityEngine.Random.Range (1, 101) <= 10;
					float dmgBase = attackedEnemy.status.bodyAtk * UnityEngine.Random.Range (1f, 1.1f);
					// Example: if CalcDamageByDef gives 20 on a crit, 20 * 3 + 0.3 truncates to
					// 60.
					int damageNumber = (int)(M.CalcDamageByDef (dmgBase, attackedEnemy.status.bodyAtk, this.status.def) 
						* (isCritical ? 3 : 1) + UnityEngine.Random.Range (0f, 0.5f));
					status.hp -= damageNumber;
					if (damageNumber > 0) {
						// ダメージ表現。
						// 飛び出す向き
						var direction = (transform.position - new Vector3 (attackedEnemy.transform.position.x, -3, 0));
						Text clone = Instantiate (questController.damageTextPrefab, direction, Quaternion.identity) as Text;
						clone.text = damageNumber.ToString ();
						clone.transform.SetParent (GameObject.FindGameObjectWithTag ("Canvas").transform, false);
						// Index 0 places the number behind the Canvas's other children.
						clone.transform.SetSiblingIndex (0);
						clone.transform.SetPosition (transform.position.x, transform.position.y + 1, 0);
						clone.GetComponent<Rigidbody2D> ().AddForce (direction.normalized * UnityEngine.Random.Range (100, 160));
						if (tag == "Player") {
							clone.color = isCritical ? M.playerCriticalColor : M.playerDamageColor;
						} else {
							clone.color = isCritical ? M.enemyCriticalColor : M.enemyDamageColor;
						}
						Destroy (clone.gameObject, 1.2f);
					}
				}

				Log.p (tag + " impl 接触された 相手instID=" + attackedEnemy.GetInstanceID () + "  残hp:" + status.hp);
				transform.parent.SendMessage ("onTouched", attackedEnemy);
				break;
			default:
				break;
			}
		}
	}
	/// <summary>
	/// Plays a clip outside the attack queue and drops all queued attack ids. The default clip is
	/// not queued, so playing it leaves isIdle true.
	/// </summary>
	public void CrossFade(string newAnim,float fadeLength = 0.2f)
	{
		string prevAnimName = animQueue.Count > 0 ? animQueue[0] : string.Empty;
		animQueue.Clear ();
		if (newAnim != anim.clip.name) {
			animQueue.Add (newAnim);
		}
		attackIDQueue.Clear ();

		if (prevAnimName == newAnim) {
			currentAnimationState = anim.CrossFadeQueued(newAnim, fadeLength / status.speedNormalized, QueueMode.PlayNow);
		} else {
			anim.CrossFade(newAnim, fadeLength / status.speedNormalized);
			currentAnimationState = anim[newAnim];
			// A different clip is rewound so it always starts from the beginning.
			currentAnimationState.time = 0;
		}
		currentAnimationState.speed = status.speedNormalized;
		Log.p ("CrossFade アニメーション開始 " + newAnim + "  animQcount=" + animQueue.Count + "  time:" + currentAnimationState.time
			+ "  default:" + anim.clip.name);
	}
	/// <summary>
	/// キャラの見た目のテクスチャ情報替えるメソッド
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="name">Name.</param>
	public void UpdateTextures(string type, string name)
	{
		// Parts of a unit name: [0] is the unit and [2] the face. An armor name is split later
		// into category [0], type [2] and color [3], so non-empty armor names need at least four
		// parts.
		string[] names = name.Split ('_');
		Sprite[] sprites = Resources.LoadAll<Sprite> ("Texture/all");

		// 合成する必要がある関数のメンバ変数更新
		if (type == "unit") {
			unit = names [0];
			face = name == string.Empty ? string.Empty : names [2];
		}
		if (type == "armor") {
			armor = name;
		}
		// Weapon, shield and wing each set their one renderer and break; unit and armor go through
		// every body-part renderer.
		foreach (SpriteRenderer r in transform.GetComponentsInChildren<SpriteRenderer>(true))
		{
			// 剣左手
			if (type == "weapon" && r.name == "sword_back") {
				if (name == string.Empty) {
					r.sprite = null;
				} else {
					r.sprite = Array.Find (sprites, (Sprite sprite) => sprite.name.Equals ("weapon-" + names [0] + "-" + name));
				}
				Log.p ("sword_backテクスチャ  weapon-" + names [0] + "-" + name);
				break;
			}
			if (type == "shield" && r.name == "shield_front") {
				if (name == string.Empty) {
					r.sprite = null;
				} else {
					r.sprite = Array.Find (sprites, (Sprite sprite) => sprite.name.Equals ("weapon-" + names [0] + "-" + name));
				}
				Log.p ("shieldテクスチャ  shield-" + names [0] + "-" + name);
				break;
			}
			// 翼、マント
			if (type == "wing" && r.name == "cape") {
				if (name == string.Empty) {
					r.sprite = null;
				} else {
					r.sprite = Array.Find (sprites, (Sprite sprite) => sprite.name.Equals ("wing-" + names [0] + "-" + name));
				}
				// Overwrites the order offset added in Awake: 6 for capes, 11 for other wings.
				r.sortingOrder = name.Contains ("cape") ? 6 : 11;
				Log.p ("wingテクスチャ  wing-" + names [0] + "-" + name);
				break;
			}

			// 最後に体パーツ処理。テクスチャが無ければスプライトを空にする。
			if (type != "armor" && type != "unit")
				continue;
			List<string> positionNames = new List<string> { 
				"head", 
				"eye_normal",
				"eye_damage",
				"helm", 
				"body", 
				"neck", 
				"leg_0", 
				"leg_1",
				"arm-front", 
				"arm-back",
				"glove_front",
				"glove_back"
			};
			if (positionNames.Exists (value => value == r.name)) {
				Sprite s;
				string[] armorNames = this.armor.Split ('_');

				// Eyes always use the unit texture and are moved to the unit's offset; with no
				// armor every part uses unit textures.
				if (armor == string.Empty || r.name == "eye_normal" || r.name == "eye_damage") {
					s = GetUnitTexture (sprites, r.name, face);
					// 目の位置調整　かなり無理やり
					if (r.name == "eye_normal" || r.name == "eye_damage") {
						r.transform.localPosition = GetEyePosition (unit);
					}
				} else if (r.name == "head") {
					s = GetUnitTexture(sprites, "head", face);
					// 頭ランプかビキニアーマーだけ例外処理。ヘルム装備してたらそっち優先で適用
					if (armorNames[0] == "mithril-a" && armorNames[2] != "02" || armorNames[0] == "uniform-b") {
					} else {
						string equipedTexName = s.name.Replace ("normal", "equiped");
						Sprite equipedS = Array.Find(sprites, (Sprite sprite) => (sprite.name.Equals (equipedTexName)));
						if (equipedS != null) {
							s = equipedS;
						}
					}
				} else {
					s = GetArmorTexture (sprites, r.name, armorNames [0], armorNames [2], armorNames [3]);
				}

				// A part with no texture found anywhere is hidden rather than left showing a stale
				// sprite.
				if (s != null) {
					r.enabled = true;
					r.sprite = s;
				} else {
					r.enabled = false;
					r.sprite = null;
				}
			}
		}
	}

	/// <summary>
	/// スプライトが持っている装備テクスチャの配列と、どの装備か
	/// </summary>
	/// <returns>The armor texture.</returns>
	/// <param name="sprites">Sprites.</param>
	/// <param name="position">Position.</param>
	/// <param name="category">Category.</param>
	/// <param name="type">Type.</param>
	/// <param name="color">Color.</param>
	Sprite GetArmorTexture(Sprite[] sprites, string position, string category, string type, string color) {
		string texName = string.Empty;
		switch (position) {
		case "helm" :
			texName = "armor-" + category + "-" + category + "_helm_" + type + "_" + color;
			break;
		case "body" :
			texName = "armor-" + category + "-" + category + "_body_" + type + "_" + color;
			break;
		case "leg_0" :
			texName = "armor-" + category + "-" + category + "_leg0_" + type + "_" + color;
			break;
		case "leg_1" :
			texName = "armor-" + category + "-" + category + "_leg1_" + type + "_" + color;
			break;
		case "arm-front" :
			texName = "armor-" + category + "-" + category + "_arm-sub_" + type + "_" + color;
			break;
		case "arm-back" :
			texName = "armor-" + category + "-" + category + "_arm-main_" + type + "_" + color;
			break;
		case "glove_front":
			texName = "armor-" + category + "-" + category + "_glove_" + type + "_" + color;
			break;
		case "glove_back" :
			texName = "armor-" + category + "-" + category + "_glove_" + type + "_" + color;
			break;
		case "neck" :
			break;
		default:
			return null;
			
		}
		// Fallback order: requested type and color, then type 00 with the same color, then type 00
		// color 0, then the unit texture for the current face. Example: body type 05 color 2 tries
		// _05_2, _00_2, _00_0, then the unit body.
		Sprite result = Array.Find(sprites, (Sprite sprite) => (sprite.name.Equals (texName)));
		// テクスチャが存在しなければフォールバック処理
		if (result == null) {
			if (type != "00") {
				return GetArmorTexture (sprites, position, category, "00", color);
			} else if(color != "0"){
				return GetArmorTexture(sprites, position, category, "00", "0");
			} else {
				return GetUnitTexture(sprites, position, face);
			}
		} else {
			return result;
		}
	}

	Sprite GetUnitTexture(Sprite[] sprites, string position, string _face) {
		string texName = string.Empty;
		switch (position) {
		case "arm-front" :
			texName = "unit-" + unit + "-" + unit + "_arm-sub_" + _face + "_0";
			break;
		case "arm-back" :
			texName = "unit-" + unit + "-" + unit + "_arm-main_" + _face + "_0";
			break;
		case "glove_front":
			texName = "unit-" + unit + "-" + unit + "_glove_" + _face + "_0";
			break;
		case "glove_back" :
			texName = "unit-" + unit + "-" + unit + "_glove_" + _face + "_0";
			break;
		case "leg_0" :
			texName = "unit-" + unit + "-" + unit + "_leg0_" + _face + "_0";
			break;
		case "leg_1" :
			texName = "unit-" + unit + "-" + unit + "_leg1_" + _face + "_0";
			break;
		case "body" :
			texName = "unit-" + unit + "-" + unit + "_body_" + _face + "_0";
			break;
		case "head" :
			texName = "unit-" + unit + "-" + unit + "_face_" + _face + "_normal";
			break;
		case "eye_normal" :
			texName = "unit-" + unit + "-" + unit + "_eye_" + _face + "_normal";
			break;
		case "eye_damage" :
			texName = "unit-" + unit + "-" + unit + "_eye_" + _face + "_damage";
			break;
		case "neck" :
			texName = "unit-" + unit + "-" + unit + "_neck_" + _face + "_0";
			break;
		default:
			return null;
		}
		Sprite result = Array.Find(sprites, (Sprite sprite) => (sprite.name.Equals (texName)));
		// テクスチャが存在しなければフォールバック処理
		if (result == null) {
			if (_face != "00") {
				return this.GetUnitTexture(sprites, position, "00");
			} else {
				return GetCommonTexture (sprites, position);
			}
		} else {
			return result;
		}
	}

	Sprite GetCommonTexture(Sprite[] sprites, string position) {
		string texName = string.Empty;
		switch (position) {
		case "arm-front":
			texName = "common-common_arm-sub_00_0";
			break;
		case "arm-back" :
			texName = "common-common_arm-main_00_0";
			break;
		case "glove_front":
			texName = "common-common_glove_00_0";
			break;
		case "glove_back" :
			texName = "common-common_glove_00_0";
			break;
		default:
			return null;
		}
		Sprite result = Array.Find(sprites, (Sprite sprite) => (sprite.name.Equals (texName)));
		return result;
	}

	/// <summary>
	/// Local eye offsets for specific units; every other unit keeps its eyes at the origin.
	/// </summary>
	public static Vector2 GetEyePosition(string unitName) {
		switch (unitName) {
		case "dwarf-male":
			return new Vector2 (0.02f, 0.13f);
		case "goblin":
			return new Vector2 (-0.083f, 0.12f);
		case "imp":
			return new Vector2 (0, 0.1f);
		case "troll":
			return new Vector2 (0.05f, 0.04f);
		default:
			return new Vector2 (0, 0);
		}
	}
}
