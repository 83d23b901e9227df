// Stand-in for the game's server: the explorers (employees) and the team.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class Server
    {
        // the server's own numbers for an explorer
        static int bodySize(int id) { return 1 + id % 3; }

        // an explorer's keys (Explorer.updateInfosFromServer)
        static Dictionary<string, object> explorerInfo(Dictionary<string, object> monster, string idKey, int position)
        {
            int id = Convert.ToInt32(monster["ID"]);
            List<int[]> cards = new List<int[]>();
            foreach (string card in (monster.ContainsKey("cards") ? monster["cards"].ToString() : "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                cards.Add(new[] { int.Parse(card) });
            Dictionary<string, object> info = new Dictionary<string, object>
            {
                { idKey, id },
                { "bodysize", bodySize(id) },
                { "unlocktime", 20 + 5 * (id % 10) },
                { "strength", 2 + id % 10 },
                { "fix_cards", cards },
            };
            if (position > 0)
                info["position"] = position;
            return info;
        }

        static List<Dictionary<string, object>> monsters()
        {
            return Tables.query("select ID, cards from monster order by ID");
        }

        // the explorers owned and not in the team
        [Path("game/getMyEmployees")]
        string getMyEmployees(PlayerState player, Dictionary<string, string> query)
        {
            List<object> list = new List<object>();
            foreach (Dictionary<string, object> m in monsters())
            {
                int id = Convert.ToInt32(m["ID"]);
                if (player.employees.Contains(id) && !player.team.Contains(id))
                    list.Add(explorerInfo(m, "item_classid", 0));
            }
            return reply(200, new { employees = list });
        }

        // the explorers not owned yet
        [Path("game/getAllEmployees")]
        string getAllEmployees(PlayerState player, Dictionary<string, string> query)
        {
            List<object> list = new List<object>();
            foreach (Dictionary<string, object> m in monsters())
                if (!player.employees.Contains(Convert.ToInt32(m["ID"])))
                    list.Add(explorerInfo(m, "item_classid", 0));
            return reply(200, new { employees = list });
        }

        [Path("game/getTeamInfo")]
        string getTeamInfo(PlayerState player, Dictionary<string, string> query)
        {
            List<object> members = new List<object>();
            for (int i = 0; i < player.team.Count; i++)
                members.Add(explorerInfo(Tables.query("select ID, cards from monster where ID = " + player.team[i])[0], "classid", i + 1));
            return reply(200, new { members = members });
        }

        static void teamChanged(PlayerState player)
        {
            player.footprints["TEAM"] = player.footprints["MYEMPLOYEE"] = DateTime.UtcNow.Ticks.ToString();
        }

        // an owned explorer joins at the next position while the team's body size stays within TEAM_SIZE
        [Path("game/addTeamMember")]
        string addTeamMember(PlayerState player, Dictionary<string, string> query)
        {
            int classId;
            int.TryParse(value(query, "classid"), out classId);
            if (!player.employees.Contains(classId) || player.team.Contains(classId))
                return reply(404, new { error = "no free explorer " + classId });
            int size = bodySize(classId);
            foreach (int member in player.team)
                size += bodySize(member);
            if (size > PlayerState.TEAM_SIZE)
                return reply(403, new { error = "team is full" });
            player.team.Add(classId);
            teamChanged(player);
            return reply(200, new { });
        }

        // the member at that position leaves; the ones after it move up
        [Path("game/removeTeamMember")]
        string removeTeamMember(PlayerState player, Dictionary<string, string> query)
        {
            int position;
            int.TryParse(value(query, "position"), out position);
            if (position < 1 || position > player.team.Count)
                return reply(404, new { error = "no member at " + position });
            player.team.RemoveAt(position - 1);
            teamChanged(player);
            return reply(200, new { });
        }
    }
}
