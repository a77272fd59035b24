/*
 * When IsCreate is set, stamps the passed receipt's head with today's date and the current time
 * during initialization, before the form's first render.
 */
namespace AltaLia.EReceipt.WebUI.Shared
{
    using Microsoft.AspNetCore.Components;
    using AltaLia.Prro.Documents.Models.Receipt;
    using Microsoft.Extensions.Localization;

    public class SupportCashBase : ComponentBase
    {
        /// <summary>Получить/установить чек.</summary>
        [Parameter]
        public ReceiptBase? Receipt { get; set; }

        /// <summary>Получить/установить значение, которое указывает, is create.</summary>
        [Parameter]
        public bool IsCreate { get; set; }

        /// <summary>Получить/установить значение, указывающее, is uploaded.</summary>
        [Parameter]
        public bool IsUploaded { get; set; }

        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync()
        {
            // Receipt must be non-null whenever IsCreate is true, because the null-forgiving
            // operator only silences the compiler. Date gets today at midnight, and Time gets the
            // full current local timestamp.
            if (IsCreate)
            {
                Receipt!.Head.Date = DateTime.Today;
                Receipt.Head.Time = DateTime.Now;
                StateHasChanged();
            }

            return base.OnInitializedAsync();
        }
    }
}
