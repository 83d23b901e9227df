/*
 * Drives a collection book screen with explorer, card and event tabs, all shown through one
 * ScrollGridView whose delegate is this class. onTabButtonClicked picks a tab, fills selectItems
 * (the list the grid callbacks read) and reloads the grid. The event tab has two levels: a chapter
 * list while selectedChapterId is -1, and one chapter's events after a chapter cell is clicked. In
 * the explorer tab the list gets a blank entry at each end, and when scrolling stops the cell
 * below the top one is hidden and the detail panel shows its explorer instead. Event cards and
 * explorer animations open as children of this transform and close on click.
 */
using System.Collections;
using PELVABEX;
using UnityEngine;
using UnityEngine.UI;

public class BookView : MonoBehaviour,ScrollGridDelegate
{
	/// <summary>
	/// Its active state also works as a flag: scrollToShowDetailPanel and hideExplorerDetailPanel
	/// both return early based on it.
	/// </summary>
	public Transform explorerDetailPanel;//探险家详细信息面板
	public ScrollGridView scrollView;

	/// <summary>
	/// Holds two title children, "Text" for the chapter list and "Text1" for the chosen town's
	/// name; the swap methods animate one in and the other out.
	/// </summary>
	public Transform tabBarEventButton;
	/// <summary>
	/// Its children are named after nodeNames, so buttonChangeStatus finds a tab's button by name.
	/// </summary>
	public Transform tabBar;

	#region 变量数据
	/// <summary>
	/// Starts at NONE so the first onTabButtonClicked call in Start takes the full setup path
	/// rather than the same-tab branch.
	/// </summary>
	private BUTTON selectedIndex = BUTTON.NONE;

	/// <summary>
	/// Indexed by the BUTTON value, e.g. CARD (1) gives "card", so the order has to match the enum.
	/// </summary>
	private static string[] nodeNames = new string[] {"explorer", "card", "event"};
	
	/// <summary>
	/// Data source for every grid callback; it holds Explorer, Card, ChapterInfo or EventInfo
	/// objects depending on the tab and chapter level, and is set to null on a tab switch before
	/// the tab's case refills it.
	/// </summary>
	private ArrayList selectItems;

	private Book book
	{
		get {return Director.Instance.Center.book;}
	}

	/// <summary>
	/// Chapter list for the event tab: the actor's chapters minus a trailing coming-soon entry,
	/// padded with placeholder ChapterInfo objects up to maxChapters.
	/// </summary>
	private ArrayList townChapters;

	private int selectedChapterId = -1;//-1表示显示章节列表


	public enum BUTTON{
		NONE = -1,
		EXPLORER,CARD,EVENT
	};

	/// <summary>
	/// Index of the explorer cell the detail panel stands in for; -1 after hideExplorerDetailPanel
	/// and 1 after a tab switch, the first real explorer after the leading blank.
	/// </summary>
	private int explorerDetailIndex;
	
	#endregion
	
	#region 基本功能逻辑
	
