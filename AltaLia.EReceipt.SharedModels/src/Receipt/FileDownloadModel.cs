/*
 * Pairs a file name with its content, held both as a string and as raw bytes.
 */
namespace AltaLia.EReceipt.SharedModels.Receipt
{
    public class FileDownloadModel
    {
        public string FileName { get; set; }

        public string FileContent { get; set; }

        public byte[] File { get; set; }
    }
}
