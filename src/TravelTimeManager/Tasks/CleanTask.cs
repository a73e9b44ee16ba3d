/*
 * Periodically deletes stored samples, vehicle tags and travel times older than a configured age.
 * When enabled, ExecuteAsync starts the base class timer and returns at once. Each tick then
 * computes one cutoff from the clock and starts a separate background deletion for each
 * repository.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.Tasks
{
    internal class CleanTask : HostedServiceBase
    {
        public CleanTask(
            IRepository<SampleDto> sampleRepository,
            IRepository<TravelTimeDto> travelTimeRepository,
            IRepository<VehicleTagDto> vehicleRepository,
            ICleanTaskConfig config
        )
        {
            this.sampleRepository = sampleRepository ?? throw new ArgumentNullException(nameof(sampleRepository));
            this.travelTimeRepository = travelTimeRepository ?? throw new ArgumentNullException(nameof(travelTimeRepository));
            this.vehicleRepository = vehicleRepository ?? throw new ArgumentNullException(nameof(vehicleRepository));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// All real work happens in timer callbacks. When the config is disabled, no timer starts
        /// and nothing is ever deleted.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (config.Enabled)
            {
                StartTimer(config.Timer);
            }
            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            // Expired is converted to milliseconds using Unit and subtracted from now. Records
            // whose Created is strictly earlier are removed, and all three deletions share this
            // single cutoff.
            var expiration = Clock.Now.SubtractMilliseconds(config.Unit.ToMiliseconds(config.Expired));

            // The deletions are not awaited, so the callback returns before they finish and their
            // completion order is not fixed.
            Task.Factory.StartNew(() => sampleRepository.Delete(p => p.Created < expiration));
            Task.Factory.StartNew(() => vehicleRepository.Delete(p => p.Created < expiration));
            Task.Factory.StartNew(() => travelTimeRepository.Delete(p => p.Created < expiration));
        }

        private readonly IRepository<SampleDto> sampleRepository;
        private readonly IRepository<TravelTimeDto> travelTimeRepository;
        private readonly IRepository<VehicleTagDto> vehicleRepository;
        private readonly ICleanTaskConfig config;
    }
}
