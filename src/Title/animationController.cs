/*
 * Turns the current attack of the parent CharacterImpl into visual and audio output. Each handler
 * first stops when hp is zero or below, then reads currentAttackData and branches on its effect
 * string and an int index that marks which stage of the attack is firing. onSwing shows one of the
 * swingEffect particles, fills slashData or shieldSlashData and may play the slash sound. onSlash
 * spawns or reuses effect prefabs, fills their SlashData and detaches new ones from the character.
 * The remaining handlers toggle the body-attack flag on the character and the justFrame flag,
 * refreshing the quest controller's input display.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class animationController : MonoBehaviour {
	
	QuestController questController;
	
	public ParticleSystem[] swingEffect;
	public SlashData slashData;
	public SlashData shieldSlashData;
	
	public GameObject [] effect;
	
	GameObject stage;
	static Dictionary<string,int> ft;
	static Dictionary<string,int> fu;
	static Dictionary<string,int> fv;
	
	public bool justFrame;

	CharacterImpl impl;

	void Start ()
	{
		justFrame = false;

		// FindWithTag returns null when no object has the tag, and this line would then throw, so
		// a GameController-tagged object has to exist in the scene.
		questController = GameObject.FindWithTag ("GameController").GetComponent<QuestController> ();
		impl = GetComponentInParent<CharacterImpl> ();
		stage = GameObject.FindWithTag ("Stage");
	}
	
	/// <summary>
	/// 音だけ鳴らす
	/// </summary>
	void onSound(int index=0){
		if(impl.status.hp <= 0){
			return;
		}

		//データ
		Master.ATTACK attackData = impl.currentAttackData();
		if(attackData == null){
			// Clearing the data leaves slashData with no attack to apply while none is active.
			slashData.data = null;
			Log.p("onSwing no attack data");
			return;
		}
		string sePlay = attackData.slashSE;

		//演出
		switch(attackData.effect){
		case "burn":
			if(index == 1){
				sePlay = "burn";
			}
			break;
		case "groundCutter":
			if(index == 1){
				sePlay = "groundCutter";
			}
			break;
		}
		Sound.Instance.PlaySE(sePlay);
	}

	void onSwing(int index=0){
		if(impl.status.hp <= 0){
			return;
		}

		//データ
		Master.ATTACK attackData = impl.currentAttackData();
		if(attackData == null){
			slashData.data = null;
			shieldSlashData.data = null;
			Log.p("onSwing no attack data");
			return;
		}
		bool playSE = true;
		ParticleSystem swing = null;
		bool shield = false;

		//演出
		switch(attackData.effect){
		case "down":
		case "roll":
		case "rollBurn":
		case "burn":
			// Negative indices for these effects show no particle and play no sound.
			if(index >= 0){
				swing = swingEffect[0];
			}
			else{
				playSE = false;
			}
			break;
		case "groundCutter":
			if(index == 1){
				swing = swingEffect[0];
			}
			playSE = (index == 1);
			break;
		case "power":
			// Index 0 gives swingEffect[4], 1 gives [0] and any other index gives [1], and sound
			// plays only for 1 or 2.
			swing = swingEffect[(index==0?4:(index==1?0:1))];
			playSE = (index == 1 || index == 2);
			break;
		case "noPower":
			if(index == 0){
				playSE = false;
			}
			else{
				// Index 1 gives swingEffect[0], and index 2 or higher gives [1].
				swing = swingEffect[(index==1?0:1)];
			}
			break;
		case "slashFly":
			swing = swingEffect[(index==0?0:1)];
			break;
		case "upBurn":
		case "up":
			swing = swingEffect[1];
			break;
		case "front":
			swing = swingEffect[2];
			break;
		case "stab":
			swing = swingEffect[3];
			break;
		case "shieldDash":
			swing = swingEffect[5];
			shield = true;
			break;
		case "pull":
		case "slash_multi":
		case "slash_triple":
			playSE = false;
			break;
		case "throw":
		default:
			break;
		}

		// A failure while filling the slash data is only logged, so the particles and sound below
		// still run.
		try{
			if(shield){
				shieldSlashData.setData(impl.attackIndex, attackData, impl.status, impl.currentJustMode, questController.comboCount);
			}
			else{
				slashData.setData(impl.attackIndex, attackData, impl.status, impl.currentJustMode, questController.comboCount);
			}
		}catch(Exception){
			Log.p("error");
		}

		Log.p("onSwing id=" + impl.attackIndex + "  atkID=" + attackData.id + "  effect = "+attackData.effect);

		//タイプによって出し分け
		swingEffect[0].gameObject.SetActive(false);
		swingEffect[1].gameObject.SetActive(false);
		swingEffect[2].gameObject.SetActive(false);
		swingEffect[3].gameObject.SetActive(false);
		if(swing){
			swing.gameObject.SetActive(true);
			swing.Play();
		}
		if(playSE){
			Sound.Instance.PlaySE(attackData.slashSE);
		}
	}
	
	void onSlash(int index=0){
		if(impl.status.hp <= 0){
			return;
		}

		//データ
		Master.ATTACK attackData = impl.currentAttackData();
		if(attackData == null){
			Log.p("onSlash no attack data");
			return;
		}
		bool isFly = false;
		GameObject prefab = null;
		string sePlay = string.Empty;
		bool newRotation = true;
		bool newObject = true;

		//演出
		switch(attackData.effect){
		case "groundCutter":
			prefab = (GameObject)Instantiate(effect[0]);
			sePlay = "groundCutter";
			break;
		case "rollBurn":
		case "burn":
			prefab = (GameObject)Instantiate(effect[1]);
			sePlay = "burn";
			break;
		case "slash_multi":
			prefab = (GameObject)Instantiate(effect[8]);
			break;
		case "stab":
			break;
		case "stab_multi":
			prefab = (GameObject)Instantiate(effect[2]);
			break;
		case "galeSlash":
			prefab = (GameObject)Instantiate(effect[3]);
			// Index 1 or higher advances attackIndex before setData, so each later stage registers
			// under the next attack index.
			if (index > 0) {
				++impl.attackIndex;
			}
			break;
		case "slashFly":
			prefab = (GameObject)Instantiate (effect [index == 0 ? 4 : 5]);
			if (index > 0) {
				++impl.attackIndex;
			}
			break;
		case "throw":
			prefab = (GameObject)Instantiate(effect[7]);
			(prefab.transform.Find("pos_sword/sword_back")).GetComponent<SpriteRenderer>().sprite = (impl.transform.Find("Impl/root/rot_body/rot_arm_back/hand_back/rot_sword/pos_sword/sword_back")).GetComponent<SpriteRenderer>().sprite;
			isFly = true;
			break;
		case "pull":
			if(index == 0){
				prefab = (GameObject)Instantiate(effect[9]);
				sePlay = "pull";
			}else{
				// Later stages reuse the instance that index 0 created under the character's
				// parent, looked up by its "(Clone)" name, so index 0 must fire first or Find
				// returns null and the access throws.
				prefab = impl.transform.parent.Find("pull(Clone)").gameObject;
				++impl.attackIndex;
				newObject = false;
			}
			break;
		case "slash_triple":
			if (index == 0) {
				prefab = (GameObject)Instantiate (effect [10]);
			} else {
				prefab = impl.transform.parent.Find ("slash_triple(Clone)").gameObject;
				++impl.attackIndex;
				newObject = false;
			}
			break;
		}

		//SlashDataにデータ登録
		if (prefab) {
			// The effect takes the owner's tag.
			prefab.tag = impl.tag;
			prefab.SetActive (true);
			SlashData slash = prefab.GetComponentInChildren<SlashData> ();
			if (slash) {
				// Unlike onSwing, a missing quest controller gives a combo count of 0 here.
				slash.setData(impl.attackIndex, attackData, impl.status, impl.currentJustMode, questController?questController.comboCount:0);
				slash.slashIndex = index;
				if(attackData.effect == "rollBurn" && index == 1){
					// The second stage of "rollBurn" changes the slash interval.
					slash.ChangeInterval(1,impl.status);
				}
			}
			if(newObject){
				//プレイヤーから移動
				prefab.transform.SetParent(impl.transform.Find("Impl/root"), false);
				prefab.transform.SetParent(impl.transform.parent, true);
				// The local y is then reset to 0 in the parent's space.
				prefab.transform.SetLocalPositionY(0);
				if (newRotation) {
					prefab.transform.rotation = new Quaternion();
				}
			}
		}
		//SE鳴らす
		if(sePlay != string.Empty){
			Sound.Instance.PlaySE(sePlay);
		}
	}

	void onIgnoreBodyAtk(){
		impl.ignoreBodyAtk=true;
	}

	void onEnableBodyAtk(){
		impl.ignoreBodyAtk=false;
	}

	void onEnableJust(){
		justFrame = true;
		Log.p("ジャスト切り替え  " + justFrame);
		if(questController){
			questController.ShowInputable(string.Empty);
		}
	}

	void onDisableJust(){
		justFrame = false;
		Log.p("ジャスト切り替え  " + justFrame);
		if(questController){
			questController.ShowInputable(string.Empty);
		}
	}

	void onToggleForJust(int enable){
		// Only 1 turns justFrame on, and any other value turns it off.
		justFrame = (enable == 1);
		Log.p("ジャスト切り替え  " + justFrame);
		if(questController){
			questController.ShowInputable(string.Empty);
		}
	}

	void Update () {

	}
}
