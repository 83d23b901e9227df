/*
 * Scrolls tip text across this panel from right to left. Tips enter a queue through addTip or
 * addTips, and also once a minute as a random tip read from the Tip table at start. Update
 * dequeues one tip whenever a random 1 to 3 second countdown runs out and spawns a Text node with
 * random size, speed and colour. Each node moves from just past the right edge to just past the
 * left edge, then destroys itself and its font.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using PELVABEX;

public class BarragePanel : MonoBehaviour {
    
	/// <summary>
	/// tips队列
	/// </summary>
	private Queue<string> _tipsQueue;
	/// <summary>
	/// The queue is created on first use, so addTip works even if it is called before Awake.
	/// </summary>
	private Queue<string> tipsQueue{
		get{
			if(_tipsQueue == null){
				_tipsQueue = new Queue<string>();
			}
			return _tipsQueue;
		}
	}

	public RangeAttribute fontSize;
	public RangeAttribute speed;
	public RangeAttribute timeInterval;
	public List<string> hexColors;

	private List<string> sysytemTips;
	private float nextTimeInterval;

	void Awake()
	{
		// These values are set in Awake and replace anything assigned in the Inspector.
		fontSize = new RangeAttribute(24, 30);
		speed = new RangeAttribute(50, 100);
		timeInterval = new RangeAttribute(1f, 3f);
		hexColors = new List<string> {
			"#FFFFFF",
			"#4169E1",
			"#1E90FF",
			"#5F9EA0",
			"#00CED1",
		};
		nextTimeInterval = 0f;
		sysytemTips = new List<string> ();
	}

	// Use this for initialization
	void Start () {
		loadSystemTips ();
	}

	private void loadSystemTips()
	{
		var sql = string.Format ("select description from Tip");
		// Each result the callback receives adds its description to the pool of system tips. Empty
		// results are skipped.
		Director.Instance.Center.databaseSearch (sql, (result)=>{
			if(result.Count <= 0){
				return;
			}
			if(result.ContainsKey("description")){
				sysytemTips.Add (result["description"].ToString());
			}
		});
		// Starts at once and repeats every 60 seconds. Nothing is queued until the pool has
		// entries.
		InvokeRepeating ("addSystemTipToQueue", 0f, 60f);
	}

	private void addSystemTipToQueue()
	{
		if (sysytemTips.Count <= 0) {
			return;
		}

		int index = Tools.random (0, sysytemTips.Count);
		tipsQueue.Enqueue (sysytemTips [index]);
	}
	
	// Update is called once per frame
	void Update () {

		// While the queue is empty the countdown is held at zero, so the next tip added appears on
		// the following frame.
		if (tipsQueue.Count <= 0) {
			nextTimeInterval = 0f;
		} else {

			nextTimeInterval -= Time.deltaTime;
			if (nextTimeInterval > 0f) {
				return;
			}

			//2,添加一个tips
			nextTimeInterval = random (timeInterval.min, timeInterval.max);
			// These locals shadow the fields, which is why the right-hand sides use this.fontSize
			// and this.speed.
			float fontSize = random (this.fontSize.min, this.fontSize.max);
			float speed = random (this.speed.min, this.speed.max);
			string hexColor = hexColors [Tools.random (0, hexColors.Count)];
			string content = tipsQueue.Dequeue ();
			//生成一个文本节点
			GameObject tipNode = new GameObject ("tip");
			var tipTextNode = tipNode.AddComponent<Text> ();
			tipTextNode.text = content;
			tipTextNode.fontSize = (int)fontSize;
			tipTextNode.font = Font.CreateDynamicFontFromOSFont (AppConfig.DEFALUT_FONT, (int)fontSize);
			tipTextNode.color = Extension.toColor(hexColor);
			// Width allows one font size plus one per character, so 10 characters at size 24 give
			// a 250 by 27 node.
			Vector2 nodeSize = new Vector2 (content.Length * (fontSize + 1), fontSize + 3);
			tipNode.GetComponent<RectTransform> ().sizeDelta = nodeSize;
			//添加到滚动条中
			tipNode.transform.SetParent(this.transform);
			tipNode.transform.localScale = Vector3.one;
			//获取滚动条大小
			Vector2 scrollSize = gameObject.GetComponent<RectTransform>().sizeDelta;
			//实现步骤如下:
			//1, 随机 Y 坐标
			float randomY = random(-1f * scrollSize.y * 0.5f, scrollSize.y * 0.5f);
			//2, 随机指定开始点(默认是此滚动条的右侧)
			float randomX = scrollSize.x * 0.5f + nodeSize.x * 0.5f;
			// Starting half a node width beyond the right edge keeps the tip out of view until it
			// scrolls in.
			tipNode.transform.localPosition = new Vector3(randomX, randomY, 0);
			//3, 一个move事件
			float toX = -1f * scrollSize.x * 0.5f - nodeSize.x * 0.5f;
			// Duration is node width divided by speed, for example 250 / 50 = 5 seconds.
			Move tipMove = new Move(nodeSize.x / speed , new Vector3(toX, randomY, 0), true);
			//4, 完成后将自己移除
			CallFunc func = new CallFunc(()=>{
				//移除
				Destroy(tipTextNode.font);
				// The font was created for this node alone, so it is destroyed along with the
				// node.
				Destroy(tipNode);
			});
			//5, action 运行
			tipNode.runAction(new Sequence(tipMove, func));
		}

	}
	
	/// <summary>
	/// Random the specified min and max.
	/// </summary>
	/// <param name="min">Minimal.</param>
	/// <param name="max">Max.</param>
	private float random(float min, float max)
	{
		// Scales both bounds to integers using the longest decimal part in their string forms,
		// picks a random integer, then scales back. For random(0.5, 2.25), decimals becomes 1 and
		// then 2, min becomes 50 and max 225, and the result is Tools.random(50, 225) / 100.
		float decimals = 0f;
		string[] parts = min.ToString ().Split ("." .ToCharArray ());
		if(parts.Length > 1){
			decimals = parts[1].Length;
			min *= Mathf.Pow (10f, decimals);
		}
		parts = max.ToString ().Split ("." .ToCharArray ());
		if(parts.Length > 1 && parts[1].Length > decimals){
			min *= Mathf.Pow (10f, parts[1].Length - decimals);
			decimals = parts[1].Length;
		}
		max *= Mathf.Pow (10f, decimals);
		return Tools.random ((int)min, (int)max) / Mathf.Pow (10f, decimals);
	}

	public void addTip(string tip)
	{
		// Null tips are dropped, but empty strings are still queued.
		if (tip == null) {
			return;
		}
		tipsQueue.Enqueue (tip);
	}

	public void addTips(List<string> tips)
	{
		foreach (string tip in tips) {
			addTip(tip);
		}
	}

}
