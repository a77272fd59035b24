/*
 * Plain data model for a shift report in the older response layout. It splits into sales totals in
 * SumReal, return totals in SumReturn, cash totals in SumCash and per-payment-form sums in
 * ReportPay. Four entry types, TurnOver, Tax, Realiz and Ret, implement IEquatable by comparing a
 * single name field, ignoring case with ordinal rules. As a result, List lookups such as Contains
 * or IndexOf treat entries with the same name as equal whatever their amounts.
 */
using System;
using System.Collections.Generic;

namespace AltaLia.EReceipt.Models.BackwardCompatibility
{
    public class OldGetReportModel
    {
        public long ShiftId { get; set; }
        public string PointAddr { get; set; }
        public string OrgName { get; set; }
        public string PointName { get; set; }
        public string Cashier { get; set; }
        public DateTime OrderDate { get; set; }
        /// <summary>
        /// Nullable, unlike ShiftOpenAt and OrderDate, so a report can carry no last receipt time.
        /// </summary>
        public DateTime? LastFiscalReceiptCreateAt { get; set; }
        public DateTime ShiftOpenAt { get; set; }
        public string Tin { get; set; }
        public string Ipn { get; set; }
        public SumReal SumReal { get; set; } 
        public SumReturn SumReturn { get; set; }
        public SumCash SumCash { get; set; }
        public ReportPay Pay { get; set; }
        public uint OrderCount { get; set; }
        public uint OrderExpCount { get; set; }
        public string LastReceiptNumber { get; set; }
        public string ReportTaxNumber { get; set; }
        public decimal InitialBalance { get; set; }
        public decimal ServiceInput { get; set; }
        public decimal ServiceOutput { get; set; }
        /// <summary>
        /// Nullable, while InitialBalance, ServiceInput and ServiceOutput default to zero.
        /// </summary>
        public decimal? FinishBalance { get; set; }
        public long CashRegisterNum { get; set; }
    }

    public class SumReal
    {
        public List<TurnOver> TurnOver { get; set; }
        public List<Tax> Tax { get; set; }
        public decimal TotalSumReal { get; set; }
        public decimal TaxSumReal { get; set; }
        public decimal FeeSumReal { get; set; }
        public decimal RoundSum { get; set; }
        public decimal NoRoundSum { get; set; }
    }

    public class TurnOver : IEquatable<TurnOver>
    {
        public string TurnOverName { get; set; }
        public decimal? TurnOverTotal { get; set; }

        /// <summary>
        /// Returns false for a null argument. Otherwise only the names decide: "Cash" and "CASH"
        /// match, TurnOverTotal is ignored, and two null names count as equal.
        /// </summary>
        public bool Equals(TurnOver other)
        {
            return other != null && string.Equals(TurnOverName, other.TurnOverName, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Tax : IEquatable<Tax>
    {
        public int TaxCode { get; set; }
        public string TaxName { get; set; }
        public decimal? TaxTotal { get; set; }
        public decimal? TaxTotalByReceipts { get; set; }
        public decimal? TaxPrc { get; set; }
        public string Letter { get; set; }
        public bool Sign { get; set; }
        public decimal? TurnOver { get; set; }

        /// <summary>
        /// Only TaxName decides equality, so two entries with the same name but a different
        /// TaxCode, Letter or rate count as equal.
        /// </summary>
        public bool Equals(Tax other)
        {
            return other != null && string.Equals(TaxName, other.TaxName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Return-side counterpart of SumReal; its entry types TurnOverRet and TaxRet do not implement
    /// IEquatable, so List lookups compare them by reference.
    /// </summary>
    public class SumReturn
    {
        public List<TurnOverRet> TurnOverRet { get; set; }
        public List<TaxRet> TaxRet { get; set; }
        public decimal TotalSumRet { get; set; }
        public decimal TaxSumRet { get; set; }
        public decimal FeeSumRet { get; set; }
        public decimal RoundSum { get; set; }
        public decimal NoRoundSum { get; set; }
    }

    public class TurnOverRet
    {
        public string TurnOverNameRet { get; set; }
        public decimal? TurnOverTotalRet { get; set; }
    }

    public class TaxRet
    {
        public int TaxCodeRet { get; set; }
        public string TaxNameRet { get; set; }
        public string TaxLetterRet { get; set; }
        public decimal? TaxTotalRet { get; set; }
        public decimal? TaxTotalRetByChecks { get; set; }
        public decimal? TaxTurnOverRet { get; set; }
        public decimal? TaxPrcRet { get; set; }
        public bool Sign { get; set; }
    }

    public class SumCash
    {
        public decimal Sum { get; set; }
        public decimal Commission { get; set; }
        public uint OrdersCount { get; set; }
    }

    /// <summary>
    /// SumReal here is a nullable decimal, separate from the SumReal class; the Realiz and Return
    /// lists give the per-form breakdown.
    /// </summary>
    public class ReportPay
    {
        public decimal? SumReal { get; set; }
        public List<Realiz> Realiz { get; set; }
        public decimal? SumRet { get; set; }
        public List<Ret> Return { get; set; }
    }

    public class Realiz : IEquatable<Realiz>
    {
        public string CodePayReal { get; set; }
        public string FormPayReal { get; set; }
        public decimal? SumPayReal { get; set; }

        /// <summary>
        /// Matches on FormPayReal alone, ignoring case; CodePayReal and SumPayReal play no part,
        /// and a null argument gives false.
        /// </summary>
        public bool Equals(Realiz other)
        {
            return other != null && string.Equals(FormPayReal, other.FormPayReal, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class Ret : IEquatable<Ret>
    {
        public string CodePayRet { get; set; }
        public string FormPayRet { get; set; }
        public decimal? SumPayRet { get; set; }

        /// <summary>
        /// Matches on FormPayRet alone, ignoring case, in the same way as Realiz.Equals.
        /// </summary>
        public bool Equals(Ret other)
        {
            return other != null && string.Equals(FormPayRet, other.FormPayRet, StringComparison.OrdinalIgnoreCase);
        }
    }
}
