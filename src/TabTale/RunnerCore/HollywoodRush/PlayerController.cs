using UnityEngine;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// The player: its transform, its three lane waypoints (left, middle, right) and its state
	/// flags. Moving it is the runner's part; this keeps the state in step with the run's events and
	/// hands child triggers of obstacles (e.g. a timed obstacle's trigger object) to the obstacle.
	/// </summary>
	public class PlayerController : MonoBehaviour
	{
		public static PlayerController player { get; private set; }

		public Waypoint[] waypoints = new Waypoint[3];
		public PlayerState state = PlayerState.NONE;
		public Transform _selfTransform;

		public Transform selfTransform
		{
			get { return _selfTransform; }
		}

		public bool playerHasState(PlayerState required)
		{
			return (state & required) == required;
		}

		private void Awake()
		{
			player = this;
			_selfTransform = transform;
			CoreEventManager.Events.runStart += OnRun;
			CoreEventManager.Events.levelRestart += OnRun;
			GameEventManager.Events.playerDeath += OnDeath;
			GameEventManager.Events.playerRevive += OnRevive;
		}

		private void OnDestroy()
		{
			if (player == this)
			{
				player = null;
			}
		}

		private void OnRun()
		{
			state = PlayerState.RUNNING;
		}

		private void OnDeath(PlayerController p)
		{
			state = PlayerState.DEAD;
		}

		private void OnRevive(PlayerController p)
		{
			state = PlayerState.RUNNING;
		}

		private void OnTriggerEnter(Collider other)
		{
			// A trigger on the obstacle itself is handled by the obstacle.
			TriggerableObstacle obstacle = other.gameObject.GetComponentInParent<TriggerableObstacle>();
			if (obstacle != null && obstacle.gameObject != other.gameObject)
			{
				obstacle.OnPlayerEntered(GetComponent<Collider>());
			}
		}
	}

	/// <summary>
	/// The track: owns the obstacle mover (moved every frame) and ticks the moving bouncers'
	/// updaters once per frame.
	/// </summary>
	public class Track : MonoBehaviour
	{
		public static Track instance { get; private set; }

		public Mover<MovingObstacle> obstacleMover = new Mover<MovingObstacle>();

		private MovingBouncer[] _bouncers;

		private void Awake()
		{
			instance = this;
			obstacleMover.Subscribe();
		}

		private void Start()
		{
			_bouncers = FindObjectsOfType<MovingBouncer>();
		}

		private void Update()
		{
			obstacleMover.Move();
			foreach (MovingBouncer bouncer in _bouncers)
			{
				if (bouncer.gameObject.activeInHierarchy)
				{
					bouncer.updater();
				}
			}
		}

		private void OnDestroy()
		{
			obstacleMover.Unsubscribe();
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
