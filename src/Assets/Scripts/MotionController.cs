using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Motion handling.
/// </summary>
namespace Assets.Scripts
{
    /// <summary>
    /// Places the eye dials, help text and floor grid each frame from XR tracking data.
    /// </summary>
    class MotionController
    {
        GameObject eyeLeftObject;
        GameObject eyeRightObject;
        GameObject groundObject;
        GameObject helpObject;

        Material groundMaterial;

        Transform eyeLeftTransform;
        Transform eyeRightTransform;
        Transform helpTransform;
        Transform groundTransform;

        bool updateHelpPose = false;

        public MotionController(GameObject eyeLeftObject, GameObject eyeRightObject, GameObject groundObject, GameObject helpObject, Material groundMaterial)
        {
            this.eyeLeftObject = eyeLeftObject;
            this.eyeRightObject = eyeRightObject;
            this.groundObject = groundObject;
            this.helpObject = helpObject;
            this.groundMaterial = groundMaterial;

            eyeLeftTransform = eyeLeftObject.gameObject.transform;
            eyeRightTransform = eyeRightObject.gameObject.transform;
            groundTransform = groundObject.gameObject.transform;
            helpTransform = helpObject.gameObject.transform;
        }

        public void UpdatePoses()
        {
            var hmdRotation = InputTracking.GetLocalRotation(XRNode.Head);

            eyeLeftTransform.position = InputTracking.GetLocalPosition(XRNode.LeftEye);
            eyeRightTransform.position = InputTracking.GetLocalPosition(XRNode.RightEye);

            // Both eye dials take the head rotation, not separate eye rotations.
            eyeLeftTransform.rotation = hmdRotation;
            eyeRightTransform.rotation = hmdRotation;

            // help text pose updating
            var hmdPosition = InputTracking.GetLocalPosition(XRNode.CenterEye);

            // if size of pose change is too great we probably fell asleep while evaluating, so make sure you read!  
            if (updateHelpPose || Mathf.Abs(Vector3.Distance(helpTransform.position, hmdPosition)) > 0.45)
            {
                // update position
                helpTransform.position = InputTracking.GetLocalPosition(XRNode.CenterEye);
            }

            // check if we need to update rotation
            if (updateHelpPose || Mathf.Abs(Mathf.DeltaAngle(hmdRotation.eulerAngles.y, helpTransform.localEulerAngles.y)) > 30)
            {
                helpTransform.rotation = hmdRotation;

                // angle it down a bit
                helpTransform.localEulerAngles = new Vector3(15f, helpTransform.localEulerAngles.y, 0);
            }

            // One-shot request: cleared every frame after being applied.
            updateHelpPose = false;

            // ground grid pose update
            var hmdPositionFloor = InputTracking.GetLocalPosition(XRNode.Head);

            // 0f at floor
            hmdPositionFloor.y = 0;
            groundTransform.position = hmdPositionFloor;

            // move shader offset for perfect tiling
            // we need to invert the ground movement:
            groundMaterial.SetFloat("_OffsetX", -hmdPositionFloor.x);
            groundMaterial.SetFloat("_OffsetY", -hmdPositionFloor.z);

            // find out what size the ground has
            Bounds bounds = groundObject.GetComponent<Renderer>().bounds;
            groundMaterial.SetFloat("_ScaleX", bounds.size.x);
            groundMaterial.SetFloat("_ScaleY", bounds.size.z);
        }

        public void UpdateHelpPose()
        {
            updateHelpPose = true;
        }
    }
}
