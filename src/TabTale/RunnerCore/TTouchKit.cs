/*
 * Turns mouse button 0 into tap, swipe, drag and longpress gestures and raises a C# event for each
 * stage, all from one shared instance. A press resets the gesture state. Each held frame adds up
 * axis travel, pushes the position into a seven-entry history and, until a gesture is triggered,
 * may start a longpress or a drag. While a gesture is active, drag and longpress fire per-frame
 * events. The release frame decides swipe, then tap or longpress end, then drag end, and clears
 * the state. Other code, such as the slot slider, reads gestureDuration and gestureStartPos from
 * the instance while handling these events.
 */
using UnityEngine;
using System;
using EnumExtensions;

namespace TabTale.RunnerCore
{
    public class TTouchKit : MonoBehaviour {

        [FlagsAttribute]
        public enum TouchType
        {
            /// <summary>
            /// Flags start at bit 1, so NONE is a bit of its own rather than zero.
            /// </summary>
            NONE = (1 << 1),
            TAP = (1 << 2),
            SWIPE = (1 << 3),
            DRAG = (1 << 4),
            LONGPRESS = (1 << 5),
        };

        public TouchType type = TouchType.NONE;

        /// <summary>
        /// These are sums of the absolute per-frame pointer movement in pixels on each axis; the
        /// larger one picks a swipe's axis.
        /// </summary>
        public float totalX;
        public float totalY;

        /// <summary>
        /// The history holds pointer positions, newest at index 0. Entries not filled since the
        /// press stay at the zero vector.
        /// </summary>
        [Header("Gesture Stat")]
        public Vector3[] previousPositionQueue = new Vector3[7];

        //For swipe
        [Header("Swipe")]
        public float swipeRecognizeTime = 0.5f;
        /// <summary>
        /// This distance is in pixels and compared as a squared distance, so 3 means a net move of
        /// at least 3 px.
        /// </summary>
        public float swipeRecognizeDistance = 3f;

        //For Drags
        [Header("Drag")]
        public float dragRecognizeTime = 0.035f;

        //Longpress
        [Header("Longpress")]
        public float longpressRecognizeTime = 0.23f;

        ///GESTURE REGARDLESS OF TYPE
        public float gestureDuration = 0f;
        public bool gestureActive = false;
        public bool gestureTriggered = false;//Gesture triggered i.e. type is set
        public Vector3 gestureStartPos;
        public float longpressDuration = 0f;

        //TapGesture
        public delegate void TapGesture(Vector3 inputPos);
        public event TapGesture tapGestureEvent;

        //SwipeGesture
        //@power is gesture magnitude
        public delegate void SwipeGesture(Vector3 endPos, float power, Direction direction);
        public event SwipeGesture swipeGestureEvent;

        //DragGesture
        public delegate void DragGestureStart(Vector3 currentPos);
        public event DragGestureStart DragGestureStartEvent;
        public delegate void DragGesture(Vector3 currentPos, Vector3 previousPos);
        public event DragGesture DragGestureEvent;
        public delegate void DragGestureEnd(Vector3 currentPos, Vector3 prevPos, float duration);
        public event DragGestureEnd DragGestureEndEvent;

        //LongpressGesture
        public delegate void LongpressGestureStart(Vector3 currentPos);
        public event LongpressGestureStart LongpressGestureStartEvent;
        public delegate void LongpressGesture(Vector3 currentPos);
        public event LongpressGesture LongpressGestureEvent;
        public delegate void LongpressGestureEnd(Vector3 currentPos, float duration);
        public event LongpressGestureEnd LongpressGestureEndEvent;

        [Header("DoubleTap")]
        private float touchStartTime = 0f;

        private static TTouchKit _instance;
        /// <summary>
        /// A host GameObject is created on first use if none exists. AddComponent runs Awake before
        /// the assignment below, and Awake then stores the same component, so nothing is destroyed.
        /// </summary>
        public static TTouchKit instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("TTouchKit").AddComponent<TTouchKit>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Any later instance removes its whole GameObject, so the first one stays the instance.
        /// </summary>
        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

            // On the press frame the history is cleared and seeded with the press point, so the
            // first travel measurement adds nothing. gestureTriggered is not reset here but on
            // release.
            if (Input.GetMouseButtonDown(0))
            {
                ClearPreviousPositionQueue();
                UpdatePreviousPositionQueue(Input.mousePosition);

                gestureStartPos = Input.mousePosition;
                gestureActive = true;
                totalX = 0f;
                totalY = 0f;
                type = TouchType.NONE;
                gestureDuration = 0f;
                longpressDuration = 0f;
            }

