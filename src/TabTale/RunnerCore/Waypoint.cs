/*
 * Describes one segment of a lane: a height profile along the waypoint's forward axis, optional
 * turn curves and neighbouring waypoints. From these, callers get next positions, per-step height
 * changes, side steps and ground points. The profile starts at selfOrigin, which lies behind the
 * transform by the collider's world bounds half-depth, and forwardPath maps distance along forward
 * to height above that origin. Awake caches the transform and collider and builds the origin and
 * planes through UpdatePosition. GetStepPosition, GetSideStepPosition and GetGroundLevel recompute
 * the origin, but only UpdatePosition rebuilds the planes, so it must be called again after the
 * waypoint moves. The detection layer and mask are looked up once and shared by all waypoints.
 */
using System;
using UnityEngine;

namespace TabTale.RunnerCore
{
    public class Waypoint : MonoBehaviour
    {
        //Cache
        public Transform selfTransform;
        public Vector3 selfOrigin;

        public Collider collider;

       
        public Type type = Type.PERMANENT;
        //Data
        public enum Type
        {
            PERMANENT,
            TEMPORARY
        }
        [Range(0.0f, 0.5f)] public float Width; // Spawn collider covers this Width to each direction

        public TabTale.RunnerCore.HollywoodRush.Lane lane;

        public AnimationCurve forwardPath = new AnimationCurve();
        public AnimationCurve leftTurnPath = new AnimationCurve();
        public AnimationCurve rightTurnPath = new AnimationCurve();

        public Waypoint leftWaypoint;
        public Waypoint rightWaypoint;

        /// <summary>
        /// This plane passes through the waypoint with its normal along the right axis. Distance
        /// from it is therefore the signed sideways offset from the lane centre line, positive to
        /// the right.
        /// </summary>
        public Plane laneContainingPlane;
        private Plane helperPlane = new Plane();

        /// <summary>
        /// The boundary planes sit at local x +Width and -Width, each facing inward, so a point
        /// between them is at positive distance from both. For example, with Width 0.3 at unit
        /// scale, a point at local x 0.1 is 0.2 from the right plane and 0.4 from the left.
        /// </summary>
        private Plane rightWidthPlane = new Plane();
        private Plane leftWidthPlane = new Plane();

        public const string LayerName = "WaypointDetection";
        public static int Mask;

        /// <summary>
        /// A value of -1 marks the layer as not looked up yet; the first Awake fills Layer and Mask
        /// for every waypoint.
        /// </summary>
        public static int Layer = -1;

        protected void Awake()
        {
            selfTransform = transform;
            collider = gameObject.GetComponent<Collider>();
            UpdatePosition();
            if (Layer == -1)
            {
                Layer = LayerMask.NameToLayer(LayerName);
                Mask = LayerMask.GetMask(LayerName);
            }
        }

        public Vector3 UpdatePosition()
        {
            // The origin is the back face of the collider along forward, using its world
            // axis-aligned half-extent on z.
            selfOrigin = (selfTransform.position - selfTransform.forward * collider.bounds.extents.z);

            laneContainingPlane = new Plane(selfTransform.right, selfTransform.position);

            rightWidthPlane.SetNormalAndPosition(-selfTransform.right, selfTransform.TransformPoint((Vector3.right * Width)));
            leftWidthPlane.SetNormalAndPosition(selfTransform.right, selfTransform.TransformPoint((-Vector3.right * Width)));
            return selfOrigin;
        }

        /// <summary>
        /// Moves from one step along forward, or back for BACKWARDS. When the curve has keys and
        /// the dot test passes, it sets world y to the origin's y plus the curve height. For
        /// example, going FORWARD with the new point 2 from the origin and a curve value of 0.5
        /// there gives y = origin.y + 0.5.
        /// </summary>
        public Vector3 GetPosition(Vector3 from, float stepMagnitude, Direction direction = Direction.FORWARD)
        {
            Vector3 step = selfTransform.forward * stepMagnitude;
            Vector3 nextObstaclePos = Vector3.zero;
            if (direction == Direction.FORWARD)
            {
                nextObstaclePos = from + step;
            }
            else if (direction == Direction.BACKWARDS)
            {
                nextObstaclePos = from - step;
            }


            if (forwardPath.length > 0)
            {
                // The curve's last key time is the path's length along forward from the origin.
                Vector3 endPathPointOnForwardVector = selfOrigin + selfTransform.forward * forwardPath[forwardPath.length - 1].time;
                float yEval = 0;
                bool evaluate = Vector3.Dot(nextObstaclePos, from - endPathPointOnForwardVector - nextObstaclePos) <= 0;

                if (direction == Direction.FORWARD)
                {
                    // This is the straight-line distance from the origin, so any sideways or
                    // vertical offset also counts as progress along the curve.
                    yEval = (nextObstaclePos - selfOrigin).magnitude;
                }
                else if (direction == Direction.BACKWARDS)
                {
                    yEval = (nextObstaclePos - endPathPointOnForwardVector).magnitude;
                }

                if (evaluate)
                {
                    if (direction == Direction.FORWARD)
                    {
                        nextObstaclePos.y = selfOrigin.y + forwardPath.Evaluate(yEval);
                    }
                    else if (direction == Direction.BACKWARDS)
                    {
                        // BACKWARDS reads the curve mirrored: the distance from the path end is
                        // subtracted from the curve's last key time.
                        nextObstaclePos.y = selfOrigin.y + forwardPath.Evaluate(forwardPath[forwardPath.length - 1].time - yEval);
                    }
                }
            }

            return nextObstaclePos;
        }

