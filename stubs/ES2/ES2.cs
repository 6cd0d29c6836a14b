// Stand-in for Easy Save 2's ES2, ES2Type and ES2TypeManager (a store asset not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class ES2 {
	public static bool initialised;

	public static void Save<T>(T data, string identifier){
		MemoryStream m = new MemoryStream();
		ES2Writer w = new ES2Writer(new BinaryWriter(m));
		if(data is Array a) w.All(a.GetType().GetElementType(), a);
		else Get(data.GetType()).Write(data, w);
		Dictionary<string, byte[]> tags = Tags(identifier, out string file, out string tag);
		tags[tag] = m.ToArray();
		Put(file, tags);
	}
	public static T Load<T>(string identifier){
		return Reader(identifier).Read<T>();
	}
	public static T[] LoadArray<T>(string identifier){
		return Reader(identifier).ReadArray<T>(Get(typeof(T)));
	}
	public static void Load<T>(string identifier, T obj) where T : class {
		Get(obj.GetType()).Read(Reader(identifier), obj);
	}
	public static bool Exists(string identifier){
		return Tags(identifier, out _, out string tag).ContainsKey(tag);
	}
	public static void Delete(string identifier){
		Dictionary<string, byte[]> tags = Tags(identifier, out string file, out string tag);
		if(tags.Remove(tag)) Put(file, tags);
	}
	// Types come from the game's ES2Init.Init (found by name: the stubs cannot reference the game).
	internal static ES2Type Get(Type t){
		if(ES2TypeManager.types == null || ES2TypeManager.types.Count == 0)
			AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("ES2Init")).First(x => x != null).GetMethod("Init").Invoke(null, null);
		return ES2TypeManager.types[t.IsEnum ? typeof(Enum) : t];
	}
	static ES2Reader Reader(string identifier){
		return new ES2Reader(new BinaryReader(new MemoryStream(Tags(identifier, out _, out string tag)[tag])));
	}
	// File "<persistentDataPath>/<file>": tag count, then per tag its name, byte length, payload.
	static Dictionary<string, byte[]> Tags(string identifier, out string file, out string tag){
		int i = identifier.IndexOf("?tag=");
		file = Application.persistentDataPath + "/" + (i < 0 ? identifier : identifier.Substring(0, i));
		tag = i < 0 ? "" : identifier.Substring(i + 5);
		Dictionary<string, byte[]> tags = new Dictionary<string, byte[]>();
		if(File.Exists(file))
			using(BinaryReader r = new BinaryReader(File.OpenRead(file)))
				for(int n = r.ReadInt32(); n > 0; n--) tags[r.ReadString()] = r.ReadBytes(r.ReadInt32());
		return tags;
	}
	static void Put(string file, Dictionary<string, byte[]> tags){
		using(BinaryWriter w = new BinaryWriter(File.Create(file))){
			w.Write(tags.Count);
			foreach(KeyValuePair<string, byte[]> t in tags){
				w.Write(t.Key);
				w.Write(t.Value.Length);
				w.Write(t.Value);
			}
		}
	}
}

public static class ES2TypeManager {
	public static Dictionary<Type, ES2Type> types;
}

public abstract class ES2Type {
	public Type type;
	public byte key;
	public ES2Type(Type type){ this.type = type; }
	public abstract void Write(object data, ES2Writer writer);
	public abstract object Read(ES2Reader reader);
	public virtual void Read(ES2Reader reader, object c){ throw new NotSupportedException(type.Name); }
}
