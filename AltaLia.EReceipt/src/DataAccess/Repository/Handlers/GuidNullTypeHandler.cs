/*
 * Maps nullable Guids to upper-case text for Dapper, writing an empty string for null; on read,
 * any string that fails Guid.TryParse, including an empty one, becomes null.
 */
using Dapper;
using System;
using System.Data;

namespace AltaLia.EReceipt.DataAccess.Repository.Handlers
{
    public class GuidNullTypeHandler : SqlMapper.TypeHandler<Guid?>
    {
        public override void SetValue(IDbDataParameter parameter, Guid? value)
        {
            parameter.Value = value.HasValue ? value.ToString().ToUpper() : "";
        }

        public override Guid? Parse(object value)
        {
            if(!Guid.TryParse((string)value, out Guid result))
            {
                return null;
            }

            return result;
        }
    }
}
