/*
 * Holds an animator reference, an attack Animator, static reflection slots and a list pairing
 * attack clips with Spine clips; it also runs in edit mode.
 */
using System;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using Magic.Helpers;

[ExecuteInEditMode]
public class SpinePreviewHelper : MonoBehaviour
{
    public CustomAnimatorClassic anim;

    public Animator attackAnimator;

    private static UnityEngine.Object _window;
    private static BindingFlags _flags;
    private static FieldInfo _animEditor;
    private static Type _animEditorType;
    private static object _animEditorObject;
    private static FieldInfo _animWindowState;
    private static Type _windowStateType;
    private static Type animationWindowType;

    [Serializable]
    public class AnimDuo
    {
        /// <summary>
        /// Despite the "Name" suffix, both fields hold AnimationClip references.
        /// </summary>
        public AnimationClip attackAnimClipName;
        public AnimationClip spineAnimClipName;
    }

    public List<AnimDuo> allDuo = new List<AnimDuo>();
}
