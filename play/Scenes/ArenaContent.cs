using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	/// <summary>
	/// What the rounds, wrestlers and cards name, in its plainest working form: the ability prefabs' parts
	/// (Prefabs.cs makes one per Ability class), the pickups, the gimmick templates and the round
	/// configurations with their markers (data/rounds.csv: "boss", "gimmicks"), and the scenario prefabs.
	/// </summary>
	public static class ArenaContent
	{
		// the round configurations of this file (roundconfigurationid / gimmickconfigurationids): marker -> position
		static readonly (string id, string[] markers, Vector2[] points)[] configurations = {
			("boss",
				new[] { "player1", "player2", "player3", "boss1", "ai1", "referee" },
				new[] { new Vector2(-200, -200), new Vector2(0, -250), new Vector2(200, -200), new Vector2(0, 220), new Vector2(-220, 200), new Vector2(300, 0) }),
		};

		static GameObject heart, chair, charm, money, barrier, hardBarrier, rope, tie, barbedWire, scenario, interferer;


		/// <summary>After Prefabs(): the abilities' parts, the pickups and the gimmick templates.</summary>
		public static void Register()
		{
			Abilities();
			heart = Pickup<HeartPickup>("HeartPickup", false);
			var h = heart.GetComponent<HeartPickup>();
			h.text = heart.AddComponent<Text>();
			h.image = Child(heart, "Image").AddComponent<Image>();
			h.spritePerRipeness = new[] { new Sprite { name = "heart0" }, new Sprite { name = "heart1" }, new Sprite { name = "heart2" } };
			h.scalePerRipeness = new[] { 1f, 1.2f, 1.4f };
			h.ripenEffectPrefab = Particle("RipenEffect").gameObject;
			chair = Pickup<ChairPickup>("ChairPickup", true);
			chair.AddComponent<SimpleThrow>().thingToThrow = Thrown("Chair");
			chair.GetComponent<SimpleThrow>().impactParticlePrefab = Particle("ChairImpact").gameObject;
			charm = Pickup<CharmPickup>("CharmPickup", true);
			// MoneyPickup is internal to the game: set as the scene would, by its type
			var moneyType = typeof(Pickup).Assembly.GetType("MoneyPickup", true);
			money = Pickup(moneyType, "MoneyPickup", true);
			money.AddComponent<Image>();
			moneyType.GetField("money").SetValue(money.GetComponent<Pickup>(), Child(money, "Money").AddComponent<ParticleSystem>());

			// the protein shake's boost (data/consumables.csv prefabname): a glowing ring while its wrestler is up
			var boost = EngineHost.CreatePrefab("ProteinBoost").AddComponent<ConsumableBoost>();
			var glow = EngineHost.CreatePrefab("AttackBoostEffect");
			glow.AddComponent<RectTransform>();
			boost.attackBoostEffect = glow.AddComponent<AttackBoostEffect>();
			boost.attackBoostEffect.attackBoostOn = Child(glow, "AttackBoostOn").AddComponent<Image>();
			boost.attackBoostEffect.animator = glow.AddComponent<Animator>();
			boost.replaceFlingReleaseParticle = Particle("ProteinRelease");
			EngineHost.RegisterResource("ProteinBoost", boost.gameObject);

			Gimmicks();
		}

		/// <summary>
		/// The gimmick templates: a breakable barrier (BarrierMarker "barrier": it cracks and breaks after its
		/// hits) and a hard one ("hardbarrier"), a flaming rope, a tie, barbed wire; and the scenario
		/// "ringswap" (ScenarioChain + RingImageSwap), whose banner ends in StingerComplete.
		/// </summary>
		static void Gimmicks()
		{
			barrier = Barrier<BreakableBarrier>("BreakableBarrier");
			var breakable = barrier.GetComponent<BreakableBarrier>();
			breakable.crack = Child(barrier, "Crack").AddComponent<Image>();
			breakable.crackSprites = new[] { new Sprite { name = "crack0" }, new Sprite { name = "crack1" }, new Sprite { name = "crack2" } };
			breakable.crackEffectTemplate = Particle("CrackEffect").gameObject;
			breakable.destroyEffectTemplate = Particle("DestroyEffect").gameObject;
			breakable.audioForHitsLeft = new[] { Child(barrier, "Broken").AddComponent<AudioSequence>(), Child(barrier, "Cracked").AddComponent<AudioSequence>() };
			hardBarrier = Barrier<Barrier>("HardBarrier");

			rope = EngineHost.CreatePrefab("Rope");
			rope.AddComponent<RectTransform>();
			rope.layer = LayerUtils.LayerArena;
			rope.AddComponent<BoxCollider2D>().isTrigger = true;
			rope.AddComponent<LineRenderer>();
			var flaming = rope.AddComponent<Rope>();
			flaming.ropeEnds = new RopeEnd[2];
			for (int i = 0; i < 2; i++)
			{
				var end = Child(rope, "RopeEnd" + (i + 1));
				end.AddComponent<Image>();
				flaming.ropeEnds[i] = end.AddComponent<RopeEnd>();
			}

			tie = EngineHost.CreatePrefab("Tie");
			tie.AddComponent<RectTransform>();
			tie.AddComponent<LineRenderer>();
			tie.AddComponent<Tie>();

			// an interferer: a ringside puck (the wrestler's token, with no wrestler) whose trigger circle is its reach
			var puck = EngineHost.CreatePrefab("InterfererPuck");
			puck.AddComponent<RectTransform>();
			var token = puck.AddComponent<Puck>();
			token.wrestlerDeath = puck.AddComponent<WrestlerDeath>();
			EngineHost.LeaveEmpty(token.wrestlerDeath, "wrestler");
			token.rectTransform = (RectTransform)puck.transform;
			token.puckAnimator = puck.AddComponent<Animator>();
			token.puckAnimator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Idle" } } };
			token.shadow = (RectTransform)Child(puck, "Shadow").transform;
			token.healthBar = Child(puck, "HealthBar").AddComponent<HealthBar>();
			token.puckAbilitySpotImages = new Image[0];
			token.puckShapeMasks = new Sprite[10];
			token.puckShapeOutlines = new Sprite[10];
			EngineHost.LeaveEmpty(token, "wrestler", "health", "puckShaker");
			interferer = EngineHost.CreatePrefab("Interferer");
			interferer.AddComponent<RectTransform>();
			interferer.layer = LayerUtils.LayerArena;
			var reach = interferer.AddComponent<CircleCollider2D>();
			reach.radius = 250;
			reach.isTrigger = true;
			var meddler = interferer.AddComponent<Interferer>();
			meddler.puckTemplate = puck;
			EngineHost.LeaveEmpty(meddler, "team");
			meddler.grabParticle = Particle("GrabEffect").gameObject;
			meddler.indicators = new[] { (RectTransform)Child(interferer, "Reach").transform };
			meddler.impactAudio = Child(interferer, "Impact").AddComponent<AudioSequence>();

			barbedWire = EngineHost.CreatePrefab("barbedwire");
			barbedWire.AddComponent<RectTransform>();
			var wire = Child(barbedWire, "Zone");
			((RectTransform)wire.transform).sizeDelta = new Vector2(200, 80);
			wire.layer = LayerUtils.LayerArena;
			var box = wire.AddComponent<BoxCollider2D>();
			box.size = new Vector2(200, 80);
			box.isTrigger = true;
			var zone = wire.AddComponent<DamageZone>();
			zone.damage = 10;
			zone.repeatDamageAfterDistance = 100;
			zone.impactParticlePrefab = Particle("WireImpact");
			zone.image = (RectTransform)Child(wire, "Image").transform;
			EngineHost.LeaveEmpty(zone, "deathOutsideArea");

			scenario = EngineHost.CreatePrefab("ringswap");
			scenario.AddComponent<RectTransform>();
			var chain = scenario.AddComponent<ScenarioChain>();
			chain.stinger = Child(scenario, "Stinger");
			chain.stinger.AddComponent<Text>().text = "NO ROPES, NO MERCY!";
			var swap = scenario.AddComponent<RingImageSwap>();
			swap.ringSprite = new Sprite { name = "ring_cage" };
			swap.logoSprite = new Sprite { name = "logo_cage" };
			scenario.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController {
				animationClips = new[] { new AnimationClip { name = "scenario", length = 1.5f, events = new[] { new AnimationEvent { time = 1.5f, functionName = "StingerComplete" } } } } };
			EngineHost.RegisterResource("ringswap", scenario);
		}

		/// <summary>A barrier: its image and a box on the arena layer that wrestlers bounce off.</summary>
		static GameObject Barrier<T>(string name) where T : Barrier
		{
			var go = EngineHost.CreatePrefab(name);
			((RectTransform)go.AddComponent<RectTransform>()).sizeDelta = new Vector2(60, 60);
			go.layer = LayerUtils.LayerArena;
			go.AddComponent<BoxCollider2D>().size = new Vector2(60, 60);
			var b = go.AddComponent<T>();
			b.barrier = go.AddComponent<Image>();
			b.color = Color.gray;
			return go;
		}

		/// <summary>The ability prefabs' parts the code reads: particles with a glow child (HypeMan), attack components, tuning.</summary>
		static void Abilities()
		{
			var hype = Resources.Load<HypeMan>("HypeMan");
			hype.hypedParticlePrefab = Particle("Hyped", true);
			hype.hyperParticlePrefab = Particle("Hyper", true);
			hype.responseParticlePrefab = Particle("HypeResponse", true);
			// the hits a bump ability makes harder, and the boosters' top speed (above a fling's boosted speed)
			hype.damageMultiplier = 1.5f;
			Resources.Load<ComboBump>("ComboBump").damageMultiplier = 1.5f;
			Resources.Load<StandardCountdown>("StandardCountdown").damageMultiplier = 1.5f;
			var boost = Resources.Load<Boost>("Boost");
			boost.damageMultiplier = 1.5f;
			boost.maxSpeed = 1500;
			var slingshot = Resources.Load<Slingshot>("Slingshot");
			slingshot.damageMultiplier = 1.5f;
			slingshot.maxSpeed = 1500;

			// the countdown abilities' moves: a leap onto a foe, a spin-and-kick, a throw, a slide out of the ring
			var jump = Resources.Load<JumpAttack>("JumpAttack");
			var jumpBump = jump.gameObject.AddComponent<JumpBumpAttack>();
			jumpBump.attackId = "JumpAttack";
			jumpBump.p2pAnimation = Leap(jump.gameObject, "JumpAnimation", 0.8f);
			jump.bumpAttack = jumpBump;
			var kick = Resources.Load<SwingKick>("SwingKick");
			kick.swingAttack = kick.gameObject.AddComponent<SwingKickAttack>();
			kick.swingAttack.swingAnimation = Swing(kick.gameObject, "SwingAnimation");
			kick.swingAttack.throwAnimation = Leap(kick.gameObject, "ThrowAnimation", 0.6f);
			var throwing = Resources.Load<ThrowAbility>("ThrowAbility");
			throwing.throwAttack = throwing.gameObject.AddComponent<ThrowAttack>();
			throwing.throwAttack.swingAnimationAttacker = Swing(throwing.gameObject, "SwingAttacker");
			throwing.throwAttack.swingAnimationDefender = Swing(throwing.gameObject, "SwingDefender");
			throwing.throwAttack.defenderThrow = Leap(throwing.gameObject, "DefenderThrow", 0.6f);
			var hide = Resources.Load<Hide>("Hide");
			hide.hideAttack = hide.gameObject.AddComponent<HideAttack>();
			hide.healPerTurnFraction = 0.1f;
			// the instant attacks: a shock wave around the holder (AOEAttack, FinalFury, Foresight)
			foreach (var aoe in new[] { "AOEAttack", "FinalFury", "Foresight" })
			{
				var go = Resources.Load<Ability>(aoe).gameObject;
				var wave = go.AddComponent<DamageAoE>();
				wave.radius = 150;
				wave.impulseStrength = 300;
				wave.aoeParticle = Particle(aoe + "Wave");
				wave.aoeResponseParticle = Particle(aoe + "Response");
				wave.cameraShaker = Shaker(Child(go, "Shaker").AddComponent<CameraShaker>());
			}
			Resources.Load<AOEAttack>("AOEAttack").attack = Resources.Load<AOEAttack>("AOEAttack").GetComponent<DamageAoE>();
			Resources.Load<FinalFury>("FinalFury").attack = Resources.Load<FinalFury>("FinalFury").GetComponent<DamageAoE>();
			Resources.Load<Foresight>("Foresight").attack = Resources.Load<Foresight>("Foresight").GetComponent<DamageAoE>();
			// the dive from a corner onto the foes below
			var aerial = Resources.Load<AerialIncludingMulti>("AerialIncludingMulti");
			var dive = aerial.gameObject.AddComponent<AnimatedAerial>();
			dive.p2pAnimation = Leap(aerial.gameObject, "DiveAnimation", 0.8f);
			aerial.attack = dive;
			// the weak spot: behind the holder, half again the damage
			var spot = Resources.Load<SpotAbility>("SpotAbility");
			spot.type = AbilityType.WeakSpot;
			spot.spotAngle = 270;
			spot.spotWidth = 90;
			spot.damageModifier = 1.5f;
			spot.spotColor = Color.red;
		}

		/// <summary>A jump from the wrestler to the target, up and down once.</summary>
		static PointToPointAnimation Leap(GameObject parent, string name, float duration)
		{
			var leap = Child(parent, name).AddComponent<PointToPointAnimation>();
			leap.jumpDuration = duration;
			leap.distanceCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			leap.heightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
			leap.scaleCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
			leap.cameraShake = Shaker(Child(leap.gameObject, "Shaker").AddComponent<CameraShaker>());
			return leap;
		}

		/// <summary>A swing round the attacker, flat, that throws foes and lifts friends by a leap.</summary>
		static SwingAnimation Swing(GameObject parent, string name)
		{
			var swing = Child(parent, name).AddComponent<SwingAnimation>();
			swing.speed = 720;
			swing.heightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));
			swing.scaleCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
			swing.variance = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
			swing.enemyAnimation = Leap(swing.gameObject, "Enemy", 0.6f);
			swing.friendAnimation = Leap(swing.gameObject, "Friend", 0.6f);
			return swing;
		}

		/// <summary>During the arena's build: the spawner's pickups, the arena's templates and this file's configurations.</summary>
		public static void Build(Arena arena)
		{
			var pickups = Object.FindObjectOfType<Pickups>();
			pickups.healthPickupPrefab = heart;
			pickups.chairPickupPrefab = chair;
			pickups.charmPickupPrefab = charm;
			pickups.moneyPickupPrefab = money;
			arena.barrierTemplate = barrier;
			arena.hardBarrierTemplate = hardBarrier;
			arena.ropeTemplate = rope;
			arena.tieTemplate = tie;
			arena.interfererTemplate = interferer;
			arena.moneyTemplate = money;
			arena.damageZoneTemplateNames = new[] { "barbedwire" };
			arena.damageZoneTemplates = new[] { barbedWire };
			// the gimmick configuration "gimmicks": two barriers, a flaming rope, barbed wire, money, a tie, an interferer
			var gimmicks = Child(arena.configurationPrefabs, "gimmicks");
			Child(gimmicks, "barrier").AddComponent<BarrierMarker>().transform.position = new Vector2(-120, 0);
			Child(gimmicks, "hardbarrier").AddComponent<BarrierMarker>().transform.position = new Vector2(120, 0);
			var ropeMarker = Child(gimmicks, "rope");
			ropeMarker.AddComponent<RopeMarker>();
			Child(ropeMarker, "start").transform.position = new Vector2(-300, 80);
			Child(ropeMarker, "end").transform.position = new Vector2(-300, -80);
			Child(gimmicks, "wire").AddComponent<DamageZoneMarker>().transform.localPosition = new Vector2(0, -100);
			Child(gimmicks, "money").AddComponent<MoneyMarker>().transform.position = new Vector2(300, -100);
			// and a tie between the two opponents on their round markers (set up once they have landed there)
			Child(gimmicks, "tie").AddComponent<TieMarker>().wrestlerMarkerNames = new[] { "ai1", "ai2" };
			// and the opponents' interferer by the ring, the wrestler the spec names (id=), grabbing bumping foes too
			var meddlerMarker = Child(gimmicks, "interferer").AddComponent<InterfererMarker>();
			meddlerMarker.transform.position = new Vector2(0, 480);
			meddlerMarker.duringTurnInterference = true;
			foreach (var c in configurations)
			{
				var config = Child(arena.configurationPrefabs, c.id);
				for (int i = 0; i < c.markers.Length; i++)
					Child(config, c.markers[i]).transform.position = c.points[i];
			}
		}

		// ------------------------------------------------------------------ helpers

		/// <summary>A pickup: its trigger circle on the pickups layer.</summary>
		static GameObject Pickup<T>(string name, bool oneAtATime) where T : Pickup
		{
			return Pickup(typeof(T), name, oneAtATime);
		}

		static GameObject Pickup(System.Type type, string name, bool oneAtATime)
		{
			var go = EngineHost.CreatePrefab(name);
			go.AddComponent<RectTransform>();
			go.layer = LayerUtils.LayerPickups;
			var circle = go.AddComponent<CircleCollider2D>();
			circle.radius = 40;
			circle.isTrigger = true;
			((Pickup)go.AddComponent(type)).oneActiveAtATime = oneAtATime;
			return go;
		}

		/// <summary>A thrown object (chair): ThrownObject with its trigger circle, inactive until SimpleThrow shows it as it is thrown.</summary>
		static GameObject Thrown(string name)
		{
			var go = EngineHost.CreatePrefab(name);
			go.SetActive(false);
			go.AddComponent<RectTransform>();
			var circle = go.AddComponent<CircleCollider2D>();
			circle.radius = 30;
			circle.isTrigger = true;
			var thrown = go.AddComponent<ThrownObject>();
			thrown.speed = 1200;
			EngineHost.LeaveEmpty(thrown, "thrower");
			return go;
		}

		/// <summary>A short jolt along the shake and none across it.</summary>
		static T Shaker<T>(T shaker) where T : Shaker
		{
			shaker.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.05f, 0.1f), new Keyframe(0.3f, 0));
			shaker.orthoganalCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 0));
			return shaker;
		}

		static ParticleSystem Particle(string name, bool withChild = false)
		{
			var go = EngineHost.CreatePrefab(name);
			var particle = go.AddComponent<ParticleSystem>();
			if (withChild)
				Child(go, "Glow").AddComponent<ParticleSystem>();
			return particle;
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			if (parent.transform is RectTransform)
				go.AddComponent<RectTransform>();
			go.transform.SetParent(parent.transform, false);
			return go;
		}
	}
}
