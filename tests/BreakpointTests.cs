/*
 * Checks breakpoint calls and events, and break and error line markings, on the fixture's shared
 * editor. Editor calls run on the Eto thread through EdFixture.Run, and page state comes back as
 * JavaScript results. Breakpoint changes are recorded from BreakpointsChanged, and one breakpoint
 * is added by a real click in the glyph margin.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Ed.Eto.Tests {
    /// <summary>
    /// The shared fixture keeps breakpoints between tests, which is why the first test clears them
    /// at its start and at its end.
    /// </summary>
    [Collection("Ed")]
    public class BreakpointTests {
        readonly EdFixture f;
        readonly Ed ed;
        public BreakpointTests(EdFixture f) => (this.f, ed) = (f, f.Ed);

        [Fact]
        public async Task Breakpoints() {
            var changes = new List<BreakpointsChangedEventArgs>();
            await EdFixture.Run(async () => {
                ed.BreakpointsChanged += (s, e) => changes.Add(e);
                await ed.ClearAllBreakpointsAsync();
                await ed.SetTextAsync("a\nb\nc\nd\ne");
                await ed.SetBreakpointAsync(2);
                await ed.SetDisabledBreakpointAsync(4);
                await ed.SetAndRevealCursorPositionAsync(5, 1);
                await ed.ToggleBreakpointAsync();
                await ed.ToggleBreakpointAsync(2);
                await ed.ToggleBreakpointAsync(1);
                Assert.Equal(new List<(int, bool)> { (1, false), (4, true), (5, false) }, await ed.GetBreakpointsAsync());
                await ed.InsertTextAsync("new\n", 3, 1);
                Assert.Equal(new List<int> { 1, 5, 6 }, await ed.GetBreakpointLineNumbersAsync());
                await ed.ClearBreakpointAsync(5);
                Assert.Equal(new List<int> { 1, 6 }, await ed.GetBreakpointLineNumbersAsync());
            });
            await f.WaitFor("true");
            Assert.Equal(new List<(int, bool)> { (1, true), (6, true) }, changes[^1].Breakpoints);
            Assert.Equal(new List<(int, bool)> { (2, true), (4, false) }, changes[^5].Breakpoints);
            await f.ClickAt("(r => ({ x: r.left + 8, y: r.top + 3 * ed.editor.getOption(monaco.editor.EditorOption.lineHeight) - 5 }))" +
                            "(document.querySelector('.glyph-margin').getBoundingClientRect())");
            Assert.Equal("true", await f.WaitFor("JSON.stringify(ed.GetBreakpointLineNumbers()) === '[1,3,6]'"));
            Assert.Equal(new List<int> { 1, 3, 6 }, changes[^1].BreakpointLineNumbers);
            await EdFixture.Run(async () => {
                await ed.ClearAllBreakpointsAsync();
                Assert.Empty(await ed.GetBreakpointsAsync());
            });
        }

        /// <summary>
        /// Lists glyph-margin and after-content decorations as sorted "line text" strings. A glyph
        /// decoration gives its class. An after-content decoration gives the CSS content of the
        /// style rule named by its second class, which is the inline message.
        /// </summary>
        const string decorations = "JSON.stringify(ed.editor.getModel().getAllDecorations().filter(d => d.options.glyphMarginClassName || d.options.afterContentClassName)" +
            ".map(d => d.range.startLineNumber + ' ' + (d.options.glyphMarginClassName || JSON.parse(/content: (\".*?\");/.exec([...document.querySelectorAll('style')].map(s => s.textContent).find(t => t.startsWith('.' + d.options.afterContentClassName.split(' ')[1] + '::')))[1]))).sort())";

        [Fact]
        public async Task BreakAndErrorLines() {
            var clicked = new TaskCompletionSource<ErrMsgClickedEventArgs>();
            await EdFixture.Run(async () => {
                ed.BreakpointSupportEnabled = false;
                ed.ErrMsgClicked += (s, e) => clicked.TrySetResult(e);
                await ed.SetTextAsync("a = 1\nb = 2\nc = 3\nd = 4");
                await ed.BreakOnLineAsync(1);
                // With 10, the inline message shows its first 10 characters and an ellipsis, as
                // with 9 for NameError below. The string overload shows "KeyError" whole.
                await ed.BreakOnLineWithExceptionAsync(2, "ValueError: bad value", 10);
                await ed.BreakOnLineWithExceptionAsync(3, "KeyError", "the key is missing");
                await ed.ErrorOnLineAsync(4, "NameError: name 'x' is not defined", 9);
            });
            Assert.Equal("[\"1 codicon codicon-debug-stackframe ed-debug-icon\",\"2 ValueError…\",\"2 codicon codicon-debug-stackframe ed-debug-icon\"," +
                         "\"3 KeyError\",\"3 codicon codicon-debug-stackframe ed-debug-icon\"," +
                         "\"4 NameError…\",\"4 codicon codicon-error ed-error-icon\"]", await f.Eval(decorations));
            await f.ClickAt("(r => ({ x: r.left + 20, y: r.top + r.height / 2 }))(document.querySelector('.ed-msg').getBoundingClientRect())");
            var e = await clicked.Task.WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.Equal((2, "ValueError: bad value"), e.Info);
            await EdFixture.Run(async () => {
                await ed.CancelBreakOnLineAsync(2);
                await ed.CancelErrorOnLineAsync(3);
            });
            Assert.Equal("[\"1 codicon codicon-debug-stackframe ed-debug-icon\",\"3 KeyError\",\"3 codicon codicon-debug-stackframe ed-debug-icon\"," +
                         "\"4 NameError…\",\"4 codicon codicon-error ed-error-icon\"]", await f.Eval(decorations));
            await EdFixture.Run(async () => {
                await ed.CancelBreakOnLineAsync();
                await ed.CancelErrorOnAllLinesAsync();
                ed.BreakpointSupportEnabled = true;
            });
            Assert.Equal("[]", await f.Eval(decorations));
        }
    }
}
