/*
 * Renders one explorer in a scroll grid: name, description and background, plus a Spine character
 * figure under iconBackground. A missing item, or a classId of zero or less, leaves the cell
 * blank. The hidden flag hides only the texts and background, while the figure still shows.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVABEX;

public class BookExplorerCell : ScrollGridCell
{

	public Explorer item;
	public bool hidden;

	public static BookExplorerCell create()
	{
		GameObject node = Tools.createPrefab("NewUI/BookExplorerCell", "BookExplorerCell", null);
		BookExplorerCell cell = node.GetComponent<BookExplorerCell>();
		return cell;
	}

	public override bool isEmpty()
	{
		return null == item;
	}
	
	public void hideOrShow(bool visible)
	{
		transform.FindChild("name").gameObject.SetActive(visible);
		transform.FindChild("description").gameObject.SetActive(visible);
		transform.FindChild("background").gameObject.SetActive(visible);
	}

	public override void reset()
	{
		if (null == item || item.classId <= 0) {
			hideOrShow(false);

			//角色
			if (null != this.transform.FindChild("iconBackground")) {
				this.transform.FindChild("iconBackground").gameObject.SetActive(false);
				// Clearing children here and in reused keeps old figures from lingering when the
				// cell is recycled.
				this.transform.FindChild ("iconBackground").gameObject.removeAllChild ();
			}
		} else {
			//背景
			hideOrShow(!hidden);
			transform.FindChild("name").GetComponent<Text>().text = item.roleName;
			transform.FindChild("description").GetComponent<Text>().text = item.desc;
			
			//角色
			var iconBackground = this.transform.FindChild("iconBackground");
			// Removes any earlier figure so that only one role node exists.
			iconBackground.gameObject.removeAllChild();
			iconBackground.gameObject.SetActive(true);
			SpineSprite role = SpineSprite.create(item.spineName, 0.4f, iconBackground.transform);
			role.nodeName = "role";
			role.SetToSetupPose();
			// Lowers the figure by half its view height and pins its pivot to the bottom centre.
			role.localPosition -= new Vector3(0, role.viewSize.y * 0.5f, 0);
			role.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0f);
			// Explorers not yet shown in the book appear as a black silhouette.
			role.spineColor = item.showInBook ? Color.white : Color.black;
		}
	}

	public override void reused()
	{
		item = null;
		if (null != this.transform.FindChild("iconBackground")) 
		{
			this.transform.FindChild ("iconBackground").gameObject.removeAllChild();
		}
	}
}
