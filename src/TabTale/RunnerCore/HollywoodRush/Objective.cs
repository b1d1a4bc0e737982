/*
 * Tracks one objective's progress toward three star thresholds taken from its description. Setting
 * the description resets progress and selects the first threshold. SubscribeToEvents then attaches
 * only the handlers the objective's type needs, plus a run-start report. Each handler feeds an
 * amount into UpdateProgress, which raises star and progress events and tells the handler to
 * detach itself once three stars are reached. The description must be set before subscribing,
 * since both the switch and the handlers read it.
 */
namespace TabTale.RunnerCore.HollywoodRush
{
  public class Objective
  {
    public enum ProgressType
    {
      OBJECTIVE_PROGRESS,
      OBJECTIVE_STARS
    }

    private ObjectiveDescription _description;
    /// <summary>
    /// Stars earned so far, from 0 to 3.
    /// </summary>
    private int                  lastStarReached   = 0;
    /// <summary>
    /// Cumulative amount needed for the next star; the current segment runs from
    /// previousStarRequirement to this value.
    /// </summary>
    private int                  starRequirement   = -1;
    private int                  previousStarRequirement = -1;

    /// <summary>
    /// Cumulative across stars rather than reset per segment; once all stars are reached it is
    /// clamped to the third threshold.
    /// </summary>
    public float                 progress;

    #region Public Methods

    public ObjectiveDescription description
    {
      get
      {
        return _description;
      }

      set
      {
        // Resetting everything here lets the same object be reused for a new description.
        _description = value;
        lastStarReached = 0;
        progress = 0f;
        starRequirement = -1;
        previousStarRequirement = -1;
        SetStarRequirement();
      }
    }

    public int stars    { get { return lastStarReached; } }

    private string formattedProgress
    {
      get
      {
        // E.g. progress 12.7 toward 25 reads "12 / 25".
        return ((int)progress).ToString() + " / " + starRequirement.ToString();
      }
    }

    private void SetStarRequirement()
    {
      // Thresholds are cumulative: after one star, the segment runs from oneStarAmount to
      // twoStarAmount. At three stars no branch matches, so the last values remain.
      if (lastStarReached == 0) {
        starRequirement = _description.oneStarAmount;
        previousStarRequirement = 0;
      } else if (lastStarReached == 1) {
        starRequirement = _description.twoStarAmount;
        previousStarRequirement = _description.oneStarAmount;
      } else if (lastStarReached == 2) {
        starRequirement = _description.threeStarAmount;
        previousStarRequirement = _description.twoStarAmount;
      }
    }

    #endregion

    #region EventObservers

    public void SubscribeToEvents()
    {
      // Types without a case attach only the run-start handler.
      switch (_description.type)
      {
      case ObjectiveDescription.Type.COLLECT_COINS:
        CoreEventManager.Events.softCurrencyCollected += OnCoinCollected;
        break;
      case ObjectiveDescription.Type.RUN:
        CoreEventManager.Events.distanceRan += OnDistanceRun;
        break;
      case ObjectiveDescription.Type.JUMP_OVER_OBSTACLE:
        CoreEventManager.Events.obstacleJumpAvoided += OnObstacleJumpAvoided;
        break;
      case ObjectiveDescription.Type.SLIDE_UNDER_OBSTACLE:
        CoreEventManager.Events.obstacleRollAvoided += OnObstacleRollAvoided;
        break;
      case ObjectiveDescription.Type.COLLECT_COINS_USING_POWERUP:
        // For coin-with-powerup objectives coins are not counted yet; collecting the matching
        // powerup attaches the coin handler, and its expiry removes it again.
        CoreEventManager.Events.powerupCollected += OnPowerupCollected;
        CoreEventManager.Events.powerupExpired += OnPowerupExpired;
        break;
      case ObjectiveDescription.Type.GET_SCORE_MULTIPLIER:
        CoreEventManager.Events.scoreMultiplierIncreased += OnScoreMultiplierIncreased;
        break;
      case ObjectiveDescription.Type.USE_POWERUP:
        CoreEventManager.Events.powerupCollected += OnPowerupCollected;
        break;
      case ObjectiveDescription.Type.DURATION:
        CoreEventManager.Events.runDuration += OnRunDuration;
        break;
      case ObjectiveDescription.Type.CHASED:
        CoreEventManager.Events.chaseStart += OnChaseTrigger;
        break;
      case ObjectiveDescription.Type.COLLECT_BOX:
        GameEventManager.Events.boxCollected += OnBoxCollected;
        break;
      case ObjectiveDescription.Type.COLLECT_EDGAR:
        CoreEventManager.Events.hardCurrencyCollected += OnHardCurrencyCollected;
        break;
      case ObjectiveDescription.Type.USE_ANY_POWERUP:
        CoreEventManager.Events.powerupCollected += OnPowerupCollected;
        break;
      }

      CoreEventManager.Events.runStart += OnRunStart;
    }

