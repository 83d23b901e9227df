/*
 * Fills a scroll-grid cell with one card: its name, its description, and either its face or its
 * back depending on showInBook. reused clears item, which makes isEmpty report true.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class BookCardCell : ScrollGridCell
{

	public Card item;

	/// <summary>
	/// Creates the cell from its prefab with no parent.
	/// </summary>
	public static BookCardCell create()
	{
		GameObject node = Tools.createPrefab("NewUI/BookCardCell", "BookCardCell", null);
		BookCardCell cell = node.GetComponent<BookCardCell>();
		return cell;
	}

	public override bool isEmpty()
	{
		return null == item;
	}

	public override void reset()
	{
		if (null == item) {
			return;
		}
		transform.FindChild("name").GetComponent<Text>().text = item.name;
		// Cards not yet shown in the book display only the card back, but their name and
		// description are still filled.
		if (item.showInBook) {
			transform.FindChild("Card").GetComponent<CardSprite>().showCardContent(
				item.icon,
				null,
				item.typeIcon());
		} else {
			transform.FindChild("Card").GetComponent<CardSprite>().showCardBack();
		}
		transform.FindChild("description").GetComponent<Text>().text = item.description;
	}

	public override void reused()
	{
		item = null;
	}
}
