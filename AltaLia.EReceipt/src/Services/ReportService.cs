/*
 * Builds shift reports for a fiscal register, either as image bytes (ReportBuilder content
 * rendered by WkhtmltoxWrapper) or as fixed-width plain text. Each public method first scopes the
 * shared storage object to a company with SetCompanyId. It then finds a shift by server shift id,
 * by the fiscal number of a receipt in it, or as the register's last shift, and passes it to
 * GenerateReport or GenerateTxtReport. Those load store settings and the shift's receipts, pick
 * the report entry, keep uncancelled sale and refund checks, and render. The text path appends
 * header, sales, refunds and footer to one StringBuilder in that order.
 */
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.SharedModels.Utils;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Core;
using AltaLia.Prro.Core.Interfaces.Db;
using AltaLia.Prro.Core.Utils;
using AltaLia.Prro.Documents.Enums;
using AltaLia.Prro.Documents.Interfaces;
using AltaLia.Prro.Documents.Models.Receipt;
using AltaLia.Prro.Documents.Models.ZReport;
using AltaLia.Prro.Dto.Enums;
using AltaLia.Prro.Dto.Receipt;
using AltaLia.Prro.Dto.Shift;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Services;

public class ReportService
{
	/// <summary>
	/// Holds the company scope as state on this object, so every method calls SetCompanyId before
	/// it queries.
	/// </summary>
	private readonly PrroSqLiteStorage _storage;

	private readonly StoreSettingsStorage _storeSettingsService;

	private readonly ILogger<ReportService> _logger;

	public ReportService(IPrroStorage storage, StoreSettingsStorage storeSettingsService, ILogger<ReportService> logger)
	{
		// The cast to the concrete SQLite storage throws InvalidCastException if a different
		// IPrroStorage implementation is injected.
		_storage = (PrroSqLiteStorage)storage;
		_storeSettingsService = storeSettingsService;
		_logger = logger;
	}

	public async Task<IRegistrarEntry> GetZReportByServerShiftId(int shiftId, long prroFiscalNumber, string companyId)
	{
		_storage.SetCompanyId(companyId);
		// Returns null when the lookup yields no receipts or none of them is a Z report. The
		// null-conditional chain makes both cases null instead of throwing.
		return (await _storage.GetReceiptsByShiftServerId(shiftId.ToString(), prroFiscalNumber))?.FirstOrDefault((ReceiptEntity f) => f.Type == XmlEntityType.ZReport)?.ToRegistrarEntry();
	}

	/// <summary>
	/// Resolves the shift that owns the receipt with this fiscal number. GenerateReport returns an
	/// empty array if no shift is found or it is not yet closed.
	/// </summary>
	public async Task<byte[]> GetZReportJpgByFiscalNumber(string fiscalNumber, PaperWidth paperWidth, string tinName, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetShiftByReceiptFiscalNumber(fiscalNumber);
		return await GenerateReport(shift, paperWidth, tinName, companyId);
	}

	public async Task<byte[]> GetZReportJpgByServerShiftId(int shiftId, long prroFiscalNumber, PaperWidth paperWidth, string tinName, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetShiftByShiftServerId(shiftId, prroFiscalNumber);
		return await GenerateReport(shift, paperWidth, tinName, companyId);
	}

	/// <summary>
	/// Scopes storage to the company, then returns the shift for this server id and register number
	/// as stored.
	/// </summary>
	public async Task<ShiftEntity> GetShiftByShiftServerId(int shiftId, long prroFiscalNumber, string companyId)
	{
		_storage.SetCompanyId(companyId);
		return await _storage.GetShiftByShiftServerId(shiftId, prroFiscalNumber);
	}

	public async Task<string> GetZReportTxtByFiscalNumber(string fiscalNumber, PaperWidth paperWidth, string tinName, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetShiftByReceiptFiscalNumber(fiscalNumber);
		return await GenerateTxtReport(shift, paperWidth, tinName, companyId);
	}

	/// <summary>
	/// Scopes storage to the company, then returns the register's last shift unchanged.
	/// </summary>
	public async Task<ShiftEntity> GetLastShiftForPrro(long registrarFiscalNumber, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetLastShiftForPrro(registrarFiscalNumber);
		return shift;
	}

