/*
 * Makes a projectile jump from target to target. InitProjectile resets the damage, rebound count,
 * position and visited list, then starts a coroutine. The coroutine reads what collidingEnumerator
 * detects, hits the nearest object not yet hit, and moves the enumerator there. It repeats either
 * on the next frame or after waitTime. The chain ends when nothing is detected, the rebound cap is
 * reached, or every detected object was already hit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChainProjectileBehavior : ProjectileBehavior
{
    /// <summary>
    /// Detector that is moved onto each hit target to find the next candidates.
    /// </summary>
    public CollidingEnumerator collidingEnumerator;

    [System.Serializable]
    public class ChainProjectileDataCouple : FlagDataCouple<ChainProjectileBehaviorData>
    {
    }

    [System.Serializable]
    public class ChainProjectileFlagToData : FlagToDataList<ChainProjectileBehaviorData, ChainProjectileBehavior.ChainProjectileDataCouple>
    {
    }

    public ChainProjectileFlagToData allData = new ChainProjectileFlagToData();
    
    /// <summary>
    /// Chain state, reset by each InitProjectile; currentPos is the point that distances are
    /// measured from.
    /// </summary>
    private float currentDamage;
    private Vector3 currentPos;
    private int currentNbRebound;
    
    private List<GameObject> listColliding;
    /// <summary>
    /// Objects already hit in this chain; GetBestIndex skips them, so no target is hit twice.
    /// </summary>
    private List<GameObject> allCollidedObjects = new List<GameObject>();
    
    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk, Flag weaponUsed)
    {
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);
        currentDamage = dmg;
        currentNbRebound = 0;
        currentPos = controller.transform.position;
        
        listColliding?.Clear();
        allCollidedObjects.Clear();
        
        StartCoroutine(ChainCoroutine());
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }

    private IEnumerator ChainCoroutine()
    {
        //Wait for one frame for the enumerator to detect closest objects
        yield return null;
        
        listColliding = collidingEnumerator.GetCollidersPositions();
        int bestIndex = GetBestIndex(listColliding);

        while (CanContinue(bestIndex))
        {
            DamageReceiver dmgReceived = listColliding[bestIndex].GetComponentInChildren<DamageReceiver>();
            
            if (dmgReceived != null)
            {
                // Every jump applies the same damage that was given at init.
                dmgReceived.OnTouch(fightCollider, currentDamage, default(ContactPoint2D), null, fightCollider.allData.CurrentData, false, false, false);
                allData.CurrentData.actionOnHit.Execute(dmgReceived, null);
            }
            else
                Debug.LogError("Health manager is null : " + listColliding[bestIndex]);

            allCollidedObjects.Add(listColliding[bestIndex]);
            
            currentPos = listColliding[bestIndex].transform.position;
            
            // Restarts the detector at the new position before the next read of its colliders.
            collidingEnumerator.transform.position = currentPos;
            collidingEnumerator.gameObject.SetActive(false);
            collidingEnumerator.gameObject.SetActive(true);

            currentNbRebound++;
            
            // InstantChain waits one frame per jump and WaitChain waits waitTime seconds; any
            // other value loops again without waiting.
            switch (allData.CurrentData.type)
            {
                case ChainProjectileBehaviorData.ChainProjectileType.InstantChain:
                {
                    yield return null;
                    break;
                }
                case ChainProjectileBehaviorData.ChainProjectileType.WaitChain:
                {
                    yield return new WaitForSeconds(allData.CurrentData.waitTime);
                    break;
                }
            }

            listColliding = collidingEnumerator.GetCollidersPositions();
            bestIndex = GetBestIndex(listColliding);
        }
        
        Debug.Log("End of chain : " + currentNbRebound);
    }

    /// <summary>
    /// Returns the index of the nearest not-yet-hit object by squared distance, or -1 if there is
    /// none. For example, with currentPos at (0,0), a candidate at (3,0) already hit and one at
    /// (1,2), the first is skipped and (1,2) wins with 5.
    /// </summary>
    private int GetBestIndex(List<GameObject> listColliding)
    {
        int best = -1;
        float bestValue = float.PositiveInfinity;

        for (int i = 0; i < listColliding.Count; i++)
        {
            if (allCollidedObjects.Contains(listColliding[i]))
            {
                continue;
            }
            
            float d = Mathf.Abs((listColliding[i].transform.position - currentPos).sqrMagnitude);

            if (d < bestValue)
            {
                bestValue = d;
                best = i;
            }
        }

        return best;
    }
    /// <summary>
    /// The chain stops on an empty list, when currentNbRebound reaches maxNbRebound (a cap of 0
    /// stops before the first hit), or when there is no unvisited candidate.
    /// </summary>
    private bool CanContinue(int bestIndex)
    {
        if (listColliding.Count == 0)
        {
            return false;
        }
        else if (currentNbRebound >= allData.CurrentData.maxNbRebound)
        {
            return false;
        }
        else if (bestIndex < 0)
        {
            return false;
        }
        
        return true;
    }

}
