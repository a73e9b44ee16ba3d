/*
 * Starts the process by handing the DependencyFactory singleton and the command-line arguments to
 * the shared ServiceProgram host, then awaits it.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager
{
    /// <summary>
    /// Defines the <see cref="Program" />.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
            => await ServiceProgram.Main(DependencyFactory.Instance, args);
    }
}
