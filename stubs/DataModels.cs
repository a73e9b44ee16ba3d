// Stand-in for the maker's Braroro.Elvovia.TC.Libs.DataModels (served by no registry): the measurements carried by the broker.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum MeasurementType
    {
        VehicleTag,
        TravelTime,
        ZoneToZone,
    }

    public enum DataSourceType
    {
        ODManager,
        TravelTimeManager,
    }

    public enum SampleType
    {
        Quantity,
        TravelTime,
        Speed,
    }

    public enum SampleUnitType
    {
        Units,
        Seconds,
        KilometersPerHour,
    }

    /// <summary>The message: a list of measurements.</summary>
    public class MeasurementCollection : List<Measurement>
    {
        public MeasurementCollection()
        {
        }

        public MeasurementCollection(IEnumerable<Measurement> measurements) : base(measurements)
        {
        }
    }

    public class Measurement
    {
        public string AssociatedAsset { get; set; }
        public DateTime MeasurementTime { get; set; }
        public MeasurementType Type { get; set; }
        public List<Sample> Samples { get; set; }
    }

    public class Sample
    {
        public DataSource Origin { get; set; }
        public DateTime SampleTime { get; set; }
        public double Value { get; set; }
        public int Period { get; set; }
        public SampleTypeInfo Type { get; set; }
        public int Accuracy { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class DataSource
    {
        public DataSource(DataSourceType type, string name)
        {
            this.Type = type;
            this.Name = name;
        }

        public DataSourceType Type { get; }
        public string Name { get; }
    }

    public class SampleTypeInfo
    {
        public SampleTypeInfo(SampleType type, SampleUnitType unit)
        {
            this.Type = type;
            this.Unit = unit;
        }

        public SampleType Type { get; }
        public SampleUnitType Unit { get; }
    }

    public class Parameter
    {
        public Parameter(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
