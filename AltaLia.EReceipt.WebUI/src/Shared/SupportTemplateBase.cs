namespace AltaLia.EReceipt.WebUI.Shared
{
    using System.Runtime.CompilerServices;

    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    using AltaLia.Prro.Documents.Models.Receipt;

    /// <summary>
    /// Template view of a receipt for support staff. It holds only parameters and the localizer.
    /// </summary>
    public class SupportTemplateBase : ComponentBase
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
    }
}