	public async Task<string> GetZReportTxtByServerShiftId(int shiftId, long prroFiscalNumber, PaperWidth paperWidth, string tinName, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetShiftByShiftServerId(shiftId, prroFiscalNumber);
		return await GenerateTxtReport(shift, paperWidth, tinName, companyId);
	}

	/// <summary>
	/// Always uses the register's last shift. isZReport false skips the closed-shift check, so an
	/// open shift is accepted, and the supplied X report replaces any stored Z report.
	/// </summary>
	public async Task<byte[]> GetXReportJpg(IRegistrarEntry xReport, long registrarFiscalNumber, PaperWidth paperWidth, string tinName, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetLastShiftForPrro(registrarFiscalNumber);
		return await GenerateReport(shift, paperWidth, tinName, companyId, isZReport: false, xReport);
	}

	public async Task<string> GetXReportTxt(IRegistrarEntry xReport, long registrarFiscalNumber, PaperWidth paperWidth, string tinName, string companyId)
	{
		_storage.SetCompanyId(companyId);
		ShiftEntity shift = await _storage.GetLastShiftForPrro(registrarFiscalNumber);
		return await GenerateTxtReport(shift, paperWidth, tinName, companyId, isZReport: false, xReport);
	}

	/// <summary>
	/// Returns an empty byte array, not null, in three cases: a Z report is requested for a missing
	/// or unclosed shift, the receipt list is null, or no report entry is found.
	/// </summary>
	private async Task<byte[]> GenerateReport(ShiftEntity shift, PaperWidth paperWidth, string tinName, string companyId, bool isZReport = true, IRegistrarEntry document = null)
	{
		StoreSettingsModel storeSettings = await _storeSettingsService.Get(companyId);
		if (isZReport && (shift == null || !shift.ClosedAt.HasValue))
		{
			return Array.Empty<byte>();
		}
		List<ReceiptEntity> shiftReceiptEntities = (await _storage.GetReceiptsByShift(shift.Id))?.ToList();
		// A caller-supplied document takes priority. Otherwise the first ZReport-type entry among
		// the shift's receipts is used.
		IRegistrarEntry report = document ?? shiftReceiptEntities?.FirstOrDefault((ReceiptEntity f) => f.Type == XmlEntityType.ZReport)?.ToRegistrarEntry();
		if (report == null || shiftReceiptEntities == null)
		{
			return Array.Empty<byte>();
		}
		// Only sale and return checks that were not cancelled are kept. They feed the per-receipt tax totals and the
		// last-fiscal-check lines, so other entry types must not get in.
		List<ReceiptBase> shiftReceipts = (from f in shiftReceiptEntities
			where (f.Type == XmlEntityType.Receipt || f.Type == XmlEntityType.RefundReceipt) && !f.Canceled
			select (ReceiptBase)f.ToRegistrarEntry()).ToList();
		ReportBuilder reportBuilder = new ReportBuilder();
		// The builder output is rendered to image bytes at the same paper width that shaped the
		// layout.
		string content = reportBuilder.BuildReport(report, shift, shiftReceipts, storeSettings, paperWidth, isZReport, tinName);
		return WkhtmltoxWrapper.CreateImage(paperWidth, content, _logger);
	}

