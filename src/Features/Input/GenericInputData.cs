/*
 * Abstract base exposing a settable horizontal and vertical float axis pair.
 */
using UnityEngine;

public abstract class GenericInputData
{
    public abstract float Horizontal { get; set; }
    public abstract float Vertical { get; set; }
}
