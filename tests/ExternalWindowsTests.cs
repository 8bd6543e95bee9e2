/*
 * Checks the external completion and signature-help windows, along with the helper rules and grid
 * views behind them. The window test builds a separate Ed and form and feeds it fixed providers.
 * It types real keys with xdotool, pauses for the windows to update, and reads private window
 * fields by reflection. The other two tests call Functions and the grid views directly.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Ed.Common;
using Eto.Forms;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class ExternalWindowsTests {
        readonly EdFixture f;
        public ExternalWindowsTests(EdFixture f) => this.f = f;

        /// <summary>
        /// Reads a non-public instance field by name. A missing name makes GetField return null,
        /// and the call then throws.
        /// </summary>
        static T field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public async Task CompletionAndSignatureHelpWindows() {
            Ed ed = null;
            Form form = null;
            var completions = new List<CompletionItem> {
                new CompletionItem { label = "path", kind = "Module", sortText = "1" }, new CompletionItem { label = "pardir", kind = "Variable", sortText = "2" },
                new CompletionItem { label = "sep", kind = "Variable", sortText = "3" }
            };
            await EdFixture.Run(async () => {
                // The static switch is set only around this constructor and reset right after, so
                // editors made later keep it off.
                Ed.UseExternalAC = true;
                Ed.Triggers = new List<(char, bool)> { ('.', true) };
                ed = new Ed("python");
                Ed.UseExternalAC = false;
                form = new Form { ClientSize = new global::Eto.Drawing.Size(600, 300), Content = ed };
                form.Show();
                // Every request gets a fresh copy of the same three items, whatever its arguments.
                await ed.RegisterProvideCompletionsWithExtWindowsAsync((code, offset, line, column, trigger) => Task.FromResult(new List<CompletionItem>(completions)), null);
                await ed.RegisterProvideSignatureHelpWithExtWindowsAsync((code, offset) => Task.FromResult<(int, int, IList<(int, string, string, IList<(string, string)>)>)>(
                    (1, 0, new List<(int, string, string, IList<(string, string)>)> { (0, "adds", "f(a, b)", new List<(string, string)> { ("first", "a"), ("second", "b") }) })));
                await ed.SetTextAsync("x");
            });
            var origin = await EdFixture.Run(() => Task.FromResult(ed.PointToScreen(new global::Eto.Drawing.PointF(0, 0))));
            await EdFixture.Xdotool("mousemove", ((int)origin.X + 100).ToString(), ((int)origin.Y + 8).ToString(), "click", "1");
            await EdFixture.Xdotool("key", "End", "Return");
            await EdFixture.Xdotool("type", "os.");
            await Task.Delay(500);
            var window = await EdFixture.Run(() => Task.FromResult(field<forms.AutocompleteWindow>(ed, "extAutocompleteWindow")));
            Assert.True(await EdFixture.Run(() => Task.FromResult(window.Visible && window.HasCompletionItems)));
            // "pa" keeps path and pardir. Path, with sortText "1", is selected, and Down then Tab
            // accepts pardir.
            await EdFixture.Xdotool("type", "pa");
            await Task.Delay(500);
            Assert.Equal("path", await EdFixture.Run(() => Task.FromResult(window.SelectedCompletionItem.label)));
            await EdFixture.Xdotool("key", "Down", "Tab");
            await Task.Delay(500);
            Assert.Equal("x\nos.pardir", await EdFixture.Run(() => ed.GetTextAsync()));

            await EdFixture.Xdotool("key", "Return");
            // After "f(1, " the active parameter is the second one, index 1.
            await EdFixture.Xdotool("type", "f(1, ");
            await Task.Delay(800);
            var sigWindow = await EdFixture.Run(() => Task.FromResult(field<forms.SignatureHelpWindow>(ed, "extSigHelpWindow")));
            Assert.True(await EdFixture.Run(() => Task.FromResult(sigWindow.Visible && sigWindow.HasSignatureHelpItems)));
            Assert.Equal(1, await EdFixture.Run(() => Task.FromResult(field<forms.SignatureHelpGridView>(sigWindow, "sigHelpGV").ActiveParameterIndex)));
            // A call on another line whose "(" is at the same column is asked for anew.
            await EdFixture.Xdotool("key", "End", "Return");
            await EdFixture.Xdotool("type", "g(2, ");
            await f.ClickText(3, 5, ed);
            await Task.Delay(800);
            Assert.Equal(3, await EdFixture.Run(() => Task.FromResult(sigWindow.PositionWhenSigHelpProvided().line)));
            await EdFixture.Run(() => { form.Close(); return Task.CompletedTask; });
        }

        [Fact]
        public void FunctionsRules() {
            var triggers = new[] { '.' };
            // Column 6 is 1-based, so the first five characters are returned.
            Assert.Equal("os.pa", Functions.LineTextToCursor("os.path", 6));
            Assert.Equal("pa", Functions.TextToFilterCompletionItems("x = os.pa", triggers));
            Assert.Equal("", Functions.TextToFilterCompletionItems("os.", triggers));
            // "pa" spans 1-based columns 8 and 9 of "x = os.pa", so the range runs from 8 to 10
            // with the end exclusive.
            Assert.Equal((8, 10), Functions.RangeToReplaceWithCompletionItem("x = os.pa", triggers, "Tab"));
            // Only a single character after the '.' counts as the first input.
            Assert.True(Functions.KeyIsFirstInputAfterTriggerChar("os.p", triggers, "p"));
            Assert.False(Functions.KeyIsFirstInputAfterTriggerChar("os.pa", triggers, "a"));
            // A Backspace that removed the '.' reports it, while removing "p" reports nothing.
            Assert.Equal((true, '.'), Functions.DidBackspaceOverTriggerChar("os.", "os", triggers, "Backspace"));
            Assert.Equal((false, '\0'), Functions.DidBackspaceOverTriggerChar("os.p", "os.", triggers, "Backspace"));
            // The 2 counts the top-level commas in f's arguments, leaving out the commas inside
            // [1, 2] and the closed g(3). In "f(1) + 2" every call is closed.
            Assert.Equal((true, 3, 2), Functions.IsCursorInSignatureWithData("x(f([1, 2], g(3), ", 18));
            Assert.Equal((false, 0, 0), Functions.IsCursorInSignatureWithData("f(1) + 2", 8));
        }

        [Fact]
        public async Task GridViews() {
            await EdFixture.Run(() => {
                var grid = new forms.AutocompleteGridView();
                grid.SetCompletionItems(new List<CompletionItem> {
                    new CompletionItem { label = "print" }, new CompletionItem { label = "private" }, new CompletionItem { label = "pop" } });
                // Only print and private match "PRI". Next and Previous move between them, and the
                // second Next wraps back to print.
                grid.FilterCompletionItems("PRI", true);
                grid.NextSelectedItem();
                Assert.Equal("private", grid.SelectedCompletionItem.label);
                grid.NextSelectedItem();
                Assert.Equal("print", grid.SelectedCompletionItem.label);
                grid.PreviousSelectedItem();
                Assert.Equal("private", grid.SelectedCompletionItem.label);
                grid.FilterCompletionItems("x", false);
                Assert.False(grid.HasCompletionItems);

                var sig = new forms.SignatureHelpGridView();
                var one = new SignatureHelpItem { label = "f(a)", parameters = { new SignatureHelpParameterItem { label = "a" } } };
                var two = new SignatureHelpItem { label = "f(a, b)", parameters = { new SignatureHelpParameterItem { label = "a" }, new SignatureHelpParameterItem { label = "b" } } };
                // With two signatures, Next from index 1 wraps to 0 and Previous returns to 1.
                sig.SetSignatureHelpItems(new List<SignatureHelpItem> { one, two }, (1, 2));
                sig.ActiveParameterIndex = 1;
                Assert.Equal(1, sig.ActiveSignature);
                sig.NextSignature();
                Assert.Equal(0, sig.ActiveSignature);
                sig.PreviousSignature();
                Assert.Equal(1, sig.ActiveSignature);
                return Task.CompletedTask;
            });
        }
    }
}
