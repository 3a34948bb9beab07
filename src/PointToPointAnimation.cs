/*
 * Animates a wrestler's jump from its current position toward a target point, driven by curves
 * over jumpDuration seconds. Perform registers a closure with EventUtils.FixedCallUntilFalse,
 * which keeps calling it while it returns true. On each call the closure advances time and fires
 * timed events. It also applies damage and camera shake once each, at set fractions of the
 * duration, and sets the puck's height, scale, rotation and position from the curves. On the step
 * where time passes jumpDuration, it restores layers, the health bar and the puck transform, snaps
 * the wrestler onto the target and calls onComplete.
 */
using UnityEngine;
using UnityEngine.Events;
using System;


public class PointToPointAnimation : MonoBehaviour
{
	[Serializable]
	public class PointToPointAnimationEvent : UnityEvent {}
	
	[Serializable]
	public class TimedEvent
	{
		public PointToPointAnimationEvent theEvent;
		public float when; // normalized time to launch event
	}
	
	/// <summary>
	/// AsFound puts back the layers read when Perform started, Default sets
	/// LayerUtils.LayerDefault, and None leaves layers untouched.
	/// </summary>
	public enum LayerRestorationType 
	{
		AsFound,
		Default,
		None
	}
	
	public AnimationCurve heightCurve;
	public AnimationCurve scaleCurve;
	public AnimationCurve distanceCurve;
	public AnimationCurve rotationXCurve;
	public AnimationCurve rotationYCurve;	
	public AnimationCurve rotationZCurve;	
	
	/// <summary>
	/// applyDamageTime and cameraShakeTime are fractions of jumpDuration: with 0.99 and 3 seconds,
	/// damage lands on the first step past 2.97 seconds.
	/// </summary>
	public float applyDamageTime = 0.99f;
	public float jumpDuration = 3;
	public CameraShaker cameraShake;
	public float cameraShakeTime = 0.99f;
	public float cameraShakeStrength = 100;
	public AudioSequence damageAudioSequence;
	
	public TimedEvent[] events;
	/// <summary>
	/// Argument array shared by every instance and reused for each reflective event call; slot 0
	/// holds the animated wrestler.
	/// </summary>
	static object[] tmpParams = new object[1];
	
	public void Perform(Wrestler wrestler, Wrestler target, Vector2 _targetPosition, LayerRestorationType restoreLayers, Action onDamage, Action onComplete)
	{
		// Wraps the fixed point in a function so both overloads share one path.
		Perform(wrestler, target, () => _targetPosition, restoreLayers, onDamage, onComplete);
	}
	
