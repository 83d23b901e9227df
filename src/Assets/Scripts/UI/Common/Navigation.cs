/*
 * Keeps one tab of a navigation bar selected, swapping its icon sprite and scale and reporting the
 * choice through callback. Awake collects the child Buttons, and every method indexes that list by
 * the BUTTON value, so the order of those buttons must match the enum order. Tip badges are child
 * objects named flag that are added to or removed from those buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class Navigation : MonoBehaviour
{
	public enum BUTTON
	{
		NONE = -1,

		BOOK = 0,
		TEAM = 1,
		PVE = 2,
        PVP = 3,
		ACHIEVEMENT = 4, // 成就
	}

	private List<Button> buttonList = null;

	private BUTTON selectedButton = BUTTON.NONE;

	public IDelegate.callback_index callback = null;

	/// <summary>
	/// For each button, entry 0 is the unselected sprite name and entry 1 the selected one, both in
	/// the ui_common atlas.
	/// </summary>
	private static Dictionary<BUTTON, List<string>> buttonInfos = new Dictionary<BUTTON, List<string>>(){
		{BUTTON.BOOK, new List<string>(){"ty_tj_uncheck", "ty_tj_selected"}},
		{BUTTON.TEAM, new List<string>(){"ty_zd_uncheck", "ty_zd_selected"}},
		{BUTTON.PVE, new List<string>(){"ty_pve_uncheck", "ty_pve_selected"}},
        {BUTTON.PVP, new List<string>(){"ty_dz_uncheck", "ty_dz_selected"}},
		{BUTTON.ACHIEVEMENT, new List<string>(){"ty_cj_uncheck", "ty_cj_selected"}}, // 成就
	};

	void Awake()
	{
		// 默认未选中
		selectedButton = BUTTON.NONE;

		buttonList = new List<Button>();
		// Only children that carry a Button are added, so a button's index is its position among
		// the button children.
		foreach (Transform child in transform)
		{
			Button button = child.GetComponent<Button>();
			if (null != button)
			{
				buttonList.Add(button);
			}
		}
	}

	// 选中这个按钮
	public void selectButton(BUTTON index, bool init = false)
	{
		// 如果就是这个按钮，不再重新选择
		if (selectedButton == index)
			return;

		// 取消原来按钮
		if (selectedButton != BUTTON.NONE)
			buttonChangeStatus(selectedButton, false, !init);

		selectedButton = index;

		// 选中当前按钮
		buttonChangeStatus(selectedButton, true, !init);

		// Fires on every change, including init selections; reselecting the current button returns
		// earlier without calling it.
		if (null != callback)
			callback((int)selectedButton);
	}

    public bool hasSetTipsFlag(BUTTON btn)
    {
        int index = (int)btn;
        // Out-of-range buttons return true, as if a flag were already present.
        if (index < 0 || index >= buttonList.Count)
            return true;

        return null != buttonList[index].transform.FindChild("flag");
    }

	public void setTipsFlagOnNavigation(Navigation.BUTTON btn, bool show)
	{
		int index = (int)btn;
		if (index < 0 || index >= buttonList.Count)
			return;
			
		if (show)
		{
			// An existing flag is kept, so repeated calls add no second badge.
			if (null != buttonList[index].transform.FindChild("flag"))
				return;

			GameObject flag = new GameObject("flag");
			RawImage raw = flag.AddComponent<RawImage>();
			
            // 感叹号红点
			raw.texture = Resources.Load ("UI/Common/ty_down_tishi", typeof(Texture2D)) as Texture2D;
			raw.SetNativeSize();
			
			flag.transform.SetParent(buttonList[index].transform);
			flag.transform.localScale = Vector3.one;
			flag.transform.localPosition = new Vector3(44, 66, 0);
		}
		else
		{
			if (null != buttonList[index].transform.FindChild("flag"))
			{
				UnityEngine.Object.Destroy(buttonList[index].transform.FindChild("flag").gameObject);
			}
		}
	}

	private void buttonChangeStatus(BUTTON index, bool isSelected, bool animate)
	{
		int buttonIndex = (int)index;
		if (buttonIndex < 0 || buttonIndex >= buttonList.Count)
			return;

		// 换图标
		Image img = buttonList[buttonIndex].transform.FindChild("icon").GetComponent<Image>();
		string icon = isSelected ? buttonInfos[index][1] : buttonInfos[index][0];
		img.sprite = Tools.loadSprite ("UI/Common/ui_common", icon + ".png");

		// 动画
		Transform iconNode = buttonList[buttonIndex].transform.FindChild("icon");
		// Without animation the icon snaps to scale 1.3 when selected and 1 when not.
		if (!animate)
		{
			Vector3 finalScale = isSelected ? new Vector3(1.3f, 1.3f, 1f) : Vector3.one;
			iconNode.localScale = finalScale;
		}
		else if (isSelected)
		{
			// A selected icon squashes to (1, 1.4), widens to (1.4, 1.3), then settles at 1.3,
			// taking 0.15 s per step and 0.45 s in total.
			Action act1 = new Scale(0.15f, new Vector3(1, 1.4f, 1));
			Action act2 = new Scale(0.15f, new Vector3(1.4f, 1.3f, 1f));
			Action act3 = new Scale(0.15f, new Vector3(1.3f, 1.3f, 1f));
			iconNode.gameObject.runAction(new Sequence(act1, act2, act3));
		}
		else
		{
			iconNode.gameObject.runAction(new Scale(0.15f, Vector3.one));
		}
	}

	public void onClick(int btn)
	{
        SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK, false);
		// btn comes from the click event and is cast to BUTTON, so it must be one of the BUTTON
		// values.
		selectButton((BUTTON)btn);
	}
}
