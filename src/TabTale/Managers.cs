using System;
using System.Collections.Generic;
using System.Globalization;
using strange.extensions.context.impl;
using TabTale.Analytics;
using TabTale.RunnerCore.HollywoodRush;
using UnityEngine;

namespace TabTale
{
	/// <summary>
	/// A back-key handler; true means handled, and the handler is then removed.
	/// </summary>
	public delegate bool BackButtonHandlerDelegate();

	/// <summary>
	/// A stack of back-key handlers. Each back key press calls the top one. Lives on a
	/// DontDestroyOnLoad object made by GameContext.
	/// </summary>
	public class BackButtonManager : MonoBehaviour
	{
		private readonly List<BackButtonHandlerDelegate> handlers = new List<BackButtonHandlerDelegate>();

		public int Count
		{
			get { return handlers.Count; }
		}

		public void AddBackButtonHandler(BackButtonHandlerDelegate handler)
		{
			handlers.Add(handler);
		}

		public void RemoveBackButtonHandler(BackButtonHandlerDelegate handler)
		{
			int i = handlers.LastIndexOf(handler);
			if (i >= 0)
			{
				handlers.RemoveAt(i);
			}
		}

		public void clearAll()
		{
			handlers.Clear();
		}

		public void HandleBackButton()
		{
			if (handlers.Count == 0)
			{
				return;
			}
			BackButtonHandlerDelegate top = handlers[handlers.Count - 1];
			if (top())
			{
				RemoveBackButtonHandler(top);
			}
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				HandleBackButton();
			}
		}
	}

	public interface IPopupable
	{
		void Show();
	}

	/// <summary>
	/// Shows one popup at a time; the others wait in order until the shown one is removed.
	/// </summary>
	public class PopUpManager
	{
		private readonly List<IPopupable> waiting = new List<IPopupable>();

		public IPopupable current { get; private set; }

		public void RequestToShow(IPopupable popup)
		{
			if (popup == current || waiting.Contains(popup))
			{
				return;
			}
			waiting.Add(popup);
			ShowNext();
		}

		public void Remove(IPopupable popup)
		{
			waiting.Remove(popup);
			if (popup == current)
			{
				current = null;
				ShowNext();
			}
		}

		private void ShowNext()
		{
			if (current != null || waiting.Count == 0)
			{
				return;
			}
			current = waiting[0];
			waiting.RemoveAt(0);
			current.Show();
		}
	}

	/// <summary>
	/// The in-game shop (its panels are not part of these scripts): opening and closing, the
	/// packs offered for a currency tab, and localized IAP prices. Made by GameContext.
	/// </summary>
	public class TTShop : MonoBehaviour
	{
		public static TTShop instance;
		public static bool screenActive;
		public static bool shopNeedsUpdate;

		public event Action onShopOpenEvent;
		public event Action onShopClosedEvent;

		public IBillingService billing;
		public ItemConfigModel itemConfigs;
		public BackButtonManager backButtonManager;
		public Currency.Type currentTab;
		public List<ItemConfigData> offers = new List<ItemConfigData>();

		private void Awake()
		{
			instance = this;
			screenActive = false;
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
				screenActive = false;
			}
		}

		public static void OpenShopStorePanel(Currency.Type tab)
		{
			if (instance == null)
			{
				Debug.LogWarning("TTShop: no shop to open");
				return;
			}
			instance.Open(tab);
		}

		public void Open(Currency.Type tab)
		{
			if (shopNeedsUpdate || tab != currentTab || offers.Count == 0)
			{
				offers = new List<ItemConfigData>(itemConfigs.GetAllItems());
				offers.RemoveAll(i => i.category != ItemCategories.STORE.ToString() || i.itemTypeKey != tab.ToString());
				shopNeedsUpdate = false;
			}
			currentTab = tab;
			Debug.Log("TTShop: open on " + tab + ", " + offers.Count + " offers");
			if (!screenActive)
			{
				screenActive = true;
				backButtonManager.AddBackButtonHandler(OnBackButton);
				Raise(onShopOpenEvent);
			}
		}

		public void Close()
		{
			if (!screenActive)
			{
				return;
			}
			screenActive = false;
			backButtonManager.RemoveBackButtonHandler(OnBackButton);
			Debug.Log("TTShop: closed");
			Raise(onShopClosedEvent);
		}

		private bool OnBackButton()
		{
			Close();
			return true;
		}

		/// <summary>
		/// The price of an item (or IAP id) in the store's currency, e.g. "1.99 USD".
		/// </summary>
		public string GetLocalizedPrice(string itemId)
		{
			ItemConfigData item = itemConfigs.GetConfig(itemId);
			string iap = item != null && !string.IsNullOrEmpty(item.iapConfigId) ? item.iapConfigId : itemId;
			return billing.GetPriceInLocalCurrency(iap).ToString("0.00", CultureInfo.InvariantCulture) + " " + billing.GetISOCurrencySymbol(iap);
		}

		// Listeners left by destroyed scenes must not stop the others, so each is called alone.
		private static void Raise(Action e)
		{
			if (e == null)
			{
				return;
			}
			foreach (Action a in e.GetInvocationList())
			{
				try
				{
					a();
				}
				catch (Exception ex)
				{
					Debug.LogError("TTShop listener failed: " + ex.Message);
				}
			}
		}
	}

	/// <summary>
	/// The "character unlocked" screen. Closing it (its button or the back key) dispatches
	/// UnlockScreenCompletedSignal.
	/// </summary>
	public class UnlockScreen : MonoBehaviour
	{
		public static bool screenActive;

		public static UnlockScreen Create()
		{
			screenActive = true;
			UnlockScreen screen = new GameObject("UnlockScreen").AddComponent<UnlockScreen>();
			Binder<BackButtonManager>().AddBackButtonHandler(screen.OnBackButton);
			return screen;
		}

		public void UnlockCharacter(string id)
		{
			Debug.Log("UnlockScreen: " + id + " unlocked");
		}

		public void Close()
		{
			if (!screenActive)
			{
				return;
			}
			screenActive = false;
			Binder<BackButtonManager>().RemoveBackButtonHandler(OnBackButton);
			Destroy(gameObject);
			Binder<UnlockScreenCompletedSignal>().Dispatch();
		}

		private bool OnBackButton()
		{
			Close();
			return true;
		}

		private void OnDestroy()
		{
			screenActive = false;
		}

		private static T Binder<T>()
		{
			return Context.firstContext.injectionBinder.GetInstance<T>();
		}
	}

	/// <summary>
	/// An interstitial is due once the configured seconds have passed since the last one was
	/// requested (or since the start).
	/// </summary>
	public class InterstitialChecker
	{
		private readonly float interval;
		private float lastRequest;

		public InterstitialChecker(GameConfigModel config, RequestInterstitialSignal request)
		{
			interval = config.interstitialIntervalSeconds;
			lastRequest = Time.unscaledTime;
			request.AddListener(() => lastRequest = Time.unscaledTime);
		}

		public bool ShouldDisplayInterstitial()
		{
			return Time.unscaledTime - lastRequest >= interval;
		}
	}

	/// <summary>
	/// Analytics events (named as DeltaDNA names them), each sent with its parameters.
	/// </summary>
	public class DeltaDNAManagerEvents
	{
		private readonly IAnalyticsService analytics;

		public DeltaDNAManagerEvents(IAnalyticsService analytics)
		{
			this.analytics = analytics;
		}

		private void Send(string name, params object[] keysAndValues)
		{
			Dictionary<string, object> p = new Dictionary<string, object>();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				p[(string)keysAndValues[i]] = keysAndValues[i + 1];
			}
			analytics.LogEvent(name, p);
		}

		public void GateUnlocekdEvent(int gateIndex)
		{
			Send("gateUnlocked", "gateIndex", gateIndex);
		}

		public void RVWatchedEvent(string location)
		{
			Send("rvWatched", "location", location);
		}

		public void UIInteractionEvent(string name, string location)
		{
			Send("uiInteraction", "UIName", name, "UILocation", location);
		}

		public void ShopEnteredEvent(string shopId, string shopName, string shopType, string screen)
		{
			Send("shopEntered", "shopID", shopId, "shopName", shopName, "shopType", shopType, "screen", screen);
		}

		public void TransactionEvent(string itemId, int amount, string itemName, string itemType, int cost, string currency, string transactionType, string category, string action)
		{
			Send("transaction", "itemID", itemId, "itemAmount", amount, "itemName", itemName, "itemType", itemType, "cost", cost, "currency", currency, "transactionType", transactionType, "category", category, "action", action);
		}

		public void RealMoneyItemTransactionEvenet(string itemId, int amount, string itemName, string itemType, int priceInCents, string currency, string productName, string action, string receipt, string transactionId)
		{
			Send("realMoneyTransaction", "itemID", itemId, "itemAmount", amount, "itemName", itemName, "itemType", itemType, "price", priceInCents, "currency", currency, "productName", productName, "action", action, "receipt", receipt, "transactionID", transactionId);
		}
	}

	public static class FormatUtility
	{
		/// <summary>
		/// 1234567 -> "1,234,567".
		/// </summary>
		public static string GetCommaFormatedPrice(int value)
		{
			return value.ToString("#,0", CultureInfo.InvariantCulture);
		}
	}

	public static class BuildVersion
	{
		public static string displayVersion
		{
			get
			{
				Version v = typeof(BuildVersion).Assembly.GetName().Version;
				return "v" + v.Major + "." + v.Minor + "." + v.Build;
			}
		}
	}

	public interface ISocialSync
	{
		void RefreshRelationsScores(string level);
	}

	/// <summary>
	/// Reads the signed-in player's friends, their level scores and the player's picture from the
	/// social service into the models, then dispatches ModelSyncCompletedSignal.
	/// </summary>
	public class SocialSync : ISocialSync
	{
		private readonly SocialService social;
		private readonly RelationshipStateModel relationships;
		private readonly RelationshipScoreStateModel scores;
		private readonly SocialStateModel socialState;
		private readonly ModelSyncCompletedSignal completed;

		public SocialSync(SocialService social, RelationshipStateModel relationships, RelationshipScoreStateModel scores, SocialStateModel socialState, ModelSyncCompletedSignal completed)
		{
			this.social = social;
			this.relationships = relationships;
			this.scores = scores;
			this.socialState = socialState;
			this.completed = completed;
		}

		/// <summary>
		/// Refreshes the friends and every level score they have (level: the player's best).
		/// </summary>
		public void RefreshRelationsScores(string level)
		{
			List<RelationshipStateData> friends = new List<RelationshipStateData>();
			Dictionary<string, List<ScoreData>> byLevel = new Dictionary<string, List<ScoreData>>();
			if (social.IsLoggedIn && social.friends != null)
			{
				foreach (SocialFriend f in social.friends)
				{
					friends.Add(new RelationshipStateData { id = f.id, name = f.name, pictureUrl = f.pictureUrl });
					if (f.scores == null)
					{
						continue;
					}
					foreach (KeyValuePair<string, int> s in f.scores)
					{
						if (!byLevel.ContainsKey(s.Key))
						{
							byLevel[s.Key] = new List<ScoreData>();
						}
						byLevel[s.Key].Add(new ScoreData { playerId = f.id, score = s.Value });
					}
				}
			}
			relationships.SetFriends(friends);
			scores.Clear();
			foreach (KeyValuePair<string, List<ScoreData>> l in byLevel)
			{
				scores.SetScores(l.Key, l.Value);
			}
			socialState.SetProfileImage(social.IsLoggedIn ? social.playerPictureUrl : null);
			Debug.Log("SocialSync: " + friends.Count + " friends, best level " + level);
			completed.Dispatch();
		}
	}
}

namespace TabTale.Services.HaxPak
{
	/// <summary>
	/// Shared flags between flows: REQUESTED_AD while an ad asked for by the game is showing.
	/// </summary>
	public class SignalBlackboardHax
	{
		public enum State { NONE, REQUESTED_AD }

		public State state;
	}
}
