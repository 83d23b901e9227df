/*
 * Marks one explorer of the player passed in, chosen by slot context[0], as SUNSTROKE and plays
 * the sunstroke look. After context[1] / 1000 (2000 gives 2) it restores NORMAL only if still
 * SUNSTROKE, and it always calls recoverFromSunstroke.
 */
using System.Collections;
using PELVABEX;

public class SunstrokeEffect : Effect
{
    public override void executeEffect(IElement e, ArrayList context)
    {
        Player player = e as Player;
        int position = player.seatID * 10 + context[0].toInt();
        Explorer role = player.getExplorerByPosition(position);

        BattleSceneController controller = getBattleSceneController();
        role.status = Explorer.STATUS.SUNSTROKE;
        float second = context[1].toFloat() / 1000f;
        controller.explorerSprite(role).GetComponent<ExplorerSprite>().sunstroke();
        new PELVABEX.Timer(second, delegate
        {
            // A different status set meanwhile is kept, while the sprite always recovers.
            if (role.status == Explorer.STATUS.SUNSTROKE)
                role.status = Explorer.STATUS.NORMAL;
            controller.explorerSprite(role).GetComponent<ExplorerSprite>().recoverFromSunstroke();
        }).start();
    }
}
