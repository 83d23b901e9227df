/*
 * Haze weather: execute shows the weather tip, loads a haze particle object named Haze onto the
 * battle canvas and moves on to the next effect. stop finds that object by name, stops it and
 * destroys it.
 */
using PELVABEX;
using WEATHER;
using System.Collections;
using UnityEngine;

namespace WEATHER
{
	//灰霾
	public sealed class Haze : Weather
	{
		public Haze():base()
		{

		}

		public override void stop(ArrayList context)
		{
			BattleSceneController sc = getBattleSceneController();
			GameObject haze = sc.canvas.transform.FindChild ("Haze").gameObject;
			haze.GetComponent<ParticleSystem>().Stop();
			MonoBehaviour.Destroy(haze);
		}

		public override void execute(ArrayList context)
		{
			updateNormalWeatherTip("灰霾");
			BattleSceneController sc = getBattleSceneController();

			GameObject haze = Tools.loadPrefab("Animations/Haze/Haze", "Haze",sc.canvas.transform);
			haze.transform.localPosition = new Vector3 (502.0f, 426, 0.0f);
			Renderer render = haze.GetComponent<ParticleSystem> ().GetComponent<Renderer> ();
			if(null != render)
			{
				render.sortingLayerName = AppConfig.SORT_LAYER_UI;
				// Sorting order 1 draws under the curse particles, which use 3.
				render.sortingOrder = 1;
			}

			nextEffect();
		}
	}
}
