/*
 * Runs the whole travel-time service in a temporary working folder and checks its tasks through
 * their effects: repository rows, JSON files in the broker's queue folders, and log and KML files.
 * The static constructor moves the current directory there, so Broker, Kml and logs resolve inside
 * it. It then starts every hosted service once and never stops them. Tests feed passes through
 * Receive and use their own tags so rows from other tests don't disturb their checks. Until polls
 * for up to 20 s while the background tasks work.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Logic;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Tests
{
    /// <summary>
    /// The program as it starts, with its shipped settings but for its folders, which are the test's own
    /// </summary>
    public class TravelTimeManagerTests
    {
        private static readonly DateTime T0 = DateTime.UtcNow.AddMinutes(-10);
        private static readonly IStatusMap statusMap;
        private static readonly IRepository<SampleDto> samples;
        private static readonly IRepository<VehicleTagDto> passes;
        private static readonly IRepository<TravelTimeDto> travelTimes;
        private static readonly IRepository<DetectionUnitDto> counters;

        static TravelTimeManagerTests()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("traveltimemanager").FullName);
            Directory.CreateDirectory("Kml");
            foreach (var file in new[] { "Kml/Nodes.kml", "Kml/OLD.kml" })
            {
                // Empty files dated two hours back: the KML test expects OLD.kml to be deleted and
                // Nodes.kml to be rewritten.
                File.WriteAllText(file, "");
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddHours(-2));
            }

            var factory = DependencyFactory.Instance;
            factory.Configuration["ConnectionStrings:SQLite"] = $"Data Source={Path.GetFullPath("TravelTimeManager.db")}";
            factory.Configuration["MessageBroker:Folder"] = Path.GetFullPath("Broker");
            // Started synchronously so the read task and the timers run in the background of every
            // test.
            foreach (var service in factory.Resolve<IEnumerable<IHostedService>>())
            {
                service.StartAsync(default).Wait();
            }

            statusMap = factory.Resolve<IStatusMap>();
            samples = factory.Resolve<IRepository<SampleDto>>();
            passes = factory.Resolve<IRepository<VehicleTagDto>>();
            travelTimes = factory.Resolve<IRepository<TravelTimeDto>>();
            counters = factory.Resolve<IRepository<DetectionUnitDto>>();
        }

        [Fact]
        public void ReadTaskStoresTheSamplesOfAnIncomingMessage()
        {
            Receive(("DU1", "READ", 0), ("DU9", "READ", 5));

            Until(() => samples.GetAll(s => s.Tag == "READ").Length == 2);
            Assert.Equal(T0, samples.GetAll(s => s.Tag == "READ" && s.DetectionUnit == "DU1").Single().Timestamp);
        }

        [Fact]
        public void ProcessTaskSendsTheValidTravelTimesAndStoresAll()
        {
            Receive(("DU1", "OK", 0), ("DU2", "OK", 120), ("DU3", "OK", 300), ("DU1", "FAST", 0), ("DU2", "FAST", 10));

            Until(() => samples.GetAll(s => s.Tag == "OK" || s.Tag == "FAST").Count(s => s.IsProcess) == 5);
            Until(() => File.Exists("logs/INCOMING_MSGS.log"));
            var stored = travelTimes.GetAll(t => t.VehicleTag == "OK" || t.VehicleTag == "FAST");
            // FAST's 10 s on P12 is below P12's 30 s minimum, so it is stored but not sent. OK
            // gives P12 = 120 s, P13 = 300 s and P23 = 300 − 120 = 180 s, all expected valid and
            // sent.
            Assert.Equal(new[] { "FAST P12 10 False", "OK P12 120 True", "OK P13 300 True", "OK P23 180 True" },
                stored.Select(t => $"{t.VehicleTag} {t.PathUid} {t.Value} {t.IsSend}").OrderBy(t => t));
            // Five pass rows for five samples: GetRoutes makes one row per logical node, so DU1,
            // DU2 and DU3 are each expected to map to exactly one node.
            Assert.Equal(5, passes.GetAll(p => p.Tag == "OK" || p.Tag == "FAST").Length);
            // Keeps out measurements dated at or before T0, which excludes any built from the
            // RECOVERY row of another test, whose CurrentPass keeps its default.
            Assert.Equal(new[] { "P12", "P13", "P23" }, Sent("TravelTime").Where(m => m.Samples[0].SampleTime > T0).Select(m => m.AssociatedAsset).OrderBy(p => p));
            // At least 2, not exactly 2, because other tests also send passes through DU1.
            Until(() => counters.GetAll(c => c.Uid == "DU1").Single().CountMeasure >= 2);
        }

        [Fact]
        public void TravelTimeIsValidWithinThePathBounds()
        {
            var path = statusMap.Path.Get("P12").ToDto();

            // Bounds are inclusive: 29 and 601 s fall outside P12's expected 30 to 600 s, while 30
            // and 600 s fall inside.
            Assert.Equal(new[] { false, true, true, false }, new[] { 29, 30, 600, 601 }.Select(s => path.CalculateTravelTime("TAG", T0, T0.AddSeconds(s)).IsValid));
            // Speed = Length / seconds × 3.6, so 42 km/h at 120 s means P12 is expected to be 1400
            // m long.
            Assert.Equal(42, path.CalculateTravelTime("TAG", T0, T0.AddSeconds(120)).Speed, 6);
        }

        [Fact]
        public void SearchPassingsKeepsTheLastPassPerNodeOfTheTagWithinTheExpiryWindow()
        {
            // Expected {2: −20 min}. The −61 min pass is too old, and node 2 keeps only its later
            // pass. OTHER is another tag, and the node-3 pass at T0 itself is also absent.
            var list = new List<VehicleTagDto>
            {
                new VehicleTagDto { Tag = "TAG", Node = 1, Timestamp = T0.AddMinutes(-61) },
                new VehicleTagDto { Tag = "TAG", Node = 2, Timestamp = T0.AddMinutes(-30) },
                new VehicleTagDto { Tag = "TAG", Node = 2, Timestamp = T0.AddMinutes(-20) },
                new VehicleTagDto { Tag = "TAG", Node = 3, Timestamp = T0 },
                new VehicleTagDto { Tag = "OTHER", Node = 4, Timestamp = T0.AddMinutes(-5) },
            };

            Assert.Equal(new Dictionary<uint, DateTime> { [2] = T0.AddMinutes(-20) }, list.SearchPassings("TAG", T0));
        }

        [Fact]
        public void DetectionUnitUnknownToTheStatusMapHasNoNodes()
        {
            var nodes = statusMap.GetLogicalNodes(new[] { "DU9", "DU2", "DU2" });

            Assert.Equal(new[] { "DU2" }, nodes.Keys);
            Assert.Equal(new[] { "P12" }, nodes["DU2"][2].Select(p => p.Uid));
        }

        [Fact]
        public void RecoveryTaskSendsAStoredUnsentTravelTimeOnceItsQueueCanBeWritten()
        {
            Directory.CreateDirectory("Broker");
            File.WriteAllText("Broker/TravelTimeRecovery", "a file where the queue's folder goes: sending fails");
            var travelTime = new TravelTimeDto { PathUid = "RECOVERY", VehicleTag = "RECOVERY", IsValid = true };
            travelTimes.AddRange(new[] { travelTime });

            // The 6 s pause lets the recovery timer try while the queue folder is blocked, so the
            // row must still be unsent; it is expected sent only after the file is removed.
            Thread.Sleep(6000);
            Assert.False(travelTimes.GetAll(t => t.Id == travelTime.Id).Single().IsSend);

            File.Delete("Broker/TravelTimeRecovery");
            Until(() => travelTimes.GetAll(t => t.Id == travelTime.Id).Single().IsSend);
            // Only RECOVERY is expected in this queue, so no other test's travel time may reach
            // it.
            Assert.Equal(new[] { "RECOVERY" }, Sent("TravelTimeRecovery").Select(m => m.AssociatedAsset));
        }

        [Fact]
        public void CleanTaskDeletesTheRowsCreatedBeforeTheExpiry()
        {
            // The test passes only if the configured Expired × Unit is under 25 hours; the second
            // row of each pair is created now and must survive.
            var old = DateTime.UtcNow.AddHours(-25);
            samples.AddRange(new[] { new SampleDto { Tag = "CLEAN", IsProcess = true, Created = old }, new SampleDto { Tag = "CLEAN", IsProcess = true } });
            passes.AddRange(new[] { new VehicleTagDto { Tag = "CLEAN", Created = old }, new VehicleTagDto { Tag = "CLEAN" } });
            travelTimes.AddRange(new[] { new TravelTimeDto { VehicleTag = "CLEAN", Created = old }, new TravelTimeDto { VehicleTag = "CLEAN" } });

            Until(() => new[]
            {
                samples.GetAll(s => s.Tag == "CLEAN").Select(s => s.Created),
                passes.GetAll(p => p.Tag == "CLEAN").Select(p => p.Created),
                travelTimes.GetAll(t => t.VehicleTag == "CLEAN").Select(t => t.Created),
            }.All(created => created.Count() == 1 && created.Single() > old));
        }

        [Fact]
        public void ProcessWritesTheRouteOfEachTagAndOldRoutesAreCleared()
        {
            Receive(("DU1", "KML", 0), ("DU3", "KML", 5));

            // Waiting for the closing </kml> avoids reading the file before it is fully written.
            Until(() => File.Exists("Kml/KML.kml") && File.ReadAllText("Kml/KML.kml").Contains("</kml>"));
            var kml = File.ReadAllText("Kml/KML.kml");
            Assert.Equal(2, kml.Split("<Point>").Length - 1);
            Assert.Contains("<LineString>\n        <coordinates>-3.7038,40.4168 -3.6738,40.4368</coordinates>", kml.Replace("\r", ""));
            Assert.Contains("Entry north", File.ReadAllText("Kml/Nodes.kml"));
            Assert.False(File.Exists("Kml/OLD.kml"));
        }

        /// <summary>
        /// Drops a message of VehicleTag measurements into the incoming queue: detection unit, tag, seconds after T0
        /// </summary>
        private static void Receive(params (string Unit, string Tag, int Seconds)[] items)
            => new FolderMessageBroker(Path.GetFullPath("Broker")).Send(new[] { "VehicleTag" }, new MeasurementCollection(items.Select(i => new Measurement
            {
                AssociatedAsset = i.Unit,
                Type = MeasurementType.VehicleTag,
                Samples = new List<Sample> { new Sample { SampleTime = T0.AddSeconds(i.Seconds), Parameters = new List<Parameter> { new Parameter("Tag", i.Tag) } } },
            })));

        /// <summary>
        /// Reads back every message written to one queue folder, using the broker's own JSON
        /// options.
        /// </summary>
        private static Measurement[] Sent(string queue) => Directory.GetFiles(Path.Combine("Broker", queue), "*.json")
            .SelectMany(file => JsonSerializer.Deserialize<MeasurementCollection>(File.ReadAllText(file), FolderMessageBroker.Json)).ToArray();

        /// <summary>
        /// A timeout after 20 s fails the test instead of returning false.
        /// </summary>
        private static void Until(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 20000));
    }
}
