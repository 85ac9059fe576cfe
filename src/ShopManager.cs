/*
 * Keeps the player's coin balance and a fixed catalogue of 16 shop entries. Initialize builds the
 * catalogue with LocManager strings fetched at call time. LoadCoins restores the balance,
 * migrating an old plain-text file if one is present. AddCoins, SpendCoins and Buy change the
 * balance and save it immediately. Buy also grants items through Program.item and runs the item
 * achievement check.
 */
using System;

namespace 猫娘
{
    /// <summary>
    /// Id is the number the player picks, ItemId indexes the inventory, and Quantity is the number
    /// of units granted per purchase.
    /// </summary>
    public class ShopItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Price { get; set; }
        public int ItemId { get; set; }
        public int Quantity { get; set; }
    }

    public class ShopManager
    {
        private static ShopItem[] _shopItems;
        /// <summary>
        /// Only changed through the methods below, and each of them calls SaveCoins after a change.
        /// </summary>
        private static int _coins = 0;
        private const string CoinsFileOld = "coins.txt";

        public static int Coins => _coins;

        public static void Initialize()
        {
            // Catalogue Ids 1 to 16 map to inventory ItemIds 0 to 15, so ItemId is always Id - 1.
            _shopItems = new ShopItem[]
            {
                new ShopItem { Id=1, Name=LocManager.Get("shop_name_1"), Description=LocManager.Get("shop_desc_1"), Price=5, ItemId=0, Quantity=1 },
                new ShopItem { Id=2, Name=LocManager.Get("shop_name_2"), Description=LocManager.Get("shop_desc_2"), Price=15, ItemId=1, Quantity=1 },
                new ShopItem { Id=3, Name=LocManager.Get("shop_name_3"), Description=LocManager.Get("shop_desc_3"), Price=20, ItemId=2, Quantity=1 },
                new ShopItem { Id=4, Name=LocManager.Get("shop_name_4"), Description=LocManager.Get("shop_desc_4"), Price=30, ItemId=3, Quantity=1 },
                new ShopItem { Id=5, Name=LocManager.Get("shop_name_5"), Description=LocManager.Get("shop_desc_5"), Price=40, ItemId=4, Quantity=1 },
                new ShopItem { Id=6, Name=LocManager.Get("shop_name_6"), Description=LocManager.Get("shop_desc_6"), Price=50, ItemId=5, Quantity=1 },
                new ShopItem { Id=7, Name=LocManager.Get("shop_name_7"), Description=LocManager.Get("shop_desc_7"), Price=65, ItemId=6, Quantity=1 },
                new ShopItem { Id=8, Name=LocManager.Get("shop_name_8"), Description=LocManager.Get("shop_desc_8"), Price=80, ItemId=7, Quantity=1 },
                new ShopItem { Id=9, Name=LocManager.Get("shop_name_9"), Description=LocManager.Get("shop_desc_9"), Price=8, ItemId=8, Quantity=1 },
                new ShopItem { Id=10, Name=LocManager.Get("shop_name_10"), Description=LocManager.Get("shop_desc_10"), Price=12, ItemId=9, Quantity=1 },
                new ShopItem { Id=11, Name=LocManager.Get("shop_name_11"), Description=LocManager.Get("shop_desc_11"), Price=95, ItemId=10, Quantity=1 },
                new ShopItem { Id=12, Name=LocManager.Get("shop_name_12"), Description=LocManager.Get("shop_desc_12"), Price=120, ItemId=11, Quantity=1 },
                new ShopItem { Id=13, Name=LocManager.Get("shop_name_13"), Description=LocManager.Get("shop_desc_13"), Price=10, ItemId=12, Quantity=1 },
                new ShopItem { Id=14, Name=LocManager.Get("shop_name_14"), Description=LocManager.Get("shop_desc_14"), Price=15, ItemId=13, Quantity=1 },
                new ShopItem { Id=15, Name=LocManager.Get("shop_name_15"), Description=LocManager.Get("shop_desc_15"), Price=18, ItemId=14, Quantity=1 },
                new ShopItem { Id=16, Name=LocManager.Get("shop_name_16"), Description=LocManager.Get("shop_desc_16"), Price=25, ItemId=15, Quantity=1 },
            };
        }

        public static void LoadCoins()
        {
            // Migrate from old plain-text coins.txt
            if (SaveHelper.FileExists(CoinsFileOld))
            {
                // A first line that fails to parse starts the balance at 20. The encrypted save is
                // written before the old file is deleted.
                if (!int.TryParse(SaveHelper.ReadFirstLine(CoinsFileOld), out _coins)) _coins = 20;
                SaveCoins();
                SaveHelper.DeleteFile(CoinsFileOld);
                return;
            }
            string raw = SaveHelper.LoadEncrypted("save/coins.nyasave");
            // An unreadable or missing encrypted file gives null and resets the balance to 20.
            // Text that fails to parse leaves _coins at 0, because TryParse sets its out value to
            // 0.
            if (!string.IsNullOrEmpty(raw))
                int.TryParse(raw.Trim(), out _coins);
            else
                { _coins = 20; SaveCoins(); }
        }

        public static void SaveCoins() => SaveHelper.SaveEncrypted("save/coins.nyasave", _coins.ToString());

        public static void AddCoins(int amount)
        {
            // The amount's sign is not checked.
            _coins += amount;
            SaveCoins();
            ConsoleHelper.WriteSuccess(LocManager.Get("ui_coin_add", amount, _coins));
            // The achievement check is skipped while Program.achievements is null.
            Program.achievements?.CheckCoinAchievements(_coins);
        }

        public static bool SpendCoins(int amount)
        {
            // On failure the balance is left unchanged and nothing is printed.
            if (_coins >= amount)
            {
                _coins -= amount;
                SaveCoins();
                return true;
            }
            return false;
        }

        public static void DisplayShop()
        {
            if (_shopItems == null)
            {
                ConsoleHelper.WriteError(LocManager.Get("ui_shop_noinit"));
                return;
            }
            ConsoleHelper.DrawBox(LocManager.Get("ui_shop_title"), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("ui_shop_coin_fmt", _coins), ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("ui_shop_header"), ConsoleColor.Cyan);
            ConsoleHelper.DrawSeparator('-', 48, ConsoleColor.DarkGray);
            foreach (var item in _shopItems)
            {
                // Columns are the Id, the name left-aligned to 8 characters and the price
                // right-aligned to 4. Rows the player cannot afford are greyed out.
                ConsoleHelper.WriteColoredLine(
                    string.Format("  {0}   {1,-8}  {2,4}" + LocManager.Get("shop_coin_unit") + "  {3}", item.Id, item.Name, item.Price, item.Description),
                    _coins >= item.Price ? ConsoleColor.White : ConsoleColor.DarkGray
                );
            }
            ConsoleHelper.DrawSeparator('-', 48, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("ui_shop_hint"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Linear search by catalogue Id. It returns null before Initialize has run or when the Id
        /// is unknown.
        /// </summary>
        public static ShopItem GetItem(int shopId)
        {
            if (_shopItems == null) return null;
            foreach (var item in _shopItems)
                if (item.Id == shopId) return item;
            return null;
        }

        public static bool Buy(int shopId, int qty = 1)
        {
            var shopItem = GetItem(shopId);
            if (shopItem == null) { ConsoleHelper.WriteCat(LocManager.Get("ui_shop_noitem")); ConsoleHelper.WriteLine(); return false; }
            // A quantity below 1 is treated as 1, and anything above 99 is refused. The largest
            // possible charge is therefore 120 × 99 = 11880.
            if (qty < 1) qty = 1;
            if (qty > 99) { ConsoleHelper.WriteCat(LocManager.Get("ui_shop_max")); ConsoleHelper.WriteLine(); return false; }
            int total = shopItem.Price * qty;
            if (_coins < total)
            {
                // The shortfall is passed along with the total. For example, 3 units at a price of
                // 15 cost 45, and with 30 coins the player is short 15.
                ConsoleHelper.WriteCat(LocManager.Get("ui_shop_nocoins", Program.master, total, total - _coins));
                ConsoleHelper.WriteLine();
                return false;
            }
            // Coins are deducted and saved before the items are granted.
            _coins -= total;
            SaveCoins();
            Program.item.getitem(shopItem.ItemId, shopItem.Quantity * qty);
            Program.item.saveitemquantity();
            if (qty == 1)
                ConsoleHelper.WriteSuccess(LocManager.Get("ui_shop_ok", shopItem.Name, _coins));
            else
                ConsoleHelper.WriteSuccess(LocManager.Get("ui_shop_ok_bulk", shopItem.Name, qty, total, _coins));
            ConsoleHelper.WriteLine();
            // Achievements are checked against the shared static inventory array.
            Program.achievements?.CheckItemAchievements(item.quantity);
            return true;
        }
    }
}
