using AltaLia.Prro.Dto.PrroInfo;

namespace AltaLia.EReceipt.SharedModels.CheckOut;

/// <summary>
/// Модель для отображения ПРРО в обновленной версии интерфейса
/// </summary>
public class CheckoutViewModel : PrroInfoEntity
{
    /// <summary>
    /// Смена открыта или закрыта 
    /// </summary>
    public bool IsShiftOpen { get; set; }

    /// <summary>
    /// The name, organization and address fields are nullable, since they may be absent.
    /// </summary>
    public string? BusinessUnitName { get; set; }

    public string? OrganizationName { get; set; }

    public string? BusinessUnitAddress { get; set; }

    /// <summary>
    /// ID Пользователя кассы, который открыл смену
    /// </summary>
    public Guid? OpenUserId { get; set; }

    /// <summary>
    /// ФИО пользователя кассы, который открыл смену
    /// </summary>
    public string? OpenUserName { get; set; }

    /// <summary>
    /// Пользователь кассы в оффлайн режиме 
    /// </summary>
    public bool IsOffline { get; set; }
}
