/*
 * In-memory state models for currency, inventory, player flags and gates, progress, per-level
 * bests, settings, the social profile and friends' data. Each keeps its data in private
 * collections and exposes small getters and mutators; the friend and friend-score getters return
 * fresh list copies, while most others hand back the stored objects themselves.
 */
using System;
using System.Collections.Generic;
using TabTale.RunnerCore.HollywoodRush;

namespace TabTale
{
	/// <summary>
	/// The player's balances, kept in memory for the process. A balance never goes below zero, and
	/// GetCurrency is null until the balance is first created.
	/// </summary>
	public class CurrencyStateModel
	{
		private readonly Dictionary<Currency.Type, GameElementData> balances = new Dictionary<Currency.Type, GameElementData>();

		public GameElementData GetCurrency(Currency.Type type)
		{
			GameElementData data;
			// A currency that was never increased gives null here, not a zero entry.
			return balances.TryGetValue(type, out data) ? data : null;
		}

		public int GetCurrencyAmount(Currency.Type type)
		{
			GameElementData data = GetCurrency(type);
			return data == null ? 0 : data.value;
		}

		/// <summary>
		/// Creates the balance when missing. False (and no change) when it would drop below zero.
		/// </summary>
		public bool IncreaseCurrency(Currency.Type type, int amount)
		{
			GameElementData data = GetCurrency(type);
			if (data == null)
			{
				// The zero entry is stored before the range check, so even a rejected decrease
				// leaves the balance existing at 0.
				data = GameElementData.CreateCurrency(type, 0);
				balances[type] = data;
			}
			// Example: balance 5 and amount -8 gives -3, so the call returns false and the balance
			// stays 5.
			if (data.value + amount < 0)
			{
				return false;
			}
			data.value += amount;
			return true;
		}

		public bool SufficientCurrency(GameElementData cost)
		{
			Currency.Type type;
			// False when cost is null or its key names no Currency.Type; otherwise a plain
			// comparison of balance and cost value.
			return ParseType(cost, out type) && GetCurrencyAmount(type) >= cost.value;
		}

		public bool DecreaseCurrency(GameElementData cost)
		{
			Currency.Type type;
			// ParseType runs again only to get the type out; once SufficientCurrency passed, the
			// increase by -cost.value cannot drop below zero. Example: a SOFT cost of 30 against
			// 50 leaves 20.
			return SufficientCurrency(cost) && ParseType(cost, out type) && IncreaseCurrency(type, -cost.value);
		}

		public static bool ParseType(GameElementData data, out Currency.Type type)
		{
			// The out value must be set before the null case returns; Enum.TryParse here matches
			// the key case-sensitively and also accepts a numeric string.
			type = Currency.Type.SOFT;
			return data != null && Enum.TryParse(data.key, out type);
		}
	}

	/// <summary>
	/// Owned items: an item exists once its quantity was first increased; its category comes from
	/// its config.
	/// </summary>
	public class InventoryStateModel
	{
		private readonly ItemConfigModel itemConfigs;
		private readonly Dictionary<string, ItemData> items = new Dictionary<string, ItemData>();

		public InventoryStateModel(ItemConfigModel itemConfigs)
		{
			this.itemConfigs = itemConfigs;
		}

		public ItemData GetItem(string id)
		{
			ItemData item;
			// Guards the dictionary, which cannot look up a null key.
			return id != null && items.TryGetValue(id, out item) ? item : null;
		}

		public bool IncreaseQuantity(string id, int amount)
		{
			ItemData item = GetItem(id);
			if (item == null)
			{
				if (id == null)
				{
					return false;
				}
				ItemConfigData config = itemConfigs.GetConfig(id);
				// The category stays null when no config exists for the id.
				item = new ItemData { id = id, category = config != null ? config.category : null };
				items[id] = item;
			}
			// Quantities clamp at zero and the item remains: quantity 2 with amount -5 gives 0,
			// and the call still returns true.
			item.quantity = Math.Max(0, item.quantity + amount);
			return true;
		}

		public bool SetItemInUse(string id)
		{
			return SetInUse(id, true);
		}

		public bool SetItemUnUsed(string id)
		{
			return SetInUse(id, false);
		}

		/// <summary>
		/// Only items that were increased at least once can be flagged; the flag is kept even when
		/// the quantity is 0.
		/// </summary>
		private bool SetInUse(string id, bool inUse)
		{
			ItemData item = GetItem(id);
			if (item == null)
			{
				return false;
			}
			item.inUse = inUse;
			return true;
		}

		public List<ItemData> GetItemsInUse()
		{
			// A new list on each call, in the dictionary's enumeration order.
			List<ItemData> result = new List<ItemData>();
			foreach (ItemData item in items.Values)
			{
				if (item.inUse)
				{
					result.Add(item);
				}
			}
			return result;
		}
	}

	public class PlayerStateModel
	{
		/// <summary>
		/// One state object for the model's lifetime; GetState returns it, so callers read and
		/// change the same instance.
		/// </summary>
		private readonly PlayerStateData state = new PlayerStateData();

		public PlayerStateData GetState()
		{
			return state;
		}

		public void SetReviewRewardCollected(bool collected)
		{
			state.isReviewRewardCollected = collected;
		}

		public void AddItemToUnlockedList(string id, string data)
		{
			// Overwrites the data of an id that is already unlocked.
			state.unlockedItems[id] = data;
		}

		public bool IsItemUnlocked(string id)
		{
			return state.unlockedItems.ContainsKey(id);
		}

