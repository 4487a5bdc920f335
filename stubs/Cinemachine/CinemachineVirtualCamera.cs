// Stand-in for Cinemachine's virtual camera (Unity Technologies); it keeps its lens, nothing drives a camera.
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };
    }
}
