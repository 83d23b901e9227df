/*
 * Builds and fills an item tooltip panel. create maps a goods item to one of five tip prefabs
 * through typeOfGoods, instantiates it, and passes the item to the GoodsInfoTip on that prefab
 * through resetInfo. resetInfo fills the fields every panel shares (icon, name, description, sell
 * title and price). It then switches on the same type string to a per-type filler that writes into
 * children named tip-1-value to tip-3-value. The prefab's child names and its GoodsInfoTip
 * component are what link these steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoodsInfoTip : UnityEngine.MonoBehaviour
{
    public string type;
    public Goods thing;
    /// <summary>
    /// Returns null when typeOfGoods yields a string that none of the cases match. Otherwise the
    /// new panel is filled before it is returned, so the caller gets a ready tooltip.
    /// </summary>
    public static GameObject create(Goods item, string name, bool isInMarket = false)
    {
        GameObject instance = null;

        switch (typeOfGoods (item)) {
            case "EQUIPMENT":
                instance = Tools.createPrefab ("EquipmentTipPanel", name, null);
                break;
            case "INGREDIENT":
                instance = Tools.createPrefab("MaterialTipPanel", name, null);
                break;
            case "POTION":
                instance = Tools.createPrefab ("PotionTipPanel", name, null);
                break;
            case "RECIPE":
                instance = Tools.createPrefab ("RecipesTipPanel", name, null);
                break;
            case "EMPLOYEE":
                instance = Tools.createPrefab ("ExplorerTipPanel", name, null);
                break;
        }

        if(null != instance)
        {
            instance.GetComponent<GoodsInfoTip>().resetInfo(item,isInMarket);
        }
        return instance;//返回实例
    }
        
    /// <summary>
    /// An explicit item.type always wins over inference. Otherwise the runtime class decides, and a
    /// Medicament splits on classId: 350000 gives POTION and 400000 gives RECIPE. Any other item
    /// falls through to INGREDIENT. These strings must stay in step with the switches in create and
    /// resetInfo.
    /// </summary>
    public static string typeOfGoods(Goods item)
    {
        if (null != item.type)
        {
            return item.type;
        }
        if (item is Equipment)
        {
            return "EQUIPMENT";
        }
        else if (item is Explorer)
        {
            return "EMPLOYEE";
        }
        else if (item is Medicament)
        {
            if (item.classId < 400000)
            {
                return "POTION";
            }
            return "RECIPE";
        }
        return "INGREDIENT";
    }
		
    /// <summary>
    /// 重置商品信息
    /// </summary>
    public void resetInfo(Goods item, bool isInMarket = false)
    {
        thing = item;

        // Stores the raw item.type, which stays null when the type was only inferred by
        // typeOfGoods.
        type = item.type;
        // The shared fields are written first, so the per-type filler below only touches its own
        // rows.
        resetCommonInfo(item, isInMarket);
        switch (typeOfGoods(item))
        {
            case "EQUIPMENT":
                resetEquipmentInfo(item as Equipment);
                break;
            case "INGREDIENT":
                resetMaterialInfo(item);
                break;
            case "POTION":
                resetPotionInfo(item);
                break;
            case "RECIPE":
                resetRecipesInfo(item as Medicament);
                break;
            case "EMPLOYEE":
                resetExplorerInfo(item as Explorer);
                break;
        }
    }

    //NOTE:重启商品通用信息显示
    private void resetCommonInfo (Goods item, bool isInMarket)
    {
        
        Transform iconT = transform.FindChild ("IconBackground").FindChild ("icon");
        GameObject iconNode = iconT.gameObject;
		RawImage iconImage = iconNode.GetComponent<RawImage>();
		iconImage.texture = Resources.Load(item.iconName(), typeof(Texture2D)) as Texture2D;
		iconImage.SetNativeSize ();
        GameObject nameNode = transform.FindChild("name").gameObject;
        // Explorers show roleName instead of the generic name.
        nameNode.GetComponent<Text>().text = item is Explorer ? (item as Explorer).roleName : item.name;
        //简介
        GameObject descNode = transform.FindChild("description").gameObject;
        descNode.GetComponent<Text>().text = item.description();

        GameObject sellTitleNode = transform.FindChild("sellTitle").gameObject;
        // The title text switches between two labels, depending on whether the tip is shown in the
        // market.
        sellTitleNode.GetComponent<Text>().text = isInMarket ? "价格:" : "出售:";

        IconAndNumber priceNode = transform.FindChild ("IconAndNumber").gameObject.GetComponent<IconAndNumber>();
        // The currency icon is drawn at 0.38 scale next to the price.
        priceNode.updateIcon(Goods.iconByType (item.currencyType), 0.38f);
        priceNode.updateText(item.price, false);
    }

    //NOTE:重置武器信息业务
    private void resetEquipmentInfo(Equipment item)
    {
        //潮湿
        transform.FindChild ("tip-1-value").GetComponent<Text>().text = item.wet.ToString();

        //力量
        transform.FindChild ("tip-2-value").GetComponent<Text>().text = item.strength.ToString();

        //钥匙/层
        transform.FindChild ("tip-3-value").GetComponent<Text>().text = item.unlocktime.ToString() + "'s";
    }

    //NOTE：重置航海员信息业务
    private void resetExplorerInfo(Explorer item)
    {
        //航海员
        Transform exploreNode = transform.FindChild("tip-1-value");
        // Old icons are cleared first, so refilling a reused panel does not stack icons left over
        // from the previous explorer.
        exploreNode.gameObject.removeAllChild ();
        // One icon is added per size unit: size 2 adds icon-0 and icon-1 under tip-1-value.
        for (int i = 0; i < item.size; i++)
        {
            GameObject icon = new GameObject ("icon-" + i.ToString ());
			RawImage iconImage = icon.AddComponent<RawImage>();
			iconImage.texture = Resources.Load("UI/knapsack/bb_role_tige", typeof(Texture2D)) as Texture2D;
			iconImage.SetNativeSize ();
            icon.transform.SetParent(exploreNode);
            icon.transform.localScale = Vector3.one;
        }

        //钥匙/层
        transform.FindChild ("tip-2-value").GetComponent<Text>().text = item.unlocktime.ToString() + "'s";

        //力量
        transform.FindChild ("tip-3-value").GetComponent<Text>().text = item.strength.ToString();
    }

    //重置原材料信息业务
    private void resetMaterialInfo(Goods item)
    {
        
    }
        
    //重置物质信息
    private void resetPotionInfo(Goods item)
    {

    }

    //重置药方信息
    private void resetRecipesInfo(Medicament item)
    {
        
    }
}
