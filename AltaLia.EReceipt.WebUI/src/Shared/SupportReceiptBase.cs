namespace AltaLia.EReceipt.WebUI.Shared
{
    using System.Collections.Generic;

    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    using AltaLia.Prro.Documents.Models.Receipt;

    /// <summary>
    /// Receipt editor for support staff. Every add and delete changes the Receipt lists in place.
    /// </summary>
    public class SupportReceiptBase : ComponentBase
    {
        /// <summary>Получить/установить чек.</summary>
        [Parameter]
        public ReceiptBase? Receipt { get; set; }

        /// <summary>Получить/установить значение, которое указывает, is refund.</summary>
        [Parameter]
        public bool IsRefund { get; set; }

        /// <summary>Получить/установить значение, указывающее, is uploaded.</summary>
        [Parameter]
        public bool IsUploaded { get; set; }

        /// <summary>Получить/установить значение, которое указывает, is create.</summary>
        [Parameter]
        public bool IsCreate { get; set; }

        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <summary>Получить\установить значение, которое указывает, следует ли удалять подписанные данные.</summary>
        protected bool DeleteSignedData { get; set; }

        /// <summary>Добавить документ.</summary>
        protected void AddBody()
        {
            // Each new item starts with an empty excise list, so AddExcise can append to it
            // without a null check.
            Receipt.Body.Add(new ReceiptBodyItem { ExciseLabels = new List<ReceiptBodyItemExciseLabel>() });
        }

        /// <summary>Удалить тело.</summary>
        /// <param name="body">The body.</param>
        protected void DeleteBody(ReceiptBodyItem body)
        {
            // Remove matches by reference, so only the item instance shown in the row is deleted.
            Receipt.Body.Remove(body);
        }

        /// <summary>Добавить акциз.</summary>
        /// <param name="body">The body.</param>
        protected void AddExcise(ReceiptBodyItem body)
        {
            // Requires ExciseLabels to be non-null. Items added by AddBody always have it.
            body.ExciseLabels.Add(new ReceiptBodyItemExciseLabel());
        }

        /// <summary>Удалить акциз.</summary>
        /// <param name="body">The body.</param>
        /// <param name="ex">The ex.</param>
        protected void DeleteExcise(ReceiptBodyItem body, ReceiptBodyItemExciseLabel ex)
        {
            body.ExciseLabels.Remove(ex);
        }

        /// <summary>Добавить плату.</summary>
        protected void AddPay()
        {
            // Each new payment starts with an empty PayInfo list, so AddPayInfo can append to it.
            Receipt.Pay.Add(new ReceiptPayItem { PayInfo = new List<PaySystemInfo>() });
        }

        /// <summary>Удалить оплату.</summary>
        /// <param name="pay">The pay.</param>
        protected void DeletePay(ReceiptPayItem pay)
        {
            Receipt.Pay.Remove(pay);
        }

        /// <summary>Добавить информацию о платеже.</summary>
        /// <param name="pay">The pay.</param>
        protected void AddPayInfo(ReceiptPayItem pay)
        {
            // Requires PayInfo to be non-null. Payments added by AddPay always have it.
            pay.PayInfo.Add(new PaySystemInfo());
        }

        /// <summary>Удалить информацию о платеже.</summary>
        /// <param name="info">The info.</param>
        /// <param name="pay">The pay.</param>
        protected void DeletePayInfo(PaySystemInfo info, ReceiptPayItem pay)
        {
            pay.PayInfo.Remove(info);
        }

        /// <summary>Добавить налоги.</summary>
        protected void AddTaxes()
        {
            // Receipt.Tax must already exist, because only items are added here, never the list.
            Receipt.Tax.Add(new ReceiptTaxItem());
        }

        /// <summary>Удалить tax.</summary>
        /// <param name="tax">The tax.</param>
        protected void DeleteTax(ReceiptTaxItem tax)
        {
            Receipt.Tax.Remove(tax);
        }
    }
}
