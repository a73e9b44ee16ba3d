/*
 * Converts between the message, status-map and storage shapes of the travel-time service. A
 * VehicleTag measurement yields one SampleDto per sample, with a null tag when no Tag parameter is
 * present. Each pass becomes one VehicleTagDto per logical node. Two pass times on a path become a
 * TravelTimeDto checked against the path's bounds. Travel times go out as measurements of two
 * samples, time then speed.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.DataModels.Topology;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.TravelTimeManager.DataModel
{
    /// <summary>
    /// Conversions between messages, status map and data model
    /// </summary>
    public static class DataModelExtensions
    {
        /// <summary>
        /// The passes of the VehicleTag measurements: the asset is the detection unit, the tag a parameter of each sample
        /// </summary>
        public static SampleDto[] ToVehicleTagSamples(this MeasurementCollection measurements)
            => measurements.Where(m => m.Type == MeasurementType.VehicleTag)
                .SelectMany(m => m.Samples.Select(s => new SampleDto
                {
                    DetectionUnit = m.AssociatedAsset,
                    Tag = s.Parameters?.FirstOrDefault(p => p.Name == "Tag")?.Value?.ToString(),
                    Timestamp = s.SampleTime,
                }))
                .ToArray();

        /// <summary>
        /// One pass of the sample per logical node
        /// </summary>
        public static List<VehicleTagDto> GetRoutes(this SampleDto sample, IEnumerable<uint> nodes)
            => nodes.Select(node => new VehicleTagDto
            {
                DetectionUnit = sample.DetectionUnit,
                Tag = sample.Tag,
                Timestamp = sample.Timestamp,
                Node = node,
            }).ToList();

        /// <summary>
        /// Copies the path's id, uid, length and travel-time bounds; the logical-node ids are cast
        /// to uint to match PathDto.
        /// </summary>
        public static PathDto ToDto(this Path path) => new PathDto
        {
            Id = path.Id,
            Uid = path.Uid,
            NodeOrig = (uint)path.LogicalNodeOrigId,
            NodeDest = (uint)path.LogicalNodeDestId,
            Length = path.Length,
            MinTravelTime = path.MinTravelTime,
            MaxTravelTime = path.MaxTravelTime,
        };

        /// <summary>
        /// Travel time from the previous pass to the current one, valid within the path's bounds
        /// </summary>
        public static TravelTimeDto CalculateTravelTime(this PathDto path, string tag, DateTime previous, DateTime current)
        {
            // Negative if the current pass is earlier. Zero makes Speed infinite under double
            // division, or NaN on a zero-length path. Example: 1400 m in 120 s gives 1400 / 120 ×
            // 3.6 = 42 km/h.
            double value = (current - previous).TotalSeconds;
            // Both bounds are inclusive: with 30 and 600 s, values of 30 and 600 are valid while
            // 29 and 601 are not.
            return new TravelTimeDto
            {
                PathId = path.Id,
                PathUid = path.Uid,
                NodeOrig = path.NodeOrig,
                NodeDest = path.NodeDest,
                VehicleTag = tag,
                PreviousPass = previous,
                CurrentPass = current,
                Value = value,
                Speed = path.Length / value * 3.6,
                IsValid = value >= path.MinTravelTime && value <= path.MaxTravelTime,
            };
        }

        /// <summary>
        /// Sets IsSend on the given objects themselves and returns them as an array, so the
        /// caller's instances change too; nothing is stored here.
        /// </summary>
        public static TravelTimeDto[] MarkAsSend(this IEnumerable<TravelTimeDto> travelTimes)
        {
            TravelTimeDto[] items = travelTimes.ToArray();
            foreach (var item in items)
            {
                item.IsSend = true;
            }

            return items;
        }

        /// <summary>
        /// A TravelTime measurement per travel time: the path, the value and the speed
        /// </summary>
        public static List<Measurement> ToMeasurements(this IEnumerable<TravelTimeDto> travelTimes, string systemId)
            => travelTimes.Select(t => new Measurement
            {
                AssociatedAsset = t.PathUid,
                MeasurementTime = Clock.Now,
                Type = MeasurementType.TravelTime,
                Samples = new List<Sample>
                {
                    ToSample(t, t.Value, new SampleTypeInfo(SampleType.TravelTime, SampleUnitType.Seconds), systemId),
                    ToSample(t, t.Speed, new SampleTypeInfo(SampleType.Speed, SampleUnitType.KilometersPerHour), systemId),
                },
            }).ToList();

        /// <summary>
        /// Both samples of a measurement share the current pass as SampleTime and the same origin,
        /// while MeasurementTime is the conversion time; only value and type differ.
        /// </summary>
        private static Sample ToSample(TravelTimeDto travelTime, double value, SampleTypeInfo type, string systemId) => new Sample
        {
            Origin = new DataSource(DataSourceType.TravelTimeManager, systemId),
            SampleTime = travelTime.CurrentPass,
            Value = value,
            Type = type,
        };
    }
}
