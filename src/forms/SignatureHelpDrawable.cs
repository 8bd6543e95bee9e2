/*
 * Custom-draws signature help on each paint, using the signature list, active signature index and
 * active parameter index pulled from the supplied function. The first line reads "(n of m) name(",
 * then the parameters with the active one in bold, then ") ". The second line shows the signature
 * description. The third shows the active parameter's name in bold followed by its documentation.
 * Each horizontal position advances by the measured width of the text drawn before it.
 */
namespace Ed.Eto.forms
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using global::Eto.Drawing;
    using global::Eto.Forms;
    using global::Ed.Common;

    class SignatureHelpDrawable : Drawable
    {
        Func<(ObservableCollection<SignatureHelpItem>, int, int)> getSigDataFunc;
        Action<int, int> setClientSize;

        public SignatureHelpDrawable(
            Func<(ObservableCollection<SignatureHelpItem>, int, int)> getSigDataFunc,
            Action<int, int> setClientSize)
        {
            this.getSigDataFunc = getSigDataFunc;
            this.setClientSize = setClientSize;

            this.ClientSize = new Size(100, 20);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Fonts are created anew on every paint, at size 12.
            using var fontRegular = new Font(SystemFont.Default, 12);
            using var fontBold = new Font(fontRegular.Family, 12, FontStyle.Bold);


            var fBrackSpace = new FormattedText();
            fBrackSpace.Font = fontRegular;
            fBrackSpace.Text = ") ";

            float y = 2f;

            // activeSig must index into the list, and the signature label must contain "(" for the
            // Substring below.
            var (siglist, activeSig, activeParam) = getSigDataFunc();
            var shi = siglist[activeSig];
            // For activeSig 0 in a list of 3 this gives "(1 of 3) ".
            var label = $"({activeSig + 1} of {siglist.Count}) ";
            // For a label "f(int a, int b)" this takes "f"; the "(" is appended again below.
            var functionName = shi.label.Substring(0, shi.label.IndexOf("("));

            var fLabel = new FormattedText();
            fLabel.Font = fontRegular;
            fLabel.Text = label + functionName + "(";

            var fDesc = new FormattedText();
            fDesc.Font = fontRegular;
            fDesc.Text = shi.description;

            float x = 2f;
            e.Graphics.DrawText(fLabel, new PointF(x, y));

            x = x + fLabel.Measure().Width;

            var paramCount = 0;
            foreach (var p in shi.parameters)
            {
                var fParam = new FormattedText();
                fParam.Font = paramCount == activeParam ? fontBold : fontRegular;
                // Every parameter except the first gets a ", " prefix. Boldness is matched by
                // position, so an activeParam past the last parameter bolds none.
                fParam.Text = (paramCount == 0 ? "" : ", ") + p.label;

                e.Graphics.DrawText(fParam, new PointF(x, y));

                x = x + fParam.Measure().Width;
                paramCount++;
            }

            e.Graphics.DrawText(fBrackSpace, new PointF(x, y));
            var xWhenClosedParenHasBeenDrawn = x + fBrackSpace.Measure().Width;


            // The following lines start again at the left margin.
            x = 2f;
            // Each further line moves down by the first line's height plus a 2-pixel gap.
            y = y + fLabel.Measure().Height + 2; //trailing space
            e.Graphics.DrawText(fDesc, new PointF(x, y));
            y = y + fLabel.Measure().Height + 2; //trailing space


            if (shi.parameters.Count > 0)
            {
                // Keeps the second word of a two-word label, e.g. "int count" gives "count"; any
                // other label gives its first word, e.g. "count" stays "count".
                Func<string, string> paramDisplayText = (lbl) =>
                {
                    string[] mps = lbl.Split(' ');
                    if (mps.Length != 2)
                        return mps[0];
                    else
                        return mps[1];
                };
                // Clamps the index so an out-of-range active parameter shows the last one;
                // activeParam 5 with 2 parameters gives index 1.
                var shownParamIdx = Math.Min(activeParam, shi.parameters.Count - 1);

                var fActiveParam = new FormattedText();
                fActiveParam.Font = fontBold;
                fActiveParam.Text = paramDisplayText(shi.parameters[shownParamIdx].label);
                e.Graphics.DrawText(fActiveParam, new PointF(x, y));
                x = x + fActiveParam.Measure().Width;

                Func<string, string> documentationDisplayText = (doc) =>
                {
                    return doc;
                };

                var fActiveDoc = new FormattedText();
                fActiveDoc.Font = fontRegular;
                // The documentation is drawn directly after the bold name, with no gap added.
                fActiveDoc.Text = documentationDisplayText(shi.parameters[shownParamIdx].documentation);
                e.Graphics.DrawText(fActiveDoc, new PointF(x, y));
            }



        }
    }
}
