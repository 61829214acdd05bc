/*
 * Keeps seven integer settings in memory and mirrors them to Unity PlayerPrefs. Reset fills each
 * field from its stored key, using a default when the key is absent. Each property setter updates
 * the field, then writes and flushes that key at once through SaveInt. Getters return only the
 * cached fields, so they show stored values only after Reset; until then each reads 0, the C#
 * default. ToString lists the cached values under their key names.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    class PersistentModel
    {
        // Constants
        // These strings are the stored PlayerPrefs keys. Renaming one loses values saved under the
        // old name, which then fall back to the Reset defaults.
        const string PP_SEGMENTS = "segments";
        const string PP_BACKGROUND = "background";        
        const string PP_EYEUSED = "eyeused";
        const string PP_GROUND = "ground";
        const string PP_FIRSTRUN = "firstrun";
        const string PP_SUBMIT = "submit";
        const string PP_QUICKSTART = "quickstart";

        // Members
        int segments;
        int background;
        int eyeUsed;
        int ground;
        int firstRun;
        int submit;
        int quickStart;

        public PersistentModel()
        {
        }

        /// <summary>
        /// Segments, background, firstRun and quickStart default to 1, and the others to 0. For
        /// example, on a fresh install FirstRun reads 1 until something assigns 0, which is then
        /// stored and read back on the next Reset.
        /// </summary>
        public void Reset()
        {
            segments = PlayerPrefs.GetInt(PP_SEGMENTS, 1);
            background = PlayerPrefs.GetInt(PP_BACKGROUND, 1);            
            eyeUsed = PlayerPrefs.GetInt(PP_EYEUSED, 0);
            ground = PlayerPrefs.GetInt(PP_GROUND, 0);
            firstRun = PlayerPrefs.GetInt(PP_FIRSTRUN, 1);
            submit = PlayerPrefs.GetInt(PP_SUBMIT, 0);
            quickStart = PlayerPrefs.GetInt(PP_QUICKSTART, 1);
        }

        /// <summary>
        /// PlayerPrefs.Save runs after every single write, so a change is stored immediately rather
        /// than waiting for Unity's own write on quit. The cost is one disk write per setter call.
        /// </summary>
        private void SaveInt(String pref, int value)
        {
            PlayerPrefs.SetInt(pref, value);
            PlayerPrefs.Save();
        }

        public int Segments
        {
            get
            {
                return segments;
            }
            // The new value is not compared with the old one, so assigning the same value still
            // causes a save. The same holds for every setter below.
            set
            {
                segments = value;
                SaveInt(PP_SEGMENTS, value);
            }
        }

        public int Background
        {
            get
            {
                return background;
            }
            set
            {
                background = value;
                SaveInt(PP_BACKGROUND, value);
            }
        }

        public int EyeUsed
        {
            get
            {
                return eyeUsed;
            }
            set
            {
                eyeUsed = value;
                SaveInt(PP_EYEUSED, value);
            }
        }

        public int Ground
        {
            get
            {
                return ground;
            }
            set
            {
                ground = value;
                SaveInt(PP_GROUND, value);
            }
        }

        public int FirstRun
        {
            get
            {
                return firstRun;
            }
            set
            {
                firstRun = value;
                SaveInt(PP_FIRSTRUN, value);
            }
        }

        public int Submit
        {
            get
            {
                return submit;
            }
            set
            {
                submit = value;
                SaveInt(PP_SUBMIT, value);
            }
        }

        public int QuickStart
        {
            get
            {
                return quickStart;
            }
            set
            {
                quickStart = value;
                SaveInt(PP_QUICKSTART, value);
            }
        }

        /// <summary>
        /// Shows the in-memory fields rather than reading PlayerPrefs. Before Reset, every entry
        /// prints 0.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("PERSISTENT MODEL");
            sb.AppendLine(String.Format("{0}: {1}", PP_SEGMENTS, segments));
            sb.AppendLine(String.Format("{0}: {1}", PP_BACKGROUND, background));            
            sb.AppendLine(String.Format("{0}: {1}", PP_EYEUSED, eyeUsed));
            sb.AppendLine(String.Format("{0}: {1}", PP_GROUND, ground));
            sb.AppendLine(String.Format("{0}: {1}", PP_FIRSTRUN, firstRun));
            sb.AppendLine(String.Format("{0}: {1}", PP_SUBMIT, submit));
            sb.AppendLine(String.Format("{0}: {1}", PP_QUICKSTART, quickStart));

            return sb.ToString();
        }
    }
}
