// Stand-in for Easy Save 2's ES2Writer and ES2Reader (a store asset not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ES2Writer {
	public BinaryWriter writer;
	public ES2Writer(BinaryWriter writer){ this.writer = writer; }
	public void Write(int v){ writer.Write(v); }
	public void Write(string v){ writer.Write(v); }
	public void Write(float v){ writer.Write(v); }
	public void Write(bool v){ writer.Write(v); }
	public void Write(long v){ writer.Write(v); }
	public void Write(byte v){ writer.Write(v); }
	public void Write<T>(List<T> v){ All(typeof(T), v); }
	public void Write<T>(T[] v){ All(typeof(T), v); }
	public void Write<K, V>(Dictionary<K, V> v){
		Write(v.Count);
		foreach(KeyValuePair<K, V> e in v){
			ES2.Get(typeof(K)).Write(e.Key, this);
			ES2.Get(typeof(V)).Write(e.Value, this);
		}
	}
	internal void All(Type t, ICollection v){
		Write(v.Count);
		foreach(object e in v) ES2.Get(t).Write(e, this);
	}
}

public class ES2Reader {
	public BinaryReader reader;
	public ES2Reader(BinaryReader reader){ this.reader = reader; }
	public T Read<T>(){ return (T)ES2.Get(typeof(T)).Read(this); }
	public List<T> ReadList<T>(){ return new List<T>(ReadArray<T>(ES2.Get(typeof(T)))); }
	public T[] ReadArray<T>(ES2Type type){
		T[] a = new T[reader.ReadInt32()];
		for(int i = 0; i < a.Length; i++) a[i] = (T)type.Read(this);
		return a;
	}
	public Dictionary<K, V> ReadDictionary<K, V>(){
		Dictionary<K, V> d = new Dictionary<K, V>();
		for(int n = reader.ReadInt32(); n > 0; n--) d.Add(Read<K>(), Read<V>());
		return d;
	}
	public byte Read_byte(){ return reader.ReadByte(); }
	public string Read_string(){ return reader.ReadString(); }
	public int Read_int(){ return reader.ReadInt32(); }
}
