/*
 * Renders the file-download options popup over the state and handlers supplied by LoadFileBase. It
 * shows a paper-width select, then a file-format select with a status line, then a download
 * control in the footer. Changes to the selects go to OnPaperWidthChange and OnFileFormatChange.
 * The download control calls DownloadFileAsync directly on click, with no form or validation step
 * in between. IsFileLoading and IsFileLoadEnable drive the status text and button styling, and
 * clicking the overlay or the cross calls Close.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.EReceipt.SharedModels.Enums;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class LoadFile : LoadFileBase
    {
        /// <summary>
        /// Builds the outer popup, overlay, main container, header, body and footer as nested
        /// elements. Each OpenElement has a matching CloseElement in order. Sequence numbers stay
        /// fixed to their place in the source so Blazor's diff can match frames across renders; the
        /// loops reuse the same numbers for every item.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "custom-popup");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "custom-popup__overlay");
            // A click on the backdrop closes the popup.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "custom-popup__main-container");
            // The no-op handler plus stopPropagation keeps clicks inside the container from
            // reaching the overlay, which would otherwise close the popup on every click in it.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            builder.AddEventStopPropagationAttribute(8, "onclick", true);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "custom-popup__header");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "popup-title");
            builder.OpenElement(13, "h2");
            builder.AddContent(14, Localizer["file_download_options"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(15, " ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "custom-popup__body load-file__block");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "select-file");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "select-file__title");
            builder.AddContent(22, Localizer["select_paper_width"].Value);
            builder.AddMarkupContent(23, ":");
            builder.CloseElement();
            builder.AddMarkupContent(24, " ");
            builder.OpenElement(25, "form");
            builder.AddAttribute(26, "class", "user-select-form");
            builder.AddMarkupContent(27, "<i class=\"oi oi-resize-width\"></i> ");
            builder.OpenElement(28, "select");
            builder.AddAttribute(29, "class", "form-control select-item mr-2");
            builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaperWidthChange));

            // Lists every PaperWidth value and uses the enum member's name as the localization key
            // for its caption. The member equal to the current PaperWidth gets the selected
            // attribute.
            foreach (PaperWidth item in Enum.GetValues(typeof(PaperWidth)).OfType<PaperWidth>().ToArray())
            {
                string caption = Localizer[Enum.GetName(typeof(PaperWidth), item)].Value;
                if (PaperWidth == item)
                {
                    builder.OpenElement(31, "option");
                    builder.AddAttribute(32, "value", item);
                    builder.AddAttribute(33, "selected");
                    builder.AddContent(34, caption);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(35, "option");
                    builder.AddAttribute(36, "value", item);
                    builder.AddContent(37, caption);
                    builder.CloseElement();
                }
            }

            // Closes the paper-width select, its form and the first select-file div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(38, " ");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "select-file");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "select-file__title");
            // Shows one of three states: the generating text with a spinner while loading; the
            // completed text with a success icon once loading has stopped and IsFileLoadEnable is
            // set; otherwise the prompt to choose a format.
            if (IsFileLoading)
            {
                builder.OpenElement(43, "span");
                builder.AddContent(44, Localizer["genering_file"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(45, " ");
                builder.AddMarkupContent(46, "<div class=\"icon-container__generating\"><i class=\"icons-spinner\"></i></div>");
            }
            else if (!IsFileLoading && IsFileLoadEnable)
            {
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "title__generated");
                builder.AddContent(49, Localizer["generating_file_complete"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(50, " ");
                builder.AddMarkupContent(51, "<div class=\"icon-container__generated\"><i class=\"icons-success\"></i></div>");
            }
            else
            {
                builder.OpenElement(52, "span");
                builder.AddContent(53, Localizer["select_file_format"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(54, " ");
            builder.OpenElement(55, "form");
            builder.AddAttribute(56, "class", "user-select-form");
            // SelectedFileFormat must be non-null here and in the option loop, because Contains
            // and Equals are called on it. txt is checked before jpg, so a value containing both
            // gets the text icon. Any other value falls through to the generic file icon.
            if (SelectedFileFormat.Contains("txt"))
            {
                builder.AddMarkupContent(57, "<i class=\"oi oi-text\"></i>");
            }
            else if (SelectedFileFormat.Contains("jpg"))
            {
                builder.AddMarkupContent(58, "<i class=\"oi oi-image\"></i>");
            }
            else
            {
                builder.AddMarkupContent(59, "<i class=\"oi oi-file\"></i>");
            }

            builder.OpenElement(60, "select");
            builder.AddAttribute(61, "class", "form-control select-item mr-2");
            builder.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFileFormatChange));
            // The placeholder is always marked selected. When a matching format option later also
            // carries selected, browsers keep the last one, so "..." shows only when
            // SelectedFileFormat matches nothing in FileFormatCollection.
            builder.OpenElement(63, "option");
            builder.AddAttribute(64, "value", "select_file_format");
            builder.AddAttribute(65, "selected");
            builder.AddContent(66, "...");
            builder.CloseElement();

            foreach (string item in FileFormatCollection)
            {
                if (SelectedFileFormat.Equals(item))
                {
                    builder.OpenElement(67, "option");
                    builder.AddAttribute(68, "value", item);
                    builder.AddAttribute(69, "selected");
                    builder.AddContent(70, item);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(71, "option");
                    builder.AddAttribute(72, "value", item);
                    builder.AddContent(73, item);
                    builder.CloseElement();
                }
            }

            // Closes the format select, its form, the second select-file div and the popup body.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(74, " ");
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "custom-popup__footer");
            builder.OpenElement(77, "div");
            // This is a div with a click handler rather than a submit button, so DownloadFileAsync
            // runs on every click. The primary or inactive class reflects IsFileLoadEnable and
            // changes only the styling.
            builder.AddAttribute(78, "class", "footer__button " + (IsFileLoadEnable ? "primary" : "inactive"));
            builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadFileAsync));
            builder.AddContent(80, Localizer["download"].Value);
            builder.AddMarkupContent(81, " <i class=\"icons-arrow_down ml-4\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(82, " ");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "popup-close-button");
            // The cross closes the popup just like the overlay.
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(86, "<i class=\"icons-cross\"></i>");
            builder.CloseElement();

            // Closes the main container, the overlay and the outer custom-popup div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
