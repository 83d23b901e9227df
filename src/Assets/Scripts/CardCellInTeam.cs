/*
 * Grid cell showing one team card: create() makes a bare cell, the delegate sets item, and reset()
 * builds the card from the Card prefab; reused() clears item so isEmpty() reports the cell as
 * blank.
 */
using PELVABEX;
using UnityEngine;

public class CardCellInTeam : ScrollGridCell
{
	public Card item;
	
	
	
	public static CardCellInTeam create()
	{
		GameObject go = new GameObject ();
		CardCellInTeam cell = go.AddComponent<CardCellInTeam>();
		
		return cell;
	}
	
	public override bool isEmpty()
	{
		return null == item;
	}
	
	public override void reused()
	{
		item = null;
	}

	public override void resetContentSize(Vector2 newSize)
	{
		// A plain new GameObject has no RectTransform, so one is added before sizing.
		if(null == transform.GetComponent<RectTransform>())
		{
			gameObject.AddComponent<RectTransform>();
		}
		
		gameObject.GetComponent<RectTransform>().sizeDelta = newSize;
	}
	
	public override void reset()
	{
		if(item == null)
		{
			return;
		}
		
		GameObject go = Tools.createPrefab("Card", "card", transform);
			   
		if(null!=go)
		{
			go.GetComponent<CardSprite>().showCardContent(item.icon,item.name,item.typeIcon());
		}
		
	}
	
	
}
