/*
 * Request channel for "senduserbatchcommand" with error display turned off. Execute passes the
 * source, data and timestamp to SceneServices together with this type.
 */
using System;
using System.Security.Cryptography;
using Mineria.Data;
using fastJSON;
using SH.Model;

namespace SH.Protocol
{
    public class UserBatchCommand : ResponseChannel
    {
        public UserBatchCommand()
            : base(100, "senduserbatchcommand")
        {
            SetShowErrors(false);
        }

        public static void Execute(int src, object data, DateTime timestamp)
        {
            SceneServices.GetInstance().Execute(src, data, typeof(UserBatchCommand), timestamp);
        }
    }
}
