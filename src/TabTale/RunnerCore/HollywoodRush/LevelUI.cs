/*
 * Drives the in-level interface of a runner game: the score, currency and multiplier readouts, the
 * power-up timer bars, the pause, revive and run-end screens, the resume countdown, and a lock
 * screen that freezes time around purchases and rewarded videos. Core and game event hooks
 * registered in Awake feed the counters and move a small state machine whose SetState hides every
 * panel and then shows only what the new state needs. Per-frame work runs through the multicast
 * updater delegate, which Update invokes. Handlers join and leave the updater as animations start
 * and finish, and most are removed before being added so that each runs at most once per frame.
 * Revive can be paid with hard currency, a store pack or a rewarded video. Leaving the level or
 * retrying may first dispatch an interstitial request.
 */
using System;
using System.Collections.Generic;
using Stores;
using UnityEngine;
using UnityEngine.UI;
using TabTale.Publishing;

namespace TabTale.RunnerCore.HollywoodRush
{
    public class LevelUI : GameView
    {
        /// <summary>
        /// Length of the resume countdown in timer units. CountDown lowers the timer by twice the
        /// unscaled frame time, so the counter shows 2, 1 and 0 in turn and ends at -1, about 1.55
        /// seconds in all.
        /// </summary>
        public const float CountDownCooldown = 2.1f;

		
		[Header("Game Config")]
		public float uiShineDuration;
		public float uiShineRotationSpeed;
		public float uiProgressSpeed;
		public float uiPowerupDuration;
		public float uiCountDownStartScale;
		public float reviveDuration;

		[Header("Sprite Assets")]
		public Sprite magnetIcon;
		public Sprite doubleIcon;
		public Sprite shoesIcon;
		public Sprite costumeIcon;
		public Sprite carIcon;
		public Sprite coinIcon;
		public Sprite edgarIcon;

		/// <summary>
		/// Filled in Start with only the store entries that sell hard currency, kept in config
		/// order. The revive purchase picks from this list.
		/// </summary>
		private List<ItemConfigData> hardCurrencyPacks = new List<ItemConfigData>();

		[Inject]
        public ItemConfigModel itemConfigModel { get; set; }

        [Inject]
        public CurrencyStateModel currencyState { get; set; }

        [Inject]
        public RequestInterstitialSignal requestInterstitialSignal { get; set; }

        [Inject]
        public InterstitialDoneSignal interstitialDoneSignal { get; set; }

		[Inject]
		public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }

		[Inject]
		public IRewardedAds rewardedAds { get; set; }

		[Inject]
		public RewardedAdResultSignal rewardedAdResultSignal { get; set; }

		[Inject]
		public SettingsStateModel settingState { get; set; }

		[Inject]
		public PlayerStateModel playerState { get; set; }

		[Inject]
		public ServerTime serverTime { get; set; }

		[Inject]
		public IStoreManager storeManager { get; set; }

		[Inject]
		public SettingsStateModel settingsStateModel { get; set; }

		[Inject]
		public GameConfigModel gameConfig { get; set; }

		/// <summary>
		/// Copies the injected game config into the public fields. It is called from Start, after
		/// injection, so that code reading these fields, such as instance.uiCountDownStartScale,
		/// sees config values rather than inspector values.
		/// </summary>
		private void CacheFromGameConfig()
		{
			uiShineDuration = gameConfig.uiShineDuration;
			uiShineRotationSpeed = gameConfig.uiShineRotationSpeed;
			uiProgressSpeed = gameConfig.uiProgressSpeed;
			uiPowerupDuration = gameConfig.uiPowerupDuration;
			uiCountDownStartScale = gameConfig.uiCountDownStartScale;
			reviveDuration = gameConfig.reviveDuration;
		}

