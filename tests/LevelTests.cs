/*
 * Drives the Level scene through the Game harness and checks the level's run HUD, pause and
 * countdown, powerup bars, revive and run-end flows, objectives, moving obstacles, lane waypoints
 * and the next-friend indicator. Each test builds a new Game, which loads the scene for
 * LevelLoader.selectedLevel and runs the optional setup callback given with it. Events are raised
 * straight through the static CoreEventManager and GameEventManager hubs. Time moves only through
 * the host's frames command, so the frame counts in the asserts are exact. The static shortcuts
 * are properties, so every read picks up the current scene's singletons, which RunEnd relies on
 * after loading the level a second time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using TabTale;
using TabTale.RunnerCore;
using TabTale.RunnerCore.HollywoodRush;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The tests share static hubs and singletons, so they depend on the assembly setting in
	/// Game.cs that runs them one at a time.
	/// </summary>
	public class LevelTests
	{
		/// <summary>
		/// Read anew on each use: after a reload it is the new scene's LevelUI, and after Continue
		/// leaves for the map it is null.
		/// </summary>
		private static LevelUI Ui
		{
			get { return LevelUI.instance; }
		}

		private static CoreEvents Core
		{
			get { return CoreEventManager.Events; }
		}

		private static GameEvents Ev
		{
			get { return GameEventManager.Events; }
		}

		private static PlayerController Player
		{
			get { return PlayerController.player; }
		}

		/// <summary>
		/// Sets the level before the Game is built, because the scene loader reads it when the
		/// scene starts. The callback goes with the scene name to Program.Start; the tests use it
		/// for wallet, prefs, inventory, settings and social setup that the scene must already see.
		/// </summary>
		private static Game Level(Action<Game> beforeScene = null, string level = "1")
		{
			LevelLoader.selectedLevel = level;
			return new Game("Level", beforeScene);
		}

		/// <summary>
		/// The START button moves the UI from START to RUN and shows the run HUD, as RunHud checks.
		/// </summary>
		private static Game Started(Action<Game> beforeScene = null, string level = "1")
		{
			return Level(beforeScene, level).Run("click LevelUI ButtonStart");
		}

		/// <summary>
		/// A null from Find counts as not shown; the tests use this both for hidden panels and for
		/// objects removed from the scene.
		/// </summary>
		private static bool Active(string name)
		{
			return GameObject.Find(name) != null;
		}

		private static void Coins(int n)
		{
			// n is the amount of the event. The HUD counter and any coin objective both add it up.
			Core.softCurrencyCollected(new Currency(), n);
		}

		private static float Z(Component c)
		{
			return c.transform.position.z;
		}

		// z travelled back over n frames.
		private static float Moved(Game game, Component c, int n)
		{
			// Positive when the object moved toward smaller z. For example, z 35.5 before and 25.5
			// after 30 frames gives 10.
			float z = Z(c);
			game.Run("frames " + n);
			return z - Z(c);
		}

		// START, then the run HUD; texts follow events; multiplier tilt; fame boost colours; tutorial slide-in
		[Fact]
		public void RunHud()
		{
			Game game = Level();
			Assert.Equal(LevelUI.State.START, Ui.state);
			Assert.False(Active("ScorePanel"));
			game.Run("click LevelUI ButtonStart");
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			foreach (string panel in new[] { "ScorePanel", "CurrencyPanel", "PauseButton", "Avatar", "ObjectiveProgressBar" })
			{
				Assert.True(Active(panel), panel);
			}
			// 120.7 shows as "120", so the score text drops the fraction.
			Core.scoreIncreased(120.7f);
			Coins(3);
			string print = game.Print();
			Assert.Contains("Score \"120\"", print);
			Assert.Contains("SoftCurrency \"3\"", print);
			// An increase of 1 shows "x 2", so the shown multiplier starts from 1. The text is
			// tilted 8 frames after the event and level again 15 frames later.
			Core.scoreMultiplierIncreased(1f);
			game.Run("frames 8");
			Assert.Equal("x 2", Ui.multiplierText.text);
			Assert.NotEqual(0f, Ui.multiplierText.transform.localEulerAngles.z);
			game.Run("frames 15");
			Assert.Equal(0f, Ui.multiplierText.transform.localEulerAngles.z);
			// The fame boost turns both the multiplier and the score text to the power colour; its
			// expiry brings back the default colour.
			Core.powerupCollected((int)Powerup.Type.FAME_BOOST);
			game.Run("frames 20");
			Assert.Equal(Ui.multiplierPowerColor, Ui.multiplierText.color);
			Assert.Equal(Ui.multiplierPowerColor, Ui.scoreText.color);
			Core.powerupExpired((int)Powerup.Type.FAME_BOOST);
			game.Run("frames 20");
			Assert.Equal(Ui.multiplierDefaultColor, Ui.multiplierText.color);
			Assert.Equal(Ui.multiplierDefaultColor, Ui.scoreText.color);
			// With the tutorial flag set, a restart hides the score and currency panels. The first
			// distance event places the score panel at x 540, and it slides to 0 within 20 frames.
			// The currency panel stays hidden until the first coin.
			GameRuntime.Runtime.tutorial = true;
			Core.levelRestart();
			Assert.False(Active("ScorePanel") || Active("CurrencyPanel"));
			Core.distanceRan(1f);
			Assert.Equal(540f, Ui.scorePanel.rootPanel.anchoredPosition.x);
			game.Run("frames 20");
			Assert.Equal(0f, Ui.scorePanel.rootPanel.anchoredPosition.x);
			Assert.False(Active("CurrencyPanel"));
			Coins(1);
			Assert.True(Active("CurrencyPanel"));
		}

		// Pause screen with audio paused; resume counts down back to RUN; the back key pauses and resumes
		[Fact]
		public void PauseAndCountdown()
		{
			Game game = Started();
			// Pausing also pauses MasterAudio. Resume goes through COUNT rather than straight to
			// RUN, and 50 frames are enough for the countdown to finish and unpause the audio.
			game.Run("click LevelUI ButtonPause");
			Assert.Equal(LevelUI.State.PAUSE, Ui.state);
			Assert.True(Active("PauseScreen"));
			Assert.True(MasterAudio.everythingPaused);
			game.Run("click LevelUI ButtonResume");
			Assert.Equal(LevelUI.State.COUNT, Ui.state);
			Assert.True(Active("CountDown"));
			game.Run("frames 50");
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			Assert.False(Active("CountDown") || Active("PauseScreen"));
			Assert.False(MasterAudio.everythingPaused);
			// The back key pauses with fromTap false, unlike the pause button. A second back acts
			// as resume and starts the countdown.
			game.Run("back");
			Assert.Equal(LevelUI.State.PAUSE, Ui.state);
			Assert.True(Active("PauseScreen"));
			Assert.False(Ui.pauseScreen.fromTap);
			game.Run("back");
			Assert.Equal(LevelUI.State.COUNT, Ui.state);
		}

		// Rule: pause is refused while counting, idling at the end, reviving or run over; the countdown steps 2, 1, 0 then RUN
		[Fact]
		public void PauseRefusalsAndCountdownSteps()
		{
			Game game = Started();
			int pauses = 0;
			// Counts runPause events from here on; only the first button press below may raise
			// one.
			Core.runPause += () => pauses++;
			game.Run("click LevelUI ButtonPause", "click LevelUI ButtonResume");
			// A pause pressed during the countdown is refused and the state stays COUNT.
			Ui.ButtonPause();
			Assert.Equal(LevelUI.State.COUNT, Ui.state);
			int start = game.Log.Length;
			List<int> shown = new List<int>();
			int frames = 0;
			// Steps one frame at a time and records each change of the visible counter index. The
			// 100-frame cap stops a countdown that never ends from looping forever.
			for (; Ui.state == LevelUI.State.COUNT && frames < 100; frames++)
			{
				game.Run("frames 1");
				int i = Ui.counterList.FindIndex(c => c.activeSelf);
				if (i >= 0 && (shown.Count == 0 || shown[shown.Count - 1] != i))
				{
					shown.Add(i);
				}
			}
			// The counters show from index 2 down to 0 with one pause_countdown sound each, the
			// whole countdown takes 46 frames, and no counter stays visible afterwards.
			Assert.Equal(new[] { 2, 1, 0 }, shown);
			Assert.Equal(46, frames);
			Assert.Equal(3, game.Log.Substring(start).Split("PlaySound pause_countdown").Length - 1);
			Assert.False(Ui.counterList.Any(c => c.activeSelf));
			// SetState forces each state directly. ButtonPause must leave it unchanged and show
			// only that state's own screen, and the count of pauses stays at one.
			foreach (LevelUI.State s in new[] { LevelUI.State.END_IDLE, LevelUI.State.REVIVE1, LevelUI.State.RUN_OVER })
			{
				Ui.SetState(s);
				Ui.ButtonPause();
				Assert.Equal(s, Ui.state);
				Assert.False(Active("PauseScreen"));
				Assert.Equal(s == LevelUI.State.REVIVE1, Active("ReviveScreen"));
				Assert.Equal(s == LevelUI.State.RUN_OVER, Active("RunEndScreen"));
			}
			Assert.Equal(1, pauses);
		}

		// A powerup shows a bar in the next slot; the same type resets it; expired bars go and the rest repack; run end returns all
		[Fact]
		public void PowerupBars()
		{
			Game game = Started();
			Core.powerupCollected((int)Powerup.Type.BUBBLE);
			Core.powerupCollected((int)Powerup.Type.MAGNET);
			// activeBars keeps collection order, so index 0 is the first powerup. Bars are taken
			// from the pool starting at PowerupBar5, and the second bar sits at slot 1 of
			// powerupBarPositions.
			PowerupBar bubble = Ui.activeBars[0];
			PowerupBar magnet = Ui.activeBars[1];
			Assert.Equal("PowerupBar5", bubble.rootPanel.name);
			Assert.Equal("PowerupBar4", magnet.rootPanel.name);
			Assert.True(Active("PowerupBar5") && Active("PowerupBar4"));
			Assert.Equal(Ui.powerupBarPositions[1], magnet.rootPanel.anchoredPosition);
			// The bubble starts at 8 and the magnet at 10. After 45 frames the bubble reads 7.
			Assert.Equal("8", bubble.timeText.text);
			Assert.Equal("10", magnet.timeText.text);
			game.Run("frames 45");
			Assert.Equal("7", bubble.timeText.text);
			// Collecting a type that already has a bar resets that bar to 8 rather than taking a
			// second bar.
			Core.powerupCollected((int)Powerup.Type.BUBBLE);
			Assert.Equal("8", bubble.timeText.text);
			Assert.Equal(2, Ui.activeBars.Count);
			// After 245 more frames the bubble has run out while the magnet is still shown. The
			// magnet then moves down into slot 0.
			game.Run("frames 245");
			Assert.False(Active("PowerupBar5"));
			Assert.Equal(new[] { magnet }, Ui.activeBars);
			Assert.Equal(Ui.powerupBarPositions[0], magnet.rootPanel.anchoredPosition);
			// A LOSE run end hands every active bar back, so the pool holds all six again.
			Ev.runEnd(RunEndScreen.State.LOSE);
			Assert.Empty(Ui.activeBars);
			Assert.Equal(6, Ui.inactiveBars.Count);
			Assert.False(Active("PowerupBar4"));
		}

		// Rule: six types fill the six slots, NONE takes none, bars stand still while dead, and a middle expiry repacks in order
		[Fact]
		public void PowerupBarPool()
		{
			Game game = Started();
			Powerup.Type[] types = { Powerup.Type.MAGNET, Powerup.Type.BUBBLE, Powerup.Type.SHOES, Powerup.Type.DOUBLE_STARS, Powerup.Type.SUPER_COSTUME, Powerup.Type.FAME_BOOST };
			// NONE is collected last and must take no bar, so after the six real types the pool is
			// empty and activeBars follows the collection order.
			foreach (Powerup.Type t in types.Append(Powerup.Type.NONE))
			{
				Core.powerupCollected((int)t);
			}
			Assert.Empty(Ui.inactiveBars);
			Assert.Equal(types, Ui.activeBars.Select(b => b.type));
			// While the player is dead, 120 frames expire no bar. After the revive, 245 frames
			// expire only BUBBLE.
			Ev.playerDeath(Player);
			game.Run("frames 120");
			Assert.Equal(6, Ui.activeBars.Count);
			Ev.playerRevive(Player);
			game.Run("frames 245");
			Assert.Equal(types.Where(t => t != Powerup.Type.BUBBLE), Ui.activeBars.Select(b => b.type));
			// The remaining bars keep their order, and each one moves to the position of its new
			// index.
			for (int i = 0; i < Ui.activeBars.Count; i++)
			{
				Assert.Equal(Ui.powerupBarPositions[i], Ui.activeBars[i].rootPanel.anchoredPosition);
			}
			Assert.Single(Ui.inactiveBars);
		}

		// A death opens the revive offer; revive with HARD; short of HARD the first covering pack goes to billing (unpaid: unlocked; paid: revived); revive by video; each at normal speed; the offer's countdown ends the run
		[Fact]
		public void Revive()
		{
			// The wallet gets 15 HARD before the scene starts. A revive costs 10, leaving 5.
			Game game = Started(g => g.Get<CurrencyStateModel>().IncreaseCurrency(Currency.Type.HARD, 15));
			CurrencyStateModel wallet = game.Get<CurrencyStateModel>();
			Ev.playerDeath(Player);
			Assert.Equal(LevelUI.State.REVIVE1, Ui.state);
			Assert.True(Active("ReviveScreen"));
			game.Run("click LevelUI ButtonRevive");
			Assert.Equal(5, wallet.GetCurrencyAmount(Currency.Type.HARD));
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			Assert.Equal(PlayerState.RUNNING, Player.state);
			// A revive shows WhiteFlash, which is gone 30 frames later.
			Assert.True(Active("WhiteFlash"));
			game.Run("frames 30");
			Assert.False(Active("WhiteFlash"));
			Ev.playerDeath(Player);
			// With only 5 HARD the revive has to buy a pack. The log shows the playlists paused
			// before the billing call for hr_hard_20, which fails unless a different answer is
			// set.
			int start = game.Log.Length;
			game.Run("click LevelUI ButtonRevive");
			string log = game.Log.Substring(start);
			int locked = log.IndexOf("MasterAudio.PauseAllPlaylists");
			Assert.InRange(locked, 0, log.IndexOf("Billing: PurchaseItem hr_hard_20 -> Failed"));
			// After the failed purchase the lock screen lifts by itself, the time scale is back to
			// 1, and the offer stays open with the wallet unchanged.
			Assert.Contains("AUTO UNLOCK SCREEN!", log);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Active("LockScreenPanel"));
			Assert.Equal(LevelUI.State.REVIVE1, Ui.state);
			Assert.Equal(5, wallet.GetCurrencyAmount(Currency.Type.HARD));
			// With the next purchase set to succeed, the pack is added and the revive spends 10: 5
			// + 20 − 10 = 15.
			game.Get<BillingService>().SetNextPurchaseAnswer(BillingResult.Status.Success);
			game.Run("click LevelUI ButtonRevive");
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(15, wallet.GetCurrencyAmount(Currency.Type.HARD));
			Ev.playerDeath(Player);
			// The video reward revives without spending HARD and marks the video as watched.
			game.Run("click LevelUI ButtonReviveVideoReward");
			Assert.True(GameRuntime.Runtime.isReviveVideoWatched);
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			Assert.Equal(PlayerState.RUNNING, Player.state);
			Assert.False(Active("LockScreenPanel"));
			Assert.Equal(1f, Time.timeScale);
			// Left alone, the offer's own countdown ends the run within 160 frames, and the end
			// screen shows Run over.
			Ev.playerDeath(Player);
			game.Run("frames 160");
			Assert.Equal(LevelUI.State.RUN_OVER, Ui.state);
			Assert.Contains("Title \"Run over\"", game.Print());
		}

		// End screens by outcome and end idle; Try again restarts; Continue saves and goes to the map with a due interstitial; Back to menu quits
		[Fact]
		public void RunEnd()
		{
			Game game = Started(g =>
			{
				// A high score of 100 for level 1 is stored before the scene starts, so the 50
				// below is not a new high score.
				PlayerPrefs.SetInt("HighScore_1", 100);
				Dress(g);
			});
			Core.scoreIncreased(50f);
			Coins(4);
			// endIdle with 50 points and 4 coins reaches no star. The screen shows Run over and
			// Try again, with no badge and no Continue.
			Ev.endIdle();
			string print = game.Print();
			Assert.Contains("Title \"Run over\"", print);
			Assert.Contains("Score \"50\"", print);
			Assert.True(Active("ButtonTryAgain"));
			Assert.False(Active("HighScoreBadge") || Active("ButtonContinue"));
			// The player is deactivated to check that Try again turns it back on, along with a
			// zero score, zero coins and a fresh objective.
			Player.gameObject.SetActive(false);
			game.Run("click LevelUI ButtonTryAgain");
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			Assert.True(Active("Player"));
			Assert.Equal(0f, GameRuntime.Runtime.Score);
			print = game.Print();
			Assert.Contains("SoftCurrency \"0\"", print);
			Assert.Contains("Progress \"0 / 10\"", print);
			// 10 coins reach level 1's first star, so the end screen reads Level complete! with
			// Continue. 150 beats the stored 100, so the badge shows.
			Coins(10);
			Core.scoreIncreased(150f);
			Ev.endIdle();
			Assert.Contains("Title \"Level complete!\"", game.Print());
			Assert.True(Active("HighScoreBadge") && Active("ButtonContinue"));
			// After 1800 frames, Continue saves one star and the high score of 150, shows the
			// interstitial and loads the map, leaving no LevelUI.
			game.Run("frames 1800", "click LevelUI ButtonContinue");
			Assert.Equal(1, game.Get<LevelStateModel>().GetLevelProgress("1", Objective.ProgressType.OBJECTIVE_STARS).value);
			Assert.Equal(150, PlayerPrefs.GetInt("HighScore_1"));
			Assert.Contains("Ads: interstitial at interstitial shown", game.Log);
			Assert.Null(LevelUI.instance);
			Assert.Equal("Map", Application.loadedLevelName);

			// A second Game loads the level again; Ui now reads the new scene's LevelUI. Try again
			// after 1800 frames restarts only once the interstitial is done.
			game = Started(Dress);
			game.Run("frames 1800");
			Ev.runEnd(RunEndScreen.State.LOSE);
			game.Run("click LevelUI ButtonTryAgain");
			Assert.Contains("I N T E R S T I T I A L  D O N E", game.Log);
			Assert.Equal(LevelUI.State.RUN, Ui.state);
			// A second press while the interstitial is pending restarts once, not again at its end.
			game.Run("frames 1800");
			Ev.runEnd(RunEndScreen.State.LOSE);
			// Counts restarts from here on. Two quick presses must give exactly one restart within
			// 2 frames.
			int restarts = 0;
			Core.levelRestart += () => restarts++;
			Ui.ButtonTryAgain();
			Ui.ButtonTryAgain();
			game.Run("frames 2");
			Assert.Equal(1, restarts);
			Ev.runEnd(RunEndScreen.State.LOSE);
			// Back to menu leaves the level for the map.
			game.Run("click LevelUI ButtonBackToMenu");
			Assert.Equal("Map", Application.loadedLevelName);
		}

		// A character in use, so the map stays open.
		private static void Dress(Game game)
		{
			// Called from the setup callbacks, so the inventory is already in place when the level
			// starts.
			InventoryStateModel inventory = game.Get<InventoryStateModel>();
			inventory.IncreaseQuantity("BennyHipster", 1);
			inventory.SetItemInUse("BennyHipster");
		}

		// The level's sound and music buttons flip the settings, their icons and the mute state
		[Fact]
		public void SoundAndMusic()
		{
			// ToggleMusic before the scene turns music off, so the level starts with the playlist
			// muted and the pause screen shows MusicOff.
			Game game = Started(g => g.Get<SettingsStateModel>().ToggleMusic());
			SettingsStateModel settings = game.Get<SettingsStateModel>();
			Assert.True(MasterAudio.playlistMuted);
			game.Run("click LevelUI ButtonPause");
			Assert.True(Active("MusicOff") && !Active("MusicOn"));
			// Each button flips only its own setting: music goes back on and the playlist is
			// unmuted, while sound goes off and the Sound bus is muted. Each icon pair then shows
			// just one of its two.
			game.Run("click LevelUI ButtonToggleMusic", "click LevelUI ButtonToggleSound");
			Assert.True(settings.MusicOn());
			Assert.False(settings.SoundOn());
			Assert.False(MasterAudio.playlistMuted);
			Assert.Contains("Sound", MasterAudio.mutedBuses);
			Assert.True(Active("MusicOn") && Active("SoundOff") && !Active("SoundOn") && !Active("MusicOff"));
		}

		// Coins fill level 1's objective: stars at 10, 20 and 30 with the progress and segment texts; it stops at three
		[Fact]
		public void ObjectiveBar()
		{
			Game game = Started();
			List<int> stars = new List<int>();
			Ev.objectiveStarReached += s => stars.Add(s);
			// Level 1's objective counts coins, with stars at 10, 20 and 30. Progress is shown
			// against the next threshold, together with what is left of the current segment: 4 of
			// 10 leaves 6.
			Coins(4);
			Assert.Contains("Progress \"4 / 10\"\n    SegmentLeft \"6 coins\"", game.Print());
			Coins(6);
			Assert.Contains("Progress \"10 / 20\"\n    SegmentLeft \"10 coins\"", game.Print());
			Assert.True(Active("Star1") && !Active("Star2"));
			// At 19 of 20 one coin is left, and the unit is singular.
			Coins(9);
			Assert.Contains("SegmentLeft \"1 coin\"", game.Print());
			// 1 + 10 + 10 takes 19 to 40, yet progress shows 30 / 30. The count stops at the third
			// threshold, and no fourth star event is raised.
			Coins(1);
			Coins(10);
			Coins(10);
			Assert.Equal(new[] { 1, 2, 3 }, stars);
			Assert.Contains("Progress \"30 / 30\"", game.Print());
			Assert.True(Active("Star3"));
			Assert.Equal(3, Ui.objectiveProgressBar.objective.stars);
		}

		// Rule: each objective type counts only its own events (powerup-coin type only while its powerup is active; required state)
		[Fact]
		public void ObjectiveTypes()
		{
			Started();
			// One objective for each type, all with thresholds 10/20/30 and MAGNET as their
			// powerup, and all fed the same events below.
			Dictionary<ObjectiveDescription.Type, Objective> all = new Dictionary<ObjectiveDescription.Type, Objective>();
			foreach (ObjectiveDescription.Type t in Enum.GetValues(typeof(ObjectiveDescription.Type)))
			{
				all[t] = Watch(t, Powerup.Type.MAGNET);
			}
			// USE_POWERUP watches SHOES instead, so the SHOES pickup is the one it counts.
			all[ObjectiveDescription.Type.USE_POWERUP] = Watch(ObjectiveDescription.Type.USE_POWERUP, Powerup.Type.SHOES);
			// A RUN objective that requires SLIDING. The player never slides here, so it stays at
			// 0.
			Objective sliding = Watch(ObjectiveDescription.Type.RUN, Powerup.Type.NONE, PlayerState.SLIDING);
			Coins(3);
			Core.distanceRan(2.5f);
			Core.obstacleJumpAvoided(null);
			Core.obstacleRollAvoided(null);
			Core.scoreMultiplierIncreased(1f);
			Core.powerupCollected((int)Powerup.Type.SHOES);
			Core.runDuration(0.5f);
			Core.chaseStart();
			Ev.boxCollected(null);
			Core.hardCurrencyCollected(new Currency(), 2);
			Core.powerupCollected((int)Powerup.Type.MAGNET);
			Coins(4);
			Core.powerupExpired((int)Powerup.Type.MAGNET);
			Coins(5);
			// Listed in the enum's order of types. The first coin type counts all 3 + 4 + 5 = 12
			// coins, while the fifth counts only the 4 collected between MAGNET's pickup and its
			// expiry. Distance gives 2.5, and the duration event gives 0.5.
			float[] expected = { 12f, 2.5f, 1f, 1f, 4f, 1f, 1f, 0.5f, 1f, 1f, 2f, 2f };
			Assert.Equal(expected, all.OrderBy(p => p.Key).Select(p => p.Value.progress));
			Assert.Equal(0f, sliding.progress);
			string[] units = { "coins", "meters", "obstacles", "obstacles", "coins", "fan likes", "powerups", "seconds", "chases", "units", "units", "units" };
			Assert.Equal(units, all.OrderBy(p => p.Key).Select(p => p.Value.GetUnitsString()));
			// The multiplier objective stands at 1 of 10, so 9 are left, counted in fan likes.
			Assert.Equal("9 fan likes", all[ObjectiveDescription.Type.GET_SCORE_MULTIPLIER].GetSegmentLeftMessage());
		}

		private static Objective Watch(ObjectiveDescription.Type type, Powerup.Type powerup, PlayerState state = PlayerState.NONE)
		{
			// Builds an objective outside the level. SubscribeToEvents hooks it to the hubs, so it
			// counts every later event until it is unsubscribed.
			Objective o = new Objective();
			o.description = new ObjectiveDescription { type = type, oneStarAmount = 10, twoStarAmount = 20, threeStarAmount = 30, powerupType = powerup, requiredState = state };
			o.SubscribeToEvents();
			return o;
		}

		// Rule: thresholds are cumulative; each star raises its event and a new segment from 0; the third clamps, reports 1 and stops
		[Fact]
		public void ObjectiveThresholds()
		{
			Level();
			// The level's own objective is detached, so only the watched objective raises
			// objective events.
			Ui.objectiveProgressBar.objective.UnsubscribeFromEvents();
			Objective o = Watch(ObjectiveDescription.Type.RUN, Powerup.Type.NONE);
			List<string> events = new List<string>();
			// Each entry records the segment, the fraction of that segment and the progress text.
			// Invariant formatting keeps 0.5 written with a dot.
			Ev.objectiveProgressed += (segment, fraction, text) => events.Add(FormattableString.Invariant($"{segment} {fraction} {text}"));
			Ev.objectiveStarReached += s => events.Add("star " + s);
			// runStart raises the first report: segment 1 at 0 of 10.
			Core.runStart();
			Core.distanceRan(5f);
			// 5 + 4 = 9 leaves 1 meter to the first star.
			Core.distanceRan(4f);
			Assert.Equal("1 meter", o.GetSegmentLeftMessage());
			// 1 reaches 10, giving star 1 and then segment 2 from 0 at 10/20. 5 gives 15 (0.5).
			// The next 5 reaches 20, giving star 2 and segment 3. 12 makes 32, which is clamped to
			// 30 with fraction 1 and star 3. The final 1 and the direct call add nothing.
			foreach (float d in new[] { 1f, 5f, 5f, 12f, 1f })
			{
				Core.distanceRan(d);
			}
			o.OnDistanceRun(1f);
			string[] expected = { "1 0 0 / 10", "1 0.5 5 / 10", "1 0.9 9 / 10", "star 1", "2 0 10 / 20", "2 0.5 15 / 20", "star 2", "3 0 20 / 30", "3 1 30 / 30", "star 3" };
			Assert.Equal(expected, events);
			Assert.Equal(3, o.stars);
			Assert.Equal(30f, o.progress);
		}

		// The triggered moving obstacle moves back along its lane; death, third star and end idle stop it; pickups bounce; disabling leaves the mover
		[Fact]
		public void MovingObstacleMoves()
		{
			Game game = Started();
			MovingObstacle o = Game.Find<MovingObstacle>("MovingObstacle");
			Collider body = Player.GetComponent<Collider>();
			// The obstacle starts at z 35.5. With the player at z 30, one frame is enough to set
			// it off.
			Assert.Equal(35.5f, Z(o), 3);
			Player.transform.position = new Vector3(0f, 0f, 30f);
			game.Run("frames 1");
			Assert.True(o.animator.GetBool("Trigger"));
			// Once triggered, it moves 10 back in 30 frames and stays on its lane at x 0, y 0.
			Assert.Equal(10f, Moved(game, o, 30), 2);
			Assert.Equal(new Vector3(0f, 0f, Z(o)), o.transform.position);
			// Star 2 does not stop it (1 in 3 frames). Star 3, end idle and death each stop it. It
			// is triggered again before each later stop, so every stop is tested from a moving
			// state.
			Ev.objectiveStarReached(2);
			Assert.Equal(1f, Moved(game, o, 3), 2);
			Ev.objectiveStarReached(3);
			Assert.Equal(0f, Moved(game, o, 3));
			o.Trigger(body, 0f);
			Ev.endIdle();
			Assert.Equal(0f, Moved(game, o, 3));
			o.Trigger(body, 0f);
			Ev.playerDeath(Player);
			Assert.Equal(0f, Moved(game, o, 3));
			// A child pickup is placed on the pickup layer under the obstacle. The obstacle's
			// bounce must skip it, while the scene's Coin bounces up, then lands at height 0
			// within another 60 frames.
			Pickup coin = Game.Find<Pickup>("Coin");
			GameObject own = new GameObject("OwnCoin");
			own.layer = Pickup.Layer;
			own.transform.SetParent(o.transform, false);
			Pickup ownPickup = own.AddComponent<Pickup>();
			own.AddComponent<BoxCollider>().isTrigger = true;
			o.Trigger(body, 0f);
			game.Run("frames 14");
			Assert.False(ownPickup.bouncing);
			Assert.True(coin.bouncing && coin.transform.position.y > 0f && coin.transform.position.z < 20f);
			game.Run("frames 60");
			Assert.False(coin.bouncing);
			Assert.Equal(0f, coin.transform.position.y);
			o.Trigger(body, 0f);
			// Deactivating and reactivating the obstacle leaves it standing still even after a
			// trigger.
			o.gameObject.SetActive(false);
			o.gameObject.SetActive(true);
			Assert.Equal(0f, Moved(game, o, 3));
			o.Trigger(body, 0f);
			// Death followed by a revive removes the triggered obstacle from the scene.
			Ev.playerDeath(Player);
			Ev.playerRevive(Player);
			Assert.False(Active("MovingObstacle"));
		}

		// The moving bouncer starts ahead by its offset; triggered it moves back along its lane; death, third star, end idle stop it; revive clears it
		[Fact]
		public void MovingBouncerMoves()
		{
			Game game = Started();
			MovingBouncer b = Game.Find<MovingBouncer>("MovingBouncer");
			Collider body = Player.GetComponent<Collider>();
			// It starts at z 50.5 in the x −2 lane. The player at z 45 in the same lane sets it
			// off.
			Assert.Equal(new Vector3(-2f, 0f, 50.5f), b.transform.position);
			Player.transform.position = new Vector3(-2f, 0f, 45f);
			game.Run("frames 1");
			Assert.Equal(10f, Moved(game, b, 30), 2);
			Assert.Equal(-2f, b.transform.position.x);
			// The third star and end idle stop it. A fresh trigger after end idle moves it again
			// (1 in 3 frames). Death stops it, and the revive removes it.
			Ev.objectiveStarReached(3);
			Assert.Equal(0f, Moved(game, b, 3));
			b.Trigger(body, 0f);
			Ev.endIdle();
			Assert.Equal(0f, Moved(game, b, 3));
			b.Trigger(body, 0f);
			Assert.Equal(1f, Moved(game, b, 3), 2);
			Ev.playerDeath(Player);
			Assert.Equal(0f, Moved(game, b, 3));
			Ev.playerRevive(Player);
			Assert.False(Active("MovingBouncer"));
		}

		// The timed obstacle's trigger sits speed x timeOffset earlier (not stacked); the player sets it off with no shift
		[Fact]
		public void TimedTrigger()
		{
			Game game = Started();
			TimedTriggerableObstacle t = Game.Find<TimedTriggerableObstacle>("TimedTriggerableObstacle");
			// The trigger starts at z 55. At speed 20, Initialize moves it 5 earlier to 50, and
			// the second call does not shift it again.
			Assert.Equal(55f, t.triggerObject.position.z, 3);
			GameRuntime.Runtime.speed = 20f;
			t.Initialize();
			t.Initialize();
			Assert.Equal(50f, t.triggerObject.position.z, 3);
			// The player at z 50 sets it off, and the obstacle itself stays at (2, 0, 60).
			Player.transform.position = new Vector3(2f, 0f, 50f);
			game.Run("frames 1");
			Assert.True(t.animator.GetBool("Trigger"));
			Assert.Equal(new Vector3(2f, 0f, 60f), t.transform.position);
		}

		// Lane positions with a height path forwards and backwards, step, side step, ground level and height above it
		[Fact]
		public void WaypointPositions()
		{
			Level();
			// After Ramp, the middle lane's height rises from 0 at z 0 to 5 at z 50 and falls back
			// to 0 at z 100.
			Waypoint w = Ramp();
			// From z 10, a step of 10 lands at z 20 with height 2 read off the path.
			Assert.Equal(new Vector3(0f, 2f, 20f), w.GetPosition(new Vector3(0f, 0f, 10f), 10f));
			// Backwards from 70, a step of 10 lands at 60 with height 4.
			Assert.Equal(new Vector3(0f, 4f, 60f), w.GetPosition(new Vector3(0f, 0f, 70f), 10f, Direction.BACKWARDS));
			Vector3 step, up;
			// The step position drops the small x offset and the 1 of height, and up is the unit y
			// vector.
			w.GetStepPosition(new Vector3(0.3f, 1f, 10f), 10f, out step, out up);
			Assert.Equal(new Vector3(0f, 0f, 10f), step);
			Assert.Equal(new Vector3(0f, 1f, 0f), up);
			bool turning;
			float width;
			// Side-stepping right from x 0.2 lands at x 2 with no turn. The width is 0.3 here and
			// 0.4 from x −0.1 going left, which is the distance to ±0.5 on the side moved toward.
			Vector3 side = w.GetSideStepPosition(new Vector3(0.2f, 0f, 10f), w.rightWaypoint, 10f, 2f, Direction.FORWARD, Direction.RIGHT, out turning, out width);
			Assert.False(turning);
			Assert.Equal(new Vector3(2f, 0f, 10f), side);
			Assert.Equal(0.3f, width, 4);
			w.GetSideStepPosition(new Vector3(-0.1f, 0f, 10f), w.leftWaypoint, 10f, 2f, Direction.FORWARD, Direction.LEFT, out turning, out width);
			Assert.Equal(0.4f, width, 4);
			// When a curve is passed, the left step from x −0.5 lands at x −4 and z 110.
			Vector3 curved = w.GetSideStepPosition(new Vector3(-0.5f, 0f, 10f), w.leftWaypoint, 10f, 2f, Direction.FORWARD, Direction.LEFT, out turning, out width, AnimationCurve.Linear(0f, 0f, 1f, 1f));
			Assert.Equal(-4f, curved.x, 3);
			Assert.Equal(110f, curved.z, 3);
			// Once the lane has its own left turn path, the side step reports turning and returns
			// zero.
			w.leftTurnPath = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			Assert.Equal(Vector3.zero, w.GetSideStepPosition(Vector3.zero, w.leftWaypoint, 10f, 2f, Direction.FORWARD, Direction.LEFT, out turning, out width));
			Assert.True(turning);
			// The ground level drops the x offset and takes y 2.5 at z 25, so the height above it
			// is 7 − 2.5 = 4.5.
			Assert.Equal(new Vector3(0f, 2.5f, 25f), w.GetGroundLevel(new Vector3(0.3f, 7f, 25f)));
			Assert.Equal(4.5f, w.GetDistanceFromGroundLevel(new Vector3(0.3f, 7f, 25f)), 4);
		}

		/// <summary>
		/// Replaces the middle lane's forward path for the rest of that Game.
		/// </summary>
		private static Waypoint Ramp()
		{
			Waypoint w = Game.Find<Waypoint>("LaneMiddle");
			w.forwardPath = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(50f, 5f), new Keyframe(100f, 0f));
			return w;
		}

		// Rule: before the path the height is left as it is, past its end the last height holds; a moved lane's step uses its new origin
		[Fact]
		public void WaypointPathEnds()
		{
			Level();
			Waypoint w = Ramp();
			// z −20 lies before the path, so y 1 is kept and only z moves on by 10.
			Assert.Equal(new Vector3(0f, 1f, -10f), w.GetPosition(new Vector3(0f, 1f, -20f), 10f));
			// 95 + 10 = 105 lies past the last key at 100, so the height takes the last value, 0.
			Assert.Equal(new Vector3(0f, 0f, 105f), w.GetPosition(new Vector3(0f, 3f, 95f), 10f));
			// The lane moves 10 forward. The step at z 50 is read against the new origin, and up
			// is still unit y.
			w.transform.position += new Vector3(0f, 0f, 10f);
			Vector3 step, up;
			w.GetStepPosition(new Vector3(0f, 0f, 50f), 10f, out step, out up);
			Assert.Equal(new Vector3(0f, 1f, 0f), up);
			// After UpdatePosition, backwards from 80 lands at 70 with height 4, the same height
			// that 60 gave before the move.
			w.UpdatePosition();
			Assert.Equal(new Vector3(0f, 4f, 70f), w.GetPosition(new Vector3(0f, 0f, 80f), 10f, Direction.BACKWARDS));
			// A turned lane's width planes turn with it.
			w.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			w.UpdatePosition();
			bool turning;
			float width;
			w.GetSideStepPosition(w.transform.position, w.rightWaypoint, 0f, 0f, Direction.FORWARD, Direction.RIGHT, out turning, out width);
			// Measured from the lane's own position, the width is the full 0.5.
			Assert.Equal(0.5f, width, 4);
		}

		// Signed in, friends' points to pass follow the score and move on as they are passed; then the run score; big pictures replace the placeholder
		[Fact]
		public void FriendIndicator()
		{
			// Picture files 16 and 10 wide. Only the 16-wide one replaces the placeholder; f1's
			// 10-wide picture leaves the placeholder in place.
			string big = Png(16);
			string small = Png(10);
			Game game = Started(g =>
			{
				SocialService social = g.Get<SocialService>();
				social.friends.First(f => f.id == "f3").pictureUrl = "file://" + big;
				social.friends.First(f => f.id == "f1").pictureUrl = "file://" + small;
				// Scores are refreshed for level 3 before the scene reads them.
				g.Get<ISocialSync>().RefreshRelationsScores("3");
			});
			NextFriendIndicator n = Ui.avatarPanel;
			// The friends to pass come in the order f4, f2, f1, f3, followed by a last entry that
			// has no friend.
			Assert.Equal(new[] { "f4", "f2", "f1", "f3", null }, n.friendScoreData.Select(f => f.data == null ? null : f.data.id));
			game.Run("frames 6");
			// The text shows the points still needed to pass the next friend. At 200 it reads 360,
			// so that friend is at 560. At 601 it reads 599, so the next friend is at 1200.
			Core.scoreIncreased(100f);
			Assert.Equal(Path.GetFileNameWithoutExtension(big), n.image.sprite.name);
			Core.scoreIncreased(100f);
			Assert.Equal("360", n.scoreText.text);
			Core.scoreIncreased(400f);
			Assert.Equal("avatar_placeholder", n.image.sprite.name);
			Core.scoreIncreased(1f);
			Assert.Equal("599", n.scoreText.text);
			// The three 5000 increases pass the remaining friends, one per event. Once none is
			// left, the text shows the run score itself: 15611.
			foreach (int i in Enumerable.Range(0, 3))
			{
				Core.scoreIncreased(5000f);
			}
			Core.scoreIncreased(10f);
			Assert.Equal("15611", n.scoreText.text);
			// A restart and a new run start the list again from the first friend, so 200 shows 360
			// once more.
			Core.levelRestart();
			Core.runStart();
			Core.scoreIncreased(100f);
			Core.scoreIncreased(100f);
			Assert.Equal("360", n.scoreText.text);
			File.Delete(big);
			File.Delete(small);

			// When signed out, the score panel shows but the friend indicator does not.
			Started(g => g.Get<SocialService>().loggedIn = false);
			Assert.True(Active("ScorePanel"));
			Assert.False(Active("NextFriendIndicator"));
		}

		// Rule: friends without a score for the level are dropped; the player's high score takes its place in the order; one friend passed per score event
		[Fact]
		public void NextFriendOrder()
		{
			// Level 2 with a stored high score of 1000.
			Started(g => PlayerPrefs.SetInt("HighScore_2", 1000), "2");
			NextFriendIndicator n = Ui.avatarPanel;
			// Ordered by score from high to low. The entry with no friend data is the player's
			// 1000, and friends with no level-2 score are missing from the list.
			Assert.Equal(new[] { 5200, 2500, 1000, 800 }, n.friendScoreData.Select(f => f.score));
			Assert.Equal(new[] { "f3", "f1", null, "f2" }, n.friendScoreData.Select(f => f.data == null ? null : f.data.id));
			// One entry is passed per score event, so the zero increases still count. The text
			// stays empty until the fourth event shows 5200 − 3000 = 2200.
			Core.scoreIncreased(3000f);
			Core.scoreIncreased(0f);
			Core.scoreIncreased(0f);
			Assert.Equal("", n.scoreText.text);
			Core.scoreIncreased(0f);
			Assert.Equal("2200", n.scoreText.text);
		}

		// A PNG header (signature and IHDR) of the given width, 12 px high.
		private static string Png(int width)
		{
			// A unique name in the temp folder, so repeated runs never clash; FriendIndicator
			// deletes both files at the end.
			string path = Path.Combine(Path.GetTempPath(), "friend" + width + "_" + Guid.NewGuid().ToString("N") + ".png");
			byte[] bytes = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, (byte)width, 0, 0, 0, 12, 8, 6, 0, 0, 0 };
			File.WriteAllBytes(path, bytes);
			return path;
		}
	}
}
