/*
 * Declares the MenuId and MenuOption enums used by the menu code, and SessionModel, the state of
 * one measurement run: the current angle and segment, the menu option as an int, and the saved
 * angles. Values holds three arrays of 16 ints, indexed like InterfaceController's eye constants:
 * 0 for both eyes, 1 for the left and 2 for the right, as AllValuesSet reads them. The constructor
 * calls Reset, which restores this run state.
 */
using System.Text;

namespace Assets.Scripts
{
    public enum MenuId
    {
        None,
        MainMenu,
        Help,
        Background,
        Ground,
        Submit,
        Status,
        Dialog
    }

    public enum MenuOption
    {
        MenuMain,
        MenuStart,
        MenuHelp,
        MenuBackground,
        MenuGround,
        MenuSubmit,
        ActionConfirm,
        ActionCancel,
        ActionDismiss,
        ActionOpenLog,
        ActionResetSession,
        ActionResetAllSettings,
        ActionOpenWebpage,
        ActionExitApplication,
        QuickStart4C,
        QuickStart8C,
        QuickStart8S,
        QuickStart16C,
        Directions4,
        Directions8,
        Directions16,
        Background75,
        Background50,
        Background25,
        Background12,
        EyeModeCombined,
        EyeModeSeparate,
        GroundOn,
        GroundOff,
        SubmitOnline,
        SubmitOffline,
    }

    class SessionModel
    {
        public SessionModel(int angleStart)
        {
            Reset(angleStart);
        }

        /// <summary>
        /// LastWebPage and PreviousValues are not touched, so they keep their values across a
        /// reset.
        /// </summary>
        public void Reset(int angleStart)
        {
            Angle = angleStart;
            Segment = 0;
            // Sixteen slots per eye cover GetActualSegments(2) = 16 segments. A fresh slot holds
            // 0, which AllValuesSet counts as unset.
            Values = new int[][] { new int[16], new int[16], new int[16] };
            // The property MenuOption hides the enum type of the same name, so the enum is reached
            // by its full name; MenuMain is stored as its int value.
            MenuOption = (int)Assets.Scripts.MenuOption.MenuMain;
        }

        public int Angle
        {
            get;
            set;
        }

        public int Segment
        {
            get;
            set;
        }

        public int LastWebPage
        {
            get;
            set;
        }

        public int MenuOption
        {
            get;
            set;
        }

        public int[][] Values
        {
            get;
            set;
        }

        public string PreviousValues
        {
            get;
            set;
        }

        /// <summary>
        /// Checks only indices 0 to segmentCount - 1, so segmentCount must not exceed 16. For any
        /// eyeUsed other than EYE_BOTH, both the left and right arrays must be set at each index.
        /// </summary>
        public bool AllValuesSet(int eyeUsed, int segmentCount)
        {
            if (eyeUsed == InterfaceController.EYE_BOTH)
            {
                for (var i = 0; i < segmentCount; i++)
                {
                    // A value of ANGLE_MIN or less, including the 0 of an unsaved entry, counts
                    // as not set.
                    if (Values[0][i] <= InterfaceController.ANGLE_MIN)
                    {
                        return false;
                    }
                }
            }
            else
            {
                for (var i = 0; i < segmentCount; i++)
                {
                    if (Values[1][i] <= InterfaceController.ANGLE_MIN)
                    {
                        return false;
                    }
                    if (Values[2][i] <= InterfaceController.ANGLE_MIN)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool IsOnLastSegment(int segmentCount)
        {
            // With 8 segments, this is true only when Segment is 7.
            return Segment == segmentCount - 1;
        }

        public override string ToString()
        {
            var text = new StringBuilder();

            text.AppendLine("SESSION MODEL");
            text.AppendLine(string.Format("angle: {0}", Angle));
            text.AppendLine(string.Format("segment: {0}", Segment));
            text.AppendLine(string.Format("lastwebpage: {0}", LastWebPage));
            text.AppendLine(string.Format("menuoption: {0}", MenuOption));
            // Expects Values to hold three arrays, as Reset creates them.
            text.AppendLine("values0: " + string.Join(",", Values[0]));
            text.AppendLine("values1: " + string.Join(",", Values[1]));
            text.AppendLine("values2: " + string.Join(",", Values[2]));
            text.AppendLine("previousvalues: " + PreviousValues);

            return text.ToString();
        }
    }
}
