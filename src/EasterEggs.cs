/*
 * Recognises hidden console commands and date-based surprises. TryTrigger takes each raw input and
 * first records short inputs in a rolling history for a once-per-run key-sequence check. It then
 * matches the trimmed, lower-cased text against fixed phrases and returns true whenever an effect
 * ran. Each effect reads a localized string and splits it on '|' into indexed segments, printed
 * with short pauses. Some effects also change Program.haogan, spend an action through
 * Program.days, or give items or coins, saving each changed store straight away.
 * CheckDateEasterEgg separately rewards fixed calendar days, gated by a daily marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Linq;

namespace 猫娘
{
	public static class EasterEggs
	{
		/// <summary>
		/// Static and never persisted, so the sequence reward fires at most once per process run.
		/// </summary>
		private static bool _konamiTriggered = false;
		/// <summary>
		/// Holds only consecutive inputs of at most two characters, capped at the 12 newest.
		/// </summary>
		private static List<string> _inputHistory = new List<string>();

		public static bool TryTrigger(string input)
		{
			// History is updated before the sequence check, so the current input can be the one
			// that completes it.
			TrackInput(input);

			if (!_konamiTriggered && CheckKonamiCode())
			{
				TriggerKonami();
				_konamiTriggered = true;
				return true;
			}

			// Lower-casing affects only Latin letters, so the non-Latin phrases must match exactly
			// as written; only surrounding whitespace is ignored for them.
			switch (input.ToLowerInvariant().Trim())
			{
				case "我爱你":
				case "大好き":
				case "suki da":
					TriggerLove();
					return true;
				case "42":
					Trigger42();
					return true;
				case "sudo":
				case "sudo rm -rf":
				case "sudo rm -rf /":
					TriggerSudo();
					return true;
				case "激光笔":
				case "红外线":
				case "激光":
					TriggerLaser();
					return true;
				case "nya egg":
				case "nya secret":
				case "nya easter":
					TriggerSecret();
					return true;
				case "nya nya nya":
					TriggerTripleNya();
					return true;
				case "cat":
				case "/bin/cat":
					TriggerCat();
					return true;
				case "whoami":
					TriggerWhoami();
					return true;
				case "nya sudo 做三明治":
				case "nya sudo make sandwich":
					TriggerSandwich();
					return true;
				case "nya --version":
				case "nya version -a":
					TriggerVersionAll();
					return true;
				case "睡觉":
				case "sleep":
					TriggerSleep();
					return true;
				case "dog":
				case "狗狗":
				case "狗":
					TriggerDog();
					return true;
				case "唱歌":
				case "nya sing":
					TriggerSing();
					return true;
				case "nya hug":
				case "hug me":
					TriggerNyaHug();
					return true;
				case "几点":
				case "nya time":
					TriggerTime();
					return true;
				case "许愿":
				case "nya wish":
					TriggerWish();
					return true;
				case "喵喵喵喵喵喵喵喵喵喵":
					TriggerTenMeow();
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Any input longer than two characters clears the history, so the sequence entries must be
		/// typed back to back with nothing longer in between. An input such as "42" counts as short
		/// and is kept.
		/// </summary>
		private static void TrackInput(string input)
		{
			string normalized = input.Trim().ToLowerInvariant();
			if (normalized.Length <= 2)
			{
				_inputHistory.Add(normalized);
				if (_inputHistory.Count > 12)
					_inputHistory.RemoveAt(0);
			}
			else
			{
				_inputHistory.Clear();
			}
		}

		private static readonly string[] KonamiCode = new string[] { "上", "上", "下", "下", "左", "右", "左", "右", "b", "a" };
		private static bool CheckKonamiCode()
		{
			// Compares only the newest KonamiCode.Length entries. Example: with 12 entries the
			// offset is 2, so entries 2 through 11 must equal the sequence and entries 0 and 1 are
			// ignored.
			if (_inputHistory.Count < KonamiCode.Length) return false;
			int offset = _inputHistory.Count - KonamiCode.Length;
			for (int i = 0; i < KonamiCode.Length; i++)
			{
				if (_inputHistory[offset + i] != KonamiCode[i]) return false;
			}
			return true;
		}

		private static void TriggerKonami()
		{
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteHighlight("╔══════════════════════════════════╗");
			ConsoleHelper.WriteHighlight("║  KONAMI CODE DETECTED!          ║");
			ConsoleHelper.WriteHighlight("║  ↑↑↓↓←→←→BA — Classic!         ║");
			ConsoleHelper.WriteHighlight("╚══════════════════════════════════╝");
			ConsoleHelper.WriteLine();

			// The indexing below expects at least three '|'-separated segments in the localized
			// text.
			var lines = LocManager.Get("egg_konami").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(1000);
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();

			// Bounded by both the configured count and the real array length, so a shorter or null
			// quantity array is not overrun. Each slot gains 5, and quantities are saved once
			// after the loop.
			int maxSlots = Math.Min(Constants.ItemCount, item.quantity?.Length ?? 0);
			for (int i = 0; i < maxSlots; i++) Program.item.getitem(i, 5);
			Program.item.saveitemquantity();

			ShopManager.AddCoins(100);
			ConsoleHelper.WriteSuccess(LocManager.Get("egg_konami_reward"));
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteCat(lines[2]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerLove()
		{
			ConsoleHelper.WriteLine();
			// The threshold of 80 picks both the text and the reward: favour rises by 3 at 80 or
			// more and by 5 below. Both reads happen before change, so the text and the bonus
			// agree.
			var lines = LocManager.Get(Program.haogan.get() >= 80 ? "egg_love_high" : "egg_love_low").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteCat(lines[2]);
			ConsoleHelper.WriteLine();
			int bonus = Program.haogan.get() >= 80 ? 3 : 5;
			Program.haogan.change(bonus, true);
			Program.haogan.save();
			// Besides favour, this effect spends one action and saves the day counter; the laser
			// and hug effects do the same.
			Program.days.change_action(1);
			Program.days.save();
		}

		private static void Trigger42()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_42").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(800);
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteSystem(lines[2]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(1, true);
			Program.haogan.save();
		}

		private static void TriggerSudo()
		{
			ConsoleHelper.WriteLine();
			// Only prints text and changes no state.
			ConsoleHelper.WriteColoredLine(LocManager.Get("egg_sudo_prompt", Program.master), ConsoleColor.DarkGreen);
			Thread.Sleep(500);
			var lines = LocManager.Get("egg_sudo").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(300);
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerLaser()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_laser").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(300);
			ConsoleHelper.WriteColoredLine("  .", ConsoleColor.Red);
			Thread.Sleep(200);
			ConsoleHelper.WriteColoredLine("   .", ConsoleColor.Red);
			Thread.Sleep(200);
			ConsoleHelper.WriteColoredLine("    .", ConsoleColor.Red);
			Thread.Sleep(300);
			ConsoleHelper.WriteSystem(lines[1]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteCat(lines[2]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(2, true);
			Program.haogan.save();
			Program.days.change_action(1);
			Program.days.save();
			Program.FindItemByChance();
		}

		private static void TriggerSecret()
		{
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteHighlight("╔══════════════════════════════════╗");
			ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line1"));
			ConsoleHelper.WriteHighlight("╠══════════════════════════════════╣");
			// Shows the assembly version and the date from GetBuildDate, formatted as
			// year-month-day.
			ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line2", Assembly.GetExecutingAssembly().GetName().Version));
			ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line3", GetBuildDate().ToString("yyyy-MM-dd")));
			ConsoleHelper.WriteHighlight(LocManager.Get("egg_secret_line4"));
			ConsoleHelper.WriteHighlight("╚══════════════════════════════════╝");
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteCat(LocManager.Get("egg_secret_found"));
			ConsoleHelper.WriteLine();
		}

		private static void TriggerTripleNya()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_triple_nya").Split('|');
			var random = new Random();
			// Picks uniformly among however many segments the localized string has, so adding
			// segments adds variants without code changes.
			ConsoleHelper.WriteCat(lines[random.Next(lines.Length)]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerCat()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_cat").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(400);
			ConsoleHelper.WriteSystem(lines[1]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerWhoami()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_whoami").Split('|');
			// Inserts the master name by plain text replacement of {0}, not through LocManager
			// arguments.
			ConsoleHelper.WriteColoredLine(lines[0].Replace("{0}", Program.master), ConsoleColor.Cyan);
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerSandwich()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_sandwich").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(300);
			ConsoleHelper.WriteCat(lines[2]);
			ConsoleHelper.WriteLine();
			
			// Gives one item of slot 0 and persists quantities before announcing it.
			Program.item.getitem(0, 1);
			Program.item.saveitemquantity();
			ConsoleHelper.WriteSuccess(LocManager.Get("egg_sandwich_reward"));
			ConsoleHelper.WriteLine();
		}

		private static void TriggerVersionAll()
		{
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line1", Assembly.GetExecutingAssembly().GetName().Version), ConsoleColor.Cyan);
			// The status lines read live favour, Mood and coin totals and change nothing.
			ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line2", Program.haogan.get()), ConsoleColor.Cyan);
			ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line3"), ConsoleColor.Cyan);
			ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line4", Program.haogan.Mood), ConsoleColor.Cyan);
			ConsoleHelper.WriteColoredLine(LocManager.Get("egg_ver_line5", ShopManager.Coins), ConsoleColor.Cyan);
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteCat(LocManager.Get("egg_ver_cat"));
			ConsoleHelper.WriteLine();
		}

		private static void TriggerTenMeow()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_10meow").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteSystem(lines[1]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(300);
			ConsoleHelper.WriteCat(lines[2]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(1, true);
			Program.haogan.save();
		}

		private static void TriggerSleep()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_sleep").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteCat(lines[1]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			ConsoleHelper.WriteSystem(lines[2]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(1, true);
			Program.haogan.save();
		}

		private static void TriggerDog()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_dog").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(400);
			
			// Segments 0 and 4 are fixed, and one of segments 1 to 3 is chosen at random between
			// them.
			var responses = new[] { lines[1], lines[2], lines[3] };
			var random = new Random();
			ConsoleHelper.WriteCat(responses[random.Next(responses.Length)]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(400);
			ConsoleHelper.WriteCat(lines[4]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerSing()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_sing").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			// Segments 1 to 3 are printed as sung lines, each wrapped in note marks and shown in
			// magenta.
			ConsoleHelper.WriteColoredLine("  ♪ " + lines[1] + " ♪", ConsoleColor.Magenta);
			Thread.Sleep(400);
			ConsoleHelper.WriteColoredLine("  ♪ " + lines[2] + " ♪", ConsoleColor.Magenta);
			Thread.Sleep(400);
			ConsoleHelper.WriteColoredLine("  ♪ " + lines[3] + " ♪", ConsoleColor.Magenta);
			Thread.Sleep(500);
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteCat(lines[4]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(2, true);
			Program.haogan.save();
		}

		private static void TriggerNyaHug()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_nyahug").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(300);
			ConsoleHelper.WriteSystem(lines[1]);
			ConsoleHelper.WriteLine();
			ConsoleHelper.WriteCat(lines[2]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(1, true);
			Program.haogan.save();
			Program.days.change_action(1);
			Program.days.save();
		}

		private static void TriggerTime()
		{
			ConsoleHelper.WriteLine();
			string now = DateTime.Now.ToString("HH:mm:ss");
			var lines = LocManager.Get("egg_time").Split('|');
			ConsoleHelper.WriteCat(lines[0].Replace("{0}", now));
			ConsoleHelper.WriteLine();
			Thread.Sleep(300);
			
			// Hour buckets map to segments: 6–11 gives 1, 12–13 gives 2, 14–17 gives 3, 18–21
			// gives 4, 22, 23 and 0 give 5, and 1–5 give 6. Example: at 00:30 h is 0, which fails
			// the first four tests and matches h < 1, so segment 5 is shown.
			int h = DateTime.Now.Hour;
			int respIdx;
			if (h >= 6 && h < 12) respIdx = 1;
			else if (h >= 12 && h < 14) respIdx = 2;
			else if (h >= 14 && h < 18) respIdx = 3;
			else if (h >= 18 && h < 22) respIdx = 4;
			else if (h >= 22 || h < 1) respIdx = 5;
			else respIdx = 6;
			ConsoleHelper.WriteCat(lines[respIdx]);
			ConsoleHelper.WriteLine();
		}

		private static void TriggerWish()
		{
			ConsoleHelper.WriteLine();
			var lines = LocManager.Get("egg_wish").Split('|');
			ConsoleHelper.WriteCat(lines[0]);
			ConsoleHelper.WriteLine();
			Thread.Sleep(600);
			ConsoleHelper.WriteColored("  " + LocManager.Get("egg_wish_prompt"), ConsoleColor.Cyan);
			// Waits for a line of input and discards it. The reply is one of segments 1 to 5
			// chosen at random, whatever was typed.
			Console.ReadLine();
			ConsoleHelper.WriteLine();
			Thread.Sleep(500);
			var responses = new[] { lines[1], lines[2], lines[3], lines[4], lines[5] };
			var random = new Random();
			ConsoleHelper.WriteCat(responses[random.Next(responses.Length)]);
			ConsoleHelper.WriteLine();
			Program.haogan.change(1, true);
			Program.haogan.save();
		}

		public static void CheckDateEasterEgg()
		{
			DateTime now = DateTime.Now;
			// The marker check runs before any date test, and the method returns early when it
			// reports false.
			if (!MarkerManager.CheckDaily("easteregg")) return;

			// The month-day pairs are all distinct, so at most one branch runs per call. Dates
			// outside these five show nothing.
			if (now.Month == 12 && now.Day == 25)
			{
				ConsoleHelper.WriteColoredLine(LocManager.Get("egg_xmas_banner"), ConsoleColor.Red);
				ConsoleHelper.WriteLine();
				ConsoleHelper.WriteCat(LocManager.Get("egg_xmas", Program.master));
				ConsoleHelper.WriteLine();
				// Gives one item of slot 6 and 3 favour; the gift message names the item through
				// its localized key.
				Program.item.getitem(6, 1);
				Program.item.saveitemquantity();
				Program.haogan.change(3, true);
				Program.haogan.save();
				ConsoleHelper.WriteSuccess(LocManager.Get("egg_xmas_gift", LocManager.Get("item_name_6"), 1));
				ConsoleHelper.WriteLine();
			}
			else if (now.Month == 1 && now.Day == 1)
			{
				ConsoleHelper.WriteColoredLine(LocManager.Get("egg_newyear_banner"), ConsoleColor.DarkYellow);
				ConsoleHelper.WriteLine();
				ConsoleHelper.WriteCat(LocManager.Get("egg_newyear", Program.master));
				ConsoleHelper.WriteLine();
				ShopManager.AddCoins(50);
				ConsoleHelper.WriteSuccess(LocManager.Get("egg_newyear_gift", 50));
				ConsoleHelper.WriteLine();
			}
			else if (now.Month == 2 && now.Day == 14)
			{
				ConsoleHelper.WriteColoredLine(LocManager.Get("egg_valentine_banner"), ConsoleColor.Magenta);
				ConsoleHelper.WriteLine();
				var lines = LocManager.Get("egg_valentine").Split('|');
				ConsoleHelper.WriteCat(lines[0]);
				ConsoleHelper.WriteLine();
				Thread.Sleep(500);
				ConsoleHelper.WriteSystem(lines[1]);
				ConsoleHelper.WriteLine();
				// Grants 10 favour, the largest grant here, and also spends one action.
				Program.haogan.change(10, true);
				Program.haogan.save();
				Program.days.change_action(1);
				Program.days.save();
				ConsoleHelper.WriteSuccess(LocManager.Get("egg_valentine_gift", 10));
				ConsoleHelper.WriteLine();
			}
			else if (now.Month == 10 && now.Day == 31)
			{
				ConsoleHelper.WriteColoredLine(LocManager.Get("egg_halloween_banner"), ConsoleColor.DarkYellow);
				ConsoleHelper.WriteLine();
				ConsoleHelper.WriteCat(LocManager.Get("egg_halloween"));
				ConsoleHelper.WriteLine();
			}
			else if (now.Month == 2 && now.Day == 22)
			{
				ConsoleHelper.WriteColoredLine(LocManager.Get("egg_catday_banner"), ConsoleColor.Yellow);
				ConsoleHelper.WriteLine();
				ConsoleHelper.WriteCat(LocManager.Get("egg_catday"));
				ConsoleHelper.WriteLine();
				// Gives 3 of slot 0 and 2 of slot 1, saving them together before adding 3 favour.
				Program.item.getitem(0, 3);
				Program.item.getitem(1, 2);
				Program.item.saveitemquantity();
				Program.haogan.change(3, true);
				Program.haogan.save();
				ConsoleHelper.WriteSuccess(LocManager.Get("egg_catday_gift", LocManager.Get("item_name_0"), 3, LocManager.Get("item_name_1"), 2));
				ConsoleHelper.WriteLine();
			}
		}

		private static DateTime GetBuildDate()
		{
			// Uses the assembly file's last write time as the date, so copying or touching the
			// file changes what is shown.
			string filePath = Assembly.GetExecutingAssembly().Location;
			return File.GetLastWriteTime(filePath);
		}
	}
}
