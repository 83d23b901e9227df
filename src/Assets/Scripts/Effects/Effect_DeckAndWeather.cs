/*
 * Battle effects that change players' decks and the weather. TransferEffect turns a
 * C_INVALID_PLAY_CARD event's seat and card into the matching deck Item, or a new one at the
 * origin, before passing the event on. SwapDeckEffect exchanges two players' card lists and
 * animates each old deck Item flipping into the other side's card before joining the other deck.
 * WeatherEffect stops the current weather and starts the new one, chosen from the private KIND
 * enum, and WashAwayDeckEffect empties a player's cards and sweeps its deck Items and flood
 * picture away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TransferEffect : Effect {

	public TransferEffect()
	{

	}

    public override void executeEffect(IElement e, ArrayList context)
    {
        Event evt = context[0] as Event;
        // Only this event is rewritten; any other passes on unchanged.
        if (evt.name == Event.EVENT.C_INVALID_PLAY_CARD)
        {
            int seatID = Extension.toInt(evt.userInfo[0]);
            Card card = evt.userInfo[1] as Card;
            Item item = getBattleMgr().findTheNeedCardItem(seatID, card.iD);
            if (null == item)
            {
                item = new Item(card, true);
                item.localPosition = Vector3.zero;
            }
            item.seatID = seatID;
            // userInfo is reused: afterwards it holds just the Item, carrying the seat in its
            // seatID.
            evt.userInfo.Clear();
            evt.userInfo.Add(item);
        }
        sendEvent(evt);
    }

}

public class TrashEffect : Effect {

	public TrashEffect()
	{

	}

}

public class SwapDeckEffect :  Effect
{

	public SwapDeckEffect()
	{

	}
	 
    public override void executeEffect(IElement e, ArrayList context)
    {
        // Context layout: [0] owner seat, [1] cards the owner gets, [2] target seat, [3] cards the
        // target gets.
        int ownerSeatID = Extension.toInt(context[0]);
        int targetSeatID = Extension.toInt(context[2]);
        List<Card> ownerCards = context[1] as List<Card>;
        List<Card> targetCards = context[3] as List<Card>;

        // Nothing happens only when both lists are empty; one empty side still swaps.
        if (ownerCards.Count <= 0 && targetCards.Count <= 0)
        {
            return;
        }
        Player owner = getBattleMgr().getPlayerBySeatID(ownerSeatID);
        Player target = getBattleMgr().getPlayerBySeatID(targetSeatID);
        owner.clearAllCards();
        target.clearAllCards();
        owner.addCards(ownerCards);
        target.addCards(targetCards);
        BattleSceneController controller = getBattleSceneController();
        DeckLayer ownerDeck = controller.deckBySeatID(ownerSeatID);
        DeckLayer targetDeck = controller.deckBySeatID(targetSeatID);
        List<Item> ownerList = ownerDeck.clearAllCards();
        List<Item> targetList = targetDeck.clearAllCards();
        // The owner's old Items fly to the target deck showing the target's new cards and the
        // target's fly the other way, so each Item ends in the deck whose cards it shows.
        swapCards(ownerDeck, ownerList, targetCards, targetDeck);
        swapCards(targetDeck, targetList, ownerCards, ownerDeck);

    }
    private void swapCards(DeckLayer ownerDeck, List<Item> list, List<Card> newCards, DeckLayer targetDeck)
    {
        // isActor is the destination's: a face shows only when the card lands in the actor's deck;
        // scaler is the source's, 1 for the actor's deck and 0.59 otherwise.
        bool isActor = targetDeck.isActorDeck();
        Vector3 scaler = ownerDeck.isActorDeck()?Vector3.one:new Vector3(0.59f,0.59f,1);

        if (null != list && list.Count > 0)
        {
            int n = 0;
            for (int i = 0; i < list.Count; i++)
            {
                Item item = list[i];
                // An Item without a node is skipped without using a card, and Items past the new
                // card count are not re-added. E.g. 5 Items, 3 cards: the first three with nodes
                // move.
                if (null == item.node || n >= newCards.Count)
                {
                    continue;
                }
                animateCard(item, newCards[n++], isActor, targetDeck, scaler);
            }

        }

    }
    private void animateCard(Item item, Card card, bool isActor, DeckLayer targetDeck, Vector3 scaler)
    {
        item.cardItem = card;
        // Grow 0.3 past the base scale while moving up 10, squash to 0.1 wide, swap the face,
        // widen back, join the deck. E.g. 0.59 base: 0.89, then 0.1 by 0.59, then 0.59.
        Scale scale1 = new Scale(0.2f, new Vector3(scaler.x + 0.3f, scaler.y + 0.3f, 1));
        Move move = new Move(0.2f, item.node.transform.localPosition + new Vector3(0, 10, 0), true);
        Scale scale2 = new Scale(0.1f, new Vector3(0.1f, scaler.y, 1));
        Scale scale3 = new Scale(0.15f, scaler);
        CallFunc cCallFunc1 = new CallFunc(delegate
        {

            if (isActor)
            {
                item.node.GetComponent<CardSprite>().showCardContent(card.icon, card.name, card.typeIcon());

            }
            else
            {
                item.node.GetComponent<CardSprite>().showCardBack();
            }
        });
        CallFunc cCallFunc2 = new CallFunc(delegate
        {

            targetDeck.addItem(item);

        });
        item.node.runAction(new Sequence(scale1, move, scale2, cCallFunc1, scale3, cCallFunc2));

    }
}

public class WeatherEffect : Effect
{

	public WeatherEffect()
	{

	}
    
    public override void executeEffect(IElement e, ArrayList context)
    {
        KIND from = (KIND)Extension.toInt(context[0]);
        KIND to = (KIND)Extension.toInt(context[1]);
        // Stored before the early return, so it holds the target kind even when nothing changes.
        getBattleMgr().weatherId = (int)to;
        if (from == to)
        {
            Debug.Log("the same weather!!");
            nextEffect();
            return;
        }
        
        WEATHER.Weather stoper = create(from);
        stoper.player = e as Player;
        stoper.stop(context);
        // A negative id means no new weather: the old one is stopped and the chain continues here;
        // otherwise the new weather's execute gets the same context.
        if ((int)to >= 0)
        {
            var weather = create(to);
            weather.player = e as Player;
            weather.execute(context);
        }
        else
        {
            Debug.Log("there is no weather!!");
            nextEffect();
        }

    }
    /// <summary>
    /// Any unlisted id, negatives included, yields a base WEATHER.Weather, so stop and execute
    /// always get an object.
    /// </summary>
    private WEATHER.Weather create(KIND weatherId)
    {
        WEATHER.Weather weather = null;
        switch (weatherId)
        {

            case KIND.SUNNY:
                weather = new WEATHER.Sunny();
                break;
            case KIND.SCORCHING_SUN:
                 weather = new WEATHER.ScorchingSun();
                break;
            case KIND.HEAVY_RAIN:
                 weather = new WEATHER.HeavyRain();
                break;
            case KIND.HEAVY_SNOW:
                 weather = new WEATHER.HeavySnow();
                break;
            case KIND.TYPHOON:
                 weather = new WEATHER.Typhoon();
                break;
            case KIND.HAZE:
                 weather = new WEATHER.Haze();
                break;
            case KIND.GOLDEN_RAIN:
                 weather = new WEATHER.GoldenRain();
                break;
            case KIND.FIREBALL_RAIN:
                 weather = new WEATHER.FireballRain();
                break;
            case KIND.HAIL_RAIN:
                 weather = new WEATHER.HailRain();
                break;
            case KIND.THUNDERBALT_DISASTER:
                 weather = new WEATHER.ThunderbaltDisaster();
                break;

        }
        return weather ?? new WEATHER.Weather();
    }

    /// <summary>
    /// The integers in context map by this order from 0: THUNDERBALT_DISASTER is 7, HAIL_RAIN 8,
    /// FIREBALL_RAIN 9; reordering changes which weather a number picks.
    /// </summary>
    private enum KIND
    {
        SUNNY,
        SCORCHING_SUN,
        HEAVY_RAIN,
        HEAVY_SNOW,
        TYPHOON,
        HAZE,
        GOLDEN_RAIN,
        THUNDERBALT_DISASTER,
        HAIL_RAIN,
        FIREBALL_RAIN,
    }
}


public class WashAwayDeckEffect : Effect
{
	public WashAwayDeckEffect()
	{

	}
    
    public override void executeEffect(IElement e, ArrayList context)
    {
        var player = e as Player;
        BattleSceneController controller = getBattleSceneController();
        player.clearAllCards();
        // The deck follows the player's side; if it is missing the cards are still cleared but
        // nothing animates.
        DeckLayer targetDeck = player.isActor() ? controller.OwnerDeck : controller.EnemyDeck;
        if (null != targetDeck)
        {
            washAwayCards(targetDeck, targetDeck.clearAllCards());
        }

    }
    private void washAwayCards(DeckLayer targetDeck, List<Item> list)
    {
        bool isActor = targetDeck.isActorDeck();
        if (null != list && list.Count > 0)
        {
            foreach (Item child in list)
            {
                GameObject cardNode = child.node;
                if (null == cardNode)
                {
                    continue;
                }
                // Each card rises 10, wobbles by a random Tools.random(-10, 10) angle and back,
                // then a wider one from (-40, 40), slides 400 left and 60 down on the actor's deck
                // or up otherwise, and is destroyed.
                Move m1 = new Move(0.1f, cardNode.transform.localPosition + new Vector3(0, 10, 0), true);
                int angle = Tools.random(-10, 10);

                Rotate r1 = new Rotate(0.1f, new Vector3(0, 0, angle), true);
                Rotate r2 = new Rotate(0.1f, new Vector3(0, 0, -angle), true);
                angle = Tools.random(-40, 40);
                Rotate r3 = new Rotate(0.2f, new Vector3(0, 0, angle), true);
                Rotate r4 = new Rotate(0.2f, new Vector3(0, 0, -angle), true);
                Move m2 = new Move(0.5f, cardNode.transform.localPosition + new Vector3(-400, isActor ? -60 : 60, 0), true);
                CallFunc func = new CallFunc(delegate
                {
                    Object.Destroy(cardNode);
                });

                cardNode.runAction(new Sequence(m1, r1, r2, r3, r4, m2, func));

            }

        }
        // The flood's Move offset is its negative height on the actor's deck or 0.231 of its
        // height otherwise, then it is destroyed; e.g. height 200 gives -200 or 46.2.
        Transform floodNode = targetDeck.transform.FindChild("flood");
        if (null != floodNode)
        {
            Vector2 size = floodNode.GetComponent<RectTransform>().sizeDelta;
            Vector3 offset = Vector3.zero;
            if (isActor)
            {
                offset = new Vector3(0, -1 * size.y, 0);
            }
            else
            {
                offset = new Vector3(0, size.y * 0.231f, 0);
            }
            Move m = new Move(1.4f, offset, true);
            CallFunc func = new CallFunc(delegate
            {
                Object.Destroy(floodNode.gameObject);
            });

            floodNode.gameObject.runAction(new Sequence(m, func));
        }

    }
}
