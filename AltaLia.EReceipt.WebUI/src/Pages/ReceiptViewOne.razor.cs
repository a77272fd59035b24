/*
 * Renders one receipt page by hand with a RenderTreeBuilder rather than Razor markup. It shows a
 * loader until the base class fills Receipt, then two panels. The left panel holds fiscal number,
 * total, date and time, paper-width and file-format selectors, and download and send buttons. The
 * right panel draws a text-style copy of the fiscal receipt with header, items, taxes, totals,
 * payments, footer and QR code. Display state lives in the base class (ZoomReceipt, IsFileLoading,
 * IsFileLoadEnable, SelectedFileFormat, PaperWidth, IsNeedToSendMessage, StoreSettings,
 * QRCodeImage). The small handlers at the end flip those flags, and each EventCallback created
 * with this as receiver makes Blazor re-render the component after the handler runs.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.ReceiptResponse;
using AltaLia.EReceipt.SharedModels.StoreSettings;
using AltaLia.EReceipt.SharedModels.Utils;
using AltaLia.EReceipt.WebUI.Shared;
using AltaLia.EReceipt.WebUI.Shared.Popups;
using AltaLia.Prro.Documents.Models.Receipt;

using QRCoder;

namespace AltaLia.EReceipt.WebUI.Pages
{
    /// <summary>
    /// Only an authorized user can open the page; the segment after /receiptViewOne/ arrives as the
    /// getreceipt route value.
    /// </summary>
    [Authorize]
    [Route("/receiptViewOne/{getreceipt}")]
    public class ReceiptViewOne : ReceiptViewOneBase
    {
        /// <summary>
        /// Each sequence number is a fixed literal tied to its source position, and the renderer
        /// diffs frames by these numbers between renders. When editing, give new frames fresh
        /// numbers and keep existing ones stable instead of renumbering from a counter. A number
        /// reused inside a loop is expected, since each pass of a loop is the same source position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Receipt stays null until loaded, so only the Loader component is emitted and the
            // method returns early. Every access further down can therefore assume Receipt is set.
            if (Receipt == null)
            {
                builder.OpenComponent<Loader>(0);
                builder.CloseComponent();
                return;
            }

            // Once Receipt is set, Receipt.Receipt and its Head are dereferenced without null
            // checks, so both must be present for the page to render.
            var head = Receipt.Receipt.Head;

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "main-container");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "main-title__container");
            builder.OpenElement(5, "h3");
            builder.AddContent(6, Localizer["receipt"].Value);
            builder.AddContent(7, " - ");
            builder.AddContent(8, head.FiscalNumber);
            builder.CloseElement();
            // These markup strings only carry the whitespace between elements so the DOM spacing
            // matches the original layout; they carry no content.
            builder.AddMarkupContent(9, "\r\n\r\n            ");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "back-link-block");
            builder.OpenElement(12, "div");
            // The back link leaves this page through OpenFetchData, which does a client-side
            // navigation to /fetchdata.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFetchData));
            builder.AddMarkupContent(14, "<i class=\"icons-arrow_left\"></i>\r\n                    ");
            builder.OpenElement(15, "span");
            builder.AddContent(16, Localizer["back"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n        ");

            builder.OpenElement(18, "div");
            // The zoomed-receipt class is added to the outer block and to the image panel while
            // ZoomReceipt is true; an empty string leaves only the base classes.
            builder.AddAttribute(19, "class", "receipt-view receipt-block " + (ZoomReceipt ? "zoomed-receipt" : ""));
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "receipt-view__info ");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "info-block show-receipt");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "info-block__subtitle");
            builder.OpenElement(26, "span");
            builder.AddContent(27, Localizer["show_receipt"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n\r\n                        ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "zoom-in");
            // This magnifier in the info panel turns zoom on through OpenZoomReceipt. The one
            // under the receipt image does the same through ZoomIn.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenZoomReceipt));
            builder.AddMarkupContent(32, "<i class=\"icons-search\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "info-block");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "info-block__subtitle");
            builder.AddContent(38, Localizer["fiscal_number"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n                    ");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "info-block__text");
            builder.AddContent(42, head.FiscalNumber);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                ");

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "info-block");
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "info-block__subtitle");
            builder.AddContent(48, Localizer["total_sum"].Value);
            builder.AddContent(49, ",");
            builder.AddContent(50, Localizer["UAH"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n                    ");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "info-block__text");
            // A Z report always shows 0 here. Otherwise the total comes from Total.TotalSum, and a
            // missing Total falls back to 0; for example, a sale with TotalSum 125.5 gives 125.5.
            decimal totalSum = head.IsZReport ? 0m : Receipt.Receipt?.Total?.TotalSum ?? 0m;
            // F2 always prints two decimals in the current culture, so 125.5 becomes "125.50" (or
            // "125,50" under a comma-decimal culture).
            builder.AddContent(54, string.Format("{0:F2}", totalSum));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n                ");

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "info-block");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "info-block__subtitle");
            builder.AddContent(60, Localizer["date"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n                    ");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "info-block__text");
            builder.AddMarkupContent(64, "<i class=\"icons-calendar mr-3\"></i>");
            // Date and time are formatted explicitly here, e.g. 05-03-2024 and 14:07:09, while the
            // receipt image below uses the culture's short date and time patterns.
            builder.AddContent(65, $"{head.Date:dd-MM-yyyy}");
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n                    ");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "info-block__text");
            builder.AddMarkupContent(69, "<i class=\"icons-clock mr-3\"></i>");
            builder.AddContent(70, $"{head.Time:HH:mm:ss}");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                ");

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "info-block");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "select-file");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "select-file__title");
            builder.AddContent(78, Localizer["select_paper_width"].Value);
            builder.AddMarkupContent(79, ":\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(80, "\r\n                        ");
            builder.OpenElement(81, "form");
            builder.AddAttribute(82, "class", "user-select-form");
            builder.AddMarkupContent(83, "<i class=\"oi oi-resize-width\"></i>\r\n                            ");
            builder.OpenElement(84, "select");
            builder.AddAttribute(85, "class", "form-control select-item mr-2");
            // A change of paper width goes to OnPaperWidthChange in the base class with the chosen
            // option's value in ChangeEventArgs.
            builder.AddAttribute(86, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaperWidthChange));
            // One option is rendered per PaperWidth enum member, in the enum's declared order.
            foreach (var width in Enum.GetValues(typeof(PaperWidth)).OfType<PaperWidth>().ToArray())
            {
                // The option matching the current PaperWidth gets a valueless selected attribute,
                // so the browser shows the current choice after each re-render.
                if (PaperWidth == width)
                {
                    builder.OpenElement(87, "option");
                    builder.AddAttribute(88, "value", width);
                    builder.AddAttribute(89, "selected");
                    // The localizer key is the enum member's name, so each member needs a resource
                    // entry of exactly that name to show translated text.
                    builder.AddContent(90, Localizer[Enum.GetName(typeof(PaperWidth), width)].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(91, "option");
                    builder.AddAttribute(92, "value", width);
                    builder.AddContent(93, Localizer[Enum.GetName(typeof(PaperWidth), width)].Value);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(94, "\r\n                    ");

            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "select-file");
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "select-file__title");
            // The title has three states, checked in this order: generating while IsFileLoading,
            // finished when IsFileLoadEnable, otherwise the prompt to pick a format. Loading wins
            // if both flags are set.
            if (IsFileLoading)
            {
                builder.OpenElement(99, "span");
                builder.AddContent(100, Localizer["genering_file"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(101, "\r\n                                ");
                builder.AddMarkupContent(102, "<div class=\"icon-container__generating\"><i class=\"icons-spinner\"></i></div>");
            }
            else if (IsFileLoadEnable)
            {
                builder.OpenElement(103, "span");
                builder.AddAttribute(104, "class", "title__generated");
                builder.AddContent(105, Localizer["generating_file_complete"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(106, "\r\n                                ");
                builder.AddMarkupContent(107, "<div class=\"icon-container__generated\"><i class=\"icons-success\"></i></div>");
            }
            else
            {
                builder.OpenElement(108, "span");
                builder.AddContent(109, Localizer["select_file_format"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(110, "\r\n                        ");
            builder.OpenElement(111, "form");
            builder.AddAttribute(112, "class", "user-select-form");
            // The icon is picked by substring, so any format containing "txt" shows the text icon
            // and any containing "jpg" the image icon; everything else gets the generic file icon.
            // SelectedFileFormat must be non-null here, because Contains and Equals are called on
            // it.
            if (SelectedFileFormat.Contains("txt"))
            {
                builder.AddMarkupContent(113, "<i class=\"oi oi-text\"></i>");
            }
            else if (SelectedFileFormat.Contains("jpg"))
            {
                builder.AddMarkupContent(114, "<i class=\"oi oi-image\"></i>");
            }
            else
            {
                builder.AddMarkupContent(115, "<i class=\"oi oi-file\"></i>");
            }
            builder.OpenElement(116, "select");
            builder.AddAttribute(117, "class", "form-control select-item mr-2");
            builder.AddAttribute(118, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFileFormatChange));
            // The placeholder option with value select_file_format is always emitted first and
            // always carries the selected attribute. OnFileFormatChange therefore has to cope with
            // receiving that value.
            builder.OpenElement(119, "option");
            builder.AddAttribute(120, "value", "select_file_format");
            builder.AddAttribute(121, "selected");
            builder.AddContent(122, "...");
            builder.CloseElement();
            // FileFormatCollection supplies the choices; unlike the icon test above, marking the
            // current choice needs an exact string match.
            foreach (var format in FileFormatCollection)
            {
                if (SelectedFileFormat.Equals(format))
                {
                    builder.OpenElement(123, "option");
                    builder.AddAttribute(124, "value", format);
                    builder.AddAttribute(125, "selected");
                    builder.AddContent(126, format);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(127, "option");
                    builder.AddAttribute(128, "value", format);
                    builder.AddContent(129, format);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(130, "\r\n                ");

            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "info-block action-btn");
            builder.OpenElement(133, "div");
            // IsFileLoadEnable only switches the class between primary and inactive. The click
            // handler DownloadFileAsync is attached in both states.
            builder.AddAttribute(134, "class", "info-block__button " + (IsFileLoadEnable ? "primary" : "inactive"));
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadFileAsync));
            builder.AddContent(136, Localizer["download"].Value);
            builder.AddMarkupContent(137, "\r\n                        <i class=\"icons-arrow_down ml-4\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(138, "\r\n                ");

            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "info-block action-btn");
            builder.OpenElement(141, "div");
            // While the send popup is open (IsNeedToSendMessage), the send button is styled
            // inactive; clicking it again only sets the flag that is already true.
            builder.AddAttribute(142, "class", "info-block__button " + (IsNeedToSendMessage ? "inactive" : "secondary"));
            builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNeedToSendMessage));
            builder.AddContent(144, Localizer["send"].Value);
            builder.AddMarkupContent(145, "\r\n                        <i class=\"oi oi-envelope-closed ml-4\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // This markup closes the info panel's spacing and adds the vertical separator between
            // the info panel and the receipt image.
            builder.AddMarkupContent(146, "\r\n            <div class=\"receipt-view__separator\"></div>\r\n            ");

            builder.OpenElement(147, "div");
            // The image panel also takes the zoomed-receipt class, so zoom affects both the outer
            // block and the receipt image.
            builder.AddAttribute(148, "class", "receipt-view__image " + (ZoomReceipt ? "zoomed-receipt" : ""));
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "info-block");
            builder.OpenElement(151, "div");
            builder.AddAttribute(152, "class", "info-block__subtitle");
            builder.AddContent(153, Localizer["fiscal_image"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(154, "\r\n                    ");
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "info-block__image receipt-image");

            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "receipt-image__header");
            builder.AddMarkupContent(159, "<p class=\"separator\">******************************************************</p>\r\n                            ");
            builder.OpenElement(160, "p");
            builder.AddAttribute(161, "class", "header__title");
            // Only a TestMode equal to true gives the test label. Any other value gives the cash
            // label, followed by the ReceiptType text from the base class.
            builder.AddContent(162, head.TestMode == true ? Localizer["test"].Value : Localizer["cash"].Value);
            builder.AddContent(163, " ");
            builder.AddContent(164, ReceiptType);
            builder.CloseElement();
            // Store header lines and the point name appear only when StoreSettings was loaded.
            // Each row is skipped when its text is null or empty.
            if (StoreSettings != null)
            {
                builder.OpenElement(165, "div");
                builder.AddAttribute(166, "class", "header__rows");
                if (!string.IsNullOrEmpty(StoreSettings.HeaderLines))
                {
                    builder.OpenElement(167, "p");
                    builder.AddContent(168, StoreSettings.HeaderLines);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(head.PointName))
                {
                    builder.OpenElement(169, "p");
                    builder.AddContent(170, head.PointName);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // This row is always rendered, so the point name can show twice when StoreSettings
            // exists. A null PointName or OrganizationName just renders as empty text around the
            // dash.
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "header__rows");
            builder.OpenElement(173, "p");
            builder.AddContent(174, head.PointName);
            builder.AddContent(175, " - ");
            builder.AddContent(176, head.OrganizationName);
            builder.CloseElement();
            builder.AddMarkupContent(177, "\r\n                                ");
            builder.OpenElement(178, "p");
            builder.AddContent(179, head.PointAddress);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(180, "\r\n                            ");
            builder.AddMarkupContent(181, "<p class=\"separator\">******************************************************</p>");
            builder.CloseElement();
            builder.AddMarkupContent(182, "\r\n                        ");

            builder.OpenElement(183, "div");
            builder.AddAttribute(184, "class", "receipt-image__body");
            builder.OpenElement(185, "div");
            builder.AddAttribute(186, "class", "info-row");
            builder.OpenElement(187, "p");
            builder.AddContent(188, Localizer["number"].Value);
            builder.AddContent(189, ":");
            builder.CloseElement();
            builder.AddMarkupContent(190, "\r\n                                ");
            builder.OpenElement(191, "p");
            builder.AddAttribute(192, "style", "font-weight: bold;");
            builder.AddContent(193, head.FiscalNumber);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(194, "\r\n                            ");
            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "info-row");
            builder.OpenElement(197, "p");
            builder.AddContent(198, Localizer["date"].Value);
            builder.AddContent(199, ": ");
            builder.CloseElement();
            builder.AddMarkupContent(200, "\r\n                                ");
            builder.OpenElement(201, "p");
            builder.AddContent(202, head.Date.ToShortDateString());
            builder.AddContent(203, " ");
            builder.AddContent(204, head.Time.ToShortTimeString());
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(205, "\r\n                            ");
            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "info-row");
            builder.OpenElement(208, "p");
            builder.AddContent(209, Localizer["cashier"].Value);
            builder.AddContent(210, ": ");
            builder.CloseElement();
            builder.AddMarkupContent(211, "\r\n                                ");
            builder.OpenElement(212, "p");
            builder.AddContent(213, head.CashierName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(214, "\r\n                            ");
            builder.AddMarkupContent(215, "<p class=\"separator\">--------------------------------------------------</p>");

            // One info-row block per item in Receipt.Receipt.Body. The list is enumerated without
            // a null check, so it must exist even when empty.
            foreach (var item in Receipt.Receipt.Body)
            {
                builder.OpenElement(216, "div");
                builder.AddAttribute(217, "class", "info-row");
                // Barcode and UKTZED lines are emitted only for non-blank values. Whitespace-only
                // codes are treated like missing ones.
                if (!string.IsNullOrWhiteSpace(item.Barcode))
                {
                    builder.OpenElement(218, "p");
                    builder.AddAttribute(219, "class", "main_name");
                    builder.AddContent(220, Localizer["barcode"].Value);
                    builder.AddContent(221, ": ");
                    builder.AddContent(222, item.Barcode);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(item.Uktzed))
                {
                    builder.OpenElement(223, "p");
                    builder.AddAttribute(224, "class", "main_name");
                    builder.AddContent(225, Localizer["uktzed"].Value);
                    builder.AddContent(226, ": ");
                    builder.AddContent(227, item.Uktzed);
                    builder.CloseElement();
                }
                builder.OpenElement(228, "p");
                builder.AddAttribute(229, "class", "main_name");
                builder.AddContent(230, item.Name);
                builder.AddContent(231, ": ");
                builder.CloseElement();
                builder.AddMarkupContent(232, "\r\n                                    ");
                builder.OpenElement(233, "p");
                // Quantity is printed with three decimals and price with two, so Amount 1.5 and
                // Price 20 show as "1.500 X 20.00".
                builder.AddContent(234, string.Format("{0:F3}", item.Amount));
                builder.AddContent(235, " X ");
                builder.AddContent(236, string.Format("{0:F2}", item.Price));
                builder.CloseElement();
                builder.AddMarkupContent(237, "\r\n                                    ");
                builder.OpenElement(238, "p");
                // Cost is followed by the item's Letters text after two spaces; the same letters
                // appear in the taxes block below.
                builder.AddContent(239, string.Format("{0:F2}", item.Cost));
                builder.AddContent(240, "  ");
                builder.AddContent(241, item.Letters);
                builder.CloseElement();
                // A per-item discount row is shown only for a positive DiscountSum and is printed
                // with a leading minus, so 3.2 shows as "-3.20".
                if (item.DiscountSum > 0)
                {
                    builder.OpenElement(242, "div");
                    builder.AddAttribute(243, "class", "inner_row");
                    builder.OpenElement(244, "p");
                    builder.AddContent(245, Localizer["discount"].Value);
                    builder.AddContent(246, ": ");
                    builder.CloseElement();
                    builder.AddMarkupContent(247, "\r\n                                            ");
                    builder.OpenElement(248, "p");
                    builder.AddContent(249, "-");
                    builder.AddContent(250, string.Format("{0:F2}", item.DiscountSum));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.AddMarkupContent(251, "<p class=\"separator\">--------------------------------------------------</p>");

            // The taxes block appears only when Tax is non-null and has at least one entry. Each
            // entry shows its letter and its sum with two decimals.
            if (Receipt.Receipt.Tax != null && Receipt.Receipt.Tax.Any())
            {
                builder.OpenElement(252, "div");
                builder.AddAttribute(253, "class", "info-row");
                builder.OpenElement(254, "p");
                builder.AddAttribute(255, "class", "main_name");
                builder.AddContent(256, Localizer["taxes"].Value);
                builder.AddContent(257, ": ");
                builder.CloseElement();
                foreach (var tax in Receipt.Receipt.Tax)
                {
                    builder.OpenElement(258, "div");
                    builder.AddAttribute(259, "class", "inner_row");
                    builder.OpenElement(260, "p");
                    builder.AddContent(261, tax.Letter);
                    builder.CloseElement();
                    builder.AddMarkupContent(262, "\r\n                                            ");
                    builder.OpenElement(263, "p");
                    builder.AddContent(264, $"{tax.Sum:F2}");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Discount, rounding and total rows are all skipped when Total is null. The left panel
            // still shows 0 in that case through its own fallback.
            var total = Receipt.Receipt.Total;
            if (total != null)
            {
                // As with items, a receipt-level discount appears only when positive and is
                // prefixed with a minus.
                if (total.DiscountSum > 0)
                {
                    builder.OpenElement(265, "div");
                    builder.AddAttribute(266, "class", "info-row");
                    builder.OpenElement(267, "p");
                    builder.AddContent(268, Localizer["discount"].Value);
                    builder.AddContent(269, ": ");
                    builder.CloseElement();
                    builder.AddMarkupContent(270, "\r\n                                        ");
                    builder.OpenElement(271, "p");
                    builder.AddContent(272, "-");
                    builder.AddContent(273, $"{total.DiscountSum:F2}");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The two rounding rows appear only for a rounded receipt. Example: NoRoundSum
                // 100.04 and RoundSum 0.04 give two rows, 100.04 and 0.04.
                if (total.RoundSum != 0)
                {
                    builder.OpenElement(274, "div");
                    builder.AddAttribute(275, "class", "info-row");
                    builder.OpenElement(276, "p");
                    builder.AddContent(277, Localizer["im_result"].Value);
                    builder.AddContent(278, ": ");
                    builder.CloseElement();
                    builder.AddMarkupContent(279, "\r\n                                        ");
                    builder.OpenElement(280, "p");
                    builder.AddContent(281, string.Format("{0:F2}", total.NoRoundSum));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(282, "\r\n                                    ");
                    builder.OpenElement(283, "div");
                    builder.AddAttribute(284, "class", "info-row");
                    builder.OpenElement(285, "p");
                    builder.AddContent(286, Localizer["rounded_sum"].Value);
                    builder.AddContent(287, ": ");
                    builder.CloseElement();
                    builder.AddMarkupContent(288, "\r\n                                        ");
                    builder.OpenElement(289, "p");
                    builder.AddContent(290, string.Format("{0:F2}", total.RoundSum));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Unlike the left panel, this row prints TotalSum as stored, without zeroing it
                // for Z reports.
                builder.OpenElement(291, "div");
                builder.AddAttribute(292, "class", "info-row");
                builder.OpenElement(293, "p");
                builder.AddContent(294, Localizer["total"].Value);
                builder.AddContent(295, ": ");
                builder.CloseElement();
                builder.AddMarkupContent(296, "\r\n                                    ");
                builder.OpenElement(297, "p");
                builder.AddContent(298, string.Format("{0:F2}", total.TotalSum));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.AddMarkupContent(299, "<p class=\"separator\">--------------------------------------------------</p>");

            // Payment rows appear only when Pay is non-null and non-empty, one row per payment in
            // list order.
            var payments = Receipt.Receipt.Pay;
            if (payments != null && payments.Count > 0)
            {
                foreach (var payment in payments)
                {
                    builder.OpenElement(300, "div");
                    builder.AddAttribute(301, "class", "info-row");
                    // For code 0 the row shows only the name PaymentUtils gives for the code. Any
                    // other code also appends the payment's own Name before the colon.
                    if (payment.Code == 0)
                    {
                        builder.OpenElement(302, "p");
                        builder.AddContent(303, PaymentUtils.GetPaymentNameByType(payment.Code));
                        builder.AddContent(304, ":");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(305, "p");
                        builder.AddContent(306, PaymentUtils.GetPaymentNameByType(payment.Code));
                        builder.AddContent(307, " ");
                        builder.AddContent(308, payment.Name);
                        builder.AddContent(309, ": ");
                        builder.CloseElement();
                    }
                    builder.OpenElement(310, "p");
                    builder.AddContent(311, string.Format("{0:F2}", payment.Sum));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            // The footer block repeats the date and time with short culture patterns, then the TIN
            // label and value, and the FN label with the fiscal register number.
            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "info-row");
            builder.OpenElement(314, "p");
            builder.AddContent(315, Localizer["date"].Value);
            builder.AddContent(316, ": ");
            builder.CloseElement();
            builder.AddMarkupContent(317, "\r\n                                ");
            builder.OpenElement(318, "p");
            builder.AddContent(319, head.Date.ToShortDateString());
            builder.AddContent(320, " ");
            builder.AddContent(321, head.Time.ToShortTimeString());
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(322, "\r\n                            ");
            builder.OpenElement(323, "div");
            builder.AddAttribute(324, "class", "info-row");
            builder.OpenElement(325, "p");
            // TinName comes from the response object, not the localizer, and is followed by the
            // Tin value from the head.
            builder.AddContent(326, Receipt.TinName);
            builder.AddContent(327, " ");
            builder.AddContent(328, head.Tin);
            builder.CloseElement();
            builder.AddMarkupContent(329, "\r\n                                ");
            builder.OpenElement(330, "p");
            builder.AddContent(331, Localizer["FN"].Value);
            builder.AddContent(332, ": ");
            builder.AddContent(333, head.FiscalrroNumber);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(334, "\r\n                        ");

            builder.OpenElement(335, "div");
            builder.AddAttribute(336, "class", "receipt-image__footer");
            builder.AddMarkupContent(337, "<p class=\"separator\">******************************************************</p>");
            // The default thank-you line is shown when there are no footer lines, or when they
            // still contain the literal text FooterLines. Otherwise FooterLines is used as a
            // localizer key and its localized value is shown.
            if (StoreSettings?.FooterLines == null || StoreSettings.FooterLines.Contains("FooterLines"))
            {
                builder.OpenElement(338, "div");
                builder.AddAttribute(339, "class", "footer_title");
                builder.AddContent(340, Localizer["thank_you_for_shopping"].Value);
                builder.AddContent(341, "!");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(342, "div");
                builder.AddAttribute(343, "class", "footer_title");
                builder.AddContent(344, Localizer[StoreSettings.FooterLines].Value);
                builder.CloseElement();
            }
            builder.OpenElement(345, "div");
            builder.AddAttribute(346, "class", "footer_image");
            builder.OpenElement(347, "img");
            // QRCodeImage bytes are embedded as a base64 data URI, so the image needs no separate
            // request. The bytes must be non-null, because Convert.ToBase64String throws on null.
            // The QR link itself is used as the alt text.
            builder.AddAttribute(348, "src", string.Format("data:image /png;base64,{0}", Convert.ToBase64String(QRCodeImage)));
            builder.AddAttribute(349, "height", "80");
            builder.AddAttribute(350, "width", "80");
            builder.AddAttribute(351, "alt", Receipt.QrLink);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(352, "\r\n                        ");

            builder.OpenElement(353, "div");
            // The action strip takes the zoomed class while zoom is on, switching between the
            // magnifier that turns zoom on and the cross that turns it off.
            builder.AddAttribute(354, "class", "receipt-image__action " + (ZoomReceipt ? "zoomed" : ""));
            builder.OpenElement(355, "div");
            builder.AddAttribute(356, "class", "zoom-in");
            // ZoomIn and OpenZoomReceipt both only set ZoomReceipt to true, so either magnifier
            // gives the same state.
            builder.AddAttribute(357, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomIn));
            builder.AddMarkupContent(358, "<i class=\"icons-search\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(359, "\r\n                            ");
            builder.OpenElement(360, "div");
            builder.AddAttribute(361, "class", "zoom-out");
            builder.AddAttribute(362, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseZoom));
            builder.AddMarkupContent(363, "<i class=\"icons-cross\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            // These closes unwind, in order, the image panel's inner blocks, the image panel, the
            // receipt-view block and the main container. Each Open must be matched here, or the
            // builder's frame tree is left unbalanced.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The send-email popup is a child component rendered only while IsNeedToSendMessage is
            // true. It receives the loaded receipt, the current paper width and a callback for
            // closing itself.
            if (IsNeedToSendMessage)
            {
                builder.OpenComponent<SendEmailMessage>(364);
                // ClosePopup lives in the base class. The popup has to invoke it to clear the
                // flag, because nothing in this file sets IsNeedToSendMessage back to false.
                builder.AddAttribute(365, "ClosePopup", EventCallback.Factory.Create(this, ClosePopup));
                builder.AddAttribute(366, "Receipt", Receipt);
                builder.AddAttribute(367, "PaperWidth", PaperWidth);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Navigates within the app to /fetchdata without a full page reload (forceLoad false) and
        /// adds a history entry (replace false), so the browser's back button returns here.
        /// </summary>
        private void OpenFetchData()
        {
            NavigationManager.NavigateTo("/fetchdata", forceLoad: false, replace: false);
        }

        /// <summary>
        /// Setting the flag is enough, because the EventCallback created with this triggers a
        /// re-render that adds the zoomed classes.
        /// </summary>
        private void OpenZoomReceipt()
        {
            ZoomReceipt = true;
        }

        /// <summary>
        /// Opens the send popup on the next render; the send button's class turns inactive at the
        /// same time.
        /// </summary>
        private void OpenNeedToSendMessage()
        {
            IsNeedToSendMessage = true;
        }

        /// <summary>
        /// Same effect as OpenZoomReceipt, bound to the magnifier under the receipt image.
        /// </summary>
        private void ZoomIn()
        {
            ZoomReceipt = true;
        }

        /// <summary>
        /// The only handler in this file that clears zoom; the re-render drops the zoomed-receipt
        /// and zoomed classes.
        /// </summary>
        private void CloseZoom()
        {
            ZoomReceipt = false;
        }
    }
}
