// The example's three scenes (Map, CharacterSelection, Level), built in code as a scene file would
// hold them: GameObjects, components and serialized fields. The art is blank placeholders (named
// sprites and materials). Each top-level object is built under an inactive root, its fields set,
// and then activated, so Awake finds the fields in place.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using strange.extensions.context.impl;
using TabTale;
using TabTale.RunnerCore;
using TabTale.RunnerCore.HollywoodRush;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static class Scenes
	{
		// Roots of the scene being built, activated in this order by Open.
		private static readonly List<GameObject> roots = new List<GameObject>();

		/// <summary>
		/// Runs as the SceneManager's scene loader with the requested scene name. Each known name
		/// builds its objects and ends in Open. An unknown name only logs an error, so nothing is
		/// created or activated for it.
		/// </summary>
		public static void Build(string name)
		{
			switch (name)
			{
				case "Map":
					BuildMap();
					break;
				case "CharacterSelection":
					BuildCharacterSelection();
					break;
				case "Level":
					BuildLevel();
					break;
				default:
					Debug.LogError("Scene '" + name + "' couldn't be loaded.");
					break;
			}
		}

		private static void BuildMap()
		{
			// The Map camera sits at (0, 3, -10), with the orthographic size 5 that MainCamera
			// gives every scene.
			Camera camera = MainCamera(new Vector3(0f, 3f, -10f));
			// MapLevelsManager is created before MapManager, so Open activates it first.
			MapLevelsManager levels = Root("MapLevelsManager").AddComponent<MapLevelsManager>();

			// Level markers; levels 2 and 3 sit behind gates 0 and 1.
			GameObject map = Root("MapManager");
			MapManager manager = map.AddComponent<MapManager>();
			manager.camera = camera;
			manager.levels = levels;
			List<GameObject> gates = new List<GameObject>();
			for (int i = 1; i <= 3; i++)
			{
				// Markers step 3 units up from the MapManager root: Level1 at local y 0, Level2 at
				// 3 and Level3 at 6. levelId holds the number as a string, "1" to "3".
				LevelNumberScipt marker = Add<LevelNumberScipt>("Level" + i, map.transform);
				marker.transform.localPosition = new Vector3(0f, 3f * (i - 1), 0f);
				marker.levelId = i.ToString();
				marker.starsText = Label("Stars", marker.transform, "0");
				// Only markers 2 and 3 get a lock look and a gate. The gate's name suffix and its
				// index in gates are both i - 2, so gateObjects[0] is the gate under Level2 and
				// gateObjects[1] the one under Level3.
				if (i > 1)
				{
					marker.lockedLook = Obj("Lock", marker.transform);
					Animator gate = Add<Animator>("Gate" + (i - 2), marker.transform);
					gate.Play("GateMap_Closed");
					gates.Add(gate.gameObject);
				}
			}
			manager.gateObjects = gates.ToArray();
			// The tsunami effect is a child of MapManager and starts with emission off;
			// MapGuiControl gets its GameObject as the gate-open effect below.
			ParticleSystem tsunami = Add<ParticleSystem>("TsunamiEffect", map.transform);
			tsunami.enableEmission = false;

			GameObject root = Root("MapGuiControl");
			MapGuiControl gui = root.AddComponent<MapGuiControl>();
			Transform ui = root.transform;
			gui.manager = manager;
			gui.gateOpenTsunamiEffect = tsunami.gameObject;
			gui.ButtonFreeVideo = Obj("ButtonFreeVideo", ui);
			// ButtonMe and ButtonShop are made inline only as parents; no field keeps them, only
			// their red exclamation children.
			gui.RedExclamation_Me = Obj("RedExclamation_Me", Obj("ButtonMe", ui).transform);
			gui.RedExclamation_Shop = Obj("RedExclamation_Shop", Obj("ButtonShop", ui).transform);
			gui.DebugEnableButton = Obj("DebugEnableButton", ui);

			Transform settings = Panel("SettingsPanel", ui, "Settings");
			gui.SettingsPanel = settings.gameObject;
			gui.UI_SoundOn = Obj("UI_SoundOn", settings);
			gui.UI_SoundOff = Obj("UI_SoundOff", settings);
			gui.UI_MusicOn = Obj("UI_MusicOn", settings);
			gui.UI_MusicOff = Obj("UI_MusicOff", settings);
			// These three fields are not public, so they go through Set's reflection. Each string
			// must match a field name on MapGuiControl exactly, or the call throws.
			Set(gui, "mTermsOfUse", Obj("TermsOfUse", settings));
			Set(gui, "mPrivacyPolicy", Obj("PrivacyPolicy", settings));
			Set(gui, "mPrivacySettings", Obj("PrivacySettings", settings));
			gui.ButtonRestorePurchases = Obj("ButtonRestorePurchases", settings);
			gui.GooglePlayButton = Obj("GooglePlayButton", settings);
			// GooglePlayCheck is a child of GooglePlayButton and starts inactive, unlike the other
			// settings entries.
			gui.GooglePlayCheck = Obj("GooglePlayCheck", gui.GooglePlayButton.transform, false);
			gui.GameCenterIconAndroid = Obj("GameCenterIconAndroid", settings);
			gui.GameCenterIconIOS = Obj("GameCenterIconIOS", settings);
			gui.versionNumber = Label("VersionNumber", settings, "");

			// Each Panel call makes an inactive object with an active Title label, so all these
			// dialogs start hidden.
			gui.ExitGamePanel = Panel("ExitGamePanel", ui, "Leave the game?").gameObject;
			Transform locked = Panel("UnlockGatePanel", ui, "Gate locked: unlock for 20 Edgars?");
			gui.UnlockGatePanel = locked.gameObject;
			gui.numberOfStarsGateLocked = Label("NumberOfStars", locked, "0/0");
			Transform key = Panel("KeyScreenPanel", ui, "Use the key");
			gui.KeyScreenPanel = key.gameObject;
			// The key screen holds an Animator named Key and its own NumberOfStars label, separate
			// from the label of the same name in UnlockGatePanel.
			gui.keyObject = Add<Animator>("Key", key).gameObject;
			gui.numberOfStarsKey = Label("NumberOfStars", key, "0/0");
			gui.EdgarRewardPanel = Panel("EdgarRewardPanel", ui, "Free Edgars collected!").gameObject;
			gui.FacebookLoginRewardPanel = Panel("FacebookLoginRewardPanel", ui, "Facebook reward").gameObject;
			gui.NoInternetConnectionPanel = Panel("NoInternetConnectionPanel", ui, "No internet connection").gameObject;
			gui.GameCenterPanel = Panel("GameCenterPanel", ui, "Game Center").gameObject;
			gui.PleaseLoginIosPanel = Panel("PleaseLoginIosPanel", ui, "Please log in").gameObject;
			gui.CheatPanel = Panel("CheatPanel", ui, "Cheats").gameObject;
			gui.FriendsLeaderboardPanel = Panel("FriendsLeaderboardPanel", ui, "Friends").gameObject;
			// Unlike the panels above, contactingStorePanel takes the panel's Transform, not its
			// GameObject.
			gui.contactingStorePanel = Panel("ContactingStorePanel", ui, "Contacting the store...");

			// The returned CurrencyPanels is not kept here; the call still adds the CurrencyPanels
			// root for Open to activate.
			Wallet();
			Root("MapUIPopupControl").AddComponent<MapUIPopupControl>();
			GameObject logos = Root("ParallaxLogos");
			ParallaxLogos parallax = logos.AddComponent<ParallaxLogos>();
			// Three logos, Logo0 to Logo2 with sprites logo_0 to logo_2, sit at x = 3i - 3, which
			// is -3, 0 and 3, at y 1 and z 5. Each BackgroundLogo entry points at its renderer in
			// the same order.
			parallax.logos = new BackgroundLogo[3];
			for (int i = 0; i < parallax.logos.Length; i++)
			{
				SpriteRenderer logo = Add<SpriteRenderer>("Logo" + i, logos.transform);
				logo.sprite = Art("logo_" + i);
				logo.transform.localPosition = new Vector3(3f * i - 3f, 1f, 5f);
				parallax.logos[i] = new BackgroundLogo { image = logo };
			}

			// The credits panel stays inactive until CreditsPanelManager opens it.
			GameObject credits = Root("CreditsPanel", false);
			// Passing false to Root keeps CreditsPanel out of the list that Open activates, so it
			// stays inactive. Its ScrollableText starts 1150 units below the panel. The static
			// CreditsPanelManager.panel holds the reference, since GameObject.Find does not return
			// inactive objects.
			CreditsPanelControl control = credits.AddComponent<CreditsPanelControl>();
			control.ScrollableText = Label("ScrollableText", credits.transform, "Hollywood Rush - made by TabTale").transform;
			control.ScrollableText.localPosition = new Vector3(0f, -1150f, 0f);
			CreditsPanelManager.panel = credits;

			// Last: with no character in use it sends the player to the character selection.
			Root("CheckIsThereDefaultCharacter").AddComponent<CheckIsThereDefaultCharacter>();
			// Open activates the roots in creation order: Main Camera, MapLevelsManager,
			// MapManager, MapGuiControl, CurrencyPanels, MapUIPopupControl, ParallaxLogos and last
			// CheckIsThereDefaultCharacter. CreditsPanel is not among them.
			Open();
		}

		/// <summary>
		/// The camera sits at (0, -2, -10), orthographic size 5, so with the 1280x720 screen one world
		/// unit (the slot spacing) is 72 px and the slot row (world y -2) is screen y 360. The current
		/// character stands at the centre, (640, 360); the character of order n is tapped at
		/// (640 + 72 * (n - current order), 360). E.g. on a fresh start (BennyHipster, order 0, at the
		/// centre) `tap 712 360` taps CasCasualkovich and `tap 784 360` CheerGirl.
		/// </summary>
		private static void BuildCharacterSelection()
		{
			MainCamera(new Vector3(0f, -2f, -10f));
			// Here the wallet is kept and handed to CharacterSelection as currencyPanels.
			CurrencyPanels wallet = Wallet();

			GameObject panel = Root("CharSelectionUI");
			CharSelectionUI ui = panel.AddComponent<CharSelectionUI>();
			Transform u = panel.transform;
			ui.charName = Label("CharName", u, "");
			// The selected, select, unlock, IAP and share buttons and the collectable panel all
			// start inactive. Their child labels and icons are active, so they show once their
			// parent is activated.
			ui.btnSelected = Obj("ButtonSelected", u, false).transform;
			ui.btnSelect = Obj("ButtonSelect", u, false).transform;
			ui.btnUnlock = Obj("ButtonUnlock", u, false).transform;
			ui.priceText = Label("Price", ui.btnUnlock, "");
			ui.priceIcon = Icon("PriceIcon", ui.btnUnlock, "icon_coin");
			// Every Art call makes a new Sprite, so softIcon and hardIcon are different objects
			// from priceIcon's first coin sprite even where the names match.
			ui.softIcon = Art("icon_coin");
			ui.hardIcon = Art("icon_oscar");
			ui.btnIAP = Obj("ButtonIAP", u, false).transform;
			ui.btnIAPtext = Label("Price", ui.btnIAP, "");
			ui.btnShare = Obj("ButtonShare", u, false).transform;
			ui.collectablePanel = Obj("CollectablePanel", u, false).transform;
			ui.collectableText = Label("Progress", ui.collectablePanel, "0/0");
			// A null sprite name leaves collectableIcon without a sprite; collectableIcons holds
			// the single clapperboard sprite.
			ui.collectableIcon = Icon("Icon", ui.collectablePanel, null);
			ui.collectableIcons = new[] { Art("clapperboard_icon") };
			// This store panel lives under CharSelectionUI, starts inactive and reaches
			// CharacterSelection as contactingStorePanel.
			Transform contacting = Panel("ContactingStorePanel", u, "Contacting the store...");

			GameObject preview = Root("CharacterPreview");
			preview.transform.position = new Vector3(0f, 1f, 0f);

			// The slider row at world y -2; its slots are made by CharacterSelection.Start.
			GameObject row = Root("CharacterSlider");
			row.transform.position = new Vector3(0f, -2f, 0f);
			SlotSlider slotSlider = row.AddComponent<SlotSlider>();
			FeelGoodScroller scroller = row.AddComponent<FeelGoodScroller>();
			Transform slider = Obj("Slider", row.transform).transform;
			slotSlider.characterSlider = row.transform;
			slotSlider.slider = slider;
			slotSlider.feelGoodScroller = scroller;
			scroller.slider = slider;
			// The scroller's spacing and the slot slider's spacing are set together to 1 world
			// unit, which the 72 px tap step in the summary depends on.
			scroller.spacing = slotSlider.sliderSpaceBetweenSlots = 1f;
			// Drags start on this region; it lies behind the row (z 5), clear of the centre trigger.
			BoxCollider region = Add<BoxCollider>("SelectionRegion", row.transform);
			region.gameObject.tag = "SelectionRegion";
			region.transform.localPosition = new Vector3(0f, 0f, 5f);
			// The region is 20 by 3 units centred on the row: x -10 to 10 and world y -3.5 to
			// -0.5. That is wider than the 1280 px screen, which spans about ±8.9 units (640 /
			// 72), so a drag can start on it anywhere along the row.
			region.size = new Vector3(20f, 3f, 1f);

			// The centre trigger: the character whose collider enters it becomes current.
			GameObject root = Root("CharacterSelection");
			root.transform.position = new Vector3(0f, -2f, 0f);
			CharacterSelection selection = root.AddComponent<CharacterSelection>();
			BoxCollider centre = root.AddComponent<BoxCollider>();
			centre.isTrigger = true;
			// The trigger is 0.1 wide at world x 0. Character colliders are 0.6 wide on 1-unit
			// slots, which leaves 0.4 between neighbours, so at most one character overlaps the
			// trigger at a time.
			centre.size = new Vector3(0.1f, 1f, 1f);
			selection.currencyPanels = wallet;
			selection.charSelectionUI = ui;
			selection.characterPreview = preview.transform;
			selection.characterSlider = slotSlider;
			selection.contactingStorePanel = contacting;

			Material mystery = new Material { name = "MysteryMat" };
			// Item configs come from the injection binder of Context.firstContext, so the
			// GameContext must exist before this scene is built; Program.Start creates it before
			// loading.
			ItemConfigModel items = Context.firstContext.injectionBinder.GetInstance<ItemConfigModel>();
			// Every config item of category "char" becomes a slot character, in GetAllItems order,
			// which is also the order of selection.characters.
			foreach (ItemConfigData item in items.GetAllItems().Where(i => i.category == "char"))
			{
				// Held above the row until CharacterSelection.Start puts it on its slot.
				CharacterData data = Add<CharacterData>(item.id, slider);
				data.transform.localPosition = new Vector3(0f, 10f, 0f);
				data.itemConfigID = item.id;
				data.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.5f, 0.5f);
				// The slot model and the preview model each get their own body material from
				// Model; they share only the mystery material.
				data.slotModel = Model("Model", data.transform, item.id, mystery).transform;
				MysteryLook look = Model(item.id + "Preview", data.transform, item.id, mystery);
				IdleBreaker idle = look.gameObject.AddComponent<IdleBreaker>();
				idle.animator = look.gameObject.AddComponent<Animator>();
				idle.animator.stateTags["IdleBreak"] = "Breaker";
				data.previewModel = look.transform;
				// Each character's selected icon starts inactive.
				data.selectedIcon = Icon("SelectedIcon", data.transform, "icon_selected", false).transform;
				selection.characters.Add(data);
			}
			Open();
		}

		private static void BuildLevel()
		{
			// First, so it awakes before the other level scripts.
			Root("GameRuntime").AddComponent<GameRuntime>();
			// The level camera is at (0, 3, -6), nearer than the map's.
			MainCamera(new Vector3(0f, 3f, -6f));

			GameObject body = Root("Player");
			PlayerController player = body.AddComponent<PlayerController>();
			BoxCollider box = body.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 1f, 0f);
			// The player's box is 0.8 wide and 2 tall, centred at y 1, so it spans y 0 to 2 from
			// the player's origin.
			box.size = new Vector3(0.8f, 2f, 0.8f);
			Add<Animator>("Model", body.transform).Play("Idle");

			// The track: the three lanes from z 0 to 100 and the obstacles ahead of the player.
			GameObject track = Root("Track");
			track.AddComponent<Track>();
			Waypoint left = LaneWaypoint("LaneLeft", track.transform, Lane.LEFT, -2f);
			Waypoint middle = LaneWaypoint("LaneMiddle", track.transform, Lane.MIDDLE, 0f);
			Waypoint right = LaneWaypoint("LaneRight", track.transform, Lane.RIGHT, 2f);
			// Lanes link both ways between neighbours. LaneLeft's left link and LaneRight's right
			// link stay null. player.waypoints lists them left, middle, right.
			left.rightWaypoint = middle;
			middle.leftWaypoint = left;
			middle.rightWaypoint = right;
			right.leftWaypoint = middle;
			player.waypoints = new[] { left, middle, right };
			// Obstacles stand 15 units apart: MovingObstacle in the middle lane at z 30,
			// MovingBouncer on the left at 45 and TimedTriggerableObstacle on the right at 60.
			// Each x matches its lane's waypoint.
			MovingObstacle moving = Obstacle<MovingObstacle>("MovingObstacle", track.transform, Lane.MIDDLE, 0f, 30f);
			MovingBouncer bouncer = Obstacle<MovingBouncer>("MovingBouncer", track.transform, Lane.LEFT, -2f, 45f);
			TimedTriggerableObstacle timed = Obstacle<TimedTriggerableObstacle>("TimedTriggerableObstacle", track.transform, Lane.RIGHT, 2f, 60f);
			timed.timeOffset = 0.5f;
			// Find("Trigger") returns the child that Obstacle made, so the timed obstacle uses its
			// own trigger as triggerObject.
			timed.triggerObject = timed.transform.Find("Trigger");
			// The moving ones' triggers sit where they were placed once Initialize pushes them ahead.
			moving.transform.Find("Trigger").localPosition = new Vector3(0f, 1f, -(moving.speedMultiplier * moving.triggerDistance + 0.5f));
			bouncer.transform.Find("Trigger").localPosition = new Vector3(0f, 1f, -(bouncer.speedMultiplier * bouncer.triggerDistance + 0.5f));
			// A coin in the moving obstacle's path, knocked up as the obstacle runs into it.
			Pickup coin = Add<Pickup>("Coin", track.transform);
			coin.gameObject.layer = Pickup.Layer;
			// At z 20 in the middle lane (x 0), the coin lies 10 units before the moving obstacle
			// at z 30.
			coin.transform.localPosition = new Vector3(0f, 0f, 20f);
			coin.gameObject.AddComponent<BoxCollider>().isTrigger = true;

			GameObject root = Root("LevelUI");
			LevelUI ui = root.AddComponent<LevelUI>();
			Transform u = root.transform;
			ui.magnetIcon = Art("icon_magnet");
			ui.doubleIcon = Art("icon_double");
			ui.shoesIcon = Art("icon_shoes");
			ui.costumeIcon = Art("icon_costume");
			ui.carIcon = Art("icon_car");
			ui.coinIcon = Art("icon_coin");
			ui.edgarIcon = Art("icon_oscar");
			// Hud wraps a RectTransform in a Panel, and the labels go under its rootPanel.
			ui.scorePanel = Hud("ScorePanel", u);
			ui.scoreText = Label("Score", ui.scorePanel.rootPanel, "0");
			ui.multiplierText = Label("Multiplier", ui.scorePanel.rootPanel, "x 1");
			ui.currencyPanel = Hud("CurrencyPanel", u);
			// No LevelUI field holds this coin icon.
			Icon("CoinIcon", ui.currencyPanel.rootPanel, "icon_coin");
			ui.softCurrencyText = Label("SoftCurrency", ui.currencyPanel.rootPanel, "0");
			ui.pauseButton = Hud("PauseButton", u);

			NextFriendIndicator friend = Add<NextFriendIndicator>("NextFriendIndicator", u);
			friend.placeholder = Art("avatar_placeholder");
			friend.image = Icon("Avatar", friend.transform, "avatar_placeholder");
			friend.scoreText = Label("PointsToNextFriend", friend.transform, "");
			ui.avatarPanel = friend;

			ObjectiveProgressBar bar = Add<ObjectiveProgressBar>("ObjectiveProgressBar", u);
			bar.progressText = Label("Progress", bar.transform, "");
			bar.segmentText = Label("SegmentLeft", bar.transform, "");
			bar.fill = Rect("Fill", bar.transform);
			// Range(1, 3) yields 1, 2 and 3, so stars holds Star1 to Star3, all inactive.
			bar.stars = Enumerable.Range(1, 3).Select(i => Icon("Star" + i, bar.transform, "star", false).gameObject).ToArray();
			ui.objectiveProgressBar = bar;

			Transform bars = Obj("PowerupBars", u).transform;
			ui.powerupBarPositions = new Vector2[6];
			ui.inactiveBars = new List<PowerupBar>();
			for (int i = 0; i < 6; i++)
			{
				// The bar slots sit at x -500, with y falling from 200 in steps of 60: 200, 140,
				// 80, 20, -40, -100. All six bars start inactive in inactiveBars, in that order.
				ui.powerupBarPositions[i] = new Vector2(-500f, 200f - 60f * i);
				RectTransform panel = Rect("PowerupBar" + i, bars, false);
				ui.inactiveBars.Add(new PowerupBar { rootPanel = panel, fill = Rect("Fill", panel), timeText = Label("Time", panel, "") });
			}

			// The countdown after a pause: counterList[i] shows i (0 is "GO!").
			ui.group = Rect("CountDown", u, false);
			// Range(0, 4) gives Counter0 to Counter3 with the texts GO!, 1, 2 and 3, each inactive
			// inside the inactive CountDown group.
			ui.counterList = Enumerable.Range(0, 4).Select(i => Label("Counter" + i, ui.group, i == 0 ? "GO!" : i.ToString(), false).gameObject).ToList();
			ui.growSpeed = 1f;

			// The pause, revive and run-end screens start inactive. Children created active, such
			// as the sound and music state objects or the win and lose button groups, show when
			// their screen is activated.
			PauseScreen pause = Add<PauseScreen>("PauseScreen", u, false);
			Label("Title", pause.transform, "Paused");
			ui.pauseScreen = pause;
			ui.soundStateOn = Obj("SoundOn", pause.transform);
			ui.soundStateOff = Obj("SoundOff", pause.transform);
			ui.musicStateOn = Obj("MusicOn", pause.transform);
			ui.musicStateOff = Obj("MusicOff", pause.transform);

			ReviveScreen revive = Add<ReviveScreen>("ReviveScreen", u, false);
			Label("Title", revive.transform, "Revive?");
			revive.videoReward = Obj("VideoReward", revive.transform).transform;
			revive.costText = Label("Cost", revive.transform, "");
			revive.timerText = Label("Timer", revive.transform, "");
			revive.timerFill = Rect("TimerFill", revive.transform);
			ui.reviveScreen = revive;

			RunEndScreen end = Add<RunEndScreen>("RunEndScreen", u, false);
			end.titleText = Label("Title", end.transform, "");
			end.scoreText = Label("Score", end.transform, "");
			// Within the run-end screen, only the high score badge starts inactive.
			end.highScoreBadge = Obj("HighScoreBadge", end.transform, false);
			end.winButtons = Obj("WinButtons", end.transform);
			Obj("ButtonContinue", end.winButtons.transform);
			end.loseButtons = Obj("LoseButtons", end.transform);
			Obj("ButtonTryAgain", end.loseButtons.transform);
			Obj("ButtonBackToMenu", end.loseButtons.transform);
			ui.runEndScreen = end;

			// The lock screen panel starts inactive, with its text and a Button component on
			// LockButton.
			ui.lockScreenPanel = Hud("LockScreenPanel", u, false);
			ui.lockText = Label("LockText", ui.lockScreenPanel.rootPanel, "");
			ui.lockButtonComponent = Add<Button>("LockButton", ui.lockScreenPanel.rootPanel);
			// The white flash image starts inactive and is wrapped in a ColorFader.
			ui.whiteFlash = new ColorFader { graphic = Icon("WhiteFlash", u, "white", false) };

			// The multiplier curve rises from 0 at time 0 to 1 at 0.5 and falls back to 0 at 1.
			ui.multiplierAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
			ui.multiplierAnimationDuration = 0.5f;
			ui.multiplierDefaultColor = Color.white;
			ui.multiplierPowerColor = new Color(1f, 0.8f, 0f);
			ui.multiplierUpdateFanColor = new Color(1f, 0.5f, 0f);
			ui.multiplierUpdateFanPowerColor = Color.red;
			// Open comes before Initialize, so the obstacles are active, with Awake done, when
			// Initialize runs.
			Open();
			// Their Start does not ready them: the level does, once the player is in place.
			moving.Initialize();
			bouncer.Initialize();
		}

		// Shared parts.

		private static Camera MainCamera(Vector3 position)
		{
			GameObject camera = Root("Main Camera");
			// Each scene's camera is named Main Camera and tagged MainCamera, the tag that Unity's
			// Camera.main looks up.
			camera.tag = "MainCamera";
			camera.transform.position = position;
			Camera c = camera.AddComponent<Camera>();
			c.orthographicSize = 5f;
			return c;
		}

		private static CurrencyPanels Wallet()
		{
			GameObject root = Root("CurrencyPanels");
			CurrencyPanels panels = root.AddComponent<CurrencyPanels>();
			// The wallet shows both currencies, an oscar icon with OscarsAmount and a coin icon
			// with CoinsAmount, both starting at "0".
			Icon("OscarsIcon", root.transform, "icon_oscar");
			panels.oscarsAmount = Label("OscarsAmount", root.transform, "0");
			Icon("CoinsIcon", root.transform, "icon_coin");
			panels.coinsAmount = Label("CoinsAmount", root.transform, "0");
			return panels;
		}

		// A character model: its body renderer with the character's material, and the shared mystery
		// material.
		private static MysteryLook Model(string name, Transform parent, string id, Material mystery)
		{
			MysteryLook look = Add<MysteryLook>(name, parent);
			look.mysteryMat = mystery;
			Renderer body = look.gameObject.AddComponent<Renderer>();
			// Each call makes a fresh Material named after the id, so no two models share a body
			// material; only mysteryMat is shared.
			body.material = new Material { name = id + "_Body" };
			look.bodyRenderers = new[] { body };
			return look;
		}

		// A lane: its collider runs 100 units along forward, the back face (the path origin) at z 0.
		private static Waypoint LaneWaypoint(string name, Transform parent, Lane lane, float x)
		{
			Waypoint w = Add<Waypoint>(name, parent);
			// The lane takes the layer named by Waypoint.LayerName, looked up by name at build
			// time.
			w.gameObject.layer = LayerMask.NameToLayer(Waypoint.LayerName);
			// Centred at z 50 with 100 units of depth, the collider spans z 0 to 100.
			w.transform.localPosition = new Vector3(x, 0f, 50f);
			w.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 100f);
			w.lane = lane;
			w.Width = 0.5f;
			// forwardPath is flat: 0 at both keys, 0 and 100, the lane's length.
			w.forwardPath = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(100f, 0f));
			return w;
		}

		// An obstacle in a lane: its collider, animator and a child "Trigger" that the player sets off.
		private static T Obstacle<T>(string name, Transform parent, Lane lane, float x, float z) where T : TriggerableObstacle
		{
			T o = Add<T>(name, parent);
			// Obstacle sets the lane and x separately; the callers keep them matching (LEFT -2,
			// MIDDLE 0, RIGHT 2).
			o.transform.localPosition = new Vector3(x, 0f, z);
			o.lane = lane;
			o.gameObject.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
			o.animator = o.gameObject.AddComponent<Animator>();
			// The trigger, 1 by 2 by 1, starts at the obstacle's origin; BuildLevel moves the
			// moving obstacles' triggers back.
			BoxCollider trigger = Add<BoxCollider>("Trigger", o.transform);
			trigger.isTrigger = true;
			trigger.size = new Vector3(1f, 2f, 1f);
			return o;
		}

		// Helpers.

		// An inactive root of the scene; Open activates it (unless it stays closed, as a scene's
		// inactive object would).
		private static GameObject Root(string name, bool open = true)
		{
			GameObject g = new GameObject(name);
			g.SetActive(false);
			// With open false the object is not tracked, so Open never activates it, and it stays
			// inactive unless other code activates it.
			if (open)
			{
				roots.Add(g);
			}
			return g;
		}

		private static void Open()
		{
			// Copying and then clearing before activating means each build starts with an empty
			// list. If an Awake run by this activation leads to another Build, that build's roots
			// go into the emptied list rather than the array being looped.
			GameObject[] all = roots.ToArray();
			roots.Clear();
			foreach (GameObject g in all)
			{
				g.SetActive(true);
			}
		}

		private static GameObject Obj(string name, Transform parent, bool active = true)
		{
			GameObject g = new GameObject(name);
			// Parenting with worldPositionStays false keeps the child's local position at zero
			// under its parent; activation comes after parenting.
			g.transform.SetParent(parent, false);
			g.SetActive(active);
			return g;
		}

		private static T Add<T>(string name, Transform parent, bool active = true) where T : Component
		{
			return Obj(name, parent, active).AddComponent<T>();
		}

		private static RectTransform Rect(string name, Transform parent, bool active = true)
		{
			return Add<RectTransform>(name, parent, active);
		}

		private static Text Label(string name, Transform parent, string text, bool active = true)
		{
			Text t = Add<Text>(name, parent, active);
			t.text = text;
			return t;
		}

		private static Image Icon(string name, Transform parent, string sprite, bool active = true)
		{
			Image image = Add<Image>(name, parent, active);
			// A null name skips Art and leaves the image without a sprite.
			image.sprite = sprite == null ? null : Art(sprite);
			return image;
		}

		// An inactive panel with a title text.
		private static Transform Panel(string name, Transform parent, string title)
		{
			// The panel itself is inactive while its Title label is active, so the title shows as
			// soon as the panel is activated.
			Transform panel = Obj(name, parent, false).transform;
			Label("Title", panel, title);
			return panel;
		}

		private static TabTale.RunnerCore.HollywoodRush.Panel Hud(string name, Transform parent, bool active = true)
		{
			return new TabTale.RunnerCore.HollywoodRush.Panel { rootPanel = Rect(name, parent, active) };
		}

		private static Sprite Art(string name)
		{
			// Each call makes a new Sprite, and only its name identifies the art, so equal names
			// do not mean equal objects.
			return new Sprite { name = name };
		}

		// A private [SerializeField] field, as the scene file would set it.
		private static void Set(object target, string field, object value)
		{
			// GetField searches the runtime type, so a private field declared on a base class is
			// not found. A name that matches nothing makes GetField return null, and the call then
			// throws a NullReferenceException.
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
		}
	}
}
