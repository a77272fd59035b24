/*
 * Reports whether the backend counts as offline by handing the question straight to the HTTP
 * service; no token is read and nothing is cached here.
 */
using AltaLia.EReceipt.SharedModels.Certificates.View;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.EReceipt.WebUI.Services.HttpServices;
using AltaLia.EReceipt.WebUI.Services.Interfaces;

namespace AltaLia.EReceipt.WebUI.Services
{
    public class CheckOnlineService : ICheckOnlineService
    {
        private readonly CheckOnlineHttpService _checkOnlineHttpService;
        private readonly ILogger<CheckOnlineService> _logger;

        public CheckOnlineService(CheckOnlineHttpService checkOnlineHttpService,ILogger<CheckOnlineService> logger)
        {
            _checkOnlineHttpService = checkOnlineHttpService;
            _logger = logger;
        }
        
        public async Task<bool> IsOffline()
        {
            // Exceptions from the HTTP service are not caught here and reach the caller.
            return await _checkOnlineHttpService.IsOffline();
        }
    }
}
