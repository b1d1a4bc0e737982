/*
 * Drives the level-map screen's interface by wiring the injected models and signals into several
 * flows: panel toggles, back-button handling, the rewarded video, gate unlocks, shop badges, audio
 * state and purchase restore. Start runs the setup in a fixed order: the isReview grant, consent
 * links, audio, the Android restore, the base back handler, badges, then listeners. OnDestroy
 * undoes those subscriptions. Opening a panel pushes a matching handler onto backButtonManager,
 * and the panel's close button removes it again. Flows that span callbacks add a listener before
 * dispatching a request and remove it in the result handler.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using TabTale;
using TabTale.Plugins.Ads;
using TabTale.Services.ObjectModel;
using TabTale.Services.StateModel;
using TabTale.Plugins.PSDK;
using TabTale.Publishing;
using System.Collections.Generic;
using System.Linq;
using TabTale.Services.HaxPak;
using DarkTonic.MasterAudio;

using System;
using PushNotificationsLocalization;

namespace TabTale.RunnerCore.HollywoodRush
{
	public class MapGuiControl : GameView {
		[Inject] public SettingsStateModel settingState { get; set; }
		[Inject] public InterstitialDoneSignal interstitialDoneSignal { get; set; }
		[Inject] public RequestRewardedAdsSignal requestRewardedAdsSignal { get; set; }
		[Inject] public IRewardedAds rewardedAds { get; set;}
		[Inject] public RewardedAdResultSignal rewardedAdResultSignal { get; set;}
		[Inject] public CurrencyStateModel currencyStateModel { get; set;}
		[Inject] public PlayerStateModel playerState { get; set;}
		[Inject] public ServerTime serverTime { get; set;}
		[Inject] public BackButtonManager backButtonManager { get; set;}
		[Inject] public NetworkCheck networkCheck { get; set;}
		[Inject] public ISocialService socialService { get; set; }
		[Inject] public RequestShowAchievementsSignal showAchievementsSignal { get; set; }
		[Inject] public DeltaDNAManagerEvents deltaDNAmanager { get; set; }
		[Inject] public ISocialSync socialSync{ get; set; }
		[Inject] public ProgressStateModel progressStateModel { get; set; }
		[Inject] public SignalBlackboardHax signalBlackboardHax { get; set; }
		[Inject] public ModelSyncCompletedSignal modelSyncCompletedSignal { get; set; }
		[Inject] public ItemConfigModel itemConfigModel { get; set; }
		[Inject] public ItemGroupConfigModel itemGroupConfigModel { get; set; }
		[Inject] public InventoryStateModel inventoryStateModel { get; set; }
		[Inject] public GeneralParameterConfigModel generalParameters { get; set; }
		[Inject] public MysteryBoxOpenedSignal mysteryBoxOpenedSignal { get; set; }
		[Inject] public OpenMysteryBoxSignal openMysteryBoxSignal { get; set; }
		[Inject] public IBillingService billingService { get; set; }

		public MapManager manager;
		public GameObject SettingsPanel;
		public GameObject GameCenterPanel;
		public GameObject PleaseLoginIosPanel;
		public GameObject CheatPanel;
		public GameObject UnlockGatePanel;
		public GameObject KeyScreenPanel;
		public GameObject FriendsLeaderboardPanel;
		public GameObject ButtonFreeVideo;
		public GameObject ExitGamePanel;
		public GameObject NoInternetConnectionPanel;
		public GameObject EdgarRewardPanel;
		public GameObject FacebookLoginRewardPanel;
		public GameObject DebugEnableButton;
		public GameObject ButtonRestorePurchases;
		public GameObject RedExclamation_Me;
		public GameObject RedExclamation_Shop;

		public GameObject keyObject;
		public Text numberOfStarsKey;
		public Text numberOfStarsGateLocked;
		public GameObject gateOpenTsunamiEffect;

		public GameObject GameCenterIconAndroid;
		public GameObject GameCenterIconIOS;
		public GameObject GooglePlayButton;
		public GameObject GooglePlayCheck;

		public GameObject UI_SoundOn;
		public GameObject UI_SoundOff;
		public GameObject UI_MusicOn;
		public GameObject UI_MusicOff;

		[HeaderAttribute("Contacting Store Panel")]
		public Transform contactingStorePanel;
		public Text versionNumber;

		[Header ("Consent")]
		[SerializeField] private GameObject mTermsOfUse;
		[SerializeField] private GameObject mPrivacyPolicy;
		[SerializeField] private GameObject mPrivacySettings;

		/// <summary>
		/// Gate index used by both the key unlock and the hard-currency unlock. It stays -1 until
		/// set from outside, and -1 is not a valid index into manager.gateObjects, so it must be
		/// assigned before either unlock runs.
		/// </summary>
		public int keyUnlocksGateIndex = -1;

		// Use this for initialization
		protected override void Awake () {
			base.Awake ();
			// Empties the back-button handlers after the base wake, so the map starts with none;
			// Start then adds HandlerMapBackButton as its first handler.
			backButtonManager.clearAll ();
		}

		/// <summary>
		/// Opens a premium mystery box and returns its first reward. res is filled by a one-shot
		/// listener on mysteryBoxOpenedSignal, so it is non-null only when that signal fires during
		/// Dispatch; otherwise null comes back.
		/// </summary>
		public GameElementData CollectMysteryBoxStuff () {
			GameElementData res = null;
			mysteryBoxOpenedSignal.AddOnce ((MysteryBoxData mbData) => {
				res = mbData.rewards[0];
			});

			openMysteryBoxSignal.Dispatch (itemConfigModel.GetConfig("PremiumMysteryBox"));
			return res;
		}

		/// <summary>
		/// Same flow, but the listener ignores the box's rewards. It credits 5000 soft currency and
		/// returns a matching currency element; again null if the signal does not fire during
		/// Dispatch.
		/// </summary>
		public GameElementData CollectMysteryBoxStuffFirstHardcode () {
			GameElementData res = null;
			mysteryBoxOpenedSignal.AddOnce ((MysteryBoxData mbData) => {
				currencyStateModel.IncreaseCurrency(Currency.Type.SOFT, 5000);
				res = new GameElementData(GameElementType.Currency, "SOFT",5000);
			});
			
			openMysteryBoxSignal.Dispatch (itemConfigModel.GetConfig("PremiumMysteryBox"));
			return res;
		}

		private void ReviewCheck() {
			Debug.LogWarning ("Checking for Review Mode...");
			// Grants the bundle at most once. It needs the isReview parameter (false when absent)
			// and the player's collected flag still unset, and SetReviewRewardCollected below
			// closes this branch for later runs.
			if (!playerState.GetState().isReviewRewardCollected && generalParameters.GetBool("isReview", false)) {
				Debug.LogWarning ("Initializing Review Mode...");
				currencyStateModel.IncreaseCurrency(Currency.Type.HARD, 999);
				currencyStateModel.IncreaseCurrency(Currency.Type.SOFT, 200000);
				inventoryStateModel.IncreaseQuantity("BennyHipster", 1);
				inventoryStateModel.IncreaseQuantity("CasCasualkovich", 1);
				inventoryStateModel.IncreaseQuantity("CheerGirl", 1);
				inventoryStateModel.IncreaseQuantity("HanSolo", 1);
				inventoryStateModel.IncreaseQuantity("HungryGirl", 1);
				inventoryStateModel.IncreaseQuantity("IronMetal", 1);
				inventoryStateModel.IncreaseQuantity("KawaiChan", 1);
				inventoryStateModel.IncreaseQuantity("MerlinMonroe", 1);
				inventoryStateModel.IncreaseQuantity("NirvanaGirl", 1);
				inventoryStateModel.IncreaseQuantity("SurferDood", 1);
				playerState.SetReviewRewardCollected(true);
				TTShop.shopNeedsUpdate = true;
				// Each upgrade gets the same three steps: add the group to the unlocked list, add
				// its first-level item, then put that item in use.
				playerState.AddItemToUnlockedList("BouncyShoes", string.Empty);
				inventoryStateModel.IncreaseQuantity("BouncyShoes0", 1);
				inventoryStateModel.SetItemInUse("BouncyShoes0");
				playerState.AddItemToUnlockedList("DoubleCoinsUpgrade", string.Empty);
				inventoryStateModel.IncreaseQuantity("DoubleCoins0", 1);
				inventoryStateModel.SetItemInUse("DoubleCoins0");
				playerState.AddItemToUnlockedList("Magnet", string.Empty);
				inventoryStateModel.IncreaseQuantity("Magnet0", 1);
				inventoryStateModel.SetItemInUse("Magnet0");
				playerState.AddItemToUnlockedList("Supergirl", string.Empty);
				inventoryStateModel.IncreaseQuantity("Supergirl0", 1);
				inventoryStateModel.SetItemInUse("Supergirl0");
				Debug.LogWarning ("Done Initializing Review Mode!");
			}
		}

		private void CheckRestorePurchases(){
			// Automatic restore is attempted only on Android; AutoRestorePurchase adds further
			// conditions.
			if (Application.platform == RuntimePlatform.Android) {
				AutoRestorePurchase ();
			}
		}

		// Use this for initialization
		protected override void Start () {
			base.Start ();
			// Runs before any badge or audio check, so the badges computed later in Start already
			// include a granted bundle.
			ReviewCheck ();
			
			// Icons are set for the Android layout whatever the running platform, and the manual
			// restore button is hidden.
			GameCenterIconAndroid.SetActive (true);
			GameCenterIconIOS.SetActive (false);
			GooglePlayButton.SetActive (true);
			ButtonRestorePurchases.SetActive (false);

            // Consent links are set now and once more when the PSDK reports ready, through
            // OnPsdkReady.
            UpdateView();
			PsdkSingleton<PsdkEventSystem>.Instance.onPsdkReady += OnPsdkReady;

			MasterAudio.StartPlaylist ("Music");
			MasterAudio.TriggerPlaylistClip ("Menu");

			// Runs after the playlist starts, so a pending ad request or the user's mute settings
			// override the menu music just started.
			setAndCheck ();
			CheckRestorePurchases ();
			// Base back-button handler for the map: a back press with no panel open asks to exit.
			backButtonManager.AddBackButtonHandler (new BackButtonHandlerDelegate(HandlerMapBackButton));
			
			CheckIfVideoIsAvailable();
			CheckExclamation_Me ();
			CheckExclamation_Shop ();

			// Restores audio when an interstitial closes or fails. AdClosedOrFailed removes
			// itself, so only the first result is handled for the life of this map.
			interstitialDoneSignal.AddListener (AdClosedOrFailed);
			RefreshScoreDataOnSceneLoad ();
			// After a model sync, the gates and level buttons are rebuilt from the synced state.
			modelSyncCompletedSignal.AddListener (SyncComplete);
			// The shop outlives this map, so these handlers are removed again in OnDestroy.
			if (TTShop.instance != null) {
				TTShop.instance.onShopClosedEvent += CheckExclamation_Shop;
				TTShop.instance.onShopClosedEvent += CheckExclamation_Me;
				TTShop.instance.onShopClosedEvent += CheckIfVideoIsAvailable;
				TTShop.instance.onShopClosedEvent += ReEnableCamera;
				TTShop.instance.onShopOpenEvent += DisableCameraForShop;
			}
			versionNumber.text = BuildVersion.displayVersion;
		}

        private void OnPsdkReady()
        {
            // Detaches itself first, so the view refresh runs only on the first ready event.
            PsdkSingleton<PsdkEventSystem>.Instance.onPsdkReady -= OnPsdkReady;
            UpdateView();
        }

        private void UpdateView()
        {
            // When the consent service asks for a privacy option, the settings button replaces the
            // terms and policy links; otherwise the two links show and the settings button hides.
            bool shouldShowPrivacySettings = PSDKMgr.Instance.GetConsentService ().ShouldShowPrivacyPolicyOption ();

            mTermsOfUse.SetActive (!shouldShowPrivacySettings);
            mPrivacyPolicy.SetActive (!shouldShowPrivacySettings);
            mPrivacySettings.SetActive (shouldShowPrivacySettings);
        }


		protected override void OnDestroy () {
			base.OnDestroy();
			// Every handler this view can add is removed, whether or not it was added. Each call
			// builds a new delegate, and C# delegates for the same method on the same instance
			// compare equal, so these can match the ones registered earlier.
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerMapBackButton));
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerExitGameBackButton));
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerSettingsBackButton));
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerDoNothing));
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerGateLockedBackButton));
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerNoInternetBackButton));
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerEdgarRewardBackButton));
			interstitialDoneSignal.RemoveListener (AdClosedOrFailed);
			// Covers a video still pending when the map is destroyed; OnRewardVideoSignal
			// otherwise removes this listener itself.
			rewardedAdResultSignal.RemoveListener (OnRewardVideoSignal);
			modelSyncCompletedSignal.RemoveListener (SyncComplete);
			PsdkSingleton<PsdkEventSystem>.Instance.onPsdkReady -= OnPsdkReady;
			if (TTShop.instance != null) {
				TTShop.instance.onShopClosedEvent -= CheckExclamation_Shop;
				TTShop.instance.onShopClosedEvent -= CheckExclamation_Me;
				TTShop.instance.onShopClosedEvent -= CheckIfVideoIsAvailable;
				TTShop.instance.onShopClosedEvent -= ReEnableCamera;
				TTShop.instance.onShopOpenEvent -= DisableCameraForShop;
			}
		}
		
		public void SyncComplete(){
			// Resets the manager's local variables before the rebuild, so setupButtonsAndGates
			// starts from the synced models.
			manager.ResetLocalVariables ();
			manager.setupButtonsAndGates ();
		}

		public void RefreshScoreDataOnSceneLoad(){
			// Clamped to at least 1: a max level of 0 still sends "1", while a max level of 14
			// sends "14".
			int bestLevelState = Math.Max(progressStateModel.GetMaxLevel(),1);
			socialSync.RefreshRelationsScores(bestLevelState.ToString());
		}
		//REWARDED ADS BELOW--------------------------------------

		void CheckIfVideoIsAvailable(){
			// The free-video button shows only while two things hold: no reward video has been
			// used on today's day-of-year (from server local time), and an ad is ready. Every
			// other case hides it.
			if (!playerState.isEdgarVideoUsedToday (this.serverTime.GetLocalTime ().DayOfYear)) {
				if (rewardedAds.IsAdReady ()) {
					ButtonFreeVideo.SetActive (true);
				} else {
					ButtonFreeVideo.SetActive (false);
				}
			} else {
				ButtonFreeVideo.SetActive (false);
			}

		}

		public void ButtonClickedWatchVideo(){
			// Both conditions are checked again at click time because they can change after the
			// button was shown; a failed check hides the button instead.
			if(!playerState.isEdgarVideoUsedToday(this.serverTime.GetLocalTime().DayOfYear)){
				if(rewardedAds.IsAdReady()){
					// Audio is muted before the ad, and OnRewardVideoSignal restores it from the
					// settings whatever the outcome.
					DisableSoundForVideoAd();
					rewardedAdResultSignal.AddListener(OnRewardVideoSignal);
					// Requests a reward of 1 under key "reward"; the amount credited later is
					// whatever value the result signal carries.
					GameElementData rewardForAD = new GameElementData (GameElementType.Currency, "reward", 1);
					requestRewardedAdsSignal.Dispatch(rewardForAD);
				}else{
					ButtonFreeVideo.SetActive(false);
				}
			}else{
				ButtonFreeVideo.SetActive(false);
			}
		}

		public void OnRewardVideoSignal(bool watched, GameElementData reward){
			if(watched){
				// Credits the returned value as hard currency and stores today's day-of-year, so
				// CheckIfVideoIsAvailable keeps the button hidden until the day changes.
				currencyStateModel.IncreaseCurrency(Currency.Type.HARD, reward.value);
				Debug.Log("Rewarded  "+reward.value+" edgars");
				playerState.setDayEdgarVideoWatched(this.serverTime.GetLocalTime().DayOfYear);
				deltaDNAmanager.RVWatchedEvent("On map for 2 free edgars");
				EdgarRewardPanel.SetActive(true);
				backButtonManager.AddBackButtonHandler(new BackButtonHandlerDelegate(HandlerEdgarRewardBackButton));
				ButtonFreeVideo.SetActive(false);   
			}
			// Removed on both outcomes, so one click handles exactly one result.
			rewardedAdResultSignal.RemoveListener(OnRewardVideoSignal);
			CheckMusic();
			CheckSound();
		}


		//KEY TO GATE!---------------------------------------

		private void unlockGateAndStartEffects(){
			// Shared tail of both unlock paths. It records and stores the unlock for
			// keyUnlocksGateIndex, plays the gate's cut animation, marks the parent level marker
			// unlocked, and spawns a new copy of the tsunami particle effect each time.
			deltaDNAmanager.GateUnlocekdEvent(keyUnlocksGateIndex);
			playerState.unlockGate (keyUnlocksGateIndex);
			manager.gateObjects[keyUnlocksGateIndex].GetComponent<Animator>().SetTrigger("GateMap_CutTrigger");
			manager.gateObjects[keyUnlocksGateIndex].GetComponentInParent<LevelNumberScipt>().isUnlocked = true;
			ParticleSystem tsunamiEffect = GameObject.Instantiate(gateOpenTsunamiEffect.GetComponent<ParticleSystem>());
			tsunamiEffect.enableEmission = true;
		}

		public void ActivateKeyPanel(){
			KeyScreenPanel.SetActive(true);
			// HandlerDoNothing returns false and hides nothing, so a back press leaves the key
			// screen up. AnimateKeyRoutine removes the handler after the key animation.
			backButtonManager.AddBackButtonHandler (new BackButtonHandlerDelegate(HandlerDoNothing));
		}

		public bool HandlerDoNothing(){
			return false;
		}

		public void Key_Clicked() {
			RoutineManager.Core.startRoutine (AnimateKeyRoutine());
		}	

		/// <summary>
		/// Order matters: the key animation is triggered first, and only after the yield is the
		/// do-nothing handler removed, the panel hidden and the gate unlocked.
		/// </summary>
		IEnumerable AnimateKeyRoutine(){
			keyObject.GetComponent<Animator>().SetTrigger("GateKey_ClickedTrigger");
			yield return 0.35f; //this is the time the animation lasts
			backButtonManager.RemoveBackButtonHandler(new BackButtonHandlerDelegate(HandlerDoNothing));
			KeyScreenPanel.SetActive(false);
			unlockGateAndStartEffects();
		}

		public void setKeyPanelStarNumbers(int collected, int required){
			// Shows collected over required stars; for example, 7 and 12 give "7/12".
			numberOfStarsKey.text = collected+"/"+required;
		}

		/// <summary>
		/// Same star text format as the key panel; the back handler is pushed before the panel
		/// shows so a back press can hide it.
		/// </summary>
		public void ClickedOnLockedGate(int collected, int required){
			numberOfStarsGateLocked.text = collected+"/"+required;
			backButtonManager.AddBackButtonHandler(new BackButtonHandlerDelegate(HandlerGateLockedBackButton));
			UnlockGatePanel.SetActive(true);
		}

		public void ClickedUnlockGateForEdgars(){
			// The unlock price is fixed at 20 hard currency. The check comes before
			// DecreaseCurrency, so the balance is untouched when the player is short.
			if (currencyStateModel.SufficientCurrency (GameElementData.CreateCurrency(Currency.Type.HARD,20))){
				currencyStateModel.DecreaseCurrency (GameElementData.CreateCurrency(Currency.Type.HARD,20));
				backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerGateLockedBackButton));
				UnlockGatePanel.SetActive (false);
				// The gate is stored as bought before setupButtonsAndGates rebuilds the map, so
				// the rebuild sees it; the shared effects run last.
				playerState.SetGateUnlockedWithEdgar (keyUnlocksGateIndex);
				manager.setupButtonsAndGates ();
				unlockGateAndStartEffects ();
			}else{
				// Shortfall of hard currency opens the store on the HARD tab.
				TTShop.OpenShopStorePanel(Currency.Type.HARD);
			}
		}

		public void buttonCloseGateLockedClicked(){
			backButtonManager.RemoveBackButtonHandler(new BackButtonHandlerDelegate(HandlerGateLockedBackButton));
			UnlockGatePanel.SetActive(false);
		}

		//-----------------------------------------

		public void DisablePleaseLoginPanelOnMapMove(){
			if (PleaseLoginIosPanel.activeInHierarchy){
				PleaseLoginIosPanel.SetActive(false);
			}
		}
		
		public void cheatButtonClicked(){
			// Toggles the cheat panel and stores its new state as debug_on 1 or 0 in PlayerPrefs,
			// so the choice persists between sessions.
			if(!CheatPanel.activeInHierarchy){
				CheatPanel.SetActive(true);
				PlayerPrefs.SetInt("debug_on",1);
			}else{
				CheatPanel.SetActive(false);
				PlayerPrefs.SetInt("debug_on",0);
			}
		}
		
		public void buttonFriendsClicked(){
			FriendsLeaderboardPanel.SetActive(true);
		}
		
		public void buttonBackFriendsClicked(){
			FriendsLeaderboardPanel.SetActive(false);	
		}
		
		public void buttonSettingsClicked(){
			// The handler is pushed before the panel shows and removed by the close button; a back
			// press hides the panel through HandlerSettingsBackButton.
			backButtonManager.AddBackButtonHandler (new BackButtonHandlerDelegate(HandlerSettingsBackButton));
			SettingsPanel.SetActive(true);	
		}
		
		public void buttonCloseSettingsClicked(){
			backButtonManager.RemoveBackButtonHandler (new BackButtonHandlerDelegate(HandlerSettingsBackButton));
			SettingsPanel.SetActive(false);	
		}
		
		public void OpenNoInternetConnectionPanel(){
			NoInternetConnectionPanel.SetActive(true);
			backButtonManager.AddBackButtonHandler(new BackButtonHandlerDelegate(HandlerNoInternetBackButton));
		}
		
		public void ButtonOkNoInternetClicked(){
			backButtonManager.RemoveBackButtonHandler(new BackButtonHandlerDelegate(HandlerNoInternetBackButton));
			NoInternetConnectionPanel.SetActive (false);
		}
		
		public bool HandlerNoInternetBackButton(){
			NoInternetConnectionPanel.SetActive(false);
			return true;
		}
		
		public void ButtonOkEdgarRewardClicked(){
			backButtonManager.RemoveBackButtonHandler(new BackButtonHandlerDelegate(HandlerEdgarRewardBackButton));
			EdgarRewardPanel.SetActive(false);
		}
		
		public bool HandlerEdgarRewardBackButton(){
			EdgarRewardPanel.SetActive(false);
			return true;
		}
		
		public bool HandlerSettingsBackButton(){
			SettingsPanel.SetActive(false);	
			return true;
		}
		
		public bool HandlerGateLockedBackButton(){
			UnlockGatePanel.SetActive(false);
			return true;
		}
		
		public void ButtonClickedAreYouSure_NO(){
			backButtonManager.RemoveBackButtonHandler(new BackButtonHandlerDelegate(HandlerExitGameBackButton));
			ExitGamePanel.SetActive (false);
		}
		
		public void ButtonClickedAreYouSure_YES(){
			// Application.Quit is ignored when running in the Unity editor.
			Application.Quit();
		}
		
		public bool HandlerExitGameBackButton(){
			ExitGamePanel.SetActive(false);
			return true;
		}
		
		public bool HandlerMapBackButton(){
			// A back press on the bare map opens the exit confirmation and pushes
			// HandlerExitGameBackButton, so the next press closes that panel. NO removes the
			// handler again and YES quits.
			backButtonManager.AddBackButtonHandler(new BackButtonHandlerDelegate(HandlerExitGameBackButton));
			ExitGamePanel.SetActive(true);
			return false;
		}

		public void CheckExclamation_Me(){
			// The Me and Shop badges are recomputed in Start and each time the shop closes.
			RedExclamation_Me.SetActive (CheckMeIfYouCanBuyCharacter ());
		}

		public void CheckExclamation_Shop(){
			RedExclamation_Shop.SetActive (CheckShopIfYouCanBuyUpgrade());
		}

		public void ReEnableCamera(){
			// Paired with the shop events hooked in Start: the map camera is off while the shop is
			// open and back on when it closes.
			manager.camera.gameObject.SetActive (true);
		}
		
		public void DisableCameraForShop(){
			manager.camera.gameObject.SetActive (false);
		}

		private bool CheckMeIfYouCanBuyCharacter(){
			// Scans characters from the end of the list and returns true at the first one that is
			// not in the inventory and whose first cost is affordable. Only costs[0] counts; no
			// costs, or a key other than SOFT or HARD, never counts as affordable. Example: an
			// unowned character priced 500 SOFT with 600 soft on hand returns true.
			int actualSoftCurrency = currencyStateModel.GetCurrencyAmount (Currency.Type.SOFT);
			int actualHardCurrency = currencyStateModel.GetCurrencyAmount (Currency.Type.HARD);

			// only characters
			List<ItemConfigData> itemsConfigsCharacters = itemConfigModel.GetAllItems().Where(r => {return r.category == "char";}).ToList();

			for (int j = itemsConfigsCharacters.Count - 1; j >= 0; j--) {
				ItemData item = inventoryStateModel.GetItem(itemsConfigsCharacters[j].id);
				bool price = false;
				int priceValue = 0;
				GameElementData costsEntry = null;

				if(itemsConfigsCharacters[j].costs.Count>0){
					costsEntry = itemsConfigsCharacters[j].costs[0];
				}

				if (costsEntry != null){
					priceValue = costsEntry.value;

					if(costsEntry.key == "SOFT"){
						if (priceValue <= actualSoftCurrency) {
							price = true;
						}
					}

					if(costsEntry.key == "HARD"){
						if (priceValue <= actualHardCurrency) {
							price = true;
						}
					}
				}

				if (item == null && price) { //NOT UNLOCKED, DO THE EFFECT
					return true;
				}
			}

			return false;
		}


		private bool CheckShopIfYouCanBuyUpgrade(){
			// Looks for an upgrade group whose next level the player can pay for in soft currency.
			// Groups in the fame category and groups with no category are skipped. Every remaining
			// group must have at least six items, since items[0] and items[5] are read.
			int actualCurrency = currencyStateModel.GetCurrencyAmount (Currency.Type.SOFT);

			List<ItemGroupConfigData> itemGroupConfigsLIST = itemGroupConfigModel.GetAllConfigs().ToList();
			int priceCostItem = 0;
			
			for (int i = itemGroupConfigsLIST.Count-1; i >= 0; i--) {
				
				if(itemGroupConfigsLIST[i].category=="fame"){
					itemGroupConfigsLIST.RemoveAt(i);
					continue;
				}
				
				if(itemGroupConfigsLIST[i].category!=null && itemGroupConfigsLIST[i].category.Length>0){
					ItemData itemNONLevelS = inventoryStateModel.GetItem(itemGroupConfigsLIST[i].items[0]);
					ItemData itemLevelS = inventoryStateModel.GetItem(itemGroupConfigsLIST[i].items[5]);

					// Only groups with the first level owned and the sixth not owned go on; not
					// owning the first, or already owning the sixth, skips the group.
					if (itemNONLevelS == null) {
						continue;			
					}else if(itemLevelS!=null){
						continue;	
					}else{ //we know that itemNonLevelS is unlocked, but levelS is locked, so purchasing in order.
						int itemGroupSize = itemGroupConfigsLIST[i].items.Count;

						// Walks down from the top level to the highest owned one, then prices the
						// level after it; the clamp keeps j+1 inside the list when the top level
						// is owned. Example: six levels with 0 to 2 owned stops at j=2 and prices
						// items[3] at, say, 800. With 1000 soft this returns true; with 700 it
						// breaks to the next group.
						for(int j = itemGroupSize-1; j >=0; j--){
							ItemData itemx = inventoryStateModel.GetItem(itemGroupConfigsLIST[i].items[j]);
							ItemConfigData itemConfigx = itemConfigModel.GetConfig(itemGroupConfigsLIST[i].items[Mathf.Clamp(j+1,0,(itemGroupSize-1))]);
							if(itemx!=null){
								priceCostItem = itemConfigx.costs[0].value;
								if(priceCostItem<=actualCurrency){
									return true;
								}else{
									break;
								}
							}						
						}
					}
				}		
			}	
			return false;
		}

		public void setAndCheck(){
			// While the blackboard shows a requested ad, audio stays muted; otherwise the icons
			// and buses follow the saved settings.
			if (signalBlackboardHax.state == SignalBlackboardHax.State.REQUESTED_AD) {
				DisableSoundForVideoAd();
			} else {
				CheckSound();
				CheckMusic();
			}

	}

	public void soundToggleClicked(){
		// The setting is toggled first, so CheckSound reads the new value when refreshing the icon
		// and the bus.
		settingState.ToggleSound();
			CheckSound ();
	}
	
	public void musicToggleClicked(){
		// Same order as the sound toggle: flip the setting, then let CheckMusic apply it.
		settingState.ToggleMusic();
			CheckMusic ();
	}

		public void AdClosedOrFailed(LocationResult result){
			CheckSound();
			CheckMusic ();
			interstitialDoneSignal.RemoveListener (AdClosedOrFailed);
		}

		private void DisableSoundForVideoAd () {
			// Mutes both the Sound bus and the playlist; CheckSound and CheckMusic undo this
			// according to the settings.
			MasterAudio.MuteBus ("Sound");
			MasterAudio.MutePlaylist ();
		}

		private void CheckSound(){
		// The icon pair and the MasterAudio bus are set together in both branches, so the toggle
		// shows what is heard.
		if(settingState.SoundOn()){
			UI_SoundOn.SetActive (true);
			UI_SoundOff.SetActive (false);
				MasterAudio.UnmuteBus ("Sound");
		}else{
			UI_SoundOn.SetActive (false);
			UI_SoundOff.SetActive (true);
				MasterAudio.MuteBus ("Sound");
		}
	}
	
	private void CheckMusic(){
		// Same pairing for music, using the playlist mute instead of a bus.
		if(settingState.MusicOn()){
			UI_MusicOn.SetActive (true);
			UI_MusicOff.SetActive (false);
				MasterAudio.UnmutePlaylist ();
		}else{
			UI_MusicOn.SetActive (false);
			UI_MusicOff.SetActive (true);
				MasterAudio.MutePlaylist ();
		}
	}

	public void OnPrivacySettingsButtonClicked()
	{
		PSDKMgr.Instance.GetConsentService().ShowPrivacySettings();
	}

	public void onPolicyButtonClick(){
		Application.OpenURL("https://tabtale.com/privacy_policy_none_multiview.html");
	}
	
	public void onTermsOfUseButtonClick(){
		Application.OpenURL("https://tabtale.com/terms_of_use_none_multiview.html");
		}

		public void onCreditsButtonClick()
		{
			CreditsPanelManager.OpenCreditsPanel();
		}

	public void OnButtonRestorePurchase(){
		// Without a connection the tap does nothing; otherwise the contacting panel stays up until
		// RestorePurchaseComplete fires.
		if(networkCheck.HasInternetConnection ()){
			contactingStorePanel.gameObject.SetActive(true);
			billingService.purchasesRestoredSignal.AddListener (RestorePurchaseComplete);
			billingService.RestorePurchases();
		}
	}
	
	public void AutoRestorePurchase(){
			// Needs a connection, an authenticated social service, and PurchasesRestored still 0,
			// which holds until some restore has completed.
			if(networkCheck.HasInternetConnection () && PlayerPrefs.GetInt("PurchasesRestored",0)==0 && socialService.IsAuthenticated){	
				OnButtonRestorePurchase ();
		}
	}
		
		public void RestorePurchaseComplete(bool done){
				// The flag is set whatever done reports, so auto-restore is not tried again after
				// any completion; the panel is then hidden and the listener detached.
				PlayerPrefs.SetInt("PurchasesRestored",1);
			contactingStorePanel.gameObject.SetActive(false);
			billingService.purchasesRestoredSignal.RemoveListener (RestorePurchaseComplete);
		}
		
		public void onButtonCharacterSelectionTap() {
			// Logs the shop entry with the current scene name before LoadCustomScene leaves this
			// scene.
			deltaDNAmanager.ShopEnteredEvent ("0", "CharacterSelection", "Item", Application.loadedLevelName);
			LevelLoader.LoadCustomScene("CharacterSelection");
		}
	}
}
