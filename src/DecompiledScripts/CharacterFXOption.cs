/*
 * Base for per-effect options: virtual lifecycle hooks, all empty here, that subclasses override,
 * plus the enabled flag, owning FX and movement controller they read.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterFXOption
{
    [HideInInspector]
    public bool enabled;

    [HideInInspector]
    public CharacterFX FX;

    protected ControllerMovement ContrMov { get; private set; }

    public virtual void OnActivation(ControllerMovement cntrmMov)
    {
        // A disabled option leaves ContrMov unset on activation.
        if (!this.enabled) {
            return;
        }

        ContrMov = cntrmMov;
    }

    public virtual void OnDeactivation()
    {
    }

    public virtual void Init()
    {
    }

    public virtual void Awake()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
    }

    public virtual void LateUpdate()
    {
    }

    public virtual void CheckData(CharacterFX charFX)
    {
    }
}
