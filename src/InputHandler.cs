/*
 * Runs a keyboard-driven session in which the user sets one angle per segment, for both eyes
 * together or for each eye in turn, and wraps it in a set of menus. Each frame Update reads the
 * keys once; while the angle interface is visible they change, store or clear segment angles, and
 * otherwise they drive the menu controller. MenuController calls back into the three delegate
 * methods to apply confirmed choices, preview or revert background and ground, and start a
 * submission. Settings live in the PersistentModel instance, and the angles being entered live in
 * the SessionModel instance. SubmitEntry checks the values, then either appends them to a local
 * HTML log or posts them in a coroutine and opens the result page the server returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.Networking;
using TMPro;
using Assets.Scripts;


public class InputHandler : MonoBehaviour
{
    public GameObject eyeModelLeft;
    public GameObject eyeModelRight;
    public GameObject eyeObjectLeft;
    public GameObject eyeObjectRight;
    public GameObject groundObject;
    public GameObject helpObject;
    public Material materialLeft;
    public Material materialRight;
    public Material groundMaterial;
    public Camera cameraLeft;
    public Camera cameraRight;
    public TextMeshProUGUI helpText;

    private static readonly Color LIGHTGRAY = new Color(.75f, .75f, .75f, 1.0f);
    private static readonly Color DARKGRAY = new Color(.25f, .25f, .25f, 1.0f);
    private static readonly Color DARKERGRAY = new Color(.125f, .125f, .125f, 1.0f);
    /// <summary>
    /// Each pair is (background colour, overlay colour): SetBackground puts Item1 on both cameras
    /// and the help text outline, and Item2 on the ground, both eye materials, the help text and
    /// the eye indicator.
    /// </summary>
    private static readonly Tuple<Color, Color>[] BACKGROUND_THEMES = new Tuple<Color, Color>[]
    {
        new Tuple<Color, Color>(Color.gray, DARKGRAY),
        new Tuple<Color, Color>(DARKGRAY, Color.gray),
        new Tuple<Color, Color>(DARKERGRAY, DARKGRAY),
        new Tuple<Color, Color>(Color.black, DARKGRAY),
    };
    private static readonly int DEFAULT_EYE_MODE = 1;
    private static readonly int DEFAULT_SEGMENTS = 2;

    /// <summary>
    /// Hold-to-repeat state per direction: the Hold field sums the seconds the key has been down,
    /// and the Count field counts the repeats already fired. A repeat fires once the held time
    /// passes HOLD_DELAY + Count * REPEAT_DELAY, so repeats come at 0.5 s, 0.55 s, 0.60 s and so
    /// on, at most one per frame.
    /// </summary>
    private float angleUpHold = 0.0f;
    private float angleUpCount = 0.0f;
    private float angleDownHold = 0.0f;
    private float angleDownCount = 0.0f;
    private const float HOLD_DELAY = .5f;
    private const float REPEAT_DELAY = .05f;

    /// <summary>
    /// Codes stored in session.LastWebPage to record which page the app last opened in a browser,
    /// so OnApplicationFocus can explain why focus was lost.
    /// </summary>
    private const int OPENED_NONE = 0;
    private const int OPENED_RESULT = 1;
    private const int OPENED_LOG = 2;
    private const int OPENED_WEBPAGE = 3;
    /// <summary>
    /// Used both as the relative file path that LogToFile appends to and as the URL handed to
    /// Application.OpenURL.
    /// </summary>
    private const string LOGFILE_URL = "WIMFOV_EntryLog.html";
    private const string WEBPAGE_URL = "https://wimfov-home.example/wimfov";
    private const string KEY = "YOUR_SUBMIT_KEY";

    /// <summary>
    /// Holds the enumerator most recently started by SubmitEntry.
    /// </summary>
    private IEnumerator webRequestCoroutine;
    private SessionModel session = new SessionModel(InterfaceController.ANGLE_START);
    private PersistentModel storage = new PersistentModel();
    private string baseUrl;
    private MotionController motionController;
    private InterfaceController interfaceController;
    private MenuController menuController;

    /// <summary>
    /// Order matters: storage is reset before anything reads it, and the menu controller takes the
    /// motion and interface controllers, so they are built first. InitSession and ApplySettings
    /// need interfaceController.
    /// </summary>
    private void Start()
    {
        storage.Reset();
        MenuController.ResultDelegate resultDelegate = new MenuController.ResultDelegate(ResultDelegateMethod);
        MenuController.UpdateDelegate updateDelegate = new MenuController.UpdateDelegate(UpdateDelegateMethod);
        MenuController.CancelDelegate cancelDelegate = new MenuController.CancelDelegate(CancelDelegateMethod);
        motionController = new MotionController(eyeObjectLeft, eyeObjectRight, groundObject, helpObject, groundMaterial);
        interfaceController = new InterfaceController(eyeObjectLeft, eyeObjectRight, eyeModelLeft, eyeModelRight, materialLeft, materialRight);
        menuController = new MenuController(motionController, interfaceController, helpObject, helpText, resultDelegate, updateDelegate, cancelDelegate);
        InitSession();
        ApplySettings();
        // A positive FirstRun flag shows the help menu and clears the flag, so later starts with
        // the same storage open the main menu.
        if (storage.FirstRun > 0)
        {
            storage.FirstRun = 0;
            menuController.ShowMenu(MenuId.Help, 0);
        }
        else
        {
            menuController.ShowMenu(MenuId.MainMenu, 0);
        }
        // Read last and used only when a submission is posted; the environment variable overrides
        // the built-in host path.
        baseUrl = Environment.GetEnvironmentVariable("RESULTS_BASE_URL") ?? "wimfov-results.example/!apps/wimfov";
    }

    /// <summary>
    /// Called by MenuController when a menu item is confirmed, with the menu, the option and the
    /// selected index; after the per-menu handling it may return to the main menu.
    /// </summary>
    public void ResultDelegateMethod(MenuId id, MenuOption option, int index)
    {
        Debug.Log(string.Format("Result: {0}->{1}", id, option));
        switch (id)
        {
            case MenuId.MainMenu:
                switch (option)
                {
                    // SaveSegments sets the default segment count and moves back to segment 0,
                    // then SaveEyeUsed resets the session again and draws segment 0 for the
                    // default eye mode.
                    case MenuOption.MenuStart:
                        session.Reset(InterfaceController.ANGLE_START);
                        SaveSegments(DEFAULT_SEGMENTS);
                        SaveEyeUsed(DEFAULT_EYE_MODE);
                        break;
                    case MenuOption.MenuHelp:
                        menuController.ShowMenu(MenuId.Help, 0);
                        break;
                    case MenuOption.MenuBackground:
                        menuController.ShowMenu(MenuId.Background, storage.Background);
                        break;
                    case MenuOption.MenuGround:
                        menuController.ShowMenu(MenuId.Ground, storage.Ground);
                        break;
                    case MenuOption.MenuSubmit:
                        menuController.ShowMenu(MenuId.Submit, storage.Submit);
                        break;
                    case MenuOption.ActionOpenLog:
                        session.LastWebPage = OPENED_LOG;
                        Application.OpenURL(LOGFILE_URL);
                        break;
                    case MenuOption.ActionResetSession:
                        InitSession();
                        break;
                    // Wipes PlayerPrefs and storage, then rebuilds the session and reapplies
                    // segments, background and ground so the scene matches the defaults.
                    case MenuOption.ActionResetAllSettings:
                        PlayerPrefs.DeleteAll();
                        PlayerPrefs.Save();
                        storage.Reset();
                        InitSession();
                        ApplySettings();
                        break;
                    case MenuOption.ActionOpenWebpage:
                        session.LastWebPage = OPENED_WEBPAGE;
                        Application.OpenURL(WEBPAGE_URL);
                        break;
                    case MenuOption.ActionExitApplication:
                        Application.Quit();
                        break;
                    default:
                        break;
                }
                // Remembers the main-menu cursor so every later return to the main menu restores
                // the same selection.
                session.MenuOption = index;
                break;
            case MenuId.Help:
                switch (option)
                {
                    case MenuOption.ActionDismiss:
                        menuController.ShowMenu(MenuId.MainMenu, session.MenuOption);
                        break;
                    case MenuOption.MenuStart:
                        session.Reset(InterfaceController.ANGLE_START);
                        SaveSegments(DEFAULT_SEGMENTS);
                        SaveEyeUsed(DEFAULT_EYE_MODE);
                        break;
                }
                break;
            // Confirming stores the index; the preview while browsing comes from
            // UpdateDelegateMethod, and the revert on cancel comes from CancelDelegateMethod.
            case MenuId.Background:
                storage.Background = index;
                SetBackground(index, storage.EyeUsed);
                break;
            case MenuId.Ground:
                storage.Ground = index;
                SetGround(index);
                break;
            // The index is stored as the submit mode that SubmitEntry reads; Cancel or Dismiss
            // only records the choice and does not submit.
            case MenuId.Submit:
                storage.Submit = index;
                if (option != MenuOption.ActionCancel && option != MenuOption.ActionDismiss)
                {
                    SubmitEntry();
                }
                break;
            default:
                Debug.Log(string.Format("No handling of {0}:{1}", id, option));
                break;
        }
        // Submenus fall back to the main menu unless the option is listed in NoReturnToMainMenu or
        // is a dismiss.
        if (menuController.SubMenus.Contains(id) && !menuController.NoReturnToMainMenu.Contains(option) && option != MenuOption.ActionDismiss)
        {
            menuController.ShowMenu(MenuId.MainMenu, session.MenuOption);
        }
    }

    /// <summary>
    /// Gives a live preview while the selection moves in the Background or Ground menu, without
    /// storing it; the background case also refreshes the menu text because the help text colours
    /// have changed.
    /// </summary>
    public void UpdateDelegateMethod(MenuId id, MenuOption option, int index)
    {
        switch (id)
        {
            case MenuId.Background:
                SetBackground(index, storage.EyeUsed);
                menuController.RefreshText();
                break;
            case MenuId.Ground:
                SetGround(index);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Puts back the stored background or ground, undoing any preview, then returns submenus to the
    /// main menu.
    /// </summary>
    public void CancelDelegateMethod(MenuId id)
    {
        switch (id)
        {
            case MenuId.Background:
                SetBackground(storage.Background, storage.EyeUsed);
                break;
            case MenuId.Ground:
                SetGround(storage.Ground);
                break;
            default:
                break;
        }
        if (menuController.SubMenus.Contains(id))
        {
            menuController.ShowMenu(MenuId.MainMenu, session.MenuOption);
        }
    }

    /// <summary>
    /// When focus returns, the menu text is redrawn. When focus is lost, a status message is shown,
    /// naming the page the app just opened if there is one; for example, after a successful post
    /// LastWebPage is OPENED_RESULT and the text reads "Entry was successfully submitted. The
    /// result has been opened in a browser…".
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        Debug.Log(string.Format("Application got focus: {0}", focus));
        if (focus)
        {
            menuController.RefreshText();
        }
        else
        {
            string text = "The application has lost focus, keyboard input will not be registered.";
            switch (session.LastWebPage)
            {
                case OPENED_RESULT:
                    text = "Entry was successfully submitted.\n\nThe result";
                    break;
                case OPENED_LOG:
                    text = "The entry log";
                    break;
                case OPENED_WEBPAGE:
                    text = "The app webpage";
                    break;
            }
            if (session.LastWebPage != OPENED_NONE)
            {
                text += " has been opened in a browser on your desktop, as such this application has lost focus and will not receive keyboard input.";
            }
            // Cleared so that a later loss of focus that has nothing to do with the app shows only
            // the generic message.
            session.LastWebPage = OPENED_NONE;
            menuController.ShowStatus("Lost focus", text + "\n\nClicking inside the application window will give it focus again.");
        }
    }

    void Update()
    {
        // Key states are sampled once per frame; the arrow keys and keypad 8 and 2 are treated as
        // the same keys, and Space, Return and keypad Enter all confirm.
        bool shiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool upDown = Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.Keypad8);
        bool upHold = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.Keypad8);
        bool upUp = Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.Keypad8);
        bool downDown = Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Keypad2);
        bool downHold = Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.Keypad2);
        bool downUp = Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp(KeyCode.Keypad2);
        bool inputValue = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
        bool cancelValue = Input.GetKeyDown(KeyCode.Escape);

        // A visible interface means angle-entry mode; in that mode Escape jumps back to the main
        // menu.
        if (interfaceController.IsVisible())
        {
            if (cancelValue)
            {
                menuController.ShowMenu(MenuId.MainMenu, session.MenuOption);
            }
            // On key-down the angle rises by one step, larger when Shift is held, and is capped at
            // 180.
            if (upDown)
            {
                session.Angle = session.Angle + interfaceController.GetAngleOffset(shiftDown);
                if (session.Angle > 180) session.Angle = 180;
                interfaceController.SetAngle(session.Angle);
            }
            // On the key-down frame upHold is also true, but the held time is still far below
            // HOLD_DELAY, so only the single step fires.
            if (upHold)
            {
                angleUpHold += Time.deltaTime;
                if (angleUpHold > HOLD_DELAY + (angleUpCount * REPEAT_DELAY))
                {
                    angleUpCount++;
                    session.Angle = session.Angle + interfaceController.GetAngleOffset(shiftDown);
                    if (session.Angle > 180) session.Angle = 180;
                    interfaceController.SetAngle(session.Angle);
                }
            }
            if (upUp)
            {
                angleUpHold = angleUpCount = 0.0f;
            }
            // The downward step is capped at ANGLE_MIN, the same value that later code treats as
            // unset.
            if (downDown)
            {
                session.Angle -= interfaceController.GetAngleOffset(shiftDown);
                if (session.Angle < InterfaceController.ANGLE_MIN) session.Angle = InterfaceController.ANGLE_MIN;
                interfaceController.SetAngle(session.Angle);
            }
            if (downHold)
            {
                angleDownHold += Time.deltaTime;
                if (angleDownHold > HOLD_DELAY + (angleDownCount * REPEAT_DELAY))
                {
                    angleDownCount++;
                    session.Angle -= interfaceController.GetAngleOffset(shiftDown);
                    if (session.Angle < InterfaceController.ANGLE_MIN) session.Angle = InterfaceController.ANGLE_MIN;
                    interfaceController.SetAngle(session.Angle);
                }
            }
            if (downUp)
            {
                angleDownHold = angleDownCount = 0.0f;
            }
            // In both-eye or right-eye mode, once every value is set and the cursor is on the last
            // segment, confirming opens the submit menu instead of overwriting the last value.
            if (inputValue)
            {
                int actualSegments = InterfaceController.GetActualSegments(storage.Segments);
                if (storage.EyeUsed == InterfaceController.EYE_BOTH || storage.EyeUsed == InterfaceController.EYE_RIGHT)
                {
                    if (session.AllValuesSet(storage.EyeUsed, actualSegments))
                    {
                        if (session.IsOnLastSegment(actualSegments))
                        {
                            menuController.ShowMenu(MenuId.Submit, storage.Submit);
                            return;
                        }
                    }
                }
                // Angles at or below ANGLE_MIN count as unset, so confirming at the minimum stores
                // nothing and does not advance.
                if (session.Angle > InterfaceController.ANGLE_MIN)
                {
                    session.Values[storage.EyeUsed] = interfaceController.SetValue(session.Values[storage.EyeUsed], session.Angle, session.Segment, storage.Segments);
                    bool lastSegment = session.IsOnLastSegment(actualSegments);
                    // The cursor advances unless it is on the last segment in a mode other than
                    // left eye; in left-eye mode the wrap may hand over to the right eye through
                    // FlipEyeUsedIfNeeded.
                    if (!lastSegment || storage.EyeUsed == InterfaceController.EYE_LEFT)
                    {
                        int previousSegment = session.Segment;
                        // Pre-increments and then wraps: with 4 actual segments, segment 3 becomes
                        // 4 % 4 = 0.
                        session.Segment = ++session.Segment % InterfaceController.GetActualSegments(storage.Segments);
                        storage.EyeUsed = interfaceController.FlipEyeUsedIfNeeded(session.Segment, previousSegment, storage.EyeUsed, BACKGROUND_THEMES[storage.Background].Item2);
                        // SetSegment returns the angle to show for the new segment, and that angle
                        // replaces the working angle.
                        session.Angle = interfaceController.SetSegment(session.Segment, storage.Segments, session.Values[storage.EyeUsed], session.Angle, true);
                    }
                    else if (lastSegment && session.AllValuesSet(storage.EyeUsed, actualSegments))
                    {
                        menuController.ShowMenu(MenuId.Submit, storage.Submit);
                    }
                }
            }
            // Delete or Backspace works everywhere except the very first position, that is,
            // segment 0 of the first eye.
            if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
            {
                int actualSegments = InterfaceController.GetActualSegments(storage.Segments);
                if (session.Segment > 0 || storage.EyeUsed == InterfaceController.EYE_RIGHT)
                {
                    // On a completed last segment only that value is cleared, and the cursor stays
                    // where it is.
                    if (session.IsOnLastSegment(actualSegments) && session.AllValuesSet(storage.EyeUsed, actualSegments))
                    {
                        session.Values[storage.EyeUsed] = interfaceController.SetValue(session.Values[storage.EyeUsed], 0, session.Segment, storage.Segments);
                        return;
                    }
                    int previousSegment = session.Segment;
                    // Moves back and wraps: with 4 actual segments, segment 0 becomes -1 + 4 = 3.
                    session.Segment = --session.Segment < 0 ? session.Segment + InterfaceController.GetActualSegments(storage.Segments) : session.Segment;
                    storage.EyeUsed = interfaceController.FlipEyeUsedIfNeeded(session.Segment, previousSegment, storage.EyeUsed, BACKGROUND_THEMES[storage.Background].Item2);
                    session.Angle = interfaceController.SetSegment(session.Segment, storage.Segments, session.Values[storage.EyeUsed], session.Angle, false);
                    // Clears the value of the segment just moved to, so deleting removes the
                    // previous entry and leaves the cursor on it.
                    session.Values[storage.EyeUsed] = interfaceController.SetValue(session.Values[storage.EyeUsed], 0, session.Segment, storage.Segments);
                }
            }
        }
        else
        {
            // In menu mode the same keys map to cancel, previous, next and confirm.
            if (cancelValue)
            {
                menuController.OnCancel();
            }
            if (upDown)
            {
                menuController.OnSelectPrevious();
            }
            if (downDown)
            {
                menuController.OnSelectNext();
            }
            if (inputValue)
            {
                menuController.OnConfirm();
            }
        }
        // Runs every frame in both modes, after input handling, so changes made this frame are
        // drawn at once.
        interfaceController.Update(storage.EyeUsed);
        motionController.UpdatePoses();
    }

    /// <summary>
    /// Pushes the stored segment count, background and ground into the scene; used at startup and
    /// after a full reset.
    /// </summary>
    void ApplySettings()
    {
        interfaceController.SetSegments(storage.Segments);
        SetBackground(storage.Background, storage.EyeUsed);
        SetGround(storage.Ground);
    }

    /// <summary>
    /// Resets the session, sets the working angle to the display angle of the current segment, and
    /// shows the indicator for the current eye mode.
    /// </summary>
    void InitSession()
    {
        session.Reset(InterfaceController.ANGLE_START);
        session.Angle = interfaceController.SetSegment(session.Segment, storage.Segments, session.Values[storage.EyeUsed], session.Angle, true);
        interfaceController.SetIndicatorVisibility(true, storage.EyeUsed);
    }

    /// <summary>
    /// Looks up the stored angle for a segment through GetValueIndex, which maps a segment to its
    /// slot in the eye's value array.
    /// </summary>
    int GetValue(int segment, int segments, int eyeUsed)
    {
        return session.Values[eyeUsed][InterfaceController.GetValueIndex(segment, segments)];
    }

    /// <summary>
    /// A right-eye mode is switched back to left, and the cursor returns to segment 0 so entry
    /// restarts with the new segment count; the value-set flags are then redrawn for that eye.
    /// </summary>
    void SaveSegments(int segments)
    {
        if (storage.EyeUsed == InterfaceController.EYE_RIGHT)
        {
            storage.EyeUsed = InterfaceController.EYE_LEFT;
        }
        interfaceController.SetEyeUsed(storage.EyeUsed, BACKGROUND_THEMES[storage.Background].Item2);
        storage.Segments = segments;
        interfaceController.SetSegments(segments);
        session.Segment = 0;
        session.Angle = interfaceController.SetSegment(session.Segment, storage.Segments, session.Values[storage.EyeUsed], session.Angle, true);
        interfaceController.SetValuesSetFlags(session.Values[storage.EyeUsed], storage.Segments);
    }

    /// <summary>
    /// An index outside BACKGROUND_THEMES falls back to gray background with white overlay.
    /// </summary>
    void SetBackground(int background, int eyeUsed)
    {
        var backgroundColor = Color.gray;
        var overlayColor = Color.white;
        if (background < BACKGROUND_THEMES.Length)
        {
            var bgTheme = BACKGROUND_THEMES[background];
            backgroundColor = bgTheme.Item1;
            overlayColor = bgTheme.Item2;
        }
        cameraLeft.backgroundColor = backgroundColor;
        cameraRight.backgroundColor = backgroundColor;
        groundMaterial.SetColor("_Color", overlayColor);
        materialLeft.SetColor("_Color2", overlayColor);
        materialRight.SetColor("_Color2", overlayColor);
        helpText.outlineColor = backgroundColor;
        helpText.color = overlayColor;
        interfaceController.SetEyeUsed(eyeUsed, overlayColor);
    }

    void SetGround(int ground)
    {
        // Ground index 0 shows the ground object; any other index hides it by scaling it to zero.
        Vector3 groundScale = ground == 0 ? Vector3.one : Vector3.zero;
        groundObject.transform.localScale = groundScale;
    }

    void SetQuickStart(int quickStart)
    {
        storage.QuickStart = quickStart;
    }

    /// <summary>
    /// Resets the session first so values from the previous eye mode are not carried over. The
    /// angle returned by SetSegment is ignored, so session.Angle stays at ANGLE_START.
    /// </summary>
    void SaveEyeUsed(int eyeUsed)
    {
        session.Reset(InterfaceController.ANGLE_START);
        storage.EyeUsed = eyeUsed;
        interfaceController.SetEyeUsed(storage.EyeUsed, BACKGROUND_THEMES[storage.Background].Item2);
        interfaceController.SetValuesSetFlags(session.Values[storage.EyeUsed], storage.Segments);
        interfaceController.SetSegment(0, storage.Segments, session.Values[storage.EyeUsed], session.Angle, false);
    }

    /// <summary>
    /// Both-eye mode sends slot 0 as one list, for example "40,55,60,35"; otherwise slots 1 and 2
    /// are joined with "|", for example "40,55,60,35|42,50,58,30". Any value at or below ANGLE_MIN
    /// rejects the entry.
    /// </summary>
    void SubmitEntry()
    {
        string values = "";
        int actualSegments = InterfaceController.GetActualSegments(storage.Segments);
        if (storage.EyeUsed == InterfaceController.EYE_BOTH)
        {
            int[] v = new int[actualSegments];
            Array.Copy(session.Values[0], v, actualSegments);
            if (Array.Exists(v, i => { return i <= InterfaceController.ANGLE_MIN; }))
            {
                menuController.ShowDialog("Incomplete entry", "All values need to be set to submit an entry.");
                return;
            }
            values = string.Join(",", v);
        }
        else
        {
            int[] left = new int[actualSegments];
            int[] right = new int[actualSegments];
            Array.Copy(session.Values[1], left, actualSegments);
            Array.Copy(session.Values[2], right, actualSegments);
            if (Array.Exists(left, i => { return i <= InterfaceController.ANGLE_MIN; }) || Array.Exists(right, i => { return i <= InterfaceController.ANGLE_MIN; }))
            {
                menuController.ShowDialog("Incomplete entry", "All values for both eyes need to be set to submit an entry.");
                return;
            }
            values = string.Join("|", string.Join(",", left), string.Join(",", right));
        }

        if (values.Length == 0)
        {
            menuController.ShowDialog("Error", "Something is not working when building the outgoing package, sorry!");
            return;
        }
        // PreviousValues is set only after the server accepts an entry, so resending unchanged
        // values after a success is refused, while a failed post can be retried.
        if (values.Equals(session.PreviousValues))
        {
            menuController.ShowDialog("Duplicate", "No value has changed since last submission.");
            return;
        }

        // The distance between the eye nodes in metres is scaled by 100000 and rounded, so 0.063 m
        // becomes 6300; the zoom factor is scaled by 1000, so 1.0 becomes 1000.
        int ipd = (int)Mathf.Round(100000 * Vector3.Distance(InputTracking.GetLocalPosition(XRNode.LeftEye), InputTracking.GetLocalPosition(XRNode.RightEye)));
        string model = XRDevice.model;
        string family = XRSettings.loadedDeviceName;
        int zoom = (int)Mathf.Round(1000 * XRDevice.fovZoomFactor);

        var formData = new FormData(values, ipd, model, family, zoom);

        // A positive submit mode writes the entry to the local HTML log and opens it; zero posts
        // it to the server.
        if (storage.Submit > 0)
        {
            LogToFile(formData, "");
            Application.OpenURL(LOGFILE_URL);
        }
        else
        {
            var url = "https://" + baseUrl + "/submit.php";
            Debug.Log(string.Format("Values: {0}, IPD: {1}, Model: {2}, Eye: {3}", values, ipd, model, storage.EyeUsed));
            webRequestCoroutine = DoWebPostRequest(url, formData);
            StartCoroutine(webRequestCoroutine);
        }

    }

    /// <summary>
    /// Appends one HTML paragraph holding a timestamp, the device model, the form data as JSON, and
    /// the caller's extra HTML; File.AppendAllText creates the file if it does not exist.
    /// </summary>
    void LogToFile(FormData formData, string extra)
    {
        string json = JsonUtility.ToJson(formData);
        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        StringBuilder sb = new StringBuilder("\n<p style=\"font-family: sans-serif;\">" + timestamp + " <strong>" + formData.model + "</strong><br/><textarea cols=48 rows=2>" + json + "</textarea>");
        sb.Append(extra);
        sb.Append("</p>");
        File.AppendAllText(LOGFILE_URL, sb.ToString());
    }

    /// <summary>
    /// The same five fields go into the JSON log line and the POST form.
    /// </summary>
    class FormData
    {
        public string values;
        public string model;
        public string family;
        public int ipd;
        public int zoom;

        public FormData(string values, int ipd, string model, string family, int zoom)
        {
            this.values = values;
            this.ipd = ipd;
            this.model = model;
            this.family = family;
            this.zoom = zoom;
        }

        /// <summary>
        /// The field names become the form keys of the POST body.
        /// </summary>
        public WWWForm GetWWWForm()
        {
            WWWForm form = new WWWForm();
            form.AddField("values", values);
            form.AddField("ipd", ipd);
            form.AddField("model", model);
            form.AddField("family", family);
            form.AddField("zoom", zoom);
            return form;
        }
    }

    /// <summary>
    /// Shows a loading status, then derives the header value: the SHA-512 hash of KEY is turned
    /// into hex by BitConverter, its dashes are removed, and the hex text is Base64-encoded with
    /// the trailing padding stripped. The post then runs with chunked transfer and 100-continue
    /// disabled.
    /// </summary>
    IEnumerator DoWebPostRequest(string url, FormData formData)
    {
        menuController.ShowStatus("", "Loading...");
        string hash = BitConverter.ToString(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes(KEY)));
        var authKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(hash.Replace("-", ""))).TrimEnd('=');
        UnityWebRequest www = UnityWebRequest.Post(url, formData.GetWWWForm());
        www.SetRequestHeader("X-Wimfov-Data", authKey);
        www.chunkedTransfer = false;
        www.useHttpContinue = false;
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            menuController.ShowDialog("Error", "There was a network error: " + www.error);
            Debug.Log(www.error);
        }
        else
        {
            var responseText = www.downloadHandler.text;
            var logEntry = "";
            // A successful reply is recognised by its shape alone: exactly 61 characters that
            // split into 6 parts on '-'. It is used as the entry id in the result URL.
            if (responseText.Length == 61 && responseText.Split(new char[] { '-' }).Length == 6)
            {
                var targetUrl = "https://" + baseUrl + "?id=" + responseText;
                logEntry = "<br/><a href =\"" + targetUrl + "\">Owner's link to the entry</a>.";
                session.LastWebPage = OPENED_RESULT;
                session.PreviousValues = formData.values;
                Application.OpenURL(targetUrl);
            }
            else
            {
                logEntry = "<br/>Error from server: " + responseText;
                menuController.ShowDialog("Error", "Server responded with an error: " + responseText);
            }
            // Both outcomes go to the log file, either the link to the entry or the server's error
            // text; a network error logs nothing to the file.
            LogToFile(formData, logEntry);
            Debug.Log(string.Format("Result from post request: {0}, length: {1}", responseText, responseText.Length));
        }
        www.Dispose();
    }
}
