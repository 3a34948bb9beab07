using UnityEngine;
using System.IO;

public class ThrownObject : MonoBehaviour
{
	public float speed; //States what speed for the thing that is thrown
	public float force = 30f; // Base value for the force when the thing hits a wrestler.
	public float attackMultiplier = 3f; //States what the attack multiplier for the thing that is thrown
	public Wrestler hitTarget { get; private set; }
	public IAttack attack; //Which attackclip is used by the thrower
	public Wrestler thrower; //Who is the wrestler throwing this.
	public Wrestler.DamageType damageType;
	
	public Ability.Context abilityContext;
	public AudioSequence impactAudio;
	
	private bool destroyed = false;
	public Vector3 direction; //Which direction is the thing going.

	/// <summary>
	/// Keeps the match out of stasis while the object flies. SelfDestruct allows it again.
	/// </summary>
	private void Awake()
	{
		Match.instance.PreventStasis();
	}

	//When the thing hits something check if it's a wrestler if it's a wrestler then deal damage to him.
	void OnTriggerEnter2D(Collider2D other)
	{
		if (!other.isTrigger) // check that the ball itself is not entering trigger
		{
			// A kinematic or body-less collider destroys the object without doing any damage.
			if(other.attachedRigidbody != null && !other.attachedRigidbody.isKinematic)
			{
				Wrestler wrestler = other.attachedRigidbody.gameObject.GetComponent<Wrestler>();
				if (wrestler != null && thrower != null && thrower.CanAttack(wrestler))
					TriggerImpact(wrestler);
			}
			else
			{
				SelfDestruct();
			}
		}
	}
	
	private void TriggerImpact(Wrestler w)
	{
		// Destroys itself before dealing damage so that this hit is recorded, and the object
		// cannot trigger again.
		hitTarget = w;
		
		SelfDestruct(w);
			
		var msg = WrestlerHealth.DamageMessage.GetFromPool();
		msg.Initialise(attack, thrower, this.damageType, 0, impactAudio, false, false, abilityContext);
		thrower.Hurt(w, msg, attackMultiplier);
		// The pooled message is returned right after use and must not be kept.
		msg.ReturnToPool();

		//If the wrestler is not out of the ring apply a force to him.
		if(!w.IsOutOfRing)
		{
			// Force grows with speed, so faster throws push harder.
			w.AddForce((direction * speed * force), ForceMode2D.Force);
		}
	}

	private void SelfDestruct(Wrestler hit = null)
	{
		// Guard so that a second call does not record, notify, or release stasis twice.
		if (!destroyed)
		{
			Match.instance.replayController.IfRecording(
				recordingContext => new DestroyWeaponEventData(recordingContext, this, hit));
			
			this.SendMessage("OnComplete");
			DestroyObject(gameObject);
			Match.instance.AllowStasis();
			destroyed = true;		
		}
	}

	//move the thing forward so it looks like it's airborne.
	void FixedUpdate () 
	{
		// When a wrestler is hit he will be pushed back so don't use Rigidbody, just do the movement manually instead.
		var pos = transform.position;
		// Moving it by hand with deltaTime, which equals the fixed step inside FixedUpdate.
		pos.x += direction.x * speed * Time.deltaTime;
		pos.y += direction.y * speed * Time.deltaTime;

		transform.position = pos;

		// Check if we're out of the ring and self destruct if we are.
		if (!Arena.instance.IsInBounds(pos * 0.66f))
		{
			SelfDestruct();
		}
	}

	/// <summary>
	/// Replay event for a weapon's end. It replays as either a hit on a wrestler or a plain
	/// self-destruct.
	/// </summary>
	public class DestroyWeaponEventData : RecordedTurn.EventData
	{
		public int wrestlerIdentifier;
		public int thrownIdentifier;

		public DestroyWeaponEventData(RecordingContext context, ThrownObject thrown, Wrestler wrestler) : base(context)
		{
			// -1 stands for "hit no wrestler".
			this.wrestlerIdentifier = wrestler ? context.registry.GetId(wrestler) : -1;
			this.thrownIdentifier = context.registry.GetId(thrown);
		}

		public DestroyWeaponEventData(BinaryReader readFrom) : base(readFrom)
		{
			this.wrestlerIdentifier = readFrom.ReadInt32();
			this.thrownIdentifier = readFrom.ReadInt32();
		}

		public override SerializedDataType DataType
		{
			get { return GetSerializedDataType(); }
		}

		public static new SerializedDataType GetSerializedDataType()
		{
			return SerializedDataType.DestroyWeapon;
		}

		public override void Serialize(BinaryWriter writeTo)
		{
			base.Serialize(writeTo);
			
			// Write order must match the reading constructor: wrestler id first, then thrown id.
			writeTo.Write(wrestlerIdentifier);
			writeTo.Write(thrownIdentifier);
		}
		
		public override void Replay(ReplayContext context)
		{
			var wrestler = wrestlerIdentifier == -1 ? null : context.registry.Get<Wrestler>(wrestlerIdentifier);
			var thrown = context.registry.Get<ThrownObject>(thrownIdentifier);
			
			if (wrestler)
			{
				thrown.TriggerImpact(wrestler);
			}
			else
			{
				thrown.SelfDestruct();
			}
		}
		
		public override string ToString()
		{
			return string.Format("[DestroyWeaponEventData: wrestlerIdentifier={0}, thrownIdentifier={1}, base={2}]", wrestlerIdentifier, thrownIdentifier, base.ToString());
		}
	}
}
