/*
 * Curse weather showing the lightning particle at the canvas origin; no seat is passed, so the
 * edge nodes keep their prefab positions.
 */
using PELVABEX;
using WEATHER;
using System.Collections;
using UnityEngine;

namespace WEATHER
{
	//闪电之灾
	public sealed class ThunderbaltDisaster : CurseWeather
	{
		public ThunderbaltDisaster():base()
		{

		}

		public override void stop(ArrayList context)
		{
			removeParticle ("CurseLighteningWeather", context);
		}

		public override void execute(ArrayList context)
		{
			playTheParticle("CurseLighteningWeather",Vector3.zero);
		}
	}
}
