// Stand-in for the Blazored.Typeahead package (not served by the registry here): only the members the
// web UI (007) uses. A text box that asks SearchMethod for matches as the user types and sets Value
// to the match the user picks.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazored.Typeahead
{
    /// <summary>
    /// This stub calls SearchMethod at once on every keystroke, while Blazored.Typeahead waits a
    /// debounce delay (300 ms by default) before it searches.
    /// </summary>
    public class BlazoredTypeahead<TItem, TValue> : ComponentBase
    {
        [Parameter] public Func<string, Task<IEnumerable<TItem>>> SearchMethod { get; set; } = null!;
        [Parameter] public TValue? Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
        [Parameter] public RenderFragment<TValue>? SelectedTemplate { get; set; }
        [Parameter] public RenderFragment<TItem>? ResultTemplate { get; set; }
        [Parameter] public RenderFragment<string>? NotFoundTemplate { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? AdditionalAttributes { get; set; }

        private string _searchText = string.Empty;
        private List<TItem>? _results;
        private bool _editing;

        private async Task Search(ChangeEventArgs e)
        {
            _searchText = e.Value?.ToString() ?? string.Empty;
            _results = string.IsNullOrWhiteSpace(_searchText) ? null : (await SearchMethod(_searchText)).ToList();
        }

        private async Task Select(TItem item)
        {
            _results = null;
            _editing = false;
            _searchText = string.Empty;
            // The picked item is cast straight to TValue, so a TItem that differs from TValue
            // throws InvalidCastException here; Blazored.Typeahead converts it through its
            // ConvertMethod parameter instead.
            await ValueChanged.InvokeAsync((TValue)(object)item!);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "blazored-typeahead");
            if (Value is not null && !_editing && SelectedTemplate is not null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "blazored-typeahead__selected form-control");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => _editing = true));
                builder.AddContent(5, SelectedTemplate(Value));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(6, "input");
                builder.AddMultipleAttributes(7, AdditionalAttributes);
                builder.AddAttribute(8, "class", "blazored-typeahead__input form-control");
                builder.AddAttribute(9, "value", _searchText);
                builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
                builder.CloseElement();
                if (_results is not null)
                {
                    builder.OpenElement(11, "ul");
                    builder.AddAttribute(12, "class", "blazored-typeahead__results");
                    foreach (var item in _results)
                    {
                        builder.OpenElement(13, "li");
                        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create(this, () => Select(item)));
                        builder.AddContent(15, ResultTemplate?.Invoke(item));
                        builder.CloseElement();
                    }
                    if (_results.Count == 0 && NotFoundTemplate is not null)
                    {
                        builder.OpenElement(16, "li");
                        builder.AddContent(17, NotFoundTemplate(_searchText));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
    }
}