        /// <summary>
        /// step is forward times stepMagnitude for either direction; direction only chooses where
        /// the next point is sampled. stepUp is up times the change in curve height between the
        /// forward projections of from and of the next point. For example, projections 1 and 1.5
        /// with heights 0.2 and 0.5 give up times 0.3. stepUp stays zero when the curve is empty or
        /// the test fails.
        /// </summary>
        public void GetStepPosition(Vector3 from, float stepMagnitude, out Vector3 step, out Vector3 stepUp, Direction direction = Direction.FORWARD)
        {
            selfOrigin = (selfTransform.position - selfTransform.forward * collider.bounds.extents.z);

            step = selfTransform.forward * stepMagnitude;
            stepUp = Vector3.zero;
            Vector3 nextObstaclePos = Vector3.zero;

            if (direction == Direction.FORWARD)
            {
                nextObstaclePos = from + step;
            }
            else if (direction == Direction.BACKWARDS)
            {
                nextObstaclePos = from - step;
            }

            if (forwardPath.length > 0)
            {
                Vector3 endPathPointOnForwardVector = selfOrigin + selfTransform.forward * forwardPath[forwardPath.length - 1].time;
                
                float directionEval = 0;
                bool evaluate = Vector3.Dot(nextObstaclePos, from - endPathPointOnForwardVector - nextObstaclePos) <= 0;

                if (direction == Direction.FORWARD)
                {
                    directionEval = (nextObstaclePos - selfOrigin).magnitude;
                }
                else if (direction == Direction.BACKWARDS)
                {
                    directionEval = (nextObstaclePos - endPathPointOnForwardVector).magnitude;
                }

                if (evaluate)
                {
                    Vector3 currentContainingVectorRoot = Vector3.Project(from - selfOrigin, selfTransform.forward);
                    Vector3 nextContainingVectorRoot = Vector3.Project(nextObstaclePos - selfOrigin, selfTransform.forward);

                    float rootY = forwardPath.Evaluate(currentContainingVectorRoot.magnitude);
                    float nextObstacleY = forwardPath.Evaluate(nextContainingVectorRoot.magnitude);

                    float nextTickYDiff = nextObstacleY - rootY;
                    stepUp = selfTransform.up * nextTickYDiff;


                }
            }
        }
        
        /// <summary>
        /// Returns zero with turning set to true when the chosen side has a turn curve, leaving the
        /// turn to the caller. Otherwise it starts from GetStepPosition's forward step, discards
        /// the height change, and adds a sideways offset. width is filled only on the straight
        /// sideways branch and stays 0 otherwise.
        /// </summary>
        public Vector3 GetSideStepPosition(Vector3 from, Waypoint targetWaypoint, float stepMagnitude, float sideStepMagnitude, Direction direction, Direction sideStepDirection,
            out bool turning, out float width, AnimationCurve sideStepPath = null, bool useWidth = false)
        {
            selfOrigin = (selfTransform.position - selfTransform.forward * collider.bounds.extents.z);
            Vector3 sideStep = Vector3.zero;

            width = 0;
            if ((sideStepDirection == Direction.LEFT) && leftTurnPath.length > 0 || (sideStepDirection == Direction.RIGHT) && rightTurnPath.length > 0)
            {
                turning = true;
            }
            else
            {
                turning = false;

                Vector3 stepUp;
                GetStepPosition(from, stepMagnitude, out sideStep, out stepUp, direction);

                Vector3 sideStepForwardAddition = selfTransform.right * sideStepMagnitude;


                if (sideStepPath == null)
                {

                    // Any side other than RIGHT is taken as left.
                    float sideStepMultplier = ((sideStepDirection == Direction.RIGHT) ? 1 : -1);
                    sideStep += sideStepForwardAddition * sideStepMultplier;

                    // This is the width left on the side being moved toward: the distance from the
                    // current point to that side's boundary plane.
                    width = sideStepMultplier > 0 ?
                        rightWidthPlane.GetDistanceToPoint(from) :
                        leftWidthPlane.GetDistanceToPoint(from);

                }
                else
                {

                    // On the curve branch, the sideways move follows sideStepPath toward the
                    // target waypoint. The curve is sampled at the current sideways offset over
                    // the origin-to-target distance, and again after adding sideStepMagnitude. The
                    // difference between the two samples is added to the step.
                    Vector3 targetPosition = targetWaypoint.selfTransform.position - selfOrigin;

                    float distanceFromSelf = targetPosition.magnitude;

                    float directionFromRootToTarget = Mathf.Abs(
                            DistanceFromForwardDirection(from)
                        );

                    // For example, a target 4 away with current offset 1 and magnitude 0.5 samples
                    // at 0.25 and 0.375; BACKWARDS samples at 0.75 and 0.625.
                    float currentVectorEval = ((directionFromRootToTarget) / distanceFromSelf);

                    float yToAdd = 0;
                    if (direction == Direction.FORWARD)
                    {
                        yToAdd = sideStepPath.Evaluate(currentVectorEval) * distanceFromSelf;
                    }
                    else if (direction == Direction.BACKWARDS)
                    {
                        yToAdd = sideStepPath.Evaluate(1f - currentVectorEval) * distanceFromSelf;
                    }

                    // targetPosition is not normalised, so the offset grows with both the curve
                    // value and the distance to the target.
                    sideStepForwardAddition = targetPosition * yToAdd;


                    directionFromRootToTarget += sideStepMagnitude;
                    currentVectorEval = ((directionFromRootToTarget) / distanceFromSelf);


                    yToAdd = 0;
                    if (direction == Direction.FORWARD)
                    {
                        yToAdd = sideStepPath.Evaluate(currentVectorEval) * distanceFromSelf;
                    }
                    else if (direction == Direction.BACKWARDS)
                    {
                        yToAdd = sideStepPath.Evaluate(1f - currentVectorEval) * distanceFromSelf;
                    }

                    sideStep += targetPosition * yToAdd - sideStepForwardAddition;
                }

            }
            return sideStep;
        }