	/// <summary>
	/// Wires the grid, builds townChapters and opens the event tab; the didEndScroll listener shows
	/// the detail panel once a scroll settles, but only on the explorer tab.
	/// </summary>
	void Start () 
	{

		scrollView.sDelegate = this;
		
		scrollView.enableSelected = false;

		scrollView.scroll.didEndScroll.AddListener(delegate() {
			
			if (selectedIndex == BUTTON.EXPLORER) 
			{
			
				scrollToShowDetailPanel();
			
			}
			
		});		

		selectedChapterId = -1;
		
		//读取章节信息
		Actor actor = Director.Instance.Center.actor;
		
		townChapters = new ArrayList(actor.chapterInfos);
		
		// Only the last entry is checked, so a coming-soon chapter is dropped only when it is the
		// final one.
		if(townChapters.Count > 0 && (townChapters[townChapters.Count-1] as ChapterInfo).comingSoon)
		{
			townChapters.RemoveAt(townChapters.Count-1);
		}
		
		int maxChapters = Director.Instance.Center.actor.maxChapters;
		int chatpersCount = actor.chapterInfos.Count;
		
		// Counts from actor.chapterInfos.Count, not from townChapters.Count: with 3 chapters and
		// maxChapters 5 it adds ChapterInfo(4) and ChapterInfo(5).
		if(chatpersCount < maxChapters)
		{
			for(int i=chatpersCount;i<maxChapters;i++)
			{
				townChapters.Add(new ChapterInfo(i+1));
			}
		}
		
		// For English the town-name title shrinks to 80% of its size, e.g. 30 becomes 24 after the
		// int cast.
		if(AppConfig.LANGUAGE_EN == PlayerPrefs.GetString(AppConfig.LANGUAGE))
		{
			int fontSize = tabBarEventButton.FindChild("Text1").GetComponent<Text>().fontSize;

			tabBarEventButton.FindChild("Text1").GetComponent<Text>().fontSize = (int)(fontSize * 0.8f);
		}

		// selectedIndex is still NONE here, so this runs the full tab setup and shows the chapter
		// list.
		onTabButtonClicked((int)BUTTON.EVENT);
	}
	
	public void refresh()
	{
		// Refreshes only the cells on screen without changing the cell count or layout.
		scrollView.reloadVisibleCells();
	}
	#endregion

	#region 探险家详细信息逻辑处理
	//隐藏探险家详细信息界面
	public void hideExplorerDetailPanel()
	{
		if(!explorerDetailPanel.gameObject.activeSelf) 
		{
			
			return;
			
		}
		
		explorerDetailPanel.gameObject.SetActive(false);

		// Un-hides the cell the panel stood in for; if it is off screen there is no cell to
		// restore, and scrollGridCellAtIndex shows it normally when rebuilt because the index is
		// reset to -1 below.
		CellInfo cellInfo = scrollView.cellInfoAtIndex(explorerDetailIndex);
		
		if(cellInfo != null && null!=cellInfo.cell)
		{
			BookExplorerCell cell = cellInfo.cell as BookExplorerCell;
			
			if(null!=cell)
			{
				cell.hidden = false;
				cell.hideOrShow(true);
			}
		}
		
		explorerDetailIndex = -1;
	}
	
	//滑动到显示探险家界面
	void scrollToShowDetailPanel()
	{
		if(explorerDetailPanel.gameObject.activeSelf)
		{
			return;
		}
		
		// Snaps the row at the current offset to the top; the panel then covers the next row,
		// index+1, which in the one-column explorer layout sits directly below it.
		int index = scrollView.indexOfCellAtOffset(scrollView.scroll.offset);
		
		scrollView.scrollToCellAtIndex(index,ScrollGridView.SCROLL_POSITION.TOP);
		
		
		// With the blank entries at both ends, a top index of 0 selects the first real explorer at
		// 1, while the last row has no row below and shows nothing.
		if(index+1<selectItems.Count)
		{
			
			explorerDetailIndex = index+1;
			
			showExplorerDetailPanel(selectItems[explorerDetailIndex] as Explorer);
		}
	}

	//显示探险家详细信息界面
	public void showExplorerDetailPanel(Explorer role)
	{
		if(null==role) return;
		
		// explorerDetailIndex must already point at this role's cell, since that is the cell
		// hidden here.
		CellInfo cellInfo = scrollView.cellInfoAtIndex(explorerDetailIndex);
		
		if(cellInfo != null && null!=cellInfo.cell)
		{
			BookExplorerCell cell = cellInfo.cell as BookExplorerCell;
			
			if(null!=cell)
			{
				cell.hideOrShow(false);
			}
		}
		
		explorerDetailPanel.gameObject.SetActive(true);
		
		explorerDetailPanel.FindChild("name").GetComponent<Text>().text = role.roleName;
		
		Transform detailInfoPanel = explorerDetailPanel.FindChild("detailInfoPanel");
		
		// Unlock time gets an "'s" suffix, e.g. 5 becomes "5's".
		detailInfoPanel.FindChild("timeValue").GetComponent<Text>().text = string.Format("{0}'s",role.unlocktime);
		
		detailInfoPanel.FindChild("powerValue").GetComponent<Text>().text = ""+role.strength;
		
		
		Transform icons = detailInfoPanel.transform.FindChild("sizeIcons");
		
		// Old icons are removed first so switching explorers does not stack them; one icon is then
		// added per size point, e.g. size 3 gives icon-0 to icon-2.
		icons.gameObject.removeAllChild();
		
		for(int i=0;i<role.size;i++)
		{
			GameObject go = new GameObject("icon-"+i);
			
			Image img = go.AddComponent<Image>();
			
			img.sprite = Tools.loadSprite("UI/Common/ui_common","ty_role_tige.png");
			
			go.transform.SetParent(icons);
			
			// SetParent keeps the world transform by default, so the scale is reset to one in the
			// parent's space.
			go.transform.localScale = Vector3.one;
		}
	}
	#endregion

