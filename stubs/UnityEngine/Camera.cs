// Stand-in for the Unity engine: Camera (no rendering; its projection for ScreenToWorldPoint).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.objects)
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (go.tag == "MainCamera" && cam != null && cam.isActiveAndEnabled)
                    {
                        return cam;
                    }
                }

                return null;
            }
        }

        // position.xy in pixels from the bottom left of the screen, position.z the distance
        // in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * Screen.width / Screen.height;
            var local = new Vector3((2f * position.x / Screen.width - 1f) * halfWidth,
                (2f * position.y / Screen.height - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}
