// Stand-in for the game server's e-mail accounts: the address check (135), the verification code
// sent to the address (11), its check (113 with the code in H) and the binding (12). No mail goes
// out: the code is written to standard error, where the player reads it.
using System;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class Account
    {
        /// <summary>The address a code was last sent to, the code, and when.</summary>
        public string PendingEmail;
        public string Code;
        public DateTime CodeSent;
    }

    public sealed partial class Server
    {
        private static readonly Random codes = new Random();

        /// <summary>An address is free when no other account has it.</summary>
        [Code(135)]
        private JObject CheckEmail(Call call, ClaimRewardPayload request)
        {
            if (string.IsNullOrEmpty(request.Email) || request.Email.IndexOf('@') < 1)
                throw new ServerError(ServerErrorCode.ERROR_USER_INVALID_EMAIL_PASSWORD);
            if (State.Accounts.Exists(a => a != call.Account && a.Email == request.Email))
                throw new ServerError(ServerErrorCode.ERROR_USER_EMAIL_ALREADY_REGISTERED);
            return new JObject();
        }

        /// <summary>A new code for the address (PlayerRequest F); one a minute at most.</summary>
        [Code(11)]
        private JObject SendCode(Call call, PlayerRequest request)
        {
            Account account = Signed(call);
            CheckEmail(call, new ClaimRewardPayload { Email = request.DeviceId });
            if (account.Email != null)
                throw new ServerError(ServerErrorCode.ERROR_USER_INVALID_ACCOUNT_STATE);
            if (call.Time - account.CodeSent < TimeSpan.FromMinutes(1))
                throw new ServerError(ServerErrorCode.ERROR_USER_RESTORE_COOL_DOWN);
            lock (codes)
                account.Code = codes.Next(100000, 1000000).ToString();
            account.PendingEmail = request.DeviceId;
            account.CodeSent = call.Time;
            Console.Error.WriteLine("server: verification code " + account.Code + " sent to " + account.PendingEmail);
            return new JObject();
        }

        /// <summary>
        /// The code typed (PlayerRequest H) against the one sent: request 113, which the game sends
        /// only as this check (the guild search lists by 930).
        /// </summary>
        [Code(113)]
        private JObject CheckCode(Call call, PlayerRequest request)
        {
            Account account = Signed(call);
            if (account.Code == null || request.Version != account.Code)
                throw new ServerError(ServerErrorCode.ERROR_USER_INVALID_VERIFICATION_CODE);
            return new JObject();
        }

        /// <summary>Binds the address to the account: the code in H, the password in G.</summary>
        [Code(12)]
        private JObject Register(Call call, PlayerRequest request)
        {
            Account account = Signed(call);
            CheckCode(call, request);
            if (string.IsNullOrEmpty(request.Locale) || request.Locale.Length < 6)
                throw new ServerError(ServerErrorCode.ERROR_USER_INVALID_EMAIL_PASSWORD);
            CheckEmail(call, new ClaimRewardPayload { Email = account.PendingEmail });
            account.Email = account.PendingEmail;
            account.Password = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(account.Email + ":" + request.Locale)));
            account.Code = null;
            // Player Y is the e-mail, Z the account it signs in with.
            account.Player["Y"] = account.Player["Z"] = account.Email;
            return new JObject(new JProperty("A", account.Player));
        }

        /// <summary>The sender's account; a request that needs one and has none is refused.</summary>
        private static Account Signed(Call call)
        {
            if (call.Account == null)
                throw new ServerError(ServerErrorCode.ERROR_USER_CANNOT_LOGIN);
            return call.Account;
        }
    }
}