	#region 转换按钮状态
	/// <summary>
	/// Reads selectedIndex rather than the index argument, so onTabButtonClicked calls it with
	/// false before changing selectedIndex and with true after; while selectedIndex is NONE it does
	/// nothing.
	/// </summary>
	private void buttonChangeStatus(BUTTON index,bool isSelected)
	{
		if(selectedIndex != BUTTON.NONE)
		{			
			Button button = tabBar.FindChild(nodeNames[(int)selectedIndex]).GetComponent<Button>();

			string spriteName = isSelected?"tj_page_selected":"tj_page_uncheck";
		
			Image image = button.gameObject.GetComponent<Image>();
			image.sprite = Tools.loadSprite("UI/UIAtlas/ui_book",spriteName+".png");
			image.SetNativeSize();

			// A selected tab sits 15 units lower than the others.
			float yPos = isSelected?-15:0;

			button.transform.localPosition = new Vector3(button.transform.localPosition.x,yPos,0);	
		}
	}
	#endregion
	
	#region 事件按钮的转换
	/// <summary>
	/// Returns the event tab title to the chapter label: "Text" slides in to y 7 while "Text1"
	/// slides to y 58 and deactivates at the end of its sequence; it does nothing if "Text" is
	/// already showing.
	/// </summary>
	private void theEventButtonSwapToChapter()
	{
		Transform title = tabBarEventButton.FindChild("Text");
		
		if(title.gameObject.activeSelf)
		{
			return;
		}
		
		// Stops any running tween so a swap started mid-animation does not fight the new move.
		title.gameObject.stopAllAction();
		
		title.gameObject.SetActive(true);
		
		title.gameObject.runAction(new Move(0.1f,new Vector3(0,7,0),true));

		Tools.resizeText(title.GetComponent<Text>());
		
		Transform chapterTitle = tabBarEventButton.FindChild("Text1");
		
		Move move1 = new Move(0.1f,new Vector3(0,58,0),true);
		
		CallFunc func = new CallFunc( () => {chapterTitle.gameObject.SetActive(false);});
		
		chapterTitle.gameObject.stopAllAction();
		
		chapterTitle.gameObject.runAction(new Sequence(move1,func));
	}
	
	/// <summary>
	/// Mirror of theEventButtonSwapToChapter: "Text1" takes the town name and slides in to y 7,
	/// while "Text" slides to y -66.8 and deactivates.
	/// </summary>
	private void theEventButtonSwapToEvents(string townName)
	{
		Transform title = tabBarEventButton.FindChild("Text1");
		
		if(title.gameObject.activeSelf)
		{
			return;
		}
		
		title.gameObject.stopAllAction();
		
		title.GetComponent<Text>().text = townName;
		
		title.gameObject.SetActive(true);
		
		title.gameObject.runAction(new Move(0.1f,new Vector3(0,7,0),true));

		Tools.resizeText(title.GetComponent<Text>());
		
		Transform chapterTitle = tabBarEventButton.FindChild("Text");
		
		chapterTitle.gameObject.stopAllAction();
		
		Move move2 = new Move(0.1f,new Vector3(0,-66.8f,0),true);
		
		CallFunc func = new CallFunc( () => {chapterTitle.gameObject.SetActive(false);});
		
		chapterTitle.gameObject.runAction(new Sequence(move2,func));
		
		
		
	}
	
