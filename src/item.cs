/*
 * Holds the inventory as parallel static arrays indexed by item id. Ids, names and descriptions
 * are saved in one encrypted file and counts in another, while per-item affection effects are set
 * through their own setters. The load methods rebuild the arrays from those files, and the
 * integrity and migrate methods let the caller check or resize them against an expected item
 * count. Giving an item deducts its count, saves, and changes affection through Program.haogan.
 */
using System;
using System.Text;

namespace 猫娘
{
	public class item
	{
		private static string master = "主人";
		private static Random rand = new Random();

		// 物品编号、名字、描述、数量、好感度影响（下标一一对应）
		public static int[] item_id;
		public static string[] name;
		public static string[] description;
		public static int[] quantity;
		public static int[] item_haogan_v;

		public void initialization()
		{
			master = LocManager.Get("default_master");
			if (SaveHelper.FileExists("config/call.dat"))
				master = SaveHelper.ReadAllText("config/call.dat")?.Trim() ?? LocManager.Get("default_master");
		}

		public void setid(int n)
		{
			// Only ids, names and descriptions are resized; quantity and item_haogan_v are sized
			// by their own setters.
			item_id = new int[n];
			name = new string[n];
			description = new string[n];
			for (int i = 0; i < n; i++) item_id[i] = i;
		}

		public void setname(string value, int i)
		{
			name[i] = value;
		}

		public void setdescription(int i, string value)
		{
			description[i] = value;
		}

		// 每行一个物品：编号\t名字\t描述
		public void saveitem()
		{
			var sb = new StringBuilder();
			for (int i = 0; i < item_id.Length; i++)
				sb.Append(item_id[i]).Append('\t').Append(name[i]).Append('\t').Append(description[i]).Append('\n');
			SaveHelper.SaveEncrypted(Constants.ItemFile, sb.ToString());
		}

		public bool loaditem()
		{
			string content = SaveHelper.LoadEncrypted(Constants.ItemFile);
			if (string.IsNullOrEmpty(content)) return false;
			// One item per non-empty line; an id that fails to parse becomes 0.
			string[] lines = content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			setid(lines.Length);
			for (int i = 0; i < lines.Length; i++)
			{
				string[] parts = lines[i].Split('\t');
				int.TryParse(parts[0], out item_id[i]);
				name[i] = parts.Length > 1 ? parts[1] : "";
				description[i] = parts.Length > 2 ? parts[2] : "";
			}
			return true;
		}

		public void setquantity(int n)
		{
			quantity = new int[n];
		}

		public void setitemquantity(int i, int value)
		{
			quantity[i] = value;
		}

		public void saveitemquantity()
		{
			SaveHelper.SaveEncrypted(Constants.ItemQuantityFile, string.Join(",", quantity));
		}

		public bool loaditemquantity()
		{
			string content = SaveHelper.LoadEncrypted(Constants.ItemQuantityFile);
			if (string.IsNullOrEmpty(content)) return false;
			// Trim removes surrounding whitespace so a trailing newline does not spoil the last
			// count; a count that fails to parse becomes 0.
			string[] parts = content.Trim().Split(',');
			setquantity(parts.Length);
			for (int i = 0; i < parts.Length; i++) int.TryParse(parts[i], out quantity[i]);
			return true;
		}

		public bool integrity_id(int n)
		{
			return item_id != null && item_id.Length == n && name != null && name.Length == n;
		}

		public bool integrity_quantity(int n)
		{
			return quantity != null && quantity.Length == n;
		}

		// 数量数组改成n项，保留已有的数量
		public void migrate_quantity(int n)
		{
			// Keeps existing counts by index: old [3,1] with n = 4 gives [3,1,0,0], and a smaller
			// n drops the tail.
			int[] old = quantity ?? new int[0];
			setquantity(n);
			Array.Copy(old, quantity, Math.Min(old.Length, n));
		}

		public void setitemhaogan(int n)
		{
			item_haogan_v = new int[n];
		}

		public void setitemhaogan_value(int i, int value)
		{
			item_haogan_v[i] = value;
		}

		// 悄悄加进背包，提示由调用者来说
		public void getitem(int id, int qty)
		{
			// No bounds or sign check, and nothing is saved here.
			quantity[id] += qty;
		}

		public void randomgetitem(int n)
		{
			for (int k = 0; k < n; k++)
			{
				int id = rand.Next(quantity.Length);
				getitem(id, 1);
				ConsoleHelper.WriteSuccess(LocManager.Get("randevent_get_item", name[id], 1));
			}
			// Saved once, after all n items are added.
			saveitemquantity();
		}

		// r为0~5：0时捡到东西，掉落加成的日子1也算；小鱼干日捡到的是小鱼干
		public void probability_getitem(int r)
		{
			if (r == 0 || (r == 1 && Program.IsDropBoosted()))
			{
				// Fish days always give item 0; otherwise every index of quantity has an equal
				// chance.
				int id = Program.IsFishDay() ? 0 : rand.Next(quantity.Length);
				getitem(id, 1);
				ConsoleHelper.WriteCat(LocManager.Get("item_found", master, name[id]));
				ConsoleHelper.WriteLine();
			}
		}

		public void getitemlist()
		{
			ConsoleHelper.WriteColoredLine(LocManager.Get("item_list_title"), ConsoleColor.Cyan);
			// Stops at the shorter of the count and name arrays.
			for (int i = 0; i < quantity.Length && i < name.Length; i++)
			{
				ConsoleHelper.WriteColored("  [" + item_id[i] + "] " + name[i] + ": ", ConsoleColor.Yellow);
				ConsoleHelper.WriteColoredLine(LocManager.Get("item_fmt", quantity[i], item_haogan_v[i]), ConsoleColor.Gray);
			}
			ConsoleHelper.WriteLine();
		}

		// 把物品给猫娘：不够就说不够；否则扣数量、存档、按物品改好感度
		public void useitem(int id, int qty)
		{
			if (quantity[id] < qty)
			{
				ConsoleHelper.WriteCat(LocManager.Get("item_not_enough", master, name[id]));
				ConsoleHelper.WriteLine();
				return;
			}
			quantity[id] -= qty;
			// The count is saved before the affection change.
			saveitemquantity();
			// For example, an item worth -3 given twice gives v = -6: affection drops by 6 and the
			// dislike text shows 6. A v of 0 also takes the dislike text.
			int v = item_haogan_v[id] * qty;
			Program.haogan.change(Math.Abs(v), v > 0);
			Program.haogan.save();
			ConsoleHelper.WriteCat(LocManager.Get(v > 0 ? "item_use_like" : "item_use_dislike", master, name[id], Math.Abs(v)));
			ConsoleHelper.WriteLine();
		}
	}
}
