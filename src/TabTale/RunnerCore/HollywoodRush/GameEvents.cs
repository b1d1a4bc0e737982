using System;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// The game's event hub: delegate fields seeded with no-ops, raised by the runner, the HUD and
	/// the objective.
	/// </summary>
	public class GameEvents
	{
		public Action<PlayerController> playerDeath = delegate { };
		public Action<PlayerController> playerRevive = delegate { };
		public Action<RunEndScreen.State> runEnd = delegate { };
		public Action<RunEndScreen.State> levelEnd = delegate { };
		// (segment 1..3, fraction of the segment, "progress / requirement")
		public Action<int, float, string> objectiveProgressed = delegate { };
		public Action<int> objectiveStarReached = delegate { };
		public Action<Box> boxCollected = delegate { };
		public VoidDelegate endIdle = CoreEventManager.IdleVoid;
		public VoidDelegate tutorialStart = CoreEventManager.IdleVoid;
		public VoidDelegate tutorialEnd = CoreEventManager.IdleVoid;
	}

	public static class GameEventManager
	{
		private static GameEvents _events = new GameEvents();

		public static GameEvents Events
		{
			get { return _events; }
		}

		public static void Reset()
		{
			_events = new GameEvents();
		}
	}

	// Lanes as flags; (int)lane >> 1 is the index of the lane's waypoint (0 left, 1 middle, 2 right).
	[Flags]
	public enum Lane
	{
		NONE = 0,
		LEFT = 1,
		MIDDLE = 2,
		RIGHT = 4
	}

	// What the player is doing (flags). NONE as a requirement is met in any state.
	[Flags]
	public enum PlayerState
	{
		NONE = 0,
		RUNNING = 1,
		JUMPING = 2,
		SLIDING = 4,
		POWERED = 8,
		DEAD = 16
	}

	public interface IMovable
	{
		void StartMoving();
		void Move();
		void Stop();
		void Clear();
	}

	public interface ISubscribable
	{
		void Subscribe();
		void Unsubscribe();
		bool isSubscribed { get; }
	}

	// A UI element animated by LevelUI until Update returns true (done).
	public interface IActivatable
	{
		void Activate();
		void Deactivate();
		bool Update();
	}
}