	/// <summary>
	/// Shows "Text" fading in from alpha 0 over 0.5s while rising 40 units, then jumps it to y
	/// -66.8 and hides it; "Text1" rises 40 alongside and then returns to zero.
	/// </summary>
	private void theEventButtonShowCanBackToTheChapterPage()
	{
		Transform chapterTitle = tabBarEventButton.FindChild("Text");
		
		if(chapterTitle.gameObject.activeSelf)
		{
			return;	
		}	
		
		chapterTitle.gameObject.SetActive(true);
		
		chapterTitle.gameObject.setAlpha(0);
		
		Move move1 = new Move(0.5f,chapterTitle.localPosition + new Vector3(0,40,0),true);
		
		Fade fade = new Fade(0.5f,1);
		
		Move move2 = new Move(0.1f,new Vector3(0,-66.8f,0),true);
		
		CallFunc func = new CallFunc(() => { chapterTitle.gameObject.SetActive(false); });
		
		chapterTitle.gameObject.runAction(new Sequence(new Spawn(move1,fade),move2,func));
		
		Transform title = tabBarEventButton.FindChild("Text1");
		
		Move move3 = new Move(0.5f,title.localPosition + new Vector3(0,40,0),true);
		
		Move move4 = new Move(0.1f,Vector3.zero,true);
		
		title.gameObject.runAction(new Sequence(move3,move4));
		
	}

	#endregion
	
	#region 顶部选项切换逻辑
	
	private bool isShowChapters()
	{
		return selectedChapterId == -1;
	}

	public void onTabButtonClicked(int index)
	{
		// Re-clicking the event tab while a chapter's events are shown goes back to the chapter
		// list; re-clicking any other selected tab does nothing, not even the click sound.
		if(selectedIndex == (BUTTON)index)
		{
			
			if(selectedIndex == BUTTON.EVENT && !isShowChapters())
			{
				selectedChapterId = -1;
				
				showOrHideEventsTotal(null);
				
			
				theEventButtonSwapToChapter();

				selectItems.Clear();
				selectItems = new ArrayList(townChapters);
				
				scrollView.reload();
				
			}
			return;
		}
		
		SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
		
		showOrHideEventsTotal(null);
		
		buttonChangeStatus(selectedIndex,false);

		selectedIndex = (BUTTON)index;
		
		buttonChangeStatus(selectedIndex,true);

		if(null!=selectItems)
		{
			selectItems.Clear();
			selectItems = null;
		}

		
		// 1 is the first real explorer after the leading blank; only the explorer tab's cells are
		// hidden by this index.
		explorerDetailIndex = 1;
		
		explorerDetailPanel.gameObject.SetActive(false);
		
		switch(( BUTTON)index)
		{
		case BUTTON.EXPLORER:
		{
			selectItems = book[Book.KEY.EXPLORER];

			
			explorerDetailPanel.gameObject.SetActive(true);
			
			// Blank entries pad both ends so the first and last real explorers can sit below the
			// top row; numberOfCells adds 2 for them.
			selectItems.Insert(0,new Explorer());
			
			selectItems.Add(new Explorer());
			
			if(explorerDetailIndex >= 0 && explorerDetailIndex < selectItems.Count)
			{
			    showExplorerDetailPanel(selectItems[explorerDetailIndex] as Explorer);
			}
			
			break;
		}
		case BUTTON.CARD:
		{
			selectItems = book[Book.KEY.CARD];

			break;
		}
		case BUTTON.EVENT:
		{
			if(isShowChapters())
			{
				selectItems = new ArrayList(townChapters);
			}
			else
			{
				// Returning to the event tab keeps the last chapter, so its events are filtered
				// again and its progress shown.
				selectItems = book[Book.KEY.EVENT];
				
				filterEventsByChapterId();
				
				if(selectedChapterId > 0)
				{
					showOrHideEventsTotal(findChapterById(selectedChapterId));
				}
			}
			
			break;
		}
		default:
			break;
		}
		
		// Runs last, after selectedIndex and selectItems are set, since the delegate methods below
		// read them.
		scrollView.reload();
	}
	
