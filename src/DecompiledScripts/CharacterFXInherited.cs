/*
 * Fades sprite renderers with movement speed: each Update scales every renderer's stored alpha by
 * speedScale, and deactivation restores full stored alpha.
 */
using System;
using UnityEngine;

[Serializable]
public class FXOptionAlphaChangeFromSpeed : FXOptionDependOnSpeed
{
	private SpriteRenderer[] renderers;

	private float[] alphas;

	public override void OnActivation(ControllerMovement move)
	{
	}

	public override void OnDeactivation()
	{
		base.OnDeactivation();
		SetAlpha(1f);
	}

	public override void Update()
	{
		base.Update();
		SetAlpha(base.speedScale);
	}

	private void SetAlpha(float t)
	{
		for (int i = 0; i < renderers.Length; i++)
		{
			Color color = renderers[i].color;
			// With a stored alpha of 0.8 and t = 0.5, the alpha becomes 0.4.
			color.a = Mathf.Lerp(0f, alphas[i], t);
			renderers[i].color = color;
		}
	}
}
