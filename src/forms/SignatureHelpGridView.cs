/*
 * Keeps signature help items in an observable collection that serves as the grid's data store. It
 * also tracks an active signature index, an active parameter index and the position at which help
 * was provided. Setting items resets both indexes. Setting the active parameter may switch to the
 * first signature that has enough parameters. Next and previous cycle through signatures with
 * wraparound. The single column formats the active signature for every row.
 */
namespace Ed.Eto.forms
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using global::Eto.Forms;
    using global::Ed.Common;

    class SignatureHelpGridView : GridView
    {
        (int, int) sigHelpProvidedPosition;


        int activeSignature;

        ObservableCollection<SignatureHelpItem> signatureHelpItems;
        public bool HasSignatureHelpItems => 
            this.signatureHelpItems != null && signatureHelpItems.Count > 0;


        /// <summary>
        /// The position becomes (0, 0) and is replaced only by non-empty input. Empty or null input
        /// clears the items but leaves both indexes unchanged.
        /// </summary>
        public void SetSignatureHelpItems(IList<SignatureHelpItem> signatureHelpItems, (int, int) sigHelpProvidedPosition)
        {
            this.sigHelpProvidedPosition = (0, 0);
            this.signatureHelpItems.Clear();
            if (signatureHelpItems != null && signatureHelpItems.Count > 0)
            {
                this.sigHelpProvidedPosition = sigHelpProvidedPosition;
                foreach (var shi in signatureHelpItems)
                {
                    this.signatureHelpItems.Add(shi);
                }
            }

            if (signatureHelpItems != null && signatureHelpItems.Count > 0)
            {
                activeSignature = 0;
                activeParameterIndex = 0;
                redraw();
            }

        }

        /// <summary>
        /// Returns (0, 0) after an empty or null set.
        /// </summary>
        public (int, int) PositionWhenSigHelpProvided() => this.sigHelpProvidedPosition;



        int activeParameterIndex;
        public int ActiveParameterIndex 
        {
            get => activeParameterIndex;
            set => SetActiveParameterIndex(value);
        }

        /// <summary>
        /// Requires at least one item. If the active signature has too few parameters for idx, it
        /// switches to the first one that has enough. For example, with idx 1 a one-parameter
        /// signature gives way to the first signature with two or more. If none has enough, the
        /// signature stays and the index is stored anyway.
        /// </summary>
        void SetActiveParameterIndex(int idx)
        {
            activeParameterIndex = idx;
            if (this.signatureHelpItems[this.activeSignature].parameters.Count < idx + 1 
                && AtLeastOneSigHas_N_Params(idx + 1))
            {
                activeSignature = FirstSignatureIdxThatHasAtLeast_N_Params(idx + 1);
            }
            redraw();
        }

        bool AtLeastOneSigHas_N_Params(int n) => 
            this.signatureHelpItems.Any(shi => shi.parameters.Count >= n);

        /// <summary>
        /// With no match, FirstOrDefault gives (0, 0) and the result would be 0; the only caller
        /// checks first that a match exists.
        /// </summary>
        int FirstSignatureIdxThatHasAtLeast_N_Params(int n)
        {
            return 
                this.signatureHelpItems.Select((shi, idx) => (shi.parameters.Count, idx)).Where(t => t.Item1 >= n).FirstOrDefault().Item2;
        }

        void redraw() => redraw(activeSignature, activeParameterIndex);

        void redraw(int sigIdx, int paramIdx)
        {
        }

        public void NextSignature()
        {
            if (this.signatureHelpItems.Count > 0)
            {
                // With 3 signatures, index 2 wraps to 0.
                this.activeSignature = (this.activeSignature == this.signatureHelpItems.Count - 1)
                    ? 0 
                    : this.activeSignature + 1;
                redraw();
            }
        }

        public void PreviousSignature()
        {
            if (this.signatureHelpItems.Count > 0)
            {
                // Index 0 wraps to the last signature.
                this.activeSignature = (this.activeSignature == 0) 
                    ? this.signatureHelpItems.Count - 1 
                    : this.activeSignature - 1;
                redraw();
            }
        }

        public SignatureHelpGridView()
        {
            this.signatureHelpItems = new ObservableCollection<SignatureHelpItem>();
            base.DataStore = this.signatureHelpItems;
            
            // The binding ignores the row item and formats the active signature, reading the index
            // fields when the cell is evaluated.
            base.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell
                {
                    Binding = Binding.Property((SignatureHelpItem shi) => sigToFormattedString(this.activeSignature, this.activeParameterIndex))
                },
                AutoSize = true,
                Editable = false,
                Resizable = true,
                Sortable = false,

            });
        }

        public int ActiveSignature => this.activeSignature;

        public ObservableCollection<SignatureHelpItem> SignatureHelpItems => signatureHelpItems;

        /// <summary>
        /// With 2 signatures, active 0, and parameter index 3 on a two-parameter signature, the
        /// output is "(1 of 2) label:…, desc:…" followed by a line "(2 of 2) b \"doc\"". Both the
        /// position and the text are clamped to the last parameter.
        /// </summary>
        string sigToFormattedString(int activeSignature, int activeParameter)
        {
            var sig = this.signatureHelpItems[activeSignature];
            var activeParamStr = "";
            if (sig.parameters.Count > 0)
            {
                activeParamStr = sig.parameters
                    .Select(p => p.label + " \"" + p.documentation + "\"")
                    .ToList()[System.Math.Min(activeParameter, sig.parameters.Count - 1)];

                activeParamStr = $"({System.Math.Min(this.activeParameterIndex + 1, sig.parameters.Count)} of {sig.parameters.Count}) "
                    + activeParamStr;
            }

            return $"({activeSignature + 1} of {signatureHelpItems.Count}) " +
                $"label:{sig.label}, desc:{sig.description}\n" +
                 $"{activeParamStr}";
        }
    }
}
