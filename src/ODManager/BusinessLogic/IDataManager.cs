/*
 * Entry point for one run of the zone-to-zone flow calculation and send.
 */
namespace Braroro.Elvovia.TC.ODManager.BusinessLogic
{
    public interface IDataManager
    {
        void ProcessData();
    }
}
