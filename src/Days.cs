/*
 * Tracks the in-game day and the number of actions spent in it, and persists both to
 * save/days.dat. change_action adds actions. CheckDayEnd then moves to the next day once the count
 * reaches Constants.MaxAction, plays a bedtime exchange using the names set by initialization,
 * resets the count and saves. load restores the pair, or starts at day 1 with no actions.
 */
using System;

namespace 猫娘
{
	public class Days
	{
		private static string name = "猫娘";
		private static string master = "主人";
		private haogan haogan = Program.haogan;
		public int day;
		public int action;
		
		/// <summary>
		/// Names start from localized defaults and are replaced by the trimmed contents of the
		/// config files when those exist; the fields are static, so every instance shares them.
		/// </summary>
		public void initialization()
		{
			name = LocManager.Get("default_name");
			master = LocManager.Get("default_master");
			if (SaveHelper.FileExists("config/call.dat"))
				master = SaveHelper.ReadAllText("config/call.dat")?.Trim() ?? LocManager.Get("default_master");
			
			if (SaveHelper.FileExists("config/name.dat"))
				name = SaveHelper.ReadAllText("config/name.dat")?.Trim() ?? LocManager.Get("default_name");
		}
		
		public void days_value(int value)
		{
			this.day = value;
		}
		
		public void action_value(int value)
		{
			this.action = value;
		}
		
		public void change_action(int value)
		{
			this.action += value;
			ConsoleHelper.UpdateTitle();
			RandomEvents.CheckInteractionMilestone(this.action);
		}
		
		public bool CheckDayEnd()
		{
			// Uses greater-or-equal rather than equality, so a count that jumps past the limit
			// still ends the day.
			if (this.action >= Constants.MaxAction)
			{
				this.day ++;
				MapManager.ResetToHome();
				Program.haogan.CheckDayStory(this.day);

				ConsoleHelper.WriteLine();
				ConsoleHelper.WriteCat(LocManager.Get("sys_bedtime", master));
				
				ConsoleHelper.WriteLine();
				Console.ReadKey();
				
				ConsoleHelper.WriteMaster(LocManager.Get("sys_goodnight_master", name));
				
				ConsoleHelper.WriteLine();
				Console.ReadKey();
				
				ConsoleHelper.WriteCat(LocManager.Get("sys_goodnight_cat", master));
				Console.ReadKey();
				
				ConsoleHelper.WriteLine();
				ConsoleHelper.WriteCat(LocManager.Get("sys_morning", master, master));
				Console.ReadKey();
				
				// The reset comes before save, so the file holds the new day with zero actions.
				this.action = 0;
				save();
				ConsoleHelper.UpdateTitle();
				ConsoleHelper.WriteLine();
				return true;
			}
			return false;
		}
		
		public int get_available_action()
		{
			// Nothing clamps this, so it goes negative once action has passed Constants.MaxAction.
			return Constants.MaxAction - this.action;
		}
		
		public void save() 
		{
			var content = $"day = {this.day}\r\naction = {this.action}";
			SaveHelper.WriteAllText("save/days.dat", content);
		}
		
		public void load() 
		{
			if (SaveHelper.FileExists("save/days.dat"))
			{
				var lines = SaveHelper.ReadAllLines("save/days.dat") ?? new string[0];
				for (int i = 0; i < lines.Length; i++)
				{
					if (lines[i].StartsWith("day = ")) 
					{
						// 6 and 9 are the lengths of the two prefixes. A failed parse sets the
						// field to 0, while a line absent from the file leaves the field's current
						// value.
						int.TryParse(lines[i].Substring(6), out day);
					}
					if (lines[i].StartsWith("action = ")) 
					{
						int.TryParse(lines[i].Substring(9), out action);
					}
				}
			}
			else
			{
				this.day = 1;
				this.action = 0;
			}
		}
	}
}
