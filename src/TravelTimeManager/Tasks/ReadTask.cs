/*
 * Hosted service that, when enabled, subscribes to the configured incoming queues. It turns each
 * received measurement collection into vehicle tag samples and appends them to the injected sample
 * repository. ExecuteAsync only wires up the broker and returns at once, and all later work
 * happens in the MessageReceived handler. When disabled, the broker is disposed and the service
 * does nothing further.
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
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Tasks
{
    /// <summary>
    /// Task to read messages
    /// </summary>
    class ReadTask : HostedServiceBase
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
        private readonly IRepository<SampleDto> sampleRepository;
        /// <summary>
        /// Read Task config
        /// </summary>
        private readonly IReadTaskConfig config;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageBroker"></param>
        /// <param name="sampleRepository"></param>
        /// <param name="config"></param>
        public ReadTask(IMessageBroker messageBroker, IRepository<SampleDto> sampleRepository, IReadTaskConfig config)
        {
            // Null dependencies are rejected at construction, so a missing registration fails when
            // the service is built rather than when the first message arrives.
            this.messageBroker = messageBroker ?? throw new ArgumentNullException("messageBroker");
            this.sampleRepository = sampleRepository ?? throw new ArgumentNullException("sampleRepository");
            this.config = config ?? throw new ArgumentNullException("config");
        }

        /// <summary>
        /// execute task
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (config.Enabled)
            {
                // Attaching the handler first means it is in place before any queue is subscribed.
                messageBroker.MessageReceived += MessageReceived;
                messageBroker.Subscribe(config.IncomingQueues);
                messageBroker.Name = nameof(ReadTask);
            }
            else
            {
                // With the task disabled, the broker is released straight away, because no handler
                // or subscription will use it.
                messageBroker.Dispose();
            }
            // The returned task is already complete. The service keeps working only through the
            // event subscription made above.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Override of OnMessageReceived for MessageBroker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MessageReceived(object sender, MessageEventArgs e)
        {
            Logger.Trace(e.Message.ToStringLog(), nameof(MessageReceived));

            // The as-cast yields null for any message that is not a MeasurementCollection, and ?.
            // carries that null through as the sample array.
            SampleDto[] samples = (e.Message as MeasurementCollection)?.ToVehicleTagSamples();

            // Null or empty results stop here, so the repository is only called when there is
            // something to add.
            if (samples.IsNullOrEmpty())
            {
                return;
            }

            sampleRepository.AddRange(samples);
        }
    }
}
