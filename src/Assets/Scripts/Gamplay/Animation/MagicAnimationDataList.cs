/*
 * Named group of animation variants; players pick one at random when several exist.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagicAnimationDataList : ScriptableObject
{
    public string animName = "NoName";
    public List<MagicAnimationData> magicAnimationDatas = new List<MagicAnimationData>();
}
