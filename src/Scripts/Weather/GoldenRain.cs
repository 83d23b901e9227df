/*
 * Curse weather that runs the base curse handling first, then shows the poo particle for its
 * player's seat until stop.
 */
using PELVABEX;
using WEATHER;
using System.Collections;
using UnityEngine;

namespace WEATHER
{
	public sealed class GoldenRain : CurseWeather
	{
		public GoldenRain():base()
		{

		}

		public override void stop(ArrayList context)
		{
			removeParticle ("CursePooWeather", context);
		}

		public override void execute(ArrayList context)
		{

			base.execute (context);

			playTheParticle ("CursePooWeather", new Vector3 (13.0f, 297.0f, 0.0f), player.seatID);
		}
	}
}
