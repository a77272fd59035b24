namespace AltaLia.EReceipt.WebUI.Shared
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    using AltaLia.Prro.Documents.Models.ZReport;

    /// <summary>
    /// Z report editor for support staff. It edits the sales and refund sections in place.
    /// </summary>
    public class SupportZReportBase : ComponentBase
    {
        /// <summary>Получить/установить Z отчет.</summary>
        [Parameter]
        public ZReportContent? ZReport { get; set; }

        /// <summary>Получить/установить значение, которое указывает, is create.</summary>
        [Parameter]
        public bool IsCreate { get; set; }

        /// <summary>Получить/установить значение, указывающее, is uploaded.</summary>
        [Parameter]
        public bool IsUploaded { get; set; }

        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <summary>Добавить возвраты pay form.</summary>
        protected void AddRefundsPayForm()
        {
            // ZReport and its Refunds and Sales sections, with their lists, must be set before any
            // add or delete is used.
            ZReport.Refunds.PayForms.Add(new ZReportPayForm());
        }

        /// <summary>Добавить возвраты tax.</summary>
        protected void AddRefundsTaxes()
        {
            ZReport.Refunds.Taxes.Add(new ZReportTax());
        }

        /// <summary>Добавить продажи pay form.</summary>
        protected void AddSalesPayForm()
        {
            ZReport.Sales.PayForms.Add(new ZReportPayForm());
        }

        /// <summary>Добавить продажи tax.</summary>
        protected void AddSalesTaxes()
        {
            ZReport.Sales.Taxes.Add(new ZReportTax());
        }

        /// <summary>Удалить возвраты pay form.</summary>
        /// <param name="pform">The pform.</param>
        protected void DeleteRefundsPayForm(ZReportPayForm pform)
        {
            // Remove matches by reference, so only the row passed in is deleted.
            ZReport.Refunds.PayForms.Remove(pform);
        }

        /// <summary>Удалить возвраты tax.</summary>
        /// <param name="tax">The tax.</param>
        protected void DeleteRefundsTaxes(ZReportTax tax)
        {
            ZReport.Refunds.Taxes.Remove(tax);
        }

        /// <summary>Удалить продажи pay form.</summary>
        /// <param name="pform">The pform.</param>
        protected void DeleteSalesPayForm(ZReportPayForm pform)
        {
            ZReport.Sales.PayForms.Remove(pform);
        }

        /// <summary>Удалить продажи tax.</summary>
        /// <param name="tax">The tax.</param>
        protected void DeleteSalesTaxes(ZReportTax tax)
        {
            ZReport.Sales.Taxes.Remove(tax);
        }
    }
}