    public void UnsubscribeFromEvents()
    {
      // Every handler is removed whatever the type; removing a handler that is not attached does
      // nothing.
      CoreEventManager.Events.softCurrencyCollected -= OnCoinCollected;
      CoreEventManager.Events.distanceRan           -= OnDistanceRun;
      CoreEventManager.Events.obstacleJumpAvoided    -= OnObstacleJumpAvoided;
      CoreEventManager.Events.obstacleRollAvoided    -= OnObstacleRollAvoided;
      CoreEventManager.Events.powerupCollected      -= OnPowerupCollected;
      CoreEventManager.Events.powerupExpired        -= OnPowerupExpired;
      CoreEventManager.Events.scoreMultiplierIncreased -= OnScoreMultiplierIncreased;
      CoreEventManager.Events.runStart -= OnRunStart;
      CoreEventManager.Events.runDuration -= OnRunDuration;
      CoreEventManager.Events.chaseStart -= OnChaseTrigger;
      GameEventManager.Events.boxCollected -= OnBoxCollected;
      CoreEventManager.Events.hardCurrencyCollected -= OnHardCurrencyCollected;
      CoreEventManager.Events.powerupCollected -= OnPowerupCollected;
    }
      
    public void OnHardCurrencyCollected(Currency currency, int value)
    {
      if (UpdateProgress(value))
      {
        CoreEventManager.Events.hardCurrencyCollected -= OnHardCurrencyCollected;
      }
    }
    
    public void OnBoxCollected(Box box)
    {
      if (UpdateProgress(1f))
      {
        GameEventManager.Events.boxCollected -= OnBoxCollected;
      }
    }

    public void OnChaseTrigger()
    {
      if (UpdateProgress(1f))
      {
        CoreEventManager.Events.chaseStart -= OnChaseTrigger;
      }
    }

    public void OnDistanceRun(float distance)
    {
      // Distance, coins and duration count only while the player has the description's required
      // state.
      if (PlayerController.player.playerHasState(_description.requiredState))
      {
        if (UpdateProgress(distance))
        {
          CoreEventManager.Events.distanceRan -= OnDistanceRun;
        }
      }
    }

    public void OnCoinCollected(Currency currency, int value)
    {
      if (PlayerController.player.playerHasState(_description.requiredState))
      {
        if (UpdateProgress(value))
        {
          CoreEventManager.Events.softCurrencyCollected -= OnCoinCollected;
        }
      }
    }

    public void OnObstacleJumpAvoided(UnityEngine.Collider obstacle)
    {
      if (UpdateProgress(1f))
      {
        CoreEventManager.Events.obstacleJumpAvoided -= OnObstacleJumpAvoided;
      }
    }

    public void OnObstacleRollAvoided(UnityEngine.Collider obstacle)
    {
      if (UpdateProgress(1f))
      {
        CoreEventManager.Events.obstacleRollAvoided -= OnObstacleRollAvoided;
      }
    }

    public void OnPowerupCollected(int typeValue)
    {
      Powerup.Type type = (Powerup.Type)typeValue;

      // USE_ANY_POWERUP counts every powerup, while USE_POWERUP counts only the configured type.
      if ((_description.type == ObjectiveDescription.Type.USE_POWERUP && _description.powerupType == type) || 
        _description.type == ObjectiveDescription.Type.USE_ANY_POWERUP)
      {
        if (UpdateProgress(1f))
        {
          CoreEventManager.Events.powerupCollected -= OnPowerupCollected;
        }
      }
      else if (_description.type == ObjectiveDescription.Type.COLLECT_COINS_USING_POWERUP)
      {
        if (type == _description.powerupType)
        {
          // Add subscription if it's already collected (for case when player collects powerup in the middle of the game).
          CoreEventManager.Events.softCurrencyCollected -= OnCoinCollected;
          CoreEventManager.Events.softCurrencyCollected += OnCoinCollected;
        }
      }
    }
    
    public void OnPowerupExpired(int typeValue)
    {
      Powerup.Type type = (Powerup.Type)typeValue;
      if (_description.type == ObjectiveDescription.Type.COLLECT_COINS_USING_POWERUP)
      {
        if (type == _description.powerupType)
        {
          CoreEventManager.Events.softCurrencyCollected -= OnCoinCollected;
        }
      }
    }

