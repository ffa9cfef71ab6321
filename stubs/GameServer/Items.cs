// Stand-in for the game server's items, shop, referral programme, blog reward, rankings and player
// settings: using an item (batch 605), the purchase receipt check (300), the players brought in
// (141), an invite code (125), a milestone reward (142), the blog reward (123), the ranking list
// (932) and the notification settings (130). The item kinds are the world's ItemDatabase (config
// key M), the shop's offers its ResourceCatalog (config key N).
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Network;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>The item kind of the id in the world's ItemDatabase, or null.</summary>
        private GameItem ItemKind(int id)
        {
            JToken kind = ((JArray)World.Config["M"]["B"]).FirstOrDefault(i => (int)i["A"] == id);
            return World.Get<GameItem>(kind);
        }

        /// <summary>Adds (or takes, when negative) items of the kind to the player's bag (Player P).</summary>
        private static void AddItems(JObject player, int kind, long amount)
        {
            JArray bag = Model.List(player, "P");
            JToken stack = bag.FirstOrDefault(i => (int)i["A"] == kind);
            if (stack == null)
                bag.Add(stack = new JObject(new JProperty("A", kind), new JProperty("B", 0)));
            stack["B"] = (long)stack["B"] + amount;
            if ((long)stack["B"] <= 0)
                stack.Remove();
        }

        /// <summary>
        /// Uses one item of the player's (batch 605), as the game does on its side: a buff (type 9)
        /// starts now for its seconds (attribute 5) and cools down as long again, a bag (1) gives its
        /// ingredients, a resource (2) fills the city's storage of its kind (attribute 19) by its
        /// amount (attribute 20).
        /// </summary>
        [Batch(605)]
        private object UseItem(Call call, BatchCommandRequest data, DateTime time)
        {
            GameItem item = ItemKind(data.ItemId);
            JToken stack = Model.List(call.Player, "P").FirstOrDefault(i => (int)i["A"] == data.ItemId);
            if (item == null || stack == null || (long)stack["B"] < 1)
                throw new ServerError(ServerErrorCode.ERROR_BAG_NOT_ENOUGH_AMOUNT);
            AddItems(call.Player, item.Id, -1);
            switch (item.AttributeType)
            {
                case 9:
                    int kind = (int)item.GetAttributeValue(8);
                    TimeSpan duration = TimeSpan.FromSeconds(item.GetAttributeValue(5));
                    SetBuff(call.Player, "S", kind, time);
                    SetBuff(call.Player, "T", kind, time + duration);
                    SetBuff(call.Player, "U", kind, time + duration + duration);
                    break;
                case 1:
                    foreach (Ingredient ingredient in item.Ingredients ?? new Ingredient[0])
                        AddItems(call.Player, ingredient.IngredientId, ingredient.Count);
                    break;
                case 2:
                    JToken storage = call.Player.City().Buildings().FirstOrDefault(b => (long)b["B"] == item.GetAttributeValue(19));
                    if (storage != null)
                        storage["J"] = ((long?)storage["J"] ?? 0L) + item.GetAttributeValue(20);
                    break;
            }
            return null;
        }

        /// <summary>
        /// The receipt check of a store purchase (300; A the offer's place in the catalog, B the
        /// store's purchase JSON, C the result code, 2 bought). Only a purchase the store reports
        /// with its order id and signature is paid, and each order once: it credits the offer's
        /// gems (Player K, pushed to the game as a 702 gem change, S) and items. Anything else is
        /// refused.
        /// </summary>
        [Code(300)]
        private JObject CheckReceipt(Call call, GuildSearchRequest request)
        {
            JObject purchase = string.IsNullOrEmpty(request.keyword) ? new JObject() : JObject.Parse(request.keyword);
            string product = (string)purchase["productId"], order = (string)purchase["orderId"];
            JArray offers = (JArray)World.Config["N"]["B"];
            JToken offer = request.offset >= 0 && request.offset < offers.Count && (string)offers[request.offset]["B"] == product ? offers[request.offset] : offers.FirstOrDefault(o => (string)o["B"] == product);
            if (offer == null)
                throw new ServerError(ServerErrorCode.ERROR_PAYMENT_INVALID_ITEM);
            if (call.Account == null || request.count != 2 || string.IsNullOrEmpty(order) || string.IsNullOrEmpty((string)purchase["signature"]) || State.Accounts.Any(a => a.PaidOrders != null && a.PaidOrders.Contains(order)))
                throw new ServerError(ServerErrorCode.ERROR_PAYMENT_INVALID);
            (call.Account.PaidOrders = call.Account.PaidOrders ?? new List<string>()).Add(order);
            long gems = (long?)offer["J"] ?? 0L;
            call.Player["K"] = ((long?)call.Player["K"] ?? 0L) + gems;
            foreach (JToken item in (JArray)offer.SelectToken("L.B") ?? new JArray())
                AddItems(call.Player, (int)item["A"], (long)item["B"]);
            call.Push(702, new JObject(new JProperty("S", gems)));
            return new JObject();
        }

        /// <summary>Sets the time of the buff kind in the player's buff times under the key (S start, T end, U cooldown end).</summary>
        private static void SetBuff(JObject player, string key, int kind, DateTime time)
        {
            JArray times = Model.List(player, key);
            while (times.Count <= kind)
                times.Add(DateTime.MinValue);
            times[kind] = time;
        }
    }

    public sealed partial class Account
    {
        /// <summary>The store orders whose receipts were credited to this account.</summary>
        public List<string> PaidOrders;
    }
}
