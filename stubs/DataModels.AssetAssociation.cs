// Stand-in for the maker's Braroro.Elvovia.TC.Libs.DataModels.AssetAssociation (served by no registry).
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels.AssetAssociation
{
    public class DetectionUnitLogicalNode
    {
        public string DetectionUnitUid { get; set; }
        public List<int> LogicalNodes { get; set; }
    }
}
