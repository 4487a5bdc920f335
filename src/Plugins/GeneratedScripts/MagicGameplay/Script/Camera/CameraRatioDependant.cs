/*
 * Turns a bit mask into the list of screen-ratio indices a component supports. In play mode, Awake
 * deactivates the GameObject when CameraRatioHandler reports that the current ratio is not among
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraRatioDependant : MonoBehaviour
{
    [PossibleRatioMask]
    public int allPossibleRatiosMask = -1;
    [HideInInspector] public List<int> allPossibleRatios = new List<int>();

    public virtual void Awake()
    {
        RefreshAllPossibleRatios();
        if (Application.isPlaying && !SingletonScriptableObject<CameraRatioHandler>.Instance.RespectCurrentRatio(allPossibleRatios)) gameObject.SetActive(false);
    }

    public bool RespectCurrentRatio() => SingletonScriptableObject<CameraRatioHandler>.Instance.RespectCurrentRatio(allPossibleRatios);
    public void RefreshAllPossibleRatios()
    {
        allPossibleRatios.Clear();
        int x = allPossibleRatiosMask;
        int i = 0;
        // -1 means every index in CameraRatioHandler's allPossibleRatios array.
        if (x == -1)
        {
            for (int j = 0; j < SingletonScriptableObject<CameraRatioHandler>.Instance.allPossibleRatios.Length; j++)
            {
                allPossibleRatios.Add(j);
            }
            return;
        }

        // Each set bit i adds index i; for example, mask 5 (binary 101) yields 0 and 2. Any other
        // negative mask yields an empty list.
        while (x > 0)
        {
            if ((x & 0x1) != 0) allPossibleRatios.Add(i);
            i++;
            x = x >> 1;
        }
    }
}

public class PossibleRatioMask : PropertyAttribute { }
