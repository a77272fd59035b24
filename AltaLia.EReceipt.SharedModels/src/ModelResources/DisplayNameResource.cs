/*
 * Supplies fixed Ukrainian captions for the model fields, which display attributes look up by
 * property name, so every form label comes from this one class.
 */
namespace AltaLia.EReceipt.SharedModels.ModelResources
{
    /// <summary>
    /// Display names of the model fields, for [Display(ResourceType = ...)].
    /// </summary>
    public static class DisplayNameResource
    {
        /// <summary>
        /// Each entry is a static getter returning a constant string, which is what a resource-type
        /// lookup by name needs.
        /// </summary>
        public static string UserName => "Логін";
        public static string Password => "Пароль";
        public static string ConfirmPassword => "Підтвердження пароля";
        public static string FirstName => "Ім'я";
        public static string LastName => "Прізвище";
        public static string Email => "Електронна пошта";
        public static string CertificateId => "Серійний номер ключа";
        public static string TIN => "Податковий номер";
        public static string TinName => "Назва податкового номера";
        public static string FiscalNumber => "Фіскальний номер";
    }
}
