/*
 * Checks that completion, signature help and hover callbacks registered from C# receive the code,
 * the offset and the trigger character, and that their results appear in Monaco's suggest,
 * parameter hints and hover widgets. Each scenario first calls start. That disposes and clears the
 * providers held in the page's ed.providers, hides the suggest widget and turns off word-based
 * completion, so only the registered results can fill the list. It then sets the text and places
 * the cursor at its end. Results are read back from the widgets' DOM.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class ProviderTests {
        readonly EdFixture f;
        readonly Ed ed;
        public ProviderTests(EdFixture f) => (this.f, ed) = (f, f.Ed);

        /// <summary>
        /// Label names are joined with '|' so that the order and contents of the list can be
        /// compared as one string, such as "path|sep".
        /// </summary>
        const string rows = "[...document.querySelectorAll('.suggest-widget .monaco-list-row')].map(r => r.querySelector('.label-name').textContent).join('|')";

        async Task start(string text) {
            // The trailing ", 1" makes the comma expression evaluate to 1 instead of the forEach
            // result.
            await f.Eval("Object.values(ed.providers).forEach(p => p.dispose()), ed.providers = {}, ed.editor.trigger('ed', 'hideSuggestWidget'), 1");
            await EdFixture.Run(async () => {
                ed.WordBasedAutoCompleteIsEnabled = false;
                await ed.SetTextAsync(text);
                // Column text.Length + 1 is just past the last character; for "os." that is column
                // 4.
                await ed.SetAndRevealCursorPositionAsync(1, text.Length + 1);
                ed.Focus();
            });
        }

        [Fact]
        public async Task CompletionFunctionsReachTheList() {
            var calls = new List<(string, int, char)>();
            await start("os.");
            await EdFixture.Run(async () => {
                await ed.RegisterGetCompletionsAsync((code, offset, trigger) => {
                    calls.Add((code, offset, trigger));
                    return Task.FromResult(new List<string> { "path", "sep" });
                });
                await ed.TriggerActionAsync("editor.action.triggerSuggest");
            });
            Assert.Equal("true", await f.WaitFor(rows + ".includes('path')"));
            // Opening the list through the action passes '\0' as the trigger, and the offset 3 is
            // the end of "os.".
            Assert.Equal(("os.", 3, '\0'), calls[0]);

            await start("x = os");
            // '.' is registered as a trigger character, so typing '.' after "os" opens the list,
            // and the callback sees offset 7 and '.'.
            await EdFixture.Run(() => ed.RegisterProvideCompletionsAsync((code, offset, trigger) => {
                calls.Add((code, offset, trigger));
                return Task.FromResult(new List<string> { "getcwd" });
            }, new List<char> { '.' }));
            await f.ClickText(1, 7);
            await EdFixture.Xdotool("type", ".");
            Assert.Equal("true", await f.WaitFor(rows + " === 'getcwd'"));
            // calls[^1] takes the most recent call, because earlier tests in this method have
            // already appended entries.
            Assert.Equal(("x = os.", 7, '.'), calls[^1]);
        }

        [Fact]
        public async Task CompletionKindsAndDocs() {
            await start("os.");
            await EdFixture.Run(async () => {
                // The second callback maps a label to a detail and a documentation string; the
                // kind strings pick the icons, so "Module" gives codicon-symbol-module on the
                // focused first row.
                await ed.RegisterProvideCompletionsWithCompletionItemKindsAsync(
                    (code, offset, trigger) => Task.FromResult(new List<(string, string)> { ("path", "Module"), ("sep", "Variable") }),
                    label => Task.FromResult(($"{label} detail", $"{label} docs")));
                await ed.TriggerActionAsync("editor.action.triggerSuggest");
            });
            Assert.Equal("true", await f.WaitFor(rows + ".includes('path|sep')"));
            Assert.Equal("true", await f.WaitFor("document.querySelector('.suggest-widget .monaco-list-row.focused .codicon-symbol-module') !== null"));

            Assert.Equal("true", await f.WaitFor("document.querySelector('.suggest-widget .monaco-list-row.focused .details-label').textContent === 'path detail'"));
            await start("os.");
            await EdFixture.Run(async () => {
                // Registered without the detail callback, with only the kind list.
                await ed.RegisterProvideCompletionsWithCompletionItemKindsAsync(
                    (code, offset, trigger) => Task.FromResult(new List<(string, string)> { ("getcwd", "Function") }));
                await ed.TriggerActionAsync("editor.action.triggerSuggest");
            });
            Assert.Equal("true", await f.WaitFor("document.querySelector('.suggest-widget.visible .codicon-symbol-function') !== null"));
        }

        [Fact]
        public async Task SignatureHelpAndHover() {
            await start("f(1, ");
            await EdFixture.Run(async () => {
                await ed.RegisterProvideSignatureHelpAsync((code, offset) => Task.FromResult<(int, int, IList<(int, string, string, IList<(string, string)>)>)>(
                    (1, 0, new List<(int, string, string, IList<(string, string)>)> {
                        (0, "adds two numbers", "f(a, b)", new List<(string, string)> { ("the first", "a"), ("the second", "b") })
                    })));
                await ed.RegisterProvideHoverInfoAsync((code, offset) => Task.FromResult(new List<string> { $"f at {offset}", "adds two numbers" }));
                await ed.TriggerActionAsync("editor.action.triggerParameterHints");
            });
            // The cursor sits after "f(1, ", and the active parameter label is expected to be "b".
            Assert.Equal("true", await f.WaitFor("document.querySelector('.parameter-hints-widget.visible .parameter.active')?.textContent === 'b'"));
            await EdFixture.Run(async () => {
                await ed.SetAndRevealCursorPositionAsync(1, 1);
                await ed.TriggerActionAsync("editor.action.showHover");
            });
            // The two hover strings render next to each other, and offset 0 comes from placing the
            // cursor at 1,1.
            Assert.Equal("true", await f.WaitFor("[...document.querySelectorAll('.monaco-hover-content')].some(h => h.textContent.includes('f at 0adds two numbers'))"));
        }
    }
}
