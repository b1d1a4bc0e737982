namespace TabTale.RunnerCore.HollywoodRush
{
    public class TimedTriggerableObstacle : TriggerableObstacle
    {
        [UnityEngine.HeaderAttribute("Timed Triggerable Obstacle")]
        public float timeOffset;

        public UnityEngine.Transform triggerObject;
        protected UnityEngine.Vector3 _triggerOffset = UnityEngine.Vector3.zero;

        public TimedTriggerableObstacle()
        {
        }

        public virtual UnityEngine.Vector3 SetTriggerOffset()
        {
            this._triggerOffset = TabTale.RunnerCore.HollywoodRush.PlayerController.player.selfTransform.forward * (
                                          GameRuntime.Runtime.modifiedSpeed * this.timeOffset);
            return this._triggerOffset;
        }

        public override void Initialize()
        {
            this.triggerObject.localPosition =  UnityEngine.Vector3.zero;
            // Reset to the parent's origin first so the offset is applied once, never stacked
            // across repeated Initialize calls. Subtracting moves the trigger back toward the
            // approaching player, e.g. speed 20 times 0.5 s puts it 10 units earlier.
            this.triggerObject.position -= this.SetTriggerOffset();
        }

        public override void Trigger(UnityEngine.Collider other, float compensation)
        {
            // The caller's compensation is dropped and zero passed on.
            base.Trigger(other, 0f);
        }
    }
}
