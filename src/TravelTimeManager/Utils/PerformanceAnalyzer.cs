using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Logic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Utils
{
    /// <summary>
    /// Defines the <see cref="PerformanceAnalyzer" />.
    /// </summary>
    internal class PerformanceAnalyzer : IPerformanceAnalyzer
    {
        /// <summary>
        /// Defines the timers.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Stopwatch> watchs = new ConcurrentDictionary<Guid, Stopwatch>();

        /// <summary>
        /// Defines the statusMap.
        /// </summary>
        private readonly IStatusMap statusMap;

        /// <summary>
        /// Defines the duRepository.
        /// </summary>
        private readonly IRepository<DetectionUnitDto> duRepository;

        /// <summary>
        /// Defines the kmlRoute.
        /// </summary>
        private readonly IKmlRouteLogger kmlRoute;

        /// <summary>
        /// Defines the config.
        /// </summary>
        private readonly IServiceConfig config;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceAnalyzer"/> class.
        /// </summary>
        /// <param name="statusMap">The statusMap<see cref="IStatusMap"/>.</param>
        /// <param name="duRepository">The duRepository<see cref="IRepository{DetectionUnitDto}"/>.</param>
        /// <param name="kmlRoute">The kmlRoute<see cref="IKmlRouteLogger"/>.</param>
        /// <param name="config">The config<see cref="IServiceConfig"/>.</param>
        public PerformanceAnalyzer(
            IStatusMap statusMap,
            IRepository<DetectionUnitDto> duRepository,
            IKmlRouteLogger kmlRoute,
            IServiceConfig config)
        {
            // The PerformanceAnalyzer times one processing cycle from StartNew to Stop, updates
            // detection unit counters, and builds the summary line.
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.duRepository = duRepository ?? throw new ArgumentNullException(nameof(duRepository));
            this.kmlRoute = kmlRoute ?? throw new ArgumentNullException(nameof(kmlRoute));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// The StartNew.
        /// </summary>
        /// <returns>The <see cref="Guid"/>.</returns>
        public Guid StartNew()
        {
            // Counter creation is started but not awaited, so StartNew returns before it finishes.
            Task.Factory.StartNew(() => duRepository.CreateCounters(statusMap));

            var id = Guid.NewGuid();
            // Keying by a fresh Guid lets several cycles run at once, each with its own stopwatch.
            watchs.TryAdd(id, Stopwatch.StartNew());

            return id;
        }

        /// <summary>
        /// The Stop.
        /// </summary>
        /// <param name="id">The id<see cref="Guid"/>.</param>
        /// <param name="samples">The samples<see cref="IEnumerable{SampleDto}"/>.</param>
        /// <param name="travelTimes">The travelTimes<see cref="IEnumerable{TravelTimeDto}"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        public string Stop(Guid id, IEnumerable<SampleDto> samples, IEnumerable<TravelTimeDto> travelTimes)
        {
            Task.Factory.StartNew(() => duRepository.UpdateCounters(statusMap, samples));

            // id must come from StartNew and be stopped only once; an unknown or already removed
            // id leaves watch null, and Stop throws.
            watchs.TryRemove(id, out var watch);
            watch.Stop();

            // samples must not be empty, since First() throws on an empty sequence. It is
            // enumerated several times here and by the background tasks. Example: samples tagged
            // A, A, B give "Samples: 3 | Vehicles: 2". Sent counts IsSend whether or not the
            // travel time is valid.
            var msg = $"Samples: {samples.Count()} | " +
                    $"Vehicles: {samples.Select(a => a.Tag).Distinct().Count()} | " +
                    $"Travel Times: {travelTimes.Where(a => a.IsValid).Count()} | " +
                    $"Sent: {travelTimes.Count(a => a.IsSend)} | " +
                    $"First: {samples.OrderBy(a => a.Timestamp).First().Timestamp.ToSqlStringLocal()} | " +
                    $"Last: {samples.OrderBy(a => a.Timestamp).Last().Timestamp.ToSqlStringLocal()} | " +
                    $"IN {watch.ElapsedMilliseconds} ms";

            // The file write runs in the background, so the message is returned without waiting
            // for it.
            Task.Factory.StartNew(() => { FileLogger.Write(msg, "INCOMING_MSGS"); });

            // Duplicate tags can be passed; Log only uses them for a Contains filter.
            if (config.LogKml)
                kmlRoute.Log(samples.Select(a => a.Tag));

            return msg;
        }

        #region IDisposable Support
        /// <summary>
        /// Disposing the analyzer also disposes the injected route logger, whose timers stop with
        /// it.
        /// </summary>
        protected virtual void Dispose(bool disposing) => kmlRoute.Dispose();
        /// <summary>
        /// The Dispose.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Finalize.
        /// </summary>
        ~PerformanceAnalyzer()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
}
