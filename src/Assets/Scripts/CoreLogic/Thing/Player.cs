/*
 * Represents a seated card player, holding its cards, its explorers and the current curse-weather
 * state. Cards enter through addCard or addCards, which reject duplicates and log each new card in
 * the shared book. They leave through removeCard, randomGetACard or clearAllCards. Whether this
 * player is the acting one is decided by comparing seatID with the center's actor.
 */
using System;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// 牌手
/// </summary>
public class Player : Thing,IElement
{
    /// <summary>
    /// 占坑，本次行动的顺序【前提是玩家的数量ID是以1为开始的】
    /// </summary>
    public int seatID;

    /// <summary>
    /// 名字
    /// </summary>
    public string name;

    /// <summary>
    /// 钻石的数量
    /// </summary>
    public int GEMS;

    /// <summary>
    /// 爆牌的临界点,正常情况下是21点
    /// </summary>
    public int BustPoint;
    /// <summary>
    /// 当前共有多少牌
    /// </summary>
    public int totalCards;

    /// <summary>
    /// 属性值，需要通过创建牌，全部是累加的
    /// </summary>
    public List<Card> cards;

    /// <summary>
    /// 角色列表(考虑到以后的需求，多的角色时候对话战)
    /// </summary>
    public List<Explorer> roles;


    /// <summary>
    /// 当前正在作用的天气技能，-1代表无
    /// </summary>
    public int curseWeatherId;
    /// <summary>
    /// 天气持续时间
    /// </summary>
    public float curseWeatherLeftTime;

    /// <summary>
    /// Taken once from the director's center at construction and used to record each card that
    /// addCard accepts.
    /// </summary>
    Book book;

    public Player(int seatID)
    {
        this.seatID = seatID;
        cards = new List<Card>();
        roles = new List<Explorer>();
        curseWeatherId = -1;
        curseWeatherLeftTime = 0;
        book = Director.Instance.Center.book;
    }

    ~Player()
    {
        cards.Clear();
        roles.Clear();
    }

    public bool isActor()
    {
        return seatID == Director.Instance.Center.actor.seatID;
    }

    /// <summary>
    /// Returns false without touching the list or the book when the card is already held, so the
    /// book logs a card only when it first joins this hand.
    /// </summary>
    public bool addCard(Card item)
    {
        if (containsCard(item))
        {
            return false;
        }
        else
        {
            cards.Add(item);
            book.didGetACard(item.iD, false);
            return true;
        }
    }

    public void addCards(List<Card> items)
    {
        if (null != items) {
            // isActor is computed once before the loop. For any player other than the actor, each
            // card that was really added gets its serial number reset, while rejected duplicates
            // are left alone.
            var isActor = this.isActor();
            items.ForEach((card) => {
                if (addCard(card) && !isActor) {
                    card.reInitCardSerialNo();
                }
            });
        }
    }

    public Card getCardBySerialNo(int serialNo)
    {
        foreach (var card in cards)
        {
            if (serialNo == card.serialNo)
            {
                return card;
            }
        }
        return null;
    }

    public Card removeCard(int cardSerialNo)
    {
        var card = getCardBySerialNo(cardSerialNo);
        if(card != null)
        {
            cards.Remove(card);
        }
        return card;
    }

    public void clearAllCards()
    {
        if (null != cards && cards.Count > 0)
        {
            cards.Clear();
        }
    }

    /// <summary>
    /// A card counts as held if it is the same object or shares a serialNo with any held card, so
    /// two distinct objects with equal serial numbers are duplicates.
    /// </summary>
    public bool containsCard(Card item)
    {
        if (cards.Contains(item))
        {
            return true;
        }
        else
        {
            foreach (var card in cards)
            {
                if (card.serialNo == item.serialNo)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Returns null on an empty hand; with autoRemoved the chosen card is also taken out of the
    /// hand.
    /// </summary>
    public Card randomGetACard(bool autoRemoved = false)
    {
        if (cards.Count <= 0)
        {
            return null;
        }
        else
        {
            int index = cards.Count <= 1 ? 0 : Tools.random(0, cards.Count - 1);
            var card = cards[index];
            if (autoRemoved)
            {
                cards.Remove(card);
            }
            return card;
        }
    }

    public void addExplorer(Explorer item)
    {
        roles.Add(item);
    }

    /// <summary>
    /// Returns the first explorer whose position matches, or null if none does.
    /// </summary>
    public Explorer getExplorerByPosition(int position)
    {
        foreach (Explorer item in roles)
        {
            if (position == item.position)
            {
                return item;
            }
        }
        return null;
    }


    /// <summary>
    /// Double dispatch: the visitor applies its effect to this player with the given context.
    /// </summary>
    public void accept(IVisitor visitor, System.Collections.ArrayList context)
    {
        visitor.executeEffect(this, context);
    }

    public void accept(IVisitor visitor, Card item)
    {
    }
}
