using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Play;
using UnityEngine;
using Xunit;

// What the rounds, wrestlers and cards name, in bouts started from the start against the server stand-in:
// abilities, boosts, pickups, gimmicks, scenarios and bosses (data/bouts.csv 2/7-2/12).
public class ArenaContentTests
{
	// ------------------------------------------------------------------ helpers

	/// <summary>A bout as the squad selection starts it (the tutorial bouts are done first); returns once the first turn is up.</summary>
	static void PlayBout(int match, int bout)
	{
		SingletonClass<DebugSettings>.instance.autoPlay = false;
		foreach (var gate in new[] { TutorialGate.Bout1Played, TutorialGate.Bout2Played, TutorialGate.Bout3Played })
			MetaGame.tutorial.ClearGate(gate);
		Assert.True(Game.RunUntil(() => MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played), 10));
		MetaGame.meta.StartBout(BoutDef.Find(match - 1, bout - 1), MetaGame.player.selectedTagTeam, false, null, null);
		Assert.True(Game.RunUntil(() => Match.instance != null, 10), "round begin is answered and the arena loads");
		Assert.True(Fast(() => Match.instance.activeWrestler != null, 20), "the first turn");
	}

	/// <summary>Frames as fast as they run; true once done.</summary>
	static bool Fast(Func<bool> done, float seconds = 120)
	{
		for (int i = 0; i < seconds / Game.dt && !done(); i++)
			EngineHost.Frame(Game.dt);
		return done();
	}

	static Wrestler Find(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<Wrestler>().First(w => w.name.EndsWith("_" + name));
	}

	/// <summary>Both teams play by themselves until every label is seen in a speech bubble; the labels seen.</summary>
	static HashSet<string> AutoplayUntilBubbles(params string[] labels)
	{
		SingletonClass<DebugSettings>.instance.autoPlay = true;
		var seen = new HashSet<string>();
		Fast(() => {
			foreach (var b in UnityEngine.Object.FindObjectsOfType<AbilitiesSpeechBubble>())
				foreach (var t in b.GetComponentsInChildren<UnityEngine.UI.Text>())
					seen.Add(t.text);
			return labels.All(seen.Contains);
		}, 90);
		SingletonClass<DebugSettings>.instance.autoPlay = false;
		return seen;
	}

	/// <summary>A pickup of the spawner's, put down on w (as a spawn lands it in the ring).</summary>
	static Pickup Drop(GameObject prefab, Wrestler w)
	{
		var pickups = UnityEngine.Object.FindObjectOfType<Pickups>();
		var pickup = (Pickup)typeof(Pickups).GetMethod("AddPickup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pickups, new object[] { prefab, false });
		Assert.NotNull(pickup);
		pickup.transform.position = w.position3;
		return pickup;
	}

	/// <summary>w's turn (the turns before it skipped, as a replay's sync skips them): a full fling at target, put just ahead of it.</summary>
	static void FlingInto(Wrestler w, Wrestler target)
	{
		Match.instance.SkipGosUntil(w);
		Fast(() => false, 0.2f);
		w.SetPosition(new Vector2(-250, 0));
		target.SetPosition(new Vector2(-250 + w.radius + target.radius + 20, 0));
		w.OnFlung(new Vector2(-280, 0), false);
	}

	/// <summary>The hit points foe loses to its next hit.</summary>
	static int Hit(Wrestler foe)
	{
		int before = foe.health.hitPoints;
		Assert.True(Fast(() => foe.health.hitPoints < before, 2), foe.name + " is hit");
		return before - foe.health.hitPoints;
	}

	/// <summary>Bout 2/12's first turn, Brick's: round 1's interferer (Tank, id=8) brought to (250, 560) by the ring's top edge, and Brick put below it at y.</summary>
	static Interferer UnderTheInterferer(float y)
	{
		PlayBout(2, 12);
		Interferer meddler = UnityEngine.Object.FindObjectOfType<Interferer>();
		Fast(() => false, 2);
		meddler.MoveToNewLocation(new Vector2(250, 560), Geometry.Edge.Top, null);
		Fast(() => false, 1);
		Find("Brick").SetPosition(new Vector2(250, y));
		return meddler;
	}

	// ------------------------------------------------------------------ jobs

	[Theory]
	// Brick Wall (Power Move, Second Wind), Bright Echo (Aerial, Hype Man), King Viper (Combo, Boost)
	[InlineData(7, new[] { "Boost", "Hype Man", "Combo" })]
	// The Warden (Jump Attack, Shockwave), Queen Kong (Final Fury, Slingshot), Oracle (Foresight, Countdown, Weak Spot)
	[InlineData(9, new[] { "Shockwave", "Slingshot", "Countdown" })]
	public void AbilitiesTriggerByTheirRulesAndShowTheirSpeechBubbles(int bout, string[] labels)
	{
		using (new Booted())
		{
			PlayBout(2, bout);
			var seen = AutoplayUntilBubbles(labels);
			Assert.True(labels.All(seen.Contains), "seen: " + string.Join(", ", seen));
		}
	}

	[Fact]
	public void AnAIWrestlerPrefersToBumpATeammateWhoseShockwaveWouldHitFoes()
	{
		using (new Booted())
		{
			PlayBout(2, 9);
			// AOEAttack: bumping its holder (The Warden) is worth the attacker's attack per wrestler in the wave's reach
			Wrestler warden = Find("The Warden"), queen = Find("Queen Kong"), brick = Find("Brick");
			var aoe = Resources.Load<AOEAttack>("AOEAttack");
			brick.transform.position = queen.position3 + new Vector3(100, 0, 0);
			Fast(() => true, 0.1f);
			float worth = aoe.GetTargetAbilityHolderDesirabilityAdjustment(queen, warden);
			Assert.True(worth >= queen.attack * aoe.damageMultiplier, "worth " + worth);
			Assert.Equal(0f, worth % (queen.attack * aoe.damageMultiplier));
			Assert.Equal(0f, aoe.GetTargetAbilityHolderDesirabilityAdjustment(brick, warden));
		}
	}

	[Fact]
	public void AProteinShakeRaisesItsWrestlersAttackAndIsSpent()
	{
		using (new Booted())
		{
			var protein = MetaGame.meta.consumables["protein"];
			bool consumed = false;
			MetaGame.meta.Consume(protein.id, ok => consumed = ok);
			Assert.True(Game.RunUntil(() => consumed, 10), "the server spends the shake");
			// as the squad page's boost assignment leaves it: the card carries its boost into the bout
			var card = MetaGame.player.selectedTagTeam.wrestlers[2];
			card.consumable = protein;
			MetaGame.player.SaveSquad();
			Assert.Equal(0, MetaGame.player.consumablesInventory["protein"]);
			PlayBout(2, 10);
			Wrestler echo = Find("Echo");
			Assert.Equal(Mathf.RoundToInt(card.def.attack * protein.attackMult), echo.attack);
			Assert.NotNull(echo.GetComponentInChildren<AttackBoostEffect>());
			// the shake leaves his constitution (1.2), and so the reach of his fling, as it was
			Assert.Equal(card.def.constitution * protein.constitutionMult, echo.constitution);
		}
	}

	[Fact]
	public void PickupsHealThrowCharmAndPay()
	{
		using (new Booted())
		{
			PlayBout(2, 10);
			var pickups = UnityEngine.Object.FindObjectOfType<Pickups>();
			Wrestler viper = Find("Viper"), brick = Find("Brick");
			// a heart: its strength (health pickup strengths, first ripeness) to the toucher, the teammate strength to his team
			viper.health.SetHitPointsNoReadability(10);
			brick.health.SetHitPointsNoReadability(10);
			Drop(pickups.healthPickupPrefab, viper);
			Assert.True(Fast(() => viper.health.hitPoints > 10, 2), "the heart heals");
			// data/constants.csv: health pickup strengths 30,20,10; teammate strengths 15,10,5
			Assert.Equal(10 + (int)(viper.health.HPMax * 0.30f + 0.5f), viper.health.hitPoints);
			Assert.Equal(10 + (int)(brick.health.HPMax * 0.15f + 0.5f), brick.health.hitPoints);
			// a charm: a foe misses its next turns
			Drop(pickups.charmPickupPrefab, viper);
			Assert.True(Fast(() => { bool charmed = false; Match.instance.GetTeam(2).EachWrestler(true, w => charmed |= w.turnsToMiss == 3); return charmed; }, 2), "a foe is charmed");
			// money: the bout pays out
			int cash = MetaGame.round.earnedCash;
			Drop(pickups.moneyPickupPrefab, viper);
			Assert.True(Fast(() => MetaGame.round.earnedCash == cash + 1000, 2), "the money is paid");
			// a chair: thrown at a foe
			int foes = Match.instance.GetTeam(2).HitPoints;
			Drop(pickups.chairPickupPrefab, viper);
			Assert.True(Fast(() => Match.instance.GetTeam(2).HitPoints < foes, 10), "the chair hits a foe");
		}
	}

	[Fact]
	public void AHeartDropsAtTheRateOfTheTeamsHealthBand()
	{
		using (new Booted())
		{
			PlayBout(2, 10);
			Wrestler viper = Find("Viper"), brick = Find("Brick");
			Team team = SingletonComponent<BoutProgress>.instance.playerTeam;
			float chair = SingletonComponent<BoutProgress>.instance.pickupRateDef.chairRate;
			// data/constants.csv: thresholds 30,60, heart drop rates 50,25,10; a seed whose chair roll misses and heart roll is 25..50
			int seed = Enumerable.Range(0, 1000).First(s => { UnityEngine.Random.seed = s; float c = UnityEngine.Random.Range(0f, 100f), h = UnityEngine.Random.Range(0f, 100f); return c >= chair && h >= 25 && h < 50; });
			Func<int, int> heartsAt = hp => {
				viper.health.SetHitPointsNoReadability(1);
				brick.health.SetHitPointsNoReadability(brick.health.hitPoints + hp - team.HitPoints);
				int before = Arena.instance.pickupLayer.GetComponentsInChildren<HeartPickup>().Length;
				UnityEngine.Random.seed = seed;
				Match.instance.onAddMiniRoundPickups(Match.instance.activeWrestler);
				return Arena.instance.pickupLayer.GetComponentsInChildren<HeartPickup>().Length - before;
			};
			Assert.Equal(0, heartsAt((team.MaxHitPoints * 30 + 99) / 100));
			Assert.Equal(1, heartsAt(team.MaxHitPoints * 28 / 100));
		}
	}

	[Fact]
	public void GimmickArgumentsAreParsedFromTheConfigurationSpec()
	{
		var args = new Dictionary<string, string>();
		Assert.Equal("gimmicks", BoutProgress.ParseGimmickSpec("gimmicks(hits=2; damage = 30;hits=3)", args));
		Assert.Equal("3", args["hits"]);
		Assert.Equal("30", args["damage"]);
		Assert.Equal("plain", BoutProgress.ParseGimmickSpec("plain", args));
	}

	[Fact]
	public void GimmicksComeFromTheRoundsConfigurationsAndTheNextRoundSwapsTheRing()
	{
		using (new Booted())
		{
			PlayBout(2, 12);
			Arena arena = Arena.instance;
			// round 1: gimmicks(hits=2; id=8) and the referee
			Assert.Equal(2, arena.barriers.GetComponentInChildren<BreakableBarrier>().hits);
			Assert.Single(arena.barriers.GetComponentsInChildren<Barrier>(), b => !(b is BreakableBarrier));
			Assert.Equal(120, arena.barriers.GetComponentInChildren<Rope>().damage);
			Assert.NotNull(arena.barriers.GetComponentInChildren<DamageZone>());
			Assert.NotNull(arena.pickupLayer.GetComponentInChildren<Pickup>());
			Assert.True(arena.referee.activeSelf);
			// the tie holds the two opponents it found on its markers once they had landed there
			Tie tie = arena.barriers.GetComponentInChildren<Tie>();
			Assert.Equal(new[] { Find("Sly"), Find("Glitz") }, tie.wrestlers);
			Assert.NotNull(Find("Sly").GetComponent<DistanceJoint2D>());
			// a wrestler flung through the flaming rope is burnt
			Wrestler sly = Find("Sly");
			int before = sly.health.hitPoints;
			sly.transform.position = arena.barriers.GetComponentInChildren<Rope>().ropeEnds[0].transform.position;
			Assert.True(Fast(() => sly.health.hitPoints < before, 2), "the rope burns");
			// round 2 (the turn played out by autoplay): the ring swap scenario and a knockout round
			SingletonClass<DebugSettings>.instance.autoPlay = true;
			Match.instance.GetTeam(2).EachWrestler(true, w => w.health.Die());
			Assert.True(Game.RunUntil(() => SingletonComponent<BoutProgress>.instance.roundNumber == 1, 30), "the next round");
			Assert.True(Fast(() => arena.ring.sprite != null && arena.ring.sprite.name == "ring_cage", 10), "the ring's new art");
			Assert.True(Fast(() => Match.instance.activeWrestler != null, 30), "the round starts after the scenario");
			SingletonClass<DebugSettings>.instance.autoPlay = false;
		}
	}

	[Fact]
	public void AFlingClosesTheOpenSpeechBubbles()
	{
		using (new Booted())
		{
			PlayBout(2, 7);
			Wrestler w = Match.instance.activeWrestler;
			var bubble = Arena.instance.speechBubbleController.SpawnSpeechBubble(w, w.def.abilities[0]);
			Assert.True(bubble.gameObject.activeSelf);
			w.AutoFling();
			Assert.True(Fast(() => w.flung, 2));
			Assert.False(bubble.gameObject.activeSelf);
		}
	}

	[Fact]
	public void ABossComesInWithItsBannerAndMultipliersAndALostBoutKeepsTheKnockouts()
	{
		using (new Booted())
		{
			PlayBout(2, 11);
			Wrestler warden = Find("The Warden"), sly = Find("Sly");
			Assert.True(warden.isBoss);
			Assert.False(sly.isBoss);
			Assert.True(SingletonComponent<BoutProgress>.instance.IsBossRound);
			// the boss's health by the hp boss multiplier, the others' by the AI one
			Assert.True(warden.health.HPMax >= warden.def.hp * SingletonClass<DebugSettings>.instance.hpBossMultiplier);
			// the turn played out by autoplay, the squad knocked out (the health panels' debug Die)
			SingletonClass<DebugSettings>.instance.autoPlay = true;
			Match.instance.GetTeam(1).EachWrestler(true, w => w.health.Die());
			Assert.True(Fast(() => Match.instance.continueDialog.activeSelf, 30), "the continue is offered");
			SingletonClass<DebugSettings>.instance.autoPlay = false;
			EngineHost.PressKey(KeyCode.Escape);
			Assert.True(Game.RunUntil(() => GameObject.Find("Canvas(tabeor)") != null, 20), "the bout is lost");
			foreach (var card in MetaGame.round.tagTeam.wrestlers)
				Assert.True(card.knockedOut);
		}
	}

	[Fact]
	public void ComboPowerMoveAndHypeManMakeABumpHitHarder()
	{
		using (new Booted())
		{
			PlayBout(2, 7);
			Wrestler viper = Find("Viper"), brick = Find("Brick"), wall = Find("Brick Wall"), echo = Find("Bright Echo"), king = Find("King Viper");
			// Combo: Viper's second foe in one fling takes more than his first
			FlingInto(viper, wall);
			Assert.Equal(viper.attack, Hit(wall));
			echo.SetPosition(viper.position + viper.velocity.normalized * (viper.radius + echo.radius + 10));
			Assert.True(Hit(echo) > viper.attack, "the combo's second bump");
			Assert.True(Fast(() => Match.instance.activeWrestler != viper, 30));
			// Power Move: Brick's charged fling
			brick.SetCharge(0);
			Match.instance.SkipGosUntil(brick);
			brick.TogglePlayerCountdown(false);
			FlingInto(brick, wall);
			Assert.True(Hit(wall) > brick.attack, "the power move");
			Assert.True(Fast(() => Match.instance.activeWrestler != brick, 30));
			// Hype Man: Bright Echo bumps King Viper, whose next bump hits harder
			FlingInto(echo, king);
			Assert.True(Fast(() => king.FindCookie<HypeMan.HypeCookie>().hypeLevel > 0, 2), "King Viper is hyped");
			Assert.True(Fast(() => Match.instance.activeWrestler != echo, 30));
			FlingInto(king, brick);
			Assert.True(Hit(brick) > (int)(king.attack * SingletonClass<DebugSettings>.instance.damageAiMultiplier), "the hyped bump");
		}
	}

	[Theory]
	// King Viper's Boost speeds up Brick Wall; Queen Kong's Slingshot The Warden (and the AI aims at them for it)
	[InlineData(7, "King Viper", "Brick Wall")]
	[InlineData(9, "Queen Kong", "The Warden")]
	public void ATeamMateFlungIntoABoosterSpeedsUp(int bout, string holder, string flung)
	{
		using (new Booted())
		{
			PlayBout(2, bout);
			Wrestler w = Find(flung), h = Find(holder);
			Assert.True(h.GetAbilities().Sum(a => a.abilityPrefab.GetTargetAbilityHolderDesirabilityAdjustment(w, h)) > 0, "worth a bump");
			FlingInto(w, h);
			float speed = w.velocity.magnitude;
			Assert.True(Fast(() => w.velocity.magnitude > speed * 1.1f, 2), "boosted from " + speed + " to " + w.velocity.magnitude);
		}
	}

	[Fact]
	public void TanksThrowHurtsAFoeCaughtInTheSwingThrowsItInsideTheRopesAndEnds()
	{
		using (new Booted())
		{
			PlayBout(2, 8);
			// Tank's charged fling meets Brick near the bottom rope: he swings round him, through Viper between
			// Brick and the rope, throws Viper aside towards the rope and Brick at a target
			Wrestler tank = Find("Tank"), brick = Find("Brick"), viper = Find("Viper");
			int brickBefore = brick.health.hitPoints, viperBefore = viper.health.hitPoints;
			tank.SetCharge(0);
			Match.instance.SkipGosUntil(tank);
			tank.TogglePlayerCountdown(false);
			FlingInto(tank, brick);
			tank.SetPosition(tank.position + new Vector2(0, -250));
			brick.SetPosition(brick.position + new Vector2(0, -250));
			viper.SetPosition(brick.position - new Vector2(0, brick.radius + viper.radius + 5));
			Assert.True(Fast(() => tank.IsDoingAutomatedAttack, 2), "the throw starts");
			Assert.True(Fast(() => Match.instance.activeWrestler != tank, 30), "the throw ends and so does the turn");
			Assert.True(viper.health.hitPoints < viperBefore, "the foe caught in the swing is hurt");
			Assert.True(brick.health.hitPoints < brickBefore, "the thrown foe is hurt");
			Assert.True(viper.position.y > -ArenaScene.ringHalf, "the foe thrown aside is inside the ring: " + viper.position);
		}
	}

	[Fact]
	public void TankIsBumpedAgainAfterAPlainFlingOfHis()
	{
		using (new Booted())
		{
			PlayBout(2, 8);
			// Only the countdown's fling passes through foes: a plain fling's end leaves Tank solid
			Wrestler tank = Find("Tank"), brick = Find("Brick");
			Match.instance.SkipGosUntil(tank);
			tank.OnFlung(new Vector2(0, 100), false);
			Assert.True(Fast(() => Match.instance.activeWrestler != tank, 10), "Tank's fling ends and so does his turn");
			FlingInto(brick, tank);
			Hit(tank);
		}
	}

	[Fact]
	public void SlysHideSlidesHimOutUnderTheRopesAndBackInOnHisNextTurn()
	{
		using (new Booted())
		{
			PlayBout(2, 8);
			// Sly's armed countdown fling meets the rope the under-ropes markers lie beyond: he slides out, is
			// healed while hidden and leaps back into the ring on his next turn
			Wrestler sly = Find("Sly");
			sly.SetCharge(0);
			Match.instance.SkipGosUntil(sly);
			sly.TogglePlayerCountdown(false);
			sly.SetPosition(new Vector2(100, -150));
			sly.health.ApplyDamageWithoutDiscounting(20);
			int hurt = sly.health.hitPoints;
			sly.OnFlung(new Vector2(0, 400), false);
			SingletonClass<DebugSettings>.instance.autoPlay = true;
			Assert.True(Fast(() => sly.IsOutOfRing, 5), "Sly slides out under the ropes");
			Assert.True(Fast(() => Match.instance.activeWrestler != sly, 10), "his turn ends");
			Assert.True(sly.health.hitPoints > hurt, "hiding heals him");
			Assert.True(Fast(() => !sly.IsOutOfRing, 60), "he is back on his next turn");
			Assert.True(sly.position.y > -ArenaScene.ringHalf, "inside the ring: " + sly.position);
		}
	}

	[Fact]
	public void TheInterfererHurtsAFoeWhoseFlingEndsInItsReach()
	{
		using (new Booted())
		{
			// a gentle fling up ends just inside the top rope: the interferer meets Brick halfway and deals Tank's attack times atkMultiplier
			Interferer meddler = UnderTheInterferer(250);
			Wrestler brick = Find("Brick");
			brick.OnFlung(new Vector2(0, -150), false);
			Assert.Equal(WrestlerDef.FindById("8").attack * meddler.atkMultiplier, Hit(brick), 0);
		}
	}

	[Fact]
	public void TheInterfererGrabsAFoeBumpingIntoItsReachAndStopsHimDead()
	{
		using (new Booted())
		{
			// a hard fling at the top rope takes Brick into the reach while his bump is on: he is grabbed on his way back
			UnderTheInterferer(150);
			Wrestler brick = Find("Brick");
			brick.OnFlung(new Vector2(0, -700), false);
			Assert.True(Fast(() => UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Any(p => p.name.StartsWith("GrabEffect")), 2), "the grab");
			Assert.False(brick.bumpInProgress, "his bump is cancelled");
			Assert.Equal(Vector2.zero, brick.velocity);
		}
	}
}
