/*
 * Hosted service that, when enabled, starts a timer and on each tick runs one processing pass
 * through IDataManager. The pass is logged before and after. ExecuteAsync itself does no work, so
 * all processing happens on timer ticks.
 */
namespace Braroro.Elvovia.TC.ODManager
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.ODManager.BusinessLogic;
    using Braroro.Elvovia.TC.ODManager.Config;

    public class CoreService : HostedServiceBase
    {
        private readonly IDataManager dataManager;
        private readonly IODManagerConfig config;

        public CoreService(IDataManager dataManager, IODManagerConfig config)
        {
            // Missing dependencies fail at construction rather than on the first tick.
            this.dataManager = dataManager ?? throw new ArgumentNullException(nameof(dataManager));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// ProcessData runs synchronously here, so "Work done." is logged only after it returns,
        /// and is not logged if it throws.
        /// </summary>
        protected override void OnTimerElapsed(object state)
        {
            Logger.Info("Work has been started...");
            this.dataManager.ProcessData();
            Logger.Info("Work done.");
        }

        /// <summary>
        /// Both branches complete at once; a disabled service simply never starts its timer.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!this.config.Enabled)
            {
                return Task.CompletedTask;
            }

            this.StartTimer(this.config.Timer);

            return Task.CompletedTask;
        }
    }
}
