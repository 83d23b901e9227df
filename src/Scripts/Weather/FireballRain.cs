/*
 * Curse weather showing the fire particle for its player's seat; execute plays only the particle
 * and skips the base curse handling.
 */
using PELVABEX;
using WEATHER;
using System.Collections;
using UnityEngine;

namespace WEATHER
{
	public sealed class FireballRain : CurseWeather
	{
		public FireballRain():base()
		{

		}

		public override void stop(ArrayList context)
		{
			removeParticle ("CurseFireWeather", context);
		}

		public override void execute(ArrayList context)
		{
			playTheParticle ("CurseFireWeather", new Vector3 (13.0f, 297.0f, 0.0f), player.seatID);
		}
	}
}
