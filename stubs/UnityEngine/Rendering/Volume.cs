// Stand-in for UnityEngine.Rendering's Volume and VolumeProfile (Unity's render pipeline core, not rebuilt): a volume keeps its profile and weight, nothing is post-processed.
namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }

    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
        public VolumeProfile profile { get; set; }
    }
}
