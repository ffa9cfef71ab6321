using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Mineria.Tests.Network
{
    /// <summary>
    /// The startup chain against the loopback server: connection (7), client config (8), then a new
    /// account (10).
    /// </summary>
    [Collection("Network")]
    public class LoginFlowTests : Loopback
    {
        [Fact]
        public void NewAccountSessionRunsConnectionConfigAndCreate()
        {
            List<int> codes = new List<int>();
            string url = null;
            url = Serve((s, f) =>
            {
                int code = (int)f["code"];
                lock (codes) codes.Add(code);
                // One continent, K1, the default: its primary address (F) is this server, with no
                // fallbacks (E).
                if (code == 7)
                    s.Reply(f, new { A = new { A = "u" }, C = "K1", E = "v", F = new { A = "r", B = new[] { new { A = "K1", F = url, E = new string[0] } } } });
                else if (code == 8)
                    s.Reply(f, new { N = new { } });
                else if (code == 10)
                    s.Reply(f, new { A = new { }, C = "dk" });
            });
            Environment.SetEnvironmentVariable("MINERIA_SERVER", url);
            // A first start: nothing stored, no player.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString()));
            Player.Current = null;
            bool? done = null;
            // As in the game, the update manager exists before a reply hands it work.
            Mineria.Utils.UpdateManager.BeginInvoke(delegate { });
            LoginFlow flow = new LoginFlow();
            flow.RegisterCompletion(r => done = r);
            flow.BeginSession(true);
            DateTime end = DateTime.Now + Wait;
            while (done == null && DateTime.Now < end)
                UnityHost.Frame();

            Assert.Equal(new[] { 7, 8, 10 }, codes);
            Assert.False(done);
            Assert.Equal("K1", Continent.Current.ffu);
        }
    }
}
