/*
 * Shows one slot holding a Thing, with extras shaped by TYPE: a count for knapsack and warehouse,
 * a price tag for black-market goods and an "x" total for rewards. Awake caches the icon and
 * background children; refresh or resetThing fill the slot and route to resetInfoByType, and clear
 * empties it and undoes any drag. dragout and dragBack fade the slot, float a cloned icon over it
 * and restore the sibling index saved in Awake. cellResouce gives the prefab path for each TYPE.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class knapsackCell : MonoBehaviour
{
	public enum TYPE
	{
		KNAPSACK,
		WAREHOUSE,
		BLACKMARKET,
		REWARDS
	}
	public TYPE type = TYPE.KNAPSACK;
	private GameObject icon;
	private GameObject iconBackground;
	[HideInInspector]
	public Thing thing;
	[HideInInspector]
	public bool isDragOut = false;
	GameObject copyIconNode;

	private int originalZorder = 0;
	/// <summary>
	/// KNAPSACK and any unmatched value fall through to the knapsack prefab.
	/// </summary>
	public static string cellResouce(TYPE type)
	{
		string prefabRes = "Prefabs/KnapsackCell";
		if (type == TYPE.BLACKMARKET)
		{
			prefabRes = "Prefabs/BlackMarketCell";
		}
		else if (type == TYPE.WAREHOUSE)
		{
			prefabRes = "Prefabs/WarehouseCell";
		}
		else if (type == TYPE.REWARDS)
		{
			prefabRes = "Prefabs/RewardsIcon";
		}

		return prefabRes;
	}

	/// <summary>
	/// ExecuteInEditMode makes this run in the editor too; knapsack cells use a child named
	/// "background_1", other types "background".
	/// </summary>
	void Awake()
	{
		thing = null;

		icon = gameObject.transform.FindChild("icon").gameObject;
		string backgroundName = (type == TYPE.KNAPSACK) ? "background_1" : "background";
		iconBackground = gameObject.transform.FindChild(backgroundName).gameObject;
		// The starting sibling index, restored by clear and dragBack after dragout raises it.
		originalZorder = gameObject.transform.GetSiblingIndex();
	}

	/// <summary>
	/// Creates the "total" text once and reuses it later; it is as wide as the cell, 30 tall, and
	/// sits on the bottom edge: height 100 with scaler 1 gives y -50.
	/// </summary>
	public void resetTotal(int total)
	{
		GameObject totalNode;
		if (null != gameObject.transform.FindChild("total"))
		{
			totalNode = gameObject.transform.FindChild("total").gameObject;
			totalNode.SetActive(true);
		}
		else {
			totalNode = new GameObject("total");
			Outline outline = totalNode.AddComponent<Outline>();
			outline.effectColor = Extension.toColor("432C0CFF");
			Text text = totalNode.AddComponent<Text>();
			text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			text.alignment = TextAnchor.MiddleRight;
			text.color = Extension.toColor("FFF0A9FF");
			text.fontSize = 24;
			totalNode.transform.SetParent(gameObject.transform);
			totalNode.transform.localScale = Vector3.one;
			Vector2 size = gameObject.GetComponent<RectTransform>().sizeDelta;
			RectTransform rect = totalNode.GetComponent<RectTransform>();
			rect.sizeDelta = new Vector2(size.x, 30);
			totalNode.transform.localPosition = new Vector3(0, -1 * size.y * 0.5f / Director.Instance.scaler, 0);
		}

		totalNode.GetComponent<Text>().text = total.ToString();
	}

	/// <summary>
	/// An empty cell never matches; otherwise the stored thing's Equals decides.
	/// </summary>
	public bool containsThing(Thing item)
	{
		if (null == thing)
		{
			return false;
		}
		return thing.Equals(item);
	}

	public bool isEmpty()
	{
		return null == thing;
	}

	/// <summary>
	/// Reuses or creates the "selected" child and moves it to sibling index 1; a null name falls
	/// back to the default selection texture.
	/// </summary>
	public void selected(string imageName = null)
	{
		GameObject selectedTexture;
		RawImage imageComponent;
		if (null != this.gameObject.transform.FindChild("selected"))
		{
			selectedTexture = this.gameObject.transform.FindChild("selected").gameObject;
			selectedTexture.SetActive(true);
			imageComponent = selectedTexture.GetComponent<RawImage>();
		}
		else
		{
			selectedTexture = new GameObject("selected");
			imageComponent = selectedTexture.AddComponent<RawImage>();
			selectedTexture.transform.SetParent(this.gameObject.transform);
			selectedTexture.transform.localScale = Vector3.one;
			selectedTexture.transform.localPosition = Vector3.zero;
		}
		selectedTexture.transform.SetSiblingIndex(1);
		string resouce = (imageName == null) ? "UI/Common/ty_selected_box" : imageName;
		imageComponent.texture = Resources.Load(resouce, typeof(Texture2D)) as Texture2D;
		imageComponent.SetNativeSize();
	}

	public void unSelected()
	{
		if (null != this.gameObject.transform.FindChild("selected"))
		{
			this.gameObject.transform.FindChild("selected").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Null when there is no icon or its texture is not a Texture2D.
	/// </summary>
	public Texture2D iconTexture()
	{
		if (null != icon)
		{
			return icon.GetComponent<RawImage>().texture as Texture2D;
		}
		return null;
	}

	//just show item in backpack icon, ignore drag move
	public void resetThing(Thing thing, Texture2D texture)
	{
		// The caller supplies the texture instead of loading it by iconName; a null thing clears
		// the cell.
		if (null == thing)
		{
			clear();
			return;
		}
		this.thing = thing;

		iconBackground.SetActive(true);
		icon.SetActive(true);
		RawImage imageComponent = icon.GetComponent<RawImage>();
		imageComponent.texture = texture;
		imageComponent.SetNativeSize();

		resetInfoByType();
	}

	public void refresh(Thing thing)
	{
		// A null thing clears the cell and then returns; otherwise the icon is loaded from
		// Resources by iconName.
		if (null == thing)
			clear();
		this.thing = thing;
		if (null == this.thing || null == icon)
		{
			return;
		}

		iconBackground.SetActive(true);
		icon.SetActive(true);

		string path = thing.iconName();
		RawImage imageComponent = icon.GetComponent<RawImage>();
		imageComponent.texture = Resources.Load(path, typeof(Texture2D)) as Texture2D;
		imageComponent.SetNativeSize();

		resetInfoByType();
	}

	/// <summary>
	/// REWARDS writes into an existing "total" child, which resetTotal does not create here; a
	/// total of 5 shows "x5", read from Currency or Goods.
	/// </summary>
	private void resetInfoByType()
	{
		switch (type)
		{
			case TYPE.KNAPSACK:
				showGoodsNumber(thing as Goods);
				break;
			case TYPE.BLACKMARKET:
				showItemInfoInBlackMarket();
				break;
			case TYPE.WAREHOUSE:
				showGoodsNumber(thing as Goods);
				break;
			case TYPE.REWARDS:
				string text = "";
				if (thing is Currency)
				{
					text = string.Format("x{0}", (thing as Currency).total);
				}
				else
				{
					text = string.Format("x{0}", (thing as Goods).total);
				}
				
				gameObject.transform.FindChild("total").gameObject.GetComponent<Text>().text = text;
				break;
		}
	}

	/// <summary>
	/// Null does nothing; Explorer and Equipment hide the count; a market item shows its pack size,
	/// so 10 per pack plus 2 free shows 12 instead of total.
	/// </summary>
	void showGoodsNumber(Goods item)
	{
		if (null != item)
		{
			if (item is Explorer || item is Equipment)
			{
				if (null != gameObject.transform.FindChild("total"))
				{
					gameObject.transform.FindChild("total").gameObject.SetActive(false);
				}
				return;
			}

			int number = item.total;
			if (item.marketId > 0)
			{
				number = item.countPerPack + item.freePerPack;
			}

			resetTotal(number);
		}
	}

	/// <summary>
	/// Only Goods with a positive marketId get the price tag, with the currency icon at 0.55 scale.
	/// </summary>
	void showItemInfoInBlackMarket()
	{
		if (!(thing is Goods))
		{
			return;
		}
		Goods item = thing as Goods;
		if (item.marketId > 0)
		{
			IconAndNumber priceTag = gameObject.transform.FindChild("IconAndNumber").gameObject.GetComponent<IconAndNumber>();
			priceTag.gameObject.SetActive(true);
			priceTag.updateIcon(Goods.iconByType(item.currencyType), 0.55f);
			priceTag.updateText(item.price, false);
		}
	}

	//set icon is nil
	public void clear()
	{
		// An empty cell returns at once, so the resets below run only when a thing was set: drag
		// state, icon position, sibling index, the drag copy, count and selection.
		if (null == thing)
		{
			return;
		}
		thing = null;
		icon.GetComponent<RawImage>().texture = null;
		icon.SetActive(false);
		isDragOut = false;
		icon.transform.position = this.gameObject.transform.position;
		this.gameObject.transform.SetSiblingIndex(originalZorder);
		if (null != copyIconNode)
		{
			DestroyImmediate(copyIconNode);
			copyIconNode = null;
		}

		if (null != gameObject.transform.FindChild("total"))
		{
			gameObject.transform.FindChild("total").gameObject.SetActive(false);
		}

		// Only knapsack cells hide the background; black-market cells restore its alpha after a
		// drag fade and hide the price tag.
		if (type == TYPE.KNAPSACK)
		{
			iconBackground.SetActive(false);
		}
		else if (type == TYPE.BLACKMARKET)
		{
			//reset alpha && icon
			iconBackground.setAlpha(1);
			gameObject.transform.FindChild("IconAndNumber").gameObject.SetActive(false);
		}
		unSelected();
	}

	//drag out
	public void dragout(Vector2 point)
	{
		// Only the first call fades the slot to 0.3, raises it to sibling index 210 and clones the
		// icon under the cell; later calls just move the copy.
		if (!isDragOut)
		{
			iconBackground.setAlpha(0.3f);
			icon.setAlpha(0.3f);
			gameObject.transform.SetSiblingIndex(210);
			copyIconNode = Object.Instantiate(icon);
			copyIconNode.transform.SetParent(this.gameObject.transform);
		}
		isDragOut = true;
		copyIconNode.transform.position = icon.screenToWorldPosition(point);
		copyIconNode.transform.localScale =  Vector3.one;
	}

	//drag back to slot
	public void dragBack()
	{
		// Does nothing unless a drag is in progress; otherwise it undoes dragout's fade, copy and
		// sibling change.
		if (!isDragOut)
		{
			return;
		}
		iconBackground.setAlpha(1);
		isDragOut = false;
		icon.setAlpha(1);
		Object.Destroy(copyIconNode);
		copyIconNode = null;
		this.gameObject.transform.SetSiblingIndex(originalZorder);
	}

	/// <summary>
	/// World position of the cell itself, which stays put during a drag because only the copy
	/// moves.
	/// </summary>
	public Vector3 originalPosition
	{
		get
		{
			return gameObject.transform.position;
		}
	}
}
