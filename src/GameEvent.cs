/*
 * Holds the random story events and plays them, along with a few one-off cat lines.
 * RandomEvents.Initialize fills two static pools of GameEvent records. TriggerDailyEvent is gated
 * by MarkerManager.CheckDaily("daily_event"). It picks the daily pool with 75% chance and the rare
 * pool otherwise, then draws one event by weight. PlayEvent prints the event's localized text and
 * applies its affection, coin and item effects through Program.haogan, ShopManager and
 * Program.item. Nothing is played until Initialize has filled both pools.
 * CheckInteractionMilestone and CheckLateNight print extra cat lines at set action counts and at
 * late hours.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// Plain data for one event. A zero AffectionDelta, CoinReward or ItemQty means that effect is
    /// skipped in PlayEvent.
    /// </summary>
    public class GameEvent
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CatLine { get; set; }
        public int AffectionDelta { get; set; }
        public int CoinReward { get; set; }
        /// <summary>
        /// The default of -1 means the event touches no item, because PlayEvent only acts when
        /// ItemId &gt;= 0.
        /// </summary>
        public int ItemId { get; set; } = -1;
        /// <summary>
        /// A positive value is given to the player and a negative value is taken from the
        /// inventory.
        /// </summary>
        public int ItemQty { get; set; }
        /// <summary>
        /// Relative chance of this event within its own pool, not a percentage.
        /// </summary>
        public int Weight { get; set; } = 10;
    }

    public static class RandomEvents
    {
        /// <summary>
        /// One shared generator serves both the pool choice and the weighted draw.
        /// </summary>
        private static Random _rand = new Random();
        private static GameEvent[] _dailyEvents;
        private static GameEvent[] _rareEvents;

        public static void Initialize()
        {
            // Daily pool weights sum to 96, so for example thunder (weight 5) comes up 5 times in
            // 96 draws from this pool. knock_over is the only entry here that lowers affection.
            _dailyEvents = new GameEvent[]
            {
                new GameEvent {
                    Id = "bird_window",
                    Title = "窗边的小鸟",
                    Description = "窗外飞来一只小鸟，叽叽喳喳地叫着。",
                    CatLine = "喵!!! 小鸟!!! 等等猫猫!!! (扑向窗户)",
                    AffectionDelta = 1, Weight = 10
                },
                new GameEvent {
                    Id = "sunbath",
                    Title = "晒太阳",
                    Description = "阳光从窗户洒进来，在地板上照出一片温暖的光斑。",
                    CatLine = "喵~暖洋洋的好舒服喵~主人要不要也一起来晒太阳~",
                    AffectionDelta = 1, Weight = 10
                },
                new GameEvent {
                    Id = "found_coin",
                    Title = "意外发现",
                    Description = "打扫房间时，猫娘在沙发底下发现了点东西。",
                    CatLine = "喵！主人快看猫猫找到了什么！沙发底下有亮晶晶的东西喵！",
                    CoinReward = 5, Weight = 10
                },
                new GameEvent {
                    Id = "hide_seek",
                    Title = "捉迷藏",
                    Description = "一回到家，发现猫娘不见了...",
                    CatLine = "...喵！（从衣柜里跳出来）主人终于找到我了喵！",
                    AffectionDelta = 1, Weight = 8
                },
                new GameEvent {
                    Id = "hairball",
                    Title = "毛球袭击",
                    Description = "猫娘在舔毛的时候...咳咳咳。",
                    CatLine = "喵...咳咳...毛球卡住了...主人能帮猫猫拍拍背喵?",
                    AffectionDelta = 1, Weight = 6
                },
                new GameEvent {
                    Id = "tail_chase",
                    Title = "追尾巴",
                    Description = "猫娘突然开始原地转圈。",
                    CatLine = "喵喵喵喵喵喵!!! 今天一定要抓到自己的尾巴!!! ...(转了三分钟后晕倒了)",
                    AffectionDelta = 1, Weight = 8
                },
                new GameEvent {
                    Id = "kneading",
                    Title = "踩奶时间",
                    Description = "猫娘跳上来，开始在主人腿上踩来踩去。",
                    CatLine = "喵~喵~喵~ (眯着眼睛，爪子一张一合)",
                    AffectionDelta = 2, Weight = 10
                },
                new GameEvent {
                    Id = "cardboard_box",
                    Title = "纸箱的诱惑",
                    Description = "门口多了一个快递纸箱。",
                    CatLine = "喵!!! 是箱子!!! 猫猫最喜欢箱子了!!! (嗖地钻进去) 喵~这才是猫生的意义~",
                    AffectionDelta = 1, Weight = 8
                },
                new GameEvent {
                    Id = "knock_over",
                    Title = "小小的意外",
                    Description = "客厅传来一声脆响...",
                    CatLine = "喵...主人...猫猫不是故意的...(用无辜的大眼睛看着你) 是杯子自己掉下去的喵!",
                    AffectionDelta = -1, Weight = 6
                },
                new GameEvent {
                    Id = "gift_mouse",
                    Title = "猫娘的礼物",
                    Description = "早上起床，发现枕头旁边放着一只...电动老鼠。",
                    CatLine = "喵~这是猫猫最喜欢的玩具，送给主人喵~因为主人是猫猫最重要的人~",
                    AffectionDelta = 2, ItemId = 3, ItemQty = 1, Weight = 7
                },
                new GameEvent {
                    Id = "rainy_day",
                    Title = "雨天",
                    Description = "窗外下起了淅淅沥沥的小雨。",
                    CatLine = "喵...下雨了喵。不能出去玩好无聊...不过可以和主人窝在一起看雨喵~",
                    AffectionDelta = 1, Weight = 8
                },
                new GameEvent {
                    Id = "thunder",
                    Title = "打雷了",
                    Description = "轰隆——！一道闪电划过天空。",
                    CatLine = "喵!!! 主人!!! 好可怕!!! (一头扎进主人怀里，耳朵压得低低的)",
                    AffectionDelta = 3, Weight = 5
                }
            };

            // Rare pool weights sum to 33. stray_cat uses ItemId 0 with ItemQty -2, so it consumes
            // two of item 0 instead of giving any.
            _rareEvents = new GameEvent[]
            {
                new GameEvent {
                    Id = "double_rainbow",
                    Title = "双彩虹",
                    Description = "雨后，天空中出现了两道彩虹！",
                    CatLine = "喵!!! 主人快看!!! 是彩虹!!! 两道!!! 猫猫第一次见到喵!!! 太美了喵...",
                    AffectionDelta = 5, CoinReward = 20, Weight = 3
                },
                new GameEvent {
                    Id = "stray_cat",
                    Title = "窗外的访客",
                    Description = "一只橘猫蹲在窗台上，和猫娘隔着玻璃对视。",
                    CatLine = "喵?? 你是谁?? 这是猫猫的家喵! ...不过看你好像很饿的样子...主人，我们能不能给它一点小鱼干喵?",
                    AffectionDelta = 3, ItemId = 0, ItemQty = -2, Weight = 4
                },
                new GameEvent {
                    Id = "catnip_frenzy",
                    Title = "猫薄荷狂热",
                    Description = "猫娘不知从哪里翻出了一包猫薄荷...",
                    CatLine = "喵喵喵喵喵喵喵喵喵!!! nya~nya~NYA~!!! (在地上疯狂打滚) 喵~整个世界都在旋转喵~~~",
                    AffectionDelta = 3, Weight = 3
                },
                new GameEvent {
                    Id = "lost_voice",
                    Title = "猫娘失声了",
                    Description = "今天猫娘好像不太对劲...",
                    CatLine = "... ... (张了张嘴，只发出很小的声音) ...喵...昨天叫太多了...今天说不出话了喵...",
                    AffectionDelta = 1, CoinReward = 10, Weight = 3
                },
                new GameEvent {
                    Id = "power_out",
                    Title = "停电之夜",
                    Description = "突然，整个房间陷入一片黑暗。",
                    CatLine = "喵!? 主人还在吗!? ...猫猫有点怕黑喵...握住主人的手就不怕了...喵...好温暖。",
                    AffectionDelta = 4, Weight = 3
                },
                new GameEvent {
                    Id = "full_moon",
                    Title = "满月之喵",
                    Description = "今晚的月亮又大又圆，猫娘坐在窗台上看着月亮。",
                    CatLine = "喵~今晚的月亮好漂亮喵~猫猫在想，月亮上是不是也有猫娘呢喵? 如果有的话，她一定也很想她的主人吧...",
                    AffectionDelta = 3, CoinReward = 15, Weight = 3
                },
                new GameEvent {
                    Id = "dream_talk",
                    Title = "猫娘的梦话",
                    Description = "路过猫娘的窝时，听到她在说梦话。",
                    CatLine = "...主人...不要走...zzz...小鱼干...是我的...zzz...喵...最喜欢主人了...zzz...",
                    AffectionDelta = 2, Weight = 3
                },
                new GameEvent {
                    Id = "new_trick",
                    Title = "新技能",
                    Description = "猫娘今天特别兴奋地跑到主人面前。",
                    CatLine = "主人主人! 猫猫学会了一个新技能喵! (一本正经地坐好) 看好了喵——握手! (伸出小爪子)",
                    AffectionDelta = 3, CoinReward = 10, Weight = 4
                },
                new GameEvent {
                    Id = "spring_cleaning",
                    Title = "猫娘大扫除",
                    Description = "今天猫娘突然宣布要做大扫除。",
                    CatLine = "喵! 猫猫今天要帮主人打扫房间喵! ...(十分钟后) 喵...好累...猫猫已经打扫完...一个角落了喵...(趴下)",
                    AffectionDelta = 1, Weight = 4
                },
                new GameEvent {
                    Id = "midnight_zoom",
                    Title = "午夜狂奔",
                    Description = "深夜，猫娘突然开始在房间里狂奔。",
                    CatLine = "喵喵喵喵喵喵!!! (从客厅冲到卧室，又从卧室冲到客厅，来回十次) 喵~舒服了~晚安主人~",
                    AffectionDelta = 1, Weight = 3
                }
            };
        }

        public static void TriggerDailyEvent()
        {
            // The daily marker is consulted first, before the pools are checked.
            if (!MarkerManager.CheckDaily("daily_event"))
                return;
            if (_dailyEvents == null || _rareEvents == null)
                return;
            // Next(100) yields 0 to 99, and the 75 values 0 to 74 select the daily pool, which
            // gives a 75/25 split.
            GameEvent evt = PickRandomEvent(_rand.Next(100) < 75 ? _dailyEvents : _rareEvents);
            // A null result comes from an empty pool: totalWeight is 0, Next(0, 0) returns 0, and
            // the loop finds nothing.
            if (evt == null)
                return;
            PlayEvent(evt);
        }

        /// <summary>
        /// Cumulative-weight draw. For the daily pool r lies in [0, 96); with r = 25 the running
        /// sum goes 10, 20, 30, and the third event, found_coin, is returned.
        /// </summary>
        private static GameEvent PickRandomEvent(GameEvent[] pool)
        {
            int totalWeight = 0;
            foreach (GameEvent e in pool) totalWeight += e.Weight;
            int r = _rand.Next(0, totalWeight);
            int accum = 0;
            foreach (GameEvent e in pool) { accum += e.Weight; if (r < accum) return e; }
            return null;
        }

        private static void PlayEvent(GameEvent evt)
        {
            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('~', 40, ConsoleColor.DarkCyan);
            // The localized entry is expected as "title|description|cat line". When it has fewer
            // than two or three parts, the description and cat line fall back to the built-in
            // text.
            string[] loc = LocManager.Get("randevent_" + evt.Id).Split('|');
            string title = loc.Length > 0 ? loc[0] : evt.Title;
            string desc  = loc.Length > 1 ? loc[1] : evt.Description;
            string cat   = loc.Length > 2 ? loc[2] : evt.CatLine;
            ConsoleHelper.WriteColoredLine(LocManager.Get("randevent_title", title), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem("  " + desc);
            ConsoleHelper.WriteLine();
            // Short pauses space out the narration and the cat's reply.
            System.Threading.Thread.Sleep(400);
            ConsoleHelper.WriteCat(cat);
            ConsoleHelper.WriteLine();
            System.Threading.Thread.Sleep(300);
            if (evt.AffectionDelta != 0)
            {
                bool isPositive = evt.AffectionDelta > 0;
                // change takes a magnitude plus a direction flag, so the sign is split off. For
                // example, -1 becomes change(1, false), and the message still shows -1.
                Program.haogan.change(Math.Abs(evt.AffectionDelta), isPositive);
                // Affection is saved straight away, before the coin and item effects.
                Program.haogan.save();
                if (isPositive)
                    ConsoleHelper.WriteSuccess(LocManager.Get("randevent_aff_up", evt.AffectionDelta));
                else
                    ConsoleHelper.WriteError(LocManager.Get("randevent_aff_down", evt.AffectionDelta));
            }
            if (evt.CoinReward > 0)
                ShopManager.AddCoins(evt.CoinReward);
            if (evt.ItemId >= 0 && evt.ItemQty > 0)
            {
                // The gift is added and the inventory saved before the message is shown.
                Program.item.getitem(evt.ItemId, evt.ItemQty);
                Program.item.saveitemquantity();
                ConsoleHelper.WriteSuccess(LocManager.Get("randevent_get_item", LocManager.Get("item_name_" + evt.ItemId), evt.ItemQty));
            }
            else if (evt.ItemId >= 0 && evt.ItemQty < 0)
            {
                // In the consume branch the affection change has already been applied, whether or
                // not enough items are on hand.
                int need = Math.Abs(evt.ItemQty);
                // Deduction happens only when at least need items exist. Otherwise nothing is
                // removed and the randevent_no_fish line is shown.
                if (item.quantity[evt.ItemId] >= need)
                {
                    item.quantity[evt.ItemId] -= need;
                    Program.item.saveitemquantity();
                    ConsoleHelper.WriteColoredLine(LocManager.Get("randevent_use_item", LocManager.Get("item_name_" + evt.ItemId), need), ConsoleColor.DarkGray);
                }
                else
                    ConsoleHelper.WriteColoredLine(LocManager.Get("randevent_no_fish"), ConsoleColor.DarkGray);
            }
            ConsoleHelper.DrawSeparator('~', 40, ConsoleColor.DarkCyan);
            ConsoleHelper.WriteLine();
        }

        public static void CheckInteractionMilestone(int totalActionsToday)
        {
            // Only the exact counts 8 and 5 print anything, and every other value does nothing.
            if (totalActionsToday == 8)
            {
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("randevent_interact8"));
                ConsoleHelper.WriteLine();
            }
            else if (totalActionsToday == 5)
            {
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteCat(LocManager.Get("randevent_interact5"));
                ConsoleHelper.WriteLine();
            }
        }

        public static void CheckLateNight()
        {
            DateTime now = DateTime.Now;
            int hour = now.Hour;
            // Late night covers hours 23 through 4 inclusive. The && short-circuits, so the daily
            // marker is only checked during those hours.
            if ((hour >= 23 || hour < 5) && MarkerManager.CheckDaily("latenight"))
            {
                ConsoleHelper.WriteLine();
                // This entry must contain a '|' so that both loc[0] and loc[1] exist.
                string[] loc = LocManager.Get("randevent_latenight").Split('|');
                ConsoleHelper.WriteCat(loc[0]);
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteSystem(loc[1]);
                ConsoleHelper.WriteLine();
            }
        }
    }
}
