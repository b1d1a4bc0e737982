/*
 * Keeps a list of movables, starting each one when it is added, and advances every member once per
 * call to Move; StopAll stops and forgets them all. Once subscribed, it reacts to game events.
 * Player death stops the list but remembers its members, and the revive that follows calls Clear
 * on them. A third objective star or the end of idle stops everything. None of this event handling
 * happens until Subscribe is called, and Unsubscribe turns it off again.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.RunnerCore.HollywoodRush
{
  public class Mover<T> : ISubscribable where T : IMovable
  {
    /// <summary>
    /// Movables currently advanced by Move; Add keeps this list free of duplicates.
    /// </summary>
    private List<T> _movables = new List<T>();
    // The movables stopped by a death, kept so that the revive can clear them.
    private List<T> _stoppedByDeath = new List<T>();

    protected bool _isSubscribed = false;

    #region Public Methods

    public Mover() {}

    public void Add(T movable)
    {
      // StartMoving runs only for a movable not already listed, so adding the same one twice
      // starts it once.
      if (!_movables.Contains(movable))
      {
        movable.StartMoving();
        _movables.Add(movable);
      }
    }
    
    public void Move()
    {
      for (int i = 0, count = _movables.Count; i < count; ++i)
      {
        _movables[i].Move();
      }
    }

    public void StopAll()
    {
      for (int i = 0, count = _movables.Count; i < count; ++i)
      {
        _movables[i].Stop();
      }
      _movables.Clear();
    }

    public void Remove(T movable)
    {
      // The movable is stopped even when it is not in the list; List.Remove then does nothing.
      movable.Stop();
      _movables.Remove(movable);
    }

    #endregion

    #region Interface

    public void Subscribe()
    {
      // Unsubscribing first keeps repeated Subscribe calls from attaching each handler twice.
      Unsubscribe();

      GameEventManager.Events.playerDeath += OnPlayerDeath;
      GameEventManager.Events.objectiveStarReached += OnStarAchieved;
      GameEventManager.Events.endIdle += StopAll;
      CoreEventManager.Events.levelRestart += OnLevelRestart;

      _isSubscribed = true;
    }

    public void Unsubscribe()
    {
      GameEventManager.Events.playerDeath -= OnPlayerDeath;
      GameEventManager.Events.objectiveStarReached -= OnStarAchieved;
      GameEventManager.Events.endIdle -= StopAll;
      CoreEventManager.Events.levelRestart -= OnLevelRestart;

      _isSubscribed = false;
    }

    public bool isSubscribed { get { return _isSubscribed; } }

    #endregion

    #region Private Methods

    private void OnPlayerDeath(PlayerController player)
    {
      // The members are copied before StopAll empties the list, so the revive can still reach
      // them.
      _stoppedByDeath.AddRange(_movables);
      StopAll();

      // Removing before adding keeps a single revive handler attached even after several deaths.
      GameEventManager.Events.playerRevive -= OnPlayerRevive;
      GameEventManager.Events.playerRevive += OnPlayerRevive;
    }

    private void OnPlayerRevive(PlayerController player)
    {
      // One-shot: the handler detaches itself before acting.
      GameEventManager.Events.playerRevive -= OnPlayerRevive;

      foreach(T movable in _stoppedByDeath)
      {
        movable.Clear();
      }

      _stoppedByDeath.Clear();
      _movables.Clear();
    }

    private void OnLevelRestart()
    {
      // A restart discards the remembered movables and the pending revive handler, so a later
      // revive clears nothing from the earlier run.
      GameEventManager.Events.playerRevive -= OnPlayerRevive;
      _stoppedByDeath.Clear();
    }

    private void OnStarAchieved(int milestone)
    {
      if (milestone == 3) {
        StopAll();
      }
    }

    #endregion
  }
}