	/// <summary>
	/// Tries position chapterId-1 first, e.g. id 4 checks townChapters[3], and falls back to a
	/// linear search when that entry has another id; ids outside 1..Count give null.
	/// </summary>
	private ChapterInfo findChapterById(int chapterId)
	{
		if(chapterId > 0 && chapterId <= townChapters.Count)
		{
			ChapterInfo chapter = townChapters[chapterId-1] as ChapterInfo;
			if(null!=chapter && chapter.chapterId == chapterId)
			{
				return chapter;
			}
			
			foreach(ChapterInfo info in townChapters)
			{
				if(null!=info && info.chapterId == chapterId)
				{
					return info;
				}
			}
		}
		
		return null;
	}

	//根据chapterID过滤事件显示
	private void filterEventsByChapterId()
	{
		// Does nothing on the chapter list, on other tabs or on an empty list; otherwise removes
		// in place every event whose chapterID differs from selectedChapterId.
		if(selectedChapterId == -1 || selectedIndex != BUTTON.EVENT || selectItems.Count<=0)
		{
			return;
		}

		for(int i=0;i<selectItems.Count;i++)
		{
			EventInfo item = selectItems[i] as EventInfo;
			
			if(item.chapterID != selectedChapterId)
			{
				selectItems.RemoveAt(i);
				
				// Steps back so the element shifted into slot i is checked: for [ch1, ch2, ch1]
				// with chapter 1, removing slot 1 moves the last event there and i-- re-reads it.
				i--;
			}
			
		}
		
	}
	
	#endregion

#region scroll scrollView的实现
	
	/// <summary>
	/// Reuses the passed cell when it already has the tab's cell type, otherwise creates one and
	/// returns it through ref; out-of-range indexes leave the cell untouched.
	/// </summary>
	public void scrollGridCellAtIndex (ScrollGridView view, ref ScrollGridCell cell, int index)
	{
		if(null==selectItems || index <0 || index>=selectItems.Count)
		{
			return;
		}

		switch(selectedIndex)
		{
		case BUTTON.EXPLORER:
			
			BookExplorerCell explorerCell = cell as BookExplorerCell;
			
			if(null==explorerCell)
			{
				cell = explorerCell = BookExplorerCell.create();
			}
			
			// The cell under the detail panel is hidden; any other index, including -1, shows
			// normally.
			explorerCell.hidden = (index == explorerDetailIndex);
			
			explorerCell.item = selectItems[index] as Explorer;

			break;
			
		case BUTTON.CARD:
			
			BookCardCell bookCardCell = cell as BookCardCell;
			
			if(null==bookCardCell)
			{
				cell = bookCardCell = BookCardCell.create();
			}
			
			bookCardCell.item = selectItems[index] as Card;

			break;
		case BUTTON.EVENT:
			
			BookEventCell bookEventCell = cell as BookEventCell;
			
			if(null==bookEventCell)
			{
				cell = bookEventCell = BookEventCell.create();
			}
			
			// Takes the raw object, since this cell type shows both ChapterInfo and EventInfo
			// entries.
			bookEventCell.item = selectItems[index];
			
			break;
		default:
			
			break;
		}
	}
	
	/// <summary>
	/// Explorer count comes from the book plus 2 for the blank padding entries, not from
	/// selectItems; the chapter level uses townChapters and the events level the filtered
	/// selectItems, and an unknown tab gives 0.
	/// </summary>
	public int numberOfCells (ScrollGridView view)
	{
		int count = 0;
		
		switch(selectedIndex)
		{
		case BUTTON.EXPLORER:
						
			count = book.totalByKey(Book.KEY.EXPLORER) + 2;
			

			break;
		case BUTTON.CARD:
			
			count = book.totalByKey(Book.KEY.CARD);

			break;
		case BUTTON.EVENT:
			
			if(isShowChapters())
			{
				count = townChapters.Count;
			}
			else
			{
				count = selectItems.Count;
			}
			
			break;
		default:

			break;
		}
		
		return count;
	}
	
