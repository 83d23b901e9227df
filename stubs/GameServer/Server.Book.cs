// Stand-in for the game's server: the book (gallery) and the achievements.
using System;
using System.Collections.Generic;

namespace GameServer
{
    public partial class Server
    {
        // the rows of the Achievements table: id, subid, milestone, rewards (GAS, COIN, MONEY)
        static readonly int[][] achievements =
        {
            new[] { 1, 1, PlayerState.MILESTONE, 0, 100, 0 },
            new[] { 1, 2, PlayerState.MILESTONE, 20, 200, 0 },
            new[] { 2, 1, 3, 10, 0, 0 },
            new[] { 3, 1, 1, 0, 50, 0 },
            new[] { 3, 2, 10, 0, 0, 5 },
        };

        [Path("game/loadGallery")]
        string loadGallery(PlayerState player, Dictionary<string, string> query)
        {
            return reply(200, new { save = player.gallery });
        }

        [Path("game/saveGallery")]
        string saveGallery(PlayerState player, Dictionary<string, string> query)
        {
            player.gallery = value(query, "save");
            player.footprints["BOOK"] = DateTime.UtcNow.Ticks.ToString();
            return reply(200, new { });
        }

        // achievement 1/n: the exploration of chapter n; 2/1: the explorers owned; 3/n: the battles won
        static int achievementProcess(PlayerState player, int[] row)
        {
            int process = player.battlesWon;
            if (1 == row[0])
                player.chapterProcess.TryGetValue(row[1], out process);
            else if (2 == row[0])
                process = player.employees.Count;
            return Math.Min(process, row[2]);
        }

        static string achievementsProgress(PlayerState player)
        {
            return string.Join(",", Array.ConvertAll(achievements, row => achievementProcess(player, row)));
        }

        // the other parts move the progress: the footprint follows
        void checkAchievementProgress(PlayerState player)
        {
            string progress = achievementsProgress(player);
            if (player.achievementsSent != null && player.achievementsSent != progress)
            {
                player.achievementsSent = progress;
                player.footprints["ACHIEVEMENT"] = DateTime.UtcNow.Ticks.ToString();
            }
        }

        [Path("game/getAchievements")]
        string getAchievements(PlayerState player, Dictionary<string, string> query)
        {
            List<object> list = new List<object>();
            string[] types = { "GAS", "COIN", "MONEY" };
            for (int i = 0; i < achievements.Length; i++)
            {
                int[] row = achievements[i];
                Dictionary<string, int> rewards = new Dictionary<string, int>();
                for (int t = 0; t < types.Length; t++)
                    if (row[3 + t] > 0)
                        rewards[types[t]] = row[3 + t];
                int process = achievementProcess(player, row);
                list.Add(new
                {
                    achieve_id = row[0],
                    achieve_subid = row[1],
                    process = process,
                    milestone = row[2],
                    isfinish = process >= row[2],
                    isreward = player.achievementsClaimed.Contains(row[0] + "/" + row[1]),
                    item_order = i + 1,
                    rewards = rewards,
                });
            }
            player.achievementsSent = achievementsProgress(player);
            return reply(200, new { achievements = list });
        }

        // pays the reward once, when the achievement is finished
        [Path("game/claimAchievementReward")]
        string claimAchievementReward(PlayerState player, Dictionary<string, string> query)
        {
            string key = value(query, "achieve_id") + "/" + value(query, "achieve_subid");
            int[] row = Array.Find(achievements, r => r[0] + "/" + r[1] == key);
            if (row == null)
                return reply(404, new { error = "no achievement " + key });
            if (achievementProcess(player, row) < row[2] || player.achievementsClaimed.Contains(key))
                return reply(403, new { error = "nothing to claim for " + key });
            player.achievementsClaimed.Add(key);
            player.gas += row[3];
            player.coin += row[4];
            player.money += row[5];
            player.footprints["ACHIEVEMENT"] = DateTime.UtcNow.Ticks.ToString();
            return reply(200, new { });
        }
    }
}