        public float DistanceFromForwardDirection(Vector3 point)
        {
            // The distance is signed: positive on the right side of the lane plane, negative on
            // the left.
            float distanceFromForwardPoint = laneContainingPlane.GetDistanceToPoint(point);

            return distanceFromForwardPoint;
        }

        /// <summary>
        /// Returns the height of from above its ground point along up, negative when it is below.
        /// </summary>
        public float GetDistanceFromGroundLevel(Vector3 from)
        {
            Vector3 groundLevel = GetGroundLevel(from);

            helperPlane.SetNormalAndPosition(selfTransform.up, groundLevel);

            float distance = helperPlane.GetDistanceToPoint(from);
           
            return distance;
        }

        /// <summary>
        /// Projects from onto the line from the origin through the transform, which runs along
        /// forward, then lifts that point by the curve height. The result is the ground point under
        /// from.
        /// </summary>
        public Vector3 GetGroundLevel(Vector3 from, Direction direction = Direction.FORWARD)
        {
            selfOrigin = (selfTransform.position - selfTransform.forward * collider.bounds.extents.z);
            Vector3 planeOrigin = selfOrigin;

            Vector3 outVector = selfOrigin + Vector3.Project(from - selfOrigin, (selfTransform.position - selfOrigin));

            if (forwardPath.length > 0)
            {
                Vector3 endPathPointOnForwardVector = selfOrigin + selfTransform.forward * forwardPath[forwardPath.length - 1].time;
                float yEval = 0;
                bool evaluate = Vector3.Dot(outVector, from - endPathPointOnForwardVector - outVector) <= 0;

                if (direction == Direction.FORWARD)
                {
                    yEval = (outVector - planeOrigin).magnitude;
                }
                else if (direction == Direction.BACKWARDS)
                {
                    yEval = (outVector - endPathPointOnForwardVector).magnitude;
                }

                if (evaluate)
                {
                    if (direction == Direction.FORWARD)
                    {
                        outVector += selfTransform.up * forwardPath.Evaluate(yEval);
                    }
                    else if (direction == Direction.BACKWARDS)
                    {
                        outVector += selfTransform.up * forwardPath.Evaluate(forwardPath[forwardPath.length - 1].time - yEval);
                    }
                }
            }

            return outVector;
        }

        /// <summary>
        /// Drawn in the editor when selected: forwardPath appears as 60 blue segments from the
        /// origin to the curve's last key time, with world y lifted by the curve value.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Vector3 forwardPathDisplacement = transform.forward * GetComponent<Collider>().bounds.extents.z;
            if (forwardPath.length > 0)
            {
                int testSteps = 60;
                float timePerTestStep = forwardPath[forwardPath.length - 1].time / testSteps;
                Vector3 pathPos = transform.position - forwardPathDisplacement;
                Vector3 newPathPos = transform.position - forwardPathDisplacement;
                Gizmos.color = Color.blue;
                for (int i = 1; i <= testSteps; i++)
                {
                    pathPos = newPathPos;
                    float time = timePerTestStep * i;
                    float y = forwardPath.Evaluate(time);
                    newPathPos = transform.forward * time - forwardPathDisplacement;
                    newPathPos = transform.position + newPathPos;
                    newPathPos.y += y;
                    Gizmos.DrawLine(pathPos, newPathPos);

                }

            }
        }

        public void PrintVector(Vector3 whichVector, string name = "")
        {
            // Logs at error level, with the name first.
            Debug.LogError(name + "  (" + whichVector.x + ", " + whichVector.y + ", " + whichVector.z + ")");
        }
    }
}
