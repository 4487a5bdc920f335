/*
 * Creates the game-run event for a controller being healed. Receiver, giver, value, flag and
 * source come from the inherited parameter-filling step run on the action caller. The two
 * overridden hooks read the last heal amount and the last heal giver from a health manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
	public class ControllerHealGameRunEventCreator : HealthRelatedGameRunEventCreator
	{
        public override GameRunEvent CreateGameRunEvent(int eventValue, MonoBehaviour actionCaller, MonoBehaviour giver)
		{

			int value = 0;
			float healPercentage = 0;
			string receiverType = null;
			string giverType = null;
			List<string> receiverTags = null;
			List<string> giverTags = null;

			Flag controllerFlag = null;
			object source = null;

			
			// The giver argument is not passed here, so giver type and tags come only from what
			// FillParams derives from actionCaller.
			FillParams(ref receiverType, ref receiverTags, ref giverType, ref giverTags, ref value, ref controllerFlag, ref source, actionCaller);

			// The same value fills both the base value and healValue, so the two are equal on the
			// created event, and healPercentage keeps its initial 0.
			return new ControllerHealGameRunEvent(value, receiverType, receiverTags, value, healPercentage, giverType, giverTags, source);
		}

        protected override int GetWantedValue(ClassicHealthManager healthManager)
        {
			// The cast to int drops any fractional part, so a last heal of 12.7 reports 12.
			return (int)healthManager.LastHealGiven;
        }

		protected override object GetWantedSource(ClassicHealthManager healthManager)
		{
			return healthManager.LastHealGiver;
		}
	}
}
