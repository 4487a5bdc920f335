/*
 * Shakes this transform's local position and z rotation with a damped spring stepped in
 * FixedUpdate. AddShake kicks velocity along the hit direction, adds a torque impulse of random
 * sign, and raises the chaos weight. The chaos weight drives Perlin-noise forces that decay
 * through the settings curve. Nothing here clears IsShaking on its own, so the spring keeps
 * running toward rest until StopCamShake zeroes the state and the transform. The static instance
 * is set in Awake or found lazily on first access.
 */
using MagicLib._Scripts.VFXMethods;
using UnityEngine;

public class ShakeCam : MonoBehaviour
{
    public ShakeCamSettingData settings;
        
    private static ShakeCam shakeCamInstance;
    public static ShakeCam ShakeCamInstance
    {
        get
        {
            if (!shakeCamInstance)
            {
                shakeCamInstance = FindObjectOfType<ShakeCam>();
            }

            return shakeCamInstance;
        }
        set => shakeCamInstance = value;
    }
        

    public bool IsShaking { get; private set;}
    private float perlinNoiseSeed;
    private float chaosWeight;
    private Vector2 velocity;
    private Vector2 position;
    private Vector2 chaosForce;
    private Vector2 springForce;
    private Vector2 dampingForce;
    private Vector2 positionForce;
    private float chaosTorqueWeight;
    private float rotation;
    private float velocityTorque;
    private float chaosTorqueForce;
    private float springTorqueForce;
    private float dampingTorqueForce;
    private float rotationForce;


    public void AddShake(ShakeCamData data, Vector3 hitDirection)
    {
        if (!data) return;

        if (!IsShaking)
        {
            // A new seed is drawn only when a shake starts, so hits during an ongoing shake keep
            // one continuous noise path.
            perlinNoiseSeed = Random.value;
        }
            
        IsShaking = true;

        if (hitDirection != Vector3.zero)
        {
            velocity += (Vector2)hitDirection * data.directionalStress;
        }

        velocityTorque += Random.value > .5f ? data.torqueStress : -data.torqueStress;
        // Taking the maximum rather than the sum means repeated hits do not stack chaos beyond the
        // strongest one.
        chaosWeight = Mathf.Max(chaosWeight, data.chaos);


    }
        
    public void StopCamShake()
    {
        IsShaking = false;
        position = Vector2.zero;
        velocity = Vector2.zero;
        rotation = 0f;
        velocityTorque = 0f;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    public void Awake()
    {
        shakeCamInstance = this;
    }

    public void OnDisable()
    {
        // Only the position is reset here; the local rotation keeps its last value.
        transform.localPosition = Vector3.zero;
    }
        
    public void FixedUpdate()
    {
        if (!IsShaking) return;

        if (chaosWeight > 0)
        {
            // The weight is multiplied by the curve evaluated at the weight itself: 500 with a
            // curve value of 0.9 becomes 450 the next step. The Max keeps it from going negative.
            chaosWeight = Mathf.Max(0, chaosWeight * settings.chaosDampingIntensity.Evaluate(chaosWeight));
            float intensity = chaosWeight * settings.chaosIntensity * Time.fixedDeltaTime;
            // Perlin noise in 0..1 is mapped to -1..1 and then scaled. The y axis samples with
            // seed + 1 so the two axes move differently.
            chaosForce.x = (Mathf.PerlinNoise(perlinNoiseSeed, Time.fixedTime * settings.chaosFrequency) * 2 - 1) * intensity;
            chaosForce.y = (Mathf.PerlinNoise(perlinNoiseSeed + 1, Time.fixedTime * settings.chaosFrequency) * 2 - 1) * intensity;

            chaosTorqueWeight = Mathf.Max(0, chaosTorqueWeight * settings.chaosDampingIntensity.Evaluate(chaosTorqueWeight));
            chaosTorqueForce = Mathf.PerlinNoise(perlinNoiseSeed, Time.fixedTime * settings.chaosFrequency) * 2 - 1;
        }

        // Spring force is -frequency × offset and damping is damping × velocity; their difference
        // is the step's restoring force.
        springForce = -settings.springFrequency * position;
        dampingForce = settings.springDamping * velocity;
        positionForce = springForce - dampingForce;
        velocity += positionForce + chaosForce * Time.fixedDeltaTime;
        position += velocity * Time.fixedDeltaTime;

        springTorqueForce = -settings.springTorqueFrequency * rotation;
        dampingTorqueForce = settings.springTorqueDamping * velocityTorque;
        rotationForce = springTorqueForce - dampingTorqueForce;
        velocityTorque += rotationForce + chaosTorqueForce * Time.fixedDeltaTime;
        rotation += velocityTorque * Time.fixedDeltaTime;

        if (settings.useMaxTrauma)
        {
            if (Mathf.Abs(position.x) > settings.maxHorTrauma)
            {
                position.x = Mathf.Sign(position.x) * settings.maxHorTrauma;
                // Velocity is set to the value that would cover the full limit in one step,
                // keeping its sign: limit 5 with a step of 0.02 s gives 250.
                velocity.x = Mathf.Sign(velocity.x) * (settings.maxHorTrauma / Time.fixedDeltaTime);
            }

            if (Mathf.Abs(position.y) > settings.maxVertTrauma)
            {
                position.y = Mathf.Sign(position.y) * settings.maxVertTrauma;
                velocity.y = Mathf.Sign(velocity.y) * (settings.maxVertTrauma / Time.fixedDeltaTime);
            }

            if (Mathf.Abs(rotation) > settings.maxAngTrauma)
            {
                rotation = Mathf.Sign(rotation) * settings.maxAngTrauma;
                velocityTorque = Mathf.Sign(velocityTorque) * (settings.maxAngTrauma / Time.fixedDeltaTime);
            }
        }

        // Written in local space, so the parent decides where the camera rests.
        transform.localPosition = position;
        transform.localRotation = Quaternion.Euler(0, 0, rotation);
    }
}
