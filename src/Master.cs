/*
 * Holds game data tables in a ScriptableObject. Each nested serializable class is one row type,
 * and each public list holds the rows for that table: quests, enemies, attacks, combos, gear,
 * units, body skills, shop entries and localized strings. The rows hold only plain fields with no
 * logic, so any lookup by id or type is done by the code that reads the lists. Rows referring to
 * one another do so by integer ids, such as a quest's enemy and boss ids or an enemy's attackID.
 */
using UnityEngine;
using System.Collections.Generic;

public class Master : ScriptableObject {
	[System.Serializable]
	public class QUEST{
		public int id; //クエストid
		public int need;
		public int area; //エリア
		public int stage; //ステージ
		public string name; //日本語名
		public string name_en; //英語名
		public int stamina; //どれだけのスタミナ?
		public int money; //報酬金
		public int exp; //報酬exp
		public int diamondRate; //ダイヤドロップレート
		public int firstDiamond; //はじめて報酬でマイダイヤ
		/// <summary>
		/// Nothing here checks that enemy, enemyRate and enemyNum have matching lengths.
		/// </summary>
		public int[] enemy; //登場する敵id
		public int[] enemyRate; //ランダム時の敵ごとの出現率
		public int[] enemyNum; //敵の登場数
		public int boss; //ボス敵id
		public int bossSize; //ボスの大きさ
		public int dropRank; //ドロップするギアのランク
		public int dropRate; //レアドロップ
	}
	public List<QUEST> quest = new List<QUEST>();

	[System.Serializable]
	public class ENEMY{
		public int id;
		public int face;
		public int atk;
		public int def;
		public int avoid;
		public int SA;
		public int hp;
		public int bodyAtk;
		public int attackID;
		public float attackInterval;
		public float bodyInterval;
		public string bodyHitSE;
		public float speed;
		public float mass;
		
		public int weapon; //武器
		public int armor; //鎧
		public int shield; //盾
		public int wing; //羽
		
		public int drop;
	}
	public List<ENEMY> enemy = new List<ENEMY>();
	
	[System.Serializable]
	public class ATTACK{
		public int id;
		public int exp;
		public int damage;
		public int power;
		public int hit;
		public int hitNum;
		public float interval;
		public float freeze; //硬直
		public int ignoreA;
		public int getToo;
		/// <summary>
		/// The effect value is matched against fixed strings such as "burn", "groundCutter" and
		/// "shieldDash" in animationController to choose particles, prefabs and sounds, so a value
		/// outside those cases gets only the default handling.
		/// </summary>
		public string attackedDirection;
		public string effect;
		public string hitEffect;
		public string animation;
		/// <summary>
		/// Used as the sound name passed to Sound.Instance.PlaySE when a swing plays its sound.
		/// </summary>
		public string slashSE;
		public string hitSE;
		public string name_jp;
	}
	public List<ATTACK> attack = new List<ATTACK>();

	[System.Serializable]
	public class COMBO{
		public int id;
		public int attackId;
		public int t;
		public int u;
		public int d;
		public int r;
		public int l;
		public int T;
		public int U;
		public int D;
		public int R;
		public int L;
		public int no;
		public string justMode;
	}
	public List<COMBO> combo = new List<COMBO>();

	[System.Serializable]
	public class GEAR{
		public int id;
		public string type;
		public string name;
		public int price;
		public int dropRank;
		public int buyRank;
		public int atk;
		public int def;
		public int addRate;
		public int fixRate;
	}
	public List<GEAR> gear = new List<GEAR>();

	[System.Serializable]
	public class UNIT{
		public int id;
		public string name;
		public int price;
	}
	public List<UNIT> unit = new List<UNIT>();

	[System.Serializable]
	public class BODYSKILL{
		public int lv;
		public string type;
		public int value;
		public int exp;
	}
	public List<BODYSKILL> bodySkill = new List<BODYSKILL>();

	[System.Serializable]
	public class SHOP{
		public int id;
		public string type;
		public int num;
		public int cost;
	}
	public List<SHOP> shop = new List<SHOP>();

	[System.Serializable]
	public class LANG{
		/// <summary>
		/// Each row carries one string per language column, and type distinguishes the rows.
		/// </summary>
		public string type;
		public string jp;
		public string en;
		public string de;
		public string ru;
		public string cn;
		public string kr;
	}
	public List<LANG> lang = new List<LANG>();
}
