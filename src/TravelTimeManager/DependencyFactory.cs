/*
 * Configures the dependency container for this service. It sets up the SharpKml spatial-reference
 * support and registers the KML route logger and performance analyzer helpers. It binds five
 * configuration interfaces, hosts four tasks (read, process, recovery and clean) as services, and
 * maps four DTO types to SQLite repositories. Each repository mapping is given its key and the
 * columns it persists.
 */
using Braroro.Elvovia.Libs.DataPersistence.SQLite;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Lib.SpatialReference.SharpKml;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Config;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Tasks;
using Braroro.Elvovia.TC.Omnia.TravelTimeManager.Utils;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            this.UseSpatialReferenceSharpKml();

            // KmlRouteLogger is taken as a constructor dependency by PerformanceAnalyzer, which
            // calls it only when the service config enables KML logging.
            RegisterType<IKmlRouteLogger, KmlRouteLogger>();
            RegisterType<IPerformanceAnalyzer, PerformanceAnalyzer>();

            // Register Config
            this.RegisterConfig<IServiceConfig, ServiceConfig>();
            // Each task config is registered under its own interface, so a task can take just the
            // settings it reads.
            this.RegisterConfig<IReadTaskConfig, ReadTaskConfig>();
            this.RegisterConfig<IProcessTaskConfig, ProcessTaskConfig>();
            this.RegisterConfig<IRecoveryTaskConfig, RecoveryTaskConfig>();
            this.RegisterConfig<ICleanTaskConfig, CleanTaskConfig>();

            // Register Service
            this.RegisterService<ReadTask>();
            this.RegisterService<ProcessTask>();
            this.RegisterService<RecoveryTask>();
            this.RegisterService<CleanTask>();

            // Register Database
            this.UseDataPersistenceSQLite(context =>
            {
                // Samples are keyed by Id. PerformanceAnalyzer reads their Tag and Timestamp to
                // build its per-batch summary.
                context.RegisterRepository<SampleDto>()
                    .AddKeys(e => e.Id)
                    .AddProperties(e => e.DetectionUnit, e => e.Created, e => e.Timestamp, e => e.Tag);

                // Node, Timestamp and Tag must stay mapped: KmlRouteLogger filters vehicle tags by
                // Tag and plots each route from Node ordered by Timestamp.
                context.RegisterRepository<VehicleTagDto>()
                    .AddKeys(e => e.Id)
                    .AddProperties(e => e.DetectionUnit, e => e.Created, e => e.Timestamp, e => e.Tag, e => e.Node);

                context.RegisterRepository<TravelTimeDto>()
                    .AddKeys(e => e.Id)
                    .AddProperties(e => e.PathId, e => e.PathUid, e => e.NodeOrig, e => e.NodeDest, e => e.VehicleTag, e => e.PreviousPass,
                        e => e.CurrentPass, e => e.Value, e => e.Speed, e => e.IsValid);

                // Detection units are keyed by Uid rather than Id, unlike the other three
                // repositories.
                context.RegisterRepository<DetectionUnitDto>()
                    .AddKeys(e => e.Uid)
                    .AddProperties(e => e.Code, e => e.LastMeasure, e => e.CountMeasure);
            });
        }
    }
}