            //ON MOUSE CLICK IS HELD DOWN
            if (Input.GetMouseButton(0) && gestureActive)
            {
                // Travel is measured against history[0], the previous frame's point, before the
                // new one is pushed.
                totalX += Mathf.Abs(Input.mousePosition[0] - previousPositionQueue[0][0]);
                totalY += Mathf.Abs(Input.mousePosition[1] - previousPositionQueue[0][1]);

                UpdatePreviousPositionQueue(Input.mousePosition);

                gestureDuration += Time.deltaTime;

                //LONGPRESS and DRAG has to be recognised BEFORE if gesture is triggered as longpress
                if (!gestureTriggered)
                {
                    // posMove is the net move from the press point. A longpress needs the button
                    // held at least longpressRecognizeTime (0.23 s by default) while staying
                    // within about 4.5 px of the start, since 20 is a squared distance.
                    Vector3 posMove = (Input.mousePosition - gestureStartPos);

                    //LONGPRESS
                    if (gestureDuration >= longpressRecognizeTime && posMove.sqrMagnitude < 20)
                    {
                        type = type.Add(TouchType.LONGPRESS);
                        gestureTriggered = true;
                        LongpressGestureStartTrigger(Input.mousePosition);
                    }

                    //DRAG
                    if (gestureDuration >= dragRecognizeTime && !type.Has(TouchType.DRAG))
                    {
                        // A drag starts after 0.035 s whatever the movement. gestureTriggered is
                        // read only on entering this block, so a drag can still start in the frame
                        // a longpress triggers.
                        type = type.Add(TouchType.DRAG);
                        DragGestureStartTrigger(Input.mousePosition);
                    }

                }

            }

            if (gestureActive)
            {
                //Drag
                if (type.Has(TouchType.DRAG))
                {
                    // history[1] is the previous frame's point, because history[0] was just
                    // replaced by this frame's.
                    DragGestureTrigger(Input.mousePosition, previousPositionQueue[1]);
                }

                //LONGPRESS
                if (type.Has(TouchType.LONGPRESS))
                {
                    longpressDuration += Time.deltaTime;

                    LongpressGestureTrigger(Input.mousePosition);
                }

            }

            // ON MOUSE CLICK IS RELEASED
            if (Input.GetMouseButtonUp(0))
            {
                totalX += Mathf.Abs(Input.mousePosition[0] - previousPositionQueue[0][0]);
                totalY += Mathf.Abs(Input.mousePosition[1] - previousPositionQueue[0][1]);

                UpdatePreviousPositionQueue(Input.mousePosition);

                gestureDuration += Time.deltaTime;

                // if you held for X amount of time and dragged more than X amount of pixels they it is a SWIPE
                Vector3 posMove = (Input.mousePosition - gestureStartPos);

                //SWIPE
                if (GetAnomaliesCount() > 1 && gestureDuration <= swipeRecognizeTime && posMove.sqrMagnitude >= swipeRecognizeDistance * swipeRecognizeDistance)
                {
                    // A swipe needs more than one changed pair in the history, at most
                    // swipeRecognizeTime held, and a net move of at least swipeRecognizeDistance.
                    // A touch that never moves leaves copies of one point followed by zeros, which
                    // is at most one changed pair, so it is never a swipe.
                    type = type.Add(TouchType.SWIPE);
                    gestureTriggered = true;
                    // The axis with more accumulated travel wins, and the sign of the net move
                    // picks the side. Power is the straight-line distance in pixels; for example,
                    // a move of (30, 40) gives power 50.
                    Direction swipeDir = Direction.RIGHT;
                    if (totalX > totalY)
                    {
                        if (posMove[0] >= 0)
                        {
                            swipeDir = Direction.RIGHT;
                        }
                        else
                        {
                            swipeDir = Direction.LEFT;
                        }
                    }
                    else
                    {
                        if (posMove[1] >= 0)
                        {
                            swipeDir = Direction.UP;
                        }
                        else
                        {
                            swipeDir = Direction.DOWN;
                        }
                    }

                    //SWIPE EVENT
                    SwipeGestureTrigger(Input.mousePosition, (Input.mousePosition - gestureStartPos).magnitude, swipeDir);
                }

                //TAP
                if (!gestureTriggered && posMove.sqrMagnitude <= 35)
                {
                    // A tap needs no longpress or swipe in this gesture and a net move within
                    // about 5.9 px (35 is a squared distance). A press held past the drag
                    // threshold still gets a drag end below.
                    TapGestureTrigger(Input.mousePosition);
                }
                //LONGPRESS
                else if (type.Has(TouchType.LONGPRESS))
                {
                    LongpressGestureEndTrigger(Input.mousePosition, longpressDuration);
                }

                //DRAG
                if (type.Has(TouchType.DRAG))
                {
                    DragGestureEndTrigger(Input.mousePosition, previousPositionQueue[1], gestureDuration);
                }

                // This ends the gesture; held frames do nothing more until the next press.
                gestureActive = false;
                gestureTriggered = false;
                type = TouchType.NONE;
            }
        }

