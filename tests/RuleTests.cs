/*
 * Tests CookScoreboardService with a RecordingSender and no host, along with Scoreboard's address
 * parsing and the service installer's settings.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using LormeDor.ScoreboardWinService.Models;
using LormeDor.ScoreboardWinService.ScoreboardCore;
using LormeDor.ScoreboardWinService.Services;
using Xunit;

namespace LormeDor.ScoreboardWinService.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Sync_DropsAnOrderWhoseDeletionTimeHasPassed()
        {
            var sender = new RecordingSender();
            // Each test builds its own sender and service, so no rows carry over between tests.
            var service = new CookScoreboardService(sender);

            var old = service.QueueMessage("old", CookingPlace.Bar);
            // Set after queueing, so the next sync finds the order expired.
            old.DeletionTime = DateTime.Now.AddSeconds(-1);
            service.QueueMessage("fresh", CookingPlace.Bar);

            var rows = sender.CookBoard.WaitFor(r => r.ContainsKey(0) && r[0] == "fresh");
            // Bar orders take even rows, so row 2 is where "old" would appear; it is empty.
            Assert.Equal("", rows[2]);
        }

        [Fact]
        public void Sync_ShowsNewestFirstAndTenRowsAPlaceAtMost()
        {
            var sender = new RecordingSender();
            var service = new CookScoreboardService(sender);

            for (var i = 1; i <= 12; i++)
                service.QueueMessage("B" + i, CookingPlace.Bar);

            var rows = sender.CookBoard.WaitFor(r => r.ContainsKey(18) && r[0] == "B12" && r[18] == "B3");
            // Newest first on even rows: row 0 is B12, row 2 B11, down to row 18 B3; B1 and B2 are
            // not shown.
            Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(i => "B" + i), Enumerable.Range(0, 10).Select(i => rows[i * 2]));
            // Row 19 is the highest, twenty rows in all.
            Assert.Equal(19, rows.Keys.Max());
        }

        [Fact]
        public void Scoreboard_RejectsAMalformedIpOrMac()
        {
            Assert.Throws<FormatException>(() => new Scoreboard("127.0.0.x", "00-00-00-00-00-01", 5010));
            Assert.Throws<FormatException>(() => new Scoreboard("127.0.0.1", "00-00-zz", 5010));
        }

        [Fact]
        public void Installer_IsFoundLikeInstallUtilDoesAndRegistersAnAutomaticDelayedService()
        {
            // Picks the only type marked RunInstaller(true), as InstallUtil does, and creates it
            // through its parameterless constructor.
            var installer = (Installer)Activator.CreateInstance(typeof(ScoreboardService).Assembly.GetTypes()
                .Single(t => t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true));

            var service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.True(service.DelayedAutoStart);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }
    }
}
