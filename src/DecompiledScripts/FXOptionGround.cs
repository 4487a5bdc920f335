/*
 * Deactivates the owning FX once it is active but has no movement controller.
 */
using System;

[Serializable]
public class FXOptionGround : CharacterFXOption
{
	public override void Update()
	{
		if (FX.isActive && FX.ctrMove == null)
		{
			FX.Deactivate();
		}
	}
}