		public void unlockGate(int gateIndex)
		{
			if (!state.unlockedGates.Contains(gateIndex))
			{
				state.unlockedGates.Add(gateIndex);
			}
		}

		public void SetGateUnlockedWithEdgar(int gateIndex)
		{
			if (!state.gatesUnlockedWithEdgar.Contains(gateIndex))
			{
				state.gatesUnlockedWithEdgar.Add(gateIndex);
			}
		}

		public bool IsGateUnlocked(int gateIndex)
		{
			// A gate counts as open when it is in either list; both adders skip duplicates.
			return state.unlockedGates.Contains(gateIndex) || state.gatesUnlockedWithEdgar.Contains(gateIndex);
		}

		public bool isEdgarVideoUsedToday(int dayOfYear)
		{
			// Only a day number is stored, so this is plain equality with the last value set.
			return state.dayEdgarVideoWatched == dayOfYear;
		}

		public void setDayEdgarVideoWatched(int dayOfYear)
		{
			state.dayEdgarVideoWatched = dayOfYear;
		}
	}

	/// <summary>
	/// The highest level reached and per-key progress (e.g. collectibles gathered).
	/// </summary>
	public class ProgressStateModel
	{
		private int maxLevel;
		private readonly Dictionary<string, GameElementData> progress = new Dictionary<string, GameElementData>();

		public int GetMaxLevel()
		{
			return maxLevel;
		}

		public void SetMaxLevel(int level)
		{
			// Never lowers the maximum: with 5 stored, SetMaxLevel(3) keeps 5.
			maxLevel = Math.Max(maxLevel, level);
		}

		public GameElementData GetProgress(string key)
		{
			GameElementData data;
			return key != null && progress.TryGetValue(key, out data) ? data : null;
		}

		public void IncreaseProgress(string key, int amount)
		{
			GameElementData data = GetProgress(key);
			if (data == null)
			{
				// A missing key starts at 0 before the amount is added, so the first call stores
				// the amount itself.
				progress[key] = data = new GameElementData(GameElementType.State, key, 0);
			}
			data.value += amount;
		}
	}

	/// <summary>
	/// Per-level results by Objective.ProgressType; each keeps the best value set.
	/// </summary>
	public class LevelStateModel
	{
		private readonly Dictionary<string, GameElementData> levels = new Dictionary<string, GameElementData>();

		public GameElementData GetLevelProgress(string levelId, Objective.ProgressType type)
		{
			GameElementData data;
			// Entries are keyed by the level id, a slash and the enum name of the progress type.
			return levels.TryGetValue(levelId + "/" + type, out data) ? data : null;
		}

		public void SetLevelProgress(string levelId, Objective.ProgressType type, int value)
		{
			GameElementData data = GetLevelProgress(levelId, type);
			if (data == null)
			{
				// The first value is stored as given; later calls keep the larger one: 120 stored,
				// then 90, stays 120. The entry's own key is the type name.
				levels[levelId + "/" + type] = new GameElementData(GameElementType.State, type.ToString(), value);
			}
			else
			{
				data.value = Math.Max(data.value, value);
			}
		}
	}

	public class SettingsStateModel
	{
		private bool sound = true;
		private bool music = true;
		private bool ads = true;

		public bool SoundOn()
		{
			return sound;
		}

		public bool MusicOn()
		{
			return music;
		}

		public bool ShowingAds()
		{
			return ads;
		}

		public void ToggleSound()
		{
			sound = !sound;
		}

		public void ToggleMusic()
		{
			music = !music;
		}
	}

	public class SocialStateModel
	{
		private readonly GenericPropertyData profileImage = new GenericPropertyData { id = "profileImage", value = string.Empty };

		public GenericPropertyData GetProfileImage()
		{
			return profileImage;
		}

		public void SetProfileImage(string url)
		{
			// A null url is stored as an empty string, so the value is never null.
			profileImage.value = url ?? string.Empty;
		}
	}

	/// <summary>
	/// The signed-in player's friends, filled by SocialSync.
	/// </summary>
	public class RelationshipStateModel
	{
		private readonly List<RelationshipStateData> friends = new List<RelationshipStateData>();

		public IEnumerable<RelationshipStateData> GetAllSharedState()
		{
			// A copy, so callers cannot change the stored list.
			return new List<RelationshipStateData>(friends);
		}

		public string GetFriendImage(string id)
		{
			RelationshipStateData friend = friends.Find(f => f.id == id);
			// Uses the first friend with a matching id; no match or no picture gives an empty
			// string.
			return friend != null && friend.pictureUrl != null ? friend.pictureUrl : string.Empty;
		}

		public void SetFriends(IEnumerable<RelationshipStateData> list)
		{
			friends.Clear();
			// Replaces the whole list rather than merging.
			friends.AddRange(list);
		}
	}

	/// <summary>
	/// The friends' scores per level id, filled by SocialSync.
	/// </summary>
	public class RelationshipScoreStateModel
	{
		private readonly Dictionary<string, List<ScoreData>> scores = new Dictionary<string, List<ScoreData>>();

		public IEnumerable<ScoreData> GetScores(string levelId)
		{
			List<ScoreData> list;
			// Always a new list; an unknown or null level id yields an empty one.
			return new List<ScoreData>(levelId != null && scores.TryGetValue(levelId, out list) ? list : new List<ScoreData>());
		}

		public void SetScores(string levelId, List<ScoreData> list)
		{
			// Stores the caller's list itself, so later changes to it show up in GetScores copies.
			scores[levelId] = list;
		}

		public void Clear()
		{
			scores.Clear();
		}
	}
}
