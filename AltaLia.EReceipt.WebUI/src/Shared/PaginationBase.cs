/*
 * Builds the page numbers shown by a pagination control and reports clicks on other pages to the
 * parent. OnInitialized computes a window of up to three consecutive numbers from Page and
 * PagesCount, and the window's position depends on where the current page sits. GoToPage ignores
 * the current page and forwards any other number through OnClickCallback.
 */
namespace AltaLia.EReceipt.WebUI.Shared
{
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    public class PaginationBase : ComponentBase
    {
        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <summary>Получить\установить управление навигацией.</summary>
        [Inject]
        protected NavigationManager? NavigationManager { get; set; }

        /// <summary>Получить\установить страницу.</summary>
        [Parameter]
        public int Page { get; set; }

        /// <summary>Получить\установить страницы подсчета.</summary>
        [Parameter]
        public int PagesCount { get; set; }

        /// <summary>Получить\установить обратный вызов click.</summary>
        [Parameter]
        public EventCallback<int> OnClickCallback { get; set; }

        /// <summary>Получить\установить страницы нумерации страниц.</summary>
        protected List<int> PaginationPages { get; set; }

        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            // This runs only at initialization, so Page or PagesCount values from later parameter
            // updates don't rebuild the list.
            PaginationPages = new List<int>();

            // With fewer than three pages every page is listed: 2 pages give [1, 2], and 0 pages
            // give an empty list.
            if (PagesCount < 3)
            {
                for (var i = 1; i <= PagesCount; i++)
                {
                    PaginationPages.Add(i);
                }
            }
            else if (Page < 3)
            {
                // When the current page is below 3, the window is fixed at [1, 2, 3].
                for (var i = 1; i <= 3; i++)
                {
                    if (PaginationPages.Any(p => p == i))
                    {
                        continue;
                    }

                    PaginationPages.Add(i);
                }
            }
            else if (Page + 1 >= PagesCount)
            {
                // When the current page is the last page or the one before it, the window ends at
                // Page. For example, page 10 of 10 gives [8, 9, 10].
                for (var i = Page - 2; i <= Page; i++)
                {
                    PaginationPages.Add(i);
                }
            }
            else
            {
                // Otherwise the window is centered on the current page. For example, page 5 of 10
                // gives [4, 5, 6].
                for (var i = Page - 1; i <= Page + 1; i++)
                {
                    PaginationPages.Add(i);
                }
            }

            base.OnInitialized();
        }

        /// <summary>Go to страницу.</summary>
        /// <param name="pageNum">The page num.</param>
        protected void GoToPage(int pageNum)
        {
            // Clicking the page already shown raises no callback.
            if (pageNum == Page)
            {
                return;
            }

            // The callback task is not awaited.
            OnClickCallback.InvokeAsync(pageNum);
        }
    }
}
