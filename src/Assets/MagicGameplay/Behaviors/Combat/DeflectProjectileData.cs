/*
 * Settings for deflection: how the new direction is chosen, how the normal is found, whether an
 * active status is required, the random angle spread, the actions to run, the collider disable
 * time, the owner change and the speed ratio.
 */
using UnityEngine;
using System;

public class DeflectProjectileData : GameData
{
	public enum DeflectType { ProjectileDecideNewDirection, Reflect, Random, ReflectAndRandom }
	public DeflectType deflectType;
	public enum NormalType { ColliderNormal, ControllerToController }
	public NormalType normalType;
	public bool deflectStatusNeedtoBeActivated = true;

	[ConditionalHide("deflectType", DeflectType.ProjectileDecideNewDirection, DeflectType.Random), Range(0, 180)]
	public float angleRangeRandom;

	[Space(20)]
	public GameAction[] ToDoOnDeflect;
	public float disableProjColFor;
	public bool changeFightColliderOwnerToPlayer;
	public float speedRatioBulletAfterDeflect = 1.0f;
}
