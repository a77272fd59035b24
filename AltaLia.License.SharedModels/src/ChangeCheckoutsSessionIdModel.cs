/*
 * Data holder pairing a session id and a client id with a set of fiscal numbers.
 */
using System.Collections.Generic;

namespace AltaLia.License.SharedModels
{
    public class ChangeCheckoutsSessionIdModel
    {
        public string SessionId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// Null unless assigned; nothing here sets it to an empty sequence.
        /// </summary>
        public IEnumerable<long> FiscalNumbers { get; set; }
    }
}
