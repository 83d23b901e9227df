/*
 * Drives a shop screen with two grids, one for the room's shop goods and one for the player's
 * knapsack, which share a single info panel used to buy or sell the selected goods. reloadItems
 * must run first: it makes this object the delegate of both grids and fills the two lists that
 * every delegate callback indexes into. Clicking a cell fills the info panel and resets the
 * slider, and the slider sets amount, which onHandleBuyOrSell copies into the trade request. After
 * a trade, updateShopGoodsAmount or updateKnapsackSelectedItem redraws the cell and slider, and
 * updateInfo merges knapsack changes into the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class ShopView : MonoBehaviour, ScrollGridDelegate {
	public ScrollGridView shopScrollView;
	public ScrollGridView knapsackView;
	public Transform sliderHandle;
	public Text sliderText;
	
	private Room room;
	private List<Goods> goodsInShop;
	private List<Goods> goodsInKnapsack;
	
	/// <summary>
	/// Goods shown in the info panel; knapsackId &gt; 0 marks knapsack goods to sell, anything else
	/// shop goods to buy.
	/// </summary>
	private Goods selectedGoods;
	/// <summary>
	/// Quantity for the next trade: set by the slider, 1 on a new selection, 0 after a successful
	/// trade.
	/// </summary>
	private int amount;
	
	public void reloadItems(Room room) {
		this.room = room;
		// The cache is refreshed before copyAllItems is read below so the knapsack list matches
		// current contents.
		knapsack.updateCahce();
		shopScrollView.sDelegate = this;
		knapsackView.sDelegate = this;
		goodsInShop = room.goodsInShop;
		goodsInKnapsack = knapsack.copyAllItems;
		shopScrollView.reload(false);
		knapsackView.reload(false);
		// initSlider removes the listener before adding it, so repeated reloads leave exactly one.
		initSlider();
	}
	
	public void resetShopTitle(string title) {
		transform.FindChild("title").GetComponent<Text>().text = title;
	}
	
	public void updateShopGoodsAmount(Goods item, bool buySuccess) {
		Tools.showTips(buySuccess ? "购买成功" : "购买失败", transform);
		if(buySuccess) {
			// Only the first cell with the traded classId is redrawn.
			for(var i=0;i<goodsInShop.Count;i++) {
				if(goodsInShop[i].classId == item.classId) {
					shopScrollView.reloadCellAtIndex(i);
					break;
				}
			}
		}
		// Runs only if the traded goods is still selected: e.g. a remaining total of 3 gives
		// slider range 1..3 and amount 1, while a total of 0 disables slider and button with
		// amount 0.
		if(null != selectedGoods && selectedGoods.classId == item.classId && selectedGoods.knapsackId == item.knapsackId) {
			updateSlider(selectedGoods.total);
			amount = (selectedGoods.total >= 1) ? 1 : 0;
			transform.FindChild("infoPanel").FindChild("Button").GetComponent<Button>().interactable = selectedGoods.total > 0;
		}
	}
	
	private Knapsack knapsack {
		get {
			return Director.Instance.Center.knapsack;
		}
	}
	
	public void onHandleBuyOrSell(Button sender) {
		// With nothing selected the button is disabled instead of sending a trade.
		if(null == selectedGoods) {
			sender.interactable = false;
			return;
		}
		var pve = Director.Instance.Center.pve;
		// The copy carries the chosen amount so selectedGoods.total keeps the stock count shown by
		// the slider.
		var goods = selectedGoods.copy() as Goods;
		goods.total = amount;
		if(selectedGoods.knapsackId > 0) {
			if(pve.sellGoods(room, goods)) {
				sender.interactable = false;
				amount = 0;
			}
		} else {
			var result = pve.buyGoods(room, goods);
			// A result of 1 is success; -1 shows the not-enough-money tip and any other value the
			// not-enough-quantity tip.
			if(result == 1) {
				sender.interactable = false;
				amount = 0;
			} else {
				Tools.showTips(result == -1 ? "钱不够！" : "数量不足！", transform);
			}
		}
	}
	
	private bool selectTheSameItem(Goods item) {
		if(null == selectedGoods) {
			return false;
		}
		return item.classId == selectedGoods.classId && item.knapsackId == selectedGoods.knapsackId;
	}
	
	private void updateInfoPanel(Goods item) {
		// Clicking the already selected goods returns early, keeping the current amount and slider
		// position.
		if(null == item || selectTheSameItem(item)) return;
		amount = 1;
		selectedGoods = item;
		var infoPanel = transform.FindChild("infoPanel");
		infoPanel.gameObject.SetActive(true);
		
		infoPanel.transform.FindChild("name").GetComponent<Text>().text = item.name;
		var icon = infoPanel.FindChild("icon").FindChild("value").GetComponent<RawImage>();
		icon.texture = Resources.Load(item.iconName(), typeof(Texture2D)) as Texture2D;
		icon.SetNativeSize();
		
		infoPanel.FindChild("description").GetComponent<Text>().text = item.description();
		
		var button = infoPanel.FindChild("Button");
		var price = button.FindChild("IconAndNumber").GetComponent<IconAndNumber>();
		price.updateIcon(Goods.iconByType(item.currencyType), 0.5f);
		price.updateText(item.price, false);
		
		button.FindChild("Text").GetComponent<Text>().text = item.knapsackId > 0 ? Localization.value("出售") : Localization.value("购买");
		
		// Buy/sell is disabled when the goods has no stock.
		button.GetComponent<Button>().interactable = item.total > 0;
		
		updateSlider(item.total, infoPanel);
	}
	
	//更新slider
	private void updateSlider(int max, Transform infoPanel = null) {
		if(null == infoPanel) {
			infoPanel = transform.FindChild("infoPanel");
		}
		var slider = infoPanel.FindChild("Slider").GetComponent<Slider>();
		slider.interactable = max > 0;
		// With stock the range starts at 1, otherwise 0 with the slider disabled; e.g. max 5 gives
		// 1..5 and value 1.
		slider.minValue = max > 0 ? 1 : 0;
		slider.maxValue = max;
		infoPanel.FindChild("slideMin").GetComponent<Text>().text = 1.ToString();
		sliderText.text = slider.minValue.ToString();
		slider.value = slider.minValue;
	}
	
	//初始化Slider
	private void initSlider() {
		var infoPanel = transform.FindChild("infoPanel");
		var slider = infoPanel.FindChild("Slider").GetComponent<Slider>();
		slider.onValueChanged.RemoveListener(sliderValueChanged);
		slider.onValueChanged.AddListener(sliderValueChanged);
	}
	
	//slider value发生变化
	private void sliderValueChanged(float newValue) {
		// amount follows the slider even with no selection; only the price and label updates need
		// a selected goods.
		amount = (int)newValue;
		if(null == selectedGoods) return;
		var infoPanel = transform.FindChild("infoPanel");
		var button = infoPanel.FindChild("Button");
		var price = button.FindChild("IconAndNumber").GetComponent<IconAndNumber>();
		// Shown price is unit price times amount, e.g. 20 × 3 = 60.
		price.updateText(selectedGoods.price * amount, false);
		sliderText.text = amount.ToString();
		// The value label follows the handle horizontally and keeps its own height.
		sliderText.transform.position = new Vector3(sliderHandle.position.x, sliderText.transform.position.y, 0f);
	}
	
	public void scrollGridCellAtIndex(ScrollGridView view, ref ScrollGridCell cell, int index) {
		// An existing MaterialsCell is reused; otherwise a new one is created and returned through
		// ref.
		MaterialsCell materialsCell = cell as MaterialsCell;
		if(null == materialsCell) {
			cell = materialsCell = MaterialsCell.create();
			materialsCell.grayIfZero = true;
		}
		// Any view other than shopScrollView is treated as the knapsack grid.
		if(shopScrollView == view) {
			materialsCell.item = goodsInShop[index];
		} else {
			materialsCell.item = goodsInKnapsack[index];
		}
	}
	
	public int numberOfCells(ScrollGridView view) {
		return view == shopScrollView ? goodsInShop.Count : goodsInKnapsack.Count;
	}
	
	public void changeGridLayout(ScrollGridView view, ref Grid layout) {
		layout.cellSize = new Vector2(92, 84);
		layout.edge = new RectOffset(10, 10, 10, 10);
		layout.spacing = new Vector2(30, 30);
		layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		layout.constraintCount = 4;
	}
	
	public void scrollGridDidClickCell(ScrollGridView view, ScrollGridCell cell, int index) {
		var item = view == shopScrollView ? goodsInShop[index] : goodsInKnapsack[index];
		if(null != selectedGoods) {
			// When the selection moves from one grid to the other, the highlight in the grid being
			// left is cleared.
			if(selectedGoods.knapsackId > 0 && item.knapsackId <= 0) {
				knapsackView.clearAllSelectedStatus();
			} else if(selectedGoods.knapsackId <= 0 && item.knapsackId > 0) {
				shopScrollView.clearAllSelectedStatus();
			}
		}
		updateInfoPanel(item);
	}
	
	public void scrollGridDidScroll(ScrollGridView view, Vector2 offset) {
	}
	
	public void scrollGridBeginDrag(ScrollGridView view) {
	}
	
	public void scrollGridEndDrag(ScrollGridView view) {
	}
	
	//查找物品在背包中的数据
	private Goods findGoodsInKnapsackByClassId(int classId) {
		foreach(var item in goodsInKnapsack) {
			if(item.classId == classId) return item;
		}
		return null;
	}
	
	
	//背包中的物品出售时---修改显示效果
	public void updateKnapsackSelectedItem(Goods item, bool sellSuccess) {
		Tools.showTips(sellSuccess ? "出售成功" : "出售失败", transform);
		if(sellSuccess) {
			for(var i = 0; i < goodsInKnapsack.Count; i++) {
				if(goodsInKnapsack[i].classId == item.classId) {
					// The count is refetched from the knapsack by classId before the cell is
					// redrawn.
					goodsInKnapsack[i].total = knapsack.totalOfGoods(item.classId);
					knapsackView.reloadCellAtIndex(i);
					break;
				}
			}
		}
		if(null != selectedGoods && selectedGoods.classId == item.classId && selectedGoods.knapsackId == item.knapsackId) {
			updateSlider(selectedGoods.total);
			amount = (selectedGoods.total >= 1) ? 1 : 0;
			transform.FindChild("infoPanel").FindChild("Button").GetComponent<Button>().interactable = selectedGoods.total > 0;
		}
	}
	
	
	/// <summary>
	/// context holds three lists, removed, updated and added, each matched to knapsack entries by
	/// classId; the grid is reloaded once at the end.
	/// </summary>
	public void updateInfo(ArrayList context) {
		//更新物品列表
		var removes = context[0] as List<Goods>;
		// Removed entries get the new data first and are then dropped from the list.
		foreach(var item in removes) {
			var existing = findGoodsInKnapsackByClassId(item.classId);
			if(null != existing) {
				existing.updateData(item);
				goodsInKnapsack.Remove(existing);
			}
		}
		
		var updates = context[1] as List<Goods>;
		foreach(var item in updates) {
			var existing = findGoodsInKnapsackByClassId(item.classId);
			if(null != existing) {
				existing.updateData(item);
			}
		}
		
		var newAdds = context[2] as List<Goods>;
		// Additions are appended only when no entry with that classId exists, so duplicates are
		// skipped.
		foreach(var item in newAdds) {
			var existing = findGoodsInKnapsackByClassId(item.classId);
			if(null != existing) {
				continue;
			}
			goodsInKnapsack.Add(item);
		}

		knapsackView.reload(false);
	}
}
