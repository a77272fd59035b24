/*
 * Stores DateTime values through Dapper as Unix milliseconds and reads them back as local time;
 * new DateTimeOffset uses the value's Kind, so Utc values get offset zero and all others the local
 * offset.
 */
using Dapper;
using System;
using System.Data;

namespace AltaLia.EReceipt.DataAccess.Repository.Handlers
{
    public class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime>
    {
        public override void SetValue(IDbDataParameter parameter, DateTime value) { parameter.Value = new DateTimeOffset(value).ToUnixTimeMilliseconds(); }

        public override DateTime Parse(object value)
        {
             DateTimeOffset dateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(Int64.Parse(value.ToString())).ToLocalTime();
             return dateTimeOffset.DateTime;
        }
    }
}
