/*
 * Hosted service that, when enabled, repeatedly resends travel times that are valid but not yet
 * sent. On each timer callback it takes those records newest first by CurrentPass, optionally caps
 * their number with ReadSize, and sends them in SendSize chunks in parallel to the outgoing
 * queues. Only records whose chunk was accepted by the broker are marked as sent and written back.
 * Records that fail remain unsent and are picked up again on a later callback. When disabled, the
 * broker is disposed.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Concurrent;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Tasks
{

    class RecoveryTask : HostedServiceBase
    {
        //*********************************************************
        // Fields
        //*********************************************************
        /// <summary>
        /// Message Broker
        /// </summary>
        private readonly IMessageBroker messageBroker;
        /// <summary>
        /// Message Repository
        /// </summary>
        private readonly IRepository<TravelTimeDto> travelTimeRepository;
        /// <summary>
        /// Recovery Task config
        /// </summary>
        private readonly IRecoveryTaskConfig config;
        /// <summary>
        /// Service config
        /// </summary>
        private readonly IServiceConfig srvConfig;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageBroker"></param>
        /// <param name="travelTimeRepository"></param>
        /// <param name="config"></param>
        /// <param name="srvConfig"></param>
        public RecoveryTask(IMessageBroker messageBroker, IRepository<TravelTimeDto> travelTimeRepository, IRecoveryTaskConfig config, IServiceConfig srvConfig)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException("messageBroker");
            this.travelTimeRepository = travelTimeRepository ?? throw new ArgumentNullException("travelTimeRepository");
            this.config = config ?? throw new ArgumentNullException("config");
            this.srvConfig = srvConfig ?? throw new ArgumentNullException("srvConfig");
        }

        /// <summary>
        /// execute task
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (config.Enabled)
            {
                messageBroker.Name = nameof(RecoveryTask);
                // The period comes from config.Timer; the work itself is in OnTimerElapsed.
                StartTimer(config.Timer);
            }
            else
            {
                messageBroker.Dispose();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// OnTimerElapsed
        /// </summary>
        /// <param name="state"></param>
        protected override void OnTimerElapsed(object state)
        {
            // Sorting newest first before any cap means a cap keeps the most recent passes.
            // Example: with 250 pending records and ReadSize 100, the 100 with the latest
            // CurrentPass go out, and the rest wait for later callbacks.
            TravelTimeDto[] travelTimes = travelTimeRepository.GetAll(t => t.IsValid && !t.IsSend).OrderByDescending(t => t.CurrentPass).ToArray();
            // A ReadSize of zero or less means no cap.
            if (config.ReadSize > 0)
            {
                travelTimes = travelTimes.Take(config.ReadSize).ToArray();
            }

            // With nothing pending, the callback returns without sending or logging.
            if (!travelTimes.Any())
            {
                return;
            }

            // Only the records from chunks that the broker accepted come back here.
            TravelTimeDto[] senders = Send(travelTimes);

            // Only the accepted records are passed through MarkAsSend and updated, so failed ones
            // stay eligible for the next run.
            travelTimeRepository.Update(senders.MarkAsSend());
            Logger.Info($"{senders.Length} travel times recovered");
        }

        /// <summary>
        /// Send data
        /// </summary>
        /// <param name="travelTimes"></param>
        /// <returns></returns>
        private TravelTimeDto[] Send(IEnumerable<TravelTimeDto> travelTimes)
        {
            // A ConcurrentBag is used because the parallel bodies add to it at the same time. Its
            // contents come back in no set order.
            ConcurrentBag<TravelTimeDto> sended = new ConcurrentBag<TravelTimeDto>();
            // Example: 250 records with SendSize 100 form chunks of 100, 100 and 50. At most
            // MaxDegreeOfParallelism of these chunks are sent at once.
            Parallel.ForEach(travelTimes.Chunk(config.SendSize), new ParallelOptions { MaxDegreeOfParallelism = config.MaxDegreeOfParallelism }, (item) =>
            {
                // Each chunk becomes one MeasurementCollection message stamped with the service's
                // SystemId.
                if (messageBroker.Send(config.OutcomingQueues, new MeasurementCollection(item.ToMeasurements(srvConfig.SystemId))))
                {
                    Logger.Debug($"Sent {item.Count()} measures to recovery topics {config.OutcomingQueues.ToString(",")}");
                    // A chunk counts as sent all together or not at all. If one send fails, every
                    // record in that chunk is retried later.
                    sended.AddRange(item);
                }
                else
                {
                    Logger.Warn($"Error in sending {item.Count()} measures to recovery topics {config.OutcomingQueues.ToString(",")}");
                }
            });
            return sended.ToArray();
        }
    }
}
