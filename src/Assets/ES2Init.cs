/*
 * Registers a serializer for each listed type in ES2TypeManager.types and then sets
 * ES2.initialised. It also defines the Bag, BagGear, PlayerStatus and AudioClip serializers that
 * the table uses. Each of these Write methods emits a version number and then its fields in a
 * fixed order. The matching Read consumes them in the same order, and some Reads use the version
 * to skip fields that older saves lack. ES2Init runs Init from Awake, in edit mode as well, and
 * removes its own GameObject in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// With ExecuteInEditMode, Awake and Start also run in the editor, so the type table gets filled
/// without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class ES2Init : MonoBehaviour
{
	public void Awake()
	{
		Init();
	}

	public void Start()
	{
		// Unity rejects Destroy in edit mode, so the editor path uses DestroyImmediate. The object
		// has already done its job in Awake.
		if(Application.isEditor)
			DestroyImmediate(gameObject);
		else
			Destroy(gameObject);
	}

	public static void Init()
	{
		// A fresh dictionary replaces any earlier one, so entries registered before this call are
		// dropped. Later lines assign through the indexer, so a repeated key would overwrite its
		// entry rather than throw.
		ES2TypeManager.types = new Dictionary<System.Type, ES2Type>();
        
		ES2TypeManager.types[typeof(Vector2)] = new ES2_Vector2();
		ES2TypeManager.types[typeof(Vector3)] = new ES2_Vector3();
		ES2TypeManager.types[typeof(Vector4)] = new ES2_Vector4();
		ES2TypeManager.types[typeof(Texture2D)] = new ES2_Texture2D();
		ES2TypeManager.types[typeof(Quaternion)] = new ES2_Quaternion();
		ES2TypeManager.types[typeof(Mesh)] = new ES2_Mesh();
		ES2TypeManager.types[typeof(Color)] = new ES2_Color();
		ES2TypeManager.types[typeof(Color32)] = new ES2_Color32();
		ES2TypeManager.types[typeof(Material)] = new ES2_Material();
		ES2TypeManager.types[typeof(Rect)] = new ES2_Rect();
		ES2TypeManager.types[typeof(Bounds)] = new ES2_Bounds();
		ES2TypeManager.types[typeof(Transform)] = new ES2_Transform();
		ES2TypeManager.types[typeof(BoxCollider)] = new ES2_BoxCollider();
		ES2TypeManager.types[typeof(CapsuleCollider)] = new ES2_CapsuleCollider();
		ES2TypeManager.types[typeof(SphereCollider)] = new ES2_SphereCollider();
		ES2TypeManager.types[typeof(MeshCollider)] = new ES2_MeshCollider();
		
        ES2TypeManager.types[typeof(bool)] = new ES2_bool();
        ES2TypeManager.types[typeof(byte)] = new ES2_byte();
        ES2TypeManager.types[typeof(char)] = new ES2_char();
        ES2TypeManager.types[typeof(decimal)] = new ES2_decimal();
        ES2TypeManager.types[typeof(double)] = new ES2_double();
        ES2TypeManager.types[typeof(float)] = new ES2_float();
        ES2TypeManager.types[typeof(int)] = new ES2_int();
        ES2TypeManager.types[typeof(long)] = new ES2_long();
        ES2TypeManager.types[typeof(short)] = new ES2_short();
        ES2TypeManager.types[typeof(string)] = new ES2_string();
        ES2TypeManager.types[typeof(uint)] = new ES2_uint();
        ES2TypeManager.types[typeof(ulong)] = new ES2_ulong();
        ES2TypeManager.types[typeof(ushort)] = new ES2_ushort();

        ES2TypeManager.types[typeof(System.Enum)] = new ES2_Enum();
		ES2TypeManager.types[typeof(Matrix4x4)] = new ES2_Matrix4x4();
		ES2TypeManager.types[typeof(BoneWeight)] = new ES2_BoneWeight();
        ES2TypeManager.types[typeof(sbyte)] = new ES2_sbyte();

		ES2TypeManager.types[typeof(GradientAlphaKey)] = new ES2_GradientAlphaKey();
		ES2TypeManager.types[typeof(GradientColorKey)] = new ES2_GradientColorKey();
		ES2TypeManager.types[typeof(Gradient)] = new ES2_Gradient();
		ES2TypeManager.types[typeof(Sprite)] = new ES2_Sprite();
		
		// USER types.
		ES2TypeManager.types[typeof(Bag)] = new ES2UserType_Bag();
		ES2TypeManager.types[typeof(BagGear)] = new ES2UserType_BagGear();
		ES2TypeManager.types[typeof(PlayerStatus)] = new ES2UserType_PlayerStatus();
		ES2TypeManager.types[typeof(AudioClip)] = new ES2_AudioClip();
		// Set only after every entry is in place.
		ES2.initialised = true;
	}
}
public class ES2UserType_Bag : ES2Type
{
    public ES2UserType_Bag() : base(typeof(Bag)){}

	public override void Write(object obj, ES2Writer writer)
	{
		Bag data = (Bag)obj;
		// Version 2 marks the format that includes unit, and Read checks it.
		writer.Write(2);// Save version.
		writer.Write<BagGear>(data.weapon);
		writer.Write<BagGear>(data.armor);
		writer.Write<BagGear>(data.shield);
		writer.Write<BagGear>(data.wing);
		
		// Written with the generic Write<int> and read back with ReadList<int>, so unit is a list
		// of ints.
		writer.Write<int>(data.unit);
	}

	public override object Read(ES2Reader reader)
	{
		// CreateInstance is needed because the generic constraint requires Bag to be a
		// ScriptableObject.
		Bag data = ScriptableObject.CreateInstance<Bag>();
		Read(reader, data);
		return data;
	}

	public override void Read(ES2Reader reader, object c)
	{
		Bag data = (Bag)c;
		// The version comes first, matching Write. The four gear lists are present in every
		// version.
		int version = reader.Read<int>();
		
		data.weapon = reader.ReadList<BagGear>();
		data.armor = reader.ReadList<BagGear>();
		data.shield = reader.ReadList<BagGear>();
		data.wing = reader.ReadList<BagGear>();
		
		// A version-1 record ends after wing, so returning here avoids reading into the next
		// record. In that case unit keeps the value the instance already had.
		if(version < 2) return;// Then load the new fields otherwise leave them as defaults.
		data.unit = reader.ReadList<int>();
	}
}
public class ES2UserType_BagGear : ES2Type
{
    public ES2UserType_BagGear() : base(typeof(BagGear)){}

	public override void Write(object obj, ES2Writer writer)
	{
		BagGear data = (BagGear)obj;
		// Read does not check this version. It reads all eleven fields unconditionally, so the
		// field order here must match Read exactly.
		writer.Write(2);// Save version.
		writer.Write(data.id);
		writer.Write(data.baseId);
		writer.Write(data.plus);
		writer.Write(data.texture);
		writer.Write(data.baseAtk);
		writer.Write(data.baseDef);
		writer.Write<string>(data.addType);
		writer.Write<int>(data.addValue);
		writer.Write<string>(data.fixType);
		writer.Write<int>(data.fixValue);
		writer.Write(data.locked);
	}

	public override object Read(ES2Reader reader)
	{
		BagGear data = new BagGear();
		Read(reader, data);
		return data;
	}

	public override void Read(ES2Reader reader, object c)
	{
		BagGear data = (BagGear)c;
		int version = reader.Read<int>();
		data.id = reader.Read<string>();
		data.baseId = reader.Read<int>();
		data.plus = reader.Read<float>();
		data.texture = reader.Read<string>();
		data.baseAtk = reader.Read<int>();
		data.baseDef = reader.Read<int>();
		data.addType = reader.ReadList<string>();
		data.addValue = reader.ReadList<int>();
		data.fixType = reader.ReadList<string>();
		data.fixValue = reader.ReadList<int>();
		data.locked = reader.Read<bool>();
	}
}
public class ES2UserType_PlayerStatus : ES2Type
{
    public ES2UserType_PlayerStatus() : base(typeof(PlayerStatus)){}

	public override void Write(object obj, ES2Writer writer)
	{
		PlayerStatus data = (PlayerStatus)obj;
		// Version 3 layout: staminaTime is present from version 2 and attackLVList from version 3.
		writer.Write(3);// Save version.
		writer.Write(data.hp);
		writer.Write(data.atk);
		writer.Write(data.def);
		writer.Write(data.power);
		writer.Write(data.hit);
		writer.Write(data.avoid);
		writer.Write(data.cri);
		writer.Write(data.criD);
		writer.Write(data.speed);
		writer.Write(data.input);
		writer.Write(data.bodyAtk);
		writer.Write(data.bodyPower);
		writer.Write(data.hpLv);
		writer.Write(data.atkLv);
		writer.Write(data.defLv);
		writer.Write(data.baseStamina);
		
		writer.Write(data.exp);
		writer.Write(data.money);
		writer.Write(data.diamond);
		writer.Write<int>(data.attackIdList);
		writer.Write(data.staminaTime);
		// This is an int-to-int dictionary, which Read restores with ReadDictionary<int,int>.
		writer.Write<int,int>(data.attackLVList);
	}

	public override object Read(ES2Reader reader)
	{
		PlayerStatus data = new PlayerStatus();
		Read(reader, data);
		return data;
	}

	public override void Read(ES2Reader reader, object c)
	{
		PlayerStatus data = (PlayerStatus)c;
		int version = reader.Read<int>();
		data.hp = reader.Read<int>();
		data.atk = reader.Read<int>();
		data.def = reader.Read<int>();
		data.power = reader.Read<int>();
		data.hit = reader.Read<int>();
		data.avoid = reader.Read<int>();
		data.cri = reader.Read<int>();
		data.criD = reader.Read<int>();
		data.speed = reader.Read<int>();
		data.input = reader.Read<int>();
		data.bodyAtk = reader.Read<int>();
		data.bodyPower = reader.Read<int>();
		data.hpLv = reader.Read<int>();
		data.atkLv = reader.Read<int>();
		data.defLv = reader.Read<int>();
		data.baseStamina = reader.Read<int>();
		
		data.exp = reader.Read<int>();
		data.money = reader.Read<int>();
		data.diamond = reader.Read<int>();
		data.attackIdList = reader.ReadList<int>();
		// For example, a version-2 record yields staminaTime, while attackLVList stays as the
		// constructed PlayerStatus set it.
		if(version >= 2)
		{
			data.staminaTime = reader.Read<long>();
		}
		if(version >= 3)
		{
			data.attackLVList = reader.ReadDictionary<int,int>();
		}
	}
}
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
public sealed class ES2_AudioClip : ES2Type
{
	public ES2_AudioClip() : base(typeof(AudioClip)){key = 25;}

    public override void Write(object data, ES2Writer writer)
    {
		AudioClip sound = (AudioClip)data;
        // Version
		writer.Write((byte)5);
		
		// GetData fills an interleaved buffer of samples × channels floats starting at offset 0.
		// For example, 1000 stereo samples need 2000 floats.
		float[] item = new float[(int)(sound.samples * sound.channels)];
		sound.GetData(item, 0);
		
		writer.Write(sound.name);
		writer.Write(sound.samples);
		writer.Write(sound.channels);
		writer.Write(sound.frequency);
		writer.Write<float>(item);
    }

    public override object Read(ES2Reader reader)
    {
		AudioClip data = null;
		string name = string.Empty;
		int samples = 0;
		int channels = 0;
		int frequency = 0;
        // This count, written as 5 by Write, bounds the loop below.
        int count = reader.Read_byte();
		for(int i=0; i<count; ++i)
		{
            // The loop index selects which field to read, so fields must appear in write order.
            // The clip is only created at index 4, once name, samples, channels and frequency are
            // known. With a count below 5, the method returns null.
            switch(i)
            {
                case 0:
                    name = reader.Read_string();
                    break;
                case 1:
                    samples = reader.Read_int();
                    break;
                case 2:
                    channels = reader.Read_int();
                    break;
                case 3:
                    frequency = reader.Read_int();
                    break;
                case 4:
				    // Passing false creates a non-streamed clip, and its sample data is then set
				    // from offset 0.
				    data = AudioClip.Create(name,samples,channels,frequency,false);
				    data.SetData(reader.ReadArray<float>(new ES2_float()), 0);
                    break;
                default:
                    // An index past 4 returns at once, without reading any later fields.
                    return data;
            }
        }
        return data;
    }
}
