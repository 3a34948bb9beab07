/*
 * Per-attack state returned by IBumpAttack.StartAttack, with a settable bump callback.
 */
using System;
 public interface IBumpAttackState {
		Action<Wrestler, Wrestler, UnityEngine.Collision2D> onBump { get; set; }
		
		Wrestler Attacker { get; }
		float BoostLevel { get; }
   }
