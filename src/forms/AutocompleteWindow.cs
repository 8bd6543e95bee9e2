/*
 * Hosts an AutocompleteGridView in a floating utility window and forwards item setting, filtering,
 * navigation and selection to it. It is shown without being activated. On closing it sets
 * FormHasBeenClosed and calls the callback given to the constructor.
 */
namespace Ed.Eto.forms
{
    using System;
    using System.Collections.Generic;
    using global::Eto.Forms;
    using global::Eto.Drawing;
    using global::Ed.Common;


    internal class AutocompleteWindow : FloatingForm
    {
        /// <summary>
        /// Set once the window starts closing and never reset, so the owner can tell that this
        /// instance is finished.
        /// </summary>
        public bool FormHasBeenClosed;
        
        AutocompleteGridView completionsGV;


        public AutocompleteWindow(Action callWhenClosing)
        {
            Init(callWhenClosing);
        }



        public void SetWindowLocation(int x, int y)
        {
            this.Location = new Point(x, y);
        }

        public void SetCompletionItems(IList<CompletionItem> completionItems)
        {
            this.completionsGV.SetCompletionItems(completionItems);

        }

        public void FilterCompletionItems(string startsWithText, bool resetFilter) => 
            this.completionsGV.FilterCompletionItems(startsWithText, resetFilter);

        public void NextSelectedItem() => completionsGV.NextSelectedItem();

        public void PreviousSelectedItem() => completionsGV.PreviousSelectedItem();

        public CompletionItem SelectedCompletionItem => 
            this.completionsGV.SelectedCompletionItem;

        /// <summary>
        /// False before the grid exists or when filtering has emptied the visible list.
        /// </summary>
        public bool HasCompletionItems => 
            this.completionsGV?.HasCompletionItems == true;




        private void Init(Action callWhenClosing)
        {
            this.ClientSize = new Size(300, 600);
            this.WindowStyle = WindowStyle.Utility;
            this.ShowActivated = false;

            completionsGV = new AutocompleteGridView
            {
                Border = BorderType.Line,
                Height = 200,
            };

            this.Content = new TableLayout() { Rows = { completionsGV } };

            // The flag is set before the callback runs, so the callback already sees it as true.
            this.Closing += (s, e) => {
                FormHasBeenClosed = true;
                callWhenClosing?.Invoke();
            };
        }
    }
}
