using UnityEngine;

// Something that follows a transform given by its spawner
public interface INeedTransform
{
    void SetNeededTransform(Transform t);
    void SetOffset(Vector3 offset);
}
