using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
	/// <summary>
	/// SPArena2D, the ring, in its plainest working form: the Arena with the fields the code reads, four
	/// CornerBumpers and the ropes around a square ring, the round configurations the data's rounds name,
	/// an orthographic camera, the EventSystem with a full-screen DragSurface, Match and ReplayController
	/// on one object, Attacks, Pickups, Tray, Stingers, PauseMenu, ContinueGameDialog and the HUD; and
	/// the prefabs they use (the wrestler, the bump attack, the speech bubble, the damage number).
	/// World units are screen pixels: the camera sees the 1080x1920 screen centred on the ring.
	/// To add to it (abilities, pickups, gimmicks, replays): set the further fields in the method that builds
	/// their object; a field left null becomes a blank placeholder, as for a scene saved without it.
	/// </summary>
	public static class ArenaScene
	{
		// the ring: corners at (±ringHalf, ±ringHalf); ropes just outside, ropeWidth thick, their colliders ropeDepth
		// deep outward (past where a throw lands), so that a wrestler landing beyond a rope is pushed back into the ring
		public const float ringHalf = 380f, ropeWidth = 80f, ropeDepth = 1000f;
		// the round configurations (roundconfigurationid of data/rounds.csv): markers name -> position
		public static readonly (string id, string[] markers, Vector2[] points)[] configurations = {
			("default",
				new[] { "player1", "player2", "player3", "ai1", "ai2", "ai3", "referee" },
				new[] { new Vector2(-200, -200), new Vector2(0, -250), new Vector2(200, -200),
					new Vector2(-200, 200), new Vector2(0, 250), new Vector2(200, 200), new Vector2(300, 0) }),
			// the PvP bouts' seats: player 1 below, player 2 above
			("pvp",
				new[] { "1p1", "1p2", "1p3", "2p1", "2p2", "2p3" },
				new[] { new Vector2(-200, -200), new Vector2(0, -250), new Vector2(200, -200),
					new Vector2(-200, 200), new Vector2(0, 250), new Vector2(200, 200) }),
		};
		// animation lengths (seconds): turn and round banners, the entrance jumps, a puck's re-entry
		public static float bannerTime = 1f, roundBannerTime = 1.5f, enterTime = 0.6f, leapTime = 0.5f, reentryTime = 1f;

		static CameraShaker shaker;

		// the prefabs (assets, made once a boot by Register)
		public static GameObject wrestlerPrefab, bumpAttackPrefab, speechBubblePrefab, damageNumberPrefab;

		public static void Register()
		{
			EngineHost.RegisterScene("SPArena2D", Build);
			bumpAttackPrefab = BumpAttackPrefab();
			wrestlerPrefab = WrestlerPrefab();
			speechBubblePrefab = SpeechBubblePrefab();
			damageNumberPrefab = DamageNumberPrefab();
		}

		static void Build()
		{
			var camera = new GameObject("Main Camera").AddComponent<Camera>();
			camera.transform.position = new Vector3(0, 0, -10);
			shaker = Shaker(camera.gameObject.AddComponent<CameraShaker>());
			new GameObject("EventSystem").AddComponent<EventSystem>();
			Physics();

			// Match wakes first: the arena's SpeechBubbleController closes its bubbles on Match.instance's fling start
			var match = Match();
			var arena = Arena();
			Attacks();
			Pickups(match);
			var hud = Overlay("HUD");
			match.toolTips = Inactive(hud, "ToolTips").AddComponent<ToolTips>();
			arena.wrestlerStats.toolTips = match.toolTips;
			var tray = Tray(hud, match);
			match.stingers = Stingers(hud);
			arena.abilityTutorialHelper = Go(hud, "AbilityTutorialHelper").AddComponent<AbilityTutorialHelper>();
			arena.abilityTutorialHelper.toolTips = match.toolTips;
			arena.abilityTutorialHelper.tray = tray;
			EngineHost.LeaveEmpty(arena.abilityTutorialHelper, "nextHelper");
			match.pauseMenu = PauseMenu(hud, match);
			match.continueDialog = ContinueDialog(hud);
			for (int i = 0; i < 3; i++)
				WrestlerButton(hud, i);
			arena.playerHealthBar = Go(hud, "PlayerHealthBar").AddComponent<HealthBar>();
			DragSurface(match);
			ArenaContent.Build(arena);
		}

		/// <summary>Wrestlers leave play on the disposal and out-of-ring layers, and nothing touches the UI layer's panels.</summary>
		static void Physics()
		{
			for (int layer = 0; layer < 32; layer++)
			{
				UnityEngine.Physics2D.IgnoreLayerCollision(LayerUtils.LayerDisposal, layer);
				UnityEngine.Physics2D.IgnoreLayerCollision(LayerUtils.LayerOutOfRing, layer);
				UnityEngine.Physics2D.IgnoreLayerCollision(LayerUtils.LayerUI, layer);
			}
		}

		// ------------------------------------------------------------------ the ring

		static Arena Arena()
		{
			var go = new GameObject("Arena");
			go.AddComponent<RectTransform>();
			go.AddComponent<Canvas>();
			var arena = go.AddComponent<Arena>();
			arena.ropesMaterial = new PhysicsMaterial2D("ropes") { bounciness = 0.5f };
			arena.ring = Go(go, "Ring", 2 * (ringHalf + ropeWidth)).AddComponent<Image>();
			arena.shadows = Rect(go, "Shadows");
			arena.wrestlers = Rect(go, "Wrestlers");
			arena.outOfRingWrestlers = Rect(go, "OutOfRingWrestlers");
			arena.callouts = Rect(go, "Callouts");
			float outside = ringHalf + ropeWidth + 10;
			arena.underRopesLeft = Rect(go, "UnderRopesLeft", new Vector2(-ringHalf + 80, -outside));
			arena.underRopesRight = Rect(go, "UnderRopesRight", new Vector2(ringHalf - 80, -outside));
			arena.beyondRopesLeft = Rect(go, "BeyondRopesLeft", new Vector2(-ringHalf + 80, outside));
			arena.beyondRopesRight = Rect(go, "BeyondRopesRight", new Vector2(ringHalf - 80, outside));
			arena.barriers = Go(go, "Barriers");
			arena.pickupLayer = Go(go, "Pickups");
			arena.hitCount = Inactive(go, "HitCount").AddComponent<HitCount>();
			arena.damageCount = Inactive(go, "DamageCount").AddComponent<DamageCount>();
			arena.wrestlerStats = Inactive(go, "WrestlerStats").AddComponent<WrestlerStats>();
			// a slot for each of a wrestler's abilities (three at most), and the close
			arena.wrestlerStats.abilities = Enumerable.Range(1, 3).Select(i => Go(arena.wrestlerStats.gameObject, "Ability" + i).AddComponent<AbilityContainer>()).ToArray();
			Button(arena.wrestlerStats.gameObject, "Close", arena.HideWrestlerStats);
			arena.vhsGlitch = Inactive(go, "VHSGlitch");
			arena.damageNumberTemplate = damageNumberPrefab;
			arena.bumpImpactCameraShaker = shaker;
			arena.speechBubbleController = Go(go, "SpeechBubbles").AddComponent<SpeechBubbleController>();
			arena.speechBubbleController.abilitiesSpeechBubbleTemplate = speechBubblePrefab;
			arena.speechBubbleController.abilitiesThoughtBubbleTemplate = speechBubblePrefab;
			arena.speechBubbleController.abilitiesConfirmBubbleTemplate = speechBubblePrefab;
			var spotlights = Inactive(go, "Spotlights");
			spotlights.AddComponent<RectTransform>();
			spotlights.AddComponent<Image>();
			arena.spotlightController = spotlights.AddComponent<SpotlightController>();

			var referee = Inactive(go, "Referee");
			referee.layer = LayerUtils.LayerArena;
			referee.AddComponent<CircleCollider2D>().radius = 40;
			referee.AddComponent(typeof(MetaGame).Assembly.GetType("Referee", true));
			arena.referee = referee;

			// the corners name-sorted (Corner1..4), clockwise from top left, each with its turnbuckle (a throw with nobody to hit aims at one)
			var corners = new[] { new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, -1) };
			arena.turnbuckles = new Image[corners.Length];
			for (int i = 0; i < corners.Length; i++)
			{
				var corner = Go(go, "Corner" + (i + 1));
				corner.transform.position = corners[i] * ringHalf;
				var trigger = corner.AddComponent<CircleCollider2D>();
				trigger.isTrigger = true;
				corner.AddComponent<CornerBumper>().turnbuckleIndicator = Inactive(corner, "TurnbuckleIndicator");
				arena.turnbuckles[i] = Go(corner, "Turnbuckle").AddComponent<Image>();
			}
			// the four ropes: top, bottom, left, right
			float length = 2 * (ringHalf + ropeDepth), middle = ringHalf + ropeDepth / 2;
			var ropes = new Ropes[4];
			for (int i = 0; i < 4; i++)
			{
				bool horizontal = i < 2;
				var rope = Go(go, "Ropes" + (i + 1));
				rope.layer = LayerUtils.LayerArena;
				rope.transform.position = horizontal ? new Vector2(0, i == 0 ? middle : -middle) : new Vector2(i == 2 ? -middle : middle, 0);
				var box = rope.AddComponent<BoxCollider2D>();
				box.size = horizontal ? new Vector2(length, ropeDepth) : new Vector2(ropeDepth, length);
				box.sharedMaterial = arena.ropesMaterial;
				ropes[i] = rope.AddComponent<Ropes>();
			}
			arena.ropes = ropes;
			// Hide's trigger along the inside of the bottom rope, the one the under-ropes markers lie beyond (HideAttack
			// parks its wrestler at its own x past them), and the arrows shown while a hide is armed
			var topRope = Go(go, "TopRopeTrigger");
			topRope.transform.position = new Vector2(0, -ringHalf + 10);
			var hideTrigger = topRope.AddComponent<BoxCollider2D>();
			hideTrigger.size = new Vector2(2 * ringHalf, 20);
			hideTrigger.isTrigger = true;
			arena.topRopeTrigger = hideTrigger;
			arena.topRopeArrows = Inactive(go, "TopRopeArrows");

			arena.configurationPrefabs = Go(go, "Configurations");
			foreach (var c in configurations)
			{
				var config = Go(arena.configurationPrefabs, c.id);
				for (int i = 0; i < c.markers.Length; i++)
					Go(config, c.markers[i]).transform.position = c.points[i];
			}
			return arena;
		}

		// ------------------------------------------------------------------ the match

		static Match Match()
		{
			var go = new GameObject("Match");
			var match = go.AddComponent<Match>();
			go.AddComponent<ReplayController>();
			match.unconfiguredWrestlerPrefab = wrestlerPrefab;
			match.enterAnimation = Jump(go, "EnterAnimation", enterTime);
			match.leapAnimation = Jump(go, "LeapAnimation", leapTime);
			return match;
		}

		/// <summary>A jump from where the wrestler is to the target, up and down once.</summary>
		static PointToPointAnimation Jump(GameObject parent, string name, float duration)
		{
			var jump = Go(parent, name).AddComponent<PointToPointAnimation>();
			jump.jumpDuration = duration;
			jump.cameraShake = shaker;
			jump.distanceCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			jump.heightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
			jump.scaleCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
			return jump;
		}

		static void Attacks()
		{
			// the plain bump and every countdown ability's own bump (a replayed bump names its attack by id)
			new GameObject("Attacks").AddComponent<Attacks>().attacks = new[] { bumpAttackPrefab }.Concat(typeof(CountdownAbility).Assembly.GetTypes()
				.Where(t => t.IsSubclassOf(typeof(CountdownAbility)) && !t.IsAbstract).Select(t => Resources.Load<CountdownAbility>(t.Name).bumpAttack.gameObject)).ToArray();
		}

		static void Pickups(Match match)
		{
			var pickups = new GameObject("PickupSpawner").AddComponent<Pickups>();
			pickups.match = match;
		}

		// ------------------------------------------------------------------ the HUD

		static Tray Tray(GameObject hud, Match match)
		{
			var go = Go(hud, "Tray");
			var tray = go.AddComponent<Tray>();
			tray.match = match;
			tray.trayAbilities = new TrayAbility[3];
			for (int i = 0; i < 3; i++)
			{
				var slot = Go(go, "Ability" + (i + 1));
				tray.trayAbilities[i] = slot.AddComponent<TrayAbility>();
				tray.trayAbilities[i].selectedAnimation = slot.AddComponent<Animation>();
			}
			tray.trayConsumable = Inactive(go, "Consumable").AddComponent<TrayConsumable>();
			tray.toolTips = match.toolTips;
			tray.currentRoundText = Go(go, "Round").AddComponent<Text>();
			return tray;
		}

		/// <summary>Banners: each plays one clip when shown and reports its end by an animation event.</summary>
		static Stingers Stingers(GameObject hud)
		{
			var go = Go(hud, "Stingers");
			var stingers = go.AddComponent<Stingers>();
			stingers.winStinger = Banner(go, "WinStinger", "WINNER!");
			stingers.loseStinger = Banner(go, "LoseStinger", "YOU LOSE");
			stingers.championshipStinger = Banner(go, "ChampionshipStinger", "CHAMPION!");
			var belt = Inactive(go, "BeltStinger");
			stingers.beltStinger = belt.AddComponent<Animator>();
			stingers.beltNameText = Go(belt, "BeltName").AddComponent<Text>();
			stingers.beltImage = Go(belt, "BeltImage").AddComponent<Image>();
			var boss = Inactive(go, "BossStinger");
			stingers.bossStinger = boss.AddComponent<Animator>();
			boss.AddComponent<CallOnAnimationEvent>();
			stingers.roundIntroStinger = Stinger(go, "RoundIntroStinger", null, Clip("round 1", roundBannerTime), Clip("round 2", roundBannerTime), Clip("round 3", roundBannerTime));
			stingers.playerTurnStinger = Stinger(go, "PlayerTurnStinger", "YOUR TURN", Clip("banner", bannerTime));
			stingers.aiTurnStinger = Stinger(go, "AITurnStinger", "OPPONENT'S TURN", Clip("banner", bannerTime));
			stingers.dragAnywhereStinger = Stinger(go, "DragAnywhereStinger", "DRAG ANYWHERE", Clip("banner-stinger-appear", bannerTime, null), Clip("banner-stinger-dismiss", bannerTime));
			return stingers;
		}

		static GameObject Banner(GameObject parent, string name, string text)
		{
			var go = Inactive(parent, name);
			go.AddComponent<Text>().text = text;
			go.AddComponent<Animator>();
			return go;
		}

		static Stinger Stinger(GameObject parent, string name, string text, params AnimationClip[] clips)
		{
			var go = Inactive(parent, name);
			if (text != null)
				go.AddComponent<Text>().text = text;
			var stinger = go.AddComponent<Stinger>();
			stinger.animator = go.AddComponent<Animator>();
			stinger.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
			return stinger;
		}

		/// <summary>A clip of that length whose last frame calls OnAnimationComplete (or the function named; null: none).</summary>
		static AnimationClip Clip(string name, float length, string function = "OnAnimationComplete")
		{
			var clip = new AnimationClip { name = name, length = length };
			if (function != null)
				clip.events = new[] { new AnimationEvent { time = length, functionName = function } };
			return clip;
		}

		static PauseMenu PauseMenu(GameObject hud, Match match)
		{
			var go = Go(hud, "PauseMenu");
			var pause = go.AddComponent<PauseMenu>();
			pause.match = match;
			pause.screenHelper = go.AddComponent<ScreenHelper>();
			pause.screenHelper.backButtonAction = ScreenHelper.Action.Custom;
			pause.pauseMenu = Inactive(go, "Menu");
			pause.matchTitle = Go(pause.pauseMenu, "MatchTitle").AddComponent<Text>();
			Button(pause.pauseMenu, "Continue", pause.OnContinue);
			Button(pause.pauseMenu, "Quit", pause.ShowQuitDialog);
			pause.quitDialog = Popup(go, "QuitDialog");
			return pause;
		}

		static GameObject ContinueDialog(GameObject hud)
		{
			var go = Inactive(hud, "ContinueGameDialog");
			var dialog = go.AddComponent<ContinueGameDialog>();
			Go(go, "Message").AddComponent<Text>().text = "MAKE A COMEBACK?";
			dialog.cost = Go(go, "Cost").AddComponent<Text>();
			dialog.inProgress = Inactive(go, "InProgress");
			dialog.playerHeader = Inactive(go, "PlayerHeader");
			dialog.free = Inactive(go, "Free");
			Go(dialog.free, "FreeText").AddComponent<Text>().text = "FREE";
			dialog.errorPopup = Popup(go, "ErrorPopup");
			// the metagame's store popups: "get more" opens the gold store
			dialog.insufficientFunds = Scenes.StorePopups(go).insufficientFunds;
			Button(dialog.insufficientFunds.gameObject, "Yes", dialog.insufficientFunds.OnAccept);
			Button(dialog.insufficientFunds.gameObject, "No", dialog.insufficientFunds.OnCancel);
			Button(go, "Comeback", dialog.OnAccept);
			dialog.giveUpButton = Button(go, "GiveUp", dialog.OnDismiss);
			dialog.giveUpText = Go(dialog.giveUpButton.gameObject, "GiveUpText").AddComponent<Text>();
			dialog.giveUpText.text = "GIVE UP";
			return go;
		}

		static PopupDialog Popup(GameObject parent, string name)
		{
			var go = Inactive(parent, name);
			var popup = go.AddComponent<PopupDialog>();
			popup.titleText = Go(go, "Title").AddComponent<Text>();
			popup.message = Go(go, "Message").AddComponent<Text>();
			Button(go, "Yes", popup.OnRightButton);
			Button(go, "No", popup.OnLeftButton);
			return popup;
		}

		static void WrestlerButton(GameObject hud, int index)
		{
			var go = Go(hud, "WrestlerButton" + (index + 1));
			var button = go.AddComponent<WrestlerButton>();
			button.wrestlerIndex = index;
			button.dead = Inactive(go, "Dead");
		}

		/// <summary>The full-screen surface every fling is dragged on, above everything else.</summary>
		static void DragSurface(Match match)
		{
			var surface = Overlay("DragSurface");
			var rt = (RectTransform)surface.transform;
			rt.sizeDelta = new Vector2(Screen.width, Screen.height);
			rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			surface.AddComponent<DragSurface>().match = match;
		}

		// ------------------------------------------------------------------ the prefabs

		static GameObject BumpAttackPrefab()
		{
			var go = EngineHost.CreatePrefab("StandardBumpAttack");
			go.AddComponent<StandardBumpAttack>().attackId = "bump";
			return go;
		}

		/// <summary>
		/// The wrestler: its body (Wrestler, WrestlerHealth, Rigidbody2D, CircleCollider2D with a material)
		/// and its puck child (Puck, WrestlerDeath, the animator whose re-entry clip ends in OnReentryComplete,
		/// the health bar, the art's parts and two speech bubble attach points).
		/// </summary>
		static GameObject WrestlerPrefab()
		{
			var go = EngineHost.CreatePrefab("Wrestler");
			go.AddComponent<RectTransform>();
			var wrestler = go.AddComponent<Wrestler>();
			wrestler.bumpAttack = bumpAttackPrefab.GetComponent<StandardBumpAttack>();
			wrestler.flingReleaseParticlePrefab = EngineHost.CreatePrefab("FlingRelease").AddComponent<ParticleSystem>();
			var health = go.AddComponent<WrestlerHealth>();
			health.healResponseParticlePrefabs = new[] { EngineHost.CreatePrefab("HealResponse") };
			health.healResponseParticlePrefabs[0].AddComponent<ParticleSystem>();
			go.AddComponent<Rigidbody2D>();
			go.AddComponent<CircleCollider2D>().sharedMaterial = new PhysicsMaterial2D("wrestler") { bounciness = 0.5f };

			var puckGo = Go(go, "Puck");
			var puck = puckGo.AddComponent<Puck>();
			puck.wrestler = wrestler;
			puck.health = health;
			puck.wrestlerDeath = puckGo.AddComponent<WrestlerDeath>();
			puck.wrestlerDeath.wrestler = wrestler;
			puck.rectTransform = (RectTransform)puckGo.transform;
			puck.puckAnimator = puckGo.AddComponent<Animator>();
			puck.puckAnimator.runtimeAnimatorController = new RuntimeAnimatorController {
				animationClips = new[] { new AnimationClip { name = "Idle" }, Clip("PuckReentryLeft", reentryTime, "OnReentryComplete") } };
			puck.puckShaker = Shaker(puckGo.AddComponent<ObjectShaker>());
			puck.puckShaker.enabled = false;
			puck.twodee = Rect(puckGo, "TwoDee");
			puck.notShadow = Rect(puck.twodee.gameObject, "NotShadow");
			puck.shadow = Rect(puckGo, "Shadow");
			puck.healthBar = Go(puck.notShadow.gameObject, "HealthBar").AddComponent<HealthBar>();
			puck.abilitiesSpeechBubbleAttachPoints = new Transform[] { Rect(puck.notShadow.gameObject, "BubbleLeft", new Vector2(-60, 60)), Rect(puck.notShadow.gameObject, "BubbleRight", new Vector2(60, 60)) };
			puck.puckShapeMasks = new Sprite[10];
			puck.puckShapeOutlines = new Sprite[10];
			for (int i = 0; i < 10; i++)
			{
				puck.puckShapeMasks[i] = new Sprite { name = "mask" + i };
				puck.puckShapeOutlines[i] = new Sprite { name = "outline" + i };
			}
			return go;
		}

		/// <summary>A speech bubble with one layout per puck attach point; its UI-layer collider two levels down.</summary>
		static GameObject SpeechBubblePrefab()
		{
			var go = EngineHost.CreatePrefab("AbilitiesSpeechBubble");
			go.AddComponent<RectTransform>();
			var bubble = go.AddComponent<AbilitiesSpeechBubble>();
			bubble.bubbleData = new AbilitiesSpeechBubble.BubbleData[2];
			for (int i = 0; i < 2; i++)
			{
				var layout = Rect(go, "Layout" + (i + 1), new Vector2(i == 0 ? -100 : 100, 0));
				layout.sizeDelta = new Vector2(200, 80);
				var box = Go(layout.gameObject, "Collider");
				box.layer = LayerUtils.LayerUI;
				box.AddComponent<BoxCollider2D>().size = new Vector2(200, 80);
				bubble.bubbleData[i] = new AbilitiesSpeechBubble.BubbleData {
					layout = layout, label = Go(layout.gameObject, "Label").AddComponent<Text>(), icon = Go(layout.gameObject, "Icon").AddComponent<Image>() };
			}
			return go;
		}

		static GameObject DamageNumberPrefab()
		{
			var go = EngineHost.CreatePrefab("DamageNumber");
			go.AddComponent<SimplePooledObject>();
			var numberGo = Go(go, "Number");
			var number = numberGo.AddComponent<DamageNumber>();
			number.returnToPoolOnAnimationComplete = go.AddComponent<ReturnToPoolOnAnimationComplete>();
			number.labels = new[] { numberGo.AddComponent<Text>() };
			number.images = new[] { Go(numberGo, "Image").AddComponent<Image>() };
			number.animationStates = new[] { "damage" };
			number.animator = numberGo.AddComponent<Animator>();
			number.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Idle" }, Clip("damage", bannerTime) } };
			return go;
		}

		// ------------------------------------------------------------------ helpers

		/// <summary>A short jolt along the shake and none across it.</summary>
		static T Shaker<T>(T shaker) where T : Shaker
		{
			shaker.curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.05f, 0.1f), new Keyframe(0.3f, 0));
			shaker.orthoganalCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 0));
			return shaker;
		}

		/// <summary>A button wired to its handler, as the scene wires its onClick.</summary>
		static Button Button(GameObject parent, string name, UnityAction onClick)
		{
			var button = Go(parent, name).AddComponent<Button>();
			button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>A screen-space canvas: world units are screen pixels there.</summary>
		static GameObject Overlay(string name)
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.AddComponent<Canvas>();
			return go;
		}

		static GameObject Go(GameObject parent, string name, float size = 0)
		{
			var go = new GameObject(name);
			if (parent.transform is RectTransform)
			{
				var rt = go.AddComponent<RectTransform>();
				if (size > 0)
					rt.sizeDelta = new Vector2(size, size);
			}
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static GameObject Inactive(GameObject parent, string name)
		{
			var go = Go(parent, name);
			go.SetActive(false);
			return go;
		}

		static RectTransform Rect(GameObject parent, string name, Vector2 position = default(Vector2))
		{
			var go = Go(parent, name);
			var rt = go.transform as RectTransform ?? go.AddComponent<RectTransform>();
			rt.position = position;
			return rt;
		}
	}
}
