/*
 * Writes KML files for display on a map. Log takes a set of vehicle tags and, on a background
 * task, loads their passes from the repository. For each tag it writes a file with one point per
 * known node, plus a line through those points in time order. A per-instance timer rewrites
 * Nodes.kml with every logical node every ten minutes. A second timer deletes KML files older than
 * an hour, but always keeps Nodes.kml. Disposing the instance stops both timers.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.SpatialReference;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Utils
{
    internal class KmlRouteLogger : IKmlRouteLogger
    {
        private const string KmlDir = "Kml";
        private const string KmlNodes = "Nodes.kml";

        private readonly IStatusMap statusMap;
        private readonly IRepository<VehicleTagDto> vehicleRepository;
        private readonly Timer updateNetworkTimer;
        /// <summary>
        /// This initializer runs before the constructor body. A due time of 0 makes the first
        /// clean-up run at once, and 60 * 60 * 1000 ms repeats it every hour.
        /// </summary>
        private readonly Timer clearTimer = new Timer(Clear, null, 0, 60 * 60 * 1000);
        private readonly IDependencyResolver dependencyResolver;
        private readonly object lockObj = new object();

        public KmlRouteLogger(
            IStatusMap statusMap,
            IRepository<VehicleTagDto> vehicleRepository,
            IDependencyResolver dependencyResolver)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.vehicleRepository = vehicleRepository ?? throw new ArgumentNullException(nameof(vehicleRepository));
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            // The node file is written immediately, then every 600,000 ms (10 minutes).
            updateNetworkTimer = new Timer(UpdateNetwork, null, 0, 10 * 60 * 1000);
        }

        /// <summary>
        /// Returns as soon as the work is queued; the caller gets no task to wait on or observe.
        /// </summary>
        public void Log(IEnumerable<string> tags)
            => Task.Factory.StartNew(() =>
            {
                // The lock covers the whole ForEach, so two overlapping Log calls never write
                // route files at the same time. A second call waits until the first has finished
                // every route.
                lock (lockObj) // Avoid concurrency problems

                    Parallel.ForEach(vehicleRepository.GetAll(v => tags.Contains(v.Tag))
                        .Select(v => new { v.Tag, v.Node, v.Timestamp })
                        .Distinct()
                        .GroupBy(a => a.Tag),
                    new ParallelOptions { MaxDegreeOfParallelism = 50 },
                    route =>
                    {
                        // Each route has its own try, so one failing tag is logged and the other
                        // tags are still written.
                        try
                        {
                            // The helper is resolved inside each route rather than once per call,
                            // because routes run in parallel and each one builds its own file.
                            var kml = dependencyResolver.Resolve<IHelperKml>();
                            var coordinates = new List<double[]>();

                            // Rows were de-duplicated on (Tag, Node, Timestamp), so a repeated
                            // pass is plotted once. Ordering by Timestamp makes the line follow
                            // the vehicle's travel order.
                            foreach (var item in route.OrderBy(v => v.Timestamp))
                            {
                                // This is a linear scan of the logical nodes for every pass, and
                                // it takes the first match by Id.
                                var vertex = statusMap.LogicalNode.Where(a => a.Id == item.Node).FirstOrDefault();
                                if (vertex != null)
                                {
                                    kml.AddPoint(vertex.Latitude, vertex.Longitude, $"{item.Node} - {item.Timestamp.ToStringTime()}", IconId.Cross);
                                    coordinates.Add(new double[] { vertex.Latitude, vertex.Longitude });
                                }
                                else
                                {
                                    // An unknown node adds no point. The line then joins the
                                    // neighbouring valid nodes directly.
                                    Logger.Debug($"{route.Key} | Invalid node {item.Node}");
                                }
                            }

                            // If no node on the route was known, the shape is built from an empty
                            // coordinate array.
                            kml.AddShape(coordinates.ToArray(), route.Key);
                            // The file is named after the tag, so a later Log for the same tag
                            // targets the same path.
                            kml.TrySave(Path.Combine(KmlDir, route.Key + ".kml"));
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    }
                );
            });

        /// <summary>
        /// Clear is static and uses only constants, so it needs no instance state. It still runs
        /// once per timer, and each instance owns one.
        /// </summary>
        private static void Clear(object state)
        {
            try
            {
                if (!Directory.Exists(KmlDir))
                    return;

                // For example, at 12:00 the cutoff is 11:00: a file last written at 10:59 is
                // deleted and one written at 11:30 is kept.
                var expired = Clock.Now.SubtractHours(1);

                // Nodes.kml is excluded so the network layer is never removed between its
                // ten-minute refreshes.
                foreach (var file in Directory.GetFiles(KmlDir, "*.kml")
                    .Where(f => File.GetLastWriteTimeUtc(f) <= expired && Path.GetFileName(f) != KmlNodes))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void UpdateNetwork(object state)
        {
            try
            {
                var kml = dependencyResolver.Resolve<IHelperKml>();

                // Every logical node becomes a pushpin labelled with its id and description.
                foreach (var node in statusMap.LogicalNode.GetAll())
                {
                    kml.AddPoint(node.Latitude, node.Longitude, $"{node.Id} ({node.Description})", IconId.Pushpin);
                }

                // Unlike route files, this uses Save, so a write failure reaches the catch blocks
                // below.
                kml.Save(Path.Combine(KmlDir, KmlNodes));
            }
            catch (IOException ex)
            { // It is flooding the log.
                // I/O errors are logged only at debug level.
                Logger.Debug(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// The disposing flag is not checked, so both timers are disposed whether this is called
        /// from Dispose or from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            clearTimer.Dispose();
            updateNetworkTimer.Dispose();
        }

        /// <summary>
        /// The Dispose.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Dispose has already released the timers, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Finalize.
        /// </summary>
        ~KmlRouteLogger()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
        #endregion
    }
}
