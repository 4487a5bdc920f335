/*
 * Keeps a short queue of recent presses, each recording its press time, its release time and the
 * gap since the previous press. On every fixed update, presses older than the window set by the
 * current InputBufferData are dropped, and then subclasses run BufferFixerUpdate. Readers take the
 * oldest press with ConsumeInput.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InputBuffer : MagicBehavior, IOnFixedUpdate
{
    // [BEGIN] Variables
    public InputBufferFlagToData allData = new InputBufferFlagToData();
    protected Queue<InputData> inputBuffer = new Queue<InputData>(10);

    /// <summary>
    /// Window in seconds: for example, frameBuffer 20 with a fixedDeltaTime of 0.02 gives 0.4 s.
    /// </summary>
    protected float TimeBuffer => allData.CurrentData.frameBuffer * Time.fixedDeltaTime;
    public int InputCount => inputBuffer.Count;
    /// <summary>
    /// Outlives dequeues, so the gap is measured from the last press ever made; only ClearBuffer
    /// resets it.
    /// </summary>
    protected InputData lastInput;
    // [END] Variables
    public class InputData
    {
        public enum Direction
        {
            None,
            Up,
            Down,
            Forward,
            Backward
        }

        public int inputType = -1;
        public Direction direction;
        public float pressTime;
        public float timeSincePreviousInput;
        /// <summary>
        /// -1 means the press has not been released yet, and PushDuration also reports -1 until it
        /// is.
        /// </summary>
        public float releaseTime = -1;

        public bool IsRelease => releaseTime != -1;
        public float PushDuration => !IsRelease ? -1 : releaseTime - pressTime;

        public InputData(int inputType, Direction direction, InputData previousInput)
        {
            this.inputType = inputType;
            this.direction = direction;
            this.pressTime = Time.time;
            this.timeSincePreviousInput = 0;
            if (previousInput != null)
            {
                timeSincePreviousInput = pressTime - previousInput.pressTime;
            }
        }
    }

    public virtual void PressInput(int inputType, InputData.Direction direction)
    {
        InputData data = new InputData(inputType, direction, lastInput);
        // Once the queue is empty, the new press is not measured against a press that has already
        // expired.
        if (inputBuffer.Count == 0)
            data.timeSincePreviousInput = 0;

        inputBuffer.Enqueue(data);
        lastInput = data;
    }

    /// <summary>
    /// Marks the oldest unreleased press of that type, so repeated releases work through presses in
    /// order. A type with no matching press is ignored.
    /// </summary>
    public void ReleaseInput(int inputType)
    {
        foreach (InputData data in inputBuffer)
        {
            if (data.inputType != inputType || data.IsRelease)
                continue;

            data.releaseTime = Time.time;
            break;
        }
    }

    public void OnFixedUpdate()
    {
        while (inputBuffer.Count > 0 && Time.time - inputBuffer.Peek().pressTime > TimeBuffer)
            inputBuffer.Dequeue();

        BufferFixerUpdate();
    }

    protected virtual void BufferFixerUpdate()
    {

    }

    /// <summary>
    /// Callers must check InputCount first, because Peek throws on an empty queue.
    /// </summary>
    public InputData ConsumeInput()
    {
        InputData data = inputBuffer.Peek();
        inputBuffer.Dequeue();
        return data;
    }

    public void ClearBuffer()
    {
        inputBuffer.Clear();
        lastInput = null;
    }

    protected override void LinkAllDependencies()
    {
    }

    [System.Serializable]
    public class InputBufferCouple : FlagDataCouple<InputBufferData>
    {
    }

    [System.Serializable]
    public class InputBufferFlagToData : FlagToDataList<InputBufferData/*Needed data*/, InputBufferCouple/*Wrapper containing it*/>
    {
    }
}
