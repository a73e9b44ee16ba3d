/*
 * Exercises the zone-to-zone flow job against a SQLite file and a folder broker inside one
 * temporary folder. Each test rewrites the VehicleTagPass table with passes dated some minutes
 * before now and empties the outgoing queue. It then runs the job through the hosted CoreService
 * or through IDataManager.ProcessData. Finally it reads the written JSON back as sorted
 * origin>destination:flow strings.
 */
namespace Braroro.Elvovia.TC.ODManager.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.ODManager.BusinessLogic;
    using Microsoft.Data.Sqlite;
    using Microsoft.Extensions.Hosting;
    using Xunit;

    public class DataManagerTests
    {
        private static readonly string Folder = Directory.CreateTempSubdirectory("odmanager").FullName;
        private static readonly string Queue = Path.Combine(Folder, "Broker", "ZoneToZone");
        private static readonly string Database = $"Data Source={Path.Combine(Folder, "Measurements.db")}";

        static DataManagerTests()
        {
            // Set in the static constructor so the connection string and broker folder are in
            // place before any test resolves a service from the factory.
            DependencyFactory.Instance.Configuration["ConnectionStrings:Measurements"] = Database;
            DependencyFactory.Instance.Configuration["MessageBroker:Folder"] = Path.Combine(Folder, "Broker");
        }

        [Fact]
        public async Task FirstTimerRunSendsTheFlowOfEachZonePair()
        {
            // A goes from 1 to 2, B goes from 1 to 2 with its zone-3 pass in between ignored, and
            // C goes from 3 to 1, giving 1>2:2 and 3>1:1.
            Passes(("A", 1, 50), ("A", 2, 20), ("B", 1, 40), ("B", 3, 30), ("B", 2, 10), ("C", 3, 30), ("C", 1, 15));
            var service = DependencyFactory.Instance.Resolve<IEnumerable<IHostedService>>().OfType<CoreService>().Single();

            await service.StartAsync(default);
            // Waits up to 10 s for the first timer run to write a message; a timeout is not
            // asserted here but surfaces as a failed comparison below.
            SpinWait.SpinUntil(() => Directory.GetFiles(Queue, "*.json").Any(), 10000);
            await service.StopAsync(default);

            Assert.Equal(new[] { "1>2:2", "3>1:1" }, Flows());
        }

        [Fact]
        public void TagStayingInItsZoneOrPassingBeforeTheWindowMakesNoJourney()
        {
            // A stays in zone 1. The 70- and 61-minute passes of B and C are expected to fall
            // before the window, which leaves each of them one zone. Only D (59 then 5 minutes
            // ago) makes a journey.
            Passes(("A", 1, 50), ("A", 1, 10), ("B", 4, 70), ("B", 2, 30), ("C", 2, 40), ("C", 5, 61), ("D", 3, 59), ("D", 4, 5));

            DependencyFactory.Instance.Resolve<IDataManager>().ProcessData();

            Assert.Equal(new[] { "3>4:1" }, Flows());
        }

        [Fact]
        public void NoJourneySendsNothing()
        {
            Passes(("A", 1, 50), ("A", 1, 10));

            DependencyFactory.Instance.Resolve<IDataManager>().ProcessData();

            Assert.Empty(Flows());
        }

        /// <summary>Replaces the passes of the database: tag, zone and minutes ago; empties the queue.</summary>
        private static void Passes(params (string Tag, int Zone, int MinutesAgo)[] passes)
        {
            Directory.CreateDirectory(Queue);
            // Removes the files of the previous test so Flows sees only this test's messages; the
            // shared folder relies on xUnit running one class's tests one after another.
            Array.ForEach(Directory.GetFiles(Queue), File.Delete);
            using var connection = new SqliteConnection(Database);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE IF NOT EXISTS VehicleTagPass (Tag TEXT NOT NULL, ZoneId INTEGER NOT NULL, Timestamp TEXT NOT NULL); DELETE FROM VehicleTagPass;" +
                string.Concat(passes.Select(p => $"INSERT INTO VehicleTagPass VALUES ('{p.Tag}', {p.Zone}, '{DateTime.UtcNow.AddMinutes(-p.MinutesAgo):yyyy-MM-dd HH:mm:ss}');"));
            command.ExecuteNonQuery();
        }

        /// <summary>The flows sent: origin>destination:flow.</summary>
        private static string[] Flows() => Directory.GetFiles(Queue, "*.json")
            .SelectMany(file => JsonSerializer.Deserialize<MeasurementCollection>(File.ReadAllText(file), FolderMessageBroker.Json))
            .Select(m => $"{m.Samples[1].Parameters[0].Value}>{m.Samples[1].Parameters[1].Value}:{m.Samples[0].Value}")
            .OrderBy(flow => flow).ToArray();
    }
}
