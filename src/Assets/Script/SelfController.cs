/*
 * Runs the player character's combo attacks from touch gestures. Taps and flicks become direction
 * strings, and DoAction looks up the next COMBO for that direction in the master table and queues
 * its attack on the character. onAttackStart, called as each attack begins, makes the queued combo
 * current, chains a follow-up for the "no" direction and plays the next scripted input from
 * StartAutoAction. nextInputFinished allows only one queued input per attack, and onIdle resets
 * the chain to the first combo. In menu mode the character is kinematic, gestures are ignored and
 * the input-display calls are skipped.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Reflection;
using static Master;
using TouchScript.Gestures;

public class SelfController : MonoBehaviour {
	QuestController questController;
	public bool inMenu = false;
	public CharacterImpl character;
	public PlayerStatus playerStatus { get; private set; }
	/// <summary>
	/// Scripted direction strings; an uppercase first letter makes DoAction take the timed branch,
	/// and the string is lowercased before use.
	/// </summary>
	string[] preInputs;

	//	プレイヤーは次のコマンド入力終わり
	public bool nextInputFinished = false;

	bool enablePreInput = false;
	int preInputIndex;
	int currentAttackID;

	public COMBO currentCombo;
	/// <summary>
	/// Holds the combo DoAction chose until onAttackStart makes it current.
	/// </summary>
	COMBO nextCombo;

	public string lastDir = string.Empty;
	animationController animController;

	void Awake() {
		if(inMenu) {
			character.GetComponent<Rigidbody2D>().isKinematic = true;
		} else {
			GameObject gameCtrl = GameObject.FindWithTag ("GameController");
			questController = gameCtrl.GetComponent<QuestController> ();
		}
		animController = GetComponentInChildren<animationController>();
	}

	void Start(){
		playerStatus = M.Load<PlayerStatus>("playerStatus");
		// masterにある普通のキャラステータスを継承させる
		character.attackDataList = Lib.DeepClone(M.master.attack) as List<ATTACK>;
		for (int i = 0; i < character.attackDataList.Count; i++) {
			// プレイヤーの設定ステージレベルを参照
			character.attackDataList[i].damage =
				M.getSkillDamage(character.attackDataList[i].damage, (playerStatus.attackLVList.ContainsKey(character.attackDataList[i].id)) ? playerStatus.attackLVList[character.attackDataList[i].id] : 1);
		}

		currentCombo = M.master.combo[0];
		character.transform.SetLocalPosition(0, 0, 0);
	}

	void OnEnable()
	{
		// The handlers are removed again in OnDisable, so a disabled component reacts to no
		// gestures.
		GetComponent<FlickGesture>().Flicked += onFlicked;
		GetComponent<TapGesture>().Tapped += onTapped;
	}

	void OnDisable()
	{
		GetComponent<FlickGesture>().Flicked -= onFlicked;
		GetComponent<TapGesture>().Tapped -= onTapped;
	}

	void Update () {
	}

	public void StartAutoAction(string[] inputs) {
		preInputs = inputs.Clone() as string[];
		preInputIndex = 0;
		enablePreInput = true;

		// The first scripted input runs at once; onAttackStart continues from index 1.
		preInputIndex = 1;
		DoAction(preInputs[0]);
	}

	//	アイドル状態処理
	private void onIdle() {
		Log.p("idle状態になった selfController");
		// プレイヤーは次のコマンド入力終われるようになった
		nextInputFinished = false;

		// コンボを初期化
		currentCombo = M.master.combo[0];
		if(!inMenu) {
			questController.ShowInputable(string.Empty);
			questController.onSelfCharacterIdle();
		}
	}

	#region タップされた処理
	private void onTapped(object sender, EventArgs e)
	{
		if(inMenu) return;
		if(questController.status != "play") return;
		Log.p("タップ ");
		DoAction("tap");
	}
	#endregion

	#region フリック処理
	private void onFlicked(System.Object sender, EventArgs e)
	{
		if(inMenu) return;
		if(questController.status != "play") return;

		FlickGesture gesture = sender as FlickGesture;
		// The angle is unsigned (0 to 180): under 45 counts as right, over 135 as left, and
		// otherwise the sign of y picks down or up; a vector of (1,2) is about 63 degrees, so it
		// counts as up.
		float angle = Vector2.Angle(Vector2.right, gesture.ScreenFlickVector);
		string dir = "";
		if(angle < 45) {
			dir = "right";
		} else if(angle > 135) {
			dir = "left";
		} else {
			if(gesture.ScreenFlickVector.y < 0) {
				dir = "down";
			} else {
				dir = "up";
			}
		}
		Log.p("フリック " + dir + "  -  " + angle + "度" + gesture.ScreenFlickVector.magnitude + "  ");

		DoAction(dir);
	}
	#endregion

	#region
	private void DoAction(string dir, bool forceJust = false)
	{
		// # 最終的なNextComboId : 攻撃の種類 かつ、 居合判定の処理
		Log.p("DoAction1  " + nextInputFinished + "  nc:" + nextCombo + "  d:" + dir + " nexJus:" + character.nextJustMode + "- " + animController.justFrame + "  " + forceJust);
		// Ignores the same direction repeated while an input is already queued and the character
		// has a nextJustMode.
		if(nextInputFinished && lastDir == dir && character.nextJustMode != string.Empty) return;
		int nextComboId = 0;
		
		// # 居合判定が発生したときだけ居合IDのための変数
		string nextJustId = string.Empty;

		// # animController.justFrameは次の攻撃入力タイミングでの判定
		if(animController.justFrame || forceJust) {
			switch(dir) {
			case "tap":
				if(currentCombo.T > 0) {
					nextComboId = currentCombo.T;
				}
			break;

			case "up":
				if(currentCombo.U > 0) {
					nextComboId = currentCombo.U;
				}
			break;

			case "down":
				if(currentCombo.D > 0) {
					nextComboId = currentCombo.D;
				}
			break;

			case "right":
				if(currentCombo.R > 0) {
					nextComboId = currentCombo.R;
				}
			break;

			case "left":
				if(currentCombo.L > 0) {
					nextComboId = currentCombo.L;
				}
			break;
			}
			if(nextComboId != 0) {
				nextJustId = currentCombo.justMode;
			}
		}

		Log.p("DoAction  " + currentCombo.justMode + "  " + nextComboId);
		// # 居合じゃ無かったら次攻撃に繋げる
		// # nextComboIdが0,nextjustIdがstring.Emptyのまま
		if(nextComboId == 0) {
			switch(dir) {
			case "tap":
				if(currentCombo.t > 0) {
					nextComboId = currentCombo.t;
				} else {
					return;
				}
			break;

			case "up":
				if(currentCombo.u > 0) {
					nextComboId = currentCombo.u;
				} else {
					return;
				}
			break;

			case "down":
				if(currentCombo.d > 0) {
					nextComboId = currentCombo.d;
				} else {
					return;
				}
			break;

			case "right":
				if(currentCombo.r > 0) {
					nextComboId = currentCombo.r;
				} else {
					return;
				}
			break;

			case "left":
				if(currentCombo.l > 0) {
					nextComboId = currentCombo.l;
				} else {
					return;
				}
			break;

			case "no":
				if(currentCombo.no > 0) {
					nextComboId = currentCombo.no;
				} else {
					return;
				}
			break;
			}
		}
		Log.p("DoAction2  " + nextInputFinished + "  nc:" + nextCombo + "  d:" + dir + " " + character.nextJustMode + " - " + animController.justFrame + "  " + forceJust);

		// # =======================================≦(꒪ꇴ꒪≦)クルゾ=======================================
		COMBO nc = M.master.combo.Find(c => c.id == nextComboId);
		// Rejects a missing combo, or one whose attack the player does not own, except for "no"
		// and in the menu.
		if(nc == null || (dir != "no" && !inMenu && !playerStatus.attackIdList.Contains(nc.attackId))) return;
		nextCombo = nc;
		lastDir = dir;
		ATTACK nextAttackData = M.master.attack.Find(a => a.id == nextCombo.attackId);
		Log.p("input " + dir + " index:" + currentCombo.id + "→" + nextCombo.id + "   anim:" +
			M.master.attack.Find(a => a.id == currentCombo.attackId).animation + "→" + nextAttackData.animation +"   finished:" + nextInputFinished);
		// # 実行前にプレイヤーが完了させた入力情報 これがfalseだと、次の攻撃が始まらない
		bool inputDone = nextInputFinished;

		// # 攻撃が開始するよ入力を受け付けませんよ
		nextInputFinished = true;
		if(!inMenu) {
			// # GUI処理 inputableが歯抜けなのは、見せかけの予測入力ハイライト表示のための処置
			questController.ShowInputable(dir);
		}


		// An attack with the animation "none" queues nothing, yet nextCombo stays set and further
		// input stays blocked until the next onAttackStart.
		if(nextAttackData.animation != "none") {
			// 攻撃怯み状態
			character.AddAttackQue(nextCombo.attackId, nextAttackData.animation, nextJustId, inputDone);
		}

	}
	#endregion

	// # 被ダメージモーション
	// # Index・・・怯みのためのデータ {isGuard = false ; attackType = NORMAL ; this}
	private void onAttacked(object[] arr) {
		if(character.status.hp <= 0) {
			Die();
		}
	}

	// # キャラに触れられた処理
	void onTouched(CharacterImpl other) {
		if(character.status.hp <= 0) {
			Die();
		}
	}

	bool dead = false;
	void Die() {
		character.CrossFade("anim_death1", 0.2f);
		// The dead flag makes GameEnd run only once, while the death animation replays on every
		// call.
		if(dead) return;
		questController.GameEnd("gameover");
		dead = true;
		return;
	}

	public void onAttackStart() {
		// プレイヤーに対するイベントは最初以外常にここからはじまるべし

		// # プレイヤーは入力終了場所にいる
		nextInputFinished = false;
		if(nextCombo != null) {
			currentCombo = nextCombo;
			nextCombo = null;
			if(!inMenu && lastDir != "no") {
				questController.ShowInputHistory(lastDir);
			}
			// A positive "no" follow-up is queued straight away, so such combos chain without
			// player input.
			if(currentCombo.no > 0) {
				DoAction("no");
			}
		}

		Log.p("onAttackStart self");

		// # 先行入力を実行
		if(enablePreInput) {
			if(preInputIndex < preInputs.Length) {
				// # 先行入力を使い果たすと終了
				DoAction(preInputs[preInputIndex].ToLower(), Char.IsUpper(preInputs[preInputIndex++], 0));
			} else {
				// Scripted play ends on the first attack start after the last input has been used.
				enablePreInput = false;
			}
		}

		// # GUI表示
		if(!inMenu) {
			questController.ShowInputable(string.Empty);
		}
	}

	public bool ExistsNextCombo() {
		string[] dirs = {"t" , "u" , "d" , "r" , "l" };
		Type _t = currentCombo.GetType();
		for(int i = 0; i < dirs.Length; i++) {
			// Reads the public t, u, d, r and l fields of the current combo by reflection, and
			// returns true at the first positive id whose attack the player owns.
			int ncId = (int)_t.InvokeMember(dirs[i], BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, currentCombo , null);
			COMBO nextComboData = M.master.combo.Find(c => c.id == ncId);
			if(ncId > 0 && playerStatus.attackIdList.Contains(nextComboData.attackId)) {
				return true;
			}
		}
		return false;
	}
}
