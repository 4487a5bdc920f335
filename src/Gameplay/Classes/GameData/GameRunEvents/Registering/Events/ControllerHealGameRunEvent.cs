/*
 * Carries the data of a controller heal: the heal amount and percentage, on top of the controller,
 * giver and source fields held by its base.
 */
using System.Collections.Generic;

namespace Magic.Gameplay.GameRunEvents
{
	public class ControllerHealGameRunEvent : ControllerRelatedGameRunEvent
	{
		public float healValue;
		public float healPercentage;

		/// <summary>
		/// The base constructor takes the giver pair before the controller pair, the reverse of
		/// this constructor's parameter order.
		/// </summary>
		public ControllerHealGameRunEvent(int value, string controllerType, List<string> controllerTags, float healValue, float healPercentage, string giverType, List<string> giverTags, object source) : base(value, giverType, giverTags, controllerType, controllerTags, source)
		{
			this.healPercentage = healPercentage;
			this.healValue = healValue;
		}
	}
}
