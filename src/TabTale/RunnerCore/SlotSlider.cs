/*
 * Lays out a row of slot transforms under a slider transform and moves that slider from touch
 * callbacks so that a slot lands at its origin. CreateSlots must run first: it builds the slots,
 * asks feelGoodScroller for as many nodes, and fixes the slider's travel range. Each frame, Update
 * scales the slots by their nearness to world x 0, eases toward a predicted stop after a fast
 * release, and then places the slots through Slide. OnSlideStart, OnSlideEnd and SlideToNode
 * destroy any running tween before moving the slider, so only one tween acts on it at a time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.RunnerCore
{
    public class SlotSlider : MonoBehaviour
    {
        public Transform characterSlider;
        public Transform slider;

        public List<Transform> slots = new List<Transform>();
        public float sliderSpaceBetweenSlots = 1f;

        public float sliderNormalSize = 1f;
        public float sliderSelectedSize = 1.25f;

        [Range(0, 0.5f)]
        public float thresholdSliderSpaceToMove = 0.3f;

        private float maxSliderLength;
        private GoTween tween;

        //FeelGood
        [Header("FeelGoodSlider")]
        public FeelGoodScroller feelGoodScroller;
        public float slotSlideSpeed;
        public float slidePower = 1f;

        public bool slideEnded = false;
        public float targetPos = 0;
        private float predictionTarget = 0;
        private float[] deltaPower = new float[5];
        private Vector3 startPos = Vector3.zero;

        [Header("Float Speed")]
        public float Speed = 0.35f;

        void Start()
        {
            characterSlider.position = new Vector3(0, -2, 0);

            // Outside the editor Speed is forced to 0.35, so an inspector value for it only takes
            // effect in the editor.
            if (!Application.isEditor)
            {
                Speed = 0.35f;
            }

        }

        void Update()
        {
            UpdateSliderSlotSize();

            if (slideEnded)
            {
                EaseSlideOut();
            }

            Slide();

        }

        public void Slide()
        {
            int slotCount = slots.Count;
            for (int i = 0; i < slotCount; i++)
            {
                // Slot positions are overwritten every frame, so the spacing set in CreateSlots
                // lasts only until the first Update. translatedValues needs at least as many
                // entries as there are slots.
                slots[i].localPosition = Vector3.right * feelGoodScroller.translatedValues[i];
            }
        }

        public void CreateSlots(int numOfSlots)
        {
            for (int i = 0; i < numOfSlots; i++)
            {
                GameObject tempGO = new GameObject();
                tempGO.name = "Slot" + i;
                tempGO.transform.parent = slider;

                Vector3 slotPos = Vector3.right * i * sliderSpaceBetweenSlots;
                tempGO.transform.localPosition = slotPos;

                if (i == 0)
                {
                    tempGO.transform.localScale = Vector3.one * sliderSelectedSize;
                }
                else
                {
                    tempGO.transform.localScale = Vector3.one * sliderNormalSize;
                }

                slots.Add(tempGO.transform);

            }

            feelGoodScroller.CreateNodes(numOfSlots);

            // This is the slider's travel range: x may sit between -maxSliderLength and 0. For
            // example, 5 slots spaced 1 apart give 4.
            maxSliderLength = (slots.Count - 1f) * sliderSpaceBetweenSlots;

        }

        public void OnSlideStart(Vector3 currentPos)
        {
            if (tween != null) tween.destroy();

            slideEnded = false;
        }

        public void OnSlideActive(Vector3 currentPos, Vector3 prevPos, float delta)
        {
            float directionToMove = currentPos.x - prevPos.x;
            float d = GetSign(directionToMove);

            // The horizontal finger move is taken as a fraction of screen width, plus delta signed
            // by that move and scaled by frame time, then multiplied by Speed. For example, 108 px
            // on a 1080 px screen with delta 0 and Speed 0.35 moves the slider 0.035 units.
            slotSlideSpeed = directionToMove / Screen.width + delta * d * Time.deltaTime;
            slotSlideSpeed *= Speed;

            if (float.IsNaN(slotSlideSpeed))
            {
                slotSlideSpeed = 0;
            }

            Vector3 currentSliderPos = slider.localPosition;
            currentSliderPos.x += slotSlideSpeed;

            slider.localPosition = currentSliderPos;
        }

        public void EaseSlideOut()
        {
            //Prediction method
            Vector3 currentPos = slider.localPosition;
            // Each frame closes 10% of the remaining gap to predictionTarget, so the ease-out
            // speed depends on the frame rate.
            currentPos.x = Mathf.Lerp(currentPos.x, predictionTarget, 0.1f);

            slider.localPosition = currentPos;
        }

        public float GetSign(float value)
        {
            float s = 0;
            if (value < 0)
            {
                s = -1;
            }
            else if (value > 0)
            {
                s = 1;
            }

            return s;
        }

        public void OnSlideEnd(Vector3 currentPos, Vector3 prevPos, float duration)
        {
            //Snapping to right side
            if (tween != null) tween.destroy();

            if (slider.localPosition.x > 0)
            {

                tween = Go.to(slider, 0.3f, new GoTweenConfig()
                .localPosition(Vector3.zero)
                .setEaseType(GoEaseType.BackOut));

            }
            //Snapping to left side
            else if (slider.localPosition.x < -maxSliderLength)
            {

                tween = Go.to(slider, 0.3f, new GoTweenConfig()
                .localPosition(-Vector3.right * maxSliderLength)
                .setEaseType(GoEaseType.BackOut));
            }
            else if (Mathf.Abs(slotSlideSpeed) <= 0.8f)
            {
                slideEnded = false;
                Vector3 newPosition = slider.localPosition;

                if (TTouchKit.instance.gestureDuration < 0.4f)
                {
                    // A gesture shorter than 0.4 s also moves one unit past the rounded position
                    // in the drag's direction. For example, x -1.3 after a leftward flick rounds
                    // to -1 and becomes -2, which is the next slot when spacing is 1.
                    newPosition.x = (int)Mathf.Round(newPosition.x) - (int)GetSign(TTouchKit.instance.gestureStartPos.x - currentPos.x);
                }
                else
                {
                    newPosition.x = (int)Mathf.Round(newPosition.x);
                }

                // Tween time follows how long the finger was down, kept between 0.25 and 0.5 s.
                tween = Go.to(slider, Mathf.Clamp(TTouchKit.instance.gestureDuration, 0.25f, 0.5f), new GoTweenConfig()
                .localPosition(newPosition)
                .setEaseType(GoEaseType.SineOut));

            }
            else
            {
                slideEnded = true;
                float sampleSpeed = slotSlideSpeed;

                predictionTarget = slider.localPosition.x;
                // This simulates the speed shrinking by 10% per frame and sums the steps until the
                // speed falls below 0.0002. The total is about nine times the release speed, so
                // 1.0 adds roughly 9. The sum is then rounded to a whole position for
                // EaseSlideOut.
                while (Mathf.Abs(sampleSpeed) >= 0.0002f)
                {
                    sampleSpeed *= 0.9f;
                    predictionTarget += sampleSpeed;
                }

                predictionTarget = (int)Mathf.Round(predictionTarget);
            }

        }

        public void SlideToNode(Transform whichNode, float t = 0.35f)
        {
            int index = slots.FindIndex(r => r == whichNode);

            if (tween != null) tween.destroy();

            Vector3 newPos = slider.localPosition;
            // This puts the chosen slot at the slider's origin: slot index 3 with spacing 1 needs
            // slider x -3. A t of 0 or less jumps there at once.
            newPos.x = -index * sliderSpaceBetweenSlots;

            if (t <= 0)
            {
                slider.localPosition = newPos;
                return;
            }

            tween = Go.to(slider, t, new GoTweenConfig()
            .localPosition(newPos)
            .setEaseType(GoEaseType.SineOut));

        }

        public void UpdateSliderSlotSize()
        {
            float distance = 0f;

            int slotCount = slots.Count;
            for (int i = 0; i < slotCount; i++)
            {
                distance = 0 - slots[i].position.x;
                float diff = 0;

                if (Mathf.Abs(distance) <= sliderSpaceBetweenSlots)
                {
                    diff = sliderSpaceBetweenSlots - Mathf.Abs(distance);
                }

                // Scale blends from normal toward selected size by diff, which grows only within
                // one spacing of world x 0. For example, with spacing 1 and sizes 1 and 1.25, a
                // slot at x 0.25 gets diff 0.75 and scale 1.1875.
                slots[i].localScale = Vector3.one * (sliderNormalSize + (sliderSelectedSize - sliderNormalSize) * diff);
            }
        }
    }
}
