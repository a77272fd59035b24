/*
 * Reads an uploaded form file fully into memory and returns its bytes, or null when no file is
 * given.
 */
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.AspNetCore.Http
{
    public static class IFormFileExtentions
    {
        public static async Task<byte[]> ToByteArray(this IFormFile formFile)
        {
            if (formFile == null)
                return null;

            using (var ms = new MemoryStream())
            {
                // The whole upload is copied before ToArray takes a copy of the buffer.
                await formFile.CopyToAsync(ms);
                return ms.ToArray();
            }
        }
    }
}
