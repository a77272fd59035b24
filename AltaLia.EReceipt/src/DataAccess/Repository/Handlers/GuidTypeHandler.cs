/*
 * Maps Guids to upper-case text for Dapper and parses them back, so a stored string that is not a
 * valid Guid makes Guid.Parse throw.
 */
using Dapper;
using System;
using System.Data;

namespace AltaLia.EReceipt.DataAccess.Repository.Handlers
{
    public class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
    {
        public override void SetValue(IDbDataParameter parameter, Guid value)
        {
            parameter.Value = value.ToString().ToUpper();
        }

        public override Guid Parse(object value)
        {
            return Guid.Parse((string)value);
        }
    }
}
