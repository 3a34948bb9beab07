using UnityEngine;
using System.Collections.Generic;
using System;

public class SwingAnimation : MonoBehaviour
{
	static GenericPool<List<Wrestler>> tempListPool;
	
	public AnimationCurve heightCurve;
	public AnimationCurve scaleCurve;
	public float swingRadius = 60;
	public float enemyDistanceFactor = 3;
	public float teamMateRadiusFactor = 0.25f;	
	public bool damageEnemiesInSwing = true;
	public AudioSequence startAudio, endAudio, whooshAudio;
	
	public PointToPointAnimation enemyAnimation, friendAnimation;
	public float speed;
	public AnimationCurve variance;
	
	static Collider2D[] tempColliderArray;
	
	public delegate void UpdateDelegate(float time, float angle, ref Vector2 swingCentre, ref bool allowStop, ref bool forceStop);

	/// <summary>
	/// Returns the rotation direction used, 1 or -1, which is inferred when 0 is passed.
	/// </summary>
	public int Perform(Wrestler swinger, Wrestler swingAround, float swingDegrees, Func<Vector2> releaseDirection, int rotationDirection, bool restoreLayers, Action<Wrestler> onImpact, Action onComplete, UpdateDelegate update = null)
	{
		if(tempListPool == null)
		{
			tempListPool = new GenericPool<List<Wrestler>>((list)=>{ list.Clear(); }, 
				()=> new List<Wrestler>(), null);
		}
		
		// Infer rotation direction
		if(rotationDirection == 0)
		{
			rotationDirection = (Geometry.WhichSideOfVector(swinger.position, swinger.velocity, swingAround.position) > 0 ? 1 : -1);
		}
		
		var tempList = tempListPool.GetObject();
		// The first list entry is the wrestler swung around, which the trigger handler never
		// strikes.
		tempList.Add(swingAround); //add initial wrestler
		
		Match.instance.RegisterAutomatedAttackStart(swinger);
		swinger.EnableArenaCollisions(false);
		swingAround.EnableArenaCollisions(false);

		var swingCentre = swingAround.position;
		
		if(startAudio != null)
		{
			startAudio.Play(swinger);
		}
		
		// Scale each time around, to try to end up with each wrestler the same distance apart
		var origDesiredPosition = (swinger.position - swingCentre).normalized * swingRadius;
		
		// Get speed at which to swing - default to incoming speed if none specified
		var theSpeed = speed <= 0 ? swinger.velocity.magnitude : speed;
		
		// if we're doing a directional swing, we must have a small enough speed
		// to be able to stop in-sync with the search vector. If the speed is too high
		// to stop in sync, we'd either have to lie about the speed - which would make
		// the animation look bad (since the rate it's moving around doesn't corrrespond
		// to how fast it moves when released) - or allow it to speed up after release
		// which might either apply an unintended force on an opponent, or make
		// the player's aim inaccurate. Therefore we force a speed that is fast enough
		// to make the swing look good, but slow enough to stop up to 3 times a second
		// when trying to stop in sync with the search vector, when the point of release
		// arrives. This also has the affect of slowing down the game during swings.
		
		if (theSpeed <= 100)
		{
			Debug.Logf(this, "({0}): Failed to adopt incoming speed, as it was too low.", this);
			theSpeed = 500;
		}
		
		// Get circumfrence
		var circum = Mathf.PI*2 * swingRadius;
		
		// Get angle moved per second
		var swingSpeedDegreesPerSecond = 360 * theSpeed / circum;

		var time = 0f;

		Action<Collider2D> triggerHandler = (collider)=> OnAttackerTrigger(swinger, tempList, onImpact, collider);
		
		swinger.velocity = Vector2.zero;
		swinger.onTrigger += triggerHandler;
		
		var lerpSpeed = 2;
		var complete = false;
		var startPosition = swinger.position3;
		
		// Make sure swinger is on same plane as the wrestler being swung around
		if(swingAround != null)
		{
			startPosition.z = swingAround.position3.z;
		}
		
		Vector2 lastPos = Vector2.zero, prevPos = Vector2.zero, lastVelocity2 = Vector2.zero;
		bool allowStop = true, forceStop = false;
		// Move ourself to the front of the game so other gameplay items can't be
		// drawn over top (i.e. items can collide on a swing, like in Meteorite)
		swinger.transform.SetAsLastSibling();
		
		float lastAngle = 0;
		
		EventUtils.FixedCallUntilFalse(delegate {
			time += Time.deltaTime;
			
			// If either wrestler has been destroyed or killed, cancel the remaining animation.
			if(!swinger || !swinger.puck || !swingAround || !swingAround.puck || swinger.health.dead || swingAround.health.dead)
			{
				complete = true;
			}
			else
			{
				var angle = time * swingSpeedDegreesPerSecond * rotationDirection;

				
				if(update != null)
				{
					update(time, angle, ref swingCentre, ref allowStop, ref forceStop);
				}
				
				if(forceStop)
				{
					complete = true;
				}
				
				
				// Plays the whoosh when the angle wraps past 360 while moving forward. With a
				// negative direction the remainders are negative, so this never fires.
				if(whooshAudio && angle % 360 < 180 && lastAngle % 360 > 180)
				{
					whooshAudio.Play();
				}
				
				lastAngle = angle;
				
				// Progress is the fraction of swingDegrees covered, and past 1 the swing may end.
				var progress = time * swingSpeedDegreesPerSecond / swingDegrees;
				var curvature = variance.Evaluate(progress); // variance gradually resolves to 1 at the end of the swing
				
				var desiredPosition = swingCentre + (Vector2)(Quaternion.AngleAxis(angle, Vector3.forward) * origDesiredPosition*curvature);

				// The lerp factor of progress times 2 reaches 1 halfway, so the swinger eases onto
				// the circle before moving exactly on it.
				var finalPos = Vector2.Lerp(swinger.position, desiredPosition, progress * lerpSpeed);
				swinger.MoveTo(finalPos);
				
				// The partner circles opposite the swinger, at teamMateRadiusFactor of its
				// distance.
				var counterSwingCentre = swingCentre + 
					(swingCentre - desiredPosition) * teamMateRadiusFactor;
				finalPos = Vector2.Lerp(swingAround.position, counterSwingCentre, progress * lerpSpeed);
				swingAround.MoveTo(finalPos);
				
				DestroyBoxes(swinger);
				DestroyBoxes(swingAround);
				
				// With a release direction, the swing ends when the step vector crosses that
				// direction while facing it; the update delegate can block this with allowStop.
				if(progress > 1)
				{
					if(releaseDirection != null)
					{
						var _releaseDirection = releaseDirection();
						var myVector = (lastPos == Vector2.zero ? Vector2.zero : desiredPosition - lastPos);
						
						var dot = Vector2.Dot(_releaseDirection, myVector);
						if(dot > 0 && lastVelocity2 != Vector2.zero)
						{
							var side1 = Geometry.WhichSideOfVector(Vector2.zero, lastVelocity2, _releaseDirection);
							var side2 = Geometry.WhichSideOfVector(Vector2.zero, myVector, _releaseDirection);
							if(Mathf.Sign(side1) != Mathf.Sign(side2))
							{
								// Passed search target, through iterative approximation
								if(allowStop)
									complete = true;
							}
						}
						
						lastVelocity2 = myVector;
					}
					else
					{
						// end after a while
						if(allowStop)
							complete = true;
					}
				}
				
				prevPos = lastPos;
				lastPos = desiredPosition;
			}
			
			if(complete)
			{
				if(swinger)
				{
					swinger.EnableArenaCollisions(true);
				}
				
				if(swingAround)
				{
					swingAround.EnableArenaCollisions(true);
				}
				
				// Dead wrestlers keep their layer.
				if(restoreLayers)
				{
					if(swingAround && !swingAround.dead)
						swingAround.SetLayer(LayerUtils.LayerDefault);
					
					if(swinger && !swinger.dead)
						swinger.SetLayer(LayerUtils.LayerDefault);
				}
				
				if(onComplete != null)
				{
					// Any exception from onComplete is logged so the rest of the cleanup still
					// runs.
					try
					{
						onComplete();
					}
					catch(Exception e)
					{
						Debug.LogErrorf("Caught exception in onComplete: {0}", e);
					}
					onComplete = null;
				}
				
				if(endAudio)
				{
					endAudio.Play(swinger);
				}

				if(swinger && swinger.puck)
					swinger.puck.HideCountdownActive();
				swinger.onTrigger -= triggerHandler;
				// The release velocity is the last step divided by the frame time, so the swinger
				// keeps the speed of the swing.
				if(swinger)
					swinger.velocity = (lastPos - prevPos) / Time.deltaTime;

				Match.instance.RegisterAutomatedAttackEnd(swinger);
				
				if(swinger && swinger.puck)
				{
					swinger.puck.height = swinger.puck.normalHeight;
					swinger.puck.transform.localScale = Vector3.one;
					swinger.puck.transform.rotation = Quaternion.identity;
				}
				
				// The list is returned to the pool, so the trigger handler must already be
				// removed.
				tempListPool.ReleaseObject(tempList);
			}
		
			return !complete; // when this is complete, return false to unsubscribe the update callback. return true to preserve it
		});
		return rotationDirection;
	}
	
