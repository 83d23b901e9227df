/*
 * A battle status effect whose icon name comes from a static table keyed by TYPE, filled once,
 * with an optional time interval.
 */
using UnityEngine;
using System.Collections.Generic;

//Burning,Blind,Drying,More will come
public class Status {
	public enum TYPE{
		BLIND = 1,
		HUMIDITY = 2,
		DRY = 3,
		BURNING = 4,
	};
	public string icon;
	public string name;
	public TYPE type;
	public float timeInterval;
	static Dictionary<TYPE, string> iconMapping;
	static Status(){
		iconMapping = new Dictionary<TYPE, string>();
		iconMapping.Add(TYPE.BLIND,"zd_zhiman");
		iconMapping.Add(TYPE.HUMIDITY,"zd_chaoshi");
		iconMapping.Add(TYPE.DRY,"zd_baoza");
		iconMapping.Add(TYPE.BURNING,"zd_ranshao");
	}
	public Status(TYPE type){
		this.type = type;
		// Indexing the dictionary throws KeyNotFoundException for any TYPE value outside the four
		// mapped ones, such as a cast (TYPE)0.
		this.icon = iconMapping[type];
	}
	public Status(TYPE type,float timeDelta):this(type){
		this.timeInterval = timeDelta;
	}
}
