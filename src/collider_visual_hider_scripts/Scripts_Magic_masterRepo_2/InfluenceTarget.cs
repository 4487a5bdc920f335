/*
 * Pairs a transform with a weight and movement type, passed to the camera's influence list.
 */
using System;
using UnityEngine;
[Serializable]
public class InfluenceTarget
{
	public Transform influenceTarget;
	public float influence;
	public AllMov type;
}
