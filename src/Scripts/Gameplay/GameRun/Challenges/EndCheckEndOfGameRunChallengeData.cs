/*
 * Subclasses compute the score that EndCheck copies into totalValue at run end.
 */
using UnityEngine;

namespace Magic.Gameplay.GameRun.Challenges
{
    public abstract class EndCheckEndOfGameRunChallengeData : EndOfGameRunChallengeData
    {
        public abstract int GetPoints();
    }
}
