/*
 * Passes platform registrations on to every IRegisterControllers component on the same object, so
 * several receivers track the same movement controllers and rigidbodies. The receiver array is
 * collected in Start, and each method skips a null array, so calls made before Start do nothing.
 * While enabled, the component also listens for event 10 and removes any GroundControllerMovement
 * sent with it.
 */
using Magic;
using Magic.Belt;
using UnityEngine;

public class RegisterControllers : MonoBehaviour
{
    /// <summary>
    /// Stays null until Start runs, which is why every method checks for null first.
    /// </summary>
    public IRegisterControllers[] applySimilarForces = null;

    public void OnEnable()
    {
        Magic.Helpers.EventManager.AddListener(10, RemoveOnPlatform);
    }
    
    public void OnDisable()
    {
        Magic.Helpers.EventManager.RemoveListener(10, RemoveOnPlatform);
    }

    public virtual void Start()
    {
        // GetComponents returns the receivers present at this moment, so a receiver added to the
        // object later is not included.
        applySimilarForces = GetComponents<IRegisterControllers>();
    }

    public void AddOnPlatform(GroundControllerMovement mov)
    {
        if (applySimilarForces != null)
        {
            for (int i = 0; i < applySimilarForces.Length; i++)
            {
                applySimilarForces[i].AddControllerMovement(mov);
            }
        }
    }

    public void RemoveOnPlatform(object mov)
    {
        // The event can carry any object, so null and other payload types are ignored.
        if (mov != null && mov is GroundControllerMovement)
        {
            RemoveControllerOnPlatform(mov as GroundControllerMovement);
        }
    }
    
    public void RemoveControllerOnPlatform(GroundControllerMovement mov)
    {
        if (applySimilarForces != null)
        {
            for (int i = 0; i < applySimilarForces.Length; i++)
            {
                applySimilarForces[i].RemoveControllerMovement(mov);
            }
        }
    }
    
    /// <summary>
    /// Rigidbodies get their own add and remove pair, separate from movement controllers, but use
    /// the same fan-out over all receivers.
    /// </summary>
    public void RemoveRigidbodyOnPlatform(Rigidbody2D r)
    {
        if (applySimilarForces != null)
        {
            foreach (var registerRigidbody in applySimilarForces)
            {
                registerRigidbody.RemoveRigidbody(r);
            }
        }
    }

    public void AddRigidbodyOnPlatform(Rigidbody2D r)
    {
        if (applySimilarForces != null)
        {
            foreach (var registerRigidbody in applySimilarForces)
            {
                registerRigidbody.AddRigidbody(r);
            }
        }
    }
}
