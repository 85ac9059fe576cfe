/*
 * Tracks the cat's affection score and game wins, stores them in an encrypted file, and drives her
 * idle chatter. A one-shot static timer fires Timer_Elapsed. Each tick either queues an
 * interaction in PendingEvent as "tag|message" for the main program to play, or prints a passive
 * line chosen by affection tier, then re-arms the timer through speak. The names, the timer and
 * the pending event are static and shared by every instance.
 */
using System;
using System.Timers;

namespace 猫娘
{
	public class haogan
	{
		private static string name = "猫娘";
		private static string master = "主人";
		private static Random rand = new Random();
		private int haogan_value;
		public int GameWins;

		// 自言自语的计时器，待处理的交互事件（"标签|消息"）
		public static Timer timer = new Timer { AutoReset = false };
		public static string PendingEvent;
		private static bool speak_allowed = true;
		private static int speak_min = 30000;
		private static int speak_max = 300000;

		// 主程序认识的交互事件标签（future只在深度羁绊后出现）
		private static readonly string[] event_tags = { "hungry", "approach", "play", "gift", "draw", "sing", "dance", "clean", "magic", "story", "lap" };

		public void initialization()
		{
			name = LocManager.Get("default_name");
			master = LocManager.Get("default_master");
			if (SaveHelper.FileExists("config/call.dat"))
				master = SaveHelper.ReadAllText("config/call.dat")?.Trim() ?? LocManager.Get("default_master");

			if (SaveHelper.FileExists("config/name.dat"))
				name = SaveHelper.ReadAllText("config/name.dat")?.Trim() ?? LocManager.Get("default_name");
		}

		// 第一行好感度，第二行游戏胜利次数
		public void load()
		{
			string content = SaveHelper.LoadEncrypted(Constants.AffectionFile);
			// Resets both values first, so a missing file or a line that fails to parse leaves 0.
			this.haogan_value = 0;
			this.GameWins = 0;
			if (string.IsNullOrEmpty(content)) return;
			// Splitting on both \r and \n and dropping empty entries reads LF and CRLF files
			// alike.
			string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length > 0) int.TryParse(lines[0].Trim(), out this.haogan_value);
			if (lines.Length > 1) int.TryParse(lines[1].Trim(), out this.GameWins);
		}

		public void save()
		{
			SaveHelper.SaveEncrypted(Constants.AffectionFile, this.haogan_value + "\n" + this.GameWins);
		}

		public int get()
		{
			return this.haogan_value;
		}

		public void value(int value)
		{
			this.haogan_value = value;
		}

		public void change(int amount, bool positive)
		{
			// Only the upper end is capped, so a large decrease can leave a negative value.
			this.haogan_value += positive ? amount : -amount;
			if (this.haogan_value > Constants.MaxAffection) this.haogan_value = Constants.MaxAffection;
			Program.achievements?.CheckAffectionAchievements(this.haogan_value);
			CatDiary.TryWriteDiary();
			ConsoleHelper.UpdateTitle();
		}

		public CatMood Mood
		{
			get
			{
				// Love and Suki are tested before the good-mood day, so such a day only lifts
				// moods below Suki to Happy.
				if (this.haogan_value >= Constants.LoveThreshold) return CatMood.Love;
				if (this.haogan_value >= Constants.SukiThreshold) return CatMood.Suki;
				if (Program.IsGoodMood()) return CatMood.Happy;
				if (this.haogan_value >= Constants.NormalThreshold) return CatMood.Normal;
				return CatMood.Strange;
			}
		}

		// 当前时段（欢迎语用）
		public static string time()
		{
			int h = DateTime.Now.Hour;
			if (h >= 6 && h < 12) return LocManager.Get("time_morning");
			if (h >= 12 && h < 14) return LocManager.Get("time_noon");
			if (h >= 14 && h < 18) return LocManager.Get("time_afternoon");
			if (h >= 18 && h < 22) return LocManager.Get("time_evening");
			return LocManager.Get("time_night");
		}

		// 在min~max毫秒之间随机等一会儿再说话
		public void speak(int min, int max)
		{
			speak_min = min;
			speak_max = max;
			// The range is stored even while muted so the next tick uses it; speak(true) alone
			// does not restart the timer.
			if (!speak_allowed) return;
			// Next's upper bound is exclusive, so the default range waits from 30 s to just under
			// 5 min. The lock guards rand because Elapsed runs on a thread-pool thread.
			lock (rand) timer.Interval = rand.Next(min, max);
			timer.Start();
		}

		// false：禁言；true：允许说话
		public void speak(bool allowed)
		{
			speak_allowed = allowed;
			if (!allowed) timer.Stop();
		}

		public void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (string.IsNullOrEmpty(PendingEvent))
			{
				lock (rand)
				{
					if (rand.Next(100) < 30)
					{
						// At or above DeepBondThreshold there are 12 choices instead of 11, and
						// the extra index maps to "future".
						int count = event_tags.Length + (this.haogan_value >= Constants.DeepBondThreshold ? 1 : 0);
						int i = rand.Next(count);
						string tag = i < event_tags.Length ? event_tags[i] : "future";
						// sing and story read event_sing_evt_msg and event_story_evt_msg.
						string key = (tag == "sing" || tag == "story") ? tag + "_evt" : tag;
						PendingEvent = tag + "|" + LocManager.Get("event_" + key + "_msg", name);
					}
					else
					{
						ConsoleHelper.WriteLine();
						// Builds a key such as passive_deep_1: the tier name plus 0 or 1.
						ConsoleHelper.WriteCat(LocManager.Get("passive_" + tier() + "_" + rand.Next(2), name));
					}
				}
			}
			// Re-arms even while an event is still pending, so ticks just repeat until the program
			// clears it.
			speak(speak_min, speak_max);
		}

		// 好感度阶段，与Constants中的阈值对应
		private string tier()
		{
			// Returns the first tier whose threshold is met, testing deep first; the name becomes
			// part of the passive_ key.
			int v = this.haogan_value;
			if (v >= Constants.DeepBondThreshold) return "deep";
			if (v >= Constants.SoulBondThreshold) return "soul";
			if (v >= Constants.EternalBondThreshold) return "eternal";
			if (v >= Constants.OverflowBondThreshold) return "overflow";
			if (v >= Constants.LoveThreshold) return "love";
			if (v >= Constants.SukiThreshold) return "suki";
			if (v >= Constants.NormalThreshold) return "normal";
			return "strange";
		}

		// 第25、50、100天的小故事，每个只讲一次
		public void CheckDayStory(int day)
		{
			if ((day == 25 || day == 50 || day == 100) && !MarkerManager.Has("story_" + day))
			{
				ConsoleHelper.WriteLine();
				ConsoleHelper.Typewriter(LocManager.Get("story_" + day, name, master));
				ConsoleHelper.WriteLine();
				MarkerManager.Set("story_" + day);
				if (day == 100) Program.achievements?.Unlock("story_100");
			}
			// These sit outside the marker check, so the unlocks are requested every time day 100
			// or 365 is checked.
			if (day == 100) Program.achievements?.Unlock("day_100");
			if (day == 365) Program.achievements?.Unlock("day_365");
		}
	}
}
