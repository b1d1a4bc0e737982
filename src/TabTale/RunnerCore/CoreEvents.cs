using System;
using UnityEngine;

namespace TabTale.RunnerCore
{
	public delegate void VoidDelegate();

	/// <summary>
	/// The runner core's event hub. Every event is a delegate field seeded with a no-op, so it can
	/// be invoked from anywhere without a null check; the runner (or a test) raises them.
	/// </summary>
	public class CoreEvents
	{
		public VoidDelegate gameInitialized = CoreEventManager.IdleVoid;
		public VoidDelegate runStart = CoreEventManager.IdleVoid;
		public VoidDelegate runPause = CoreEventManager.IdleVoid;
		public VoidDelegate runResume = CoreEventManager.IdleVoid;
		public VoidDelegate levelRestart = CoreEventManager.IdleVoid;
		public VoidDelegate highScoreReached = CoreEventManager.IdleVoid;
		public VoidDelegate chaseStart = CoreEventManager.IdleVoid;
		public Action<float> distanceRan = delegate { };
		public Action<float> runDuration = delegate { };
		public Action<float> scoreIncreased = delegate { };
		public Action<float> scoreMultiplierIncreased = delegate { };
		public Action<Currency, int> softCurrencyCollected = delegate { };
		public Action<Currency, int> hardCurrencyCollected = delegate { };
		public Action<Collider> obstacleJumpAvoided = delegate { };
		public Action<Collider> obstacleRollAvoided = delegate { };
		// The int is a Powerup.Type.
		public Action<int> powerupCollected = delegate { };
		public Action<int> powerupExpired = delegate { };
	}

	public static class CoreEventManager
	{
		private static CoreEvents _events = new CoreEvents();

		public static CoreEvents Events
		{
			get { return _events; }
		}

		/// <summary>
		/// Drops every handler (a new level starts with a fresh hub).
		/// </summary>
		public static void Reset()
		{
			_events = new CoreEvents();
		}

		// Does nothing by design: the seed of VoidDelegates.
		public static void IdleVoid()
		{
		}
	}

	/// <summary>
	/// Swipe directions (TTouchKit) and directions along a lane (Waypoint).
	/// </summary>
	public enum Direction
	{
		FORWARD,
		BACKWARDS,
		LEFT,
		RIGHT,
		UP,
		DOWN
	}

	public interface ICollisionListener
	{
		void CollisionEnter(Collider detector, Collider other);
		void CollisionStay(Collider detector, Collider other);
		void CollisionExit(Collider detector, Collider other);
	}

	public class Powerup
	{
		// Also the config key of a powerup's duration (its name) and the int of the powerup events.
		public enum Type
		{
			NONE = 0,
			MAGNET = 1,
			DOUBLE_STARS = 2,
			SHOES = 3,
			SUPER_COSTUME = 4,
			BUBBLE = 5,
			FAME_BOOST = 6
		}
	}
}

namespace EnumExtensions
{
	/// <summary>
	/// Flag tests and unions on any enum.
	/// </summary>
	public static class EnumerationExtensions
	{
		public static bool Has<T>(this Enum type, T value)
		{
			long v = Convert.ToInt64(value);
			return (Convert.ToInt64(type) & v) == v;
		}

		public static T Add<T>(this Enum type, T value)
		{
			return (T)Enum.ToObject(typeof(T), Convert.ToInt64(type) | Convert.ToInt64(value));
		}
	}
}
