/*
 * Plays the Animator state named by the decision's string parameter on the assigned animator.
 */
using DG.Tweening;
using Magic.CombatSystem;
using Magic.Directions;
using Magic.Helpers;
using UnityEngine;

public class PlayAnimBehavior : MagicBehavior, ISpecificDecision
{
    public Animator animator;
    public void Do(string param)
    {
        animator.Play(param);
    }
    protected override void LinkAllDependencies()
    {
    }
}
