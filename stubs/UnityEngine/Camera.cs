// Stand-in for UnityEngine's Camera (Unity engine, not rebuilt): it renders nothing, it maps viewport and world points through its transform and perspective.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? aspectSet;

        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// These are always the full screen here, while Unity's follow the camera's viewport rect.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public float aspect
        {
            get => aspectSet ?? (float)pixelWidth / pixelHeight;
            set => aspectSet = value;
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                {
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.isActiveAndEnabled)
                    {
                        list.Add(c);
                    }
                }
                return list.ToArray();
            }
        }

        // Half height of the view at a distance in front of the camera.
        float HalfHeight(float distance) => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;

        /// <summary>
        /// The mapping is always perspective, since this stub has no orthographic mode as Unity's
        /// Camera does.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z);
            if (Mathf.Approximately(h, 0f))
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(local.x / (2f * h * aspect) + 0.5f, local.y / (2f * h) + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    }
}
