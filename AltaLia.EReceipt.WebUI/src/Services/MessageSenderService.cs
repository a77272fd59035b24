/*
 * Sends receipts by email through the HTTP service, using the TokenModel supplied by the caller
 * instead of reading protected browser storage, and reports any exception as false.
 */
using AltaLia.EReceipt.WebUI.Services.Interfaces;
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using AltaLia.EReceipt.WebUI.Util;
using AltaLia.Prro.Dto.Receipt;
using System.Security.Claims;


namespace AltaLia.EReceipt.WebUI.Services
{
    public class MessageSenderService : IMessageSenderService
    {
        private readonly MessageSenderHttpService _messageSenderHttpService;
        private readonly ILogger<MessageSenderService> _logger;
        private readonly ProtectedLocalStorage _localStorageService;
        public MessageSenderService(MessageSenderHttpService messageSenderHttpService, ILogger<MessageSenderService> logger, ProtectedLocalStorage localStorageService)
        {
            _messageSenderHttpService = messageSenderHttpService;
            _logger = logger;
            _localStorageService = localStorageService;
        }
        /// <summary>
        /// This constructor leaves _logger and _localStorageService null; SendReceiptByEmail uses
        /// neither of them, so an instance built with either constructor can send.
        /// </summary>
        public MessageSenderService(MessageSenderHttpService messageSenderHttpService)
        {
            _messageSenderHttpService = messageSenderHttpService;
        }

        /// <summary>
        /// Sends a receipt by email.
        /// </summary>
        /// <param name="receipt">The receipt to send.</param>
        /// <param name="token">The token model.</param>
        /// <returns>True if the receipt is sent successfully, false otherwise.</returns>
        public async Task<bool> SendReceiptByEmail(ReceiptSendModel receipt,TokenModel token)
        {
            try
            {
                // A false result may mean the HTTP service reported failure or that the call
                // threw; this method does not tell the two apart.
                return await _messageSenderHttpService.SendReceiptByEmail(receipt, token);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
