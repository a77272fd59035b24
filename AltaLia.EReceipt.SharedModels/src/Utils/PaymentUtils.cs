/*
 * Extension methods that map payment type codes and part-pay kinds to Ukrainian labels; the report
 * form uppercases the label and prefixes it to the pay form name.
 */
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Models.ZReport;

namespace AltaLia.EReceipt.SharedModels.Utils
{
    public static class PaymentUtils
    {
        public static string GetPaymentNameByType(this uint type)
        {
            // 0 maps to the cash label, 1 through 99999 to the non-cash label, and 100000 or more
            // to the other label.
            return type switch
            {
                0 => "Готівка",
                >= 1 and < 100000 => "Безготівкова",
                _ => "Інше",
            };
        }

        public static string GetPaymentName(this ZReportPayForm reportPay)
        {
            // Code 0 keeps the name alone; code 1 with name X gives the uppercased non-cash label,
            // a dot, then X.
            return reportPay.Code == 0 ? reportPay.Name : $"{((uint)reportPay.Code).GetPaymentNameByTypeForReport()}.{reportPay.Name}";
        }

        public static string GetPaymentNameByTypeForReport(this uint type)
        {
            return type.GetPaymentNameByType().ToUpper();
        }

        public static string GetPartPayNameByType(this PartPayType? type)
        {
            // Null or any other value gives an empty string.
            return type switch
            {
                PartPayType.Advance => "ПОПЕРЕДНЯ ОПЛАТА",
                PartPayType.Subsequent => "ЧЕРГОВА ОПЛАТА",
                PartPayType.Advance2Settle => "ОСТАТОЧНИЙ РОЗРАХУНОК",
                _ => string.Empty,
            };
        }
    }
}