	/// <summary>
	/// Every tab uses one column except a chapter's events, which use three narrower 191x256 cells
	/// with wider edges.
	/// </summary>
	public void changeGridLayout (ScrollGridView view, ref Grid layout)
	{
		layout.edge = new RectOffset(10,10,10,10);
		
		layout.spacing = new Vector2(0, 8);

		int constraintCount = 1;

		if(selectedIndex == BUTTON.EVENT)
		{
			if(isShowChapters())
			{
				layout.cellSize = new Vector2(628, 224);
				
			}
			else
			{
				constraintCount = 3;

				layout.cellSize = new Vector2(191,256);
				
				layout.spacing = new Vector2(10, 8);
				
				layout.edge = new RectOffset(30, 30, 35, 10);
			}
		}
		else
		{
			layout.cellSize = new Vector2(619, 259);
		}
		
		layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		
		layout.constraintCount = constraintCount;
	}
	
	public void scrollGridDidClickCell (ScrollGridView view, ScrollGridCell cell, int index)
	{
		// Explorer clicks open the large animation, a chapter click opens its events unless it is
		// locked, and an event click opens its card from the clicked cell's world position; card
		// clicks are ignored.
		switch(selectedIndex)
		{
		case BUTTON.EXPLORER:
			
			showBigSpine(index);
			
			break;

		case BUTTON.EVENT:
			
			if(isShowChapters())
			{
				
				ChapterInfo item = selectItems[index] as ChapterInfo;
				
				if(item.isLock)
				{
					break;
				}
				
				showOrHideEventsTotal(item);
				
				// Set before filterEventsByChapterId, which returns early while it is -1.
				selectedChapterId = item.chapterId;
				
				theEventButtonSwapToEvents(item.townName);

				selectItems.Clear();
				selectItems = book[Book.KEY.EVENT];
				
				filterEventsByChapterId();
				
				scrollView.reload();
			}
			else
			{
				showDetailEventCard(selectItems[index] as EventInfo,cell.transform.position);
			}
			
			break;

			
		default:
			
			break;
		}
	}

	
	public void scrollGridDidScroll (ScrollGridView view, Vector2 offset)
	{
		
	}
	
	public void scrollGridBeginDrag (ScrollGridView view)
	{
		// Dragging hides the panel so the hidden cell shows again while the list moves.
		hideExplorerDetailPanel();
	}
	
	public void scrollGridEndDrag (ScrollGridView view)
	{
		// A drag released with zero velocity shows the panel at once; a moving release leaves it
		// to the didEndScroll listener set in Start.
		if(scrollView.scroll.velocity == Vector2.zero)
		{
			scrollToShowDetailPanel();
		}
	}
	
#endregion
	
	
	

	
	

	

#region 显示事件的进度信息
	private void showOrHideEventsTotal(ChapterInfo item)
	{
		// Null hides the progress label; otherwise it shows progress over milestone, e.g. "3 /
		// 10".
		if(item == null)
		{
			transform.FindChild("eventsTotal").gameObject.SetActive(false);
			
			return;
		}
		
		Transform eventsTotal = transform.FindChild("eventsTotal");
		
		eventsTotal.gameObject.SetActive(true);
		
		eventsTotal.GetComponentInChildren<Text>().text = string.Format("{0} / {1}",item.process,item.milestone);
	}

