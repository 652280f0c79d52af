// Stand-in for UnityEngine.Camera: a plain stand-in written from this program's callers.
// Nothing renders; the projection maths (screen/viewport/world points and rays) is real.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        private float? _aspect;
        public float aspect { get { return _aspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); } set { _aspect = value; } }

        /// <summary>
        /// pixelWidth and pixelHeight give the whole target texture or screen size here and ignore
        /// rect, unlike Unity, where they give the pixel size of the camera's rect; the default
        /// aspect follows them.
        /// </summary>
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }


        private float TanHalf { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f); } }

        // Camera-space point for a viewport point (0..1) at distance z along the view direction.
        private Vector3 ViewportToLocal(Vector3 v)
        {
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
            if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, v.z);
            return new Vector3(nx * TanHalf * aspect * v.z, ny * TanHalf * v.z, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v) { return transform.position + transform.rotation * ViewportToLocal(v); }
        /// <summary>
        /// Screen and viewport points convert here without rect's offset, so they match Unity only
        /// for the default full rect.
        /// </summary>
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 v) { return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic)
            {
                return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f, (local.y / orthographicSize + 1f) / 2f, local.z);
            }
            float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3((local.x / (z * TanHalf * aspect) + 1f) / 2f, (local.y / (z * TanHalf) + 1f) / 2f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

        public Ray ViewportPointToRay(Vector3 v)
        {
            var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
            targetTexture = other.targetTexture; rect = other.rect; _aspect = other._aspect;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
    }
}
