/*
 * Strips plus signs, parentheses, hyphens and spaces from a phone number, so "+1 (234) 567-89"
 * becomes "123456789"; a null number throws.
 */
namespace AltaLia.EReceipt.SharedModels.Utils
{
    public static class PhoneNumberUtils
    {
        public static string ClearPhoneNumber(this string phoneNumber)
        {
            return phoneNumber.Replace("+", "")
                .Replace("(", "")
                .Replace(")", "")
                .Replace("-", "")
                .Replace(" ", "");
        }
    }
}
