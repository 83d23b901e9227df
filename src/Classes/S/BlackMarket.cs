// The black market's store: its goods by page, and the requests to buy and sell there.
using System;
using System.Collections.Generic;

public class BlackMarket : Thing {
	public int totalItems {
		get { throw new NotImplementedException(); }
	}

	public override bool checkLastUpdateTimeStamp(string newFootprint) {
		throw new NotImplementedException();
	}

	public override void updateCahce() {
		throw new NotImplementedException();
	}

	public void readInfoFromServer(Dictionary<string, object> info) {
		throw new NotImplementedException();
	}

	public void sendRequestSellItem(Goods goods) {
		throw new NotImplementedException();
	}

	public void sendRequestBuyItem(Goods goods, int tabIndex) {
		throw new NotImplementedException();
	}
}
