/*
 * Shows completion suggestions as a two-column grid of kind and label. It keeps the full item list
 * and a filtered list. The grid is bound to the filtered list, so filtering changes the visible
 * rows directly. SetCompletionItems fills both lists and selects the first row.
 * FilterCompletionItems narrows the filtered list by case-insensitive prefix, and the next and
 * previous methods move the selection with wraparound.
 */
namespace Ed.Eto.forms
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using global::Eto.Forms;
    using global::Ed.Common;

    internal class AutocompleteGridView : GridView
    {
        private ObservableCollection<CompletionItem> completionItems;
        private ObservableCollection<CompletionItem> filteredCompletionItems;

        /// <summary>
        /// Replaces both lists with the given items; null or empty input leaves both empty and
        /// selects row -1.
        /// </summary>
        public void SetCompletionItems(IList<CompletionItem> completionItems)
        {
            this.filteredCompletionItems.Clear();
            this.completionItems.Clear();
            if (completionItems != null && completionItems.Count > 0)
            {
                foreach (var ci in completionItems)
                {
                    this.completionItems.Add(ci);
                    this.filteredCompletionItems.Add(ci);
                }
            }

            this.SelectRow((completionItems?.Count ?? 0) > 0 ? 0 : -1);
        }

        /// <summary>
        /// With resetFilter the prefix is applied to the full list, otherwise to the current
        /// filtered list. For example, labels "print", "private" and "pop" filtered by "pri" leave
        /// print and private, and "priv" without reset leaves private. If nothing matches, the
        /// filtered list empties and HasCompletionItems turns false while the full list remains.
        /// </summary>
        public void FilterCompletionItems(string startWithText, bool resetFilter)
        {
            if (this.HasUnfilteredCompletionItems)
            {
                var fci = (resetFilter ? this.completionItems : this.filteredCompletionItems).Where(ci => ci.label.StartsWith(startWithText, StringComparison.OrdinalIgnoreCase)).ToList();
                if (fci.Count > 0)
                {
                    this.filteredCompletionItems.Clear();
                    foreach (var ci in fci)
                    {
                        this.filteredCompletionItems.Add(ci);
                    }
                    this.SelectRow(0);

                }
                else
                {
                    this.filteredCompletionItems.Clear();
                }
            }
        }

        public void NextSelectedItem()
        {
            // The increment writes the new row back to SelectedRow before wrapping; with 3 rows,
            // row 2 becomes 3 and then wraps to 0.
            var selectedRow = ++base.SelectedRow;
            this.SelectRow((selectedRow == this.filteredCompletionItems.Count ? 0 : selectedRow));
        }

        public void PreviousSelectedItem()
        {
            // From row 0 the decrement gives -1, which wraps to the last row.
            var selectedRow = --base.SelectedRow;
            this.SelectRow((selectedRow == -1 ? this.filteredCompletionItems.Count -1 : selectedRow));
        }

        public CompletionItem SelectedCompletionItem => (base.SelectedItem as CompletionItem);

        public bool HasCompletionItems => 
            this.filteredCompletionItems != null && filteredCompletionItems.Count > 0;

        public bool HasUnfilteredCompletionItems => 
            this.completionItems != null && completionItems.Count > 0;

        public AutocompleteGridView()
        {

            this.ShowHeader = false;

            this.completionItems = new ObservableCollection<CompletionItem>();
            this.filteredCompletionItems = new ObservableCollection<CompletionItem>();

            // Rows follow the filtered collection, so its Clear and Add calls change what is
            // shown.
            base.DataStore = this.filteredCompletionItems;

            base.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Property<CompletionItem, string>((CompletionItem ci) => ci.kind)
                },
                AutoSize = true,
                Editable = false,
                Resizable = true,
                Sortable = false,

            });

            base.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Property<CompletionItem, string>((CompletionItem ci) => ci.label)
                },
                AutoSize = true,
                Editable = false,
                Resizable = true,
                Sortable = false,

            });

        }


    }
}
