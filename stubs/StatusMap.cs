// Stand-in for the maker's Braroro.Elvovia.TC.Libs.StatusMap (served by no registry): the topology read from a JSON file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Braroro.Elvovia.TC.Libs.DataModels.AssetAssociation;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        StatusMapItems<DetectionUnitLogicalNode> DetectionUnitLogicalNode { get; }

        StatusMapItems<Asset> Asset { get; }

        StatusMapItems<Path> Path { get; }

        StatusMapItems<LogicalNode> LogicalNode { get; }
    }

    public class StatusMapItems<T> : List<T>
    {
        private readonly Func<T, string> uid;

        public StatusMapItems(IEnumerable<T> items, Func<T, string> uid) : base(items ?? Enumerable.Empty<T>()) => this.uid = uid;

        public T Get(string uid) => this.FirstOrDefault(item => this.uid(item) == uid);

        public IEnumerable<T> GetAll() => this;
    }

    public class JsonStatusMap : IStatusMap
    {
        public StatusMapItems<DetectionUnitLogicalNode> DetectionUnitLogicalNode { get; private set; }

        public StatusMapItems<Asset> Asset { get; private set; }

        public StatusMapItems<Path> Path { get; private set; }

        public StatusMapItems<LogicalNode> LogicalNode { get; private set; }

        public static JsonStatusMap Load(string file)
        {
            var content = JsonSerializer.Deserialize<Content>(System.IO.File.ReadAllText(file));
            return new JsonStatusMap
            {
                Asset = new StatusMapItems<Asset>(content.Assets, a => a.Uid),
                DetectionUnitLogicalNode = new StatusMapItems<DetectionUnitLogicalNode>(content.DetectionUnitLogicalNodes, a => a.DetectionUnitUid),
                LogicalNode = new StatusMapItems<LogicalNode>(content.LogicalNodes, a => a.Id.ToString()),
                Path = new StatusMapItems<Path>(content.Paths, a => a.Uid),
            };
        }

        private class Content
        {
            public List<Asset> Assets { get; set; }
            public List<DetectionUnitLogicalNode> DetectionUnitLogicalNodes { get; set; }
            public List<LogicalNode> LogicalNodes { get; set; }
            public List<Path> Paths { get; set; }
        }
    }
}
