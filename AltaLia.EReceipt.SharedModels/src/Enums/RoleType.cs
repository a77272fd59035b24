namespace AltaLia.EReceipt.SharedModels.Enums;

/// <summary>
/// Order fixes the numeric values, with Support as 0 and Cashier as 4.
/// </summary>
public enum RoleType
{
    /// <summary>
    /// Администратор поддержки
    /// </summary>
    Support,

    /// <summary>
    /// Администратор компании
    /// </summary>
    Admin,

    /// <summary>
    /// Менеджер
    /// </summary>
    Manager,

    /// <summary>
    /// Управляющий кассир
    /// </summary>
    ChiefCashier,

    /// <summary>
    /// Кассир-продавец
    /// </summary>
    Cashier,
}
