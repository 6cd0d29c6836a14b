using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ES2Init : MonoBehaviour
{
	public void Awake()
	{
		Init();
	}

	public void Start()
	{
		if(Application.isEditor)
			DestroyImmediate(gameObject);
		else
			Destroy(gameObject);
	}

	public static void Init()
	{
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
		ES2.initialised = true;
	}
}
public class ES2UserType_Bag : ES2Type
{
    public ES2UserType_Bag() : base(typeof(Bag)){}

	public override void Write(object obj, ES2Writer writer)
	{
		Bag data = (Bag)obj;
		writer.Write(2);// Save version.
		writer.Write<BagGear>(data.weapon);
		writer.Write<BagGear>(data.armor);
		writer.Write<BagGear>(data.shield);
		writer.Write<BagGear>(data.wing);
		
		writer.Write<int>(data.unit);
	}

	public override object Read(ES2Reader reader)
	{
		Bag data = ScriptableObject.CreateInstance<Bag>();
		Read(reader, data);
		return data;
	}

	public override void Read(ES2Reader reader, object c)
	{
		Bag data = (Bag)c;
		int version = reader.Read<int>();
		
		data.weapon = reader.ReadList<BagGear>();
		data.armor = reader.ReadList<BagGear>();
		data.shield = reader.ReadList<BagGear>();
		data.wing = reader.ReadList<BagGear>();
		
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
        int count = reader.Read_byte();
		for(int i=0; i<count; ++i)
		{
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
				    data = AudioClip.Create(name,samples,channels,frequency,false);
				    data.SetData(reader.ReadArray<float>(new ES2_float()), 0);
                    break;
                default:
                    return data;
            }
        }
        return data;
    }
}
public static class EasyTimer {
	public static System.IDisposable SetInterval(System.Action method, int delayInMilliseconds) {
		System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
		timer.Elapsed += (source, e) => {
			method();
		};
		timer.Enabled = true;
		timer.Start();
		return timer;
	}
	
	public static System.IDisposable SetTimeout(System.Action method, int delayInMilliseconds) {
		System.Timers.Timer timer = new System.Timers.Timer(delayInMilliseconds);
		timer.Elapsed += (source, e) => {
			method();
		};
		timer.AutoReset = false;
		timer.Enabled = true;
		timer.Start();
		return timer;
	}
}
public class EnemyController : MonoBehaviour
{
    public bool attackable { get { return attackID != 0; } }
    public float move = 1f;
	[HideInInspector]
	public CharacterImpl character;
	[HideInInspector]
	public float stopTime = 0f;
	public BoxCollider2D bodyCollider;
	public PolygonCollider2D headCollider;
    public int SA;
	public float attackInterval = 0f;
    public int attackID = 0;
    public bool isBoss;
    QuestController questController;
	void Awake()
	{
		questController = GameObject.FindWithTag ("GameController").GetComponent<QuestController> ();
	}
	// Use this for initialization
	void Start ()
	{

		character.attackDataList = M.master.attack;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
    }

    void onIdle()
    {
        Log.p("idle状態になった enemyController");
    }

    public void onAttackStart()
    {
    }
    

    void onAttacked(object[] arr)
    {
		
        SlashData slash = (SlashData)arr[0];
        float force = Mathf.Min((float)arr[1], 700 * character.rb.mass);
        bool isVirtual = (bool)arr[2];
        if (character.status.hp <= 0)
        {
            Die(slash.transform.position.x+1f);
            return;
        }
        
		
        if (slash.data.effect == "pull") {
            if (slash.slashIndex == 0) {
                iTween.MoveTo(character.gameObject, iTween.Hash("x", 0.9, "easetype", iTween.EaseType.linear, "time", 1f));
            } else {
                iTween.Stop (character.gameObject);
                character.rb.AddForce(new Vector2(-70, 450) * character.rb.mass);
				Log.p ("エフェクトpull  " + character.GetInstanceID());
            }
        }
        else
        {
            character.rb.velocity = new Vector2(0, 0);
            if (slash.data.attackedDirection == "up")
            {
                character.rb.AddForce(new Vector2(force / 5, force));
            }
            else
            {
                character.rb.AddForce(new Vector2(force, 0));
            }
        }

        if (!isVirtual && SA - slash.data.ignoreA < UnityEngine.Random.Range(1, 101))
        {
            stopTime = Mathf.Max(stopTime, slash.data.freeze);
            character.CrossFade("anim_damage", 0.2f);
        }
        Log.p("キャラにAddForce " + force + "  velocityX:" + character.rb.velocity.x);
    }