		public State state
		{
			get { return _state; }
		}
		private State _state;
		private static LevelUI _instance;
		/// <summary>
		/// Returns the instance Awake registered, or finds one in the scene if Awake has not run
		/// yet. Awake destroys any later duplicate, so callers reach only the first one.
		/// </summary>
		public static LevelUI instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<LevelUI>();
				}
				return _instance;
			}
		}

		[Header("Panel")]
		public PauseScreen pauseScreen;
		public GameObject soundStateOn;
		public GameObject soundStateOff;
		public GameObject musicStateOn;
		public GameObject musicStateOff;
		public ReviveScreen reviveScreen;

		#region SoundBehaviour
		/// <summary>
		/// settingState offers only a toggle, so the setter flips it only when the requested value
		/// differs. This keeps repeated sets from undoing each other, and only then refreshes the
		/// icons and the audio bus.
		/// </summary>
		public bool sound
		{
			get { return settingState.SoundOn(); }
			set
			{
				if (value != settingState.SoundOn ())
				{
					settingState.ToggleSound ();
					SetSoundState (value);
				}
			}
        }

		public bool music
		{
			get
			{
				return settingState.MusicOn();
			}
			set
			{
				if (value != settingState.MusicOn())
				{
					settingState.ToggleMusic ();
					SetMusicState (value);
				}
			}
		}

		/// <summary>
		/// Both icons are hidden first and one is then shown, so exactly one of the on and off
		/// objects stays active. The "Sound" bus is muted or unmuted to match.
		/// </summary>
		void SetSoundState(bool value)
		{
			soundStateOn.SetActive(false);
			soundStateOff.SetActive(false);
			if (value) 
			{
				soundStateOn.SetActive(true);
				DarkTonic.MasterAudio.MasterAudio.UnmuteBus("Sound");
			}
			else
			{
				soundStateOff.SetActive(true);
				DarkTonic.MasterAudio.MasterAudio.MuteBus("Sound");
			}
		}

		/// <summary>
		/// Works the same way as SetSoundState, but for the music icons and the MasterAudio
		/// playlist.
		/// </summary>
		void SetMusicState(bool value)
		{
			musicStateOn.SetActive(false);
			musicStateOff.SetActive(false);
			if(value)
			{
				musicStateOn.SetActive(true);
				DarkTonic.MasterAudio.MasterAudio.UnmutePlaylist();
			}
			else
			{
				musicStateOff.SetActive(true);
				DarkTonic.MasterAudio.MasterAudio.MutePlaylist();
			}
		}
		

		public void ButtonToggleSound()
		{
			sound = !sound;
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
        }

		public void ButtonToggleMusic()
		{
			music = !music;
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
		}
		#endregion

		[Header("Run Over Panel (End Screen)")]
		public RunEndScreen runEndScreen;
		public Text softCurrencyText;
		private int _softCurrencyCount;
		private float _scoreCount;

		[Header("Color Fader")]
		public ColorFader whiteFlash;


		/// <summary>
		/// One anchored position per active-bar slot. Active bar i is placed at
		/// powerupBarPositions[i], so the array needs as many entries as bars can be active at
		/// once.
		/// </summary>
		public Vector2[] powerupBarPositions;
		/// <summary>
		/// inactiveBars is a pool of hidden bars. activeBars holds the ones on screen in slot
		/// order, and bars move between the two lists rather than being created or destroyed.
		/// </summary>
		public List<PowerupBar> inactiveBars = new List<PowerupBar>(6);
		public List<PowerupBar> activeBars = new List<PowerupBar>(6);

		[Header("Objective Progress Bar")]
		public ObjectiveProgressBar objectiveProgressBar;

		/// <summary>
		/// Multicast per-frame callback invoked by Update. It starts as CoreEventManager.IdleVoid
		/// so Update can invoke it before any handler joins. Handlers use the remove-then-add
		/// pattern so each is present once.
		/// </summary>
		public VoidDelegate updater;

        /// <summary>
        /// False while a rewarded revive video is pending, which stops ScreenUnlock from resuming
        /// the playlists under the ad.
        /// </summary>
        private bool videoDone = true;
        private float _endIdleTimer;

		public Panel pauseButton;
		public Panel currencyPanel;
        public Panel scorePanel;
        public NextFriendIndicator avatarPanel;

		public AnimationCurve multiplierAnimationCurve;
		public float multiplierAnimationDuration;
		private float _multiplierAnimationTimer;
		public float multiplierRotateAngle = 20;
		public float tempMultiplierScale = 1.5f;
		private float _rotationDirection = 1;

		/// <summary>
		/// Hard-currency shortfall reported by CheckHardCurrencyRequirements. It is used to choose
		/// the store pack offered for a revive.
		/// </summary>
		public int lastDeficiency;

		public Panel lockScreenPanel;
		public Text lockText;
		public Button lockButtonComponent;
		public VoidDelegate lockButtonDelegate;
		/// <summary>
		/// Time scale to restore when the lock screen is dismissed. ScreenLock stores it;
		/// ScreenUnlock reads it.
		/// </summary>
		private float _cachedTimeScale;
		private bool _didPressTryAgain = false;

		public Text scoreText;
		public Text multiplierText;

		private Transform _multiplierTransform;
		public Color multiplierDefaultColor;
		public Color multiplierPowerColor;
		private Color _multiplierStateColor;
		private Color _multiplierUpdateColor;
		public Color multiplierUpdateFanColor;
		public Color multiplierUpdateFanPowerColor;

		/// <summary>
		/// Activatables still being driven each frame. Each one leaves the list once its Update
		/// returns true.
		/// </summary>
		public List<IActivatable> _updateList = new List<IActivatable>();

		/// <summary>
		/// Last countdown digit shown. CountDown refreshes the counter only when the rounded-up
		/// timer falls below it.
		/// </summary>
		private float _lastValue;

		#region Count Down
		public List<GameObject> counterList;
		public RectTransform group;

		private float _currentCountDownTimer;
		public float growSpeed;
		#endregion

		#region Unity Function
		/// <summary>
		/// Registers the instance, wires every event handler and starts disabled. Update therefore
		/// does nothing until OnGameInitialized sets enabled to true. The audio icons are synced
		/// here from the stored settings.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (_instance == null)
			{
				_instance = this;
			}
			if (_instance != this)
			{
				Destroy(gameObject);
			}

            updater = CoreEventManager.IdleVoid;

			SetSoundState (settingState.SoundOn());
			SetMusicState (settingState.MusicOn());

			CoreEventManager.Events.runStart += OnRunStart;
			CoreEventManager.Events.softCurrencyCollected += OnSoftCurrencyCollected;
			CoreEventManager.Events.scoreIncreased += OnScoreIncresed;
			CoreEventManager.Events.levelRestart += OnLevelRestart;
			CoreEventManager.Events.highScoreReached += OnHighScoreReached;
			CoreEventManager.Events.scoreMultiplierIncreased += OnScoreMultiplierIncreased;
			CoreEventManager.Events.gameInitialized += OnGameInitialized;
			GameEventManager.Events.runEnd += OnRunEnd;
			GameEventManager.Events.playerDeath += OnPlayerDeath;
			GameEventManager.Events.playerRevive += OnPlayerRevive;
			CoreEventManager.Events.powerupCollected += OnPowerupCollected;
			CoreEventManager.Events.powerupExpired += OnPowerupExpired;

			GameEventManager.Events.endIdle += ForceEndIdleUpdater;

			GameEventManager.Events.tutorialStart += OnTutorialStart;
			GameEventManager.Events.tutorialEnd += OnTutorialEnd;

			pauseScreen.backButtonManager.AddBackButtonHandler(pauseScreen.OnBackButton);

			enabled = false;
		}

        /// <summary>
        /// Base Start runs first, then the config cache, then the store filter. The filter walks
        /// backwards so that each Remove leaves the entries still to be checked at their indexes.
        /// It keeps only entries in the STORE category whose item type is Currency and whose type
        /// key is "HARD".
        /// </summary>
        protected override void Start()
        {
            base.Start();
            CacheFromGameConfig();

            hardCurrencyPacks = itemConfigModel.GetAllConfigs() as List<ItemConfigData>;

            for (int i = hardCurrencyPacks.Count-1; i >= 0; i--) {
                if (hardCurrencyPacks [i].category != ItemCategories.STORE.ToString ()) {
                    hardCurrencyPacks.Remove (hardCurrencyPacks [i]);
                } else {
                    if (hardCurrencyPacks [i].itemType != ItemType.Currency) {
                        hardCurrencyPacks.Remove (hardCurrencyPacks [i]);
                    } else {
                        if (hardCurrencyPacks [i].itemTypeKey != "HARD") {
                            hardCurrencyPacks.Remove (hardCurrencyPacks [i]);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Runs only while the component is enabled. Besides the level's own updater, it drives the
		/// objective bar's and revive screen's updaters every frame.
		/// </summary>
		private void Update()
		{
			updater();
            objectiveProgressBar.updater ();
            reviveScreen.updater();
		}
		#endregion

        #region Power up Bar
        /// <summary>
        /// Walks backwards because finished bars are removed in place. A bar whose Update returns
        /// true is hidden, returned to the pool, and the remaining bars are packed into the lowest
        /// slots. For example, if slot 0 expires while slots 1 and 2 are active, those two move to
        /// slots 0 and 1.
        /// </summary>
        private void UpdatePowerupBars()
		{
			for (int i = activeBars.Count - 1; i >= 0; i--)
			{
				if (activeBars[i].Update())
				{
					activeBars[i].Hide();
					inactiveBars.Add(activeBars[i]);
					activeBars.RemoveAt(i);

					UpdateBarPositions();
				}
			}
		}

		private void UpdateBarPositions()
		{
			for (int i = 0, len = activeBars.Count; i < len; i++)
			{
				activeBars[i].rootPanel.anchoredPosition = powerupBarPositions[i];
			}
		}

		/// <summary>
		/// A power-up of a type already shown only gets its bar's duration replaced and keeps its
		/// slot. Otherwise the last pooled bar takes the next free slot, activeBars.Count - 1 after
		/// the add, and is shown.
		/// </summary>
		public void ActivatePowerupBar(Powerup.Type type, float duration)
		{
			PowerupBar bar = null;
			for (int i = 0, len = activeBars.Count; i < len; i++)
			{
				if (activeBars[i].type == type)
				{
					bar = activeBars[i];
					bar.duration = duration;
					return;
				}
			}

			bar = inactiveBars[inactiveBars.Count - 1];
			inactiveBars.RemoveAt(inactiveBars.Count - 1);
			activeBars.Add(bar);

			bar.rootPanel.anchoredPosition = powerupBarPositions[activeBars.Count - 1];
			bar.type = type;
			bar.duration = duration;
			bar.Show();
		}
		#endregion

		#region Update List - for activatables like UI animations that remain while waiting for something else to finish
		/// <summary>
		/// The element is activated each time, but it joins the list and hooks UpdateActivatables
		/// only when it is not already listed. Re-activating a running animation therefore does not
		/// double its updates.
		/// </summary>
		public void Activate(IActivatable element)
		{
			element.Activate();

			if (!_updateList.Contains(element))
			{
				_updateList.Add(element);
				updater -= UpdateActivatables;
				updater += UpdateActivatables;    
			}
		}

		/// <summary>
		/// The deactivated element joins the same list, so UpdateActivatables keeps updating it
		/// until its Update returns true, as long as UpdateActivatables is in the updater.
		/// </summary>
		public void Deactivate(IActivatable element)
		{
			element.Deactivate();

			if (!_updateList.Contains(element))
			{
				_updateList.Add(element);
			}
		}

		/// <summary>
		/// Unhooks itself once the list is empty, so an idle HUD costs no per-frame list walk.
		/// Activate hooks it back when needed.
		/// </summary>
		private void UpdateActivatables()
		{
			for (int i = _updateList.Count - 1; i >= 0; i--)
			{
				if (_updateList[i].Update())
				{
					_updateList.RemoveAt(i);
				}
			}

			if (_updateList.Count == 0)
			{
				updater -= UpdateActivatables;
			}
		}
		#endregion

		#region State Machine
		public void SetState(State newState)
		{
			// Pause is refused while the run is over, reviving, idling at the end or counting down,
			// before any panel is hidden. This stops a pause, for example from the back button, from
			// hiding those screens or restarting the countdown.
			if (newState == State.PAUSE && (_state == State.RUN_OVER || _state == State.REVIVE1 || _state == State.END_IDLE || _state == State.COUNT)) {
				return;
			}
			// DeactivateAll runs before the switch, so each case only shows its own panels. _state
			// is assigned after the switch, so an unknown value throws and leaves the previous
			// state in place.
			DeactivateAll();
			switch (newState)
			{
				case State.START:
					break;
				case State.RUN:
					if (settingState.MusicOn())
					{
						DarkTonic.MasterAudio.MasterAudio.ResumePlaylist();
					}

					objectiveProgressBar.gameObject.SetActive(true);

					// During the tutorial these panels stay hidden. The tutorial handlers instead
					// slide the score and currency panels in on the first distance and the first
					// coin.
					if(!GameRuntime.Runtime.IsTutorial)
					{
						scorePanel.Show();
						avatarPanel.Show();

						pauseButton.Show();	
						currencyPanel.Show();
					}
						
					CoreEventManager.Events.runResume();
					break;
				case State.PAUSE:
					CoreEventManager.Events.runPause();
					DarkTonic.MasterAudio.MasterAudio.PauseEverything();
					pauseScreen.gameObject.SetActive(true);
					break;
				case State.COUNT:
					StartCountDown();
					break;
				case State.REVIVE1:
					reviveScreen.gameObject.SetActive(true);

					currencyPanel.Show();
					scorePanel.Show();
					objectiveProgressBar.gameObject.SetActive(true);
					break;
				case State.END_IDLE:
					break;
				case State.RUN_OVER:
					runEndScreen.gameObject.SetActive(true);
					objectiveProgressBar.gameObject.SetActive(true);
					break;
				case State.OBJECTIVE:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			_state = newState;
		}

		/// <summary>
		/// Ends the run as a win if the objective star was reached, otherwise as a loss. The runEnd
		/// event is then handled by OnRunEnd along with any other listeners.
		/// </summary>
		public void ForceEndIdleUpdater()
		{
			if (objectiveProgressBar.isStarAchieved)
			{
				GameEventManager.Events.runEnd(RunEndScreen.State.WIN);
			}
			else
			{
				GameEventManager.Events.runEnd(RunEndScreen.State.LOSE);
			}
		}

		/// <summary>
		/// Hides every screen and HUD panel a state can show, including the lock screen. This is
		/// the common starting point for SetState.
		/// </summary>
		private void DeactivateAll()
		{
			runEndScreen.gameObject.SetActive(false);
			pauseScreen.gameObject.SetActive(false);
        
			
			avatarPanel.Hide();
            pauseButton.Hide();
			currencyPanel.Hide();
			scorePanel.Hide();
			
			objectiveProgressBar.gameObject.SetActive(false);
			reviveScreen.gameObject.SetActive(false);

			lockScreenPanel.Hide();
		}
		#endregion

		#region Button Delegates
		public void ButtonStart()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			CoreEventManager.Events.runStart();
		}

		public void ButtonPause()
		{
			// Marks this pause as coming from the on-screen button, for the pause screen to read.
			pauseScreen.fromTap = true;
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			SetState(State.PAUSE);
		}

		public void ButtonResume()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			// Resuming goes through the countdown, and EndCountDown then switches to RUN.
			SetState(State.COUNT);
		}

		public void ButtonBackToMenu()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");

			// The time scale is reset before the quit events so that the map and anything reacting
			// to the events run at normal speed.
			Time.timeScale = 1;

			GameEventManager.Events.runEnd(RunEndScreen.State.QUIT);
		    GameEventManager.Events.levelEnd(RunEndScreen.State.QUIT);
		}

		[Inject]
		public DeltaDNAManagerEvents deltaDNAManagerEvents { get; set; }

		public void ButtonRevive()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
		    deltaDNAManagerEvents.UIInteractionEvent("Revive", "ReviveShop");
			// With enough hard currency, the revive is bought at once. Otherwise the screen is
			// locked, time is frozen, and the first store pack whose quantity covers the shortfall
			// is bought. Revive is then decided in OnRevivePurchaseDone.
			if (GameRuntime.Runtime.CheckHardCurrencyRequirements (out lastDeficiency))
			{
				// Revive Run with Hard money
				GameRuntime.Runtime.BuyRevive(false);
				GameEventManager.Events.playerRevive(PlayerController.player);
			}
			else
			{
				ScreenLock();

                string packId = GetFirstReviveCurrencyRecomendedPack (lastDeficiency);
                if(packId != string.Empty)
                {
                    storeManager.BuyItem (packId, CurrencyType.AutoDetect).Done (result => OnRevivePurchaseDone (result));
                }

			}
		}

		/// <summary>
		/// On success the lock is lifted and the revive is granted with true rather than false as
		/// in the direct hard-currency path. On failure, or with no IAP result, timeScale is set to
		/// 1 and then locked and unlocked. ScreenLock caches that 1 and ScreenUnlock restores it
		/// unless the state is PAUSE, so the level resumes at normal speed and the lock panel ends
		/// hidden.
		/// </summary>
		private void OnRevivePurchaseDone(BuyItemResult res)
		{
			if (res.purchaseIAPResult != null) 
			{
				if (res.purchaseIAPResult.result == BillingResult.Status.Success) 
				{
					ScreenUnlock ();
                    GameRuntime.Runtime.BuyRevive (true);
					GameEventManager.Events.playerRevive(PlayerController.player);
				} 
				else 
				{
					Time.timeScale = 1f;
					ScreenLock ();
					ScreenUnlock ();
				}
			}
			else
			{
				Time.timeScale = 1f;
				ScreenLock ();
				ScreenUnlock ();
			}

		}

		public void DispatchVideoRewardSignal(GameElementType rewardType, string key, int amount = 1)
		{
			GameElementData data = new GameElementData(rewardType, key, amount);
			// request rewarded ad flow
			requestRewardedAdsSignal.Dispatch(data);
		}

		public void ButtonLockContinue()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			ScreenUnlock();
		}

		/// <summary>
		/// The cached scale defaults to 1 and takes the current Time.timeScale only when cacheTime
		/// is true. ScreenLock(false) therefore makes the next unlock restore normal speed. Time is
		/// then frozen and the playlists are paused.
		/// </summary>
		public void ScreenLock(bool cacheTime = true)
		{
			lockScreenPanel.Show();

            _cachedTimeScale = 1f;
			if (cacheTime)
            {
				_cachedTimeScale = Time.timeScale;
			}

			Time.timeScale = 0;
			DarkTonic.MasterAudio.MasterAudio.PauseAllPlaylists();
		}

		/// <summary>
		/// Changes the lock text and sets the lock button's delegate to ScreenUnlockRevive, so that
		/// button grants the revive.
		/// </summary>
		public void ScreenLockWatched()
		{
			lockText.text = "Revive Rewarded!";
			lockButtonDelegate = ScreenUnlockRevive;
		}

		/// <summary>
		/// Hides the video button so it can't be used twice, unlocks, revives the player, then
		/// resumes the playlists directly whether or not videoDone is set.
		/// </summary>
		public void ScreenUnlockRevive()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			reviveScreen.videoReward.gameObject.SetActive(false);
			ScreenUnlock ();
			GameEventManager.Events.playerRevive(PlayerController.player);
			DarkTonic.MasterAudio.MasterAudio.ResumeAllPlaylists();
		}

		/// <summary>
		/// While paused, the time scale is left as it is, so the pause is not undone. The playlists
		/// resume only when no rewarded video is pending.
		/// </summary>
		public void ScreenUnlock()
		{
			if (_state != State.PAUSE) {
				Time.timeScale = _cachedTimeScale;
			}
			lockScreenPanel.Hide();
			if (videoDone)
			{
				DarkTonic.MasterAudio.MasterAudio.ResumeAllPlaylists();
			}
			Debug.LogWarning("AUTO UNLOCK SCREEN!");
		}

		public void ScreenTapUnlock()
		{
			ScreenUnlock ();
			Debug.LogWarning("TAP UNLOCK SCREEN!");
		}

		public void SetLockScreenText(string text)
		{
			lockText.text = text;
		}

		[Inject]
		public InterstitialChecker interstitialChecker { get; set; }

		/// <summary>
		/// Reports the level as won, then goes to the map, allowing an interstitial on the way.
		/// </summary>
		public void ButtonContinue()
		{
		Debug.LogError(" = = = = = = = C O N T I N U E = = = = = = = = ");
		GameEventManager.Events.levelEnd(RunEndScreen.State.WIN);

		DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("RunEndEnd");

		Debug.LogError(" = = = = = = = C O N T I N U E   C L I C K E D = = = = = = = = " + interstitialChecker.ShouldDisplayInterstitial());

		GoToMap(true);
		}

		public void ButtonTryAgain()
		{
		Debug.LogError(" = = = = = = = T R Y   A G A I N = = = = = = = = ");
			GameEventManager.Events.levelEnd(RunEndScreen.State.LOSE);

			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");

			// Time runs normally again before any restart or interstitial request.
			Time.timeScale = 1;
			Debug.LogError(" = = = = = = = T R Y   A G A I N   C L I C K E D = = = = = = = = " + interstitialChecker.ShouldDisplayInterstitial());

			if(interstitialChecker.ShouldDisplayInterstitial())
			{
				if(settingsStateModel.ShowingAds())
				{
					Debug.LogError(" = = = = = = = T R Y   A G A I N   I N T E R S T I T I A L   D I S P A T C H E D = = = = = = = = ");
					
					// A second Try Again press while an interstitial is pending restarts at once
					// and clears the flag. The restart drops the listener added for the first
					// press.
					if (_didPressTryAgain)
					{
						Debug.Log("ButtonTryAgain - Force level restart");

						_didPressTryAgain = false;

						// Restart the level
						CoreEventManager.Events.levelRestart();
					}
					else
					{
						_didPressTryAgain = true;

						// The listener removes itself in OnInterstitialDone, so it fires once per
						// request; a restart before then removes it too.
						interstitialDoneSignal.AddListener(OnInterstitialDone);
						requestInterstitialSignal.Dispatch();
					}
				    
				}
				else
				{
					Debug.LogError(" = = = = = = = T R Y   A G A I N  -  N O   I N T E R S T I T I A L = = = = = = = = ");

					// Restart the level
					CoreEventManager.Events.levelRestart();
				}
			}
			else
			{
				// Restart the level
				CoreEventManager.Events.levelRestart();
			}


		}

		/// <summary>
		/// Removing the listener first means a later interstitial from another source does not
		/// restart the level.
		/// </summary>
		void OnInterstitialDone(LocationResult result)
		{
			Debug.LogError(" = = = = = = = T R Y   A G A I N  -  I N T E R S T I T I A L  D O N E= = = = = = = =");
			interstitialDoneSignal.RemoveListener(OnInterstitialDone);

			_didPressTryAgain = false;

			// Restart the level
			CoreEventManager.Events.levelRestart();
		}

		/// <summary>
		/// Music is paused and videoDone is cleared before locking. This keeps ScreenUnlock from
		/// resuming audio until OnRewardedAdResultSignal sets it back. The video button is hidden
		/// while the ad runs.
		/// </summary>
		public void ButtonReviveVideoReward()
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("menu_press");
			DarkTonic.MasterAudio.MasterAudio.PauseEverything();
		    videoDone = false;

            DispatchVideoRewardSignal(GameElementType.Currency, "Gold", 1);
            rewardedAdResultSignal.AddListener(OnRewardedAdResultSignal);

			reviveScreen.videoReward.gameObject.SetActive(false);
			ScreenLock();
		}

		/// <summary>
		/// A watched ad marks the run's revive video as used, logs it and revives through
		/// ScreenUnlockRevive. An unwatched ad shows the video button again. The listener is
		/// removed in both cases, so each request gets one answer.
		/// </summary>
		void OnRewardedAdResultSignal(bool watched, GameElementData reward)
		{
			if (watched) {
				GameRuntime.Runtime.isReviveVideoWatched = true;
				GameRuntime.Runtime.dnaEvents.RVWatchedEvent("RunReviveVideo");
				ScreenUnlockRevive ();
			} else {
				reviveScreen.videoReward.gameObject.SetActive(true);
			}
            rewardedAdResultSignal.RemoveListener(OnRewardedAdResultSignal);
			videoDone = true;
			DarkTonic.MasterAudio.MasterAudio.ResumeAllPlaylists();
		}

		#endregion

		#region Event delegates

		/// <summary>
		/// Enables Update and resets the readouts before the first run. The multiplier uses "##.#",
		/// so 2 prints as "x 2" and 1.5 as "x 1.5".
		/// </summary>
		private void OnGameInitialized()
		{
			enabled = true;

			// UI Stats Count Initialization
			softCurrencyText.text = "0";
			scoreText.text = "0";
			multiplierText.text = "x " + string.Format("{0:##.#}", GameRuntime.Runtime.totalMultiplier);

			objectiveProgressBar.Initialize();

			reviveScreen.Initialize();

			SetState(State.START);
		}

		/// <summary>
		/// In the tutorial, hooks one-shot handlers that slide in the score and currency panels.
		/// Each is removed before being added so a restart does not double it. The readouts are
		/// refreshed from the counters, which OnLevelRestart zeroes beforehand. The activatable and
		/// power-up bar updaters are then hooked, and the multiplier colours are reset to their
		/// defaults.
		/// </summary>
		private void OnRunStart()
		{
			if (GameRuntime.Runtime.IsTutorial)
			{
				DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("Game");
				CoreEventManager.Events.distanceRan -= OnTutorialDistanceRan;
				CoreEventManager.Events.distanceRan += OnTutorialDistanceRan;
				CoreEventManager.Events.softCurrencyCollected -= OnTutorialSoftCurrencyCollected;
				CoreEventManager.Events.softCurrencyCollected += OnTutorialSoftCurrencyCollected;
			}

            scoreText.text = _scoreCount.ToString ();
            softCurrencyText.text = _softCurrencyCount.ToString ();
			multiplierText.text = "x " + string.Format("{0:##.#}", GameRuntime.Runtime.totalMultiplier);

			SetState (State.RUN);

			updater -= UpdateActivatables;
			updater += UpdateActivatables;
			updater -= UpdatePowerupBars;
			updater += UpdatePowerupBars;

			objectiveProgressBar.OnStarReached(0);

			_multiplierStateColor = multiplierDefaultColor;
			_multiplierUpdateColor = multiplierUpdateFanColor;
			multiplierText.color = _multiplierStateColor;
		}

        private void OnHighScoreReached()
        {
        }

		/// <summary>
		/// The score is kept as a float and shown truncated, so 10.7 points display as "10".
		/// </summary>
		private void OnScoreIncresed(float value)
		{
			_scoreCount += value;

            scoreText.text = ((int)_scoreCount).ToString ();
		}

        private void OnSoftCurrencyCollected(Currency currency, int value)
        {
			_softCurrencyCount += value;
			softCurrencyText.text = _softCurrencyCount.ToString();
        }

		/// <summary>
		/// Unsubscribes itself on the first coin, so the panel slides in only once.
		/// </summary>
		private void OnTutorialSoftCurrencyCollected(Currency currency, int value)
		{
			CoreEventManager.Events.softCurrencyCollected -= OnTutorialSoftCurrencyCollected;

			EnterCurrencyPanelTween();
		}

		void EnterCurrencyPanelTween()
		{
			// Starts the panel off to the right at x = 380. CurrencyPanelTween moves it left 1000
			// units per unscaled second, about 0.38 s, and stops once x reaches 0.
			currencyPanel.rootPanel.anchoredPosition = new Vector2(380, -138);
			currencyPanel.Show();

			updater -= CurrencyPanelTween;
			updater += CurrencyPanelTween;
		}

		void CurrencyPanelTween()
		{
			currencyPanel.rootPanel.anchoredPosition = Vector2.MoveTowards(currencyPanel.rootPanel.anchoredPosition, new Vector2(0, -138), Time.unscaledDeltaTime * 1000f);
			if(currencyPanel.rootPanel.anchoredPosition[0] <= 0)
			{
				updater -= CurrencyPanelTween;
			}
		}

		private void OnTutorialDistanceRan(float deltaDistance)
		{
			CoreEventManager.Events.distanceRan -= OnTutorialDistanceRan;

			EnterScorePanelTween();
		}

		void EnterScorePanelTween()
		{
			// Same slide as the currency panel, from x = 540, about 0.54 s to reach 0.
			scorePanel.rootPanel.anchoredPosition = new Vector2(540, -21);
			scorePanel.Show();

			updater -= ScorePanelTween;
			updater += ScorePanelTween;
		}

		void ScorePanelTween()
		{
			scorePanel.rootPanel.anchoredPosition = Vector2.MoveTowards(scorePanel.rootPanel.anchoredPosition, new Vector2(0, -21), Time.unscaledDeltaTime * 1000f);
			if(scorePanel.rootPanel.anchoredPosition[0] <= 0)
			{
				updater -= ScorePanelTween;
			}
		}

        /// <summary>
        /// Every active power-up bar goes back to the pool. A quit skips the end screen and loads
        /// the map straight away. Other results fill in the end screen and switch to RUN_OVER.
        /// </summary>
        private void OnRunEnd(RunEndScreen.State state)
        {
			for (int i = 0, len = activeBars.Count; i < len; i++)
			{
				PowerupBar bar = activeBars[i];
				bar.Hide();
				inactiveBars.Add(bar);
			}
			activeBars.Clear();

			if (state != RunEndScreen.State.QUIT)
			{
				runEndScreen.SetScreen(state, GameRuntime.Runtime.Score, GameRuntime.Runtime.IsHighScore());
		        
			    SetState(State.RUN_OVER);
			}
			else
			{
				runEndScreen.state = state;
				GoToMap(true);
			}
		}

		/// <summary>
		/// Music is paused first. An interstitial is requested only when showAds is true, the
		/// checker allows one and ads are enabled. The map loads right after, whether or not one
		/// was requested.
		/// </summary>
		public void GoToMap(bool showAds = true)
		{
			DarkTonic.MasterAudio.MasterAudio.PauseEverything();
			if (showAds && interstitialChecker.ShouldDisplayInterstitial())
			{
				if (settingsStateModel.ShowingAds())
				{
					requestInterstitialSignal.Dispatch();
					Debug.LogError(" = = = = = = = C O N T I N U E   I N T E R S T I T I A L   D I S P A T C H E D = = = = = = = = ");
				}
				else
				{
					Debug.LogError(" = = = = = = = C O N T I N U E  -  N O   I N T E R S T I T I A L = = = = = = = = ");
				}
			}

			LevelLoader.LoadMap();
		}

        /// <summary>
        /// Undoes the previous run's hooks and counters. The objective bar's event handlers are
        /// removed before Initialize runs again. OnRunStart then re-hooks the updaters and redraws
        /// the zeroed readouts.
        /// </summary>
        private void OnLevelRestart()
        {
			DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip("Game");
			GameEventManager.Events.objectiveStarReached -= objectiveProgressBar.OnStarReached;
			GameEventManager.Events.objectiveProgressed -= objectiveProgressBar.OnObjectiveProgressed;

			updater -= UpdateActivatables;
			updater -= UpdatePowerupBars;

			// A Try Again still waiting for its interstitial is dropped, so the interstitial's end
			// does not restart the level again.
			interstitialDoneSignal.RemoveListener(OnInterstitialDone);
			_didPressTryAgain = false;

			_softCurrencyCount = 0;
			_scoreCount = 0;

			objectiveProgressBar.Initialize();

			reviveScreen.Initialize();

			PlayerController.player.gameObject.SetActive(true);

			OnRunStart();
        }

		/// <summary>
		/// Freezes the power-up bar timers while the player is dead. OnPlayerRevive hooks them
		/// back.
		/// </summary>
		private void OnPlayerDeath(PlayerController player)
		{
			updater -= UpdatePowerupBars;
		}

		/// <summary>
		/// Returns to RUN, plays a 0.8 s white-to-clear flash through the activatable list, and
		/// resumes the power-up bar timers.
		/// </summary>
		private void OnPlayerRevive(PlayerController player)
		{
			SetState (State.RUN);

			whiteFlash.SetupFader(0.8f, new Color[]{Color.white, new Color(1,1,1,0)}, false);
			Activate(whiteFlash);

			updater -= UpdatePowerupBars;
			updater += UpdatePowerupBars;
		}

		private void OnTutorialStart()
		{
		}

		private void OnTutorialEnd()
		{
		}

	    /// <summary>
	    /// NONE returns before a bar is shown. FAME_BOOST switches the score and multiplier colours
	    /// to the power colours and queues a multiplier pulse. Every other type only gets a timer
	    /// bar.
	    /// </summary>
	    private void OnPowerupCollected(int typeValue)
	    {
			Powerup.Type type = (Powerup.Type)typeValue;
			switch (type)
			{
				case Powerup.Type.NONE:
					return;
				case Powerup.Type.BUBBLE:
					break;
				case Powerup.Type.FAME_BOOST:
					_multiplierStateColor = multiplierPowerColor;
					multiplierText.color = _multiplierStateColor;
					scoreText.color = _multiplierStateColor;
					_multiplierUpdateColor = multiplierUpdateFanPowerColor;
					updater -= EnterMultiplierUpdate;
					updater += EnterMultiplierUpdate;
					break;
				case Powerup.Type.SUPER_COSTUME:
					break;
				case Powerup.Type.DOUBLE_STARS:
					break;
				case Powerup.Type.MAGNET:
					break;
				case Powerup.Type.SHOES:
					break;
			}

			ActivatePowerupBar(type, GameRuntime.Runtime.GetPowerupDuration(type));
	    }

	    /// <summary>
	    /// Bars are not touched here, because they leave on their own when their Update reports
	    /// they are done. Only FAME_BOOST has an effect: it restores the default colours and pulses
	    /// the multiplier.
	    /// </summary>
	    private void OnPowerupExpired(int typeValue)
	    {
			Powerup.Type type = (Powerup.Type)typeValue;
			switch (type)
			{
				case Powerup.Type.NONE:
					break;
				case Powerup.Type.BUBBLE:
					break;
				case Powerup.Type.FAME_BOOST:
					_multiplierStateColor = multiplierDefaultColor;
					multiplierText.color = _multiplierStateColor;
					scoreText.color = _multiplierStateColor;
					_multiplierUpdateColor = multiplierUpdateFanColor;
					updater -= EnterMultiplierUpdate;
					updater += EnterMultiplierUpdate;
					break;
				case Powerup.Type.SUPER_COSTUME:
					break;
				case Powerup.Type.DOUBLE_STARS:
					break;
				case Powerup.Type.MAGNET:
					break;
				default:
					break;
			}
		}

		private void OnScoreMultiplierIncreased(float value)
		{
			updater -= EnterMultiplierUpdate;
			updater += EnterMultiplierUpdate;
		}

		/// <summary>
		/// Runs once as an updater step, then replaces itself with MultiplierUpdate. Each call
		/// restarts the timer and reverses the tilt direction, so back-to-back increases tilt left
		/// and right in turn.
		/// </summary>
		private void EnterMultiplierUpdate()
		{
			_multiplierTransform = multiplierText.transform;

			multiplierText.text = "x " + string.Format("{0:##.#}", GameRuntime.Runtime.totalMultiplier);

			_multiplierAnimationTimer = multiplierAnimationDuration;

			multiplierText.color = multiplierDefaultColor;
			_rotationDirection = -_rotationDirection;

			updater -= EnterMultiplierUpdate;
			updater -= MultiplierUpdate;
			updater += MultiplierUpdate;
		}

		/// <summary>
		/// Progress runs from 0 to 1 over multiplierAnimationDuration in unscaled time. The curve
		/// value drives tilt and scale. Colour blends toward the update colour in the first half
		/// and back in the second. For example, with a 0.5 s duration, after 0.125 s progress is
		/// 0.25 and the colour is halfway to the update colour.
		/// </summary>
		private void MultiplierUpdate()
		{
			_multiplierAnimationTimer -= Time.unscaledDeltaTime;
			if (_multiplierAnimationTimer < 0)
			{
				_multiplierAnimationTimer = 0;
			}

			float animationProgress = 1 - _multiplierAnimationTimer / multiplierAnimationDuration;
			float curveValue = multiplierAnimationCurve.Evaluate(animationProgress);

			float angle = curveValue * _rotationDirection * multiplierRotateAngle;
			float scale = curveValue + tempMultiplierScale;

			_multiplierTransform.localEulerAngles = new Vector3(0,0,angle);
			_multiplierTransform.localScale = new Vector3(scale,scale,scale);

			if (animationProgress < 0.5f)
			{
				multiplierText.color = Color.Lerp(_multiplierStateColor, _multiplierUpdateColor, animationProgress*2);
			}
			else
			{
				multiplierText.color = Color.Lerp(_multiplierUpdateColor , _multiplierStateColor, animationProgress*2-1);
			}

			if (_multiplierAnimationTimer <= 0)
			{
				ExitMultiplierUpdate();
			}
		}

		/// <summary>
		/// Puts the text back to no rotation, unit scale and the current state colour after the
		/// pulse.
		/// </summary>
		private void ExitMultiplierUpdate()
		{
			updater -= MultiplierUpdate;
			_multiplierTransform.localEulerAngles = new Vector3();
			_multiplierTransform.localScale = new Vector3(1,1,1);
			multiplierText.color = _multiplierStateColor;
		}
        #endregion
		
		#region Count Down
		public void StartCountDown()
		{
			_currentCountDownTimer = CountDownCooldown;
			// Seeded at the whole part plus one: with 2.1 this is 3, equal to Ceil(2.1), so the
			// first tick shows nothing and the first digit appears when Ceil drops to 2. Keep this
			// relation in mind when changing CountDownCooldown.
			_lastValue = (int)_currentCountDownTimer + 1;

			// The group starts at the configured scale and CountDown grows it each frame.
			// RefreshCounter resets it whenever a new digit appears.
			group.localScale = Vector3.one * instance.uiCountDownStartScale;
			group.gameObject.SetActive (true);

			updater += CountDown;
		}

		/// <summary>
		/// Hides the group and every digit, then switches to RUN, which resumes the run.
		/// </summary>
		public void EndCountDown()
		{
			updater -= CountDown; 
			group.gameObject.SetActive (false);

			for (int i = 0, len = counterList.Count; i < len; i++)
			{
				counterList[i].SetActive (false);
			}

			SetState (State.RUN);
		}

		/// <summary>
		/// Uses unscaled time, so it still runs while the time scale is 0. The timer is rounded up
		/// to pick the digit, so 1.4 shows digit 2 and 0.3 shows digit 1. A new digit is shown only
		/// when the rounded value drops.
		/// </summary>
		private void CountDown()
		{
			int currentCount = (int)Mathf.Ceil (_currentCountDownTimer);
			float growth = growSpeed * Time.unscaledDeltaTime;

			if (currentCount < _lastValue) 
			{
				_lastValue = currentCount;
				RefreshCounter (currentCount);
			}

			_currentCountDownTimer -= Time.unscaledDeltaTime * 2;
			group.localScale += Vector3.one * growth;

			if (_currentCountDownTimer <= -1)
			{
				EndCountDown ();
			}
		}

		/// <summary>
		/// Plays the tick sound and shows only the counter at index, so counterList must have
		/// entries for indexes 0 to 2.
		/// </summary>
		private void RefreshCounter(int index)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound("pause_countdown");

			for (int i = 0, len = counterList.Count; i < len; i++) 
			{
				counterList [i].SetActive (false);
				if (i == index) 
				{
					counterList [i].SetActive (true);
				}
			}
			group.localScale = Vector3.one * instance.uiCountDownStartScale;
		}
		#endregion
		
		#region Helpers

        /// <summary>
        /// Returns the id of the first filtered pack whose quantity covers amount, or string.Empty
        /// if none does. For example, with quantities 50, 120 and 300 and a shortfall of 80, the
        /// 120 pack is chosen. A shop-entered event is logged only when a pack is found.
        /// </summary>
        public string GetFirstReviveCurrencyRecomendedPack(int amount)
        {
            for (int i = 0, len = hardCurrencyPacks.Count; i < len; i++) 
            {
                if (amount <= hardCurrencyPacks [i].quantity) 
                {
                    deltaDNAManagerEvents.ShopEnteredEvent("4", "ReviveShop", "Real", Application.loadedLevelName);
                    return hardCurrencyPacks [i].id;
                }
            }

            return string.Empty;
        }

		#endregion

		public enum State
		{
			START,
			RUN,
			PAUSE,
			COUNT,
			REVIVE1,
			END_IDLE,
			RUN_OVER,
			OBJECTIVE
		}
	}
}
