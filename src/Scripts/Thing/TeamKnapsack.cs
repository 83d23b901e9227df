/*
 * Holds the player's owned explorers and a second list of explorers not yet owned, both kept in
 * sync with server replies. updateInfosFromServer merges a fresh owned list into the cached one,
 * and didGetExplorersWithNotGet rebuilds the not-owned list. Both lists are matched by classId.
 * Whenever an explorer becomes owned or sits in the actor's team, it is pruned from the not-owned
 * list. Both lists are serialized, and updateCahce picks which request to send based on whether
 * the not-owned list is filled yet.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;

[Serializable]
public class TeamKnapsack : Thing
{
	private List<Explorer> explorers;
	public List<Explorer> explorersNotHas;

	public TeamKnapsack ():base()
	{
		// recover may fill the fields first. Any list still null afterwards is replaced with an
		// empty one, so the lookups and loops below can run without null checks.
		recover<TeamKnapsack> (this);
		explorers = explorers == null ? new List<Explorer> () : explorers;
		explorersNotHas = explorersNotHas == null ? new List<Explorer> () : explorersNotHas;		
	}

	/// <summary>
	/// If info is null, both lists stay null.
	/// </summary>
	protected TeamKnapsack (SerializationInfo info, StreamingContext context) : base(info, context)
	{
		if(info != null)
		{
			explorers = info.GetValue ("explorers", typeof(List <Explorer>)) as List<Explorer>;
			explorersNotHas = info.GetValue ("explorersNotHas", typeof(List <Explorer>)) as List<Explorer>;
		}
	}

	public List<Explorer> allExplorers {
		get {
			return this.explorers;
		}
	}
	
	/// <summary>
	/// Each entry is the result of copy() cast with as, so a copy that is not an Explorer shows up
	/// as a null entry.
	/// </summary>
	public List<Explorer> copyAllExplorers {
		get {
			List<Explorer> list = new List<Explorer> ();
			foreach (Explorer it in explorers) {
				list.Add (it.copy () as Explorer);
			}
			return list;
		}
	}

	public Explorer findRoleByClassId(int classId)
	{
		foreach (Explorer role in this.explorers) {
			if(role.classId == classId)
				return role;
		}
		return null;
	}
	
	public Explorer findExplorerNotGetByClassId(int classId)
	{
		foreach (Explorer role in this.explorersNotHas) {
			if(role.classId == classId)
				return role;
		}
		return null;
	}
	
	/// <summary>
	/// Any explorer whose classId matches a team member is taken off the not-owned list. With a
	/// null or empty team, or an empty not-owned list, nothing changes.
	/// </summary>
	public void filterExplorersInTeam(Team team)
	{
		if (null == team || team.isEmpty || null == explorersNotHas || explorersNotHas.Count <= 0)
			return;
		team.teamMembers.ForEach ((member) => 
		                          {
			Explorer role = findExplorerNotGetByClassId(member.classId);
			if(null != role)
			{
				this.explorersNotHas.Remove(role);
			}
		});
	}
	
	public override void GetObjectData (SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData (info, context);
		info.AddValue ("explorers", explorers);
		info.AddValue("explorersNotHas", explorersNotHas);
	}

	public override bool checkLastUpdateTimeStamp (string newTimeStamp)
	{
		if (!base.checkLastUpdateTimeStamp (newTimeStamp))
			return false;
		HttpRequestOrder.create (HttpRequestOrder.REQUEST.KNAPSACK_EMPLOYEES).send ();
		return true;
	}
	
	/// <summary>
	/// An empty not-owned list asks for the full employee list. Once the list is filled, only the
	/// footprint request is sent.
	/// </summary>
	public override void updateCahce ()
	{	
		if (null == this.explorersNotHas || this.explorersNotHas.Count <= 0) {
			HttpRequestOrder.create (HttpRequestOrder.REQUEST.KNAPSACK_ALL_EMPLOYEES).send ();
		} else {
			HttpRequestOrder.create (HttpRequestOrder.REQUEST.FOOTPRINT_EMPLOYEES, "MYEMPLOYEE").send ();
		}
	}
		
	/// <summary>
	/// The not-owned list is rebuilt from scratch. Each entry is flagged didGet = false, then
	/// entries already in the actor's team are removed, and then the footprint request follows.
	/// </summary>
	public void didGetExplorersWithNotGet(Dictionary<string, object> info)
	{		
		explorersNotHas.Clear ();
		var list = info ["employees"] as List<object>;
		foreach (Dictionary<string, object> dic in list) {
			int classId = dic ["item_classid"].toInt ();
			if(classId == 1009) continue;
			Explorer role = new Explorer(classId, dic["item_classid"].toInt());
			role.didGet = false;
			role.updateInfosFromServer(dic);
			this.explorersNotHas.Add(role);
		}
		this.filterExplorersInTeam (Director.Instance.Center.actor.team);
		HttpRequestOrder.create (HttpRequestOrder.REQUEST.FOOTPRINT_EMPLOYEES, "MYEMPLOYEE").send ();
	}
	
	/// <summary>
	/// Merges by classId. Cached explorers missing from the reply are removed. New ones are added
	/// as owned, recorded in the book and dropped from the not-owned list. Existing ones are
	/// updated in place and counted only when updateData reports a change. The event is always
	/// sent, with the lists in the order deleted, updated, added.
	/// </summary>
	public override void updateInfosFromServer (Dictionary<string, object> info)
	{
		List<Explorer> newExplorers = new List<Explorer> ();
		List<object> list = info ["employees"] as List<object>;
		foreach (Dictionary<string, object> dic in list) {
			int classId = dic ["item_classid"].toInt ();
			if(classId == 1009) continue;
			Explorer role = new Explorer(classId, dic["item_classid"].toInt());
			role.updateInfosFromServer(dic);
			newExplorers.Add(role);
		}
			
		// Whatever remains in this copy after ExceptWith is removed from explorers and reported as
		// deleted.
		List<Explorer> needDeleteList = new List<Explorer> (explorers);
		if (needDeleteList.Count > 0) {
			needDeleteList.ExceptWith (newExplorers);
			foreach (Explorer role in needDeleteList) {
				this.explorers.Remove (role);
			}
		}
		List<Explorer> addNewExplorerList = new List<Explorer> ();
		List<Explorer> needUpdateList = new List<Explorer> ();
		Book book = Director.Instance.Center.book;
		foreach (Explorer role in newExplorers) {
			role.didGet = true;
			Explorer oldRole = findRoleByClassId (role.classId);
			if (null == oldRole) {
				this.explorers.Add (role);				
				addNewExplorerList.Add (role);
				book.didGetAExplorer (role.classId, true);
				Explorer oldAtNotGet = findExplorerNotGetByClassId (role.classId);
				if (null != oldAtNotGet) {
					this.explorersNotHas.Remove (oldAtNotGet);
				}
			} else {
				if(oldRole.updateData (role)){
					needUpdateList.Add(oldRole);
				}
			}
		}		
		// The book is saved only when explorers were added, and this object is saved on any
		// change.
		if (needDeleteList.Count > 0 || addNewExplorerList.Count > 0 || needUpdateList.Count > 0) {
			if(addNewExplorerList.Count > 0)
				book.save();
			save ();			
		}
		sendEvent (Event.EVENT.TEAM_KNAPSACK_UPDATE, needDeleteList, needUpdateList, addNewExplorerList);
	}	
}