	/// <summary>
	/// The target point is read again on every step, so the jump follows a moving point. When
	/// target is null the wrestler keeps its own z, and layer 0 is recorded for the absent target.
	/// </summary>
	public void Perform(Wrestler wrestler, Wrestler target, Func<Vector2> _targetPosition, LayerRestorationType restoreLayers, Action onDamage, Action onComplete)
	{
		var complete = false;
		var time = 0f;
		
		var damageApplied = false;
		var cameraShaken = false;
		
		var startPosition = wrestler.position3;
		
		// Make sure z position occupies the same plane as the target, if there is one
		if(target != null)
		{
			startPosition.z = target.position3.z;
		}
		
		// direction is computed once, from the start point, and is used only for the camera shake.
		var direction = _targetPosition() - (Vector2) startPosition;
		direction = direction.normalized;
		
		var healthWasActive = wrestler.puck.healthBar.gameObject.activeSelf;
		
		var origLayerTarget = (target == null ? 0 : target.gameObject.layer);
		var origLayerWrestler = wrestler.gameObject.layer;
		
		wrestler.puck.ShowHealthBar(false);
		
		EventUtils.FixedCallUntilFalse(()=> {
			var lastTime = time;
			time += Time.deltaTime;
			
			// If the wrestler or its puck is destroyed mid-jump, the loop stops without restoring
			// layers or calling onComplete.
			if(!wrestler || !wrestler.puck)
			{
				return false;
			}
			
			complete = time > jumpDuration;
			
			if(events != null)
			{
				for(int i = 0; i < events.Length; ++i)
				{
					// check if we should fire this event
					if(lastTime <= events[i].when*jumpDuration)
					{
						// An event fires on the step whose interval crosses when*jumpDuration:
						// with duration 3 and when 0.5, it fires on the first step past 1.5
						// seconds. Events whose time was not yet passed all fire on the final
						// step.
						if(time > events[i].when*jumpDuration || complete)
						{
							// Each persistent listener is found by its method name on its target
							// and called by reflection with the wrestler as its single argument.
							for(int j = events[i].theEvent.GetPersistentEventCount(), k = 0; k < j; k++)
							{
								var methodName = events[i].theEvent.GetPersistentMethodName(k);
								var eventTarget = events[i].theEvent.GetPersistentTarget(k);
								var method = eventTarget.GetType().GetMethod(methodName);
								tmpParams[0] = wrestler;
								method.Invoke(eventTarget, tmpParams);
							}
						}
					}
				}
			}
			
			// Apply damage
			if(time > applyDamageTime*jumpDuration && !damageApplied)
			{
				// damageApplied keeps this to one run, even though every later step also passes
				// the threshold.
				if(onDamage != null)
				{
					onDamage();
				}
				
				if(damageAudioSequence != null)
				{
					damageAudioSequence.Play();
				}
				damageApplied = true;
			}
			
			if(cameraShake && time > cameraShakeTime*jumpDuration && !cameraShaken)
			{
				cameraShake.Shake(direction * cameraShakeStrength);
				cameraShaken = true;
			}
			
			// t can exceed 1 slightly on the last step, because time overshoots jumpDuration by up
			// to one step.
			var t = time/jumpDuration;
			
			var height = heightCurve.Evaluate(t);
			var scale = scaleCurve.Evaluate(t);
			var distance = distanceCurve.Evaluate(t);
			var rotX = rotationXCurve.Evaluate(t);
			var rotY = rotationYCurve.Evaluate(t);	
			var rotZ = rotationZCurve.Evaluate(t);			
			
			// The height curve blends between normalHeight at 0 and aerialHeight at 1.
			wrestler.puck.height = wrestler.puck.normalHeight + (wrestler.puck.aerialHeight - wrestler.puck.normalHeight) * height;
			// rotY drives the x scale and rotX the y scale through a cosine: 0.25 gives cos(pi/2)
			// = 0, flattening that axis, and 0.5 gives -1, mirroring it.
			wrestler.puck.transform.localScale = new Vector3(Mathf.Cos(rotY*Mathf.PI*2), Mathf.Cos(rotX*Mathf.PI*2), 1) * scale;
			
			// rotZ is measured in turns, so 1 is a full 360 degree spin.
			wrestler.puck.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotZ * 360));
			
			// distance 0 is the start point and 1 the current target; Vector3.Lerp clamps values
			// outside that range.
			wrestler.SetPosition(Vector3.Lerp(startPosition, _targetPosition(), distance));
			
			if(complete)
			{
				if(restoreLayers != LayerRestorationType.None)
				{
					if(target)
						target.gameObject.layer = (restoreLayers == LayerRestorationType.Default ? LayerUtils.LayerDefault : origLayerTarget);
					if(wrestler)
						wrestler.gameObject.layer = (restoreLayers == LayerRestorationType.Default ? LayerUtils.LayerDefault : origLayerWrestler);
				}
				wrestler.puck.ShowHealthBar(healthWasActive);
				wrestler.puck.height = wrestler.puck.normalHeight;
				wrestler.puck.transform.localScale = Vector3.one;
				wrestler.puck.transform.rotation = Quaternion.identity;
				
				// The final snap onto the target removes any gap left by the distance curve or by
				// the target moving.
				wrestler.SetPosition(_targetPosition());
				
				if(onComplete != null)
		 			onComplete();
			}
		
			return !complete;
		});

	}
}
