// Stand-in for the game server's items, shop, referral programme, rewards, rankings, help desk and
// player settings: using an item (batch 605), the purchase receipt check (300), a reward claimed
// (123: the blog's, a gift's), an invite code (125), the players brought in (141), a milestone
// reward (142), the notification settings (130), a help ticket (139) and the ranking (932). The
// item kinds are the world's ItemDatabase (config key M), the shop's offers its ResourceCatalog
// (N), the referral programme its ReferralState (V); the rewards are the world's Rewards.
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Network;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Server
    {
        /// <summary>Adds (or takes, when negative) items of the kind to the player's bag (Player P).</summary>
        private static void AddItems(JObject player, int kind, long amount)
        {
            if (amount > 0)
                Add(Model.List(player, "P"), kind, amount);
            else
                Remove(Model.List(player, "P"), kind, -amount);
        }

        /// <summary>
        /// Uses one item of the player's (batch 605), as the game does on its side: a buff (type 9)
        /// starts now for its seconds (attribute 5) and cools down as long again, a bag (1) gives its
        /// ingredients, a resource (2) fills the city's storage of its kind (attribute 19) by its
        /// amount (attribute 20), and the city goes to the game (702 O).
        /// </summary>
        [Batch(605)]
        private object UseItem(Call call, BatchCommandRequest data, DateTime time)
        {
            GameItem item = ItemTable.GetItem(data.ItemId);
            if (item == null || Count(Model.List(call.Player, "P"), data.ItemId) < 1)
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
                    call.Push(702, new JObject(new JProperty("O", call.Player.City())));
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
            PayGems(call, (long?)offer["J"] ?? 0L);
            foreach (JToken item in (JArray)offer.SelectToken("L.B") ?? new JArray())
                AddItems(call.Player, (int)item["A"], (long)item["B"]);
            return new JObject();
        }

        /// <summary>
        /// A reward claim (123): the blog's latest post (E) pays the world's blog gems once per post;
        /// a gift of the player's (H: the joining reward or a referral reward) pays the world's gift
        /// gems once, and a joining reward then leaves the gifts. Gems reach the game as a 702 gem
        /// change (S).
        /// </summary>
        [Code(123)]
        private JObject ClaimReward(Call call, ClaimRewardPayload request)
        {
            JObject blog = (JObject)World.Rewards["Blog"];
            if (request.BlogId != null)
            {
                if (request.BlogId == (string)blog["B"] && call.Account.BlogRead != request.BlogId)
                {
                    call.Account.BlogRead = request.BlogId;
                    PayGems(call, (long)blog["C"]);
                }
                return new JObject();
            }
            JObject gifts = Gifts(call.Player);
            JToken gift = new[] { gifts["D"] }.Concat(Model.List(gifts, "B")).FirstOrDefault(g => g is JObject && (string)g["A"] == request.Id);
            if (gift == null || (int?)gift["E"] == 2)
                throw new ServerError(ServerErrorCode.ERROR_SHOP_NEW_USER_GIFT_CLAIMED);
            gift["E"] = 2;
            if (gift == gifts["D"])
                gifts.Remove("D");
            PayGems(call, (long)World.Rewards["Gift"]);
            return new JObject();
        }

        private static void PayGems(Call call, long gems)
        {
            call.Player["K"] = ((long?)call.Player["K"] ?? 0L) + gems;
            call.Push(702, new JObject(new JProperty("S", gems)));
        }

        /// <summary>The player's gifts (Player AZ).</summary>
        private static JObject Gifts(JObject player)
        {
            if (!(player["AZ"] is JObject))
                player["AZ"] = new JObject();
            return (JObject)player["AZ"];
        }

        /// <summary>A player's invite code: nine characters from the id.</summary>
        public static string InviteCode(string id)
        {
            return id.ToUpperInvariant().PadLeft(9, '0');
        }

        /// <summary>
        /// An invite code entered (np, 125; C the code): its owner has brought the player in (AI
        /// count, AJ ids), and the player is referred (AK) with a joining reward (AZ D) to claim.
        /// The reply's player (A) carries both.
        /// </summary>
        [Code(125)]
        private JObject EnterInviteCode(Call call, ClaimRewardPayload request)
        {
            string code = (request.eqs ?? "").ToUpperInvariant();
            Account owner = State.Accounts.Find(a => a.Player != null && a.Player != call.Player && (string)a.Player["AF"] == code);
            if (owner == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_REFERRER_NOT_FOUND);
            if ((bool?)call.Player["AK"] == true)
                throw new ServerError(ServerErrorCode.ERROR_USER_ALREADY_REFERRED);
            owner.Player["AI"] = ((int?)owner.Player["AI"] ?? 0) + 1;
            Model.List(owner.Player, "AJ").Add(call.Player.Id());
            call.Player["AK"] = true;
            Gifts(call.Player)["D"] = new JObject(new JProperty("A", State.NewId("G")), new JProperty("B", owner.Player.Id()), new JProperty("C", "Joining"), new JProperty("D", "icon_1"), new JProperty("E", 1), new JProperty("F", call.Time));
            return new JObject(new JProperty("A", new JArray(call.Player)));
        }

        /// <summary>The players the player brought in (141): those named in its AJ, in the reply's B.</summary>
        [Code(141)]
        private JObject BroughtIn(Call call, ClaimRewardPayload request)
        {
            JArray ids = Model.List(call.Player, "AJ");
            return new JObject(new JProperty("B", new JArray(State.Accounts.Where(a => a.Player != null && ids.Any(id => (string)id == a.Player.Id())).Select(a => a.Player))));
        }

        /// <summary>
        /// A milestone reward of the referral programme claimed (142; F its key): once the player
        /// has brought in its number of players (G), it becomes a referral reward (AZ B) to
        /// claim, pushed to the game as the player's referral rewards (702 W).
        /// </summary>
        [Code(142)]
        private JObject ClaimMilestone(Call call, ClaimRewardPayload request)
        {
            JToken milestone = ((JArray)World.Config["V"]["D"]).FirstOrDefault(m => (string)m["A"] == request.Key);
            JArray rewards = Model.List(Gifts(call.Player), "B");
            if (milestone == null || ((int?)call.Player["AI"] ?? 0) < (int)milestone["G"])
                throw new ServerError(ServerErrorCode.ERROR_USER_INVALID_ACCOUNT_STATE, "milestone not reached");
            if (rewards.Any(r => (string)r["C"] == request.Key))
                throw new ServerError(ServerErrorCode.ERROR_SHOP_NEW_USER_GIFT_CLAIMED);
            rewards.Add(new JObject(new JProperty("A", State.NewId("G")), new JProperty("B", call.Player.Id()), new JProperty("C", request.Key), new JProperty("D", (string)milestone["D"]), new JProperty("E", 1), new JProperty("F", call.Time)));
            call.Push(702, new JObject(new JProperty("W", rewards)));
            return new JObject();
        }

        /// <summary>The player's notification settings (130; I), kept as its AQ.</summary>
        [Code(130)]
        private JObject SetNotifications(Call call, ClaimRewardPayload request)
        {
            call.Player["AQ"] = request.Setting;
            return new JObject();
        }

        /// <summary>A help-desk conversation opened (139): the reply names the player's ticket (A A).</summary>
        [Code(139)]
        private JObject OpenHelpTicket(Call call, JObject request)
        {
            string ticket = (string)call.Player["AG"] ?? (string)(call.Player["AG"] = State.NewId("T"));
            return new JObject(new JProperty("A", new JObject(new JProperty("A", ticket))));
        }

        /// <summary>
        /// A ranking (932): the world's players, strongest first (GuildResponse C, a Guild whose C
        /// lists members: A name, D rank, J the power ranked by).
        /// </summary>
        [Code(932)]
        private JObject Ranking(Call call, GuildJoinRequest request)
        {
            IEnumerable<JObject> players = State.Accounts.Where(a => a.Player != null).Select(a => a.Player).OrderByDescending(p => (long?)p["G"] ?? 0L);
            JArray members = new JArray(players.Select(p => new JObject(new JProperty("A", p["B"]), new JProperty("D", 0), new JProperty("J", (long?)p["G"] ?? 0L))));
            return new JObject(new JProperty("C", new JObject(new JProperty("C", members))));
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
        /// <summary>The blog post whose reading was rewarded last.</summary>
        public string BlogRead;
    }

    public sealed partial class World
    {
        /// <summary>The rewards: Blog (A address, B latest post, C gems for reading it), Gift (gems of a claimed gift).</summary>
        public JObject Rewards;
    }
}
