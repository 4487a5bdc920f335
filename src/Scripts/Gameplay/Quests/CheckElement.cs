/*
 * Defines quest conditions: an abstract element with one boolean test, two comparers that test a
 * float or int amount against a wanted count, and two concrete checks. CollectibleCheck reads a
 * collectible count from PlayerData, and PlayerHealthCheck reads the first spawned player's
 * health. Each passes its number to a FloatValueCheck, which decides the result.
 */
using System;

namespace Magic.Gameplay.Quests
{
    [System.Serializable]
    public abstract class CheckElement
    {
        public abstract bool IsFullfilled();
    }

    [Serializable]
    public class FloatValueCheck
    {
        [Serializable]
        public enum ECheckType { EQUALS,SUPERIOR,INFERIOR}
        public ECheckType checkType;
        public float wantedCount = 1;

        public bool IsFullfilled(float amount)
        {
            switch (checkType)
            {
                case ECheckType.EQUALS:
                    // Exact float equality: with wantedCount 1, an amount of 1.0 passes but 0.999
                    // fails.
                    return amount == wantedCount;
                case ECheckType.INFERIOR:
                    // Both INFERIOR and SUPERIOR are strict, so an amount equal to wantedCount
                    // fails both.
                    return amount < wantedCount;
                case ECheckType.SUPERIOR:
                    return amount > wantedCount;
                default:
                    return false;
            }
        }
    }
    [Serializable]
    public class IntValueCheck
    {
        [Serializable]
        public enum ECheckType { EQUALS, SUPERIOR, INFERIOR }
        public ECheckType checkType;
        public int wantedCount = 1;

        public bool IsFullfilled(int amount)
        {
            switch (checkType)
            {
                case ECheckType.EQUALS:
                    return amount == wantedCount;
                case ECheckType.INFERIOR:
                    return amount < wantedCount;
                case ECheckType.SUPERIOR:
                    return amount > wantedCount;
                default:
                    return false;
            }
        }
    }

    [Serializable]
    public class CollectibleCheck : CheckElement
    {
        [Collectible]
        public int collectibleType;
        public FloatValueCheck collectibleCountCheck = new FloatValueCheck();

        public override bool IsFullfilled()
        {
            // The collectible type is passed along with a fixed first argument of 0.
            return collectibleCountCheck.IsFullfilled(PlayerData.instance.GetCollectibleCount(0, collectibleType));
        }
    }

    [Serializable]
    public class PlayerHealthCheck : CheckElement
    {
        public bool checkPercentage = true;
        public FloatValueCheck lifeValueCheck = new FloatValueCheck();
        public override bool IsFullfilled()
        {
            var firstP = PlayerSpawner.GetFirstPlayer();
            GenericControllerHealthManager hm=null;
            // If no first player exists, the null-conditional call is skipped and hm stays null,
            // so that case reaches the error log below.
            firstP?.controller.TryGetSpecificBehavior(out hm);
            if(hm != null)
            {
                // With checkPercentage set, wantedCount must be on the LifeRatio scale rather than
                // in life points.
                float valueToTest = checkPercentage ? hm.LifeRatio : hm.CurrentLife;
                return lifeValueCheck.IsFullfilled(valueToTest);
            }
            Magic.Helpers.MagicDebug.DebugLogError("No player with health manager avaiable.");
            return false;
        }
    }
}