	/// <summary>
	/// Applies the same empty-result rules as GenerateReport but returns string.Empty. The report
	/// must be a ZReportContent, because every section writer casts to it.
	/// </summary>
	public async Task<string> GenerateTxtReport(ShiftEntity shift, PaperWidth paperWidth, string tinName, string companyId, bool isZReport = true, IRegistrarEntry document = null)
	{
		StoreSettingsModel storeSettings = await _storeSettingsService.Get(companyId);
		if (isZReport && (shift == null || !shift.ClosedAt.HasValue))
		{
			return string.Empty;
		}
		List<ReceiptEntity> shiftReceiptEntities = (await _storage.GetReceiptsByShift(shift.Id))?.ToList();
		IRegistrarEntry report = document ?? shiftReceiptEntities?.FirstOrDefault((ReceiptEntity f) => f.Type == XmlEntityType.ZReport)?.ToRegistrarEntry();
		if (report == null || shiftReceiptEntities == null)
		{
			return string.Empty;
		}
		List<ReceiptBase> shiftReceipts = (from f in shiftReceiptEntities
			where (f.Type == XmlEntityType.Receipt || f.Type == XmlEntityType.RefundReceipt) && !f.Canceled
			select (ReceiptBase)f.ToRegistrarEntry()).ToList();
		StringBuilder res = new StringBuilder();
		// The text layout is a fixed number of characters per line: 80 for PaperWidth.Width80 and 53
		// for every other width. Every column offset below is derived from this value.
		int width = ((paperWidth != PaperWidth.Width80) ? 53 : 80);
		// Replaces missing Sales, Refunds and Taxes with empty objects so the section writers can
		// loop over Taxes safely. This changes the report object itself, including a
		// caller-supplied X report. As a result, the Sales and Refunds null returns in the writers
		// are not reached for a ZReportContent.
		ZReportContent registryEntry = report as ZReportContent;
		if (registryEntry != null)
		{
			if (registryEntry.Sales == null)
			{
				registryEntry.Sales = new ZReportPay();
			}
			if (registryEntry.Sales.Taxes == null)
			{
				registryEntry.Sales.Taxes = new List<ZReportTax>();
			}
			if (registryEntry.Refunds == null)
			{
				registryEntry.Refunds = new ZReportPay();
			}
			if (registryEntry.Refunds.Taxes == null)
			{
				registryEntry.Refunds.Taxes = new List<ZReportTax>();
			}
		}
		// The last receipt in the order storage returned becomes the "last fiscal check". It is
		// null when the shift has no kept sale or refund checks, and the header then prints НЕМАЄ
		// ІНФОРМАЦІЇ.
		GetTxtReportHeader(report, storeSettings, shift, shiftReceipts.LastOrDefault(), width, res, isZReport);
		GetTxtReportSales(report, shiftReceipts, storeSettings, width, res);
		GetTxtReportRefund(report, shiftReceipts, storeSettings, width, res);
		GetTxtReportFooter(report, shift, isZReport, storeSettings, width, res, tinName);
		return res.ToString();
	}

