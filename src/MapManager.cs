/*
 * Keeps a fixed list of seven places and tracks which one is current. It also moves the player
 * between places and fires random place events. Initialize must run first: until then the list is
 * null, lookups return null, and ShowLocations and Travel print an error. Travel turns the input
 * into a place and checks Program.haogan affection against that place's threshold. It then updates
 * the shared current id, charges one action on Program.days, and runs the place event, a chance
 * item find and the all-places achievement check. A place event either queues an interactive event
 * in haogan.PendingEvent or prints one of the place's localized lines.
 */
using System;
using System.Threading;

namespace 猫娘
{
    /// <summary>
    /// A single place. Id is the key that Travel, GetLocation, the visited markers and the
    /// interactive-event switch match on; Name and Description hold localized text.
    /// </summary>
    public class Location
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Lowest affection value that unlocks the place; it is compared with &gt;=, so a threshold
        /// of 10 unlocks at exactly 10.
        /// </summary>
        public int RequiredAffection { get; set; }
        public string Emoji { get; set; }
        /// <summary>
        /// Localized lines that TriggerLocationEvent picks from at random; if this is null or
        /// empty, no event of either kind fires here.
        /// </summary>
        public string[] Events { get; set; }
    }

    public static class MapManager
    {
        /// <summary>
        /// Id of the current place. It starts at "home" and is changed only by Travel, GoHome and
        /// ResetToHome.
        /// </summary>
        private static string _currentLocation = "home";
        /// <summary>
        /// Stays null until Initialize runs; the array order sets both the display order and the
        /// match order in Travel.
        /// </summary>
        private static Location[] _locations;
        /// <summary>
        /// One generator shared by event rolls, item-find rolls and the affection bonus.
        /// </summary>
        private static Random _rand = new Random();

        public static string CurrentLocation => _currentLocation;

        public static string CurrentLocationName
        {
            get
            {
                // Falls back to the home name when the current id has no match, which includes the
                // time before Initialize.
                Location loc = GetLocation(_currentLocation);
                return loc == null ? LocManager.Get("loc_home_name") : loc.Name;
            }
        }

        /// <summary>
        /// Builds the list from localized text; calling it again replaces the array with freshly
        /// fetched text. Thresholds rise 0, 0, 10, 20, 30, 50, 70.
        /// </summary>
        public static void Initialize()
        {
            // 地点自左至右：家→公园→大街→咖啡厅→海边→游乐场→荒山
            string[] homeEvents     = LocManager.GetList("loc_home_events");
            string[] parkEvents     = LocManager.GetList("loc_park_events");
            string[] streetEvents   = LocManager.GetList("loc_street_events");
            string[] cafeEvents     = LocManager.GetList("loc_cafe_events");
            string[] beachEvents    = LocManager.GetList("loc_beach_events");
            string[] amuseEvents    = LocManager.GetList("loc_amuse_events");
            string[] mountainEvents = LocManager.GetList("loc_mtn_events");

            // Ids must stay distinct and must match the case labels in
            // PickLocationInteractiveEvent; a renamed id there would fall through to the home
            // pool.
            _locations = new Location[]
            {
                new Location { Id = "home",
                    Name = LocManager.Get("loc_home_name"),      Description = LocManager.Get("loc_home_desc"),
                    RequiredAffection = 0,  Emoji = "[.]", Events = homeEvents },
                new Location { Id = "park",
                    Name = LocManager.Get("loc_park_name"),      Description = LocManager.Get("loc_park_desc"),
                    RequiredAffection = 0,  Emoji = "[.]", Events = parkEvents },
                new Location { Id = "street",
                    Name = LocManager.Get("loc_street_name"),    Description = LocManager.Get("loc_street_desc"),
                    RequiredAffection = 10, Emoji = "[.]", Events = streetEvents },
                new Location { Id = "cafe",
                    Name = LocManager.Get("loc_cafe_name"),      Description = LocManager.Get("loc_cafe_desc"),
                    RequiredAffection = 20, Emoji = "[.]", Events = cafeEvents },
                new Location { Id = "beach",
                    Name = LocManager.Get("loc_beach_name"),     Description = LocManager.Get("loc_beach_desc"),
                    RequiredAffection = 30, Emoji = "[.]", Events = beachEvents },
                new Location { Id = "amusement",
                    Name = LocManager.Get("loc_amuse_name"),     Description = LocManager.Get("loc_amuse_desc"),
                    RequiredAffection = 50, Emoji = "[.]", Events = amuseEvents },
                new Location { Id = "mountain",
                    Name = LocManager.Get("loc_mtn_name"),       Description = LocManager.Get("loc_mtn_desc"),
                    RequiredAffection = 70, Emoji = "[.]", Events = mountainEvents },
            };
        }

        /// <summary>
        /// Linear, case-sensitive exact match on Id; the first match wins.
        /// </summary>
        public static Location GetLocation(string id)
        {
            if (_locations == null) return null;
            foreach (Location loc in _locations)
                if (loc.Id == id) return loc;
            return null;
        }

        public static void ShowLocations()
        {
            if (_locations == null)
            {
                ConsoleHelper.WriteError(LocManager.Get("map_no_init"));
                return;
            }

            ConsoleHelper.DrawBox(LocManager.Get("map_title"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("map_current", CurrentLocationName), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteLine();

            // Read once, so every row is judged against the same value.
            int haogan = Program.haogan.get();
            foreach (Location loc in _locations)
            {
                bool unlocked = haogan >= loc.RequiredAffection;
                // " *" marks the current place; the two spaces keep the other rows aligned.
                string marker = loc.Id == _currentLocation ? " *" : "  ";

                if (unlocked)
                {
                    ConsoleHelper.WriteColored($"{marker}{loc.Emoji} {loc.Name}", ConsoleColor.White);
                    ConsoleHelper.WriteColoredLine($" — {loc.Description}", ConsoleColor.Gray);
                }
                else
                {
                    // Locked places show only their threshold, never their name or description.
                    ConsoleHelper.WriteColoredLine(
                        $"{marker}{LocManager.Get("map_locked", loc.RequiredAffection)}",
                        ConsoleColor.DarkGray);
                }
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("map_hint"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Returns true only when the player actually moves. Every refusal prints a message and
        /// returns false, and the "already there" case still rolls an event.
        /// </summary>
        public static bool Travel(string locationName)
        {
            if (_locations == null) { ConsoleHelper.WriteError(LocManager.Get("map_no_init")); return false; }

            if (string.IsNullOrEmpty(locationName))
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_unknown"));
                ConsoleHelper.WriteLine();
                return false;
            }

            // 支持中文名和英文ID匹配
            Location target = null;
            foreach (Location loc in _locations)
            {
                // Exact pass: matches the localized name as typed, or the id against the
                // lowercased input, so "BEACH" finds beach.
                if (loc.Name == locationName || loc.Id == locationName.ToLower())
                { target = loc; break; }
            }

            // 模糊匹配
            if (target == null)
            {
                foreach (Location loc in _locations)
                {
                    // Substring pass, run only when the exact pass fails; the first place in array
                    // order wins. For example, "a" skips home and returns park.
                    if (loc.Name.Contains(locationName) || loc.Id.Contains(locationName.ToLower()))
                    { target = loc; break; }
                }
            }

            if (target == null)
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_unknown"));
                ConsoleHelper.WriteLine();
                return false;
            }

            // 好感度检查
            int haogan = Program.haogan.get();
            // Example: with affection 25, cafe (20) is allowed and beach (30) is refused.
            if (haogan < target.RequiredAffection)
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_need_affection", target.RequiredAffection));
                ConsoleHelper.WriteLine();
                return false;
            }

            // 已在当前位置
            if (target.Id == _currentLocation)
            {
                // Staying put costs no action but still calls TriggerLocationEvent.
                ConsoleHelper.WriteCat(LocManager.Get("map_already_there"));
                ConsoleHelper.WriteLine();
                TriggerLocationEvent();
                return false;
            }

            // 前往动画
            ConsoleHelper.WriteSystem(LocManager.Get("map_depart"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(500);
            // Home gets plain dots; other places get the walking line, and beach, mountain and
            // amusement add one extra transport line.
            ConsoleHelper.WriteSystem("..." + (target.Id != "home" ? LocManager.Get("loc_travel_walk") : "..."));
            if (target.Id == "beach")    ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_car"));
            if (target.Id == "mountain")  ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_hike"));
            if (target.Id == "amusement") ConsoleHelper.WriteSystem(LocManager.Get("loc_travel_train"));
            Thread.Sleep(600);
            ConsoleHelper.WriteLine();

            // 传送
            _currentLocation = target.Id;

            ConsoleHelper.WriteSuccess(LocManager.Get("map_arrive", target.Name));
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine("  " + target.Description, ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
            Thread.Sleep(400);
            ConsoleHelper.WriteCat(LocManager.Get("map_joy",
                target.Name,
                target.Id != "home" ? LocManager.Get("map_joy_out") : LocManager.Get("map_joy_home")));
            ConsoleHelper.WriteLine();

            // 旅行消耗行动次数
            Program.days.change_action(1);
            // The one-action charge just made is saved at once.
            Program.days.save();
            ConsoleHelper.WriteLine();

            // 触发地点事件
            TriggerLocationEvent();

            // 外出有几率发现物品
            if (target.Id != "home" && _rand.Next(100) < 30)
            {
                // Only away from home, with a 30 percent chance (Next(100) returns 0 to 29); the
                // roll happens after the place event.
                Thread.Sleep(400);
                ConsoleHelper.WriteSystem(LocManager.Get("map_found_item", target.Name));
                ConsoleHelper.WriteLine();
                Program.FindItemByChance();
            }

            // 成就检查
            CheckTravelAllAchievement(target.Id);

            return true;
        }

        /// <summary>
        /// Sets a visited marker for this id, then unlocks travel_all only if every place id has
        /// one; a null achievements object skips the unlock. The method is called only from Travel,
        /// so the starting home is counted only after an explicit Travel to home.
        /// </summary>
        private static void CheckTravelAllAchievement(string locationId)
        {
            if (_locations == null) return;
            // 标记已访问
            MarkerManager.Set("visited_" + locationId, "1");

            bool allVisited = true;
            foreach (var loc in _locations)
            {
                if (!MarkerManager.Has("visited_" + loc.Id))
                { allVisited = false; break; }
            }

            if (allVisited)
            {
                Program.achievements?.Unlock("travel_all");
            }
        }

        /// <summary>
        /// Has two exclusive outcomes: either an interactive event is queued, or a flavor line is
        /// printed with a small affection roll.
        /// </summary>
        public static void TriggerLocationEvent()
        {
            Location loc = GetLocation(_currentLocation);
            if (loc == null || loc.Events == null || loc.Events.Length == 0) return;

            // 40% 概率触发交互性事件
            if (_rand.Next(100) < 40 && string.IsNullOrEmpty(haogan.PendingEvent))
            {
                // Reached on a 40 percent roll and only when nothing is pending, so a queued event
                // is never overwritten; once one is queued, the method returns without printing or
                // rolling affection.
                string ev = PickLocationInteractiveEvent(_currentLocation);
                if (!string.IsNullOrEmpty(ev))
                { haogan.PendingEvent = ev; return; }
            }

            // 否则触发普通固定事件
            Thread.Sleep(400);
            // Uniform pick among the place's lines.
            string msg = loc.Events[_rand.Next(loc.Events.Length)];
            ConsoleHelper.WriteSystem($"  [{loc.Name}] {msg}");
            ConsoleHelper.WriteLine();

            // 地点事件有小概率增加亲密度
            if (_rand.Next(100) < 15)
            {
                Thread.Sleep(300);
                // Runs on a 15 percent roll: adds 1 affection and saves it.
                Program.haogan.change(1, true);
                Program.haogan.save();
            }
        }

        /// <summary>
        /// Rebuilds the pool on each call so that the messages include the current Program.name.
        /// Each entry is a single "eventId|message" string. Any id not listed, including home, uses
        /// the home pool, which has one entry.
        /// </summary>
        private static string PickLocationInteractiveEvent(string locationId)
        {
            // 国际化事件池
            string[][] pool;
            switch (locationId)
            {
                case "park":
                    pool = new[] {
                        new[] { $"park_butterfly|{LocManager.Get("event_park_butterfly_msg", Program.name)}" },
                        new[] { $"park_cat|{LocManager.Get("event_park_cat_msg", Program.name)}" },
                    };
                    break;
                case "street":
                    pool = new[] {
                        new[] { $"street_food|{LocManager.Get("event_street_food_msg", Program.name)}" },
                        new[] { $"street_shop|{LocManager.Get("event_street_shop_msg", Program.name)}" },
                    };
                    break;
                case "cafe":
                    pool = new[] {
                        new[] { $"cafe_other|{LocManager.Get("event_cafe_other_msg", Program.name)}" },
                        new[] { $"cafe_menu|{LocManager.Get("event_cafe_menu_msg", Program.name)}" },
                    };
                    break;
                case "beach":
                    pool = new[] {
                        new[] { $"beach_shell|{LocManager.Get("event_beach_shell_msg", Program.name)}" },
                        new[] { $"beach_swim|{LocManager.Get("event_beach_swim_msg", Program.name)}" },
                    };
                    break;
                case "amusement":
                    pool = new[] {
                        new[] { $"amusement_food|{LocManager.Get("event_amuse_food_msg", Program.name)}" },
                        new[] { $"amusement_photo|{LocManager.Get("event_amuse_photo_msg", Program.name)}" },
                    };
                    break;
                case "mountain":
                    pool = new[] {
                        new[] { $"mountain_echo|{LocManager.Get("event_mtn_echo_msg", Program.name)}" },
                        new[] { $"mountain_stone|{LocManager.Get("event_mtn_stone_msg", Program.name)}" },
                    };
                    break;
                default: // home
                    pool = new[] {
                        new[] { $"home_window|{LocManager.Get("event_home_window_msg", Program.name)}" },
                    };
                    break;
            }
            // Each inner array holds one string, so [0] takes the whole entry.
            return pool[_rand.Next(pool.Length)][0];
        }

        /// <summary>
        /// 回到家
        /// </summary>
        public static void GoHome()
        {
            // Unlike Travel, it has no affection check, no action cost, no item roll and no
            // visited marker.
            if (_currentLocation == "home")
            {
                ConsoleHelper.WriteCat(LocManager.Get("map_already_home"));
                ConsoleHelper.WriteLine();
                return;
            }
            _currentLocation = "home";
            ConsoleHelper.WriteSystem(LocManager.Get("map_go_home"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);
            ConsoleHelper.WriteCat(LocManager.Get("map_home_msg"));
            ConsoleHelper.WriteLine();
            TriggerLocationEvent();
        }

        /// <summary>
        /// Moves back home silently, with no message or event.
        /// </summary>
        public static void ResetToHome() => _currentLocation = "home";
    }
}
