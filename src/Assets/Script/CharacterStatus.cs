/*
 * Holds a character's combat stats, each stored in its backing field XORed with the constant key
 * and XORed back on read, so the stored bits differ from the value while reads return exactly what
 * was written. speedNormalized turns speed into a rate over a base of 1000.
 */
using UnityEngine;
using System;


/// <summary>
/// キャラクターステータス。値参照のとき一部メモリ変換をかけている（チート対策）
/// </summary>
[Serializable]
public class CharacterStatus {

	// メモリ上の難読化,ステータス値を秘匿変数に代入、取り出し時にキーを参照して復号化する。

	public const int key = 177019139;
	/// <summary>
	/// Never assigned directly: a new instance reads each unset stat as 0 ^ key, which is the key
	/// itself and not zero, so every stat in use must be set.
	/// </summary>
	int _hp;//体力
	int _atk;//攻撃力
	int _def; // 防御力
	int _power;//武器威力？
	int _hit;//命中力
	int _avoid;//回避力
	int _cri; //クリティカル率
	int _criD; //クリティカルダメージ
	int _speed; //速度 基礎1000
	int _input; // 入力時間
	int _bodyAtk; //敵が持つ、接触時の攻撃力
	int _bodyPower; //敵が持つ、接触時の発生威力補正

	public string bodyHitSE;


	public int hp {
		get {
			return _hp ^ key;
		}
		set {
			_hp = value ^ key;
		}
	}
	public int atk {
		get {
			return _atk ^ key;
		}
		set {
			_atk = value ^ key;
		}
	}
	public int def {
		get {
			return _def ^ key;
		}
		set {
			_def = value ^ key;
		}
	}
	public int power {
		get {
			return _power ^ key;
		}
		set {
			_power = value ^ key;
		}
	}
	public int hit {
		get {
			return _hit ^ key;
		}
		set {
			_hit = value ^ key;
		}
	}
	public int avoid {
		get {
			return _avoid ^ key;
		}
		set {
			_avoid = value ^ key;
		}
	}
	public int cri {
		get {
			return _cri ^ key;
		}
		set {
			_cri = value ^ key;
		}
	}
	public int criD {  
		get {
			return _criD ^ key;
		}
		set {
			_criD = value ^ key;
		}
	}
	public int speed {
		get {
			return _speed ^ key;
		}
		set {
			_speed = value ^ key;
		}
	}
	public int input {
		get {
			return _input ^ key;
		}
		set {
			_input = value ^ key;
		}
	}
	public int bodyAtk {
		get {
			return _bodyAtk ^ key;
		}
		set {
			_bodyAtk = value ^ key;
		}
	}
	public int bodyPower {
		get {
			return _bodyPower ^ key;
		}
		set {
			_bodyPower = value ^ key;
		}
	}

	public float speedNormalized {
		get {
			// Example: speed 1500 gives 1.5, which CharacterImpl uses both as the clip playback
			// speed and as the divisor for fade lengths.
			return this.speed / 1000f;
		}
	}
}
