/*
 * Holds a progress snapshot: a percentage, a message and an in-progress flag.
 */
namespace AltaLia.EReceipt.SharedModels
{
    public class ApiStateModel
    {
        public int Percent { get; set; }
        public string Message { get; set; }
        public bool InProgress { get; set; }
    }
}
