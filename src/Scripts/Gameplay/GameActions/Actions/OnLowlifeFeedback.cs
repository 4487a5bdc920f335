/*
 * Makes a controller's renderer flash by repeatedly adding a gradient colour to its material's
 * base colour, for as long as the updatable action runs. GetParam captures the material and its
 * original colour into a per-run Data object. The per-frame callback advances through the gradient
 * and loops every duration seconds. The end callback restores the original RGB, and both keep the
 * material's current alpha.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Magic.Packages.MagicVisual.Runtime.Visual.Animation;
using Magic.Packages.MagicVisual.VisualObject;

public class OnLowlifeFeedback : UpdatableGameAction
{
	private class Data
	{
		public float normalizedTime;

		public Material material;
		public Color baseColor;
		public int colorPropertyIndex;
	}

	public float duration = 0.2f;
	[GradientUsage(true)]
	public Gradient gradient = new Gradient();

	public string colorProperty;

	/// <summary>
	/// Stored on the action instance, not per run, and set from duration each time GetParam is
	/// called.
	/// </summary>
	private float normalizer;

	/// <summary>
	/// Index into the controller's final renderer list, so that list needs at least two entries.
	/// </summary>
	private const int rendererID = 1;

	public override object GetParam(MonoBehaviour actionCaller)
	{
		normalizer = 1 / duration;

		ControllerAnimation anim = null;

		((MagicBehavior)actionCaller).controller.TryGetSpecificBehavior(out anim);

		// Assumes the controller has a ControllerAnimation; only a null renderer list is handled.
		List<Renderer> rdr = anim.GetFinalRenderers();

		if (rdr == null)
			return null;

		int colorPropertyIndex = Shader.PropertyToID(colorProperty);
		Material mat = rdr[rendererID].material;
		Color baseColor = mat.GetColor(colorPropertyIndex);

		return new Data() { normalizedTime = 0, material = mat, baseColor = baseColor, colorPropertyIndex = colorPropertyIndex };
	}

	public override bool EveryFrame()
	{
		return true;
	}

	public override void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
	{
		base.PerformActionEveryFrame(param, remainingTime, totalTime);

		Play((Data)param, remainingTime, totalTime);
	}

	private void Play(Data data, float remainingTime, float totalTime)
	{
		// The gradient is added to the base colour, not blended with it, so a black gradient key
		// leaves the original colour.
		Color blinkColor = data.baseColor + gradient.Evaluate(data.normalizedTime);
		Color colorToSet = new Color(blinkColor.r, blinkColor.g, blinkColor.b, data.material.GetColor(data.colorPropertyIndex).a);
		data.material.SetColor(data.colorPropertyIndex, colorToSet);

		// Example: duration 0.2 gives normalizer 5; at 60 fps each frame advances about 0.083, so
		// the cycle wraps about every 12 frames.
		data.normalizedTime = (data.normalizedTime + Time.deltaTime * normalizer) % 1;
	}

	public override void PerformActionAtEnd(object param, float totalTime)
	{
		base.PerformActionAtEnd(param, totalTime);

		Stop((Data)param);
	}

	private static void Stop(Data data)
	{
		Color colorToSet = new Color(data.baseColor.r, data.baseColor.g, data.baseColor.b, data.material.GetColor(data.colorPropertyIndex).a);
		data.material.SetColor(data.colorPropertyIndex, colorToSet);
	}
}
