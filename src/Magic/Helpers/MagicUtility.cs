/*
 * Runs actions later: after a delay through DelayableManager, after a number of frames, at the end
 * of the frame, after a fixed step, or once a condition holds. The frame-based calls run as
 * coroutines on the shared CoroutineHandler singleton, so they do not depend on the object that
 * asked for them. The RunWhenTrue overload that takes a runner starts its wait on that runner
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Helpers
{
    public static class MagicUtility
    {
        /// <summary>
        /// Wraps an Action for DelayableManager; only the end callback runs it, and the per-frame
        /// callback does nothing.
        /// </summary>
        private class DelayedAction : IDelayable
        {
            public Action action;

            public void PerformActionAtEnd(object param, float totalTime)
            {
                action();
            }

            public void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
            {
            }
        }

        public static List<T> RemoveNull<T>(List<T> list)
        {
            return list.RemoveNull();
        }

        public static void RemoveNull<T>(ref List<T> list)
        {
            list = list.RemoveNull();
        }

        public static DelayableManager.DelayableData RunAfter(Action action, float delay)
        {
            return DelayableManager.AddDelayable(new DelayedAction { action = action }, delay);
        }

        public static DelayableManager.DelayableData RunAfter(Action action, float delay, bool unscaled, string id = "")
        {
            return DelayableManager.AddDelayable(new DelayedAction { action = action }, delay, null, false, unscaled, id);
        }

        // A whole number counts frames, as the dialog box waits one frame after a line
        public static Coroutine RunAfter(Action action, int frames)
        {
            // With frames 3, the first wait lasts one frame, then RunAfter(action, 2) and
            // RunAfter(action, 1) each wait one more, and the action runs on the third frame; 1, 0
            // or less wait a single frame. Each later wait is a new coroutine, so the Coroutine
            // returned covers only the first frame.
            return SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(WaitThen(null, frames > 1 ? () => RunAfter(action, frames - 1) : action));
        }

        public static Coroutine RunNextFrame(Action action)
        {
            return SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(WaitThen(null, action));
        }

        public static Coroutine RunAtEndOfFrame(Action action)
        {
            return SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(WaitThen(new WaitForEndOfFrame(), action));
        }

        public static Coroutine RunAfterOneFixedFrame(Action action)
        {
            return SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(WaitThen(new WaitForFixedUpdate(), action));
        }

        private static IEnumerator WaitThen(object wait, Action action)
        {
            yield return wait;
            action();
        }

        public static IEnumerator RunWhenTrue(Action action, Func<bool> condition)
        {
            yield return new WaitUntil(condition);
            action();
        }

        public static Coroutine RunWhenTrue(MonoBehaviour runner, Action action, Func<bool> condition)
        {
            return runner.StartCoroutine(RunWhenTrue(action, condition));
        }
    }
}
