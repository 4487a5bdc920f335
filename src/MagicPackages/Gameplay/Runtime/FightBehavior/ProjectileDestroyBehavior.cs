using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ProjectileDestroyBehavior : MagicBehavior, IFlagable, IOnAwake, IOnEnable, IOnDisable, IOnUpdate
{
	#region Properties
	[System.Serializable]
	public class ProjectileDestroyCouple : FlagDataCouple<ProjectileDestroyData>
	{
	}

	[System.Serializable]
	public class ProjectileDestroyFlagToData : FlagToDataList<ProjectileDestroyData, ProjectileDestroyCouple>
	{
	}

	[System.Serializable]
	public class PercingCouple : FlagDataCouple<PiercingProjectileData>
	{
	}

	[System.Serializable]
	public class PercingFlagToData : FlagToDataList<PiercingProjectileData, PercingCouple>
	{
	}


	//Referenced
	public ProjectileDestroyFlagToData allData = new ProjectileDestroyFlagToData();
	public PercingFlagToData allPiercingData = new PercingFlagToData();
	public ProjectileBehavior projectileBehavior;
	public ControllerAnimation anim;
	public BaseControllerMovement move;
	public List<TriggerListener> triggerListeners = new List<TriggerListener>();
	public System.Action toDoOnDestroy;
	public System.Action toDoOnDisable;
	public System.Action<GameObject> toDoOnDisableWithRef;

	public float CannotBeDestroyedDuring {get;set;}

	//Cached
	private float timeGenerated = -1;
	private float distanceGenerated = -1;
	private float startTimer;
	private Vector3 InitialDist;
	
	private DamageReceiver ownerDamageReceiver;
	
	public class ColliderAndTime
	{
		public Collider2D col;
		public float time;
	}

	private int remainingPierce;
	private ClassPool<ColliderAndTime> ignoredColliderPool = new ClassPool<ColliderAndTime>();
	private List<ColliderAndTime> ignoredCollider = new List<ColliderAndTime>();
	private bool pendingDestroy = false;
	private SimpleDeathManager spawnerDeathManager;
	private StunHandler stunHandler;
	#endregion

	protected override void LinkAllDependencies()
	{
		if(projectileBehavior == null)
		{
			projectileBehavior = controller.GetComponentInChildren<ProjectileBehavior>();
		}
		if(anim == null)
		{
			anim = controller.GetComponentInChildren<ControllerAnimation>();
		}
		if(move == null)
		{
			move = controller.GetComponentInChildren<BaseControllerMovement>();
 		}
	}

	public void OnAwake()
	{	
		projectileBehavior.OnInit += GetOwnerDamageReceiver;
		InitialDist = transform.position;
		startTimer = Time.time;
	}	

	public void OnUpdate()
	{
		CheckDistance();
		CheckLifeTime();
		CheckIgnored();
		if(this.CannotBeDestroyedDuring > 0)
		{
			CannotBeDestroyedDuring -= Time.deltaTime;
		}
	}

	private void CheckIgnored()
	{	
		for (int i = 0; i < ignoredCollider.Count; i++)
		{
			if(ignoredCollider[i].time > 0f)
			{
				ignoredCollider[i].time -= Time.deltaTime;
				if(ignoredCollider[i].time <= 0)
				{
					for(int k = 0; k < triggerListeners.Count; k++)
					{
						Collider2D col = triggerListeners[k].myCol;
						if(col != null)
						{
							Physics2D.IgnoreCollision(col, ignoredCollider[i].col, false);
						}
					}
					ignoredColliderPool.PutBackAvailable(ignoredCollider[i]);
					ignoredCollider.RemoveAt(i);
					i--;
				}
			}
		}
	}

	public void OnEnableBehavior()
	{
		startTimer = Time.time;
		InitialDist = transform.position;
		pendingDestroy = false;

		GetOwnerDamageReceiver();
		for(int i = 0; i < triggerListeners.Count; i++)
		{
			triggerListeners[i].OnCollisionEnter += ReactOnColEndOfFrame;
		}
		remainingPierce = allPiercingData.CurrentData != null ? allPiercingData.CurrentData.pierceCount : 0;
		if(allData.CurrentData.useRandomTimeBeforeDestroy)
		{
			timeGenerated = UnityEngine.Random.Range(allData.CurrentData.randomTimeBeforeDestroy.x, allData.CurrentData.randomTimeBeforeDestroy.y);
		}
		else
		{
			timeGenerated = allData.CurrentData.timeBeforeDestroy;
		}
		if(allData.CurrentData.useRandomDestroyDistance)
		{
			distanceGenerated = UnityEngine.Random.Range(allData.CurrentData.randomDestroyDistance.x, allData.CurrentData.randomDestroyDistance.y);
		}
		else
		{
			distanceGenerated = allData.CurrentData.destroyDistance;
		}
	}
	
	private void ReactOnColEndOfFrame(Collision2D col)
	{
		MagicUtility.RunAtEndOfFrame(()=>ReactOnCol(col));
	}
	
	private void GetOwnerDamageReceiver()
	{
		ownerDamageReceiver = null;
		if(projectileBehavior.fightCollider && projectileBehavior.fightCollider.CurrentFightComponent)
		{
			projectileBehavior.fightCollider.CurrentFightComponent.controller.TryGetSpecificBehavior<DamageReceiver>(out ownerDamageReceiver);
		}
	}
	
	public void OnDisableBehavior()
	{
		toDoOnDisable?.Invoke();
		toDoOnDisableWithRef?.Invoke(controller.transform.gameObject);

		startTimer = 0;
		InitialDist = controller.gameObject.transform.position;	
		
		for(int i = 0; i < triggerListeners.Count; i++)
		{
			triggerListeners[i].OnCollisionEnter -= ReactOnColEndOfFrame;
			Collider2D col = triggerListeners[i].myCol;
			for(int k = 0; k < ignoredCollider.Count; k++)
			{
				if(ignoredCollider[k].col != null && col != null)
				{
					Physics2D.IgnoreCollision(col, ignoredCollider[k].col, false);
				}
			}
		}
		for(int i = 0; i < ignoredCollider.Count; i++)
		{
			ignoredColliderPool.PutBackAvailable(ignoredCollider[i]);
		}
		ignoredCollider.Clear();
		
		if(projectileBehavior && projectileBehavior.fightCollider)
		{
			projectileBehavior.fightCollider.CanApplyDamage = true;
		}
		this.toDoOnDestroy = null;
		this.toDoOnDisable = null;
		timeGenerated = -1;
		distanceGenerated = -1;
	}

	[Button("CreateNewData name the field with the name you want")]
	private void CreateNewData()
	{
		ScriptableCreator.CreateScriptable<ProjectileDestroyData>();
	}   

	private void CheckDistance()
	{
		if(distanceGenerated > 0 && pendingDestroy == false)
		{
			if((transform.position - InitialDist).sqrMagnitude > distanceGenerated * distanceGenerated)
			{
				PlayAction(allData.CurrentData.actionOnDestroyFromTimeOrDistance);
				DestroyObject();
			}		
		}
	}

	private void CheckLifeTime()
	{
		if(timeGenerated > 0 && pendingDestroy == false)
		{
			float compareToMinVal = 1;
			if(move != null && move.allData.DefaultData.speedXHandle.defaultValue != 0)
			{
				compareToMinVal = (float)move.allData.CurrentData.speedXHandle.GetValue(controller) / (float)move.allData.DefaultData.speedXHandle.defaultValue;
			}

			if(move != null && move.allData.CurrentData.increasingSpeedAlsoIncreasesRange)
			{
				compareToMinVal = 1;
			}

			if(Time.time - startTimer > timeGenerated / compareToMinVal)
			{
				PlayAction(allData.CurrentData.actionOnDestroyFromTimeOrDistance);
				DestroyObject();
			}
		}
	}

	public void DestroyObject()
	{
		toDoOnDestroy?.Invoke();
		if(anim && string.IsNullOrEmpty(allData.CurrentData.animToPlayOnDestroy) == false)
		{
			anim.PlayAnim(allData.CurrentData.animToPlayOnDestroy);
		}

		//unregister stuff
		if(spawnerDeathManager != null)
			spawnerDeathManager.OnDeath -= OnCasterDeath;
		if(stunHandler != null)
			stunHandler.OnStuned -= OnCasterStunned;
		
		if(controller != null && controller.gameObject != null)
		{
			if(allData.CurrentData.waitBeforeEffectiveDestroy > 0f)
			{
				pendingDestroy = true;
				controller.DoUpdates = false;
				move.Velocity = Vector2.zero;
				if(allData.CurrentData.disableFightColliderOnDestroyDelay)
				{
					projectileBehavior.fightCollider.CanApplyDamage = false; //Disable fight collider
				}
				
				MagicUtility.RunAfter(()=>
				{
					controller.DoUpdates = true;
					PoolManager.Release(controller.pooled, false, true);
				}, allData.CurrentData.waitBeforeEffectiveDestroy);
			}
			else
			{
				PoolManager.Release(controller.pooled, false, true);
			}
		}
		else
		{
			GameObject.DestroyImmediate(transform.root.gameObject);
		}	
	}

	private void SpawnFx(MagicAsset toSpawn, Collision2D col = null)
	{
		if(toSpawn != null && toSpawn.RuntimeKeyIsValid())
		{
			if(col == null)
			{
				FxSpawner.SpawnFx(toSpawn, transform.position,
					Quaternion.Euler(0, 0, controller.Transform.rotation.eulerAngles.z + 90),
					false, move, anim);
			}
			else
			{
				FxSpawner.SpawnFx(toSpawn, col.contacts[0].point, Quaternion.Euler(0, 0, col.contacts[0].normal.AngleFromVector2() + 90 + 180), false, move, anim);
			}
		}
	}
	
	private void PlaySound(string sound, Collision2D col = null)
	{
		if(string.IsNullOrEmpty(sound) == false &&
			 MagicAudio.singleton.canSendSoundSubBehavior) //To avoid generating garbage in case of catching error below
		{
			try
			{
				if(col == null)
				{
					MagicAudio.StartEventOnTarget(sound, transform);
				}
				else
				{
					MagicAudio.StartEventOnTarget(sound, col.GetContact(0).collider.transform);
				}
			}
			catch (System.Exception)
			{
			}
		}
	}
	
	private void PlayAction(GameAction[] actionList, Collision2D col = null)
	{
		if(actionList == null)
		{
			return;
		}
		for(int i = 0; i < actionList.Length; i++)
		{
			if(actionList[i] is OnHitAction)
			{
				(actionList[i] as OnHitAction).Action(this, col != null ? col.GetContact(0) : default(ContactPoint2D));
			}
			else
			{
				actionList[i].Action(this);	
			}	
		}
	}
	
	public void SetThisFlags(List<Flag> flags)
	{
		allData.RefreshCurrentDataFromFlags(flags);
		allPiercingData.RefreshCurrentDataFromFlags(flags);
	}

	public void ReactOnCol(Collision2D col)
	{
		if(CannotBeDestroyedDuring > 0 || pendingDestroy)
		{
			return;
		}
		if(allData.CurrentData.forbiddenTagMask && allData.CurrentData.forbiddenTags.ContainsCustom(col.collider.tag) ||
			allData.CurrentData.onlyNotUsedByEffectors && col.collider.usedByEffector)
		{
			ForceIgnoreCollided(col);
			return;
		}

		bool detectedCollision = false;			
		switch(allData.CurrentData.destroyOnHit)
		{
			case OnHitCollidersData.DestroyOnHitBehavior.None:
			default:
				CanPierce(col.collider);
				break;

			case OnHitCollidersData.DestroyOnHitBehavior.Ground:
				detectedCollision = IsGround(col.collider);
				if(detectedCollision == false)
				{
					detectedCollision = CanPierce(col.collider) == false;
				}
				
				if(detectedCollision)
				{
					PlayAction(allData.CurrentData.actionOnDestroyOnGround, col);
				}
			break;

			case OnHitCollidersData.DestroyOnHitBehavior.Enemies:
				detectedCollision = IsEnemy(col.collider);
				if(detectedCollision)
				{
					detectedCollision = CanPierce(col.collider) == false;
				}
				if(detectedCollision)
				{
					PlayAction(allData.CurrentData.actionOnDestroyOnEnemy, col);
				}
				break;

			case OnHitCollidersData.DestroyOnHitBehavior.Both:
			case OnHitCollidersData.DestroyOnHitBehavior.BothAndYourself:
				if(IsGround(col.collider) && !pendingDestroy)
				{
					detectedCollision = CanPierce(col.collider) == false;
					if(detectedCollision)
					{
						PlayAction(allData.CurrentData.actionOnDestroyOnGround, col);
					}
				}
				else if(IsEnemy(col.collider, allData.CurrentData.destroyOnHit == OnHitCollidersData.DestroyOnHitBehavior.BothAndYourself))
				{
					detectedCollision = CanPierce(col.collider) == false;
					if(detectedCollision)
					{
						PlayAction(allData.CurrentData.actionOnDestroyOnEnemy, col);
					}
				}
				else
				{
					//Force ignore
					ForceIgnoreCollided(col);

				}
				break;
			case OnHitCollidersData.DestroyOnHitBehavior.GroundAndYourself:
				bool isGround = IsGround(col.collider);
				bool isYourself = IsYourself(col.collider);
				if(isGround || isYourself)
				{
					detectedCollision = CanPierce(col.collider) == false;
					if(detectedCollision)
					{
						PlayAction(isGround ? allData.CurrentData.actionOnDestroyOnGround : allData.CurrentData.actionOnDestroyOnEnemy, col);
					}
				}
				break;
		}
		if(detectedCollision)
		{
			MagicUtility.RunAfterOneFixedFrame(DestroyObject); //A bit cheesy, but we just want end-of-collision to not trigger, so we can modify collider in callback before Fixed frame. And we don't have EndOfFrame
			pendingDestroy = true;
		}
	}

	private void ForceIgnoreCollided(Collision2D col)
	{
		//Play nice in this specific case and not be a nuisance with other objects that go through walls.
		//Allow it here only when neither collider is a wall
		if(col.otherCollider.gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer() &&
				col.collider.gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer())
		{
			Physics2D.IgnoreCollision(col.otherCollider, col.collider);
			ColliderAndTime info = ignoredColliderPool.GetNextAvailable();
			info.col = col.collider;
			info.time = allPiercingData != null && allPiercingData.CurrentData != null ? allPiercingData.CurrentData.reEnableCollisionAfter : -1;
			ignoredCollider.Add(info); //Re-enable possible collision
		}
		if(move)
		{
			move.SetAngularVelocity(0f); //Cancel rotation in case it's using it
		}
	}

	private bool CanPierce(Collider2D col)
	{
		if(allPiercingData.CurrentData == null)
		{
			return false;
		}
		bool pierced = false;
		switch(allPiercingData.CurrentData.toPierce)
		{
			case OnHitCollidersData.DestroyOnHitBehavior.None:
				return false;

			case OnHitCollidersData.DestroyOnHitBehavior.Ground:
				pierced = IsGround(col) && (allPiercingData.CurrentData.absolutePierce || remainingPierce != 0);
				break;

			case OnHitCollidersData.DestroyOnHitBehavior.Enemies:
				pierced = IsEnemy(col) && (allPiercingData.CurrentData.absolutePierce || remainingPierce != 0);
				break;

			case OnHitCollidersData.DestroyOnHitBehavior.Both:
			case OnHitCollidersData.DestroyOnHitBehavior.BothAndYourself:
				pierced = (IsGround(col) || IsEnemy(col, allData.CurrentData.destroyOnHit == OnHitCollidersData.DestroyOnHitBehavior.BothAndYourself)) &&
									(allPiercingData.CurrentData.absolutePierce || remainingPierce != 0);
				break;
			case OnHitCollidersData.DestroyOnHitBehavior.GroundAndYourself:
				pierced = (IsGround(col) || IsYourself(col)) && 
									(allPiercingData.CurrentData.absolutePierce || remainingPierce != 0);
				break;
		}

		if(pierced)
		{
			for(int i = 0; i < triggerListeners.Count; i++)
			{
				if(triggerListeners[i].myCol != null && col != null)
				{
					Physics2D.IgnoreCollision(triggerListeners[i].myCol, col);
				}
			}
			ColliderAndTime info = ignoredColliderPool.GetNextAvailable();
			info.col = col;
			info.time = allPiercingData.CurrentData.reEnableCollisionAfter;
			ignoredCollider.Add(info); //Re-enable possible collision
			remainingPierce--;
		}

		return pierced;
	}

	private bool IsEnemy(Collider2D col, bool includeYourself = false)
	{
		if(allData.CurrentData.skipGenericTagCheck == false)
		{
			for(int i = 0; i < SingletonScriptableObject<GameplayHandler>.Instance.ignoreDestroyProjectileTags.Length; i++)
			{
				if(col.gameObject.CompareTag(SingletonScriptableObject<GameplayHandler>.Instance.ignoreDestroyProjectileTags[i]))
				{
					return false;
				}
			}
		}
		if(col.gameObject.layer == LayerMask.NameToLayer("Receiver"))
		{
			if(includeYourself || ownerDamageReceiver == null || col.gameObject != ownerDamageReceiver.gameObject)
			{
				if(projectileBehavior && projectileBehavior.fightCollider)
				{
					DamageReceiver rec = col.GetComponentInParent<DamageReceiver>();
					if(rec && projectileBehavior.fightCollider.CurrentColType == rec.CurrentColliderType)
					{
						return false;
					}
				}
				return true;
			}
		}

		return false;
	}
	
	private bool IsYourself(Collider2D col)
	{
		return ownerDamageReceiver != null && col.gameObject == ownerDamageReceiver.gameObject;
	}
	
	private static bool IsGround(Collider2D col)
	{
		if(col.gameObject.layer == LayerMask.NameToLayer("Ground"))
		{
			return true;
		}
		return false;
	}

	
	public void SetSpawnerParent(MagicCustomController spawner)
	{
		if(spawnerDeathManager != null)
			spawnerDeathManager.OnDeath -= OnCasterDeath;
		spawnerDeathManager = null;
		spawner?.TryGetSpecificBehavior<SimpleDeathManager>(out spawnerDeathManager);

		stunHandler = null;
		spawner?.TryGetSpecificBehavior<StunHandler>(out stunHandler);

		if(spawnerDeathManager == null)
		{
			projectileBehavior.fightCollider?.CurrentFightComponent?.controller.TryGetSpecificBehavior<SimpleDeathManager>(out spawnerDeathManager);
		}
		RegisterOnCasterDeath();
		RegisterOnCasterStunned();
	}
	private void RegisterOnCasterDeath()
	{
		if(spawnerDeathManager != null)
			spawnerDeathManager.OnDeath += OnCasterDeath;
	}
	private void RegisterOnCasterStunned()
	{
		if(stunHandler != null)
			stunHandler.OnStuned += OnCasterStunned;
	}
	private void OnCasterDeath(DeathManager deathManager)
	{
		if(allData.CurrentData.destroyProjOnCasterDeath)
		{
			DestroyObject();
		}
	}
	private void OnCasterStunned(StunHandler stun)
	{
		if(allData.CurrentData.destroyProjOnCasterStunned)
		{
			DestroyObject();
		}
	}
}
public class ProjectileDestroyData : OnHitCollidersData
{
	[Tooltip("Disable projectile fight collider during waitBeforeEffectiveDestroy delay")]
	public bool disableFightColliderOnDestroyDelay = false;
	public bool useRandomTimeBeforeDestroy = false;
	
	[ShowIf("useRandomTimeBeforeDestroy")]
	public Vector2 randomTimeBeforeDestroy;

	public bool skipGenericTagCheck = false;
	public bool useRandomDestroyDistance = false;
	
	[ShowIf("useRandomDestroyDistance")]
	public Vector2 randomDestroyDistance;
	public bool destroyProjOnCasterDeath = false;
	public bool destroyProjOnCasterStunned = false;

	public float timeBeforeDestroy = -1;
	public float destroyDistance = -1;

	[Space]
	public GameAction[] actionOnDestroyFromTimeOrDistance;
}
