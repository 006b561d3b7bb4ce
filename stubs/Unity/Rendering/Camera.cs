// Stand-in of Unity (Camera, Ray, Plane): not the real engine; only what src/ uses.
using System;

namespace UnityEngine
{
    // A camera looking along its transform's forward (+z), covering the whole Screen.
    // Perspective by default (fieldOfView 60); orthographic uses orthographicSize (half the view height).
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        // The first enabled camera tagged "MainCamera", else the first enabled camera (stand-in fallback), else null.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.isActiveAndEnabled) continue;
                    if (cam.tag == "MainCamera") return cam;
                    if (first == null) first = cam;
                }
                return first;
            }
        }

        // Half the view height at the given distance in front of the camera.
        float HalfHeight(float depth) =>
            orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360.0);

        float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // Pixels from the bottom-left corner; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (h == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            float sx = (local.x / (h * aspect) + 1f) * 0.5f * Screen.width;
            float sy = (local.y / h + 1f) * 0.5f * Screen.height;
            return new Vector3(sx, sy, local.z);
        }

        // The world point at the given pixel and at z units in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            float nx = Screen.width > 0 ? position.x / Screen.width * 2f - 1f : 0f;
            float ny = Screen.height > 0 ? position.y / Screen.height * 2f - 1f : 0f;
            var local = new Vector3(nx * h * aspect, ny * h, position.z);
            return transform.position + transform.rotation * local;
        }

        // From the near plane through the pixel.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 a = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            Vector3 b = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane + 1f));
            return new Ray(a, b - a);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        // True when the ray meets the plane in front of its origin; enter is the distance along the ray
        // (0 when parallel; negative when the plane is behind).
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, normal);
            float ndot = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
