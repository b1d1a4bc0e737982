/*
 * Moves the obstacle's trigger object back along the player's forward direction by modifiedSpeed
 * times timeOffset, so the player reaches it earlier.
 */
using UnityEngine;

namespace TabTale.RunnerCore.HollywoodRush
{
    public class TimedTriggerableObstacle : TriggerableObstacle
    {
        [Header("Timed Triggerable Obstacle")]
        public float timeOffset;

        public Transform triggerObject;
        protected Vector3 _triggerOffset = Vector3.zero;

        public virtual Vector3 SetTriggerOffset()
        {
            // Example: forward (0,0,1), modifiedSpeed 10, timeOffset 0.5 gives (0,0,5).
            _triggerOffset = PlayerController.player.selfTransform.forward * (
                                          GameRuntime.Runtime.modifiedSpeed * timeOffset);
            return _triggerOffset;
        }

        public override void Initialize()
        {
            // Resetting first stops repeated Initialize calls from stacking offsets.
            triggerObject.localPosition =  Vector3.zero;
            triggerObject.position -= SetTriggerOffset();
        }

        public override void Trigger(Collider other, float compensation)
        {
            // The incoming compensation is ignored; zero is always passed.
            base.Trigger(other, 0f);
        }
    }
}
