/*
 * Base for the curse weathers. execute reads context[0] as the cause: for BY_BUSTPOINT, indices 2
 * to 8 carry position, treasure box name, lifetimes, bust point and score; otherwise index 3 is
 * the duration and 4 the score. It then schedules stop and moves to the next effect. The particle
 * helpers name each object by particle plus seat ID, so removeParticle finds what playTheParticle
 * made.
 */
using PELVABEX;
using WEATHER;
using System.Collections;
using UnityEngine;

namespace WEATHER
{
	public class CurseWeather : Weather
	{
		public CurseWeather():base()
		{
			
		}

		public override void execute(ArrayList context)
		{
			CAUSE cause=(CAUSE)(context[0].toInt());
			BattleSceneController sc = getBattleSceneController();
			float duration = 0;
			if (cause == CAUSE.BY_BUSTPOINT)
			{
				//param 2 rule --> position
				int position = player.seatID * 10 + context [2].toInt();
				Explorer explorer = player.getExplorerByPosition (position);

				//param 3 name explorer name
				//param 4 left lifetime  explorer left life time
				//param 5 lifetime


				if (null != explorer) {
					// Lifetimes arrive in milliseconds; an existing box gets them in seconds, and
					// a new one gets the raw value.
					float left_life_time = context [4].toFloat ();
					if (explorer.hasTreasureBox ()) {
						//exist
						sc.treasureBoxOfExplorer (explorer).GetComponent<TreasureBox> ().updateLeftTime (left_life_time / 1000.0f);
					} else {
						//new
						explorer.didGetTheTreasureBox(context[3] as string,left_life_time);
						sc.createTreasureBox (explorer);
					}
				}
            
				//update robot bust
				sc.updateBustPoint(context[7].toInt(),player.seatID,0,context[6].toInt());

				sc.updateScore(context[8].toInt(), player.isActor());

				duration = context [5].toFloat();

			} else
			{
                duration = context [3].toFloat () ;
                
                sc.updateScore(context[4].toInt(), player.isActor());

			}

			// A positive duration, in milliseconds, schedules stop for this player: 5000 runs it
			// after 5 seconds.
			if (duration >0)
			{
				//start timer
				new Timer(duration/1000.0f,delegate()
				          {
					stop(new ArrayList(){player});
				}).start();
			}
			nextEffect();
		}

		protected void removeParticle(string particle, ArrayList context)
		{
            
			int seatId = -1;
			// The target comes from context[0] when it is a Player, otherwise this weather's
			// player; with neither, there is nothing to remove.
			Player target =  (context[0] as Player);
			if(null == target)
				target = player;
           
			if (null != target)
				seatId = target.seatID;
			if (seatId == -1)
				return;

			BattleSceneController sc = getBattleSceneController();

			Transform particleRoot = sc.canvas.transform.FindChild (particle + seatId);
			if (null != particleRoot)
			{
				Transform particleNode = particleRoot.FindChild ("Particle System");
				if (null != particleNode) {
					particleNode.gameObject.GetComponent<ParticleSystem> ().Stop ();
				}
				MonoBehaviour.Destroy (particleRoot.gameObject);
			}
		}

		protected void playTheParticle(string particle,Vector3 localPosition, int seatId = -1, bool ignoreResetOffset = false)
		{
		
			BattleSceneController sc = getBattleSceneController();

			// The object is named with this weather's own seat; the seatId argument only picks the
			// edge offsets.
			GameObject particleRoot = Tools.loadPrefab("Prefabs/" + particle, particle + player.seatID,sc.canvas.transform);
			particleRoot.transform.localPosition = localPosition;
			GameObject particleNode = particleRoot.transform.FindChild("Particle System").gameObject;
		
			Renderer render = particleNode.GetComponent<ParticleSystem> ().GetComponent<Renderer> ();
			if(null != render)
			{
				render.sortingLayerName = AppConfig.SORT_LAYER_UI;
				render.sortingOrder = 3;
			}

			// The edge nodes sit lower when the seat is the local actor's than when it belongs to
			// an opponent.
			if (seatId != -1 && !ignoreResetOffset)
			{
				if (Director.Instance.Center.actor.seatID == seatId)
				{
					particleRoot.transform.FindChild("edge").localPosition = new Vector3 (-6.0f, -419.0f, 0.0f);
					particleRoot.transform.FindChild("edge_1").localPosition = new Vector3 (79.4f, -543.0f, 0.0f);
				}
				else
				{
					particleRoot.transform.FindChild("edge").localPosition = new Vector3 (-6.0f, -63.0f, 0.0f);
					particleRoot.transform.FindChild("edge_1").localPosition = new Vector3 (79.4f, -61.0f, 0.0f);
				}
			}
		}
	}
}