        public void ClearPreviousPositionQueue()
        {
            for (int i = 0; i < previousPositionQueue.Length; i++)
            {
                previousPositionQueue[i] = Vector3.zero;
            }
        }

        public void UpdatePreviousPositionQueue(Vector3 lastPos)
        {
            // Shifts each entry one place older, dropping the oldest, then stores the new point at
            // 0.
            for (int i = previousPositionQueue.Length - 1; i > 0; i--)
            {
                previousPositionQueue[i] = previousPositionQueue[i - 1];
            }
            previousPositionQueue[0] = lastPos;

        }

        /// <summary>
        /// Returns the mean absolute y change between neighbouring entries, skipping pairs whose
        /// older entry has y exactly 0, which is how cleared entries look.
        /// </summary>
        public float GetAverageY()
        {
            float yDiff = 0;
            int counter = 0;
            for (int i = 0; i < previousPositionQueue.Length - 1; i++)
            {
                if (previousPositionQueue[i + 1][1] != 0)
                {
                    yDiff += Mathf.Abs(previousPositionQueue[i][1] - previousPositionQueue[i + 1][1]);
                    counter++;
                }
            }
            return yDiff / counter;
        }

        public float GetAverageX()
        {
            float xDiff = 0;
            int counter = 0;
            for (int i = 0; i < previousPositionQueue.Length - 1; i++)
            {
                if (previousPositionQueue[i + 1][0] != 0)
                {
                    xDiff += Mathf.Abs(previousPositionQueue[i][0] - previousPositionQueue[i + 1][0]);
                    counter++;
                }
            }
            return xDiff / counter;
        }

        /// <summary>
        /// Counts neighbouring entries that differ, including the step from the last real point to
        /// the zeroed tail.
        /// </summary>
        public int GetAnomaliesCount()
        {
            int anomalies = 0;
            for (int i = 0; i < previousPositionQueue.Length - 1; i++)
            {
                if (previousPositionQueue[i] != previousPositionQueue[i + 1])
                {
                    anomalies++;
                }
            }
            return anomalies;
        }

        public void TapGestureTrigger(Vector3 inputPos)
        {
            // The null check lets a gesture run with no subscribers.
            if (tapGestureEvent != null)
            {
                tapGestureEvent(inputPos);
            }
        }
        public void SwipeGestureTrigger(Vector3 endPos, float power, Direction direction)
        {
            if (swipeGestureEvent != null)
            {
                swipeGestureEvent(endPos, power, direction);
            }
        }

        public void DragGestureStartTrigger(Vector3 currentPos)
        {
            if (DragGestureStartEvent != null)
            {
                DragGestureStartEvent(currentPos);
            }
        }
        public void DragGestureTrigger(Vector3 currentPos, Vector3 previousPos)
        {
            if (DragGestureEvent != null)
            {
                DragGestureEvent(currentPos, previousPos);
            }
        }
        public void DragGestureEndTrigger(Vector3 currentPos, Vector3 prevPos, float duration)
        {
            if (DragGestureEndEvent != null)
            {
                DragGestureEndEvent(currentPos, prevPos, duration);
            }
        }

        public void LongpressGestureStartTrigger(Vector3 currentPos)
        {
            if (LongpressGestureStartEvent != null)
            {
                LongpressGestureStartEvent(currentPos);
            }
        }
        public void LongpressGestureTrigger(Vector3 currentPos)
        {
            if (LongpressGestureEvent != null)
            {
                LongpressGestureEvent(currentPos);
            }
        }
        public void LongpressGestureEndTrigger(Vector3 currentPos, float duration)
        {
            if (LongpressGestureEndEvent != null)
            {
                LongpressGestureEndEvent(currentPos, duration);
            }
        }

        public bool ApproximateVector(Vector3 v, Vector3 u, float range)
        {
            // Compares squared lengths, which avoids a square root; range 2 accepts points whose
            // squared distance is at most 4.
            range *= range;
            if ((u - v).sqrMagnitude <= range)
            {
                return true;
            }
            return false;

        }
    }
}
