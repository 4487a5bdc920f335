using UnityEngine;

// A component of a platform that moves what stands on it
public interface IRegisterControllers
{
    void AddControllerMovement(GroundControllerMovement mov);
    void RemoveControllerMovement(GroundControllerMovement mov);
    void AddRigidbody(Rigidbody2D r);
    void RemoveRigidbody(Rigidbody2D r);
    bool Contains(GroundControllerMovement mov);
}
