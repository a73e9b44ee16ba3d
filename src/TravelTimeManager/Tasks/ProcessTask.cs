/*
 * Runs as a timer-driven background service that takes samples not yet processed from a repository
 * and keeps those whose detection unit resolves to a logical node in the status map. It turns each
 * kept sample into vehicle passes and travel times by matching them against that vehicle tag's
 * earlier passes. Tags are processed in parallel, but each tag's samples go in timestamp order, so
 * a later sample can match passes created by an earlier one through a shared concurrent cache.
 * Valid travel times are sent in chunks through the message broker and the sent ones are marked.
 * Samples, new passes and every computed travel time are then written back together.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Logic;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Tasks
{
    /// <summary>
    /// Process data in repository
    /// </summary>
    /// <seealso cref="HostedServiceBase" />
    class ProcessTask : HostedServiceBase
    {
        #region Private Members
        private readonly IStatusMap statusMap;
        private readonly IMessageBroker messageBroker;
        private readonly IRepository<SampleDto> sampleRepository;
        private readonly IRepository<VehicleTagDto> vehicleRepository;
        private readonly IRepository<TravelTimeDto> travelTimeRepository;
        private readonly IPerformanceAnalyzer analysis;
        /// <summary>
        /// Supplies the Enabled flag, the timer setting, the parallelism limit, the chunk size for
        /// sending and the outgoing queue names used below.
        /// </summary>
        private readonly IProcessTaskConfig config;
        private readonly IServiceConfig srvConfig;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessTask"/> class.
        /// </summary>
        /// <param name="messageBroker">The message broker.</param>
        /// <param name="statusMap">The StatusMap.</param>
        /// <param name="sampleRepository">The sample repository.</param>
        /// <param name="vehicleRepository">The pass repository.</param>
        /// <param name="travelTimeRepository">The travel time repository.</param>
        /// <param name="analysis">The analysis.</param>
        /// <param name="config">The configuration.</param>
        /// <param name="srvConfig">The service configuration.</param>
        /// <exception cref="System.ArgumentNullException">
        /// messageBroker
        /// or
        /// statusMap
        /// or
        /// sampleRepository
        /// or
        /// vehicleRepository
        /// or
        /// travelTimeRepository
        /// or
        /// analysis
        /// or
        /// config
        /// or
        /// srvConfig
        /// </exception>
        public ProcessTask(IMessageBroker messageBroker,
            IStatusMap statusMap,
            IRepository<SampleDto> sampleRepository,
            IRepository<VehicleTagDto> vehicleRepository,
            IRepository<TravelTimeDto> travelTimeRepository,
            IPerformanceAnalyzer analysis,
            IProcessTaskConfig config,
            IServiceConfig srvConfig)
        {
            // Every dependency is required; a null argument fails construction with an
            // ArgumentNullException naming that parameter.
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.sampleRepository = sampleRepository ?? throw new ArgumentNullException(nameof(sampleRepository));
            this.vehicleRepository = vehicleRepository ?? throw new ArgumentNullException(nameof(vehicleRepository));
            this.travelTimeRepository = travelTimeRepository ?? throw new ArgumentNullException(nameof(travelTimeRepository));
            this.analysis = analysis ?? throw new ArgumentNullException(nameof(analysis));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.srvConfig = srvConfig ?? throw new ArgumentNullException(nameof(srvConfig));
        }
        #endregion

        #region HostedServiceBase Impl

        /// <summary>
        /// When overridden in a derived class, executes the background operation as an asynchronous task.
        /// </summary>
        /// <param name="cancellationToken">Triggered when <see cref="Microsoft.Extensions.Hosting.IHostedService.StopAsync(System.Threading.CancellationToken)" /> is called.</param>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // No work is done in this method itself: when enabled it only starts the timer, and
            // when disabled it starts no timer and disposes the broker at once. Either way it
            // returns an already completed task.
            if (config.Enabled)
            {
                this.messageBroker.Name = nameof(ProcessTask);
                base.StartTimer(config.Timer);
            }
            else
            {
                messageBroker.Dispose();
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Called when the timer was elapsed.
        /// </summary>
        /// <param name="state">The state.</param>
        protected override void OnTimerElapsed(object state)
        {
            // The id returned here is passed to Stop at the end of the run, so the measurement
            // covers the whole tick.
            var performanceId = analysis.StartNew();

            var allSamples = sampleRepository.GetAll(a => !a.IsProcess);

            if (!allSamples.Any())
            {
                Logger.Debug("No pending samples have been found for processing");
                return;
            }

            // The result is keyed by detection unit, and each value maps node ids to their paths.
            // Samples whose unit is missing here are dropped below and keep their unprocessed
            // flag, so they are fetched again on the next tick.
            var allNodes = statusMap.GetLogicalNodes(allSamples.Select(m => m.DetectionUnit));

            if (!allNodes.Any())
            {
                return;
            }

            // Sorting before the grouping at the parallel loop matters: GroupBy keeps source order
            // inside each group, so every tag's samples are handled oldest first.
            var sample = allSamples.Where(s => allNodes.ContainsKey(s.DetectionUnit))
                .OrderBy(a => a.Timestamp).ToArray();

            if (!sample.Any())
            {
                return;
            }

            // The count is of all pending samples, including any dropped for having no logical
            // node.
            Logger.Info($"Process {allSamples.Length} samples");

            var vehicles = sample.Select(a => a.Tag).Distinct().ToArray();

            // Builds a per-tag cache of stored passes for just the tags in this batch, each list
            // sorted by ascending timestamp. It is a concurrent dictionary because the parallel
            // loop adds to it.
            var allCurrentRows = vehicleRepository.GetAll().Where(a => vehicles.Contains(a.Tag))
                .GroupBy(a => a.Tag, a => a)
                .ToConcurrentDictionary(a => a.Key, a => a.OrderBy(c => c.Timestamp).ToList());

            // Concurrent bags are needed because several parallel workers add results at the same
            // time.
            var travelTimes = new ConcurrentBag<TravelTimeDto>();
            var routesToAdd = new ConcurrentBag<VehicleTagDto>();

            // Cancelling the token makes Parallel.ForEach throw OperationCanceledException, which
            // aborts the run before anything is sent or saved.
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = config.MaxDegreeOfParallelism,
                CancellationToken = cancellationToken,
            };

            // There is one group per tag, so parallelism is across tags while a tag's samples run
            // sequentially on one worker. Each sample is flagged processed even when Process
            // failed and returned empty lists, so a failing sample is not retried.
            Parallel.ForEach(sample.GroupBy(m => m.Tag), parallelOptions, samples =>
            {
                foreach (var item in samples)
                {
                    // GetOrDefault yields null for a tag with no stored passes, and Process then
                    // returns routes but no travel times.
                    var (newRoutes, reports) = Process(item,
                        allNodes[item.DetectionUnit],
                        allCurrentRows.GetOrDefault(item.Tag));

                    travelTimes.AddRange(reports);
                    routesToAdd.AddRange(newRoutes);

                    // add the previous route to the cache
                    if (samples.Count() > 1)
                    {
                        // For a tag with several samples in the batch, this step lets the next
                        // sample see the passes just created. Example: with no stored passes, a
                        // sample at node 3 at t=100 yields only routes, which enter the cache
                        // here. A sample at node 7 at t=160 can then match a path from node 3.
                        allCurrentRows.AddOrUpdate(samples.Key, newRoutes, (key, oldValue) =>
                        {
                            oldValue.AddRange(newRoutes);
                            return oldValue;
                        });
                    }

                    // update flag
                    item.IsProcess = true;
                }
            });

            // Only valid travel times are sent. MarkAsSend touches only those in chunks the broker
            // accepted, so failed chunks stay unmarked.
            var sended = Send(travelTimes.Where(a => a.IsValid));

            sended.MarkAsSend();

            // The three writes run concurrently and the timer callback blocks until all finish.
            // The travel time repository gets every computed travel time, including invalid and
            // unsent ones.
            Task.WaitAll(new[]
            {
                sampleRepository.UpdateAsync(sample),
                vehicleRepository.AddRangeAsync(routesToAdd),
                travelTimeRepository.AddRangeAsync(travelTimes),
            });

            Logger.Info(analysis.Stop(performanceId, sample, travelTimes));
        }

        /// <summary>
        /// If anything throws, the error is logged and two empty lists are returned, so the sample
        /// adds no passes and no travel times.
        /// </summary>
        private (List<VehicleTagDto> newRoutes, List<TravelTimeDto> travelTimes) Process(SampleDto sample,
            Dictionary<uint, PathDto[]> nodes,
            List<VehicleTagDto> currentRows)
        {
            string log = $"Tag {sample.Tag} | ";
            Logger.Trace($"{log}{sample.ToStringLog()}");

            try
            {
                // create the current pass
                var newRoutes = sample.GetRoutes(nodes.Keys);

                // With no earlier passes for the tag there is nothing to measure from, but the new
                // routes are still returned so they get stored and cached.
                if (currentRows == null)
                {
                    return (newRoutes, new List<TravelTimeDto>());
                }

                // calculate travel time
                var travelTime = newRoutes.SelectMany(c => Compute(c, nodes, currentRows)).ToList();

                if (travelTime.Any())
                {
                    Logger.Info(@$"{log}Calculated {travelTime.Count} travel times. Valid { travelTime.Count(a=>a.IsValid)}");
                }

                return (newRoutes, travelTime);
            }
            catch (Exception ex)
            {
                Logger.Error($"{log}Error while process travel times", ex);
                return (new List<VehicleTagDto>(), new List<TravelTimeDto>());
            }
        }

        /// <summary>
        /// For one pass, this takes the paths ending at the pass's node and gets a timestamp for
        /// each node the tag passed before. It yields one travel time per path whose origin node is
        /// among them. Example: a pass at node 7 at t=160 has paths P1 from node 3 and P2 from node
        /// 5. If only node 3 was passed, at t=100, just P1 gives a travel time, from 100 to 160.
        /// </summary>
        private List<TravelTimeDto> Compute(VehicleTagDto currentPass,
            Dictionary<uint, PathDto[]> nodes,
            List<VehicleTagDto> previous)
        {
            string log = $"Tag {currentPass.Tag}, NodeDest {currentPass.Node} | ";

            var travelTimes = new List<TravelTimeDto>();

            //// check if any path match current node
            if (!nodes.TryGetValue(currentPass.Node, out var paths))
            {
                // The nodes map is keyed by destination node, so a pass at a node with no incoming
                // paths cannot end a travel time.
                Logger.Warn(log + "No paths found for destination node");
                return travelTimes;
            }

            var previousNodes = previous.SearchPassings(currentPass.Tag, currentPass.Timestamp);

            // no path found for all previous passes
            if (!previousNodes.Any())
            {
                return travelTimes;
            }

            foreach (var path in paths)
            {
                string logPath = $"{log}Path:{path.Id} | ";
                // Each path has its own try block, so an error on one path is logged and the
                // remaining paths are still tried.
                try
                {
                    // search path match pass origin with any of our passes list
                    if (!previousNodes.TryGetValue(path.NodeOrig, out var timestampLast))
                    {
                        continue;
                    }

                    // calculate travel time
                    var travelTime = path.CalculateTravelTime(currentPass.Tag,
                        timestampLast,
                        currentPass.Timestamp);

                    // Invalid results are still added to the list; they are filtered out only
                    // before sending.
                    Logger.Debug($"{logPath}NodeOrig:{path.NodeOrig} | {(travelTime.IsValid ? "Found" : "Discard")} | TravelTime:{travelTime.ToStringLog()}");

                    travelTimes.Add(travelTime);
                }
                catch (Exception ex)
                {
                    Logger.Error(logPath + "Error computing travel time", ex);
                }
            }

            // When no path matched, this lists the nodes passed before and each path's origin
            // node, to show why nothing matched.
            if (!travelTimes.Any())
            {
                Logger.Debug("No path found. " +
                             $"Previous nodes: [{previousNodes.Select(v => v.Key).ToString(",")}] " +
                             $"Search Path:Node [{paths.Select(p => $"{p.Id}:{p.NodeOrig}").ToString(", ")}]");
            }

            return travelTimes;
        }

        /// <summary>
        /// Splits the travel times into chunks of SendSize and sends them in parallel, each chunk
        /// as one measurement collection to all outgoing queues. Example: 250 travel times with
        /// SendSize 100 give chunks of 100, 100 and 50. The returned array holds only items from
        /// accepted chunks, in no fixed order.
        /// </summary>
        private TravelTimeDto[] Send(IEnumerable<TravelTimeDto> travelTimes)
        {
            var sended = new ConcurrentBag<TravelTimeDto>();
            var parallelOptions = new ParallelOptions
            {
                MaxDegreeOfParallelism = config.MaxDegreeOfParallelism,
            };

            //split into chuncks
            Parallel.ForEach(travelTimes.Chunk(config.SendSize), parallelOptions, item =>
            {
                if (messageBroker.Send(config.OutcomingQueues,
                    new MeasurementCollection(item.ToMeasurements(srvConfig.SystemId))))
                {
                    Logger.Debug($"Sent {item.Count()} measures to topics {config.OutcomingQueues.ToString(",")}");

                    sended.AddRange(item);
                }
                else
                {
                    Logger.Warn($"Error in sending {item.Count()} measures to topics {config.OutcomingQueues.ToString(",")}");
                }
            });

            return sended.ToArray();
        }
        /// <summary>
        /// The base disposal runs first, then the performance analyzer is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            analysis.Dispose();
        }
        #endregion
    }
}
