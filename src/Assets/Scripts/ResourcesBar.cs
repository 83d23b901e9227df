/*
 * Displays the player's coin, gas and Pelvabex counts and animates changes to them. Start fills
 * the three IconAndNumber nodes from the actor. The update methods either set a value or, with
 * delta, add to the number currently shown, clamped at zero. Clicking a resource opens a
 * RechargePanel scrolled to that money type.
 */
using UnityEngine;

public class ResourcesBar : MonoBehaviour
{
    /// <summary>
    /// When it is not NONE, onClick opens the recharge panel raised by 100.
    /// </summary>
    public Navigation.BUTTON selectedBtn = Navigation.BUTTON.NONE;

	// Use this for initialization
	void Start ()
	{
        Actor actor = Director.Instance.Center.actor;
        updateCoin(actor.money(Actor.MONEY.COIN));
        updateGas(actor.money(Actor.MONEY.GAS));
        updatePelvabex(actor.money(Actor.MONEY.PELVABEX));
	}

    /// <summary>
    /// Index order is Gas, Coin, Pelvabex; an index out of range gives Vector3.zero.
    /// </summary>
    public Vector3 offsetAtIndex(int index)
    {
        string[] nodeNames = { "Gas", "Coin", "Pelvabex" };
        if(index >= 0 && index < nodeNames.Length)
        {
            return transform.FindChild(nodeNames[index]).position;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Adds delta to the number shown, not to the actor's balance, clamped at zero: 120 shown with
    /// delta -150 becomes 0. The icon then scales to 1.3 and back over 0.2 seconds.
    /// </summary>
    public void updateResourceAtIndex(int index, int delta)
    {
        string[] nodeNames = { "Gas", "Coin", "Pelvabex" };
        if (index >= 0 && index < nodeNames.Length)
        {
            IconAndNumber icon = transform.FindChild(nodeNames[index]).GetComponent<IconAndNumber>();
            icon.updateText(Mathf.Max(0, delta + icon.text.toInt()));
            Scale scaleTo = new Scale(0.1f, new Vector3(1.3f, 1.3f, 1f));
            Scale scaleBack = new Scale(0.1f, Vector3.one);
            icon.gameObject.runAction(new Sequence(scaleTo, scaleBack));
        }
    }

    /// <summary>
    /// Sets the counter to the actor's current balance with animation; other types do nothing.
    /// </summary>
    public void updateResources(Actor.MONEY type)
    {
        Actor actor = Director.Instance.Center.actor;
        switch(type)
        {
            case Actor.MONEY.GAS:
                {
                    updateGas(actor.money(Actor.MONEY.GAS), false, true);
                }
                break;
            case Actor.MONEY.COIN:
                {
                    updateCoin(actor.money(Actor.MONEY.COIN), false, true);
                }
                break;
            case Actor.MONEY.PELVABEX:
                {
                    updatePelvabex(actor.money(Actor.MONEY.PELVABEX), false, true);
                }
                break;
            default:
                break;
        }
    }

    public void updateCoin(int newValue, bool delta = false)
    {
        updateCoin(newValue, delta, false);
    }

    /// <summary>
    /// With delta, newValue is added to the number shown: 50 shown and newValue 20 give 70.
    /// </summary>
    public void updateCoin(int newValue, bool delta, bool aniamte)
    {
        IconAndNumber Coin = transform.FindChild("Coin").GetComponent<IconAndNumber>();
        if (delta)
        {
            newValue = Mathf.Max(0, newValue + Coin.text.toInt());
        }
        Coin.updateText(newValue, aniamte);
    }

    public void updateGas(int newValue, bool delta = false)
    {
        updateGas(newValue, delta, false);
    }
    public void updateGas(int newValue, bool delta, bool aniamte)
    {
        IconAndNumber Gas = transform.FindChild("Gas").GetComponent<IconAndNumber>();
        if (delta)
        {
            newValue = Mathf.Max(0, newValue + Gas.text.toInt());
        }
        Gas.updateText(newValue, aniamte);
    }

    /// <summary>
    /// A copy of the gas icon shows the difference, so 80 going to 50 reads -30. The copy loses its
    /// add button and text background, grows while moving, then rises while fading and is
    /// destroyed. The real counter jumps to newValue at once.
    /// </summary>
    public void reduceGasToValue(int newValue)
    {
        IconAndNumber Gas = transform.FindChild("Gas").GetComponent<IconAndNumber>();
        int delta = newValue - Gas.text.toInt();
        GameObject copyItem = Gas.copyToNode(transform);
        Destroy(copyItem.transform.FindChild("add").gameObject);
        Destroy(copyItem.transform.FindChild("textBackground").gameObject);
        IconAndNumber copy = copyItem.GetComponent<IconAndNumber>();
        copy.align = TextAnchor.MiddleLeft;
        copy.updateText(delta.ToString());
        Scale scale = new Scale(0.5f, new Vector3(1.3f, 1.3f, 1f));
        Move move1 = new Move(0.5f, copyItem.transform.localPosition + new Vector3(60, -20), true);
        Move move2 = new Move(0.5f, copyItem.transform.localPosition + new Vector3(60, 50), true);
        Fade fade = new Fade(0.5f, 0.1f);
        CallFunc remove = new CallFunc(() => {
            Destroy(copyItem);
        });
        copyItem.runAction(new Sequence(new EaseExponentialOut(new Spawn(scale, move1)), new EaseExponentialIn(new Spawn(move2, fade)), remove));
        Gas.updateText(newValue);
    }

    public void updatePelvabex(int newValue, bool delta = false)
    {
        updatePelvabex(newValue, delta, false);
    }

    public void updatePelvabex(int newValue, bool delta, bool aniamte)
    {
        IconAndNumber Pelvabex = transform.FindChild("Pelvabex").GetComponent<IconAndNumber>();
        if (delta)
        {
            newValue = Mathf.Max(0, newValue + Pelvabex.text.toInt());
        }
        Pelvabex.updateText(newValue, aniamte);
    }

    /// <summary>
    /// Only one RechargePanel child of the parent may exist. The clicked index is cast directly to
    /// Actor.MONEY as the group to scroll to.
    /// </summary>
    public void onClick(int index)
    {
        SoundManager.instance.playSound(AppConfig.SOUND_BUTTON_CLICK);
        if(null != transform.parent.FindChild("RechargePanel"))
        {
            return;
        }
        float offset = (selectedBtn != Navigation.BUTTON.NONE) ? 100 : 0;
        RechargePanel.create(transform.parent, offset, 0, (Actor.MONEY)index);
	}
}
