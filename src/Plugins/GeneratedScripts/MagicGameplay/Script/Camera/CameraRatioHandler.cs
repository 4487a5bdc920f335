using System.Collections.Generic;
using UnityEngine;

// The screen ratios the game is laid out for, and which one the camera is closest to
public class CameraRatioHandler : SingletonScriptableObject<CameraRatioHandler>
{
    // Width over height
    public float[] allPossibleRatios = { 16f / 9f, 16f / 10f, 4f / 3f, 21f / 9f };

    public int CurrentRatioIndex { get; private set; }

    public void Init(Camera camera)
    {
        float best = float.MaxValue;
        for (int i = 0; i < allPossibleRatios.Length; i++)
        {
            float gap = Mathf.Abs(allPossibleRatios[i] - camera.aspect);
            if (gap < best)
            {
                best = gap;
                CurrentRatioIndex = i;
            }
        }
    }

    public bool RespectCurrentRatio(List<int> ratios)
    {
        return ratios.Contains(CurrentRatioIndex);
    }
}