	private void GetTxtReportHeader(IRegistrarEntry registryEntry, StoreSettingsModel storeSettings, ShiftEntity shift, IRegistrarEntry lastShiftReceipt, int width, StringBuilder res, bool isZReport = true)
	{
		// width / 2 copies of "- " make the separator: 40 copies give exactly 80 characters, while
		// 26 copies give 52 characters, which AlignCenter places within 53.
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		// Throws InvalidCastException if the entry is not a ZReportContent.
		ZReportContent zReportContent = (ZReportContent)registryEntry;
		string reportLetter = ((isZReport) ? "Z" : "X");
		string offline = (zReportContent.Head.Offline ? "ОФЛАЙН" : "ОНЛАЙН");
		foreach (string item in registryEntry.Head.OrganizationName.SplitByLines(width))
		{
			res.AppendLine(item.AlignCenter(width));
		}
		foreach (string line in registryEntry.Head.PointName.SplitByLines(width))
		{
			res.AppendLine(line.AlignCenter(width));
		}
		foreach (string line in registryEntry.Head.PointAddress.SplitByLines(width))
		{
			res.AppendLine(line.AlignCenter(width));
		}
		foreach (string line in ("Касир: " + registryEntry.Head.CashierName).SplitByLines(width))
		{
			res.AppendLine(line.AlignCenter(width));
		}
		// Store header text is split on '\n'. Each piece is wrapped to the width and aligned with
		// the store's HeaderAlign.
		string[] headerLines = storeSettings.HeaderLines.Split('\n');
		for (int j = 0; j < headerLines.Length; j++)
		{
			foreach (string line in headerLines[j].SplitByLines(width))
			{
				res.AppendLine(line.AlignLine(width, storeSettings.HeaderAlign));
			}
		}
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		res.AppendLine((reportLetter + "-ЗВІТ № " + zReportContent.Head.FiscalNumber + " " + offline).AlignCenter(width));
		res.AppendLine(string.Format("ЗА {0:dd-MM-yyyy}", zReportContent.Head.Date).AlignCenter(width));
		// The doubled braces survive the first Format as a literal alignment slot. width - 15 is
		// the length of the label "ЗАПИС ЗРОБЛЕНО ", so the value is right-aligned to the edge: at
		// width 80 the slot becomes {0, 65}, and 15 + 65 = 80.
		res.AppendFormat(string.Format("ЗАПИС ЗРОБЛЕНО {{0, {0}}}\n", width - 15), $"{zReportContent.Head.Date:dd-MM-yyyy} {zReportContent.Head.Time:HH:mm:ss}");
		// The label "ОСТАНІЙ ФІСКАЛЬН. ЧЕК " is 22 characters, hence width - 22. The date and time
		// come from the last kept receipt's head.
		res.AppendFormat(string.Format("ОСТАНІЙ ФІСКАЛЬН. ЧЕК {{0, {0}}}\n", width - 22), (lastShiftReceipt != null) ? $"{lastShiftReceipt.Head.Date:dd-MM-yyyy} {lastShiftReceipt.Head.Time:HH:mm:ss}" : "НЕМАЄ ІНФОРМАЦІЇ");
		res.AppendFormat(string.Format("НОМЕР ОСТАНЬОГО ФІСКАЛЬН. ЧЕКА {{0, {0}}}\n", width - 30), (lastShiftReceipt == null) ? "НЕМАЄ ІНФОРМАЦІЇ" : (lastShiftReceipt.Head.FiscalNumber ?? ""));
		res.AppendFormat(string.Format("ЗМІНА ВІДКРИТА {{0, {0}}}\n", width - 15), shift.OpenedAt.ToString("dd-MM-yyyy HH:mm:ss"));
	}

