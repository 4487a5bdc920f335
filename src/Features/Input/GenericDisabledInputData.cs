/*
 * Declares an empty abstract base class with no members or behavior of its own.
 */
using UnityEngine;

public abstract class GenericDisabledInputData
{
}
