/*
 * Renders a periodic-report popup as a hand-built render tree over the state and handlers supplied
 * by GetPeriodicReportBase. A start and end date pair sits in an EditForm bound to
 * GetPeriodicReportModel. The footer download button is outside that form and submits it through a
 * shared form id, so data-annotation validation runs before OnValidSubmit calls DownloadFileAsync.
 * An optional user select, a paper-width select and a file-format select send their changes back
 * through SelectUser, OnPaperWidthChange and OnFileFormatChange. IsFileLoading and
 * IsFileLoadEnable drive the status text and button styling, and clicking the overlay or the cross
 * calls Close.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AltaLia.EReceipt.SharedModels.Enums;
using AltaLia.EReceipt.SharedModels.Identity;
using AltaLia.Prro.Core.Utils;

namespace AltaLia.EReceipt.WebUI.Shared.Popups
{
    public class GetPeriodicReport : GetPeriodicReportBase
    {
        /// <summary>
        /// The EditForm's id attribute and the footer button's form attribute both use this value;
        /// if they differ, the button no longer submits the form and the date validation never
        /// runs.
        /// </summary>
        private const string ReportFormId = "periodic-report-form";

        /// <summary>
        /// Builds nested elements in this order: outer popup, overlay, main container, then header,
        /// body and footer. Each OpenElement or OpenComponent needs a matching Close call in the
        /// same order. Each sequence number must stay tied to its place in the source, because
        /// Blazor's diff matches frames by sequence. Loop bodies reuse the same numbers for every
        /// item, which the diff permits.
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
            // The no-op handler, together with stopPropagation, keeps clicks inside the container
            // from bubbling up to the overlay; otherwise every click in the form would run Close.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { }));
            builder.AddEventStopPropagationAttribute(8, "onclick", true);

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "custom-popup__header");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "popup-title");
            builder.OpenElement(13, "h2");
            builder.AddContent(14, Localizer["periodic_report"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(15, " ");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "custom-popup__body custom-scroll load-file__block");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "select-date");
            builder.OpenComponent<EditForm>(20);
            // EditForm passes unmatched attributes such as id on to the form element it renders,
            // so the footer button can point at it by id.
            builder.AddAttribute(143, "id", ReportFormId);
            builder.AddAttribute(21, "Model", GetPeriodicReportModel);
            // Fires only when the EditContext is valid after submit, so an invalid date model
            // leaves DownloadFileAsync uncalled.
            builder.AddAttribute(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, DownloadFileAsync));
            builder.AddAttribute(23, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Hooks data-annotation validation into the EditContext, so any validation
                // attributes on GetPeriodicReportModel decide whether OnValidSubmit fires.
                form.OpenComponent<DataAnnotationsValidator>(24);
                form.CloseComponent();
                // Each date field uses the sequences from its start through start + 7, with start
                // + 4 unused. Starting at 26 and 35 gives 26–33 and 35–42, which do not overlap
                // each other or the user select that starts at 43.
                RenderDateField(form, 26, "from",
                    GetPeriodicReportModel.StartDate,
                    value => GetPeriodicReportModel.StartDate = value,
                    () => GetPeriodicReportModel.StartDate);
                // The end date goes through DateTimeUtils.EndOfDay before it is stored, while the
                // start date is stored exactly as picked.
                RenderDateField(form, 35, "to",
                    GetPeriodicReportModel.EndDate,
                    value => GetPeriodicReportModel.EndDate = DateTimeUtils.EndOfDay(value),
                    () => GetPeriodicReportModel.EndDate);
            }));
            // Closes the EditForm component, then the select-date div.
            builder.CloseComponent();
            builder.CloseElement();

            // The whole user select is left out when Users is null or empty.
            if (Users != null && Users.Any())
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "select-user");
                builder.OpenElement(45, "form");
                builder.AddAttribute(46, "class", "user-select-form");
                builder.OpenElement(47, "select");
                builder.AddAttribute(48, "class", "form-control select-item");
                builder.AddAttribute(49, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectUser));

                foreach (UserViewModel user in Users)
                {
                    // The option equal to SelectedUser gets the selected attribute. Its class
                    // depends on IsActive and, for an active user, also on IsShiftOpen.
                    if (SelectedUser == user)
                    {
                        if (user.IsActive)
                        {
                            builder.OpenElement(50, "option");
                            builder.AddAttribute(51, "class", user.IsShiftOpen ? "active" : "");
                            builder.AddAttribute(52, "value", user.Id);
                            builder.AddAttribute(53, "selected");
                            builder.AddContent(54, user.FirstName);
                            builder.AddContent(55, " ");
                            builder.AddContent(56, user.LastName);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(57, "option");
                            builder.AddAttribute(58, "class", "inctive");
                            builder.AddAttribute(59, "value", user.Id);
                            builder.AddAttribute(60, "selected");
                            builder.AddContent(61, user.FirstName);
                            builder.AddContent(62, " ");
                            builder.AddContent(63, user.LastName);
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        // Options other than the selected one are classed by IsActive alone.
                        builder.OpenElement(64, "option");
                        builder.AddAttribute(65, "class", user.IsActive ? "active" : "");
                        builder.AddAttribute(66, "value", user.Id);
                        builder.AddContent(67, user.FirstName);
                        builder.AddContent(68, " ");
                        builder.AddContent(69, user.LastName);
                        builder.CloseElement();
                    }
                }

                // Closes the select, its form and the select-user div.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "select-file");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "select-file__title");
            builder.AddContent(74, Localizer["select_paper_width"].Value);
            builder.AddMarkupContent(75, ":");
            builder.CloseElement();
            builder.AddMarkupContent(76, " ");
            builder.OpenElement(77, "form");
            builder.AddAttribute(78, "class", "user-select-form");
            builder.AddMarkupContent(79, "<i class=\"oi oi-resize-width\"></i> ");
            builder.OpenElement(80, "select");
            builder.AddAttribute(81, "class", "form-control select-item mr-2");
            builder.AddAttribute(82, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnPaperWidthChange));

            // Lists every PaperWidth value and localizes each caption by the enum member's name.
            // The member equal to the current PaperWidth is preselected.
            foreach (PaperWidth item in Enum.GetValues(typeof(PaperWidth)).OfType<PaperWidth>().ToArray())
            {
                string caption = Localizer[Enum.GetName(typeof(PaperWidth), item)].Value;
                if (PaperWidth == item)
                {
                    builder.OpenElement(83, "option");
                    builder.AddAttribute(84, "value", item);
                    builder.AddAttribute(85, "selected");
                    builder.AddContent(86, caption);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(87, "option");
                    builder.AddAttribute(88, "value", item);
                    builder.AddContent(89, caption);
                    builder.CloseElement();
                }
            }

            // Closes the paper-width select, its form and the first select-file div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(90, " ");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "select-file");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "select-file__title");
            // Shows one of three states: the generating text with a spinner while loading; the
            // completed text with a success icon when not loading and IsFileLoadEnable is set;
            // otherwise the prompt to choose a format.
            if (IsFileLoading)
            {
                builder.OpenElement(95, "span");
                builder.AddContent(96, Localizer["genering_file"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(97, " ");
                builder.AddMarkupContent(98, "<div class=\"icon-container__generating\"><i class=\"icons-spinner\"></i></div>");
            }
            else if (!IsFileLoading && IsFileLoadEnable)
            {
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "title__generated");
                builder.AddContent(101, Localizer["generating_file_complete"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(102, " ");
                builder.AddMarkupContent(103, "<div class=\"icon-container__generated\"><i class=\"icons-success\"></i></div>");
            }
            else
            {
                builder.OpenElement(104, "span");
                builder.AddContent(105, Localizer["select_file_format"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(106, " ");
            builder.OpenElement(107, "form");
            builder.AddAttribute(108, "class", "user-select-form");
            // SelectedFileFormat must be non-null here and in the loop below, because Contains and
            // Equals are called on it. The txt check comes before jpg, so a format string
            // containing both shows the text icon. Any other format gets the generic file icon.
            if (SelectedFileFormat.Contains("txt"))
            {
                builder.AddMarkupContent(109, "<i class=\"oi oi-text\"></i>");
            }
            else if (SelectedFileFormat.Contains("jpg"))
            {
                builder.AddMarkupContent(110, "<i class=\"oi oi-image\"></i>");
            }
            else
            {
                builder.AddMarkupContent(111, "<i class=\"oi oi-file\"></i>");
            }

            builder.OpenElement(112, "select");
            builder.AddAttribute(113, "class", "form-control select-item mr-2");
            builder.AddAttribute(114, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFileFormatChange));
            // The placeholder option is always marked selected. When a later option also carries
            // selected, browsers keep the last one, so the placeholder shows only when
            // SelectedFileFormat matches no entry in FileFormatCollection.
            builder.OpenElement(115, "option");
            builder.AddAttribute(116, "value", "select_file_format");
            builder.AddAttribute(117, "selected");
            builder.AddContent(118, "...");
            builder.CloseElement();

            foreach (string item in FileFormatCollection)
            {
                if (SelectedFileFormat.Equals(item))
                {
                    builder.OpenElement(119, "option");
                    builder.AddAttribute(120, "value", item);
                    builder.AddAttribute(121, "selected");
                    builder.AddContent(122, item);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(123, "option");
                    builder.AddAttribute(124, "value", item);
                    builder.AddContent(125, item);
                    builder.CloseElement();
                }
            }

            // Closes the format select, its form, the second select-file div and the popup body.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(126, " ");
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "custom-popup__footer");
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "error-message");
            // ErrorMessage is used as a localization key, and the localizer's value for that key
            // is what is displayed.
            builder.AddContent(131, Localizer[ErrorMessage].Value);
            builder.CloseElement();
            builder.AddMarkupContent(132, " ");
            builder.OpenElement(133, "button");
            // Because this button sits outside the EditForm, it submits the form only through the
            // form attribute. The primary or inactive class follows IsFileLoadEnable and changes
            // only the styling.
            builder.AddAttribute(134, "type", "submit");
            builder.AddAttribute(144, "form", ReportFormId);
            builder.AddAttribute(135, "class", "footer__button " + (IsFileLoadEnable ? "primary" : "inactive"));
            builder.AddContent(136, Localizer["download"].Value);
            builder.AddMarkupContent(137, " <i class=\"icons-arrow_down ml-4\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(138, " ");
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "popup-close-button");
            // The cross closes the popup the same way the overlay does.
            builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(142, "<i class=\"icons-cross\"></i>");
            builder.CloseElement();

            // Closes the main container, the overlay and the outer custom-popup div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderDateField(RenderTreeBuilder form, int sequence, string labelKey, DateTime value,
            Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
        {
            form.OpenElement(sequence, "label");
            form.AddContent(sequence + 1, Localizer[labelKey].Value);
            form.AddMarkupContent(sequence + 2, ": ");
            form.OpenComponent<InputDate<DateTime>>(sequence + 3);
            form.AddAttribute(sequence + 5, "Value", value);
            // ValueChanged stores the new date and then runs OnDateChanged.
            form.AddAttribute(sequence + 6, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, newValue =>
            {
                // The new value is stored before OnDateChanged runs, so that handler sees the
                // updated model.
                setValue(newValue);
                OnDateChanged();
            }));
            form.AddAttribute(sequence + 7, "ValueExpression", valueExpression);
            form.CloseComponent();
            form.CloseElement();
        }
    }
}
