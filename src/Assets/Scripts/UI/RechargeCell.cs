/*
 * A recharge offer cell for a scroll grid that is made from a prefab by create. reset fills in the
 * name, icon, price and bonus from item, and reused clears item so isEmpty reports true.
 */
using UnityEngine;
using UnityEngine.UI;

public class RechargeCell : PELVABEX.ScrollGridCell
{
	public RechargeInfo item = null;

	public static RechargeCell create()
	{
		GameObject cellPrefab = Tools.createPrefab("NewUI/RechargeCell", "RechargeCell", null);
		RechargeCell cell = cellPrefab.GetComponent<RechargeCell>();
		return cell;
	}

	public override bool isEmpty()
	{
		return null == item;
	}

	public override void reset() {
		if (null == item) {
			return;
		}

		transform.FindChild("Text").GetComponent<Text>().text = item.name;
		RawImage icon = transform.FindChild("icon").GetComponent<RawImage>();
		icon.texture = Resources.Load("UI/Icon/Wawshop/" + item.icon, typeof(Texture2D)) as Texture2D;
		icon.SetNativeSize();

		IconAndNumber price = transform.FindChild("IconAndNumber").GetComponent<IconAndNumber>();

		// APPLE_MONEY prices are shown as text with a ￥ prefix, while other currencies show their
		// icon and the number.
		if ("APPLE_MONEY" == item.currencyType) {
			price.hideIconAndShowText("￥" + item.price); 
		} else {
			price.updateIcon(Goods.iconByType(item.currencyType));
			price.updateText(item.price.ToString(), false);
		}

		Transform givenTransform = transform.FindChild("given");
		givenTransform.gameObject.SetActive(item.givenAmount > 0);
		if (item.givenAmount > 0) {
			// The format puts the localized label first, so a given amount of 50 reads "label:50".
			givenTransform.GetComponentInChildren<Text>().text = string.Format("{1}:{0}", item.givenAmount, PELVABEX.Localization.value("赠"));
		}
	}

	public override void reused()
	{
		item = null;
	}
}
