/*
 * Sets one Animator parameter a single time, on Start, to a value set in the Inspector.
 * parameterType selects whether the float, int or bool field is used; Trigger needs none of them.
 */
using UnityEngine;


public class SetAnimationParameterOnStart : MonoBehaviour
{
    public Animator animator;

    public ParamType parameterType;
    public string paramName;
    public float floatParam;
    public int intParam;
    public bool boolParam;

    private void Start()
    {
        // The name is hashed once, and that hash is passed to whichever setter the switch picks.
        int paramHash = Animator.StringToHash(paramName);
        switch (parameterType)
        {
            case ParamType.Float:
                animator.SetFloat(paramHash, floatParam);
                break;
            case ParamType.Int:
                animator.SetInteger(paramHash, intParam);
                break;
            case ParamType.Bool:
                animator.SetBool(paramHash, boolParam);
                break;
            case ParamType.Trigger:
                animator.SetTrigger(paramHash);
                break;
        }
    }

    /// <summary>
    /// Chooses which setter Start calls and therefore which value field is read.
    /// </summary>
    public enum ParamType
    {
        Float,
        Int,
        Bool,
        Trigger
    }
}
