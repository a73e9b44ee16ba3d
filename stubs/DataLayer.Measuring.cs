// Stand-in for the maker's Braroro.Elvovia.TC.Libs.DataLayer.Measuring and its measurement database (served by no registry):
// vehicle-tag passes (tag, zone id, UTC timestamp) in the SQLite file of the "Measurements" connection string.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.DataLayer.Measuring
{
    public class VehicleTagPass
    {
        public string Tag { get; set; }
        public int ZoneId { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public interface IMeasurementVehicleTagAgent
    {
        /// <summary>The passes from <paramref name="from"/> (included) to <paramref name="to"/> (excluded).</summary>
        List<VehicleTagPass> GetPasses(DateTime from, DateTime to);
    }

    public class MeasurementVehicleTagAgent : IMeasurementVehicleTagAgent
    {
        private readonly string connectionString;

        public MeasurementVehicleTagAgent(IConfiguration configuration) => this.connectionString = configuration.GetConnectionString("Measurements");

        public List<VehicleTagPass> GetPasses(DateTime from, DateTime to)
        {
            using var connection = new SqliteConnection(this.connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE IF NOT EXISTS VehicleTagPass (Tag TEXT NOT NULL, ZoneId INTEGER NOT NULL, Timestamp TEXT NOT NULL);" +
                "SELECT Tag, ZoneId, Timestamp FROM VehicleTagPass WHERE julianday(Timestamp) >= julianday($from) AND julianday(Timestamp) < julianday($to)";
            command.Parameters.AddWithValue("$from", from);
            command.Parameters.AddWithValue("$to", to);
            var passes = new List<VehicleTagPass>();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                passes.Add(new VehicleTagPass { Tag = reader.GetString(0), ZoneId = reader.GetInt32(1), Timestamp = reader.GetDateTime(2) });
            }

            return passes;
        }
    }
}
