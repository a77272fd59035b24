/*
 * Turns a fiscal receipt into an HTML email and sends it over SMTP using settings fetched per
 * company from StoreSettingsStorage. GenerateMailAsync fills HTML templates read from disk and
 * attaches a JPEG of the receipt. GenerateMailFromImageAsync instead embeds the JPEG inline
 * through an alternate view, and sends it itself when a recipient is present. Both SendEmail
 * overloads start a background SMTP send and then wait a fixed five seconds. The outcome arrives
 * in SendCompletedCallback, which writes it to SentStatus and SentStatusMessage, state that every
 * send on the instance shares.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using AltaLia.EReceipt.DataAccess.Repository;
using AltaLia.EReceipt.Models.Exceptions;
using AltaLia.EReceipt.Services.Interfaces;
using AltaLia.EReceipt.SharedModels;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Receipt;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.Utils;
using AltaLia.Prro.Documents.Models.Receipt;

namespace AltaLia.EReceipt.Services
{
    /// <summary>
    /// Holds only template paths, injected dependencies and the last send outcome, so one instance
    /// can build many mails, but every send on it reports to the same status properties.
    /// </summary>
    public class MessageSenderService : IMessageSenderService
    {
        /// <summary>
        /// Only paths are stored here; each template file is read again on every build, so changes
        /// to a template take effect on the next mail.
        /// </summary>
        private string _rootTemplateFolder;
        private string _headerLineTemplate;
        private string _htmlContentTemplate;
        private string _paymentInfoTemplate;
        private string _productDiscountLineTemplate;
        private string _productLineTemplate;
        private string _shortHtmlContentWithImageTemplate;
        private string _taxesTemplate;
        private string _taxGroupTemplate;
        private string _stylesTemplate;
        /// <summary>
        /// Consulted on every public call with the companyId, so each mail uses the SMTP and layout
        /// settings of that company.
        /// </summary>
        private readonly StoreSettingsStorage _storeSettingsService;
        private readonly ILogger<MessageSenderService> _logger;


        /// <summary>
        /// Null until the first SendCompleted event on this instance, then true or false for
        /// whichever send completed most recently.
        /// </summary>
        public bool? SentStatus { get; set; }
        public string SentStatusMessage { get; set; }

        public MessageSenderService(StoreSettingsStorage storeSettingsService, 
            ILogger<MessageSenderService> logger)
        {
            _storeSettingsService = storeSettingsService;
            _logger = logger;

            // Paths are relative to the application base directory, so the
            // ReceiptTemplate/EmailTemplates folder must be deployed next to the binaries.
            _rootTemplateFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ReceiptTemplate/EmailTemplates");
            _headerLineTemplate = Path.Combine(_rootTemplateFolder, "HeaderLine.html");
            _htmlContentTemplate = Path.Combine(_rootTemplateFolder, "HtmlContent.html");
            _paymentInfoTemplate = Path.Combine(_rootTemplateFolder, "PaymentInfo.html");
            _productDiscountLineTemplate = Path.Combine(_rootTemplateFolder, "ProductDiscountLine.html");
            _productLineTemplate = Path.Combine(_rootTemplateFolder, "ProductLine.html");
            _shortHtmlContentWithImageTemplate = Path.Combine(_rootTemplateFolder, "ShortHtmlContentWithImage.html");
            _taxesTemplate = Path.Combine(_rootTemplateFolder, "Taxes.html");
            _taxGroupTemplate = Path.Combine(_rootTemplateFolder, "TaxGroup.html");
            _stylesTemplate = Path.Combine(_rootTemplateFolder, "Styles.html");
        }

        /// <summary>
        /// Builds a simple HTML mail with the shop name as the sender display name and sends it
        /// from the company's SMTP login address.
        /// </summary>
        public async Task SendEmail(string recipient, string shopName, string subject, string htmlBody, string companyId)
        {
            // MailAddress requires SmtpLogin to be a valid address, so building the sender fails
            // before the credentials check below is reached.
            StoreSettingsModel storeSettings = await _storeSettingsService.Get(companyId);
            MailMessage mailMessage = new MailMessage
            {
                From = new MailAddress(storeSettings.SmtpLogin, shopName, Encoding.UTF8),
                Subject = subject,
                SubjectEncoding = Encoding.UTF8,
                Body = htmlBody,
                IsBodyHtml = true,
                BodyEncoding = Encoding.UTF8
            };
            mailMessage.To.Add(recipient);

            // When login, password or a positive port is missing, nothing is sent and no exception
            // is raised; SentStatus keeps its previous value and the method still waits out the
            // delay.
            if (!string.IsNullOrWhiteSpace(storeSettings.SmtpLogin) && !string.IsNullOrWhiteSpace(storeSettings.SmtpPassword) && storeSettings.SmtpPort > 0)
            {
                var smtpClient = new SmtpClient(storeSettings.SmtpHost)
                {
                    Port = storeSettings.SmtpPort.Value,
                    Credentials = new NetworkCredential(storeSettings.SmtpLogin, storeSettings.SmtpPassword),
                    EnableSsl = true,
                };
                // The handler is attached before SendAsync so that the completion event cannot
                // fire without a listener.
                smtpClient.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);
                // The recipient string is passed as the user state, and SendCompletedCallback
                // reads it back to prefix error messages.
                smtpClient.SendAsync(mailMessage, recipient);
            }
            // SendAsync returns at once, so this fixed five-second wait is the only thing between
            // starting the send and returning; a completion that takes longer sets SentStatus
            // after the caller has resumed.
            await Task.Delay(5000);
        }

        /// <summary>
        /// Sends a message that was built already; To must hold at least one address, because the
        /// first one is used as the user state.
        /// </summary>
        public async Task SendEmail(MailMessage mailMessage, string companyId)
        {
            StoreSettingsModel storeSettings = await _storeSettingsService.Get(companyId);
            // No credential check runs here; SmtpPort.Value throws InvalidOperationException when
            // the port is null, so callers run ValidateEmailAddressCredentials first.
            var smtpClient = new SmtpClient(storeSettings.SmtpHost)
            {
                Port = storeSettings.SmtpPort.Value,
                Credentials = new NetworkCredential(storeSettings.SmtpLogin, storeSettings.SmtpPassword),
                EnableSsl = true,
            };
            smtpClient.SendCompleted += new SendCompletedEventHandler(SendCompletedCallback);

            // With an empty To collection, To[0] throws before any connection is attempted.
            smtpClient.SendAsync(mailMessage, mailMessage.To[0].Address);
            await Task.Delay(5000);
        }

        /// <summary>
        /// Runs on SmtpClient's completion event and turns its three outcomes (cancelled, failed,
        /// succeeded) into the shared status pair.
        /// </summary>
        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            // The cast holds because both SendEmail overloads pass a string as the user state.
            string userState = (string)e.UserState;

            // Cancellation is checked first, so a cancelled send reports "Send canceled." even if
            // an error is also attached.
            if (e.Cancelled)
            {
                SentStatus = false;
                SentStatusMessage = $"[{userState}] Send canceled.";
            }
            else if (e.Error != null)
            {
                SentStatus = false;
                SentStatusMessage = $"[{userState}] {e.Error.Message}";
            }
            else
            {
                // Only the success message leaves out the recipient prefix.
                SentStatusMessage = "Message sent.";
                SentStatus = true;
            }
        }

        /// <summary>
        /// Assembles the full receipt as HTML from the template files, adds a generated JPEG as an
        /// attachment, and returns the message without sending it.
        /// </summary>
        public async Task<MailMessage> GenerateMailAsync(ReceiptExtended extended, PaperWidth paperWidth, string companyId)
        {
            StoreSettingsModel storeSettings = await _storeSettingsService.Get(companyId);
            // Throws ValidateEmailSettingsException before any template is read when host, login
            // or password is blank or the port is negative; a null or zero port passes.
            ValidateEmailAddressCredentials(storeSettings);
            var shortHtmlBodyBuilder = new StringBuilder();
            var htmlHeaderLineTemplate = await File.ReadAllTextAsync(_headerLineTemplate);
            // Splitting on '\n' alone keeps any '\r' from CRLF text; an empty HeaderLines gives
            // one empty header line, and a null one throws.
            var shortHeaderLines = storeSettings.HeaderLines.Split('\n');

            foreach (var shopName in shortHeaderLines)
            {
                // Store header lines are inserted as stored, while point name and address below
                // are HTML-encoded.
                shortHtmlBodyBuilder.AppendLine(htmlHeaderLineTemplate.Replace("{header_line}", shopName));
            }

            // The point name and address always follow the configured header lines, each as its
            // own header line.
            shortHtmlBodyBuilder.AppendLine(htmlHeaderLineTemplate.Replace("{header_line}", WebUtility.HtmlEncode(extended.Receipt.Head.PointName)));
            shortHtmlBodyBuilder.AppendLine(htmlHeaderLineTemplate.Replace("{header_line}", WebUtility.HtmlEncode(extended.Receipt.Head.PointAddress)));

            // Left maps to start and Right to end; Center and any other value fall back to center.
            var headerLinesAlign = storeSettings.HeaderAlign switch
            {
                Align.Left => @"text-align: start;",
                Align.Center => @"text-align: center;",
                Align.Right => @"text-align: end;",
                _ => "text-align: center;"
            };

            var footerLinesAlign = storeSettings.FooterAlign switch
            {
                Align.Left => @"text-align: start;",
                Align.Center => @"text-align: center;",
                Align.Right => @"text-align: end;",
                _ => "text-align: center;"
            };

            // Placeholders in the main template are replaced one at a time; text that is inserted
            // early and contains a later placeholder name is replaced again.
            string htmlContent = await File.ReadAllTextAsync(_htmlContentTemplate);
            htmlContent = htmlContent.Replace("{receipt_num}", WebUtility.HtmlEncode(extended.Receipt.Head.FiscalNumber));
            htmlContent = htmlContent.Replace("{receipt_link}", WebUtility.HtmlEncode(extended.QrLink));
            // Formatted as day-month-year with dashes; the time is filled in near the end as
            // HH:mm:ss.
            htmlContent = htmlContent.Replace("{date}", $"{extended.Receipt.Head.Date:dd-MM-yyyy}");
            htmlContent = htmlContent.Replace("{manager}", WebUtility.HtmlEncode(extended.Receipt.Head.CashierName));
            htmlContent = htmlContent.Replace("{cashier}", WebUtility.HtmlEncode(extended.Receipt.Head.CashierName));
            // A Width80 receipt gets 36 asterisks, and any other width gets 54; the dash separator
            // below follows the same rule.
            htmlContent = htmlContent.Replace("{asterisk_separator}", new string('*', paperWidth == PaperWidth.Width80 ? 36 : 54));
            htmlContent = htmlContent.Replace("{dash_separator}", new string('-', paperWidth == PaperWidth.Width80 ? 36 : 54));
            // The header lines from the loop above go into the main template here, together with
            // their alignment.
            htmlContent = htmlContent.Replace("{header_lines}", shortHtmlBodyBuilder.ToString());
            htmlContent = htmlContent.Replace("{header_lines_align}", headerLinesAlign);

            var htmlBodyBuilder = new StringBuilder();
            // Throws InvalidCastException when the receipt is not a ReceiptBase, since Body, Tax,
            // Total and Pay are read through this type.
            var receipt = (ReceiptBase)extended.Receipt;
            foreach (ReceiptBodyItem receiptBodyItem in receipt.Body)
            {
                // The template is read inside the loop so that each item starts from a fresh copy
                // with all of its placeholders intact.
                var htmlProductLineTemplate = await File.ReadAllTextAsync(_productLineTemplate);

                htmlProductLineTemplate = htmlProductLineTemplate.Replace("{product_name}", WebUtility.HtmlEncode(receiptBodyItem.Name));
                // Interpolated formats follow the current culture; for example a price of 12.5
                // gives 12.50 and an amount of 2 gives 2.000 with that culture's decimal
                // separator.
                htmlProductLineTemplate = htmlProductLineTemplate.Replace("{product_price}", $"{receiptBodyItem.Price:F2}");
                htmlProductLineTemplate = htmlProductLineTemplate.Replace("{product_quantity}", $"{receiptBodyItem.Amount:F3}");
                htmlProductLineTemplate = htmlProductLineTemplate.Replace("{product_full_price}", $"{receiptBodyItem.Cost:F2}");

                // A discount line is added only for a positive DiscountSum; zero or negative
                // removes the placeholder so no raw token is left.
                if (receiptBodyItem.DiscountSum > 0)
                {
                    var htmlProductDiscountLineTemplate = await File.ReadAllTextAsync(_productDiscountLineTemplate);
                    // Discount, tax, total and payment sums go through ToStringInvariant with N2,
                    // while item prices above use interpolation.
                    htmlProductDiscountLineTemplate = htmlProductDiscountLineTemplate.Replace("{product_discount_value}", receiptBodyItem.DiscountSum.ToStringInvariant("N2"));

                    htmlProductLineTemplate = htmlProductLineTemplate.Replace("{product_discount}", htmlProductDiscountLineTemplate);
                }
                else
                {
                    htmlProductLineTemplate = htmlProductLineTemplate.Replace("{product_discount}", string.Empty);
                }

                // Links the item to its tax group row by the same group letters.
                htmlProductLineTemplate = htmlProductLineTemplate.Replace("{group_symbol}", WebUtility.HtmlEncode(receiptBodyItem.Letters));

                htmlBodyBuilder.AppendLine(htmlProductLineTemplate);
            }

            htmlContent = htmlContent.Replace("{receipt_bodies}", htmlBodyBuilder.ToString());

            // A null or empty tax list removes the whole taxes block, not just its rows.
            if (receipt.Tax != null && receipt.Tax.Any())
            {
                var htmlTaxesTemplate = await File.ReadAllTextAsync(_taxesTemplate);
                var htmlTaxGroupBuilder = new StringBuilder();

                foreach (ReceiptTaxItem receiptTaxItem in receipt.Tax)
                {
                    // Read per tax item for the same reason as the product line, while the
                    // surrounding taxes template is read once.
                    var htmlTaxGroupItemTemplate = await File.ReadAllTextAsync(_taxGroupTemplate);

                    htmlTaxGroupItemTemplate = htmlTaxGroupItemTemplate.Replace("{group_symbol}", WebUtility.HtmlEncode(receiptTaxItem.Letter));
                    htmlTaxGroupItemTemplate = htmlTaxGroupItemTemplate.Replace("{group_tax_sum}", receiptTaxItem.Sum.ToStringInvariant("N2"));

                    htmlTaxGroupBuilder.AppendLine(htmlTaxGroupItemTemplate);
                }

                htmlTaxesTemplate = htmlTaxesTemplate.Replace("{tax_groups}", htmlTaxGroupBuilder.ToString());

                htmlContent = htmlContent.Replace("{taxes}", htmlTaxesTemplate);
            }
            else
            {
                htmlContent = htmlContent.Replace("{taxes}", string.Empty);
            }

            // With no Total, the null-conditional yields null, and Replace with a null value
            // deletes the placeholder.
            htmlContent = htmlContent.Replace("{total_sum}", receipt.Total?.TotalSum.ToStringInvariant("N2"));
            htmlContent = htmlContent.Replace("{discount}", receipt.Total?.DiscountSum.ToStringInvariant("N2"));


            // Each payment gets its own row; without payments the placeholder is removed.
            if (receipt.Pay != null && receipt.Pay.Any())
            {
                var htmlPayInfoBuilder = new StringBuilder();
                foreach (ReceiptPayItem receiptPayItem in receipt.Pay)
                {
                    var htmlPaymentInfoTemplate = await File.ReadAllTextAsync(_paymentInfoTemplate);

                    htmlPaymentInfoTemplate = htmlPaymentInfoTemplate.Replace("{payment_type}", WebUtility.HtmlEncode(receiptPayItem.Name));
                    htmlPaymentInfoTemplate = htmlPaymentInfoTemplate.Replace("{payment_sum}", receiptPayItem.Sum.ToStringInvariant("N2"));

                    htmlPayInfoBuilder.AppendLine(htmlPaymentInfoTemplate);
                }

                htmlContent = htmlContent.Replace("{payment_info}", htmlPayInfoBuilder.ToString());
            }
            else
            {
                htmlContent = htmlContent.Replace("{payment_info}", string.Empty);
            }

            // Fiscal number, TIN and the FiscalrroNumber value close the receipt body.
            htmlContent = htmlContent.Replace("{time}", $"{extended.Receipt.Head.Time:HH:mm:ss}");
            htmlContent = htmlContent.Replace("{receipt_tin}", WebUtility.HtmlEncode(receipt.Head.Tin));
            htmlContent = htmlContent.Replace("{FN}", receipt.Head.FiscalrroNumber.ToString());
            // Footer lines are inserted as stored, without HTML encoding, unlike the receipt
            // fields above.
            htmlContent = htmlContent.Replace("{footer_lines}", storeSettings.FooterLines);
            htmlContent = htmlContent.Replace("{footer_lines_align}", footerLinesAlign);

            // The styles template is placed before the content, so the finished body is the style
            // block followed by the filled receipt.
            string htmlBody = new StringBuilder().Append(await File.ReadAllTextAsync(_stylesTemplate)).Append(htmlContent).ToString();
            // The subject joins the fiscal number and the receipt date in the same dd-MM-yyyy
            // format as the body.
            string subject = $"Фіскальний чек: {receipt.Head.FiscalNumber} від {extended.Receipt.Head.Date:dd-MM-yyyy}";

            MailMessage mailMessage = new MailMessage
            {
                From = new MailAddress(storeSettings.SmtpLogin, storeSettings.StoreName ?? receipt.Head.PointName, Encoding.UTF8),
                Subject = subject,
                SubjectEncoding = Encoding.UTF8,
                Body = htmlBody,
                IsBodyHtml = true,
                BodyEncoding = Encoding.UTF8
            };

            // The same image pipeline is used by GenerateMailFromImageAsync; the label string is
            // passed through unchanged.
            var imageFile = new ReceiptJpgBuilder().BuildReceipt(extended, storeSettings, paperWidth, "ЄДРПОУ");
            var textInByte = WkhtmltoxWrapper.CreateImage(paperWidth, imageFile, _logger);

            // The stream is handed to the attachment, so it has to stay open until the message is
            // sent or disposed.
            MemoryStream stream = new MemoryStream(textInByte);
            Attachment attachment = new Attachment(stream, $"{receipt.Head.FiscalNumber}.jpg", "image/jpeg");

            mailMessage.Attachments.Add(attachment);

            // A blank recipient leaves To empty, and SendEmail(MailMessage, string) would then
            // throw, so callers must add an address before sending.
            if (!string.IsNullOrWhiteSpace(extended.RecipientEmailAddress)) mailMessage.To.Add(extended.RecipientEmailAddress);

            return mailMessage;
        }

        /// <summary>
        /// Guards both mail builders; it throws a ValidateEmailSettingsException whose message is
        /// the key string "InvalidEmailStoreSettings".
        /// </summary>
        private void ValidateEmailAddressCredentials(StoreSettingsModel storeSettings)
        {
            // SmtpPort < 0 is false for a null port, so only a negative value fails here.
            if (string.IsNullOrWhiteSpace(storeSettings.SmtpHost) ||
                string.IsNullOrWhiteSpace(storeSettings.SmtpLogin) ||
                string.IsNullOrWhiteSpace(storeSettings.SmtpPassword) ||
                storeSettings.SmtpPort < 0)
            {
                throw new ValidateEmailSettingsException("InvalidEmailStoreSettings");
            }
        }

        /// <summary>
        /// Builds a mail whose visible content is the receipt image plus a link, and sends it right
        /// away when a recipient address is set.
        /// </summary>
        public async Task<MailMessage> GenerateMailFromImageAsync(ReceiptExtended extended, PaperWidth paperWidth, string companyId)
        {
            StoreSettingsModel storeSettings = await _storeSettingsService.Get(companyId);
            ValidateEmailAddressCredentials(storeSettings);
            // The markup is inline rather than read from the template folder, with styles written
            // on the elements themselves.
            string htmlContent = @"
            <div class=""receipt-view__image"" style=""display: flex;justify-content: center;font-family: sans-serif;font-weight: 400;font-size: calc(10px + (12 - 10) * ((100vw - 320px) / (1600 - 320)));line-height: calc(12px + (14 - 12) * ((100vw - 320px) / (1600 - 320)));-webkit-box-pack: center;-ms-flex-pack: center;"">
                <div class=""info-block"">
                    <div class=""info-block__subtitle"" style=""color: #9898A4; margin: 0 0 20px 0;"">
                        Також ви можете переглянути даний чек ({receipt_num}) на офіційному сайті Державної податкової служби України за посиланням натиснувши 
                        <a href=""{receipt_link}"">сюди</a>
                    </div>
                    <div class=""info-block__image receipt-image"" style=""padding: 30px 20px 50px;max-width: 330px;-webkit-box-orient: vertical;-webkit-box-direction: normal;-ms-flex-direction: column;-webkit-box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);position: relative;-webkit-transition: .3s ease-in;-o-transition: .3s ease-in;transition: .3s ease-in;"">
                        <img style=""width: 100%"" src=""cid:{img_src}"" alt=""{receipt_num}"" />
                    </div>
                </div>
            </div>";
            // The same cast as in GenerateMailAsync; another receipt type throws
            // InvalidCastException.
            var receipt = (ReceiptBase)extended.Receipt;

            htmlContent = htmlContent.Replace("{receipt_num}", WebUtility.HtmlEncode(receipt.Head.FiscalNumber));
            htmlContent = htmlContent.Replace("{receipt_link}", WebUtility.HtmlEncode(extended.QrLink));
            
            var imageFile = new ReceiptJpgBuilder().BuildReceipt(extended, storeSettings, paperWidth, "ЄДРПОУ");
            var imageBytes = WkhtmltoxWrapper.CreateImage(paperWidth, imageFile, _logger);

            // Unlike the attachment in GenerateMailAsync, the image is a linked resource, so it
            // shows inside the HTML instead of as a separate file.
            LinkedResource imageLinkedResource = new LinkedResource(new MemoryStream(imageBytes), "image/jpeg");
            // A new GUID per mail becomes the Content-ID that the img tag refers to as cid:, which
            // ties the inline image to its tag.
            imageLinkedResource.ContentId = Guid.NewGuid().ToString();
            htmlContent = htmlContent.Replace("{img_src}", imageLinkedResource.ContentId);


            // The alternate view is made from the content before the style block is added, so it
            // carries the image but not the class styles.
            AlternateView alternateView = AlternateView.CreateAlternateViewFromString(htmlContent, Encoding.UTF8, "text/html");
            alternateView.LinkedResources.Add(imageLinkedResource);

            // The Body gets a style block plus the same content; the inline image is carried only
            // by the alternate view, which holds the linked resource.
            string htmlBody = new StringBuilder().Append(@" <style>
        .receipt-view__image {
            display: -webkit-box;
            display: -ms-flexbox;
            display: flex;
            -webkit-box-pack: center;
            -ms-flex-pack: center;
            justify-content: center;
            font-family: ""Formular"", sans-serif;
            font-weight: 400;
            font-size: calc(10px + (12 - 10) * ((100vw - 320px) / (1600 - 320)));
            line-height: calc(12px + (14 - 12) * ((100vw - 320px) / (1600 - 320)));
            display: -webkit-box;
            display: -ms-flexbox;
            display: flex;
            -webkit-box-pack: center;
            -ms-flex-pack: center;
            justify-content: center;
        }

            .receipt-view__image .info-block__subtitle {
                color: #9898A4;
                margin: 0 0 20px 0;
            }

            .receipt-view__image .info-block__image {
                display: -webkit-box;
                display: -ms-flexbox;
                display: flex;
                -webkit-box-orient: vertical;
                -webkit-box-direction: normal;
                -ms-flex-direction: column;
                flex-direction: column;
                padding: 30px 20px 50px;
            }
            .receipt-view__image .info-block .receipt-image {
                /*background: $bg-grey;*/
                background: -o-linear-gradient(45deg, #d9e0e4, #ebf2f6);
                background: linear-gradient(45deg, #d9e0e4, #ebf2f6);
                -webkit-box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);
                box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);
                position: relative;
                -webkit-transition: .3s ease-in;
                -o-transition: .3s ease-in;
                transition: .3s ease-in;
                max-width: 330px;
            }

            .receipt-view__image .info-block .receipt-image__header,
            .receipt-view__image .info-block .receipt-image__footer {
                display: -webkit-box;
                display: -ms-flexbox;
                display: flex;
                -webkit-box-orient: vertical;
                -webkit-box-direction: normal;
                -ms-flex-direction: column;
                flex-direction: column;
                -webkit-box-align: center;
                -ms-flex-align: center;
                align-items: center;
                font-weight: 700;
                text-transform: uppercase;
            }
            .receipt-view__image .info-block .receipt-image__body p {
                text-align: center;
            }

            .receipt-view__image .info-block .receipt-image__body .info-row {
                display: -webkit-box;
                display: -ms-flexbox;
                display: flex;
                -webkit-box-pack: justify;
                -ms-flex-pack: justify;
                justify-content: space-between;
            }

                .receipt-view__image .info-block .receipt-image__body .info-row span {
                    margin: 0 -40px 0 0;
                }

                .receipt-view__image .info-block .receipt-image__body .info-row p {
                    overflow: hidden;
                    -o-text-overflow: ellipsis;
                    text-overflow: ellipsis;
                    white-space: nowrap;
                    max-width: 50%;
                }
            </style>").Append(htmlContent).ToString();

            string subject = $"Фіскальний чек: {receipt.Head.FiscalNumber} від {extended.Receipt.Head.Date:dd-MM-yyyy}";

            // The sender display name here is always the point name, while GenerateMailAsync
            // prefers the store name when it is set.
            MailMessage mailMessage = new MailMessage
            {
                From = new MailAddress(storeSettings.SmtpLogin, receipt.Head.PointName, Encoding.UTF8),
                Subject = subject,
                SubjectEncoding = Encoding.UTF8,
                IsBodyHtml = true,
                Body = htmlBody,
                Priority = MailPriority.Normal,
                BodyEncoding = Encoding.UTF8
            };

            // The same blank check guards both adding the recipient and sending, so the To[0] read
            // in SendEmail always finds an address.
            if (!string.IsNullOrWhiteSpace(extended.RecipientEmailAddress)) mailMessage.To.Add(extended.RecipientEmailAddress);
            mailMessage.AlternateViews.Add(alternateView);

            // The returned message has already been handed to SmtpClient when an address was set;
            // the caller gets it back after the five-second wait in SendEmail.
            if (!string.IsNullOrWhiteSpace(extended.RecipientEmailAddress)) await SendEmail(mailMessage, companyId);

            // Without a recipient the message is returned unsent and with an empty To list.
            return mailMessage;
        }
    }
}
