// The engine's part, and no more: builds the scene that the scripts expect in code (scenes are not
// written), plays one frame per input line and tells what the headset shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.XR;

public class Scene
{
    const float FRAME_STEP = 0.1f;

    public readonly GameObject eyeObjectLeft = new GameObject();
    public readonly GameObject eyeObjectRight = new GameObject();
    public readonly GameObject eyeModelLeft = new GameObject();
    public readonly GameObject eyeModelRight = new GameObject();
    public readonly GameObject groundObject = new GameObject();
    public readonly GameObject helpObject = new GameObject();
    public readonly Material materialLeft = new Material();
    public readonly Material materialRight = new Material();
    public readonly Material groundMaterial = new Material();
    public readonly Camera cameraLeft = new GameObject().AddComponent<Camera>();
    public readonly Camera cameraRight = new GameObject().AddComponent<Camera>();
    public readonly TextMeshProUGUI helpText;
    public readonly MonoBehaviour script;

    /// <summary>Builds the scene around InputHandler, or around the older MoveObjects alone, and starts it.</summary>
    public Scene(bool moveObjects = false)
    {
        groundObject.AddComponent<Renderer>().bounds = new Bounds { size = new Vector3(10, 0, 10) };
        helpText = helpObject.AddComponent<TextMeshProUGUI>();
        var root = new GameObject();
        if (moveObjects)
        {
            var mover = root.AddComponent<MoveObjects>();
            mover.eyeL = eyeObjectLeft;
            mover.eyeR = eyeObjectRight;
            mover.ground = groundObject;
            mover.help = helpObject;
            mover.groundMaterial = groundMaterial;
            script = mover;
        }
        else
        {
            var handler = root.AddComponent<InputHandler>();
            handler.eyeModelLeft = eyeModelLeft;
            handler.eyeModelRight = eyeModelRight;
            handler.eyeObjectLeft = eyeObjectLeft;
            handler.eyeObjectRight = eyeObjectRight;
            handler.groundObject = groundObject;
            handler.helpObject = helpObject;
            handler.materialLeft = materialLeft;
            handler.materialRight = materialRight;
            handler.groundMaterial = groundMaterial;
            handler.cameraLeft = cameraLeft;
            handler.cameraRight = cameraRight;
            handler.helpText = helpText;
            script = handler;
        }
        script.SendMessage("Start");
    }

    /// <summary>
    /// One frame: the line holds the KeyCode names held in it; `blur` and `focus` send
    /// OnApplicationFocus, `head X Y Z YAW` moves the headset, any other word is sent as a message
    /// with an optional true/false argument.
    /// </summary>
    public void Frame(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var keys = new List<KeyCode>();
        if (words.Length == 0 || Enum.TryParse(words[0], out KeyCode _))
        {
            keys.AddRange(words.Select(Enum.Parse<KeyCode>));
        }
        else if (words[0] == "blur" || words[0] == "focus")
        {
            script.SendMessage("OnApplicationFocus", words[0] == "focus");
        }
        else if (words[0] == "head")
        {
            var values = words.Skip(1).Select(float.Parse).ToArray();
            InputTracking.headPosition = new Vector3(values[0], values[1], values[2]);
            InputTracking.headRotation = Quaternion.Euler(0, values[3], 0);
        }
        else
        {
            script.SendMessage(words[0], words.Length > 1 ? bool.Parse(words[1]) : null);
        }
        Input.SetKeys(keys);
        Time.deltaTime = FRAME_STEP;
        Time.time += FRAME_STEP;
        script.SendMessage("Update");
    }

    /// <summary>The help text while it is shown, else the dial as the materials hold it, then the surroundings.</summary>
    public string View()
    {
        var lines = new List<string>();
        if (helpObject.transform.localScale.x > 0)
        {
            lines.Add("help shown:");
            // TextMesh Pro's rich text as plain lines; the marked line is the highlighted item.
            foreach (var text in helpText.text.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                lines.Add((text.Contains("<mark") ? "> " : "  ") + Regex.Replace(text, "<[^>]*>", ""));
            }
        }
        if (eyeObjectLeft.transform.localScale.x > 0)
        {
            int segments = materialLeft.GetInt("_Segments");
            int saved = materialLeft.GetInt("_SetValues");
            lines.Add(string.Format("dial: angle {0}, segment {1} of {2}, saved [{3}], left eye {4}, right eye {5}, eye colour #{6}",
                materialLeft.GetInt("_Angle"), materialLeft.GetInt("_Segment"), segments,
                string.Concat(Enumerable.Range(0, segments).Select(i => (saved >> i & 1) == 1 ? 'x' : '.')),
                Shown(materialLeft.GetInt("_Visible") > 0), Shown(materialRight.GetInt("_Visible") > 0),
                ColorUtility.ToHtmlStringRGBA(materialLeft.GetColor("_Color3"))));
        }
        lines.Add(string.Format("background #{0}, floor grid {1}", ColorUtility.ToHtmlStringRGBA(cameraLeft.backgroundColor), Shown(groundObject.transform.localScale.x > 0)));
        return string.Join("\n", lines);
    }

    /// <summary>Where the tracked objects stand.</summary>
    public string Pose()
    {
        return string.Format("pose: eyes at {0} and {1} turned {2}; help at {3} turned {4}; floor at {5}, offset ({6}, {7}), scale ({8}, {9})",
            eyeObjectLeft.transform.position, eyeObjectRight.transform.position, eyeObjectLeft.transform.rotation.eulerAngles,
            helpObject.transform.position, helpObject.transform.localEulerAngles, groundObject.transform.position,
            groundMaterial.GetFloat("_OffsetX") + 0, groundMaterial.GetFloat("_OffsetY") + 0, groundMaterial.GetFloat("_ScaleX"), groundMaterial.GetFloat("_ScaleY"));
    }

    static string Shown(bool shown) => shown ? "shown" : "hidden";
}
