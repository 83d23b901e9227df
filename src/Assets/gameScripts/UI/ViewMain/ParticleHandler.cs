/*
 * On each particle collision, plays a one-shot sprite animation at every contact point, with the
 * animation chosen by type. The collision list is created in Start and reused, then cleared after
 * every collision.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleHandler : MonoBehaviour
{
	public enum TYPE {HAIL, POO, FIRE, RAIN};

	public TYPE type = TYPE.HAIL;

	ParticleSystem ps;
	List<ParticleCollisionEvent> collisionEvents;
	
	void Start()
	{
		ps = GetComponent<ParticleSystem>();
		collisionEvents = new List<ParticleCollisionEvent>();
	}
	
	/// <summary>
	/// HAIL uses the default name and folder. RAIN also switches to the Rain folder.
	/// </summary>
	void OnParticleCollision(GameObject other)
	{
		string path = "Animations/CurseWeather/";
		string name = "bky_bingkuai";
		if (type == TYPE.POO) {
			name = "hjy_bianbianzakai";
		} else if (type == TYPE.FIRE) {
			name = "lhy_huodan";
		} else if (type == TYPE.RAIN) {
			name = "xy_shuidi";
			path = "Animations/Rain/";
		}
		// Fills the reused list and returns how many contacts this collision produced; one
		// animation is spawned per contact.
		int eventCount = ps.GetCollisionEvents(other, collisionEvents);
		for (int i = 0; i < eventCount; ++i) {
			SpriteAnimation anim = SpriteAnimation.create(name, path, 1f / 24f);
			anim.setParent (this.gameObject.transform);
			anim.position = collisionEvents[i].intersection;
			anim.finishedToRemoved = true;
			anim.play();
		}
		collisionEvents.Clear ();
	}
}
