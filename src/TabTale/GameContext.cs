/*
 * Reads Resources/config.json once into a JSON tree and cuts it into config models, each key
 * mapped by Read to its own type. Each object goes through Bind, which registers it under its own
 * type and hands it back, so later constructors can take it; some services are also bound under
 * their interfaces. Order matters: IAP configs feed the price table of BillingService, item
 * configs feed the inventory, store and shop, and signals exist before the managers that listen to
 * them. The constructor ends by wiring the ad and mystery-box request signals, then runs a first
 * social sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using strange.extensions.context.impl;
using TabTale.Analytics;
using TabTale.RunnerCore.HollywoodRush;
using TabTale.Services.HaxPak;
using UnityEngine;

namespace TabTale
{
	/// <summary>
	/// The program's start: loads Resources/config.json, creates and binds every injected type
	/// (config and state models, services, managers, signals) and joins the request signals to
	/// the services and commands. GameView.Awake injects from the newest context.
	/// </summary>
	public class GameContext : Context
	{
		public GameContext()
		{
			// These importers must be registered before any typed ToObject call, so enum names
			// written as strings in the JSON map to values; Enum.Parse throws on an unknown name,
			// which aborts the whole context.
			JsonMapper.RegisterImporter<string, GameElementType>(s => (GameElementType)Enum.Parse(typeof(GameElementType), s));
			JsonMapper.RegisterImporter<string, ItemType>(s => (ItemType)Enum.Parse(typeof(ItemType), s));
			// The path is fixed under the app's base directory; File.ReadAllText throws if the
			// file is missing.
			JsonData cfg = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "config.json")));

			// Configs
			ItemConfigModel items = Bind(new ItemConfigModel(Read<List<ItemConfigData>>(cfg, "items")));
			Bind(new ItemGroupConfigModel(Read<List<ItemGroupConfigData>>(cfg, "itemGroups")));
			IAPConfigModel iaps = Bind(new IAPConfigModel(Read<List<IAPConfigData>>(cfg, "iaps")));
			Bind(new CollectibleConfigModel(Read<List<CollectibleConfigData>>(cfg, "collectibles")));
			Bind(Read<MapConfigModel>(cfg, "map"));
			Bind(new GeneralParameterConfigModel(cfg["general"]));
			GameConfigModel game = Bind(Read<GameConfigModel>(cfg, "game"));
			// Levels sit under their own "levels" key, so they are read separately and attached to
			// the game model.
			game.levels = Read<List<LevelConfigData>>(cfg, "levels");

			// Signals
			ModelSyncCompletedSignal syncCompleted = Bind(new ModelSyncCompletedSignal());
			Bind(new SocialNetworkLoginCompletedSignal());
			Bind(new UnlockScreenCompletedSignal());
			Bind(new RequestShowAchievementsSignal());
			RequestInterstitialSignal requestInterstitial = Bind(new RequestInterstitialSignal());
			InterstitialDoneSignal interstitialDone = Bind(new InterstitialDoneSignal());
			RequestRewardedAdsSignal requestRewarded = Bind(new RequestRewardedAdsSignal());
			RewardedAdResultSignal rewardedResult = Bind(new RewardedAdResultSignal());
			OpenMysteryBoxSignal openBox = Bind(new OpenMysteryBoxSignal());
			MysteryBoxOpenedSignal boxOpened = Bind(new MysteryBoxOpenedSignal());
			Bind(new ReportSegmentsSignal());

			// Services
			Dictionary<string, decimal> prices = new Dictionary<string, decimal>();
			// Keys are IAP ids; the indexer overwrites, so with two configs sharing an id the
			// later price wins.
			foreach (IAPConfigData iap in iaps.GetAllConfigs())
			{
				prices[iap.id] = iap.price;
			}
			BillingService billing = Bind(new BillingService(prices, "USD"));
			// The same BillingService instance is bound under the concrete type and the interface.
			injectionBinder.Bind<IBillingService>(billing);
			AdsService ads = Bind(new AdsService());
			injectionBinder.Bind<IRewardedAds>(ads);
			SocialService social = Bind(new SocialService());
			injectionBinder.Bind<ISocialNetworkService>(social);
			// One SocialService instance answers both social interfaces.
			injectionBinder.Bind<ISocialService>(social);
			AnalyticsService analytics = Bind(new AnalyticsService());
			injectionBinder.Bind<IAnalyticsService>(analytics);
			Bind(new ServerTime());
			Bind(new NetworkCheck());
			Bind(new RemoteImageService());
			injectionBinder.Bind<ICoreLogger>(new CoreLogger());

			// State
			CurrencyStateModel currency = Bind(new CurrencyStateModel());
			InventoryStateModel inventory = Bind(new InventoryStateModel(items));
			ProgressStateModel progress = Bind(new ProgressStateModel());
			Bind(new PlayerStateModel());
			Bind(new LevelStateModel());
			Bind(new SettingsStateModel());
			SocialStateModel socialState = Bind(new SocialStateModel());
			RelationshipStateModel relationships = Bind(new RelationshipStateModel());
			RelationshipScoreStateModel scores = Bind(new RelationshipScoreStateModel());

			// Managers
			StoreManager store = new StoreManager(items, billing, currency, inventory, progress);
			injectionBinder.Bind<IStoreManager>(store);
			ISocialSync sync = new SocialSync(social, relationships, scores, socialState, syncCompleted);
			injectionBinder.Bind<ISocialSync>(sync);
			Bind(new DeltaDNAManagerEvents(analytics));
			Bind(new InterstitialChecker(game, requestInterstitial));
			SignalBlackboardHax hax = Bind(new SignalBlackboardHax());
			Bind(new PopUpManager());
			BackButtonManager backButtons = Bind(Persistent<BackButtonManager>("BackButtonManager"));
			// AddComponent runs the shop's Awake before these fields are set, so that Awake must
			// not use billing, itemConfigs or backButtonManager.
			TTShop shop = Bind(Persistent<TTShop>("TTShop"));
			shop.billing = billing;
			shop.itemConfigs = items;
			shop.backButtonManager = backButtons;

			// A new game: no screen of the last one is open.
			UnlockScreen.screenActive = false;
			TTShop.shopNeedsUpdate = false;

			// Joins
			requestRewarded.AddListener((GameElementData reward) =>
			{
				// The shared state reads REQUESTED_AD until the ad callback returns; it is reset
				// before the dispatch, so result listeners already see NONE.
				hax.state = SignalBlackboardHax.State.REQUESTED_AD;
				ads.ShowRewardedAd((bool watched) =>
				{
					hax.state = SignalBlackboardHax.State.NONE;
					rewardedResult.Dispatch(watched, reward);
				});
			});
			requestInterstitial.AddListener(() =>
			{
				hax.state = SignalBlackboardHax.State.REQUESTED_AD;
				ads.ShowInterstitial("interstitial", (LocationResult result) =>
				{
					hax.state = SignalBlackboardHax.State.NONE;
					interstitialDone.Dispatch(result);
				});
			});
			openBox.AddListener((ItemConfigData box) =>
			{
				if (box == null)
				{
					Debug.LogWarning("GameContext: no mystery box to open");
					return;
				}
				// A mystery box grants one of its rewards, drawn at random.
				GameElementData reward = box.rewards[UnityEngine.Random.Range(0, box.rewards.Count)].Clone();
				store.Grant(reward);
				MysteryBoxData data = new MysteryBoxData();
				data.rewards.Add(reward);
				boxOpened.Dispatch(data);
			});
			// This binding makes the command binder run ReportSegmentsCommand each time
			// ReportSegmentsSignal is dispatched.
			commandBinder.Bind<ReportSegmentsSignal, ReportSegmentsCommand>();

			// The first sync, as at sign-in.
			sync.RefreshRelationsScores(game.levels.Count.ToString());
		}

		/// <summary>
		/// T is inferred from the argument's static type, so Bind(new X()) registers under X only;
		/// extra interfaces need their own injectionBinder.Bind.
		/// </summary>
		private T Bind<T>(T value)
		{
			injectionBinder.Bind<T>(value);
			return value;
		}

		private static T Read<T>(JsonData cfg, string key)
		{
			// The subtree is written back to JSON text and parsed again, so LitJson maps it
			// straight to T.
			return JsonMapper.ToObject<T>(cfg[key].ToJson());
		}

		private static T Persistent<T>(string name) where T : MonoBehaviour
		{
			GameObject go = new GameObject(name);
			// Keeps the object across scene loads, so the manager outlives the scene that was
			// active when the context was built.
			UnityEngine.Object.DontDestroyOnLoad(go);
			return go.AddComponent<T>();
		}
	}
}
