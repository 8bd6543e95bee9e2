/*
 * A borderless floating popup that shows signature help. A grid view object holds the items, the
 * active signature and the active parameter, but only the drawable is placed in the layout. The
 * drawable reads that state through a callback and is told to repaint after every call that
 * changes it. Closing the window sets a flag and calls the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Eto.Drawing;
using Eto.Forms;
using Ed.Common;

namespace Ed.Eto.forms {
    class SignatureHelpWindow : FloatingForm {
        /// <summary>
        /// Set as soon as the window starts closing, so owners can tell a closed popup from an open
        /// one.
        /// </summary>
        public bool FormHasBeenClosed;
        SignatureHelpGridView sigHelpGV;
        SignatureHelpDrawable sigHelpDw;
        /// <summary>
        /// Yields false when the grid view is null.
        /// </summary>
        public bool HasSignatureHelpItems => sigHelpGV?.HasSignatureHelpItems ?? false;

        public SignatureHelpWindow(Action callWhenClosing) => Init(callWhenClosing);

        public void SetWindowLocation(int x, int y) => Location = new Point(x,y);

        public void SetSignatureHelpItems(IList<SignatureHelpItem> sigHelpItems, (int line, int col) sigHelpProvidedPosition) {
            sigHelpGV.SetSignatureHelpItems(sigHelpItems, sigHelpProvidedPosition);
            Redraw();
        }

        public void SetActiveParameterIndex(int idx) {
            sigHelpGV.ActiveParameterIndex = idx;
            Redraw();
        }

        public (int line, int col) PositionWhenSigHelpProvided() => sigHelpGV.PositionWhenSigHelpProvided();

        public void NextSignature() {
            sigHelpGV.NextSignature();
            Redraw();
        }

        public void PreviousSignature() {
            sigHelpGV.PreviousSignature();
            Redraw();
        }

        (ObservableCollection<SignatureHelpItem> sigHelpItems, int activeSignature, int activeParameterIndex) getSigData() => (sigHelpGV.SignatureHelpItems, sigHelpGV.ActiveSignature, sigHelpGV.ActiveParameterIndex);

        void SetClientSize(int width, int height) => ClientSize = new Size(width, height);

        void Init(Action callWhenClosing) {
            // The drawable pulls the items, active signature and parameter through getSigData when
            // it draws. It also gets SetClientSize so it can resize the window.
            sigHelpDw = new SignatureHelpDrawable(getSigData, SetClientSize);

            ClientSize = new Size(600, 200);
            WindowStyle = WindowStyle.None;
            // The popup is shown without being activated, so keyboard focus stays where it was.
            ShowActivated = false;

            // The grid view only holds state here; the layout contains just the drawable.
            sigHelpGV = new SignatureHelpGridView();
            Content = new TableLayout {
                Rows = { sigHelpDw }
            };

            Closing += (s, e) => {
                FormHasBeenClosed = true;
                callWhenClosing?.Invoke();
            };
        }

        /// <summary>
        /// Invalidate schedules a repaint, so each change made through the methods above shows on
        /// the next paint.
        /// </summary>
        void Redraw() => sigHelpDw?.Invalidate();
    }
}
