// Stand-in for the Unity engine: Camera and Canvas (nothing is drawn). Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera on an active scene object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Host.Objects)
                {
                    if (!go.IsLive || !go.CompareTag("MainCamera")) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        float TanHalfFov => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        // Screen pixels (origin bottom-left) to a ray from the near plane through that pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / pixelWidth * 2f - 1f, ny = pos.y / pixelHeight * 2f - 1f;
            var local = new Vector3(nx * TanHalfFov * aspect, ny * TanHalfFov, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        // World point to screen pixels; z is the depth along the camera's forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = local.x / (local.z * TanHalfFov * aspect), ny = local.y / (local.z * TanHalfFov);
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Rect pixelRect { get; set; } = new Rect(0f, 0f, 1920f, 1080f);
        public float scaleFactor { get; set; } = 1f;
    }
}