	void DestroyBoxes(Wrestler w)
	{
		if(tempColliderArray == null)
		{
			tempColliderArray = new Collider2D[8];
		}

		// Only up to eight arena colliders are taken each step; any beyond that are skipped.
		var num = Physics2D.OverlapCircleNonAlloc(w.position, w.physicsCollider.radius, tempColliderArray,
			1 << LayerUtils.LayerArena);
		for(int i = 0; i < num; ++i)
		{
			var b = tempColliderArray[i].GetComponent<BreakableBarrier>();
			if(b)
			{
				b.Obliterate(w.position);
			}
		}
	}
	
	/// <summary>
	/// Reacts only to a wrestler's own physics collider, and only when the two wrestlers' circles
	/// truly overlap.
	/// </summary>
	void OnAttackerTrigger(Wrestler _attacker, List<Wrestler> _tempList, Action<Wrestler> onImpact, Collider2D collider)
	{
		if(!collider.GetComponent<Rigidbody2D>())
			return;
		var w = collider.GetComponent<Rigidbody2D>().GetComponent<Wrestler>();
		
		if(!w || w.dead)
			return;
		
		// Need to check this otherwise sometimes the enemy's hitbox is also hit - maybe the physics script moved
		// into position then onto the next frame?
		if(w.physicsCollider != collider)
		{
			return;
		}
		
		var attackerColliderCircle = collider as CircleCollider2D;

		// Check if target is within physics range (physics collider might be out of range for
		// collisions because the attacker's collider is smaller than the target's collider,
		// but when the attacker's circle is expanded to the target's circle, the trigger is
		// activated on the target's physics collider
		
		var radSum = MathEx.Square(_attacker.radius + w.radius);
		var diff = (w.position - _attacker.position);
		if(attackerColliderCircle != null && diff.sqrMagnitude < radSum && w != _tempList[0])
		{
			if(w.team != _attacker.team && damageEnemiesInSwing)
			{
				// Make sure we don't attack this wrestler again while he's in range
				// fixes bug where some wrestlers were being attacked repeatedly
				if(!_tempList.Exists(w2 => w2 == w))
				{				
					_tempList.Add(w);

					// Make sure wrestler moves cleanly - attacker hit trigger is disabled for a moment
					w.EnableArenaCollisions(false);
					w.velocity = Vector3.zero;
					w.transform.SetAsLastSibling();
					onImpact(w);
					// The enemy is thrown along the direction from swinger to enemy,
					// enemyDistanceFactor times that distance, and regains arena collisions on
					// landing.
					enemyAnimation.Perform(w, null, w.position + diff * enemyDistanceFactor, PointToPointAnimation.LayerRestorationType.Default, ()=>{}, ()=> w.EnableArenaCollisions(true));
				}
			}
			else
			{
				// Teammates, and enemies when enemy damage is off, hop in place without being
				// added to the list, so they can be hit again.
				w.EnableArenaCollisions(false);
				w.velocity = Vector3.zero;
				w.transform.SetAsLastSibling();
				friendAnimation.Perform(w, null, w.position, PointToPointAnimation.LayerRestorationType.Default, ()=>{}, ()=> w.EnableArenaCollisions(true));
			}
		}
	}
}
