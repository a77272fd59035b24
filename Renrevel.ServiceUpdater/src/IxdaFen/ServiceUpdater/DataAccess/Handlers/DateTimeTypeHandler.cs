/*
 * Dapper type handler that stores DateTime values as seconds since 1970-01-01 and rebuilds them
 * from that count when reading.
 */
using System;
using System.Data;
using System.Globalization;
using Dapper;

namespace IxdaFen.ServiceUpdater.DataAccess.Handlers
{
    internal class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime value)
        {
            // Kind is ignored, so no time-zone shift happens; 1970-01-02 12:00 gives 129600, and
            // fractions of a second are kept in the double.
            parameter.Value = (value - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds;
        }

        /// <summary>
        /// Reads the stored value back by converting seconds since 1970-01-01, matching SetValue.
        /// </summary>
        public override DateTime Parse(object value)
        {
            var parse = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            return parse;
        }
    }
}
