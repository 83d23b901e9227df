/*
 * Curse weather showing the hail particle with its edge nodes left where the prefab puts them;
 * stop removes it by seat.
 */
using PELVABEX;
using WEATHER;
using System.Collections;
using UnityEngine;

namespace WEATHER
{
	public sealed class HailRain : CurseWeather
	{
		public HailRain():base()
		{

		}

		public override void stop(ArrayList context)
		{
			removeParticle ("CurseHailWeather", context);
		}

		public override void execute(ArrayList context)
		{
			playTheParticle ("CurseHailWeather", new Vector3 (13.0f, 297.0f, 0.0f), player.seatID, true);
		}
	}
}
