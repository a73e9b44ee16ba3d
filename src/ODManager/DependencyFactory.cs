/*
 * Registers the OD manager's config, its hosted CoreService and the types the service depends on.
 * Program hands this factory to the shared service host.
 */
namespace Braroro.Elvovia.TC.ODManager
{
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.Libs.Abstractions.Config;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.DataLayer.Measuring;
    using Braroro.Elvovia.TC.ODManager.BusinessLogic;
    using Braroro.Elvovia.TC.ODManager.Config;

    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            // CoreService's constructor takes IODManagerConfig and IDataManager, which are
            // registered here and on the last line.
            this.RegisterConfig<IODManagerConfig, ODManagerConfig>();
            this.RegisterService<CoreService>();
            this.RegisterType<IMeasurementVehicleTagAgent, MeasurementVehicleTagAgent>();
            this.RegisterType<IDataManager, DataManager>();
        }
    }
}
