/*
 * Edits a list of tax definitions owned by the parent. Change handlers record a letter, two
 * optional reference letters and a tax type, and AddTaxesGroup turns them into a new TaxDefinition
 * appended to TaxSymbols. RemoveTaxGroup deletes a letter together with any definition whose
 * reference string contains it. The shared selection state is reset to '\0' and a fresh
 * TaxDefinition after each add and whenever ChangeComposedGroup runs. Validation failures reach
 * the parent only through the ErrorMessage callback.
 */
namespace AltaLia.EReceipt.WebUI.Shared
{
    using System.Collections.Generic;

    using Microsoft.AspNetCore.Components;
    using Microsoft.Extensions.Localization;

    using AltaLia.Prro.Core.Enums;
    using AltaLia.Prro.Core.Models;

    public class TaxGroupBase : ComponentBase
    {
        /// <summary>Получить/установить налоговые символы.</summary>
        [Parameter]
        public List<TaxDefinition>? TaxSymbols { get; set; }

        /// <summary>Получить/установить сообщение об ошибке.</summary>
        [Parameter]
        public EventCallback ErrorMessage { get; set; }

        /// <summary>Получить\установить локализованный текст.</summary>
        [Inject]
        protected IStringLocalizer<App> Localizer { get; set; }

        /// <summary>Получить/установить значение, которое представляет собой выбранный символ.</summary>
        protected char SelectedChar { get; set; } = '\0';

        /// <summary>Получить/установить значение, которое представляет selected смешанно первый char.</summary>
        protected char SelectedMixedFirstChar { get; set; } = '\0';

        /// <summary>
        /// Получить/установить значение, которое представляет selected смешанно второй char.
        /// </summary>
        protected char SelectedMixedSecondChar { get; set; } = '\0';

        /// <summary>Получить/установить selected tax.</summary>
        protected TaxDefinition? SelectedTaxes { get; set; } = new TaxDefinition();

        /// <summary>Получить/установить значение, которое представляет выбранный тип tax.</summary>
        protected TaxType SelectedTaxType { get; set; }

        /// <summary>Получить/установить символ.</summary>
        protected List<char>? CharCollection { get; set; } = new List<char>
    {
        'А', 'Б', 'В', 'Г', 'Д', 'Е', 'Є', 'Ж', 'З', 'И', 'І', 'Ї', 'Й',
        'К', 'Л', 'М', 'Н', 'О', 'П', 'Р', 'С', 'Т', 'У', 'Ф', 'Х', 'Ц',
        'Ч', 'Ш', 'Щ', 'Ь', 'Ю', 'Я',
    };

        /// <summary>Получить/установить значение, которое представляет собой составленная группа.</summary>
        protected bool IsComposedGroup { get; set; }

        /// <summary>Remove tax group.</summary>
        /// <param name="key">The key.</param>
        protected void RemoveTaxGroup(char key)
        {
            // A null or empty list has nothing to remove, so the method returns early.
            if ((TaxSymbols?.Count ?? 0) == 0)
            {
                return;
            }

            // Removal cascades to dependent definitions. For example, removing 'А' also removes a
            // definition whose LettersReference is "АБ". The re-render request is not awaited.
            TaxSymbols.RemoveAll(a => a.Letter == key || (a.LettersReference != null && a.LettersReference.Contains(key)));
            InvokeAsync(StateHasChanged);
        }

        /// <summary>Change composed group.</summary>
        protected async void ChangeComposedGroup()
        {
            // Every selection is cleared so that choices made in the previous mode do not carry
            // over.
            SelectedChar = '\0';
            SelectedMixedFirstChar = '\0';
            SelectedMixedSecondChar = '\0';
            SelectedTaxes = new TaxDefinition();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Common char select change.</summary>
        /// <param name="e">The ChangeEventArgs to process.</param>
        protected async void CommonCharSelectChange(ChangeEventArgs e)
        {
            // char.TryParse succeeds only for one-character text. Empty or longer values become
            // '\0', which the other methods treat as no selection.
            if (!char.TryParse(e.Value.ToString(), out var letter))
            {
                letter = '\0';
            }

            // Reselecting the same letter returns without a re-render.
            if (SelectedChar.Equals(letter))
            {
                return;
            }

            SelectedChar = letter;
            // In composed mode only SelectedChar follows the choice, and AddTaxesGroup builds the
            // definition from SelectedChar in either mode.
            if (!IsComposedGroup)
            {
                SelectedTaxes.Letter = letter;
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Add taxes group.</summary>
        protected async void AddTaxesGroup()
        {
            // A letter is required, and the percent must be between 0 and 100 inclusive. For
            // example, 120 or -1 raises the error callback, and nothing is added.
            if (SelectedChar.Equals('\0') || SelectedTaxes.Percent < 0 || SelectedTaxes.Percent > 100)
            {
                await ErrorMessage.InvokeAsync();
                return;
            }

            // In composed mode the type is always Composite, whatever the type dropdown holds.
            var type = IsComposedGroup ? TaxType.Composite : SelectedTaxType;
            // The reference string is built only when both letters are chosen. For example, 'А'
            // and 'Б' give "АБ", while one letter alone gives null.
            var letterReference = SelectedMixedFirstChar != '\0' && SelectedMixedSecondChar != '\0' ? $"{SelectedMixedFirstChar}{SelectedMixedSecondChar}" : null;
            TaxSymbols.Add(new TaxDefinition
            {
                Letter = SelectedChar,
                Type = type,
                Percent = SelectedTaxes.Percent,
                LettersReference = letterReference,
                Name = GetTaxName(type),
            });

            // The reset also turns off composed mode, which ChangeComposedGroup does not do.
            // SelectedTaxType keeps its last value.
            SelectedChar = '\0';
            SelectedMixedFirstChar = '\0';
            SelectedMixedSecondChar = '\0';
            SelectedTaxes = new TaxDefinition();
            IsComposedGroup = false;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Tax char select change.</summary>
        /// <param name="e">The ChangeEventArgs to process.</param>
        protected async void TaxCharSelectChange(ChangeEventArgs e)
        {
            // This letter becomes the first character of the reference string built in
            // AddTaxesGroup.
            SelectedMixedFirstChar = char.TryParse(e.Value.ToString(), out var letter) ? letter : '\0';
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Excise char select change.</summary>
        /// <param name="e">The ChangeEventArgs to process.</param>
        protected async void ExciseCharSelectChange(ChangeEventArgs e)
        {
            // This letter becomes the second character of the reference string built in
            // AddTaxesGroup.
            SelectedMixedSecondChar = char.TryParse(e.Value.ToString(), out var letter) ? letter : '\0';
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Tax type changed.</summary>
        /// <param name="e">The ChangeEventArgs to process.</param>
        protected async void TaxTypeChanged(ChangeEventArgs e)
        {
            // The value is read as integer text and cast to TaxType. int.Parse throws on
            // non-numeric text, and a number outside the enum still casts without error.
            SelectedTaxType = (TaxType)int.Parse(e.Value.ToString());
            await InvokeAsync(StateHasChanged);
        }

        private string GetTaxName(TaxType type)
        {
            // These display names are stored on each new definition, and any type not listed here
            // maps to "-".
            return type switch
            {
                TaxType.Composite => "Складена",
                TaxType.Tax => "ПДВ",
                TaxType.Excise => "Акциз",
                TaxType.PfTax => "Пенс. фонд",
                _ => "-"
            };
        }
    }
}
