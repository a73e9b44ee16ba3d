/*
 * Extension helpers that query and maintain in-memory stores of vehicle tags and detection unit
 * counters. SearchPassings filters one tag's records to a recent time window and keeps the latest
 * timestamp per node. CreateCounters makes the detection unit repository match the units listed in
 * the status map's detection-unit to logical-node table. UpdateCounters folds a batch of samples
 * into those per-unit counters. A config resolved once, when the class is first used, supplies the
 * expiry window.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.AssetAssociation;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Logic
{
    /// <summary>
    /// IRepository extensions
    /// </summary>
    static class RepositoryExtensions
    {
        //*********************************************************
        // Fields
        //*********************************************************
        /// <summary>
        /// Task config
        /// </summary>
        static readonly IProcessTaskConfig config = DependencyFactory.Instance.Resolve<IProcessTaskConfig>();

        //*********************************************************
        // Static methods
        //*********************************************************
        /// <summary>
        /// From a collection of VehicleTag search the nodes where a vehicle has passed
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="vehicleTag"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public static Dictionary<uint, DateTime> SearchPassings(this IList<VehicleTagDto> repository, string vehicleTag, DateTime currentTime)
        {
            DateTime expired;
            // The lock only excludes other code that locks this same list instance. ToDictionary
            // runs the whole query inside the lock, so enumeration finishes before the lock is
            // released.
            lock (repository)
            {
                // The lower cut-off is derived from currentTime and config.MinutesExpiredData.
                expired = currentTime.SubtractMinutes(config.MinutesExpiredData);
                // Both bounds are strict, so a record stamped exactly at currentTime or exactly at
                // the cut-off is excluded. Example: the tag was seen at node 5 at 10:01 and 10:04,
                // and at node 7 at 10:03, giving {5: 10:04, 7: 10:03}. If no record matches, the
                // dictionary is empty.
                return repository.Where(p => p.Tag == vehicleTag && p.Timestamp < currentTime && p.Timestamp > expired)
                    .GroupBy(p => p.Node).Select(g => new { g.Key, MeasureTime = g.Select(a => a.Timestamp).Max() })
                    .ToDictionary(g => g.Key, g => g.MeasureTime);
            }
        }

        /// <summary>
        /// Create or update counters
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="statusMap"></param>
        public static void CreateCounters(this IRepository<DetectionUnitDto> repository, IStatusMap statusMap)
        {
            // Used assets for travel time
            string[] assets = statusMap.DetectionUnitLogicalNode.GetAll().Select(a => a.DetectionUnitUid).ToArray();

            // Remove not used assets
            repository.Extract(p => !assets.Contains(p.Uid));

            // Add missed assets
            foreach (var du in assets)
            {
                // The factory runs only for units not yet stored, so existing entries keep their
                // earlier code. The code is null when the status map has no asset for the uid.
                repository.GetOrAdd(new string[] { du }, () => new DetectionUnitDto(du, statusMap.Asset.Get(du)?.Code));
            }
        }

        /// <summary>
        /// Update counter
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="statusMap"></param>
        /// <param name="samples"></param>
        public static void UpdateCounters(this IRepository<DetectionUnitDto> repository, IStatusMap statusMap, IEnumerable<SampleDto> samples)
        {
            // Each detection unit in the batch is applied once, with its group's count and latest
            // timestamp.
            foreach (var g in samples.GroupBy(m => m.DetectionUnit))
            {
                DateTime time = g.Select(a => a.Timestamp).Max();
                // A unit not yet stored is created already holding this batch's latest time and
                // sample count.
                repository.AddOrUpdate(new string[] { g.Key }
                    , () => new DetectionUnitDto(g.Key, statusMap.Asset.Get(g.Key)?.Code, time, g.Count())
                    , (du) =>
                    {
                        // The count accumulates, but LastMeasure only moves forward. Example: with
                        // LastMeasure at 10:05 and a batch maximum of 10:02, the count grows by
                        // the batch size and LastMeasure stays 10:05.
                        du.CountMeasure += g.Count();
                        if (time > du.LastMeasure)
                        {
                            du.LastMeasure = time;
                        }
                    });
            }
        }
    }
}
