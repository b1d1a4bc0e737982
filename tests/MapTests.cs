/*
 * Loads the map scene through a scripted Game harness and checks its UI, audio, currency, gates,
 * store and back-key behaviour as xUnit facts. Each fact builds a fresh scene with Map, which
 * gives the player an in-use character before any per-fact setup runs. The facts then read state
 * back through models fetched with Get, scene objects located with Find, and the harness text log.
 * Commands passed to Run are clicks, back presses and frame advances, so assertions placed between
 * Run calls see intermediate states. Dispose runs after every fact and fails it if any exceptions
 * were recorded.
 */
using System.Collections.Generic;
using System;
using DarkTonic.MasterAudio;
using LitJson;
using strange.extensions.context.impl;
using TabTale;
using TabTale.Services.HaxPak;
using TabTale.RunnerCore.HollywoodRush;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Holds no instance state and every helper is static, so facts share only the static audio,
	/// engine and PlayerPrefs state they read.
	/// </summary>
	public class MapTests : IDisposable
	{
		// After every test: no script threw.
		public void Dispose()
		{
			// On failure Assert.Empty prints the collected items, which shows which exceptions
			// were recorded.
			Assert.Empty(Engine.exceptions);
		}

		/// <summary>
		/// Seeds one BennyHipster and marks it in use before the caller's setup runs, so setup can
		/// add to or override that inventory. DefaultCharacter shows that without an in-use
		/// character the map switches to character selection.
		/// </summary>
		private static Game Map(Action<Game> setup = null)
		{
			return new Game("Map", g =>
			{
				InventoryStateModel inventory = g.Get<InventoryStateModel>();
				inventory.IncreaseQuantity("BennyHipster", 1);
				inventory.SetItemInUse("BennyHipster");
				// The null-conditional call lets Map() be used with no setup at all.
				setup?.Invoke(g);
			});
		}

		private static MapGuiControl Gui
		{
			// Looked up again on every access, so after LoadMap reloads the scene it returns the
			// new instance, not one from the unloaded scene.
			get { return Game.Find<MapGuiControl>("MapGuiControl"); }
		}

		private static int Amount(Game game, Currency.Type type)
		{
			return game.Get<CurrencyStateModel>().GetCurrencyAmount(type);
		}

		private static void Give(Game game, Currency.Type type, int amount)
		{
			// The bool result of IncreaseCurrency is ignored here; CurrencyFloor shows it is false
			// when a change would go below zero.
			game.Get<CurrencyStateModel>().IncreaseCurrency(type, amount);
		}

		private static bool Shown(MapGuiControl gui, string consent)
		{
			// Unity's Transform.Find returns null for a missing child, so a wrong name throws
			// rather than reading as hidden.
			return gui.SettingsPanel.transform.Find(consent).gameObject.activeSelf;
		}

		// The map opens with icons, audio, badges, free video, version, consent and playlist as set.
		[Fact]
		public void Opens()
		{
			Map(g =>
			{
				// Music is toggled once from its default, so the music icons show off and the
				// playlist is muted while sound stays on.
				g.Get<SettingsStateModel>().ToggleMusic();
				g.Get<InventoryStateModel>().IncreaseQuantity("Magnet0", 1);
				g.Get<InventoryStateModel>().IncreaseQuantity("Magnet2", 1);
				// This setup, with two magnets and 5000 SOFT, is one in which both red badges and
				// the free-video button show.
				Give(g, Currency.Type.SOFT, 5000);
			});
			MapGuiControl gui = Gui;
			Assert.True(gui.UI_SoundOn.activeSelf && !gui.UI_SoundOff.activeSelf && gui.UI_MusicOff.activeSelf && !gui.UI_MusicOn.activeSelf);
			Assert.True(MasterAudio.playlistMuted);
			Assert.DoesNotContain("Sound", MasterAudio.mutedBuses);
			Assert.Equal("Music", MasterAudio.currentPlaylist);
			Assert.Equal("Menu", MasterAudio.currentClip);
			Assert.True(gui.RedExclamation_Me.activeSelf && gui.RedExclamation_Shop.activeSelf && gui.ButtonFreeVideo.activeSelf);
			Assert.Equal(BuildVersion.displayVersion, gui.versionNumber.text);
			Assert.True(Shown(gui, "TermsOfUse") && Shown(gui, "PrivacyPolicy") && !Shown(gui, "PrivacySettings"));

			// Contrasting setup: a requested ad with none ready mutes sound and playlist, and one
			// magnet with 999 SOFT leaves badges and free video off.
			Game game = Map(g =>
			{
				g.Get<SignalBlackboardHax>().state = SignalBlackboardHax.State.REQUESTED_AD;
				g.Get<AdsService>().adReady = false;
				g.Get<InventoryStateModel>().IncreaseQuantity("Magnet0", 1);
				Give(g, Currency.Type.SOFT, 999);
			});
			gui = Gui;
			Assert.Contains("Sound", MasterAudio.mutedBuses);
			Assert.True(MasterAudio.playlistMuted);
			Assert.False(gui.RedExclamation_Me.activeSelf || gui.RedExclamation_Shop.activeSelf || gui.ButtonFreeVideo.activeSelf);
			// The interstitial finishing unmutes every bus and the playlist.
			game.Get<InterstitialDoneSignal>().Dispatch(new LocationResult());
			Assert.Empty(MasterAudio.mutedBuses);
			Assert.False(MasterAudio.playlistMuted);
			Give(game, Currency.Type.HARD, 50);
			// The Me badge is checked after the CheckExclamation_Me click that re-evaluates it,
			// with 50 HARD now in the wallet.
			game.Run("click MapGuiControl CheckExclamation_Me");
			Assert.True(gui.RedExclamation_Me.activeSelf);
		}

		// The back key opens the exit prompt; back or No closes it, Yes quits.
		[Fact]
		public void ExitPrompt()
		{
			Game game = Map();
			GameObject panel = Gui.ExitGamePanel;
			// Back with no panel open shows the prompt; a second back hides it.
			game.Run("back");
			Assert.True(panel.activeSelf);
			game.Run("back");
			Assert.False(panel.activeSelf);
			// Both commands in one Run: back opens the prompt and No closes it again.
			game.Run("back", "click MapGuiControl ButtonClickedAreYouSure_NO");
			Assert.False(panel.activeSelf);
			game.Run("back");
			Assert.True(panel.activeSelf);
			// Neither back nor No sets quitRequested; only Yes below does.
			Assert.False(Application.quitRequested);
			game.Run("click MapGuiControl ButtonClickedAreYouSure_YES");
			Assert.True(Application.quitRequested);
		}

		// The settings panel opens and closes (back key or button); toggles flip settings, icons and mutes.
		[Fact]
		public void Settings()
		{
			Game game = Map();
			MapGuiControl gui = Gui;
			SettingsStateModel settings = game.Get<SettingsStateModel>();
			// Opens settings and switches sound and music off from their defaults of on.
			game.Run("click MapGuiControl buttonSettingsClicked", "click MapGuiControl soundToggleClicked", "click MapGuiControl musicToggleClicked");
			Assert.True(gui.SettingsPanel.activeSelf);
			Assert.False(settings.SoundOn() || settings.MusicOn());
			Assert.True(gui.UI_SoundOff.activeSelf && !gui.UI_SoundOn.activeSelf && gui.UI_MusicOff.activeSelf && !gui.UI_MusicOn.activeSelf);
			Assert.Contains("Sound", MasterAudio.mutedBuses);
			Assert.True(MasterAudio.playlistMuted);

			// The trailing back closes only settings; the exit prompt stays hidden, as asserted
			// below.
			game.Run("click MapGuiControl soundToggleClicked", "click MapGuiControl musicToggleClicked", "back");
			Assert.True(settings.SoundOn() && settings.MusicOn() && gui.UI_SoundOn.activeSelf && gui.UI_MusicOn.activeSelf);
			Assert.Empty(MasterAudio.mutedBuses);
			Assert.False(MasterAudio.playlistMuted);
			Assert.False(gui.SettingsPanel.activeSelf || gui.ExitGamePanel.activeSelf);

			// After closing settings with its button, the next back reaches the exit prompt.
			game.Run("click MapGuiControl buttonSettingsClicked", "click MapGuiControl buttonCloseSettingsClicked", "back");
			Assert.False(gui.SettingsPanel.activeSelf);
			Assert.True(gui.ExitGamePanel.activeSelf);
		}

		// A watched free video credits HARD, shows the reward panel and is not offered again that day.
		[Fact]
		public void FreeVideo()
		{
			Game game = Map();
			MapGuiControl gui = Gui;
			// One watch credits exactly 1 HARD here, starting from 0, and leaves audio unmuted
			// afterwards.
			game.Run("click MapGuiControl ButtonClickedWatchVideo");
			Assert.Equal(1, Amount(game, Currency.Type.HARD));
			Assert.True(gui.EdgarRewardPanel.activeSelf);
			Assert.False(gui.ButtonFreeVideo.activeSelf);
			Assert.Empty(MasterAudio.mutedBuses);
			Assert.False(MasterAudio.playlistMuted);
			// A further rewarded-ad result of 5 HARD leaves the balance at 1.
			game.Get<RewardedAdResultSignal>().Dispatch(true, GameElementData.CreateCurrency(Currency.Type.HARD, 5));
			Assert.Equal(1, Amount(game, Currency.Type.HARD));

			// Back closes the reward panel; the second watch click grants nothing because the
			// button is hidden.
			game.Run("back", "click MapGuiControl ButtonClickedWatchVideo");
			Assert.False(gui.EdgarRewardPanel.activeSelf);
			Assert.Equal(1, Amount(game, Currency.Type.HARD));
			// Reloading the map and waiting a frame checks that the offer stays hidden after a
			// scene load; Gui is read again for the new instance.
			LevelLoader.LoadMap();
			game.Run("frames 1");
			Assert.False(Gui.ButtonFreeVideo.activeSelf);
		}

		// Locked gate shows stars; 20 HARD unlocks it (short: shop); key panel unlocks after 0.35 s.
		[Fact]
		public void Gates()
		{
			// Level 1 holds 10 stars, fewer than the 25 that gate 1 needs, so Level3 is locked.
			Game game = Map(g => g.Get<LevelStateModel>().SetLevelProgress("1", Objective.ProgressType.OBJECTIVE_STARS, 10));
			MapGuiControl gui = Gui;
			PlayerStateModel player = game.Get<PlayerStateModel>();
			game.Run("click Level3 OnClick");
			Assert.True(gui.UnlockGatePanel.activeSelf);
			// Shown as collected/required: 10 of 25.
			Assert.Equal("10/25", gui.numberOfStarsGateLocked.text);
			// With 0 HARD the unlock cannot be paid, so the shop opens and the gate stays locked.
			game.Run("click MapGuiControl ClickedUnlockGateForEdgars");
			Assert.True(TTShop.screenActive);
			Assert.False(player.IsGateUnlocked(1));

			game.Run("back");
			// 25 HARD covers the 20-HARD price, leaving 25 - 20 = 5.
			Give(game, Currency.Type.HARD, 25);
			game.Run("click MapGuiControl ClickedUnlockGateForEdgars");
			Assert.Equal(5, Amount(game, Currency.Type.HARD));
			Assert.False(gui.UnlockGatePanel.activeSelf);
			Assert.True(player.IsGateUnlocked(1));
			Assert.True(Game.Find<Animator>("Gate1").GetBool("GateMap_CutTrigger"));
			Assert.True(Game.Find<LevelNumberScipt>("Level3").isUnlocked);

			// Level2 lies behind gate 0, whose key panel shows 10/10; back leaves that panel open
			// and does not reach the exit prompt.
			game.Run("click Level2 OnClick", "back");
			Assert.True(gui.KeyScreenPanel.activeSelf);
			Assert.False(gui.ExitGamePanel.activeSelf);
			Assert.Equal("10/10", gui.numberOfStarsKey.text);
			// After 8 frames the key animation has started but the gate is still locked; after 3
			// more frames it unlocks. If frames are about 1/30 s, as the credits timing in
			// Navigation suggests, 0.35 s is about 10.5 frames.
			game.Run("click MapGuiControl Key_Clicked", "frames 8");
			Assert.True(gui.keyObject.GetComponent<Animator>().GetBool("GateKey_ClickedTrigger"));
			Assert.True(gui.KeyScreenPanel.activeSelf);
			Assert.False(player.IsGateUnlocked(0));
			game.Run("frames 3");
			Assert.False(gui.KeyScreenPanel.activeSelf);
			Assert.True(player.IsGateUnlocked(0));
			Assert.True(Game.Find<Animator>("Gate0").GetBool("GateMap_CutTrigger"));
			Assert.True(Game.Find<LevelNumberScipt>("Level2").isUnlocked);
		}

		// Review mode grants the listed currencies, characters and upgrades once, when the map opens.
		[Fact]
		public void ReviewMode()
		{
			// Binding the review config in setup, before the map opens, makes the grant happen on
			// the first open.
			Game game = Map(g => Context.firstContext.injectionBinder.Bind(new GeneralParameterConfigModel(JsonMapper.ToObject("{\"isReview\":true}"))));
			// Leaving to character selection and returning reopens the map. The totals then show a
			// single grant: 999 HARD, 200000 SOFT, and BennyHipster at 1 seeded + 1 granted = 2.
			game.Run("click MapGuiControl onButtonCharacterSelectionTap", "frames 1", "click CharacterSelection onButtonBackTap", "frames 1");
			InventoryStateModel inventory = game.Get<InventoryStateModel>();
			Assert.Equal(999, Amount(game, Currency.Type.HARD));
			Assert.Equal(200000, Amount(game, Currency.Type.SOFT));
			Assert.Equal(1, inventory.GetItem("SurferDood").quantity);
			Assert.Equal(2, inventory.GetItem("BennyHipster").quantity);
			Assert.True(inventory.GetItem("Supergirl0").inUse);
			Assert.True(game.Get<PlayerStateModel>().IsItemUnlocked("Magnet"));
			Assert.True(game.Get<PlayerStateModel>().GetState().isReviewRewardCollected);
		}

		// The mystery box returns the one reward it granted, one of its own; the first-time variant also grants 5000 SOFT.
		[Fact]
		public void MysteryBox()
		{
			Game game = Map();
			MapGuiControl gui = Gui;
			// Rewards are compared as strings in the form Type:KEY=value, as the later
			// Currency:SOFT=5000 check shows.
			List<string> rewards = game.Get<ItemConfigModel>().GetConfig("PremiumMysteryBox").rewards.ConvertAll(r => r.ToString());
			int soft = Amount(game, Currency.Type.SOFT);
			int hard = Amount(game, Currency.Type.HARD);
			GameElementData got = gui.CollectMysteryBoxStuff();
			Assert.Contains(got.ToString(), rewards);
			// The combined SOFT + HARD total grows by exactly got.value, so the reward was
			// credited to one of the two currencies.
			Assert.Equal(soft + hard + got.value, Amount(game, Currency.Type.SOFT) + Amount(game, Currency.Type.HARD));
			soft = Amount(game, Currency.Type.SOFT);
			hard = Amount(game, Currency.Type.HARD);
			Assert.Equal("Currency:SOFT=5000", gui.CollectMysteryBoxStuffFirstHardcode().ToString());
			// Subtracting the fixed 5000 SOFT from the total gain leaves the box's own reward. For
			// example, a gain of 5100 leaves 100, which must match a listed reward ending in =100.
			int granted = Amount(game, Currency.Type.SOFT) + Amount(game, Currency.Type.HARD) - soft - hard - 5000;
			Assert.Contains(rewards, r => r.EndsWith("=" + granted));
		}

		// The map's open restores once, online and signed in, behind the contacting panel; offline nothing.
		[Fact]
		public void RestorePurchases()
		{
			// Offline, no restore is logged and the PurchasesRestored pref stays unset, so a later
			// online open can still restore.
			Game game = Map(g => g.Get<NetworkCheck>().SetConnected(false));
			Assert.DoesNotContain("RestorePurchases", game.Log);
			Assert.False(PlayerPrefs.HasKey("PurchasesRestored"));

			bool shown = false;
			// The listener samples the contacting panel at the moment the restore finishes, which
			// shows the panel is up during the restore; it is hidden afterwards.
			game = Map(g => g.Get<IBillingService>().purchasesRestoredSignal.AddListener(done => shown = Gui.contactingStorePanel.gameObject.activeSelf));
			Assert.True(shown);
			Assert.Equal(1, PlayerPrefs.GetInt("PurchasesRestored", 0));
			Assert.False(Gui.contactingStorePanel.gameObject.activeSelf);
			game.Run("click MapGuiControl onButtonCharacterSelectionTap", "frames 1", "click CharacterSelection onButtonBackTap", "frames 1");
			Assert.NotNull(GameObject.Find("MapGuiControl"));
			// Splitting on the marker gives one more piece than occurrences, so Length 2 means one
			// restore in total despite the map opening twice.
			Assert.Equal(2, game.Log.Split("Billing: RestorePurchases").Length);
		}

		// Credits scroll after 1 s, pause while dragged, stop at the top; URLs, privacy, friends, cheat; Me -> CharacterSelection.
		[Fact]
		public void Navigation()
		{
			Game game = Map();
			MapGuiControl gui = Gui;
			// 25 frames stay inside the 1 s delay, so the text is still at its start of -1150.
			game.Run("click MapGuiControl onCreditsButtonClick", "frames 25");
			CreditsPanelControl credits = Game.Find<CreditsPanelControl>("CreditsPanel");
			Transform text = credits.ScrollableText;
			Assert.Equal(-1150f, text.localPosition.y);
			game.Run("frames 10");
			float y = text.localPosition.y;
			Assert.True(y > -1150f);
			// While a drag is in progress the position must not change for 10 frames.
			credits.OnBeginDrag(new PointerEventData());
			game.Run("frames 10");
			Assert.Equal(y, text.localPosition.y);
			credits.OnEndDrag(new PointerEventData());
			game.Run("frames 400");
			// Scrolling stops at 4350; the upper bound allows one step of 500f / 30f past that
			// stop.
			Assert.InRange(text.localPosition.y, 4350f, 4350f + 500f / 30f);
			y = text.localPosition.y;
			game.Run("frames 5");
			Assert.Equal(y, text.localPosition.y);

			// These three clicks are checked only through the log lines they write.
			game.Run("click MapGuiControl onPolicyButtonClick", "click MapGuiControl onTermsOfUseButtonClick", "click MapGuiControl OnPrivacySettingsButtonClicked");
			Assert.Contains("OpenURL: https://tabtale.com/privacy_policy_none_multiview.html", game.Log);
			Assert.Contains("OpenURL: https://tabtale.com/terms_of_use_none_multiview.html", game.Log);
			Assert.Contains("PSDK: privacy settings shown", game.Log);
			game.Run("click MapGuiControl buttonFriendsClicked");
			Assert.True(gui.FriendsLeaderboardPanel.activeSelf);
			game.Run("click MapGuiControl buttonBackFriendsClicked", "click MapGuiControl cheatButtonClicked");
			Assert.False(gui.FriendsLeaderboardPanel.activeSelf);
			Assert.True(gui.CheatPanel.activeSelf);
			// The cheat button toggles the panel and the debug_on pref together. The GetInt
			// defaults (0 here, 1 below) make each check fail if the key is missing.
			Assert.Equal(1, PlayerPrefs.GetInt("debug_on", 0));
			game.Run("click MapGuiControl cheatButtonClicked");
			Assert.False(gui.CheatPanel.activeSelf);
			Assert.Equal(0, PlayerPrefs.GetInt("debug_on", 1));

			game.Run("click MapGuiControl onButtonCharacterSelectionTap");
			Assert.Equal("CharacterSelection", Application.loadedLevelName);
			// Leaving the map must remove MapGuiControl from both shop events, so the unloaded map
			// receives no shop callbacks.
			Assert.DoesNotContain(Game.Handlers(TTShop.instance, "onShopClosedEvent"), h => h is MapGuiControl);
			Assert.DoesNotContain(Game.Handlers(TTShop.instance, "onShopOpenEvent"), h => h is MapGuiControl);
			Assert.NotNull(GameObject.Find("CharSelectionUI"));
			Assert.Contains("LogEvent shopEntered", game.Log);
		}

		// MapLevelsManager reads level stars, gate interval, gate stars and level names from the models.
		[Fact]
		public void LevelsManager()
		{
			Game game = Map(g => g.Get<LevelStateModel>().SetLevelProgress("2", Objective.ProgressType.OBJECTIVE_STARS, 3));
			MapLevelsManager levels = Game.Find<MapLevelsManager>("MapLevelsManager");
			Assert.Equal(3, levels.levelStars("2"));
			// A level with no recorded stars reports -1.
			Assert.Equal(-1, levels.levelStars("1"));
			Assert.Equal(5, levels.gateAfterEveryXLevels());
			Assert.Equal(25, levels.starsRequiredForGate(1));
			// levelName is 0-based, so index 1 is "2"; an out-of-range index gives null, and
			// levelIndex maps "3" back to 2.
			Assert.Equal("2", levels.levelName(1));
			Assert.Null(levels.levelName(7));
			Assert.Equal(2, levels.levelIndex("3"));
			Assert.Equal(-1, levels.levelIndex("7"));
			MapConfigModel map = game.Get<MapConfigModel>();
			// With the config lists nulled, lookups return -1 or an empty string instead of
			// throwing; levelName gives empty here but null for an out-of-range index.
			map.starsRequiredToUnlockEachGate = null;
			map.levelStringNames = null;
			Assert.Equal(-1, levels.starsRequiredForGate(1));
			Assert.Equal(string.Empty, levels.levelName(1));
			Assert.Equal(-1, levels.levelIndex("2"));
		}

		// With no character in use the map opens character selection; with one it stays.
		[Fact]
		public void DefaultCharacter()
		{
			// Built directly instead of through Map, so that only Magnet0, not a character, is in
			// use.
			new Game("Map", g =>
			{
				InventoryStateModel inventory = g.Get<InventoryStateModel>();
				inventory.IncreaseQuantity("BennyHipster", 1);
				inventory.IncreaseQuantity("Magnet0", 1);
				inventory.SetItemInUse("Magnet0");
			});
			Assert.Equal("CharacterSelection", Application.loadedLevelName);
			Assert.Null(GameObject.Find("MapGuiControl"));
			// A normal Map stays on the map after 2 frames.
			Map().Run("frames 2");
			Assert.Equal("Map", Application.loadedLevelName);
			Assert.NotNull(GameObject.Find("MapGuiControl"));
		}

		// Currency panels show comma-formatted balances; add buttons give +10 HARD and +5000 SOFT.
		[Fact]
		public void Wallet()
		{
			Game game = Map(g =>
			{
				Give(g, Currency.Type.HARD, 1000);
				Give(g, Currency.Type.SOFT, 1234567);
			});
			// Print renders the scene as text, with balances shown using thousands separators.
			string shown = game.Print();
			Assert.Contains("OscarsAmount \"1,000\"", shown);
			Assert.Contains("CoinsAmount \"1,234,567\"", shown);
			// Each add button adds a fixed amount: 1000 + 10 = 1010 HARD and 1234567 + 5000 =
			// 1239567 SOFT.
			game.Run("click CurrencyPanels onButtonAddOscars", "click CurrencyPanels onButtonAddCoins");
			shown = game.Print();
			Assert.Contains("OscarsAmount \"1,010\"", shown);
			Assert.Contains("CoinsAmount \"1,239,567\"", shown);
		}

		// MapUIPopupControl enables map clicks on Awake, even when disabled before activation.
		[Fact]
		public void PopupControl()
		{
			// The scene is opened only so the engine is running; the popup object is built by
			// hand.
			Map();
			GameObject go = new GameObject("Popup");
			// Because the object is inactive, Unity delays Awake until SetActive(true), so the
			// flag set in between is reset then.
			go.SetActive(false);
			MapUIPopupControl popup = go.AddComponent<MapUIPopupControl>();
			popup.mapClicksDisabled = true;
			go.SetActive(true);
			Assert.False(popup.mapClicksDisabled);
		}

		// Each logo fades alpha smoothly 0 -> 0.25 -> 0 and up again, never leaving that range.
		[Fact]
		public void ParallaxLogos()
		{
			Game game = Map();
			// stage counts half-cycles per logo: even stages wait for alpha to rise to 0.24, near
			// the 0.25 peak, and odd stages wait for it to fall to 0.01.
			int[] stage = new int[3];
			float[] last = new float[3];
			for (int frame = 0; frame < 700; frame++)
			{
				game.Run("frames 1");
				for (int i = 0; i < 3; i++)
				{
					float a = Game.Find<SpriteRenderer>("Logo" + i).color.a;
					Assert.InRange(a, 0f, 0.2501f);
					// A per-frame change capped at 0.01 rules out jumps in the fade.
					Assert.InRange(a - last[i], -0.01f, 0.01f);
					last[i] = a;
					if (stage[i] % 2 == 0 ? a >= 0.24f : a <= 0.01f)
					{
						stage[i]++;
					}
				}
			}
			// At least 3 stage changes within 700 frames means each logo rose, fell and began
			// rising again.
			Assert.All(stage, s => Assert.True(s >= 3));
		}

		// Rule: the back stack calls the top handler, drops it only when it returns true; a map load clears it.
		[Fact]
		public void BackButtonStack()
		{
			Game game = Map();
			BackButtonManager back = game.Get<BackButtonManager>();
			string calls = "";
			// Handlers stack, with "d" on top. The first back calls d, which returns true and is
			// dropped; the next two call k, which returns false and stays, giving "dkk".
			back.AddBackButtonHandler(() => { calls += "k"; return false; });
			back.AddBackButtonHandler(() => { calls += "d"; return true; });
			game.Run("back", "back", "back");
			Assert.Equal("dkk", calls);
			// While k remains on top, back never reaches the exit prompt.
			Assert.False(Gui.ExitGamePanel.activeSelf);
			LevelLoader.LoadMap();
			game.Run("frames 1");
			// After the reload one handler is left, and back opens the exit prompt again.
			Assert.Equal(1, back.Count);
			game.Run("back");
			Assert.True(Gui.ExitGamePanel.activeSelf);
		}

		// Rule: currency never goes below zero; a refused decrease changes nothing.
		[Fact]
		public void CurrencyFloor()
		{
			Game game = Map(g => Give(g, Currency.Type.HARD, 5));
			CurrencyStateModel currency = game.Get<CurrencyStateModel>();
			// From 5 HARD, both an increase of -6 and a decrease of 6 are refused and the balance
			// stays 5; a decrease of exactly 5 succeeds, so reaching zero is allowed.
			Assert.False(currency.IncreaseCurrency(Currency.Type.HARD, -6));
			Assert.False(currency.DecreaseCurrency(GameElementData.CreateCurrency(Currency.Type.HARD, 6)));
			Assert.Equal(5, Amount(game, Currency.Type.HARD));
			Assert.True(currency.DecreaseCurrency(GameElementData.CreateCurrency(Currency.Type.HARD, 5)));
			Assert.Equal(0, Amount(game, Currency.Type.HARD));
		}

		// Rule: BuyItem pays costs[0] (short: no change), adds currency packs, grants IAP items only when paid.
		[Fact]
		public void StoreBuy()
		{
			Game game = Map(g => Give(g, Currency.Type.SOFT, 4999));
			IStoreManager store = game.Get<IStoreManager>();
			InventoryStateModel inventory = game.Get<InventoryStateModel>();
			// Reads the result inside Done and returns it at once, so code stays null unless Done
			// fires before BuyItem returns.
			Func<string, BuyItemResultCode?> buy = id =>
			{
				BuyItemResultCode? code = null;
				store.BuyItem(id, CurrencyType.AutoDetect).Done(r => code = r.resultCode);
				return code;
			};
			// At 4999 SOFT the purchase is refused with no charge and no item.
			Assert.Equal(BuyItemResultCode.InsufficientCurrency, buy("CasCasualkovich"));
			Assert.Null(inventory.GetItem("CasCasualkovich"));
			Assert.Equal(4999, Amount(game, Currency.Type.SOFT));

			Give(game, Currency.Type.SOFT, 1);
			Give(game, Currency.Type.HARD, 10);
			// The seeded balances let both buys succeed, leaving 0 HARD and 5000 SOFT. CoinPack1
			// is credited as currency and never stored as an inventory item.
			Assert.Equal(BuyItemResultCode.Success, buy("CasCasualkovich"));
			Assert.NotNull(inventory.GetItem("CasCasualkovich"));
			Assert.Equal(BuyItemResultCode.Success, buy("CoinPack1"));
			Assert.Equal(0, Amount(game, Currency.Type.HARD));
			Assert.Equal(5000, Amount(game, Currency.Type.SOFT));
			Assert.Null(inventory.GetItem("CoinPack1"));

			// Without a queued billing answer this item's purchase fails and grants nothing;
			// queuing Success makes the next purchase succeed and add it.
			Assert.Equal(BuyItemResultCode.Failed, buy("KawaiChan"));
			Assert.Null(inventory.GetItem("KawaiChan"));
			((BillingService)game.Get<IBillingService>()).SetNextPurchaseAnswer(BillingResult.Status.Success);
			Assert.Equal(BuyItemResultCode.Success, buy("KawaiChan"));
			Assert.NotNull(inventory.GetItem("KawaiChan"));
		}
	}
}
