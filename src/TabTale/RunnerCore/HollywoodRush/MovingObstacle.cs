/*
 * An obstacle that, when triggered, registers with the track's obstacle mover and is then advanced
 * along the player's lane waypoint each time its Move is called. Disabling it unregisters it.
 * Initialize shifts it ahead along the player's forward direction by an offset built from speed
 * and trigger distance. StartMoving and Stop have empty bodies, so motion comes only from Move
 * calls. It also acts as a collision listener that sends pickups touching it into their bounce
 * state.
 */
using UnityEngine;
using EnumExtensions;

namespace TabTale.RunnerCore.HollywoodRush
{
  public class MovingObstacle : TriggerableObstacle, ICollisionListener, IMovable
  {
    public float triggerDistance = 5f;
    public float speedMultiplier = 1f;

    protected Waypoint _globalLaneWaypoint;
    protected Vector3  _cachedOffset = Vector3.zero;

    #region Override Methods

    protected override void Awake()
    {
      base.Awake();

      // Caches the transform used by Move, Initialize and Trigger.
      _selfTransform = transform;
    }

    /// <summary>
    /// The empty override means no base Start logic runs for this type.
    /// </summary>
    protected override void Start() {}

    public void StartMoving()
    {

    }

    public void Move()
    {
      // Per-frame distance: speedMultiplier × the runtime's modified speed × frame time.
      float distance = speedMultiplier * GameRuntime.Runtime.modifiedSpeed * Time.deltaTime;

      _selfTransform.position = _globalLaneWaypoint.GetPosition(_selfTransform.position, distance, Direction.BACKWARDS);
    }

    public void Stop()
    {

    }

    public float GetTriggerDistance()
    {
      return triggerDistance;
    }

    public virtual Vector3 SetCachedOffset()
    {
      // Same rule as the bouncer: forward × speedMultiplier × triggerDistance, plus the collider's
      // half depth on z.
      _cachedOffset = PlayerController.player._selfTransform.forward * speedMultiplier * triggerDistance;
      _cachedOffset[2] += _selfCollider.bounds.extents[2];

      return _cachedOffset;
    }

    public virtual void Clear()
    {
      gameObject.SetActive(false);
    }

    public override void Initialize()
    {
      SetCachedOffset();
      _selfTransform.position += _cachedOffset;

      Stop();
    }

    protected Waypoint GetDirectionWaypoint()
    {
      // Middle wins over left, and left over right; the chosen flag value shifted right by one bit
      // is the waypoint index.
      Lane waypointLane = Lane.NONE;

      if (lane.Has(Lane.MIDDLE))
      {
        waypointLane = Lane.MIDDLE;
      }
      else if (lane.Has(Lane.LEFT))
      {
        waypointLane = Lane.LEFT;
      }
      else if (lane.Has(Lane.RIGHT))
      {
        waypointLane = Lane.RIGHT;
      }

      return PlayerController.player.waypoints[(int)waypointLane >> 1];
    }

    public override void Trigger(Collider other, float compensation)
    {
      // The base trigger runs only when there is an animator, with zero compensation; the
      // compensation moves the obstacle forward below.
      if (animator != null)
      {
        base.Trigger(other, 0f);
      }

      _globalLaneWaypoint = GetDirectionWaypoint();
      _selfTransform.position += PlayerController.player._selfTransform.forward * compensation;

      // From here on, Move calls from the obstacle mover advance this obstacle.
      Track.instance.obstacleMover.Add(this);
    }

    public override void ResetFromPool()
    {
      base.ResetFromPool();
      Stop();
    }

    #endregion

    #region Detector Interface

    public void CollisionEnter(Collider detector, Collider other)
    {
      // Only objects on the pickup layer that are not children of this obstacle are sent into the
      // bounce state.
      if (other.gameObject.layer == Pickup.Layer && gameObject.transform != other.gameObject.transform.parent)
      {
        Pickup pickup = other.GetComponent<Pickup>();
        pickup.EnterBounceState(detector);
      }
    }

    public void CollisionStay(Collider detector, Collider other)
    {
    }

    public void CollisionExit(Collider detector, Collider other)
    {
    }

    #endregion

    #region MonoBehaviour Methods

    private void OnDisable()
    {
      // Skips unregistering when no track instance exists.
      if (Track.instance != null)
      {
        Track.instance.obstacleMover.Remove(this);
      }
    }

    #endregion
  }
}
