/*
 * Shows a swipeable tutorial of full-size images in a paged scroll view, with a button that closes
 * the panel. The team variant shows the button at once. The battle and all variants reveal it only
 * when the last page is reached, and only the battle variant runs a callback on close.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class NewbiePanel : MonoBehaviour
{
	public PELVABEX.ScrollRect scrollView;

	private IDelegate.callback_0 callback = null;

	public static void createTeamNewbie(Transform parent)
	{
		GameObject go = Tools.createPrefab ("NewUI/NewbiePanel", "newbie", parent);
		NewbiePanel panel = go.GetComponent<NewbiePanel> ();
        panel.createContents(new string[]{ "xs_01"});
        panel.showButton();
	}

	public static void createBattleNewbiew(Transform parent, IDelegate.callback_0 callback)
    {
        GameObject go = Tools.createPrefab ("NewUI/NewbiePanel", "newbie", parent);
        NewbiePanel panel = go.GetComponent<NewbiePanel> ();
        panel.createContents(new string[]{ "xs_02", "xs_03", "xs_04" });
        panel.callback = callback;
        panel.addPageListener();
	}

    public static void createAllNewbie(Transform parent)
    {
        GameObject go = Tools.createPrefab ("NewUI/NewbiePanel", "newbie", parent);
        NewbiePanel panel = go.GetComponent<NewbiePanel> ();
        panel.createContents(new string[]{ "xs_01", "xs_02", "xs_03", "xs_04" });
        panel.addPageListener();
    }

    private void addPageListener()
    {
        scrollView.addPageViewChangedListener((int pageIndex, int prePageIndex) => 
        {
            Transform btn = transform.FindChild("Button");
            // Skips when the button is already up or this is not the last page; with three pages
            // the button appears once pageIndex reaches 2.
            if (btn.gameObject.activeSelf || pageIndex < scrollView.totalPages - 1)
                return;

            // 显示按钮
            showButton();
        });
    }

    private void showButton()
    {
        // button After Last Play
        Transform button = transform.FindChild("Button");
        // This guard keeps the click listener from being added twice.
        if (button.gameObject.activeSelf)
            return;

        button.gameObject.SetActive(true);
        button.GetComponent<Button>().onClick.AddListener(() =>
            {
                // 回调方法
                if (null != callback)
                    callback();

                // The callback runs before the panel destroys itself.
                Destroy(gameObject);
            });
    }

	private void createContents(params string[] list)
    {
		if (null == list || list.Length <= 0)
			return;

        foreach (string file in list)
        {
			string path = "UI/NewbiePanel/" + file;

            // Each image becomes its own page, named after its file and sized to its texture.
            GameObject go = new GameObject (file);
            RawImage raw = go.AddComponent<RawImage> ();
			raw.texture = Resources.Load (path, typeof(Texture2D)) as Texture2D;
			raw.SetNativeSize ();
			scrollView.insertPageContent (go, -1);
        }
    }
}
