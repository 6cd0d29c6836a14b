/*
 * Handles an enemy's reactions to hits, body contact and death through its CharacterImpl's rigid
 * body and animation. onAttacked and onTouched push the body and extend stopTime. When hp is at or
 * below zero, either one calls Die. Die breaks each sprite part off into its own physics body and
 * fades it out, then destroys the enemy after 2.5 seconds and reports it to the QuestController
 * that Awake found.
 */
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// Attackable is true only for a nonzero attackID.
    /// </summary>
    public bool attackable { get { return attackID != 0; } }
    public float move = 1f;
	[HideInInspector]
	public CharacterImpl character;
	/// <summary>
	/// Holds the longest pending freeze. Mathf.Max keeps a shorter new freeze from cutting off an
	/// older, longer one.
	/// </summary>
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

		// The character gets the full master attack table.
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
		
        // arr holds the SlashData, the push force and the virtual flag, in that order.
        SlashData slash = (SlashData)arr[0];
        // The force is capped at 700 times the body's mass. For example, mass 2 caps it at 1400.
        float force = Mathf.Min((float)arr[1], 700 * character.rb.mass);
        bool isVirtual = (bool)arr[2];
        if (character.status.hp <= 0)
        {
            // A hit that finds hp already at or below zero kills instead of pushing. The parts fly
            // toward a point one unit to the right of the slash.
            Die(slash.transform.position.x+1f);
            return;
        }
        
		
        if (slash.data.effect == "pull") {
            // With pull, the first slash drags the enemy to x 0.9 over one second. Later slashes
            // stop that tween and throw the enemy back and up, scaled by its mass.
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
            // Velocity is zeroed so every push starts from rest. An up attack sends the full force
            // upward with a fifth of it sideways.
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

        // A stagger needs a non-virtual hit and a passed roll. With SA 60 and ignoreA 20, the test
        // 40 < roll passes for rolls 41 to 100, which is 60% of hits.
        if (!isVirtual && SA - slash.data.ignoreA < UnityEngine.Random.Range(1, 101))
        {
            stopTime = Mathf.Max(stopTime, slash.data.freeze);
            character.CrossFade("anim_damage", 0.2f);
        }
        Log.p("キャラにAddForce " + force + "  velocityX:" + character.rb.velocity.x);
    }

    void onTouched(CharacterImpl other)
	{
		// Contact pushes the enemy by the other character's bodyPower times this body's mass, and
		// freezes it for the other's bodyInterval.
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
            // dist points from each part to (forceX, -3), which sets the direction of its push.
            Vector3 dist = new Vector3(forceX, -3f, 0) - i.transform.position;
            float mass = 1f;
            PolygonCollider2D polygonCollider2D = i.gameObject.GetComponent<PolygonCollider2D>();
            if (polygonCollider2D)
            {
                // The mass comes from the collider's size: the polygon's bounds diagonal, or the
                // box's size, where a newly added box is halved first. One is then added to it.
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
            // The push is scaled by 1 minus the distance. For example, a part 0.4 away gets 0.6 of
            // the force.
            float rate = 1f - dist.magnitude/1f;
            i.gameObject.GetComponent<Rigidbody2D>().isKinematic = false;
            i.gameObject.GetComponent<Rigidbody2D>().mass = mass+1f;
            i.gameObject.GetComponent<Rigidbody2D>().AddForce(dist.normalized * UnityEngine.Random.Range(400, 500) * rate);
            i.gameObject.GetComponent<Rigidbody2D>().AddTorque(UnityEngine.Random.Range(-30f, 30f)* mass);
            // Unparenting lets each part fall free of the enemy before it fades over 1.8 seconds.
            i.transform.parent = null;
            StartCoroutine(M.FadeOut(1.8f,i.gameObject));

        }
        // A boss plays the boss voice. Any other enemy plays the voice named by its unit plus
        // face.
        Sound.Instance.PlayVoice(isBoss ? "boss" : character.unit + character.face);
        character.rb.isKinematic = true;
        character.GetComponent<EdgeCollider2D>().enabled = false;
        Destroy(gameObject, 2.5f);
        questController.onEnemyDie(gameObject.transform);
    }
    void UnableBodyCollider()
    {
        // Once hp is at or below zero, these toggles do nothing, which leaves the collider
        // settings from Die in place.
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
