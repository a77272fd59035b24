/*
 * Wraps an uploaded form file that holds users for import.
 */
using Microsoft.AspNetCore.Http;

namespace AltaLia.EReceipt.SharedModels.Identity
{
    public class UserImport
    {
        public IFormFile Users { get; set; }
    }
}
