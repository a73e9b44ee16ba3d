/*
 * Maps each journey to one zone-to-zone Measurement holding two samples. The first is a quantity
 * sample with the flow at the journey's timestamp. The second carries the origin and destination
 * zone ids as parameters.
 */
namespace Braroro.Elvovia.TC.ODManager.DataModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Braroro.Elvovia.TC.Libs.Abstractions;
    using Braroro.Elvovia.TC.Libs.DataModels;

    internal static class DataModelExtensions
    {
        public static List<Measurement> ToMeasurements(this List<Journey> journeys)
        {
            // MeasurementTime is the clock time at conversion, while the journey time goes on the
            // first sample. The second sample sets no SampleTime or Value. An empty list gives an
            // empty list; a null list throws from Select.
            return journeys.Select(journey => new Measurement
            {
                AssociatedAsset = "",
                MeasurementTime = Clock.Now,
                Type = MeasurementType.ZoneToZone,
                Samples = new List<Sample> {
                    new Sample()
                        {
                            // For example, a journey with Flow 12 gives a first sample with Value
                            // 12, Period 60 and Accuracy 100.
                            Origin = new DataSource(DataSourceType.ODManager, nameof(ODManager)),
                            SampleTime = journey.Timestamp,
                            Value = journey.Flow,
                            Period = 60,
                            Type = new SampleTypeInfo(SampleType.Quantity, SampleUnitType.Units),
                            Accuracy = 100
                        },
                    new Sample()
                        {
                            Origin = new DataSource(DataSourceType.ODManager, nameof(ODManager)),
                            Type = new SampleTypeInfo(default(SampleType), default(SampleUnitType)),
                            Parameters = new List<Parameter>
                            {
                                new Parameter("ZoneOrigId", journey.ZoneOrigId),
                                new Parameter("ZoneDestId", journey.ZoneDestId)
                            }
                        }
                    }
            }).ToList();
        }
    }
}
