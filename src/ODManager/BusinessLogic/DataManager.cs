/*
 * Turns the vehicle-tag passes of one time window into zone-to-zone flows and sends them as a
 * single message. The window ends DelayMinutes before Clock.Now and spans DivideJourneyMinutes.
 * Each tag is one journey from the zone of its earliest pass to the zone of its latest. Journeys
 * with the same zone pair are counted together, each stamped with the window start.
 */
namespace Braroro.Elvovia.TC.ODManager.BusinessLogic
{
    using System;
    using System.Linq;
    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.DataLayer.Measuring;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.ODManager.Config;
    using Braroro.Elvovia.TC.ODManager.DataModels;

    public class DataManager : IDataManager
    {
        private readonly IMeasurementVehicleTagAgent agent;
        private readonly IMessageBroker messageBroker;
        private readonly IODManagerConfig config;

        public DataManager(IMeasurementVehicleTagAgent agent, IMessageBroker messageBroker, IODManagerConfig config)
        {
            this.agent = agent ?? throw new ArgumentNullException(nameof(agent));
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.messageBroker.Name = nameof(DataManager);
        }

        public void ProcessData()
        {
            // Example: DelayMinutes 5 and DivideJourneyMinutes 60 give a window from 65 to 5
            // minutes before now.
            var end = Clock.Now.AddMinutes(-this.config.DelayMinutes);
            var start = end.AddMinutes(-this.config.DivideJourneyMinutes);

            // A tag goes from the zone of its first pass in the window to the zone of its last one
            var journeys = this.agent.GetPasses(start, end)
                .GroupBy(pass => pass.Tag)
                .Select(passes => passes.OrderBy(pass => pass.Timestamp).ToList())
                .Where(passes => passes.First().ZoneId != passes.Last().ZoneId)
                .GroupBy(passes => (Orig: passes.First().ZoneId, Dest: passes.Last().ZoneId))
                .Select(zones => new Journey { Timestamp = start, ZoneOrigId = zones.Key.Orig, ZoneDestId = zones.Key.Dest, Flow = zones.Count() })
                .ToList();

            // Tags with a single pass, or whose first and last passes share a zone, were filtered
            // out above, so this list can be empty and then no message is sent.
            if (journeys.Count == 0)
            {
                Logger.Info($"No journeys from {start:u} to {end:u}: nothing to send");
                return;
            }

            // All flows go in one MeasurementCollection to the configured queue; a false return is
            // only logged, and this method does not try the window again.
            if (this.messageBroker.Send(new[] { this.config.OutcomingQueue }, new MeasurementCollection(journeys.ToMeasurements())))
            {
                Logger.Info($"Sent {journeys.Count} zone-to-zone flows to {this.config.OutcomingQueue}");
            }
            else
            {
                Logger.Error($"Error in sending {journeys.Count} zone-to-zone flows to {this.config.OutcomingQueue}");
            }
        }
    }
}
