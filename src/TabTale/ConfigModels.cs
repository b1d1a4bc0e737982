using System;
using System.Collections.Generic;
using LitJson;
using TabTale.RunnerCore.HollywoodRush;

namespace TabTale
{
	/// <summary>
	/// Read-only configs from Resources/config.json, found by id. GetAllConfigs returns a new List
	/// each call, so callers may remove from it.
	/// </summary>
	public abstract class ConfigModel<T>
	{
		protected readonly List<T> configs;
		private readonly Func<T, string> idOf;

		protected ConfigModel(List<T> configs, Func<T, string> idOf)
		{
			this.configs = configs ?? new List<T>();
			this.idOf = idOf;
		}

		public IEnumerable<T> GetAllConfigs()
		{
			return new List<T>(configs);
		}

		public T GetConfig(string id)
		{
			return configs.Find(c => idOf(c) == id);
		}
	}

	public class ItemConfigModel : ConfigModel<ItemConfigData>
	{
		public ItemConfigModel(List<ItemConfigData> configs) : base(configs, c => c.id)
		{
		}

		public IEnumerable<ItemConfigData> GetAllItems()
		{
			return GetAllConfigs();
		}

		public ItemConfigData GetItem(string id)
		{
			return GetConfig(id);
		}
	}

	public class ItemGroupConfigModel : ConfigModel<ItemGroupConfigData>
	{
		public ItemGroupConfigModel(List<ItemGroupConfigData> configs) : base(configs, c => c.id)
		{
		}
	}

	public class IAPConfigModel : ConfigModel<IAPConfigData>
	{
		public IAPConfigModel(List<IAPConfigData> configs) : base(configs, c => c.id)
		{
		}

		public IAPConfigData GetIAP(string id)
		{
			return GetConfig(id);
		}
	}

	public class CollectibleConfigModel : ConfigModel<CollectibleConfigData>
	{
		public CollectibleConfigModel(List<CollectibleConfigData> configs) : base(configs, c => c.id)
		{
		}
	}

	/// <summary>
	/// The map's gates and level names ("map" in config.json).
	/// </summary>
	public class MapConfigModel
	{
		public int gateAfterEveryXLevels;
		public List<int> starsRequiredToUnlockEachGate;
		public List<Pair<int, string>> levelStringNames;
	}

	/// <summary>
	/// Free-form switches ("general" in config.json).
	/// </summary>
	public class GeneralParameterConfigModel
	{
		private readonly JsonData parameters;

		public GeneralParameterConfigModel(JsonData parameters)
		{
			this.parameters = parameters;
		}

		public bool GetBool(string key, bool defaultValue)
		{
			if (parameters == null || !parameters.IsObject || !parameters.ContainsKey(key))
			{
				return defaultValue;
			}
			JsonData v = parameters[key];
			bool b;
			return v.IsBoolean ? (bool)v : bool.TryParse(v.ToString(), out b) ? b : defaultValue;
		}
	}

	/// <summary>
	/// Tuning of the run and its HUD ("game" in config.json) and the level configs ("levels").
	/// </summary>
	public class GameConfigModel
	{
		public float uiShineDuration;
		public float uiShineRotationSpeed;
		public float uiProgressSpeed;
		public float uiPowerupDuration;
		public float uiCountDownStartScale;
		public float reviveDuration;
		// HARD currency one revive costs.
		public int reviveCost;
		// An interstitial is due this many seconds after the last one.
		public float interstitialIntervalSeconds;
		// Powerup.Type name -> seconds.
		public Dictionary<string, float> powerupDurations = new Dictionary<string, float>();
		public List<LevelConfigData> levels = new List<LevelConfigData>();

		public float GetPowerupDuration(string typeName)
		{
			float d;
			return powerupDurations.TryGetValue(typeName, out d) ? d : 0f;
		}

		public LevelConfigData GetLevelConfig(string id)
		{
			return levels.Find(l => l.id == id);
		}
	}
}