	private void GetTxtReportSales(IRegistrarEntry registryEntry, List<ReceiptBase> shiftReceipts, StoreSettingsModel storeSettings, int width, StringBuilder res)
	{
		ZReportContent zReportContent = (ZReportContent)registryEntry;
		if (zReportContent.Sales == null)
		{
			return;
		}
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		res.AppendLine("РЕАЛІЗАЦІЯ".AlignCenter(width));
		foreach (ZReportTax tax in zReportContent.Sales.Taxes)
		{
			// The tax name is left-aligned in the first width / 2 columns, and the letter and
			// percent fill the rest. At width 53 that gives 26 and 27 columns.
			res.AppendFormat($"{{0, -{width / 2}}}{{1, -{width - width / 2}}}\n", tax.Name, $"*{tax.Letter} {tax.Percent:N2}%");
			res.AppendFormat(string.Format("ОБОРОТ ПО ПОДАТКУ {{0, {0}:N2}}\n", width - 18), tax.SourceSum);
			res.AppendFormat(string.Format("СУМА ПОДАТКУ ВІД ОБОР {{0, {0}:N2}}\n", width - 22), tax.Sum);
			// Recomputes tax from individual receipts: only heads with subtype CheckGoods count,
			// summing their tax items whose letter matches this tax. Each head must be a
			// ReceiptHead or the cast throws.
			res.AppendFormat(string.Format("СУМА ПОДАТКУ ПО ЧЕКАХ {{0, {0}:N2}}\n", width - 22), shiftReceipts.Where((ReceiptBase w) => ((ReceiptHead)w.Head).DocumentSubType == CheckDocumentSubType.CheckGoods).SelectMany((ReceiptBase s) => s.Tax).Where((ReceiptTaxItem w) => w.Letter == tax.Letter)
				.Sum((ReceiptTaxItem s) => s.Sum));
		}
		// This line is printed whenever GetSumWithoutTaxVat returns a value, even zero. The refund
		// section instead prints it only when the amount is nonzero.
		decimal? sumWithoutTaxVat = zReportContent.Sales?.GetSumWithoutTaxVat();
		if (sumWithoutTaxVat.HasValue)
		{
			res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 4)).AlignCenter(width));
			res.AppendFormat(string.Format("СУМА БЕЗ ПДВ {{0, {0}:N2}}\n", width - 13), sumWithoutTaxVat);
		}
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 4)).AlignCenter(width));
		res.AppendFormat(string.Format("ЗАГАЛЬНИЙ ОБОРОТ {{0, {0}:N2}}\n", width - 17), zReportContent.Sales.Sum);
		res.AppendFormat(string.Format("ЗАОКРУГЛЕННЯ {{0, {0}:N2}}\n", width - 13), zReportContent.Sales.RoundSum);
		res.AppendFormat(string.Format("ОБОРОТ БЕЗ ЗАОКРУГЛЕННЯ {{0, {0}:N2}}\n", width - 24), zReportContent.Sales.NoRoundSum);
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 4)).AlignCenter(width));
		res.AppendLine("ОДЕРЖАНО ВІД КЛІЄНТІВ ЗА ФОРМАМИ ОПЛАТИ".AlignCenter(width));
		res.AppendFormat(string.Format("ГОТІВКА {{0, {0}:N2}}\n", width - 8), zReportContent.Sales.GetTotalCash());
		// Pay forms whose Code is zero are skipped here. Cash already has its own line above.
		foreach (ZReportPayForm pay in zReportContent.Sales?.PayForms?.Where((ZReportPayForm x) => x.Code != decimal.Zero) ?? new List<ZReportPayForm>())
		{
			string paymentName = PaymentUtils.GetPaymentName(pay);
			// width - name length - 1 right-aligns the amount after the name and one space. For a
			// 7-character name at width 53 the slot is {1, 45}. The amount is passed as a string
			// already formatted with the invariant culture, so the :N2 in the slot has no effect
			// on it.
			res.AppendFormat($"{{0}} {{1, {width - paymentName.Length - 1}:N2}}\n", paymentName, pay.Sum.ToStringInvariant("N2"));
		}
		res.AppendLine("ЗАГАЛЬНИЙ ПІДСУМОК РОЗРАХ. ОПЕРАЦІЙ".AlignCenter(width));
		// This total is the sum of the tax amounts, not Sales.Sum, and it is right-aligned to the
		// full width.
		res.AppendLine(string.Format("{0:N2}", zReportContent.Sales.Taxes?.Sum((ZReportTax s) => s.Sum)).AlignRight(width));
		res.AppendFormat(string.Format("КІЛЬКІСТЬ ЧЕКІВ {{0, {0}}}\n", width - 16), zReportContent.Sales.OrdersCount);
	}

	private void GetTxtReportRefund(IRegistrarEntry registryEntry, List<ReceiptBase> shiftReceipts, StoreSettingsModel storeSettings, int width, StringBuilder res)
	{
		ZReportContent zReportContent = (ZReportContent)registryEntry;
		if (zReportContent.Refunds == null)
		{
			return;
		}
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		res.AppendLine("ПОВЕРНЕННЯ".AlignCenter(width));
		foreach (ZReportTax tax in zReportContent.Refunds.Taxes)
		{
			res.AppendFormat($"{{0, -{width / 2}}}{{1, -{width - width / 2}}}\n", tax.Name, $"*{tax.Letter} {tax.Percent:N2}%");
			res.AppendFormat(string.Format("ОБОРОТ ПО ПОДАТКУ {{0, {0}:N2}}\n", width - 18), tax.SourceSum);
			res.AppendFormat(string.Format("СУМА ПОДАТКУ ВІД ОБОР {{0, {0}:N2}}\n", width - 22), tax.Sum);
			// Same recomputation as for sales, but over receipts with subtype ReturnGoods.
			res.AppendFormat(string.Format("СУМА ПОДАТКУ ПО ЧЕКАМ {{0, {0}:N2}}\n", width - 22), shiftReceipts.Where((ReceiptBase w) => ((ReceiptHead)w.Head).DocumentSubType == CheckDocumentSubType.ReturnGoods).SelectMany((ReceiptBase s) => s.Tax).Where((ReceiptTaxItem w) => w.Letter == tax.Letter)
				.Sum((ReceiptTaxItem s) => s.Sum));
		}
		// Refunds is non-null here, so the sum is a plain decimal, and its line is skipped when it
		// equals zero.
		decimal sumWithoutTaxVat = zReportContent.Refunds.GetSumWithoutTaxVat();
		if (sumWithoutTaxVat != decimal.Zero)
		{
			res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 4)).AlignCenter(width));
			res.AppendFormat(string.Format("СУМА БЕЗ ПДВ {{0, {0}:N2}}\n", width - 13), sumWithoutTaxVat);
		}
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 4)).AlignCenter(width));
		res.AppendFormat(string.Format("ЗАГАЛЬНИЙ ОБОРОТ {{0, {0}:N2}}\n", width - 17), zReportContent.Refunds.Sum);
		res.AppendFormat(string.Format("ЗАОКРУГЛЕННЯ {{0, {0}:N2}}\n", width - 13), zReportContent.Refunds.RoundSum);
		res.AppendFormat(string.Format("ОБОРОТ БЕЗ ЗАОКРУГЛЕННЯ {{0, {0}:N2}}\n", width - 24), zReportContent.Refunds.NoRoundSum);
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 4)).AlignCenter(width));
		res.AppendLine("ВИДАНО КЛІЄНТАМ ЗА ФОРМАМИ ОПЛАТИ".AlignCenter(width));
		res.AppendFormat(string.Format("ГОТІВКА {{0, {0}:N2}}\n", width - 8), zReportContent.Refunds.GetTotalCash());
		foreach (ZReportPayForm pay in zReportContent.Refunds.PayForms?.Where((ZReportPayForm x) => x.Code != decimal.Zero) ?? new List<ZReportPayForm>())
		{
			string paymentName = PaymentUtils.GetPaymentName(pay);
			res.AppendFormat($"{{0}} {{1, {width - paymentName.Length - 1}:N2}}\n", paymentName, pay.Sum.ToStringInvariant("N2"));
		}
		res.AppendLine("ЗАГАЛЬНИЙ ПІДСУМОК РОЗРАХ. ОПЕРАЦІЙ".AlignCenter(width));
		res.AppendLine(string.Format("{0:N2}", zReportContent.Refunds.Taxes?.Sum((ZReportTax s) => s.Sum)).AlignRight(width));
		res.AppendFormat(string.Format("КІЛЬКІСТЬ ЧЕКІВ {{0, {0}}}\n", width - 16), zReportContent.Refunds.OrdersCount);
	}

	private void GetTxtReportFooter(IRegistrarEntry registryEntry, ShiftEntity shift, bool isZReport, StoreSettingsModel storeSettings, int width, StringBuilder res, string tinName)
	{
		ZReportContent zReportContent = (ZReportContent)registryEntry;
		// A missing Sales or Refunds section counts as zero cash.
		decimal salesCash = zReportContent.Sales?.GetTotalCash() ?? decimal.Zero;
		decimal refundsCash = zReportContent.Refunds?.GetTotalCash() ?? decimal.Zero;
		// The closing balance comes from the shift's own calculation against this report. It is
		// not derived from the lines printed below.
		decimal shiftTotalCash = shift.GetShiftTotalCash(zReportContent);
		// The refund pay forms are appended to the copied sales list, and Distinct with
		// PayFormEqualityComparer keeps one row for each form found on either side. The ToList
		// copies keep the report entity's own lists unchanged.
		List<ZReportPayForm> payForms = zReportContent.Sales?.PayForms?.ToList() ?? new List<ZReportPayForm>();
		List<ZReportPayForm> refundPayForms = zReportContent.Refunds?.PayForms?.ToList() ?? new List<ZReportPayForm>();
		payForms.AddRange(refundPayForms);
		payForms = payForms.Distinct(new PayFormEqualityComparer()).ToList();
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		res.AppendLine("ГОТІВКОВІ КОШТИ В КАСІ".AlignCenter(width));
		res.AppendFormat(string.Format("ПОЧАТКОВИЙ ЗАЛИШОК {{0, {0}:N2}}\n", width - 19), shift.InitialBalance);
		res.AppendFormat(string.Format("ПРОДАЖ {{0, {0}:N2}}\n", width - 7), salesCash);
		res.AppendFormat(string.Format("ПОВЕРНЕННЯ {{0, {0}:N2}}\n", width - 11), refundsCash);
		res.AppendFormat(string.Format("СЛУЖБОВЕ ВНЕСЕННЯ {{0, {0}:N2}}\n", width - 18), zReportContent.Body?.ServiceInput ?? decimal.Zero);
		res.AppendFormat(string.Format("СЛУЖБОВЕ ВИЛУЧЕННЯ {{0, {0}:N2}}\n", width - 19), zReportContent.Body?.ServiceOutput ?? decimal.Zero);
		res.AppendFormat(string.Format("КІНЦЕВИЙ ЗАЛИШОК {{0, {0}:N2}}\n", width - 17), shiftTotalCash);
		res.AppendLine("ВИРУЧКА".AlignCenter(width));
		// Net cash revenue is sales cash minus refund cash: 1500.00 sold and 200.00 refunded
		// prints 1300.00.
		res.AppendFormat(string.Format("ГОТІВКА {{0, {0}:N2}}\n", width - 8), salesCash - refundsCash);
		foreach (ZReportPayForm payForm in payForms.Where((ZReportPayForm x) => x.Code != decimal.Zero))
		{
			// For each distinct non-zero-code form, matching entries are summed by Code and Name
			// on both sides and netted. For example, card sales of 900.00 and card refunds of
			// 100.00 print 800.00.
			decimal salesSum = zReportContent.Sales?.PayForms?.Where((ZReportPayForm x) => x.Code == payForm.Code && x.Name.Equals(payForm.Name)).Sum((ZReportPayForm x) => x.Sum) ?? 0m;
			decimal refundsSum = zReportContent.Refunds?.PayForms?.Where((ZReportPayForm x) => x.Code == payForm.Code && x.Name.Equals(payForm.Name)).Sum((ZReportPayForm x) => x.Sum) ?? 0m;
			string paymentName = PaymentUtils.GetPaymentName(payForm);
			res.AppendFormat($"{{0}} {{1, {width - paymentName.Length - 1}:N2}}\n", paymentName, (salesSum - refundsSum).ToStringInvariant("N2"));
		}
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		res.AppendLine($" ФН ПРРО {registryEntry.Head.FiscalrroNumber}".AlignLeft(width));
		res.AppendLine((" " + tinName + " " + registryEntry.Head.Tin).AlignLeft(width));
		res.AppendLine((" ПН " + registryEntry.Head.Ipn).AlignLeft(width));
		res.AppendLine(string.Concat(Enumerable.Repeat("- ", width / 2)).AlignCenter(width));
		// A null FooterLines produces no footer lines. Each piece is wrapped and aligned with
		// FooterAlign.
		string[] footerLines = storeSettings.FooterLines?.Split('\n') ?? Array.Empty<string>();
		for (int i = 0; i < footerLines.Length; i++)
		{
			foreach (string item in footerLines[i].SplitByLines(width))
			{
				res.AppendLine(item.AlignLine(width, storeSettings.FooterAlign));
			}
		}
		res.AppendLine("HiPOS".AlignRight(width));
		// TestMode true overrides the label. Otherwise a Z report is marked fiscal and an X report
		// non-fiscal; a null TestMode counts as not test.
		string fiscalMark = ((registryEntry.Head.TestMode == true) ? "ТЕСТОВИЙ ЧЕК" : (isZReport ? "ФІСКАЛЬНИЙ ЧЕК" : "НЕФІСКАЛЬНИЙ ЧЕК"));
		res.AppendLine(fiscalMark.AlignCenter(width));
	}

	/// <summary>
	/// Scopes storage to the company, then returns the shift's last receipt for the given register
	/// number.
	/// </summary>
	public async Task<ReceiptEntity> GetLastReceiptByShiftId(Guid id, long prroFiscalNumber, string companyId)
	{
		_storage.SetCompanyId(companyId);
		return await _storage.GetLastReceiptByShiftId(id, prroFiscalNumber);
	}
}
