using AltaLia.EReceipt.SharedModels.Certificates.State;

namespace AltaLia.EReceipt.WebUI.Services.Interfaces
{
    /// <summary>
    /// Интерфейс сервиса состояния сертификатов
    /// </summary>
    public interface ICertificateStateService
    {
        Task<List<CertificateStateModel>> GetCertificatesState();
    }
}
