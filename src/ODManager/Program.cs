/*
 * Entry point that awaits the shared service host, passing it the factory's Instance.
 */
namespace Braroro.Elvovia.TC.ODManager
{
    using System.Threading.Tasks;
    using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

    public static class Program
    {
        public static async Task Main() =>
            await ServiceProgram.Main(DependencyFactory.Instance);
    }
}
