/*
 * Checks that the M save layer keeps everything it stores. All fields of PlayerStatus and of Bag
 * gear come back after a save and load, every tag lives in one file under persistentDataPath, and
 * that file still loads after its bytes are copied to another folder. Exists and Delete act on a
 * single tag, and a PlayerStatus written in the older layout still loads. Each test starts from
 * SceneTests.Fresh in the constructor, with the ES2 type table cleared. The assembly attribute
 * stops xUnit from running tests in parallel, since they share static state such as
 * Host.PersistentDataPath.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveTests {
	/// <summary>
	/// xUnit builds a new instance for each Fact, so every test gets its own empty save folder.
	/// </summary>
	public SaveTests(){
		SceneTests.Fresh();
		ES2TypeManager.types = null;// ES2 finds ES2Init.Init itself
	}

	/// <summary>
	/// The 19 values are in the same order as the 101..119 assigned in ValuesSurviveSaveAndLoad and
	/// the 1..19 written by Version1, so a field that is lost or swapped shows up at its own
	/// position in the array.
	/// </summary>
	static int[] Stats(PlayerStatus p){
		return new[]{ p.hp, p.atk, p.def, p.power, p.hit, p.avoid, p.cri, p.criD, p.speed, p.input, p.bodyAtk, p.bodyPower, p.hpLv, p.atkLv, p.defLv, p.baseStamina, p.exp, p.money, p.diamond };
	}
	static BagGear Gear(string id, int n){
		// Every field comes from n, so no two gears share a value. For example, n=3 gives baseId
		// 3, plus 3.5, texture "tex3", baseAtk 6, baseDef 9 and locked false; only even n are
		// locked.
		BagGear g = new BagGear { id = id, baseId = n, plus = n + 0.5f, texture = "tex" + n, baseAtk = n * 2, baseDef = n * 3, locked = n % 2 == 0 };
		g.addType.AddRange(new[]{ "hp", "cri" }); g.addValue.AddRange(new[]{ n, 4 });
		g.fixType.Add("atk"); g.fixValue.Add(n + 1);
		return g;
	}
	/// <summary>
	/// BagGear is compared by this string: fields are joined by ",", inner lists by "/", and gears
	/// by ";". One Assert.Equal then covers every field and the list order.
	/// </summary>
	static string Text(List<BagGear> l){
		return string.Join(";", l.Select(g => string.Join(",", g.id, g.baseId, g.plus, g.texture, g.baseAtk, g.baseDef, string.Join("/", g.addType), string.Join("/", g.addValue), string.Join("/", g.fixType), string.Join("/", g.fixValue), g.locked)));
	}

	[Fact]
	public void ValuesSurviveSaveAndLoad(){
		PlayerStatus p = new PlayerStatus();
		p.hp = 101; p.atk = 102; p.def = 103; p.power = 104; p.hit = 105; p.avoid = 106; p.cri = 107; p.criD = 108; p.speed = 109; p.input = 110; p.bodyAtk = 111; p.bodyPower = 112;
		p.hpLv = 113; p.atkLv = 114; p.defLv = 115; p.baseStamina = 116; p.exp = 117; p.money = 118; p.diamond = 119;
		// This value is far beyond the int range, so it checks that the whole 64-bit long is
		// stored.
		p.staminaTime = 638000000000000000L;
		p.attackIdList = new List<int>{ 1, 2, 3, 4, 9 };
		p.attackLVList = new Dictionary<int, int>{ { 1, 3 }, { 9, 2 } };
		Bag bag = ScriptableObject.CreateInstance<Bag>();
		bag.weapon.AddRange(new[]{ Gear("400", 1), Gear("w2", 2) }); bag.armor.Add(Gear("3601", 3));
		bag.shield.Add(Gear("s", 4)); bag.wing.Add(Gear("x", 5)); bag.unit.AddRange(new[]{ 401, 402 });
		M.Save("playerStatus", p);
		M.Save("bag", bag);
		M.Save("clearedQuest", new[]{ 101, 102, 201 });
		M.Save("lang", "jp");
		M.Save("bgmVolume", 0.25f);
		M.Save("tutorialFinished", true);

		PlayerStatus q = M.Load<PlayerStatus>("playerStatus");
		Assert.Equal(Enumerable.Range(101, 19), Stats(q));
		Assert.Equal(p.staminaTime, q.staminaTime);
		Assert.Equal(p.attackIdList, q.attackIdList);
		Assert.Equal(p.attackLVList, q.attackLVList);
		Bag b = M.Load<Bag>("bag");
		Assert.Equal(Text(bag.weapon) + Text(bag.armor) + Text(bag.shield) + Text(bag.wing), Text(b.weapon) + Text(b.armor) + Text(b.shield) + Text(b.wing));
		Assert.Equal(bag.unit, b.unit);
		// LoadT fills a Bag that already exists instead of returning a new one.
		Bag into = ScriptableObject.CreateInstance<Bag>();
		M.LoadT("bag", into);
		Assert.Equal(Text(bag.armor), Text(into.armor));
		Assert.Equal(new[]{ 101, 102, 201 }, M.LoadArray<int>("clearedQuest"));
		Assert.Equal("jp", M.Load<string>("lang"));
		Assert.Equal(0.25f, M.Load<float>("bgmVolume"));
		Assert.True(M.Load<bool>("tutorialFinished"));
	}

	[Fact]
	public void SavingOneTagKeepsTheOthersInOneFileOfPlainBytes(){
		M.Save("downNum", 1);
		M.Save("backupID", "AB12-CD34-EF56");
		M.Save("downNum", 2);
		string file = Application.persistentDataPath + "/" + M.saveFile;
		// Three saves under two tags must leave exactly one file. Backslashes are turned into
		// slashes so Windows paths compare equal.
		Assert.Equal(new[]{ file }, Directory.GetFiles(Application.persistentDataPath).Select(f => f.Replace('\\', '/')));
		// as after a download: the file's bytes written elsewhere load the same
		byte[] bytes = File.ReadAllBytes(file);
		// The next loads read from a new folder that holds only the copied bytes. They return 2,
		// the later value of downNum, so the file alone carries both tags and the second save
		// replaced the first.
		Host.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllBytes(Application.persistentDataPath + "/" + M.saveFile, bytes);
		Assert.Equal(2, M.Load<int>("downNum"));
		Assert.Equal("AB12-CD34-EF56", M.Load<string>("backupID"));
	}

	[Fact]
	public void ExistsAndDelete(){
		Assert.False(M.Exists("review"));
		M.Save("review", true);
		M.Save("lang", "en");
		Assert.True(M.Exists("review"));
		M.Delete("review");
		Assert.False(M.Exists("review"));
		Assert.Equal("en", M.Load<string>("lang"));
	}

	// PlayerStatus as save version 1 wrote it: no staminaTime, no attack levels.
	class Version1 : ES2Type {
		public Version1() : base(typeof(Version1)){}
		public override void Write(object data, ES2Writer writer){
			// The leading 1 is followed by the ints 1..19 in Stats order and the attack id list,
			// with nothing after it. The test expects loading to stop there and leave attackLVList
			// empty.
			writer.Write(1);
			for(int i = 1; i <= 19; i++) writer.Write(i);
			writer.Write(new List<int>{ 1, 2, 5 });
		}
		public override object Read(ES2Reader reader){ return null; }
	}

	[Fact]
	public void Version1SaveLoadsWithoutAttackLevels(){
		// The constructor set ES2TypeManager.types to null, and Init fills it again before the
		// Version1 entry is added.
		ES2Init.Init();
		ES2TypeManager.types[typeof(Version1)] = new Version1();
		M.Save("playerStatus", new Version1());
		PlayerStatus p = M.Load<PlayerStatus>("playerStatus");
		Assert.Equal(Enumerable.Range(1, 19), Stats(p));
		Assert.Equal(new[]{ 1, 2, 5 }, p.attackIdList);
		Assert.Empty(p.attackLVList);
	}
}
