// Stand-in for the headset: the poses a host has set, by default a head standing at 1.7 m looking
// ahead with the eyes 64 mm apart.
using System;

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye,
        RightEye,
        CenterEye,
        Head,
    }

    public static class InputTracking
    {
        const float EYE_DISTANCE = 0.064f;

        public static Vector3 headPosition = new Vector3(0, 1.7f, 0);
        public static Quaternion headRotation = Quaternion.Euler(0, 0, 0);

        public static Vector3 GetLocalPosition(XRNode node)
        {
            // The eyes sit on the head's right axis, which turns with the head's yaw.
            float side = node == XRNode.LeftEye ? -EYE_DISTANCE / 2 : node == XRNode.RightEye ? EYE_DISTANCE / 2 : 0;
            float yaw = headRotation.eulerAngles.y * MathF.PI / 180;
            return new Vector3(headPosition.x + side * MathF.Cos(yaw), headPosition.y, headPosition.z - side * MathF.Sin(yaw));
        }

        public static Quaternion GetLocalRotation(XRNode node) => headRotation;
    }

    public static class XRDevice
    {
        public static string model = "Stand-in headset";
        public static float fovZoomFactor = 1;
    }

    public static class XRSettings
    {
        public static string loadedDeviceName = "stand-in";
    }
}