    public void OnScoreMultiplierIncreased(float value)
    {
      if (UpdateProgress(1f))
      {
        CoreEventManager.Events.scoreMultiplierIncreased -= OnScoreMultiplierIncreased;
      }
    }

    public void OnRunDuration(float deltaTime)
    {
      if (PlayerController.player.playerHasState(_description.requiredState))
      {
        if (UpdateProgress(deltaTime))
        {
          CoreEventManager.Events.runDuration -= OnRunDuration;
        }
      }
    }
    #endregion

    #region Private Methods

    // returns true if max stars reached
    private bool UpdateProgress(float amount)
    {
      // After three stars nothing more counts, and returning true keeps callers detaching.
      if (lastStarReached >= 3) {
        return true;
      }
      
      // Worked example with thresholds 10, 25 and 50: progress 8 plus 20 gives 28. That passes 10
      // and 25, firing stars 1 and 2, and then segment 3 is reported at (28 − 25) / (50 − 25) =
      // 0.12.
      progress += amount;
      
      // Must achieve segment; one amount may cross several thresholds.
      while (progress >= starRequirement) {
        lastStarReached++;
        
        // Cap at 3
        if (lastStarReached == 3) {
          // Clamping makes the progress text end at exactly the third threshold.
          progress = starRequirement;
          // Full progress for the last segment is reported before the third star is announced.
          GameEventManager.Events.objectiveProgressed.Invoke(lastStarReached, 1f, formattedProgress);
          GameEventManager.Events.objectiveStarReached.Invoke(lastStarReached);
          
          return true;
        }
        
        // We reached a star.
        GameEventManager.Events.objectiveStarReached.Invoke(lastStarReached);
        // Moves to the next segment before the loop tests the new threshold.
        SetStarRequirement();
      }
      
      // Still within a segment
      GameEventManager.Events.objectiveProgressed.Invoke(lastStarReached + 1, (progress - previousStarRequirement) / (starRequirement - previousStarRequirement), formattedProgress);
      return false;
    }

    public string GetSegmentLeftMessage()
    {
      // The remaining amount is truncated; e.g. 25 − 12.7 = 12.3 shows as "12 coins" for a coin
      // objective.
      return string.Format("{0} {1}", (int)(starRequirement - progress), GetUnitsString());
    }

    public string GetUnitsString()
    {
      bool plurar = false;
      string units = string.Empty;

      // Plural only when more than one unit remains; 1 or less takes the singular.
      plurar = (starRequirement - progress) > 1;
      switch (_description.type)
      {
        // units = meters
        case ObjectiveDescription.Type.RUN:
          units = plurar ? "meters" : "meter";
          break;

        // units = coins
        case ObjectiveDescription.Type.COLLECT_COINS:
          units = plurar ? "coins" : "coin";
          break;
          
        // units = powerups
        case ObjectiveDescription.Type.USE_POWERUP:
          units = plurar ? "powerups" : "powerup";
          break;
          
        // units = obstacles
        case ObjectiveDescription.Type.JUMP_OVER_OBSTACLE:
          units = plurar ? "obstacles" : "obstacle";
          break;

        // units = obstacles
        case ObjectiveDescription.Type.SLIDE_UNDER_OBSTACLE:
          units = plurar ? "obstacles" : "obstacle";
          break;

        // units = coins
        case ObjectiveDescription.Type.COLLECT_COINS_USING_POWERUP:
          units = plurar ? "coins" : "coin";
          break;

        // units = fan likes
        case ObjectiveDescription.Type.GET_SCORE_MULTIPLIER:
          units = plurar ? "fan likes" : "fan like";
          break;

        // units = chases
        case ObjectiveDescription.Type.CHASED:
          units = plurar ? "chases" : "chase";
          break;

        // units = seconds
        case ObjectiveDescription.Type.DURATION:
          units = plurar ? "seconds" : "second";
          break;
        
        // Types without a case, including COLLECT_BOX, COLLECT_EDGAR and USE_ANY_POWERUP, get
        // generic units.
        default:
          units = plurar ? "units" : "unit";
          break;
      }

      return units;
    }

    /// <summary>
    /// The segment is capped at 3, so a finished objective reports segment 3 at fraction 1 rather
    /// than a fourth segment.
    /// </summary>
    private void OnRunStart()
    {
      // Reports the current segment and its fraction, which is segment 1 at 0 for a new objective.
      GameEventManager.Events.objectiveProgressed.Invoke(System.Math.Min(lastStarReached + 1, 3), (progress - previousStarRequirement) / (starRequirement - previousStarRequirement), formattedProgress);
    }

    #endregion
  }
}
