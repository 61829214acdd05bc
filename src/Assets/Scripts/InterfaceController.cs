using System.Collections.Generic;
using static System.Math;
using System.Text;
using UnityEngine;

/// <summary>
/// Interface handling.
/// </summary>
namespace Assets.Scripts
{
    /// <summary>
    /// Owns the per-eye dial objects and their two materials; every shader property is written to
    /// both materials so the left and right dials stay in step.
    /// </summary>
    class InterfaceController
    {
        public const int OFFSET_SMALL = 1;
        public const int OFFSET_LARGE = 10;
        public const int ANGLE_MIN = 2;
        public const int ANGLE_START = 12;
        public const int EYE_BOTH = 0;
        public const int EYE_LEFT = 1;
        public const int EYE_RIGHT = 2;

        private GameObject eyeObjectLeft;
        private GameObject eyeObjectRight;
        private GameObject eyeModelLeft;
        private GameObject eyeModelRight;
        private Material materialLeft;
        private Material materialRight;

        private bool isVisible = true;

        public InterfaceController(GameObject eyeObjectLeft, GameObject eyeObjectRight, GameObject eyeModelLeft, GameObject eyeModelRight, Material materialLeft, Material materialRight)
        {
            this.eyeObjectLeft = eyeObjectLeft;
            this.eyeObjectRight = eyeObjectRight;
            this.eyeModelLeft = eyeModelLeft;
            this.eyeModelRight = eyeModelRight;
            this.materialLeft = materialLeft;
            this.materialRight = materialRight;
        }

        /// <summary>
        /// Sets the offset of the blink animation, so that it begins on a change. Set the value to the current time when changing values.
        /// </summary>
        public float BlinkOffset
        {
            get;
            set;
        }

        public void Update(int eyeUsed)
        {
            // Blinks at 1 Hz, visible for the first half of each second measured from BlinkOffset,
            // so a change restarts the cycle on its visible half.
            var visible = (Time.time - BlinkOffset) % 1 < 0.5;
            SetIndicatorVisibility(visible, eyeUsed);
        }

        public void ToggleInterface(bool visible)
        {
            isVisible = visible;
            var scale = visible ? Vector3.one : Vector3.zero;

            eyeObjectLeft.transform.localScale = scale;
            eyeObjectRight.transform.localScale = scale;
        }

        public bool IsVisible()
        {
            return isVisible;
        }

        /// <summary>
        /// Toggles indicator visibility per eye.
        /// 
        /// Expects <c>0 == both eyes, 1 == left eye, 2 == right eye</c>
        /// </summary>
        /// <param name="visible">If set to <c>true</c> visible.</param>
        /// <param name="eyeUsed">Eye.</param>
        public void SetIndicatorVisibility(bool visible, int eyeUsed)
        {
            // The shader reads _Visible as 1 for shown and -1 for hidden.
            int visibleLeft = visible ? 1 : -1;
            int visibleRight = visible ? 1 : -1;

            // EYE_BOTH and any unknown value leave both indicators following the blink.
            switch (eyeUsed)
            {
                case EYE_LEFT:
                    visibleRight = -1;
                    break;
                case EYE_RIGHT:
                    visibleLeft = -1;
                    break;
            }

            materialLeft.SetInt("_Visible", visibleLeft);
            materialRight.SetInt("_Visible", visibleRight);
        }

        public void SetAngle(int angle)
        {
            materialLeft.SetInt("_Angle", angle);
            materialRight.SetInt("_Angle", angle);

            // Storing only the fractional second keeps the blink phase aligned to the moment of
            // change, since Update takes the result modulo 1 anyway.
            BlinkOffset = Time.time % 1;
        }

        public void SetEyeUsed(int eyeUsed, Color baseColor)
        {
            Color eyeColor = GetEyeColor(eyeUsed, baseColor);

            materialLeft.SetColor("_Color3", eyeColor);
            materialRight.SetColor("_Color3", eyeColor);

            BlinkOffset = Time.time % 1;
        }

        private Color GetEyeColor(int eyeUsed, Color baseColor)
        {
            // Only the red channel of the base color is used as the brightness reference, so the
            // base color is expected to be grey.
            float max = baseColor.r;
            // Brightens the chosen channel by doubling it, capped at 0.25 above the base: 0.1
            // becomes 0.2, 0.5 becomes 0.75.
            max = Min(max * 2, max + 0.25f);

            switch (eyeUsed)
            {
                case EYE_BOTH:
                    baseColor.g = max;
                    break;

                case EYE_LEFT:
                    baseColor.r = max;
                    break;

                case EYE_RIGHT:
                    baseColor.b = max;
                    break;
            }

            return baseColor;
        }

