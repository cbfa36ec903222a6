using UnityEngine;

namespace Evvivio.Samples.TopDown
{
	/// <summary>
	/// Simple class for fading a trail behind an object
	/// </summary>
	public class TrailFader : Fader
	{
		// -- Public --
		public LineRenderer LineRenderer;



		/// <summary>
		/// Called per frame while updating
		/// </summary>
		protected override void HandleFade(float progress)
		{
			// LineRenderer colours are structs, so each one is copied, its alpha is changed, and
			// it is assigned back.
			Color start = LineRenderer.startColor;
			Color end   = LineRenderer.endColor;

			// Both ends get the same alpha, so the trail fades evenly and keeps its RGB.
			start.a = progress;
			end.a   = progress;

			LineRenderer.startColor = start;
			LineRenderer.endColor   = end;
		}

	}

}
