// Stand-in for Easy Save 2's ES2_* type writers that ES2Init registers (a store asset not available here).
using System;
using System.IO;
using UnityEngine;

public class ES2Value<T> : ES2Type {
	Action<BinaryWriter, T> write;
	Func<BinaryReader, object> read;
	public ES2Value(Action<BinaryWriter, T> write, Func<BinaryReader, object> read) : base(typeof(T)){ this.write = write; this.read = read; }
	public override void Write(object data, ES2Writer writer){ write(writer.writer, (T)data); }
	public override object Read(ES2Reader reader){ return read(reader.reader); }
}
// Assets and components: the game saves none of them.
public class ES2Unsaved : ES2Type {
	/// <summary>
	/// Every type derived from this throws NotSupportedException when written or read, whereas Easy
	/// Save 2's own ES2_ types of these names save and load such values.
	/// </summary>
	public ES2Unsaved(Type type) : base(type){}
	public override void Write(object data, ES2Writer writer){ throw new NotSupportedException(type.Name); }
	public override object Read(ES2Reader reader){ throw new NotSupportedException(type.Name); }
}

public sealed class ES2_bool : ES2Value<bool> { public ES2_bool() : base((w, v) => w.Write(v), r => r.ReadBoolean()){} }
public sealed class ES2_byte : ES2Value<byte> { public ES2_byte() : base((w, v) => w.Write(v), r => r.ReadByte()){} }
public sealed class ES2_sbyte : ES2Value<sbyte> { public ES2_sbyte() : base((w, v) => w.Write(v), r => r.ReadSByte()){} }
public sealed class ES2_char : ES2Value<char> { public ES2_char() : base((w, v) => w.Write(v), r => r.ReadChar()){} }
public sealed class ES2_decimal : ES2Value<decimal> { public ES2_decimal() : base((w, v) => w.Write(v), r => r.ReadDecimal()){} }
public sealed class ES2_double : ES2Value<double> { public ES2_double() : base((w, v) => w.Write(v), r => r.ReadDouble()){} }
public sealed class ES2_float : ES2Value<float> { public ES2_float() : base((w, v) => w.Write(v), r => r.ReadSingle()){} }
public sealed class ES2_int : ES2Value<int> { public ES2_int() : base((w, v) => w.Write(v), r => r.ReadInt32()){} }
public sealed class ES2_uint : ES2Value<uint> { public ES2_uint() : base((w, v) => w.Write(v), r => r.ReadUInt32()){} }
public sealed class ES2_long : ES2Value<long> { public ES2_long() : base((w, v) => w.Write(v), r => r.ReadInt64()){} }
public sealed class ES2_ulong : ES2Value<ulong> { public ES2_ulong() : base((w, v) => w.Write(v), r => r.ReadUInt64()){} }
public sealed class ES2_short : ES2Value<short> { public ES2_short() : base((w, v) => w.Write(v), r => r.ReadInt16()){} }
public sealed class ES2_ushort : ES2Value<ushort> { public ES2_ushort() : base((w, v) => w.Write(v), r => r.ReadUInt16()){} }
public sealed class ES2_string : ES2Value<string> { public ES2_string() : base((w, v) => w.Write(v), r => r.ReadString()){} }
// An enum as its int value; ES2Reader.Read<E> unboxes it to the enum.
public sealed class ES2_Enum : ES2Value<Enum> { public ES2_Enum() : base((w, v) => w.Write(Convert.ToInt32(v)), r => r.ReadInt32()){} }

public sealed class ES2_Vector2 : ES2Value<Vector2> { public ES2_Vector2() : base((w, v) => { w.Write(v.x); w.Write(v.y); }, r => new Vector2(r.ReadSingle(), r.ReadSingle())){} }
public sealed class ES2_Vector3 : ES2Value<Vector3> { public ES2_Vector3() : base((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.z); }, r => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle())){} }
public sealed class ES2_Vector4 : ES2Value<Vector4> { public ES2_Vector4() : base((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w); }, r => new Vector4(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle())){} }
public sealed class ES2_Quaternion : ES2Value<Quaternion> { public ES2_Quaternion() : base((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w); }, r => new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle())){} }
public sealed class ES2_Color : ES2Value<Color> { public ES2_Color() : base((w, v) => { w.Write(v.r); w.Write(v.g); w.Write(v.b); w.Write(v.a); }, r => new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle())){} }
public sealed class ES2_Color32 : ES2Value<Color32> { public ES2_Color32() : base((w, v) => { w.Write(v.r); w.Write(v.g); w.Write(v.b); w.Write(v.a); }, r => new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte())){} }
public sealed class ES2_Rect : ES2Value<Rect> { public ES2_Rect() : base((w, v) => { w.Write(v.x); w.Write(v.y); w.Write(v.width); w.Write(v.height); }, r => new Rect(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle())){} }

public sealed class ES2_Bounds : ES2Unsaved { public ES2_Bounds() : base(typeof(Bounds)){} }
public sealed class ES2_Matrix4x4 : ES2Unsaved { public ES2_Matrix4x4() : base(typeof(Matrix4x4)){} }
public sealed class ES2_BoneWeight : ES2Unsaved { public ES2_BoneWeight() : base(typeof(BoneWeight)){} }
public sealed class ES2_Texture2D : ES2Unsaved { public ES2_Texture2D() : base(typeof(Texture2D)){} }
public sealed class ES2_Mesh : ES2Unsaved { public ES2_Mesh() : base(typeof(Mesh)){} }
public sealed class ES2_Material : ES2Unsaved { public ES2_Material() : base(typeof(Material)){} }
public sealed class ES2_Transform : ES2Unsaved { public ES2_Transform() : base(typeof(Transform)){} }
public sealed class ES2_BoxCollider : ES2Unsaved { public ES2_BoxCollider() : base(typeof(BoxCollider)){} }
public sealed class ES2_CapsuleCollider : ES2Unsaved { public ES2_CapsuleCollider() : base(typeof(CapsuleCollider)){} }
public sealed class ES2_SphereCollider : ES2Unsaved { public ES2_SphereCollider() : base(typeof(SphereCollider)){} }
public sealed class ES2_MeshCollider : ES2Unsaved { public ES2_MeshCollider() : base(typeof(MeshCollider)){} }
public sealed class ES2_GradientAlphaKey : ES2Unsaved { public ES2_GradientAlphaKey() : base(typeof(GradientAlphaKey)){} }
public sealed class ES2_GradientColorKey : ES2Unsaved { public ES2_GradientColorKey() : base(typeof(GradientColorKey)){} }
public sealed class ES2_Gradient : ES2Unsaved { public ES2_Gradient() : base(typeof(Gradient)){} }
public sealed class ES2_Sprite : ES2Unsaved { public ES2_Sprite() : base(typeof(Sprite)){} }
