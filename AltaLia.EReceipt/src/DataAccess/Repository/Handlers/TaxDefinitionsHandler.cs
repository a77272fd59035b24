/*
 * Stores a list of tax definitions as one JSON text value through Dapper and deserializes it on
 * read, with null passed through as null in both directions rather than serialized.
 */
using System.Collections.Generic;
using System.Data;
using Dapper;
using AltaLia.Prro.Core.Models;
using Newtonsoft.Json;

namespace AltaLia.EReceipt.DataAccess.Repository.Handlers
{
    public class TaxDefinitionsHandler : SqlMapper.TypeHandler<List<TaxDefinition>>
    {
        public override void SetValue(IDbDataParameter parameter, List<TaxDefinition> value)
        {
            parameter.Value = value == null ? null : JsonConvert.SerializeObject(value);
        }

        public override List<TaxDefinition> Parse(object value)
        {
            return value == null ? null : JsonConvert.DeserializeObject<List<TaxDefinition>>((string)value);
        }
    }
}
