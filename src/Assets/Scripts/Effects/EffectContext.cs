/*
 * Carries the effect type, the acting and target seat IDs, and a userInfo list that starts empty
 * and is filled by callers with extra data for the effect.
 */
using System.Collections;

public sealed class EffectContext {
    public Effect.TYPE type;
    public int invokerSeatID = -1;
    public bool invokeByTreasureBox = false;
    public int seatID;
    //context info data structure 
    public ArrayList userInfo; 


    public EffectContext (Effect.TYPE type, int seatID) : this(type, -1, seatID){}

    public EffectContext (Effect.TYPE type, int invokerSeatID,int seatID) {
        this.type = type;
        this.seatID = seatID;
        this.invokerSeatID = invokerSeatID;
        this.userInfo = new ArrayList ();

    }

}