    void onTouched(CharacterImpl other)
	{
		character.rb.AddForce(new Vector2(other.status.bodyPower*character.rb.mass, 0f));
		stopTime = Mathf.Max (stopTime, other.bodyInterval);
        if (character.status.hp <= 0)
        {
            Die(other.transform.position.x);
        }
        Log.p("敵キャラ onTouched " + other.status.bodyPower);
	}
    /// <summary>
    /// Die the specified forceX.
    /// </summary>
    /// <param name="forceX">Force x.</param>
    void Die(float forceX)
    {
		
        foreach(SpriteRenderer i in transform.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (i.gameObject.GetComponent<Rigidbody2D>() == null)
            {

                i.gameObject.AddComponent<Rigidbody2D>();
            }
            i.gameObject.layer = LayerMask.NameToLayer("CharacterGround");
            Vector3 dist = new Vector3(forceX, -3f, 0) - i.transform.position;
            float mass = 1f;
            PolygonCollider2D polygonCollider2D = i.gameObject.GetComponent<PolygonCollider2D>();
            if (polygonCollider2D)
            {
                mass = polygonCollider2D.bounds.size.magnitude;
                polygonCollider2D.isTrigger = false;
            }
            else
            {
                BoxCollider2D boxCollider2D = i.gameObject.GetComponent<BoxCollider2D>();
                if(boxCollider2D == null)
                {
                    boxCollider2D = i.gameObject.AddComponent<BoxCollider2D>();
                    boxCollider2D.size *= 0.5f;
                }
                mass = boxCollider2D.size.magnitude;
                boxCollider2D.isTrigger = false;
            }
            float rate = 1f - dist.magnitude/1f;
            i.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
            i.gameObject.GetComponent<Rigidbody2D>().mass = mass+1f;
            i.gameObject.GetComponent<Rigidbody2D>().AddForce(dist.normalized * UnityEngine.Random.Range(400, 500) * rate);
            i.gameObject.GetComponent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(-30f, 30f)* mass);
            i.transform.parent = null;
            StartCoroutine(M.FadeOut(1.8f,i.gameObject));

        }
        Sound.Instance.PlayVoice(isBoss ? "boss" : character.unit + character.face);
        character.rb.isKinematic = true;
        character.GetComponent<EdgeCollider2D>().enabled = false;
        Destroy(gameObject, 2.5f);
        questController.onEnemyDie(gameObject.transform);
    }
    void UnableBodyCollider()
    {
        if (character.status.hp <= 0) return;
        headCollider.enabled = false;
        bodyCollider.enabled = false;
    }
    void EnableBodyCollider()
    {
        if (character.status.hp <= 0) return;
        headCollider.enabled = true;
        bodyCollider.enabled = true;
    }
}
public class Button : MonoBehaviour {
	
	public Transform effectToPlay;
	public Vector3 effectPos;
	public float effectAngle;
	
	void OnMouseDown() {
		StartCoroutine (PlayEffect());
	}
	IEnumerator PlayEffect() {
		yield return(new WaitForSeconds(0.4f));
		Transform effect = Instantiate(effectToPlay, effectPos , Quaternion.Euler(effectAngle, 0, 0)) as Transform;
	}
}
public class Fading : MonoBehaviour
{
    public float fadeTime = 0.8f;
	public string type = "fade";
	public Texture2D fadeOutTexture;
    private bool isEnabled = true;
	private int drawDepth = -1000;
    private float alpha = 1.0f;
    private int fadeDir = -1;

	// For rect
	private float prevTime;
	private int rowWidth;
	private int columnHeight;
	private int row = 4;
	private int column = 5;
	private float interval;
	private int index;

    void OnGUI()
    {
        if (!isEnabled)
            return;
		
		switch(type)
		{
		case "":
		case "fade":
			// Fade out
			alpha += fadeDir * (1 / fadeTime) * Time.deltaTime;
			if(fadeDir == -1 && alpha < 0.0f-0.1f)
			{
				isEnabled = false;
			}
			GUI.color = new Color (GUI.color.r, GUI.color.g, GUI.color.b, alpha);
			GUI.depth = drawDepth;
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeOutTexture);
			break;
		case "rect":
			if(Time.time-prevTime > interval)
			{
				prevTime = Time.time;
				index = fadeDir == 1 ? index+1 : index-1;
				if(fadeDir == -1 && index < -1)
				{
					isEnabled = false;
				}
			}
			GUI.color = Color.black;
			GUI.depth = drawDepth;
			GUI.DrawTexture(new Rect(0, 0, rowWidth*(index/row+1), columnHeight*(index%row)), fadeOutTexture);
			GUI.DrawTexture(new Rect(0, 0, rowWidth*(index/row), Screen.height), fadeOutTexture);
			break;
		}
    }
	public float BeginFade (int direction)
	{
		isEnabled = true;
		index = 0;
		fadeDir = direction;
		return fadeTime;
	}
	/// <summary>
	/// Begins the transition.
	/// </summary>
	/// <returns>The length of the transition.</returns>
	/// <param name="direction">Direction. -1:FadeIn, 1:FadeOut.</param>
	public float BeginTransition(int direction)
	{
        isEnabled = true;
        prevTime = Time.time;
		fadeDir = direction;
		interval = fadeTime*0.8f / row / column;
		index = direction == 1 ? 1 : row*column;
		rowWidth = Screen.width / column + 1;
		columnHeight = Screen.height / row + 1;
		return fadeTime;
	}
	public float FadeOut()
	{
		return BeginTransition(1);
	}
	void OnLevelWasLoaded()
	{
        Log.p("シーンロード完了 ");
		BeginTransition(-1);
	}
	void OnLevelWasLoaded(int index)
	{
        Log.p("シーンロード完了 " + index);
        BeginTransition(-1);
	}
}
