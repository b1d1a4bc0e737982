/*
 * A bouncer that, once triggered, moves itself along the player's waypoint for its lane by
 * attaching Move to its own updater delegate rather than joining a shared mover. Initialize pushes
 * it ahead of its spawn point along the player's forward direction and leaves it stopped. Trigger
 * picks the lane waypoint, applies a forward compensation and starts movement. Player death, a
 * third objective star, endIdle and pool resets all detach Move, and a revive after a trigger
 * deactivates the object.
 */
using UnityEngine;
using EnumExtensions;

namespace TabTale.RunnerCore.HollywoodRush
{
  public class MovingBouncer : Bouncer, IMovable
  {
    /// <summary>
    /// Whatever invokes this delegate drives the movement; Move is on it only between StartMoving
    /// and Stop.
    /// </summary>
    public VoidDelegate updater;
    public float triggerDistance = 5f;
    public float speedMultiplier = 1f;

    protected Waypoint _globalLaneWaypoint;
    protected Vector3  _cachedOffset = Vector3.zero;

    #region Override Methods

    protected override void Awake()
    {
      base.Awake();
      // Starting the delegate at an idle method means it is not null before Move is attached.
      updater = new VoidDelegate(CoreEventManager.IdleVoid);
    }

    public float GetTriggerDistance()
    {
      return triggerDistance;
    }

    /// <summary>
    /// The offset is player forward × speedMultiplier × triggerDistance, plus the collider's half
    /// depth on z; e.g. forward (0,0,1), multiplier 1, distance 5 and extent 0.5 give (0,0,5.5).
    /// </summary>
    public virtual Vector3 SetCachedOffset()
    {
      _cachedOffset = PlayerController.player._selfTransform.forward * speedMultiplier * triggerDistance;
      _cachedOffset[2] += _selfCollider.bounds.extents[2];

      return _cachedOffset;
    }

    public override void Initialize()
    {
      base.Initialize();
      SetCachedOffset();
      transform.position += _cachedOffset;

      // Drops any revive handler left from an earlier trigger of this instance.
      GameEventManager.Events.playerRevive -= OnPlayerRevive;

      Stop();
    }

    protected override void Start()
    {
      GameEventManager.Events.playerDeath += OnPlayerDeath;
      GameEventManager.Events.objectiveStarReached += OnStarAchieved;
      GameEventManager.Events.endIdle += Stop;
    }

    public override void Trigger(Collider other, float compensation)
    {
      // The base trigger runs only when there is an animator, and always with zero compensation,
      // because the compensation is applied to the position below instead.
      if (animator != null)
      {
        base.Trigger(other, 0f);
      }

      _globalLaneWaypoint = GetDirectionWaypoint();
      selfTransform.position += PlayerController.player._selfTransform.forward * compensation;
      StartMoving();

      GameEventManager.Events.playerRevive -= OnPlayerRevive;
      GameEventManager.Events.playerRevive += OnPlayerRevive;
    }

    public void Move()
    {
      // This is the distance for one frame; e.g. multiplier 1.5, speed 10 and deltaTime 0.02 give
      // 0.3 units.
      float distance = speedMultiplier * GameRuntime.Runtime.modifiedSpeed * Time.deltaTime;

      selfTransform.position = _globalLaneWaypoint.GetPosition(selfTransform.position, distance, Direction.BACKWARDS);
    }

    protected Waypoint GetDirectionWaypoint()
    {
      // Lanes are checked in the order middle, left, right, so with several flags the first match
      // wins, and with none Lane.NONE is used; the chosen value shifted right by one bit indexes
      // the player's waypoints.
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

    public override void ResetFromPool()
    {
      base.ResetFromPool();
      Stop();
    }

    #endregion

    #region Private Methods

    private void OnPlayerDeath (PlayerController player)
    {
      Stop();
    }

    #endregion

    #region IMovable Interface

    public void StartMoving()
    {
      // Removing before adding keeps Move attached at most once.
      updater -= Move;
      updater += Move;
    }

    public void Stop()
    {
      updater -= Move;
    }

    private void OnPlayerRevive(PlayerController player)
    {
      Clear();
    }

    private void OnStarAchieved(int milestone)
    {
      if (milestone == 3) {
        Stop();
      }
    }

    public void Clear()
    {
      gameObject.SetActive(false);
    }

    #endregion
  }
}