        /// <summary>
        /// Flips between left/right eye when crossing the bottom of the radial clock face and assigns the new eye a half-bright color.
        /// 
        /// Usually used on segment changes.
        /// </summary>
        /// <returns>The new eye used.</returns>
        public int FlipEyeUsedIfNeeded(int segment, int previousSegment, int eyeUsed, Color eyeBaseColor)
        {
            int eyeNew = eyeUsed;

            if (eyeUsed != EYE_BOTH)
            {
                // A flip happens only when moving between segment 0 and a segment above 1, in
                // either direction; steps between 0 and 1 keep the current eye.
                if (previousSegment == 0 && segment > 1 || previousSegment > 1 && segment == 0)
                {
                    // flip eyeUsed
                    eyeNew = eyeUsed == EYE_LEFT ? EYE_RIGHT : EYE_LEFT;
                    SetEyeUsed(eyeNew, eyeBaseColor);
                }
            }

            return eyeNew;
        }

        /// <summary>
        /// Returns a small or big offset used for angle changes and offset for display, depending on if any shift key is pressed.
        /// </summary>
        public int GetAngleOffset(bool shiftOn)
        {
            if (!shiftOn)
            {
                return OFFSET_SMALL;
            }

            return OFFSET_LARGE;
        }

        public void SetSegments(int segments)
        {
            // The segments argument is a level, not a count: level 0 gives 4 segments, 1 gives 8,
            // 2 gives 16.
            int actualSegments = GetActualSegments(segments);

            // set shader properties            
            materialLeft.SetInt("_Segments", actualSegments);
            materialRight.SetInt("_Segments", actualSegments);

            // rotate to fit new segment orientation
            float angle = (360f / actualSegments / 2) * (Mathf.Pow(2, segments + 1) - 1);
            Quaternion eyeRotation = Quaternion.Euler(0, 0, angle);

            eyeModelLeft.gameObject.transform.localRotation = eyeRotation;
            eyeModelRight.gameObject.transform.localRotation = eyeRotation;
        }

        public int SetSegment(int segment, int segments, int[] values, int angle, bool isMovingForward)
        {
            materialLeft.SetInt("_Segment", segment);
            materialRight.SetInt("_Segment", segment);

            int indexNew = GetValueIndex(segment, segments);
            // The segment is the display position; values are stored by the mapped index, so both
            // must go through GetValueIndex.
            int valueNew = values[indexNew];

            // A stored value above ANGLE_MIN is restored as is; otherwise the current angle is
            // carried over, lowered by 5 when moving forward.
            int angleNew = valueNew > ANGLE_MIN
                ? valueNew
                : angle - (isMovingForward ? 5 : 0);

            SetAngle(angleNew);
            SetValuesSetFlags(values, segments);

            BlinkOffset = Time.time % 1;

            return angleNew;
        }

        public int[] SetValue(int[] values, int angle, int segment, int segments)
        {
            int index = GetValueIndex(segment, segments);
            // Writes into the caller's array in place; the same array is also returned.
            values[index] = angle;

            // update the shader so we see what we've saved
            SetValuesSetFlags(values, segments);
            return values;
        }

        // passing an array of values that have been set so that we can render saved states
        public void SetValuesSetFlags(int[] values, int segments)
        {
            int setFlags = 0;

            // Bit i of the mask stands for display segment i, while the saved value is looked up
            // by its mapped index; with the level at 2 the mask uses 16 bits.
            for (int i = 0; i < GetActualSegments(segments); i++)
            {
                int index = GetValueIndex(i, segments);

                // have we saved anything in this segment?
                if (values[index] != 0)
                {
                    setFlags |= (int)Mathf.Pow(2, i);
                }
            }

            materialLeft.SetInt("_SetValues", setFlags);
            materialRight.SetInt("_SetValues", setFlags);
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();

            text.AppendLine("INTERFACE CONTROLLER");
            text.AppendLine(string.Format("isVisible: {0}", isVisible));

            return text.ToString();
        }

        // return actual segment count, ie. 2^(n + 2)
        public static int GetActualSegments(int segments)
        {
            // 4 times 2 to the power of the level: 0 gives 4, 1 gives 8, 2 gives 16.
            return (int)Mathf.Pow(2f, 2 + segments);
        }

        // return an index for the current segment as per this (again complicated) mapping style
        public static int GetValueIndex(int segment, int segments)
        {
            // base list from which we start to generate indices for our segment structure
            List<int> indices = new List<int>() { 0, 1, 2, 3 };
            // The list is rebuilt on every call, so the cost grows with the level and the number
            // of calls.
            List<int> indicesMapped = GetValueIndexes(indices, segments);

            // the final index we want is this:
            return indicesMapped.ToArray()[segment];
        }

        // keeps adding items to find indices that sort a certain way
        public static List<int> GetValueIndexes(List<int> list, int count)
        {
            // Each pass doubles the list, inserting the new indices l..2l-1 after each existing
            // entry: { 0, 1, 2, 3 } becomes { 0, 4, 1, 5, 2, 6, 3, 7 }.
            if (count == 0)
            {
                return list;
            }

            int l = list.Count;

            // Inserting from the back keeps the positions of the earlier entries unchanged while
            // inserting.
            for (int i = l; i > 0; i--)
            {
                list.Insert(i, l + i - 1);
            }

            count--;

            return GetValueIndexes(list, count);
        }
    }
}
