/*
 * Per-store settings: receipt header and footer text with their alignment, SMTP login, password,
 * host and port, default tax symbols, the owning company and an auto cash-out switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AltaLia.EReceipt.SharedModels.ModelResources;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.Prro.Core.Models;

namespace AltaLia.EReceipt.SharedModels.StoreSettings
{
    public class StoreSettingsModel
    {
        public Guid Id { get; set; }

        public string StoreName { get; set; }

        public string HeaderLines { get; set; }

        public string FooterLines { get; set; }

        public Align HeaderAlign { get; set; }

        public Align FooterAlign { get; set; }

        [Display(Name = nameof(DisplayNameResource.Email), ResourceType = typeof(DisplayNameResource))]
        [RegularExpression(@"^[\d\w\._\-]+@([\d\w\._\-]+\.)+[\w]+$", ErrorMessageResourceName = nameof(ErrorMessageResource.EnterValidEmail), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public string SmtpLogin { get; set; }

        public string SmtpPassword { get; set; }

        public string SmtpHost { get; set; }

        /// <summary>
        /// A null port, or any port from 0 up to int.MaxValue, passes; a negative port fails with
        /// the email-port message.
        /// </summary>
        [Range(0, int.MaxValue, ErrorMessageResourceName = nameof(ErrorMessageResource.EnterValidEmailPort), ErrorMessageResourceType = typeof(ErrorMessageResource))]
        public int? SmtpPort { get; set; }

        public List<TaxDefinition> DefaultTaxSymbols { get; set; }
        public Guid CompanyId { get; set; }

        public bool IsAutoCashOutEnabled { get; set; }
    }
}
