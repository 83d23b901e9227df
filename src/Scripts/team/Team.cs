/*
 * Models one team as an ordered list of explorers plus a running size, which is the sum of member
 * sizes on top of whatever the constructor set. addMember and removeMember keep size and member
 * positions consistent. requestAddMemeber and requstRemoveMember change the list locally first and
 * then send the matching server request, with the explorer as order context. update merges a
 * server copy by classId and raises TEAM_UPDATE with deleted, added and updated members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

[Serializable]
public class Team : Thing
{	
	public int size;
	public int Id;
	List<Explorer> members;
	/// <summary>
	/// The size argument is the starting value of the running size that addMember and removeMember
	/// adjust.
	/// </summary>
	public Team (int Id, int size) :base()
	{
		this.Id = Id;
		this.size = size;
		members = new List<Explorer> ();
	}
	public Team ():this(0,0)
	{
	}
	public Team(int size):this(0,size)
	{
	}
	
	protected Team (SerializationInfo info, StreamingContext context) : base(info, context)
	{
		if(info != null)
		{
			this.Id = info.GetInt32("Id");
			this.size = info.GetInt32 ("size");
			members = info.GetValue ("members", typeof(List <Explorer>)) as List<Explorer>;
		}
	}

	public List<Explorer> teamMembers {
		get {
			return this.members;
		}
	}

	public List<Explorer> copyTeamMembers {
		get {
			List<Explorer> list = new List<Explorer> ();
			foreach (Explorer member in members) {
				list.Add (member.copy () as Explorer);
			}
			return list;
		}
	}
			
	public bool isEmpty{
		get{ 
			return members.Count <= 0;
		}
	}
	
	/// <summary>
	/// Counts distinct card ids across all members, so a card held by two members counts once.
	/// </summary>
	public int totalCards{
		get{
			HashSet<int> cardIds = new HashSet<int> ();
			if (null != this.members) {
				this.members.ForEach ((member) => {
					foreach(Card card in member.cards)
					{
						if(cardIds.Contains(card.iD))
							continue;
						cardIds.Add(card.iD);
					}
				});
			}
			return cardIds.Count;
		}
	}

	private bool cardInList(List<Card> list, Card item)
	{
		foreach(Card c in list)
		{
			if(c.iD == item.iD)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Keeps the first card met for each id, walking members in list order.
	/// </summary>
	public List<Card> allCards{
		get{
			List<Card> result = new List<Card> ();
			if (null != this.members) {
				this.members.ForEach ((member) => {
					foreach(Card card in member.cards)
					{
						if(cardInList(result, card))
							continue;
						result.Add(card);
					}
				});
			}
			return result;
		}		
	}

	/// <summary>
	/// A duplicate object is ignored. Otherwise the explorer is marked owned and its size is added
	/// to the team size.
	/// </summary>
	public void addMember(Explorer item)
	{		
		if (members.Contains(item))
			return;
		item.didGet = true;
		this.members.Add (item);
		this.size += item.size;
	}
	
	public void sort()
	{
		if (this.members.Count > 1) {
			this.members.Sort (new TeamComparer());
		}
	}

	public void setTeamIsNew()
	{
		sendEvent (Event.EVENT.TEAM_UPDATE, new List<Explorer>(), members, new List<Explorer>());
	}
	
	/// <summary>
	/// Looks up by classId, so any explorer with the same classId works as the argument. Members
	/// after the removed one in list order move down one position, never below 1; for example,
	/// positions 1, 2, 3 with the first removed become 1, 2. Returns null when no member matches.
	/// </summary>
	public Explorer removeMember(Explorer item)
	{
		Explorer role = memberByClassId (item.classId);
		if (null != role) {			
			int index = members.IndexOf(role);			
			for(int i = index + 1 ; i < members.Count ; i ++)
			{
				members[i].position = Math.Max(members[i].position-1, 1);
			}			
			this.members.Remove (role);
			this.size -= role.size;
		}
		return role;
	}
	
	public bool containsExplorer(int classId)
	{
		return null != this.memberByClassId (classId);
	}
	
	public Explorer memberByClassId(int classId)
	{
		foreach(Explorer member in this.members)
		{
			if(member.classId == classId)
				return member;
		}
		return null;
	}

	/// <summary>
	/// All three lists are computed before anything changes. Additions are newInfo's own objects.
	/// needUpdateList keeps only members whose updateInfo returned true, and the event is sent only
	/// if some list is non-empty.
	/// </summary>
	public bool update(Team newInfo)
	{
		bool didUpdate = false;
		
		var needDeleteList = members.FindAll ((member) => {
			return null == newInfo.memberByClassId(member.classId);
		});
		
		var needAddList = newInfo.teamMembers.FindAll ((member) => {
			return null == this.memberByClassId(member.classId);
		});
		
		var needUpdateList = members.FindAll ((member) => {
			return null != newInfo.memberByClassId(member.classId);
		});

		foreach (Explorer member in needDeleteList) {
			removeMember(member);
		}
				
		for(int i = 0 ; i < needUpdateList.Count ; i ++)
		{
			 if(!needUpdateList[i].updateInfo(newInfo.memberByClassId(needUpdateList[i].classId)))
			{
				needUpdateList.RemoveAt(i);
				i--;
			}
		}

		for (int i = 0; i < needAddList.Count; i++) {
			addMember(needAddList[i]);
		}

		if (needDeleteList.Count > 0 || needAddList.Count > 0 || needUpdateList.Count > 0) {
			didUpdate = true;
			sendEvent(Event.EVENT.TEAM_UPDATE, needDeleteList, needAddList, needUpdateList);
		}
		return didUpdate;
	}
		
	/// <summary>
	/// The position sent is the removed member's own position, which removeMember leaves unchanged.
	/// </summary>
	public bool requstRemoveMember(Explorer role)
	{
		Explorer removed = removeMember (role);
		if (null == removed) {
			Tools.print("requstRemoveMember-error:"+role.employeeId.ToString());
			return false;
		}
		
		HttpRequestOrder orderToSend = HttpRequestOrder.create (role.knapsackId
		                                     , HttpRequestOrder.REQUEST.TEAM_REMOVE_MEMBER
		                                     , removed.position);		
		orderToSend.setOrderContext (removed);
		orderToSend.send ();
		return true;
	}

	/// <summary>
	/// With a cap of 5: size 3 plus a role of size 2 gives 5, which is not full. A role of size 3
	/// gives 6, which is full.
	/// </summary>
	public bool teamIsFull(Explorer role)
	{
		return (this.size >= 5 || this.size + role.size > 5);
	}

	/// <summary>
	/// Rejects classId -1, a full team or a duplicate classId. The new member's position is the
	/// member count after adding, so with 2 members the newcomer gets position 3.
	/// </summary>
	public bool requestAddMemeber(Explorer role)
	{	
		if (role.classId == -1 || teamIsFull(role) || null != memberByClassId(role.classId))
			return false;
		addMember (role);
		role.position = this.members.Count;
		HttpRequestOrder orderToSend = HttpRequestOrder.create (role.knapsackId
		                                     , HttpRequestOrder.REQUEST.TEAM_ADD_MEMBER
		                                     , role.classId);

		orderToSend.setOrderContext (role);
		orderToSend.send ();
		return true;
	}

	
	Explorer explorerAtPosition(int position)
	{
		foreach(Explorer e in this.members)
		{
			if(e.position == position)
				return e;
		}
		return null;
	}

	/// <summary>
	/// The keys must match those read in the deserialization constructor.
	/// </summary>
	public override void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData (info, context);
		info.AddValue ("size", size);
		info.AddValue ("Id", Id);
		info.AddValue("members", members);
	}
}
