using System;
using System.Data;
using System.Globalization;
using Dapper;

namespace AltaLia.EReceipt.DataAccess.Repository.Handlers
{
    public class DecimalTypeHandler : SqlMapper.TypeHandler<decimal>
    {
        public override void SetValue(IDbDataParameter parameter, decimal value)
        {
            parameter.DbType = DbType.Decimal;
            parameter.Value = value;
        }

        /// <summary>
        /// SQLite keeps a DECIMAL column's whole sums as integers and the others as reals, so one
        /// result can carry both.
        /// </summary>
        public override decimal Parse(object value) => Convert.ToDecimal(value, CultureInfo.InvariantCulture);
    }
}
