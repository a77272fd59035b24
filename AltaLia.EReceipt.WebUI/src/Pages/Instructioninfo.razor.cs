/*
 * Renders a page that lists the network addresses the application uses. A loader is shown while
 * IsLoading is true. Otherwise an ordered list is built with one item per entry in Settings,
 * followed by four fixed items.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using AltaLia.EuSignCpWrapper.Entities;
using AltaLia.EuSignCpWrapper.Entities.Models;
using AltaLia.EReceipt.WebUI.Services;

namespace AltaLia.EReceipt.WebUI.Pages
{
    [Route("/instructioninfo")]
    public class Instructioninfo : InstructioninfoBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (IsLoading)
            {
                __builder.OpenComponent<Shared.Loader>(0);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "main-container");

                __builder.AddMarkupContent(3, "<div class=\"main-title__container\"><h3>Ресурси для роботи з HIPOS</h3></div>\r\n        ");
                __builder.AddMarkupContent(4, "<div class=\"info-block\"><div class=\"subtitle\">\r\n                Список адрес, які використовує пРРО HiPOS під час роботи:\r\n            </div></div>\r\n            ");

                __builder.OpenElement(5, "ol");
                __builder.AddAttribute(6, "class", "info-container");

                // Settings must be non-null here, because enumerating a null sequence throws.
                foreach (var item in Settings)
                {
                    // Sequence numbers 7 to 11 are reused on every iteration, as Blazor expects
                    // inside loops. Items are matched by position, so reordering Settings
                    // re-renders the changed items rather than moving them.
                    __builder.OpenElement(7, "li");

                    __builder.OpenElement(8, "span");
                    __builder.AddContent(9, item.OcspAccessPointAddress);
                    __builder.AddContent(10, " - ");
                    // Each entry must have at least one IssuerCNs value, because First throws
                    // InvalidOperationException on an empty sequence. Only the first name is
                    // shown.
                    __builder.AddContent(11, item.IssuerCNs.First());
                    __builder.CloseElement();

                    __builder.CloseElement();
                }


                // The fixed items always follow the items built from Settings, regardless of how
                // many entries it holds.
                __builder.AddMarkupContent(12, "<li><span>https://fs.tax.gov.ua:8643/fs - Податкова</span></li>\r\n                ");
                __builder.AddMarkupContent(13, "<li><span>http://fs.tax.gov.ua:8609/fs - Податкова</span></li>\r\n                ");
                __builder.AddMarkupContent(14, "<li><span>http://updates.vendor.example:443 - Cервер для оновлення</span></li>\r\n                ");
                __builder.AddMarkupContent(15, "<li><span>http://203.0.113.10 - Cервер ліцензій</span></li>");

                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
