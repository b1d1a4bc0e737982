/*
 * Plain data classes and enums for the game's configs, the player's state and purchase results.
 * GameElementData is the shared record of a typed key and an amount. Item configs hold lists of it
 * as costs, restrictions and rewards, and MysteryBoxData holds a list of it as rewards. ItemData
 * and PlayerStateData hold what the player owns and has unlocked, and BuyItemResult reports how a
 * purchase ended.
 */
using System.Collections.Generic;

namespace TabTale
{
	/// <summary>
	/// A currency (the soft and hard collected events carry one).
	/// </summary>
	public class Currency
	{
		/// <summary>
		/// SOFT is 0 and HARD is 1 here; CurrencyType below gives the same names other numbers.
		/// </summary>
		public enum Type { SOFT, HARD }

		public Type type;
	}

	public enum GameElementType { Currency, Item, State }

	public enum ItemType { Item, Currency }

	public enum ItemCategories { STORE }

	/// <summary>
	/// The central value object: a typed key with an amount (a cost, a reward, a restriction, a
	/// currency balance or a progress value).
	/// </summary>
	public class GameElementData
	{
		public GameElementType type;
		public string key;
		public int value;

		public GameElementData()
		{
		}

		public GameElementData(GameElementType type, string key, int value)
		{
			this.type = type;
			this.key = key;
			this.value = value;
		}

		/// <summary>
		/// The key is the enum name, so CreateCurrency(Currency.Type.HARD, 20) gives type Currency,
		/// key "HARD" and value 20, which prints as Currency:HARD=20.
		/// </summary>
		public static GameElementData CreateCurrency(Currency.Type type, int value)
		{
			return new GameElementData(GameElementType.Currency, type.ToString(), value);
		}

		/// <summary>
		/// Returns a new object with the same three fields, so changing the clone's value leaves
		/// the original untouched.
		/// </summary>
		public GameElementData Clone()
		{
			return new GameElementData(type, key, value);
		}

		public override string ToString()
		{
			return type + ":" + key + "=" + value;
		}
	}

	public class GenericPropertyData
	{
		public string id;
		public string value;
	}

	public class Pair<TFirst, TSecond>
	{
		public TFirst First { get; set; }
		public TSecond Second { get; set; }
	}

	public class ItemConfigData
	{
		public string id;
		public string name;
		public string category;
		public ItemType itemType;
		public string itemTypeKey;
		public int quantity;
		/// <summary>
		/// Defaults to an empty string, not null, when the config leaves it out.
		/// </summary>
		public string iapConfigId = string.Empty;
		public List<GameElementData> costs = new List<GameElementData>();
		public List<GameElementData> restrictions = new List<GameElementData>();
		public List<GenericPropertyData> properties = new List<GenericPropertyData>();
		// What opening a box grants (mystery boxes only).
		public List<GameElementData> rewards = new List<GameElementData>();

		public override string ToString()
		{
			return "ItemConfigData " + id + " (" + category + ")";
		}
	}

	public class ItemGroupConfigData
	{
		public string id;
		public string category;
		public List<string> items = new List<string>();
	}

	public class IAPConfigData
	{
		public string id;
		public decimal price;
	}

	public class CollectibleConfigData
	{
		public string id;
		public List<GenericPropertyData> assets = new List<GenericPropertyData>();
	}

	public class MysteryBoxData
	{
		public List<GameElementData> rewards = new List<GameElementData>();
	}

	public class ItemData
	{
		public string id;
		public string category;
		public int quantity;
		public bool inUse;
	}

	public class PlayerStateData
	{
		public bool isReviewRewardCollected;
		/// <summary>
		/// Starts at -1 rather than 0.
		/// </summary>
		public int dayEdgarVideoWatched = -1;
		public List<int> unlockedGates = new List<int>();
		public List<int> gatesUnlockedWithEdgar = new List<int>();
		// Unlocked item or group id -> the extra data given with it.
		public Dictionary<string, string> unlockedItems = new Dictionary<string, string>();
	}

	public class RelationshipStateData
	{
		public string id;
		public string name;
		public string pictureUrl;
	}

	public class ScoreData
	{
		public string playerId;
		public int score;
	}

	/// <summary>
	/// AutoDetect takes 0, so SOFT is 1 and HARD is 2 here, against 0 and 1 in Currency.Type; the
	/// two enums match by name only.
	/// </summary>
	public enum CurrencyType { AutoDetect, SOFT, HARD }

	public enum BuyItemResultCode { Success, InsufficientCurrency, RestrictionsNotMet, Failed }

	/// <summary>
	/// A new result's resultCode is Success, the enum's first value, until it is set.
	/// </summary>
	public class BuyItemResult
	{
		public string itemId;
		public BuyItemResultCode resultCode;
		// Set for IAP items only.
		public PurchaseIAPResult purchaseIAPResult;
	}
}
