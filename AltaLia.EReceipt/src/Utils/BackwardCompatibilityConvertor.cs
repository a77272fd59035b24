/*
 * Maps a stored receipt or X/Z report entry onto the flat models the earlier API returned. Almost
 * every field is read from the document's head and totals, and a few flags come from the stored
 * receipt and shift rows. Each method first casts the IRegistrarEntry to its concrete document
 * type, so passing a receipt to the report method, or a report to the receipt method, throws
 * InvalidCastException. Missing optional sections become zeros, false or empty lists instead of
 * nulls, so callers of the old shape can iterate every list without null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaLia.EReceipt.Models.BackwardCompatibility;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.Prro.Core.Enums;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;

namespace AltaLia.EReceipt.Utils
{
    /// <summary>
    /// Gives stored documents in the shapes the earlier API answered with.
    /// </summary>
    public static class BackwardCompatibilityConvertor
    {
        /// <summary>
        /// Builds the old receipt view. Shift may be null, and then ShiftId is 0. Receipt and
        /// registrarEntry must not be null. Sent, Canceled, OFLSID and the revoke flag come from
        /// the stored row; everything else comes from the signed document.
        /// </summary>
        public static OldGetReceiptModel ToOldGetReceipt(ReceiptEntity receipt, ShiftEntity shift, IRegistrarEntry registrarEntry)
        {
            var check = (ReceiptBase)registrarEntry;
            var head = check.Head;
            // An offline fiscal number that contains a dot carries a control number after its last
            // dot: for "123.45.678", ControlNumber becomes "678". An online receipt, or an offline
            // one without a dot, gets null.
            var isOfflineNumber = head.Offline && head.FiscalNumber?.Contains('.') == true;
            // OrderDate joins the calendar day of head.Date with the time of day of head.Time, so
            // a Date at midnight and a Time of 14:05:30 give that day at 14:05:30. The single Tax
            // list is split by type: rows whose Type equals TaxType.Excise go to Excises and all
            // others go to Taxes, so each row lands in exactly one list. A payment's card details
            // come only from its first PayInfo entry. The lists fall back to empty, but a line's
            // ExciseLables stays null when it has no labels.
            return new OldGetReceiptModel
            {
                TestMode = head.TestMode,
                ShiftId = shift?.ShiftId ?? 0,
                Ver = head.Version,
                Uid = head.Uid,
                Tin = head.Tin,
                Ipn = head.Ipn,
                OrgName = head.OrganizationName,
                PointName = head.PointName,
                PointAddr = head.PointAddress,
                OrderDate = head.Date.Date + head.Time.TimeOfDay,
                OrderRetNum = head.RefundNumber,
                Sent = receipt.Uploaded,
                Canceled = receipt.Canceled,
                Offline = head.Offline,
                ControlNumber = isOfflineNumber ? head.FiscalNumber.Split('.').Last() : null,
                OFLSID = receipt.OfflineSessionId,
                OrderNum = head.OrderNumber,
                OrderTaxNum = head.FiscalNumber,
                CashDeskNum = head.PrroLocalNumber,
                CashRegisterNum = head.FiscalrroNumber,
                RevokeLastOnlineDoc = receipt.Revoked ?? false,
                Cashier = head.CashierName,
                TotalSum = check.Total?.TotalSum ?? decimal.Zero,
                RoundSum = check.Total?.RoundSum,
                NoRoundSum = check.Total?.NoRoundSum,
                Discount = check.Total?.DiscountSum ?? decimal.Zero,
                QrLink = check.GetFiscalCabinetUrl(),
                DocType = head.DocumentType,
                Pays = check.Pay?.Select(p => new ReceiptPay
                {
                    TypeOfPayment = p.Code,
                    PayFormNm = p.Name,
                    Sum = p.Sum,
                    Provided = p.Provided,
                    Remains = p.Remains,
                    PaymentSystem = p.PayInfo?.FirstOrDefault()?.Name,
                    TransactionCode = p.PayInfo?.FirstOrDefault()?.AcquirerTransactionId,
                    BankId = p.PayInfo?.FirstOrDefault()?.AcquirerName,
                    TerminalId = p.PayInfo?.FirstOrDefault()?.DeviceId,
                    AuthorizationId = p.PayInfo?.FirstOrDefault()?.AuthorizationCode,
                    PosTransactionNumber = p.PayInfo?.FirstOrDefault()?.PosTransactionNumber,
                    Commission = p.PayInfo?.FirstOrDefault()?.Commission
                }).ToList() ?? new List<ReceiptPay>(),
                Taxes = check.Tax?.Where(t => t.Type != (decimal)TaxType.Excise).Select(t => new ReceiptTax
                {
                    Id = t.RowNumber,
                    TaxCode = t.Letter,
                    TaxPrc = t.Percent,
                    TaxSum = t.Sum,
                    TurnOver = t.Turnover,
                    Name = t.Name
                }).ToList() ?? new List<ReceiptTax>(),
                Excises = check.Tax?.Where(t => t.Type == (decimal)TaxType.Excise).Select(t => new ReceiptExcise
                {
                    ExciseCode = t.Letter,
                    ExcisePrc = t.Percent,
                    ExciseSum = t.Sum,
                    TurnOver = t.Turnover
                }).ToList() ?? new List<ReceiptExcise>(),
                Bodies = check.Body?.Select(b => new ReceiptBody
                {
                    Code = b.Code,
                    Barcode = b.Barcode,
                    Uktzed = b.Uktzed,
                    Dkpp = b.Dkpp,
                    Name = b.Name,
                    Amount = b.Amount,
                    Price = b.Price,
                    Discount = b.DiscountSum,
                    Cost = b.Cost,
                    Letters = b.Letters,
                    ExciseLables = b.ExciseLabels?.Select(l => l.ExciseLabel).ToList()
                }).ToList() ?? new List<ReceiptBody>()
            };
        }

        /// <summary>
        /// An X or Z report of the shift, with its last check.
        /// </summary>
        public static OldGetReportModel ToOldGetReport(IRegistrarEntry registrarEntry, ShiftEntity shift, ReceiptEntity lastReceipt)
        {
            // Shift is used without a null check. LastReceipt may be null, and then
            // LastFiscalReceiptCreateAt and LastReceiptNumber stay null.
            var report = (ZReportContent)registrarEntry;
            var head = report.Head;
            // A missing sales or refunds section is replaced by a new empty ZReportPay, so the
            // totals below read from that object instead of failing on null.
            var sales = report.Sales ?? new ZReportPay();
            var refunds = report.Refunds ?? new ZReportPay();
            // SumCash is sales cash minus refund cash: 1500.00 taken and 200.00 returned give
            // 1300.00. Its OrdersCount adds sales and refund checks together, while OrderCount and
            // OrderExpCount keep them apart. TaxSumReal and TaxSumRet add the Sum of every tax row
            // in their section, or give 0 when there are none. Tax codes are the numeric value of
            // each tax's Type, and payment codes are the form code as text. Service input and
            // output fall back to 0 when the report has no body.
            return new OldGetReportModel
            {
                ShiftId = shift.ShiftId,
                PointAddr = head.PointAddress,
                OrgName = head.OrganizationName,
                PointName = head.PointName,
                Cashier = head.CashierName,
                OrderDate = head.Date.Date + head.Time.TimeOfDay,
                LastFiscalReceiptCreateAt = lastReceipt?.CreatedAt,
                ShiftOpenAt = shift.OpenedAt,
                Tin = head.Tin,
                Ipn = head.Ipn,
                SumReal = new SumReal
                {
                    TurnOver = sales.PayForms?.Select(p => new TurnOver { TurnOverName = p.Name, TurnOverTotal = p.Sum }).ToList() ?? new List<TurnOver>(),
                    Tax = sales.Taxes?.Select(t => new Tax
                    {
                        TaxCode = (int)t.Type, TaxName = t.Name, TaxTotal = t.Sum, TaxPrc = t.Percent, Letter = t.Letter, Sign = t.Sign, TurnOver = t.Turnover
                    }).ToList() ?? new List<Tax>(),
                    TotalSumReal = sales.Sum,
                    TaxSumReal = sales.Taxes?.Sum(t => t.Sum) ?? decimal.Zero,
                    RoundSum = sales.RoundSum,
                    NoRoundSum = sales.NoRoundSum
                },
                SumReturn = new SumReturn
                {
                    TurnOverRet = refunds.PayForms?.Select(p => new TurnOverRet { TurnOverNameRet = p.Name, TurnOverTotalRet = p.Sum }).ToList() ?? new List<TurnOverRet>(),
                    TaxRet = refunds.Taxes?.Select(t => new TaxRet
                    {
                        TaxCodeRet = (int)t.Type, TaxNameRet = t.Name, TaxLetterRet = t.Letter, TaxTotalRet = t.Sum, TaxTurnOverRet = t.Turnover, TaxPrcRet = t.Percent, Sign = t.Sign
                    }).ToList() ?? new List<TaxRet>(),
                    TotalSumRet = refunds.Sum,
                    TaxSumRet = refunds.Taxes?.Sum(t => t.Sum) ?? decimal.Zero,
                    RoundSum = refunds.RoundSum,
                    NoRoundSum = refunds.NoRoundSum
                },
                SumCash = new SumCash { Sum = sales.GetTotalCash() - refunds.GetTotalCash(), OrdersCount = sales.OrdersCount + refunds.OrdersCount },
                Pay = new ReportPay
                {
                    SumReal = sales.Sum,
                    Realiz = sales.PayForms?.Select(p => new Realiz { CodePayReal = p.Code.ToString(), FormPayReal = p.Name, SumPayReal = p.Sum }).ToList() ?? new List<Realiz>(),
                    SumRet = refunds.Sum,
                    Return = refunds.PayForms?.Select(p => new Ret { CodePayRet = p.Code.ToString(), FormPayRet = p.Name, SumPayRet = p.Sum }).ToList() ?? new List<Ret>()
                },
                OrderCount = sales.OrdersCount,
                OrderExpCount = refunds.OrdersCount,
                LastReceiptNumber = lastReceipt?.FiscalNumber,
                ReportTaxNumber = head.FiscalNumber,
                InitialBalance = shift.InitialBalance,
                ServiceInput = report.Body?.ServiceInput ?? decimal.Zero,
                ServiceOutput = report.Body?.ServiceOutput ?? decimal.Zero,
                FinishBalance = shift.GetShiftTotalCash(report),
                CashRegisterNum = head.FiscalrroNumber
            };
        }
    }
}
