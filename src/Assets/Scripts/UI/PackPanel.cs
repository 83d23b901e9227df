/*
 * A pack offer panel made by create, which sets info before Start so that reset can fill in the
 * title, description, price and reward icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackPanel : MonoBehaviour 
{
	public PackInfo info = null;

	public static PackPanel create(PackInfo info, Transform parentNode)
	{
		GameObject package = Tools.createPrefab("NewUI/PackPanel", "PackPanel", parentNode);
		PackPanel panel = package.GetComponent<PackPanel>();
		panel.info = info;
		
		return panel;
	}

	void Start()
	{
		reset();
	}

	public void setBuyEnable(bool enable)
	{
		transform.FindChild("Button").GetComponent<Button>().interactable = enable;
	}
	public void listenToBuyAction(IDelegate.callback_0 callback)
	{
		if (null == info || null == callback) {
			return;
		}

		Button btn = transform.FindChild("Button").GetComponent<Button>();
		// A pack with no rewards leaves the button disabled and adds no listener.
		btn.interactable = info.rewards.Count > 0;
		if (btn.interactable) {
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(()=>{
				// The button disables itself before the callback, so a second click cannot fire it
				// again until setBuyEnable turns it back on.
				btn.interactable = false;
				callback();
			});
		}
	}

	void reset()
	{
		if (null == info) {
			return;
		}

		transform.FindChild("title").GetComponent<Text>().text = info.title;
		transform.FindChild("description").GetComponent<Text>().text = info.description;
		Button btn = transform.FindChild("Button").GetComponent<Button>();
		Image icon = btn.transform.FindChild("icon").GetComponent<Image>();
		icon.sprite = Resources.Load(Goods.iconByType(info.currencyType), typeof(Sprite)) as Sprite;
		icon.SetNativeSize();
		btn.transform.FindChild("Text").GetComponent<Text>().text = info.price.ToString();
		btn.interactable = info.rewards.Count > 0;

		Transform contents = transform.FindChild("contents");
		showAddIcons(contents);

		// Reward children are looked up by lowercased enum name and placed at these x slots in key
		// order; missing children are skipped without using a slot.
		float[] positionsX = {-143.0f, -8.0f, 122.0f};
		int index = 0;
		foreach (Actor.MONEY item in info.rewards.Keys) {
			Transform child = contents.FindChild(item.ToString().ToLower());

			if (null == child) {
				continue;
			}

			child.gameObject.SetActive(true);
			child.localPosition = new Vector3(positionsX[index], 0.0f, 0.0f);
			// SANITY rewards show no amount text.
			if (item != Actor.MONEY.SANITY) {
				child.GetComponentInChildren<Text>().text = info.rewards[item].ToString();
			}
			++index;
		}
	}

	/// <summary>
	/// With three or more rewards every add sign stays; with two add_2 is hidden; with zero or one
	/// both add_1 and add_2 are hidden.
	/// </summary>
	void showAddIcons(Transform contents)
	{
		if (null == info || info.rewards.Count >= 3) {
			return;
		}

		contents.FindChild("add_2").gameObject.SetActive(false);
		if (info.rewards.Count <= 1) {
			contents.FindChild("add_1").gameObject.SetActive(false);
		}
	}
}
