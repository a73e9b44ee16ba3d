/*
 * For detection-unit assets, maps each logical node linked to the asset to the paths whose
 * destination is that node, converted to DTOs. The collection overload removes duplicate assets,
 * calls the single-asset overload for each one, and drops assets whose map is empty. Every asset
 * in its result therefore has at least one node. The single-asset overload logs a warning whenever
 * a lookup comes back empty.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Logic
{
    /// <summary>
    /// IStatusMap extensions
    /// </summary>
    static class StatusMapExtensions
    {
        /// <summary>
        /// From statusMap return the nodes and paths of each asset that has them
        /// </summary>
        /// <param name="statusMap"></param>
        /// <param name="assets"></param>
        /// <returns></returns>
        public static Dictionary<string, Dictionary<uint, PathDto[]>> GetLogicalNodes(this IStatusMap statusMap, IEnumerable<string> assets)
            => assets.Distinct().Select(asset => new { asset, nodes = statusMap.GetLogicalNodes(asset) })
                .Where(a => a.nodes.Count > 0)
                .ToDictionary(a => a.asset, a => a.nodes);

        /// <summary>
        /// From statusMap return the nodes and paths of an asset
        /// </summary>
        /// <param name="statusMap"></param>
        /// <param name="asset"></param>
        /// <returns></returns>
        public static Dictionary<uint, PathDto[]> GetLogicalNodes(this IStatusMap statusMap, string asset)
        {
            Dictionary<uint, PathDto[]> nodesDict = new Dictionary<uint, PathDto[]>();
            // This is null when the status map has no entry for the asset or the entry has no node
            // list.
            List<int> logicalNodes = statusMap.DetectionUnitLogicalNode.Get(asset)?.LogicalNodes;
            if (!logicalNodes.IsNullOrEmpty())
            {
                foreach (int nd in logicalNodes)
                {
                    // Paths are chosen by destination node, so each key holds the paths that end
                    // at that node.
                    IEnumerable<Path> ways = statusMap.Path.Where(p => p.LogicalNodeDestId == nd);
                    if (ways != null)
                        nodesDict.Add((uint)nd, ways.Select(p => p.ToDto()).ToArray());
                    else
                    {
                        Logger.Warn($"NodesDest: {nd}: No valid paths found");
                    }
                }
            }
            else
            {
                Logger.Warn($"Asset {asset} Logical Nodes not found");
            }

            // This also fires after the warning above, so an asset with no node list logs two
            // warnings.
            if (nodesDict.Count == 0)
            {
                Logger.Warn($"Asset {asset} has no paths");
            }

            // A dictionary is always returned, possibly empty. The multi-asset overload relies on
            // its Count to discard assets.
            return nodesDict;
        }
    }
}
