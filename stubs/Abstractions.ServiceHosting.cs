// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting (served by no registry),
// over Microsoft.Extensions.Hosting: a timer runs OnTimerElapsed, one run at a time, logging a run that throws.
using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public abstract class HostedServiceBase : BackgroundService
    {
        protected readonly CancellationToken cancellationToken;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private Timer timer;
        private int running;

        protected HostedServiceBase() => this.cancellationToken = this.stopping.Token;

        protected void StartTimer(TimerOptions options) => this.timer = new Timer(this.Run, null, options.DueTime, options.Period);

        protected virtual void OnTimerElapsed(object state)
        {
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            this.stopping.Cancel();
            this.timer?.Dispose();
            return base.StopAsync(cancellationToken);
        }

        public override void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this.timer?.Dispose();
            base.Dispose();
        }

        private void Run(object state)
        {
            if (Interlocked.Exchange(ref this.running, 1) == 1)
            {
                return;
            }

            try
            {
                this.OnTimerElapsed(state);
            }
            catch (Exception ex)
            {
                Logger.Error($"{this.GetType().Name} run failed", ex);
            }
            finally
            {
                this.running = 0;
            }
        }
    }

    public static class ServiceHostingExtensions
    {
        public static void RegisterService<T>(this DependencyFactoryBase factory) where T : class, IHostedService
            => factory.Services.AddHostedService<T>();
    }
}
