/*
 * Writes ulong values to Dapper parameters as a signed long and reads them back by parsing the
 * value's text form.
 */
using Dapper;
using System.Data;

namespace AltaLia.EReceipt.DataAccess.Repository.Handlers
{
    public class UlongTypeHandler : SqlMapper.TypeHandler<ulong>
    {
        public override void SetValue(IDbDataParameter parameter, ulong value) { parameter.Value = (long)value; }

        public override ulong Parse(object value) { return ulong.Parse(value.ToString()); }
    }
}
