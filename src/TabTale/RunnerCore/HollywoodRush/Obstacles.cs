using UnityEngine;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// An obstacle that the player sets off: the player's collider entering its trigger calls
	/// Trigger once per run; the base Trigger fires the animator's "Trigger". Other contacts go to
	/// its ICollisionListener. Start readies it.
	/// </summary>
	public class TriggerableObstacle : MonoBehaviour
	{
		public Lane lane = Lane.MIDDLE;
		public Animator animator;
		public Transform _selfTransform;
		public Collider _selfCollider;

		protected bool _triggered;
		private Vector3 _placedPosition;

		protected virtual void Awake()
		{
			_selfTransform = transform;
			_selfCollider = GetComponent<Collider>();
			if (animator == null)
			{
				animator = GetComponent<Animator>();
			}
			_placedPosition = transform.localPosition;
		}

		protected virtual void Start()
		{
			Initialize();
		}

		public virtual void Initialize()
		{
			_triggered = false;
		}

		public virtual void Trigger(Collider other, float compensation)
		{
			if (animator != null)
			{
				animator.SetTrigger("Trigger");
			}
		}

		/// <summary>
		/// Back where the scene (or pool) placed it, untriggered.
		/// </summary>
		public virtual void ResetFromPool()
		{
			_triggered = false;
			_selfTransform.localPosition = _placedPosition;
			if (animator != null)
			{
				animator.ResetTrigger("Trigger");
			}
		}

		protected void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.GetComponentInParent<PlayerController>() != null)
			{
				OnPlayerEntered(other);
			}
			else
			{
				// Anything else is handed to the obstacle's collision listener, if it has one.
				(this as ICollisionListener)?.CollisionEnter(_selfCollider, other);
			}
		}

		// Also called by the player when it enters a trigger on a child of this obstacle.
		public void OnPlayerEntered(Collider player)
		{
			if (!_triggered)
			{
				_triggered = true;
				Trigger(player, 0f);
			}
		}
	}

	/// <summary>
	/// A triggerable that bounces at the player; it calls its transform selfTransform.
	/// </summary>
	public class Bouncer : TriggerableObstacle
	{
		public Transform selfTransform
		{
			get { return _selfTransform; }
		}
	}

	/// <summary>
	/// Something to pick up in the run. A moving obstacle that runs into it knocks it up and away;
	/// it falls back to the height it had.
	/// </summary>
	public class Pickup : MonoBehaviour
	{
		public static int Layer
		{
			get { return LayerMask.NameToLayer("Pickup"); }
		}

		public float bounceSpeed = 8f;
		public float sideSpeed = 3f;
		public float gravity = 30f;
		public bool bouncing;

		private Vector3 _velocity;
		private float _groundY;

		public void EnterBounceState(Collider detector)
		{
			Vector3 away = transform.position - detector.transform.position;
			away.y = 0f;
			float length = away.magnitude;
			_velocity = (length > 0f ? away * (sideSpeed / length) : Vector3.zero) + Vector3.up * bounceSpeed;
			if (!bouncing)
			{
				_groundY = transform.position.y;
			}
			bouncing = true;
		}

		private void Update()
		{
			if (!bouncing)
			{
				return;
			}
			_velocity.y -= gravity * Time.deltaTime;
			Vector3 p = transform.position + _velocity * Time.deltaTime;
			if (p.y <= _groundY && _velocity.y < 0f)
			{
				p.y = _groundY;
				bouncing = false;
			}
			transform.position = p;
		}
	}

	// A box pickup (the COLLECT_BOX objective counts boxCollected).
	public class Box : Pickup
	{
	}
}
