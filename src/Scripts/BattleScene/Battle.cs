// The battle: its players, the cards played and their effects, the socket game with the server, the rewards.
using System;
using System.Collections.Generic;

public class Battle : Thing
{
	public List<Player> gamePlayers {
		get { throw new NotImplementedException(); }
	}

	public List<int> freeCardIdToChoosed {
		get { throw new NotImplementedException(); }
	}

	public float cdForCard {
		get { throw new NotImplementedException(); }
	}

	public int weatherId {
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}

	public void init() {
		throw new NotImplementedException();
	}

	public void clear() {
		throw new NotImplementedException();
	}

	public bool isInBattle() {
		throw new NotImplementedException();
	}

	public void tryToCreateNewGame() {
		throw new NotImplementedException();
	}

	public void requestPVPBattle() {
		throw new NotImplementedException();
	}

	public void requestPVEBattle(int roomId) {
		throw new NotImplementedException();
	}

	public void readPVPNeededContextFromServer(Dictionary<string, object> info) {
		throw new NotImplementedException();
	}

	public void requestRewards() {
		throw new NotImplementedException();
	}

	public void readRewards(Dictionary<string, object> info) {
		throw new NotImplementedException();
	}

	public void gameOver(int winSeatID) {
		throw new NotImplementedException();
	}

	public Player getPlayerBySeatID(int seatID) {
		throw new NotImplementedException();
	}

	public Player getEnemyOfPlayer(int seatID) {
		throw new NotImplementedException();
	}

	public Explorer getExplorerByPosition(int position) {
		throw new NotImplementedException();
	}

	public void playCard(int serialNo, int targetSeatID) {
		throw new NotImplementedException();
	}

	public void playCard(int serialNo, int camp, int position) {
		throw new NotImplementedException();
	}

	public void addCardToEffectContext(Item item) {
		throw new NotImplementedException();
	}

	public Item findTheNeedCardItem(int seatID, int cardId) {
		throw new NotImplementedException();
	}

	public void stopWeather() {
		throw new NotImplementedException();
	}
}
