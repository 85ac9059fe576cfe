/*
 * Runs one of six console mini-games picked at random, with the pick weighted toward games played
 * less often in the current process. start asks PickWeightedGame for a game number, raises that
 * game's play counter and calls the matching game method. Each game reads lines from the console
 * and prints text taken from LocManager through ConsoleHelper. At its end a game may call
 * haogan.change and save, add shop coins (doubled when Program.IsLuckyDay is true) and grant
 * items. The static name and master strings belong to every instance and hold saved values only
 * after initialization runs; some wins also go through RecordWin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace 猫娘
{
    /// <summary>
    /// The field initializers read Program.haogan and Program.days once, when an instance is
    /// constructed, so the games use whatever Program held at that moment.
    /// </summary>
    public class games
    {
        private haogan haogan = Program.haogan;
        private Days days = Program.days;

        /// <summary>
        /// name and master are static, so initialization on any instance changes the text every
        /// instance shows.
        /// </summary>
        private static string name = "猫娘";
        private static string master = "主人";
        /// <summary>
        /// Play counts are indexed by game number minus one. Being static, they are shared by all
        /// instances for the life of the process, and since they start at zero the first pick is
        /// uniform.
        /// </summary>
        private static int[] _gamePlayCount = new int[6];

        /// <summary>
        /// 初始化游戏，从配置文件读取称呼与名字
        /// </summary>
        public void initialization()
        {
            // The localized defaults are set first so a missing file leaves them in place. A file
            // that exists replaces the value with its trimmed text, and the ?? fallback covers a
            // null read.
            name = LocManager.Get("default_name");
            master = LocManager.Get("default_master");
            if (SaveHelper.FileExists("config/call.dat"))
                master = SaveHelper.ReadAllText("config/call.dat")?.Trim() ?? LocManager.Get("default_master");

            if (SaveHelper.FileExists("config/name.dat"))
                name = SaveHelper.ReadAllText("config/name.dat")?.Trim() ?? LocManager.Get("default_name");
        }

        /// <summary>
        /// 游戏入口 - 6种游戏随机触发（带分布均衡）
        /// </summary>
        public void start()
        {
            var rnd = new Random();
            // PickWeightedGame returns 1 to 6, so chosen - 1 indexes _gamePlayCount. The count
            // rises before the game runs, so a game quit at once still counts as played.
            int chosen = PickWeightedGame(rnd);
            _gamePlayCount[chosen - 1]++;

            switch (chosen)
            {
                // Cases 1 and 2 both use GuessGame over the range 1 to 10. Case 1 uses the
                // mem_item_0 name as the hidden boxed item, and case 2 uses the number texts.
                case 1:
                    GuessGame(LocManager.Get("mem_item_0"), 10, false);
                    break;
                case 2:
                    GuessGame(LocManager.Get("game_guess_number_item"), 10, true);
                    break;
                case 3:
                    RockPaperScissors();
                    break;
                case 4:
                    MemoryGame();
                    break;
                case 5:
                    SlotMachine();
                    break;
                case 6:
                    ReactionGame();
                    break;
            }
        }

        // ==================== 加权游戏选择 ====================

        private int PickWeightedGame(Random rnd)
        {
            // 计算总权重 = 各游戏权重之和
            int max = _gamePlayCount.Max();
            // Each game weighs max - count + 1, so the most-played games weigh 1 and a game k
            // plays behind weighs k + 1. For example, counts {2,0,1,2,2,2} give weights
            // {1,3,2,1,1,1} and totalWeight 9.
            int totalWeight = 0;
            for (int i = 0; i < 6; i++)
                totalWeight += max - _gamePlayCount[i] + 1;

            // 累加权重
            int value = rnd.Next(totalWeight);
            // value starts in 0..totalWeight-1 and each step subtracts one weight; the game that
            // takes it below zero is returned. In the example, 0 picks game 1, 1 to 3 pick game 2,
            // 4 and 5 pick game 3, and 6, 7 and 8 pick games 4, 5 and 6.
            for (int i = 0; i < 6; i++)
            {
                value -= max - _gamePlayCount[i] + 1;
                if (value < 0)
                    return i + 1;
            }

            // 兜底
            return rnd.Next(1, 7);
        }

        // ==================== 游戏 1: 猜数字 / 猜物品名 ====================

        private void GuessGame(string itemName, int maxValue, bool isNumberGame)
        {
            Random rnd = new Random();
            // Random.Next excludes its upper bound, so answer is uniform over 1..maxValue
            // inclusive.
            int answer = rnd.Next(1, maxValue + 1);
            // chances drops only on wrong in-range guesses. The reward formulas read it, so its
            // value at the correct guess sets the payout.
            int chances = 5;

            string hint = isNumberGame
                ? LocManager.Get("game_guess_number_clue")
                : LocManager.Get("game_guess_box_clue", itemName);

            ConsoleHelper.WriteCat(LocManager.Get("game_guess_prompt", master, maxValue, hint, master, chances));
            ConsoleHelper.WriteLine();

            Thread.Sleep(800);

            string hint2 = isNumberGame ? LocManager.Get("game_guess_number_hint2") : LocManager.Get("game_guess_box_hint2");
            ConsoleHelper.WriteCat(LocManager.Get("game_guess_prompt2", master, hint2));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            // The loop ends on the exit word, a correct guess or running out of chances. A null
            // from ReadLine, which means input has ended, counts as exit so the loop cannot spin
            // on closed input.
            while (true)
            {
                string input = Console.ReadLine();
                if (input == null || input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_exit_msg", master));
                    ConsoleHelper.WriteLine();
                    return;
                }

                // Non-numbers, values above maxValue and values below 1 get a message and
                // continue, so none of them costs a chance.
                if (!int.TryParse(input, out int guess))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_guess_notnum", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                if (guess > maxValue)
                {
                    ConsoleHelper.WriteCat(LocManager.Get(isNumberGame ? "game_guess_toobig" : "game_guess_box_high", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                if (guess < 1)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_guess_negative", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                if (guess == answer)
                {
                    string timeBonus = "";
                    // A first-try win, with chances still 5, gives haogan 3 and 13 coins. A win
                    // with 1 chance left gives 1 and 5.
                    int affectionBonus = 1 + (chances / 2);
                    int coinsReward = 3 + (chances * 2);

                    // chances of 4 or 5 means the answer came on the first or second guess, and 2
                    // or 3 means the third or fourth. A fifth-guess win gets no bonus text.
                    if (chances >= 4)
                        timeBonus = LocManager.Get("game_guess_perfect");
                    else if (chances >= 2)
                        timeBonus = LocManager.Get("game_guess_fast");

                    ConsoleHelper.WriteSuccess(LocManager.Get("game_guess_win", master) + timeBonus);
                    ConsoleHelper.WriteLine();

                    haogan.change(affectionBonus, true);
                    haogan.save();
                    RecordWin();

                    if (Program.IsLuckyDay())
                    {
                        // The doubling is applied after the base reward is computed, so a
                        // lucky-day first-try win pays 26 coins.
                        coinsReward *= 2;
                        ConsoleHelper.WriteSuccess(LocManager.Get("fortune_lucky"));
                    }

                    ShopManager.AddCoins(coinsReward);
                    return;
                }
                else
                {
                    // chances drops before the check below, so the fifth wrong guess ends the game
                    // with chances at 0.
                    chances--;
                    // The direction comes from comparing guess with answer, and the box variant
                    // uses its own text keys.
                    string h = LocManager.Get(guess < answer ? (isNumberGame ? "game_guess_low" : "game_guess_box_low") : (isNumberGame ? "game_guess_high" : "game_guess_box_high"));

                    if (chances <= 0)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_guess_lose", master, answer));
                        ConsoleHelper.WriteLine();
                        // A loss still changes haogan by 2 and calls Program.FindItemByChance, but
                        // gives no coins and records no win.
                        haogan.change(2, true);
                        haogan.save();
                        Program.FindItemByChance();
                        return;
                    }

                    // h and master are joined into one argument before formatting.
                    ConsoleHelper.WriteCat(LocManager.Get("game_guess_hint", h + master, master, chances));
                    ConsoleHelper.WriteLine();
                }
            }
        }

        // ==================== 游戏 2: 猜拳对决 ====================

        private void RockPaperScissors()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_rps_title", master));
            ConsoleHelper.WriteLine();
            Thread.Sleep(500);

            ConsoleHelper.WriteCat(LocManager.Get("game_rps_prompt"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            // The match is best of three decisive rounds. Draws and unrecognized words repeat
            // without counting, and play stops when either side reaches 2.
            int wins = 0, losses = 0;
            // In this order each index beats the next one cyclically: rock 0 beats scissors 1,
            // scissors 1 beats paper 2, and paper 2 beats rock 0. The result formula and the
            // deliberate-loss pick depend on this order.
            string[] choices = { LocManager.Get("game_rps_rock"), LocManager.Get("game_rps_scissors"), LocManager.Get("game_rps_paper") };

            while (wins < 2 && losses < 2)
            {
                ConsoleHelper.WriteColored(LocManager.Get("game_rps_you"), ConsoleColor.Cyan);
                string input = Console.ReadLine();

                if (input == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_quit_rps", master));
                    ConsoleHelper.WriteLine();
                    return;
                }

                int playerChoice = -1;
                // Matching ignores letter case against the localized choice words, so the input
                // must otherwise equal one of them exactly.
                string lower = input.ToLowerInvariant();
                for (int i = 0; i < choices.Length; i++)
                {
                    if (lower == choices[i].ToLowerInvariant())
                    {
                        playerChoice = i;
                        break;
                    }
                }

                if (playerChoice == -1)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_rps_invalid", master));
                    ConsoleHelper.WriteLine();
                    continue;
                }

                // 猫娘猜拳策略：高亲密度时更常故意犯错，让玩家有机会赢
                int aff = Program.haogan.get();
                int catChoice;

                // The branches are tried in order. At 80 or more, a failed 20% roll still falls to
                // the 8% branch because aff also meets 50. That makes a deliberate loss 20% + 80%
                // × 8% = 26.4% before the uniform pick.
                if (aff >= 80 && rnd.Next(100) < 20)
                {
                    // 亲密时 20% 故意输
                    catChoice = (playerChoice + 1) % 3;
                }
                else if (aff >= 50 && rnd.Next(100) < 8)
                {
                    // 中亲密时 8% 故意输
                    catChoice = (playerChoice + 1) % 3;
                }
                else
                {
                    catChoice = rnd.Next(0, 3);
                }

                ConsoleHelper.WriteColored(LocManager.Get("game_rps_cat", name) + choices[catChoice], ConsoleColor.Yellow);
                ConsoleHelper.WriteLine();
                Thread.Sleep(500);

                // result is 0 for a draw, 1 when the cat's choice wins and 2 when the player wins.
                // For example, player rock 0 against cat scissors 1 gives (0 - 1 + 3) % 3 = 2. The
                // + 3 keeps the left side non-negative, so % never returns a negative value.
                int result = (playerChoice - catChoice + 3) % 3;

                if (result == 0)
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("game_rps_draw"));
                }
                else if (result == 1)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_rps_round_lose", choices[catChoice], choices[playerChoice]));
                    losses++;
                }
                else
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_rps_round_win", choices[playerChoice], choices[catChoice]));
                    wins++;
                }

                ConsoleHelper.WriteLine();
            }

            // The loop only ends by one side reaching 2. An exit returns earlier and gives
            // nothing.
            if (wins >= 2)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("game_rps_win"));
                ConsoleHelper.WriteLine();
                haogan.change(3, true);
                haogan.save();
                Program.FindItemByChance();
                // The prize is 8 coins, or 16 on a lucky day. A lost match gives no coins but
                // still changes haogan by 1.
                int reward = 8;
                if (Program.IsLuckyDay()) reward *= 2;
                ShopManager.AddCoins(reward);
                Program.achievements?.Unlock("game_rps_win");
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("game_rps_lose"));
                ConsoleHelper.WriteLine();
                haogan.change(1, true);
                haogan.save();
            }
        }

        // ==================== 游戏 3: 记忆力挑战 ====================

        private void MemoryGame()
        {
            Random rnd = new Random();
            ConsoleHelper.WriteCat(LocManager.Get("game_mem_title", master));
            ConsoleHelper.WriteLine();
            Thread.Sleep(600);

            ConsoleHelper.WriteCat(LocManager.Get("game_mem_distract"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            Thread.Sleep(400);

            // itemNames and decoys share indices, and decoys[i] supplies the fake names used when
            // itemNames[i] is the answer. The pick below needs each decoy list to be non-empty.
            string[] itemNames = { LocManager.Get("mem_item_0"), LocManager.Get("mem_item_1"), LocManager.Get("mem_item_2"), LocManager.Get("mem_item_3"), LocManager.Get("mem_item_4"), LocManager.Get("mem_item_5"), LocManager.Get("mem_item_6"), LocManager.Get("mem_item_7") };
            string[][] decoys = { LocManager.GetList("mem_decoy_0"), LocManager.GetList("mem_decoy_1"), LocManager.GetList("mem_decoy_2"), LocManager.GetList("mem_decoy_3"), LocManager.GetList("mem_decoy_4"), LocManager.GetList("mem_decoy_5"), LocManager.GetList("mem_decoy_6"), LocManager.GetList("mem_decoy_7") };

            int level = 0;
            int maxLevels = 6;

            // level runs from 1 to 6, and boxCount = 3 + level grows from 4 to 9 boxes.
            while (level < maxLevels)
            {
                level++;
                int boxCount = 3 + level;
                int answerBox = rnd.Next(1, boxCount + 1);
                int itemIdx = rnd.Next(itemNames.Length);
                string answerItem = itemNames[itemIdx];

                // Boxes use indices 1..boxCount, so slot 0 stays null and the listing and the loss
                // summary skip it.
                string[] boxContents = new string[boxCount + 1];
                // used marks real item names already placed this level, so each real name appears
                // at most once.
                bool[] used = new bool[itemNames.Length];
                HashSet<string> usedDecoys = new HashSet<string>();

                for (int i = 1; i <= boxCount; i++)
                {
                    if (i == answerBox)
                    {
                        boxContents[i] = answerItem;
                        used[itemIdx] = true;
                    }
                    else if ((level >= 3 && rnd.Next(100) < 35) || !Enumerable.Range(0, itemNames.Length).Any(k => k != itemIdx && !used[k]))
                    {
                        // A decoy goes in from level 3 with a 35% chance per box, or whenever
                        // every other real item is already placed. At level 6 there are 8
                        // non-answer boxes but only 7 other items, so at least one decoy appears.
                        // The Any check keeps the real-item branch from running with nothing left
                        // to draw.
                        string trickName;
                        // Up to 10 draws try to avoid repeating a decoy within a level; after that
                        // a repeat is accepted. Each decoy is shown with a trailing "?".
                        int att = 0;
                        do
                        {
                            trickName = decoys[itemIdx][rnd.Next(decoys[itemIdx].Length)];
                            att++;
                        } while (usedDecoys.Contains(trickName) && att < 10);

                        usedDecoys.Add(trickName);
                        boxContents[i] = trickName + "?";
                    }
                    else
                    {
                        int otherIdx;
                        // This redraws until it finds an index that is neither the answer nor
                        // already used, and the branch condition guarantees one exists.
                        do { otherIdx = rnd.Next(itemNames.Length); } while (otherIdx == itemIdx || used[otherIdx]);
                        used[otherIdx] = true;
                        boxContents[i] = itemNames[otherIdx];
                    }
                }

                ConsoleHelper.WriteSystem(LocManager.Get("game_mem_level", level, maxLevels, boxCount));
                ConsoleHelper.WriteColored(LocManager.Get("game_mem_hint_box", answerItem), ConsoleColor.Green);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("game_mem_look"));
                Thread.Sleep(300);

                // The answer box is printed green and the others dark gray. The per-box delay
                // shrinks from 140 ms at level 1 to 90 ms at level 6.
                for (int i = 1; i <= boxCount; i++)
                {
                    if (i == answerBox)
                        ConsoleHelper.WriteColored($"  [{i}] {boxContents[i]}", ConsoleColor.Green);
                    else
                        ConsoleHelper.WriteColored($"  [{i}] {boxContents[i]}", ConsoleColor.DarkGray);
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(150 - level * 10);
                }

                // The viewing time is 2500 - level × 300 ms, from 2200 ms at level 1 to 700 ms at
                // level 6. After it, Console.Clear hides the list before the question.
                Thread.Sleep(2500 - level * 300);

                // From level 5 on, an extra message and a 400 ms pause come before the screen
                // clears.
                if (level >= 5)
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_swap"));
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(400);
                }

                Console.Clear();
                ConsoleHelper.WriteCat(LocManager.Get("game_mem_ask", answerItem));
                ConsoleHelper.WriteLine();
                string playerAnswer = Console.ReadLine();

                // level - 1 is the number of levels already cleared. The consolation haogan change
                // and item chance need at least one cleared level.
                if (playerAnswer == LocManager.Get("game_exit"))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_exit_progress", master, level - 1, maxLevels));
                    ConsoleHelper.WriteLine();
                    if (level > 1)
                    {
                        haogan.change(1, true);
                        haogan.save();
                        Program.FindItemByChance();
                    }
                    return;
                }

                // int.TryParse fails on null or non-numeric text, so ended input, text or a wrong
                // box number all end the game as a loss.
                if (int.TryParse(playerAnswer, out int ansBox) && ansBox == answerBox)
                {
                    ConsoleHelper.WriteSuccess(LocManager.Get("game_mem_win", answerBox, answerItem));
                    ConsoleHelper.WriteLine();
                    // Coins, haogan 4, RecordWin and randomgetitem(1) come only after all 6 levels
                    // are cleared. An earlier correct answer just moves to the next level.
                    if (level == maxLevels)
                    {
                        ConsoleHelper.WriteSuccess(LocManager.Get("game_mem_all", maxLevels, master));
                        ConsoleHelper.WriteLine();
                        haogan.change(4, true);
                        haogan.save();
                        RecordWin();
                        int reward = 15;
                        if (Program.IsLuckyDay()) reward *= 2;
                        ShopManager.AddCoins(reward);
                        Program.item.randomgetitem(1);
                    }
                    Thread.Sleep(500);
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_lose", answerBox, answerItem));
                    ConsoleHelper.WriteLine();
                    // This shows up to three non-answer contents taken from indices 1..boxCount,
                    // followed by "...".
                    ConsoleHelper.WriteSystem(LocManager.Get("game_mem_contents", string.Join(", ", boxContents.Where((_, idx) => idx > 0 && idx != answerBox && idx <= boxCount).Take(3)) + "..."));
                    ConsoleHelper.WriteLine();
                    ConsoleHelper.WriteCat(LocManager.Get("game_mem_progress", level - 1, maxLevels));
                    ConsoleHelper.WriteLine();
                    haogan.change(1, true);
                    haogan.save();
                    Program.FindItemByChance();
                    return;
                }
            }
        }

        // ==================== 游戏 4: 老虎机 ====================

        private void SlotMachine()
        {
            Random rnd = new Random();
            // The weights pick indices 0 to 5, so symbols needs at least 6 entries. Index 1 pays
            // as the jackpot symbol and index 0 as the second special one.
            string[] symbols = LocManager.GetList("game_slot_symbols");

            int totalCoins = 0;
            int spins = 3;

            ConsoleHelper.WriteCat(LocManager.Get("game_slot_title", master, spins));
            ConsoleHelper.WriteLine();
            Thread.Sleep(600);

            ConsoleHelper.WriteCat(LocManager.Get("game_slot_rule"));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            for (int spin = 1; spin <= spins; spin++)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("game_slot_spin", spin), ConsoleColor.Cyan);
                Thread.Sleep(500);
                ConsoleHelper.WriteSystem(LocManager.Get("game_slot_spinning"));

                for (int _ = 0; _ < 3; _++)
                {
                    Thread.Sleep(300);
                    ConsoleHelper.WriteColored(".", ConsoleColor.Gray);
                }

                ConsoleHelper.WriteLine();
                Thread.Sleep(300);

                // The weights total 12, so each reel shows index 1 with chance 1/12, index 0 with
                // 3/12 and each other index with 2/12. Three index-1 symbols therefore come up
                // with chance 1/1728.
                int[] weights = { 3, 1, 2, 2, 2, 2 };
                int idx1 = WeightedRandom(rnd, weights);
                int idx2 = WeightedRandom(rnd, weights);
                int idx3 = WeightedRandom(rnd, weights);

                ConsoleHelper.WriteColoredLine($"  {symbols[idx1]} {symbols[idx2]} {symbols[idx3]}", ConsoleColor.Yellow);
                ConsoleHelper.WriteLine();
                Thread.Sleep(400);

                // A triple of index 1 pays 50 coins plus randomgetitem(2) and RecordWin. A triple
                // of index 0 pays 25 plus randomgetitem(1), and any other triple pays 20.
                if (idx1 == idx2 && idx2 == idx3)
                {
                    if (idx1 == 1)
                    {
                        ConsoleHelper.WriteSuccess("  " + LocManager.Get("game_slot_jackpot", master));
                        ConsoleHelper.WriteLine();
                        totalCoins += 50;
                        Program.item.randomgetitem(2);
                        RecordWin();
                    }
                    else if (idx1 == 0)
                    {
                        ConsoleHelper.WriteSuccess("  " + LocManager.Get("game_slot_triple_fish"));
                        ConsoleHelper.WriteLine();
                        totalCoins += 25;
                        Program.item.randomgetitem(1);
                    }
                    else
                    {
                        ConsoleHelper.WriteSuccess("  " + LocManager.Get("game_slot_triple", symbols[idx1]));
                        ConsoleHelper.WriteLine();
                        totalCoins += 20;
                    }
                }
                else if (idx1 == idx2 || idx2 == idx3 || idx1 == idx3)
                {
                    // If idx1 matches either other reel it is the pair; otherwise idx2 and idx3
                    // must match, so idx2 names it. A pair pays 10, 5 or 3 for index 1, index 0 or
                    // any other.
                    int pair = (idx1 == idx2 || idx1 == idx3) ? idx1 : idx2;
                    if (pair == 1)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_pair_cat"));
                        ConsoleHelper.WriteLine();
                        totalCoins += 10;
                    }
                    else if (pair == 0)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_pair_fish"));
                        ConsoleHelper.WriteLine();
                        totalCoins += 5;
                    }
                    else
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_pair", symbols[pair]));
                        ConsoleHelper.WriteLine();
                        totalCoins += 3;
                    }
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("game_slot_miss", name));
                    ConsoleHelper.WriteLine();
                }

                // The continue prompt appears only between spins. The exit word breaks out of the
                // loop rather than returning, so coins won so far are still paid below.
                if (spin < spins)
                {
                    ConsoleHelper.WriteSystem(LocManager.Get("game_slot_continue"));
                    var userInput = Console.ReadLine();
                    if (userInput == LocManager.Get("game_exit"))
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("game_slot_exit", master));
                        ConsoleHelper.WriteLine();
                        break;
                    }
                }
            }

            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            // Doubling applies to the summed total, so 25 becomes 50. haogan changes by 1 whether
            // or not anything was won.
            if (totalCoins > 0)
            {
                if (Program.IsLuckyDay()) totalCoins *= 2;
                ShopManager.AddCoins(totalCoins);
                ConsoleHelper.WriteSuccess(LocManager.Get("game_slot_total", totalCoins, master));
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("game_slot_none"));
            }
            ConsoleHelper.WriteLine();

            haogan.change(1, true);
            haogan.save();
        }

        // ==================== 游戏 5: 反应力测试 ====================

        private void ReactionGame()
        {
            Random rnd = new Random();
            int totalRounds = 3;
            int totalCoins = 0;
            int bestReaction = int.MaxValue;

            ConsoleHelper.WriteCat(LocManager.Get("game_react_title", master));
            ConsoleHelper.WriteLine();
            Thread.Sleep(600);

            ConsoleHelper.WriteCat(LocManager.Get("game_react_rounds", totalRounds));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("game_exit_hint", LocManager.Get("game_exit")));
            ConsoleHelper.WriteLine();

            for (int round = 1; round <= totalRounds; round++)
            {
                ConsoleHelper.WriteColoredLine(LocManager.Get("game_react_round", round), ConsoleColor.Cyan);

                // The wait before the cue is drawn from 1000 to 2999 ms.
                int waitMs = rnd.Next(1000, 3000);
                ConsoleHelper.WriteCat(LocManager.Get("game_react_ready"));
                ConsoleHelper.WriteLine();

                Thread.Sleep(waitMs);

                ConsoleHelper.WriteColored(LocManager.Get("game_react_meow"), ConsoleColor.Yellow);
                // The stopwatch starts right after the cue is printed and stops after ReadLine
                // returns, so the time includes typing and Enter.
                var timer = System.Diagnostics.Stopwatch.StartNew();

                string input = Console.ReadLine();
                if (input == LocManager.Get("game_exit"))
                {
                    // This shows the average coins per completed round. Every finished round adds
                    // at least 1, so totalCoins > 0 implies round > 1 and the division never uses
                    // zero; in round 1, "?" is shown.
                    ConsoleHelper.WriteCat(LocManager.Get("game_react_exit", master, totalCoins > 0 ? ((double)totalCoins / (round - 1)).ToString("F0") : "?"));
                    ConsoleHelper.WriteLine();
                    return;
                }

                timer.Stop();
                int ms = (int)timer.ElapsedMilliseconds;

                string grade;
                int pts;

                // Under 300 ms pays 20 coins, under 500 pays 15, under 800 pays 10, under 1200
                // pays 5 and under 2000 pays 3; anything slower pays 1. For example, 450 ms gives
                // 15.
                if (ms < 300) { grade = LocManager.Get("game_react_sss"); pts = 20; }
                else if (ms < 500) { grade = LocManager.Get("game_react_ss"); pts = 15; }
                else if (ms < 800) { grade = LocManager.Get("game_react_s"); pts = 10; }
                else if (ms < 1200) { grade = LocManager.Get("game_react_a"); pts = 5; }
                else if (ms < 2000) { grade = LocManager.Get("game_react_b"); pts = 3; }
                else { grade = LocManager.Get("game_react_c"); pts = 1; }

                ConsoleHelper.WriteSuccess(LocManager.Get("game_react_score", ms, grade));
                ConsoleHelper.WriteLine();

                // Three rounds pay 3 to 60 coins before doubling, and bestReaction keeps the
                // fastest time across rounds.
                totalCoins += pts;
                if (ms < bestReaction) bestReaction = ms;

                Thread.Sleep(500);
            }

            // This point is reached only after all rounds, because an exit returns early, so
            // bestReaction holds a measured time here.
            ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            if (Program.IsLuckyDay()) totalCoins *= 2;
            ShopManager.AddCoins(totalCoins);
            ConsoleHelper.WriteSuccess(LocManager.Get("game_react_total", totalCoins, bestReaction));
            ConsoleHelper.WriteLine();
            haogan.change(2, true);
            haogan.save();

            // A best time under 500 ms counts as a game win, and under 300 ms it also unlocks
            // reaction_king.
            if (bestReaction < 500) RecordWin();
            if (bestReaction < 300) Program.achievements?.Unlock("reaction_king");
        }

        /// <summary>
        /// Picks an index with probability proportional to its weight by subtracting weights from a
        /// draw in 0..total-1. With {3,1,2,2,2,2}, draws 0 to 2 give 0, 3 gives 1 and 4 to 5 give
        /// 2. With all-zero weights, rnd.Next(0) returns 0, the loop never goes below zero, and the
        /// last index is returned.
        /// </summary>
        private static int WeightedRandom(Random rnd, int[] weights)
        {
            int total = 0;
            foreach (int w in weights)
                total += w;

            int value = rnd.Next(total);
            for (int i = 0; i < weights.Length; i++)
            {
                value -= weights[i];
                if (value < 0)
                    return i;
            }

            return weights.Length - 1;
        }

        // ==================== 游戏辅助 ====================

        /// <summary>
        /// 记录游戏胜利次数，触发成就检查
        /// </summary>
        private void RecordWin()
        {
            // GameWins is saved as soon as it rises, and Unlock of game_10 is called on every
            // counted win from the tenth on. Counted wins come from a correct guess, a full memory
            // clear, a jackpot triple and a best reaction under 500 ms.
            haogan.GameWins++;
            haogan.save();
            if (haogan.GameWins >= 10)
                Program.achievements?.Unlock("game_10");
        }
    }
}
