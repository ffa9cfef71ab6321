// Stand-in for the game server's chat, mail and friends: the chat channels (a faction's, "K1-1",
// and a guild's, its id) with their lines (704 history, 706 world line, 707 guild line), the guild
// members' help requests (228, 236), the mailboxes (800 send, 801 read, 802 delete, 803 star), the
// chat lines' attached map markers (1002) and the players one brought in (141). What one player
// sends reaches the others: a line is pushed (704) to every member of its channel, a mail (702) to
// its recipient. A player's mail and guild chat are brought to it when it subscribes to its
// faction channel at the start.
// Settings: MINERIA_SERVER_ANSWER (a text: the world's other players answer with it, a line in the
// same channel, a mail back to its sender), MINERIA_SERVER_GUILD (a guild id: a player without a
// guild joins that guild of the world's players).
using System;
using System.Collections.Generic;
using System.Linq;
using Mineria.Network;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class State
    {
        /// <summary>The lines of each chat channel (ChatLogs), oldest first, by channel id.</summary>
        public JObject Chats = new JObject();
    }

    public sealed partial class Account
    {
        /// <summary>The mails the player got (MailItem); null until the world's first mails are given.</summary>
        public JArray Mails;
    }

    public sealed partial class World
    {
        /// <summary>The lines each chat channel starts with (ChatLogs; D the author's player id).</summary>
        public JObject Chats;
        /// <summary>The mails every player finds in its box (MailItem; A the sender's player id).</summary>
        public JArray Mails;
    }

    public sealed partial class Server
    {
        /// <summary>
        /// ChatHistoryResponse: the channel's lines when asked with history. Subscribing to one's
        /// faction channel also brings the player its guild's lines and its mails (702 pushes).
        /// </summary>
        [Code(704)]
        private JObject ChatHistory(Call call, ChatHistoryRequest request)
        {
            if (request.IncludeHistory && call.Player != null && request.Channel == (string)call.Player["E"])
            {
                string guild = GuildOf(call.Player);
                if (guild != null)
                    call.Push(704, new JObject(new JProperty("A", Channel(guild)), new JProperty("B", guild)));
                foreach (JObject mail in Mailbox(call.Account))
                    call.Push(702, new JObject(new JProperty("Q", mail)));
                PushReports(call);
            }
            return new JObject(new JProperty("A", request.IncludeHistory ? Channel(request.Channel) : null), new JProperty("B", request.Channel));
        }

        /// <summary>A line in the player's faction channel (PairRequest: A its id, B the text).</summary>
        [Code(706)]
        private JObject WorldChat(Call call, PairRequest request)
        {
            Say(call.Account, (string)call.Player["E"], request.Primary, request.Secondary, call.Time);
            return new JObject();
        }

        /// <summary>A line in the player's guild channel.</summary>
        [Code(707)]
        private JObject GuildChat(Call call, PairRequest request)
        {
            string guild = GuildOf(call.Player);
            if (guild == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_NOT_IN_GUILD);
            Say(call.Account, guild, request.Primary, request.Secondary, call.Time);
            return new JObject();
        }

        /// <summary>Help given to a guild member's request of the first kind (A the line's ID).</summary>
        [Code(228)]
        private JObject HelpBuilding(Call call, PairRequest request)
        {
            Help(call, request.Primary, 1);
            return new JObject();
        }

        /// <summary>Help given to a request of the second kind.</summary>
        [Code(236)]
        private JObject HelpResearch(Call call, PairRequest request)
        {
            Help(call, request.Primary, 2);
            return new JObject();
        }

        /// <summary>
        /// A mail (MailRequest A: B subject, C text, A the recipient's LordInfo) goes to the
        /// recipient's box, and to the recipient at once when it is connected.
        /// </summary>
        [Code(800)]
        private JObject SendMail(Call call, JObject request)
        {
            JObject mail = (JObject)request["A"] ?? new JObject();
            Account to = State.FindPlayer((string)mail.SelectToken("A.B"));
            if (to == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_ACCOUNT_NOT_EXISTS);
            Deliver(call.Account, to, (string)mail["B"], (string)mail["C"], call.Time);
            string answer = Setting("MINERIA_SERVER_ANSWER", "");
            if (answer != "" && to.DeviceId == null && call.Account.DeviceId != null)
                Deliver(to, call.Account, (string)mail["B"], answer, call.Time);
            return new JObject();
        }

        /// <summary>Marks the mail (A: ID) read.</summary>
        [Code(801)]
        private JObject ReadMail(Call call, JObject request)
        {
            Mail(call, request)["E"] = 1;
            return new JObject();
        }

        [Code(802)]
        private JObject DeleteMail(Call call, JObject request)
        {
            Mail(call, request).Remove();
            return new JObject();
        }

        /// <summary>Stars the mail or takes its star (B); a starred mail's flags are 8.</summary>
        [Code(803)]
        private JObject StarMail(Call call, JObject request)
        {
            Mail(call, request)["E"] = (bool?)request["B"] == true ? 8 : 1;
            return new JObject();
        }

        /// <summary>A chat line's attached message (ProfileRequest A: ID, D flags, E description) is kept as sent.</summary>
        [Code(1002)]
        private JObject UpdateMessage(Call call, JObject request)
        {
            JObject message = (JObject)request["A"];
            foreach (JProperty channel in State.Chats.Properties())
                foreach (JObject line in channel.Value)
                    foreach (JObject attached in (line["H"] as JArray ?? new JArray()).Cast<JObject>())
                        if ((string)attached["ID"] == (string)message["ID"])
                        {
                            attached["D"] = message["D"];
                            attached["E"] = message["E"];
                            return new JObject();
                        }
            throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no message " + message["ID"]);
        }

        /// <summary>
        /// With MINERIA_SERVER_GUILD set to a guild's id, the players without a guild join it, as
        /// the guild's own join does.
        /// </summary>
        [Tick]
        private void JoinGuild(DateTime now)
        {
            string guild = Setting("MINERIA_SERVER_GUILD", "");
            GuildRecord record = guild == "" ? null : Guilds.Find(g => g.Id == guild);
            if (record != null)
                foreach (Account account in State.Accounts)
                    if (account.DeviceId != null && GuildOf(account.Player) == null)
                        Join(record, account, 1);
        }

        /// <summary>The channel's lines, from the world's when the channel is new.</summary>
        private JArray Channel(string id)
        {
            if (State.Chats[id] == null)
                State.Chats[id] = new JArray((World.Chats != null ? World.Chats[id] ?? new JArray() : new JArray()).Select(l => FromWorld(l, "D")));
            return (JArray)State.Chats[id];
        }

        private static string GuildOf(JObject player)
        {
            return (string)player.SelectToken("J.A");
        }

        /// <summary>The players of a channel: the faction's (E) or the guild's (J A).</summary>
        private IEnumerable<Account> Members(string channel)
        {
            return State.Accounts.Where(a => (string)a.Player["E"] == channel || GuildOf(a.Player) == channel);
        }

        /// <summary>LordInfo of a player: A name, B id, C portrait, D guild, E power, F faction, G honor, H title.</summary>
        private static JObject LordInfo(JObject player)
        {
            return new JObject(new JProperty("A", player["B"]), new JProperty("B", player["A"]), new JProperty("C", player["C"] ?? 0),
                new JProperty("D", player["J"]), new JProperty("E", player["G"] ?? 0), new JProperty("F", player["D"] ?? 0),
                new JProperty("G", player["H"] ?? 0), new JProperty("H", player["I"]));
        }

        /// <summary>
        /// Adds the line to the channel and pushes it to the members; with MINERIA_SERVER_ANSWER
        /// a world player of the channel (the last one who wrote there) answers a signed-in player's line.
        /// </summary>
        private void Say(Account from, string channel, string id, string text, DateTime time)
        {
            JObject line = new JObject(new JProperty("ID", State.NewId("L")), new JProperty("A", id ?? Guid.NewGuid().ToString()), new JProperty("B", text),
                new JProperty("C", time.ToUniversalTime()), new JProperty("D", LordInfo(from.Player)), new JProperty("E", 0));
            Channel(channel).Add(line);
            Push(channel, line);
            string answer = Setting("MINERIA_SERVER_ANSWER", "");
            // The world's player who wrote last in the channel answers, else its first.
            Account other = Channel(channel).Reverse().Select(l => State.FindPlayer((string)l.SelectToken("D.B"))).FirstOrDefault(a => a != null && a.DeviceId == null)
                ?? Members(channel).FirstOrDefault(a => a.DeviceId == null);
            if (answer != "" && from.DeviceId != null && other != null)
                Say(other, channel, null, answer, time);
        }

        private void Push(string channel, JObject line)
        {
            foreach (Account member in Members(channel))
                PushTo(member, 704, new JObject(new JProperty("A", new JArray(line)), new JProperty("B", channel)));
        }

        /// <summary>
        /// A help request of the kind (E) in the player's guild channel counts one more help from
        /// it (F: A helps, B limit, C until, D helpers) and goes again to the members.
        /// </summary>
        private void Help(Call call, string lineId, int kind)
        {
            string guild = GuildOf(call.Player);
            JObject line = guild == null ? null : Channel(guild).Cast<JObject>().FirstOrDefault(l => (string)l["ID"] == lineId && (int?)l["E"] == kind);
            if (line == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_NOT_IN_GUILD);
            JObject help = (JObject)line["F"];
            JArray helpers = Model.List(help, "D");
            if ((int)help["A"] >= (int)help["B"] || (DateTime)help["C"] < call.Time || helpers.Any(h => (string)h == call.Player.Id()))
                throw new ServerError(ServerErrorCode.ERROR_NO_PERMISSION);
            help["A"] = (int)help["A"] + 1;
            helpers.Add(call.Player.Id());
            Push(guild, line);
        }

        /// <summary>The player's mails, with the world's first mails on first use.</summary>
        private JArray Mailbox(Account account)
        {
            if (account.Mails == null)
            {
                account.Mails = new JArray();
                foreach (JToken mail in World.Mails ?? new JArray())
                    account.Mails.Add(FromWorld(mail, "A"));
            }
            return account.Mails;
        }

        /// <summary>A line or mail of the world data: its own id, the author's LordInfo for the player id under the key, now when undated.</summary>
        private JObject FromWorld(JToken entry, string author)
        {
            JObject copy = (JObject)entry.DeepClone();
            string date = author == "A" ? "D" : "C";
            copy["ID"] = State.NewId(author == "A" ? "M" : "L");
            copy[author] = LordInfo(State.FindPlayer((string)entry[author]).Player);
            copy[date] = copy[date] ?? DateTime.UtcNow;
            return copy;
        }

        /// <summary>A new unread mail (MailItem) in the recipient's box, pushed to it (702 Q).</summary>
        private void Deliver(Account from, Account to, string subject, string text, DateTime time)
        {
            JObject mail = new JObject(new JProperty("ID", State.NewId("M")), new JProperty("A", LordInfo(from.Player)), new JProperty("B", subject),
                new JProperty("C", text), new JProperty("D", time.ToUniversalTime()), new JProperty("E", 0), new JProperty("F", 0));
            Mailbox(to).Add(mail);
            PushTo(to, 702, new JObject(new JProperty("Q", mail)));
        }

        /// <summary>The sender's mail that the request names (MailRequest A: ID).</summary>
        private JObject Mail(Call call, JObject request)
        {
            string id = (string)request.SelectToken("A.ID");
            JObject mail = Mailbox(call.Account).Cast<JObject>().FirstOrDefault(m => (string)m["ID"] == id);
            if (mail == null)
                throw new ServerError(ServerErrorCode.ERROR_UNKNOWN, "no mail " + id);
            return mail;
        }
    }
}
