/*
 * Keeps scene objects placed against head tracking each frame: the two eye objects sit at the
 * tracked eye positions with the head's rotation, a help panel lazily follows the viewer, and a
 * ground plane stays under the head. The help panel and the eye objects are shown alternately.
 * UpdateHelpPose and ToggleHelpVisibility only set flags that the next Update reads.
 */
using UnityEngine;
using UnityEngine.XR;


public class MoveObjects : MonoBehaviour
{
    public GameObject eyeL;
    public GameObject eyeR;
    public GameObject ground;
    public GameObject help;

    public Material groundMaterial;

    private Transform eyeLeftTransform;
    private Transform eyeRightTransform;
    private Transform helpTransform;
    private Transform groundTransform;
    private bool updateHelpPose = false;
    private bool helpShouldBeVisible = false;

    void Start()
    {
        eyeLeftTransform = eyeL.gameObject.transform;
        eyeRightTransform = eyeR.gameObject.transform;
        groundTransform = ground.gameObject.transform;
        helpTransform = help.gameObject.transform;
    }

    void Update()
    {
        // Eyes
        Quaternion head = InputTracking.GetLocalRotation(XRNode.Head);
        eyeLeftTransform.position = InputTracking.GetLocalPosition(XRNode.LeftEye);
        eyeRightTransform.position = InputTracking.GetLocalPosition(XRNode.RightEye);
        eyeLeftTransform.rotation = head;
        eyeRightTransform.rotation = head;

        // Help
        Vector3 gazePosition = InputTracking.GetLocalPosition(XRNode.CenterEye);
        // The panel moves only when forced or once it is more than 0.45 units from the centre eye,
        // and turns only when forced or once its yaw differs from the head's by more than 30
        // degrees.
        if (updateHelpPose ||
            Mathf.Abs(Vector3.Distance(helpTransform.position, gazePosition)) > 0.45)
        {
            helpTransform.position = InputTracking.GetLocalPosition(XRNode.CenterEye);
        }
        if (updateHelpPose || Mathf.Abs(Mathf.DeltaAngle(head.eulerAngles.y, helpTransform.localEulerAngles.y)) > 30)
        {
            helpTransform.rotation = head;
            // Keeps the head's yaw but sets a fixed 15-degree pitch and zero roll.
            helpTransform.localEulerAngles = new Vector3(15, helpTransform.localEulerAngles.y, 0);
        }
        // The forced repositioning lasts for a single frame.
        updateHelpPose = false;
        help.gameObject.transform.localScale = helpShouldBeVisible ? Vector3.one : Vector3.zero;
        eyeLeftTransform.localScale = helpShouldBeVisible ? Vector3.zero : Vector3.one;
        eyeRightTransform.localScale = helpShouldBeVisible ? Vector3.zero : Vector3.one;

        // Ground
        Vector3 groundPosition = InputTracking.GetLocalPosition(XRNode.Head);
        // Keeping y at 0 holds the plane at floor level. Shifting the texture by the negative head
        // x and z counters the plane's movement, so the pattern appears to stay still while the
        // plane follows the head.
        groundPosition.y = 0;
        groundTransform.position = groundPosition;
        groundMaterial.SetFloat("_OffsetX", -groundPosition.x);
        groundMaterial.SetFloat("_OffsetY", -groundPosition.z);
        Bounds groundBounds = ground.GetComponent<Renderer>().bounds;
        groundMaterial.SetFloat("_ScaleX", groundBounds.size.x);
        groundMaterial.SetFloat("_ScaleY", groundBounds.size.z);
    }

    public void UpdateHelpPose()
    {
        updateHelpPose = true;
    }

    public void ToggleHelpVisibility(bool visible)
    {
        helpShouldBeVisible = visible;
    }
}
