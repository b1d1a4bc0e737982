using UnityEngine;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// The level's singleton: speed, score, multiplier, high score, revive purchase, powerup
	/// durations and the level config. Its Start starts the level (gameInitialized), and a death
	/// opens the revive offer. The run itself (running, lanes, pickups, death) raises its events
	/// through the hubs from outside.
	/// Add it to the level scene before the other level scripts, so it awakes first.
	/// </summary>
	public class GameRuntime : GameView
	{
		public static GameRuntime Runtime { get; private set; }

		[Inject] public GameConfigModel gameConfig { get; set; }
		[Inject] public CurrencyStateModel currencyState { get; set; }
		[Inject] public LevelStateModel levelState { get; set; }
		[Inject] public ProgressStateModel progressState { get; set; }
		[Inject] public DeltaDNAManagerEvents dnaEvents { get; set; }

		// Set by the scene (defaults to the level picked on the map).
		public string levelId = LevelLoader.selectedLevel;
		public bool tutorial;
		public float speed = 10f;
		public float speedMultiplier = 1f;
		public bool isReviveVideoWatched;

		private LevelConfigData _config;
		private bool _highScoreRaised;

		public float runScore { get; private set; }
		public float totalMultiplier { get; private set; }
		public int highScore { get; private set; }

		public float Score { get { return runScore; } }
		public float modifiedSpeed { get { return speed * speedMultiplier; } }
		public bool IsTutorial { get { return tutorial; } }
		public int reviveCost { get { return gameConfig.reviveCost; } }
		private string HighScoreKey { get { return "HighScore_" + levelId; } }

		public LevelConfigData currentLevelConfig
		{
			get
			{
				if (_config == null || _config.id != levelId)
				{
					_config = gameConfig.GetLevelConfig(levelId);
				}
				return _config;
			}
		}

		protected override void Awake()
		{
			Runtime = this;
			base.Awake();
			highScore = PlayerPrefs.GetInt(HighScoreKey, 0);
			ResetRun();
			CoreEvents core = CoreEventManager.Events;
			core.scoreIncreased += OnScoreIncreased;
			core.scoreMultiplierIncreased += OnMultiplierIncreased;
			core.softCurrencyCollected += OnSoftCurrencyCollected;
			core.hardCurrencyCollected += OnHardCurrencyCollected;
			core.levelRestart += ResetRun;
			GameEventManager.Events.levelEnd += OnLevelEnd;
			GameEventManager.Events.playerDeath += OnPlayerDeath;
			GameEventManager.Events.tutorialEnd += OnTutorialEnd;
		}

		protected override void Start()
		{
			base.Start();
			CoreEventManager.Events.gameInitialized();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// The level is over: the hubs start fresh for the next one.
			if (Runtime == this)
			{
				Runtime = null;
				CoreEventManager.Reset();
				GameEventManager.Reset();
			}
		}

		public bool IsHighScore()
		{
			return Score > highScore;
		}

		public float GetPowerupDuration(Powerup.Type type)
		{
			return gameConfig.GetPowerupDuration(type.ToString());
		}

		/// <summary>
		/// True when the HARD balance covers a revive; otherwise deficiency is what is missing.
		/// </summary>
		public bool CheckHardCurrencyRequirements(out int deficiency)
		{
			deficiency = reviveCost - currencyState.GetCurrencyAmount(Currency.Type.HARD);
			if (deficiency <= 0)
			{
				deficiency = 0;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Pays a revive in HARD. After an IAP (purchased) the bought pack has just topped the
		/// balance up to the cost. The caller raises playerRevive.
		/// </summary>
		public void BuyRevive(bool purchased)
		{
			if (currencyState.DecreaseCurrency(GameElementData.CreateCurrency(Currency.Type.HARD, reviveCost)))
			{
				dnaEvents.TransactionEvent("Revive", 1, "Revive", "revive", reviveCost, "HARD", purchased ? "IAP" : "GRIND", "revive", "PURCHASE");
			}
		}

		private void ResetRun()
		{
			runScore = 0f;
			totalMultiplier = 1f;
			_highScoreRaised = false;
			isReviveVideoWatched = false;
		}

		private void OnScoreIncreased(float value)
		{
			runScore += value;
			if (!_highScoreRaised && highScore > 0 && runScore > highScore)
			{
				_highScoreRaised = true;
				CoreEventManager.Events.highScoreReached();
			}
		}

		private void OnMultiplierIncreased(float value)
		{
			totalMultiplier += value;
		}

		// Coins and Edgars picked up in the run go to the player's balance.
		private void OnSoftCurrencyCollected(Currency currency, int value)
		{
			currencyState.IncreaseCurrency(Currency.Type.SOFT, value);
		}

		private void OnHardCurrencyCollected(Currency currency, int value)
		{
			currencyState.IncreaseCurrency(Currency.Type.HARD, value);
		}

		// A death opens the revive offer; its countdown's end (endIdle) ends the run.
		private void OnPlayerDeath(PlayerController player)
		{
			LevelUI.instance.SetState(LevelUI.State.REVIVE1);
		}

		private void OnTutorialEnd()
		{
			tutorial = false;
		}

		/// <summary>
		/// A finished run (WIN or LOSE) keeps the high score and the level's stars; a quit does not.
		/// </summary>
		private void OnLevelEnd(RunEndScreen.State state)
		{
			if (state == RunEndScreen.State.QUIT)
			{
				return;
			}
			if (IsHighScore())
			{
				highScore = (int)Score;
				PlayerPrefs.SetInt(HighScoreKey, highScore);
			}
			ObjectiveProgressBar bar = LevelUI.instance != null ? LevelUI.instance.objectiveProgressBar : null;
			int stars = bar != null && bar.objective != null ? bar.objective.stars : 0;
			levelState.SetLevelProgress(levelId, Objective.ProgressType.OBJECTIVE_STARS, stars);
			int level;
			if (stars > 0 && int.TryParse(levelId, out level))
			{
				progressState.SetMaxLevel(level);
			}
		}
	}
}
