/*
 * Checks what the game writes to the usage statistics log at fixture.StatsLog by running frames
 * through fixture.Do and fixture.Idle until the online worker has handled the queued commands.
 * Each test first drains the outgoing queue and empties the log, so commands left by earlier tests
 * in the shared "Game" collection cannot show up. The tracking test switches TrackingPermitted
 * off, then clears the queue and switches it back on so later tests start in a normal state.
 */
using System;
using System.IO;
using System.Threading;
using ImprovedXnaGame;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Everwinter.Tests
{
    /// <summary>
    /// Usage statistics, sent by the game's worker through http_proxy to the stand-in.
    /// </summary>
    [Collection("Game")]
    public class StatisticsTests
    {
        private readonly GameFixture fixture;

        public StatisticsTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Runs game frames until every queued command has been sent, then empties the record.
        /// </summary>
        private void SendEverythingAndClearTheRecord()
        {
            // Starts true so at least one frame runs; the loop ends only after a frame where the
            // worker is idle and CommandsToSendOverInternet is empty.
            bool sending = true;
            while (sending)
            {
                fixture.Do(() =>
                {
                    fixture.Idle();
                    sending = fixture.Game.OnlineWorker.IsBusy || fixture.Game.CommandsToSendOverInternet.Count > 0;
                });
            }
            // Emptying the log after the queue is drained means any later text comes from the
            // current test alone.
            File.WriteAllText(fixture.StatsLog, "");
        }

        [Fact]
        public void CheatKeyIsRecordedWithItsTime()
        {
            SendEverythingAndClearTheRecord();
            fixture.Do(() =>
            {
                fixture.StartLevel(LevelID.Tutorial);
                fixture.Step(300, 200, keys: new[] { Keys.LeftControl, Keys.LeftShift, Keys.F1 });
            });
            // The 20 second limit ends the wait even if nothing is ever logged, in which case the
            // assertion below fails on the empty text.
            DateTime deadline = DateTime.Now.AddSeconds(20);
            while (File.ReadAllText(fixture.StatsLog) == "" && DateTime.Now < deadline)
            {
                fixture.Do(() => fixture.Idle());
                Thread.Sleep(100);
            }
            // Exactly one line is expected: a date and time, then "CHEAT INGAME", then a single
            // newline.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d CHEAT INGAME\n$", File.ReadAllText(fixture.StatsLog));
        }

        [Fact]
        public void NothingIsSentWhileTrackingIsOff()
        {
            SendEverythingAndClearTheRecord();
            fixture.Do(() =>
            {
                fixture.Game.TrackingPermitted = false;
                fixture.Game.SendCommand("NOT TRACKED");
                fixture.Idle();
            });
            // The pause gives the worker time to send, so an empty log afterwards shows the
            // command really was held back.
            Thread.Sleep(1000);
            fixture.Do(() =>
            {
                fixture.Idle();
                Assert.Equal("", File.ReadAllText(fixture.StatsLog));
                // The command stays queued instead of being dropped while tracking is off.
                Assert.Equal(new[] { "NOT TRACKED" }, fixture.Game.CommandsToSendOverInternet);
                fixture.Game.CommandsToSendOverInternet.Clear();
                fixture.Game.TrackingPermitted = true;
            });
        }
    }
}
