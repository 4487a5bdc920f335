/*
 * Calls methods by name on the AnimationEventHandler beside an Animator as the Animator's state is
 * entered, updated, in transition and exited. Each name is looked up by reflection among the
 * handler's public methods and invoked with no arguments; names that don't resolve are skipped.
 * The two one-shot transition lists keep parallel done flags. The flags are allocated on the first
 * callback and cleared on each state entry, so each such call fires at most once per visit to the
 * state.
 */
using System.Reflection;
using UnityEngine;

public class EnterExitCall : StateMachineBehaviour
{
    public string[] onEnterCalls;
    public string[] onTransitionInCalls;
    public string[] onTransitionCalls;
    public string[] onExitCalls;
    public string[] duringTransitionCalls;

    AnimationEventHandler animEH;

    bool[] onTransitionCallsDone;
    bool[] onTransitionCallsInDone;

    MethodInfo miBuffer;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        CheckInstance(animator);

        if (animEH)
        {
            // Clearing the flags here rearms the one-shot transition calls for this visit.
            if (onTransitionCallsDone != null)
            {
                for (int i = 0; i < onTransitionCallsDone.Length; i++)
                {
                    onTransitionCallsDone[i] = false;
                }
            }

            if (onTransitionCallsInDone != null)
            {
                for (int i = 0; i < onTransitionCallsInDone.Length; i++)
                {
                    onTransitionCallsInDone[i] = false;
                }
            }

            for (int i = 0; i < onEnterCalls.Length; i++)
            {
                miBuffer = animEH.GetType().GetMethod(onEnterCalls[i]);
                // Invoke passes no arguments, so the named method must take none.
                if (miBuffer != null) miBuffer.Invoke(animEH, null);
            }
        }
    }


    // OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        CheckInstance(animator);

        if (animEH)
        {
            if (onTransitionCallsDone != null)
            {
                for (int i = 0; i < onTransitionCallsDone.Length; i++)
                {
                    // normalizedTime is this state's own progress, not the transition's. A
                    // transition seen after the state's halfway point fires these calls, and one
                    // seen before it fires onTransitionInCalls.
                    if (!onTransitionCallsDone[i] && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime > 0.5f)
                    {
                        onTransitionCallsDone[i] = true;

                        miBuffer = animEH.GetType().GetMethod(onTransitionCalls[i]);

                        if (miBuffer != null) miBuffer.Invoke(animEH, null);
                    }
                }
            }

            if (onTransitionInCalls != null)
            {
                for (int i = 0; i < onTransitionInCalls.Length; i++)
                {
                    if (!onTransitionCallsInDone[i] && animator.IsInTransition(layerIndex) && stateInfo.normalizedTime < 0.5f)
                    {
                        onTransitionCallsInDone[i] = true;

                        miBuffer = animEH.GetType().GetMethod(onTransitionInCalls[i]);

                        if (miBuffer != null) miBuffer.Invoke(animEH, null);
                    }
                }
            }

            // Unlike the lists above, these have no flags and run on every frame while the layer
            // is in transition.
            if (duringTransitionCalls.Length > 0 && animator.IsInTransition(layerIndex))
            {
                for (int i = 0; i < duringTransitionCalls.Length; i++)
                {
                    miBuffer = animEH.GetType().GetMethod(duringTransitionCalls[i]);
                    if (miBuffer != null) miBuffer.Invoke(animEH, null);
                }
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        CheckInstance(animator);

        if (animEH)
        {
            foreach (string methodName in onExitCalls)
            {
                miBuffer = animEH.GetType().GetMethod(methodName);
                if (miBuffer != null) miBuffer.Invoke(animEH, null);
            }
        }
    }

    void CheckInstance(Animator animator)
    {
        if (!animEH)
        {
            // The handler is looked up only on the Animator's own GameObject and then cached.
            // While it is missing, the callbacks do nothing but retry the lookup.
            animEH = animator.GetComponent<AnimationEventHandler>();
        }

        if (onTransitionCalls != null && onTransitionCallsDone == null)
        {
            // Sized once from the name arrays, so flag i always pairs with name i.
            onTransitionCallsDone = new bool[onTransitionCalls.Length];
        }
        if (onTransitionInCalls != null && onTransitionCallsInDone == null)
        {
            onTransitionCallsInDone = new bool[onTransitionInCalls.Length];
        }
    }

}
