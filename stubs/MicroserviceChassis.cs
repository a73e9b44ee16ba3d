// Stand-in for the maker's Braroro.Elvovia.TC.Libs.MicroserviceChassis (served by no registry):
// starts every registered hosted service and runs until Ctrl+C or SIGTERM.
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        public static async Task Main(DependencyFactoryBase factory, string[] args = null)
        {
            if (args != null)
            {
                factory.Configuration.AddCommandLine(args);
            }

            var stopped = new TaskCompletionSource();
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stopped.TrySetResult();
            });
            System.Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.TrySetResult();
            };

            var services = factory.Resolve<System.Collections.Generic.IEnumerable<IHostedService>>().ToArray();
            foreach (var service in services)
            {
                await service.StartAsync(default);
            }

            Logger.Info("Service started. Press Ctrl+C to stop.");
            await stopped.Task;
            foreach (var service in services.Reverse())
            {
                await service.StopAsync(default);
            }

            Logger.Info("Service stopped.");
        }
    }
}
