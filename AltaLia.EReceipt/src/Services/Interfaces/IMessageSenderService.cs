using System.Net.Mail;
using System.Threading.Tasks;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;

namespace AltaLia.EReceipt.Services.Interfaces
{
    public interface IMessageSenderService
    {
        /// <summary>
        /// Null is not the same as false here, since the type allows three states.
        /// </summary>
        bool? SentStatus { get; set; }
        string SentStatusMessage { get; set; }
        Task SendEmail(MailMessage mailMessage, string companyId); //send email with message (body obj)

        Task SendEmail(string recipient, string shopName, string subject, string htmlBody, string companyId); //constract mail and send

        //generate mail message obj with pdf attachment
        Task<MailMessage> GenerateMailAsync(ReceiptExtended extended, PaperWidth paperWidth, string companyId);

        /// <summary>
        /// Same inputs as GenerateMailAsync, but built from an image.
        /// </summary>
        Task<MailMessage> GenerateMailFromImageAsync(ReceiptExtended extended, PaperWidth paperWidth, string companyId);
    }
}
