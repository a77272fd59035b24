using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс отправки чеков по почте
    /// </summary>
    public interface IMessageSenderService
    {
        Task<bool> SendReceiptByEmail(ReceiptSendModel receipt, TokenModel token);
    }
}
