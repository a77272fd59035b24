/*
 * Paging and sort options: how many items to skip, how many to take, and whether to sort
 * descending.
 */
namespace AltaLia.EReceipt.SharedModels.FilteringModels
{
    public class BaseFilterModel
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool Desc { get; set; }
    }
}