	//显示详细事件卡
	private void showDetailEventCard(EventInfo item,Vector3 fromOffset)
	{
		// Only one card may be open at a time, found by its child name.
		if(item == null || null!=transform.FindChild("detail_poker"))
		{
			return;
		}
		
		SoundManager.instance.playSound(AppConfig.SOUND_SHOW_ROOM_POKER);
		
		GameObject detailPoker = Tools.createPrefab("RoomPoker","detail_poker",transform);
		
		if(null!=detailPoker)
		{
			
			// The prefab's number, icon, description and both selection children are destroyed;
			// only the title and icon image are filled.
			Destroy(detailPoker.transform.FindChild("NumberSprite").gameObject);
			Destroy(detailPoker.transform.FindChild("pokerIcon").gameObject);
			Destroy(detailPoker.transform.FindChild("description").gameObject);
			Destroy(detailPoker.transform.FindChild("selection-1").gameObject);
			Destroy(detailPoker.transform.FindChild("selection-2").gameObject);
			
			
			detailPoker.transform.FindChild("title").GetComponent<Text>().text = item.eventName;
			
			
			
			RawImage raw = detailPoker.transform.FindChild("icon").GetComponent<RawImage>();
			raw.texture = Resources.Load("UI/PVE/Events/" + item.icon, typeof(Texture2D)) as Texture2D;
			raw.SetNativeSize();
			
			// Starts at the clicked cell's world position, half size and tilted, then eases out
			// over 1.2s to local zero, no rotation and full scale.
			detailPoker.transform.position = fromOffset;
			detailPoker.transform.localScale = new Vector3(0.5f,0.5f,1);
			detailPoker.transform.localRotation = Quaternion.Euler(2.6f,80.16f,14.9f);
			
			
			Move move = new Move(1.2f,Vector3.zero,true);
			
			Rotate rotate = new Rotate(1.2f,Vector3.zero,true);
			
			Scale scale = new Scale(1.2f,Vector3.one);
			
			detailPoker.runAction(new EaseExponentialOut(new Spawn(move,rotate,scale)));
			
			
			// Clicking the card plays the reverse over 0.3s back to the cell, then destroys it,
			// which lets the next card open.
			detailPoker.AddComponent<Mark>().onClicked = delegate(Vector3 offset){
				
				Move move1 = new Move(0.3f,fromOffset,false);
				
				Rotate rotate1 = new Rotate(0.3f,new Vector3(2.6f,80.16f,14.9f),true);
				
				Scale scale1 = new Scale(0.3f,new Vector3(0.5f,0.5f,1));
				
				CallFunc func = new CallFunc(() => {
					
					Destroy(detailPoker);
					
				});
				
				detailPoker.runAction(new Sequence(new EaseExponentialIn(new Spawn(move1,rotate1,scale1)),func));
				
			};
		}
	}
#endregion
	
#region 详细显示spine动画
	
	//显示骨骼动画
	private void showBigSpine(int index)
	{
		// The bool cast uses Unity's object check, so an open panel or an index past the list
		// stops a second panel; entries not shown in the book or with classId 0 are skipped too.
		if((bool)transform.FindChild("Big-Spine") || index >= selectItems.Count)
		{
			return;
		}
		
		Explorer explorer = selectItems[index] as Explorer;
		if(null == explorer || !explorer.showInBook || explorer.classId == 0)
		{
			return;
		}
		
		GameObject bigSpinePanel = Tools.createPrefab("NewUI/BookBigSpinePanel","Big-Spine",transform);
		bigSpinePanel.GetComponent<Mark>().onClicked = delegate(Vector3 offset){ Destroy(bigSpinePanel); };
		
		bigSpinePanel.GetComponentInChildren<Text>().text = explorer.roleName;
		
		Transform background = bigSpinePanel.transform.FindChild("background");
		
		SpineSprite spine = SpineSprite.create(explorer.spineName,1f,background);
		
		spine.nodeName = "role";
		
		string[] anims = new string[] {"daiji","attack","stand"};
		
		// Picks one of the three clip names with Tools.random(0,3) and loops it.
		spine.playAnimation(anims[Tools.random(0,3)],true);
		
		spine.localPosition = new Vector3(0,-255,0);
		
		// A bottom-centre pivot at y -255 puts the figure's base at that height.
		spine.gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f,0);
	}
	

	

#endregion 
}
