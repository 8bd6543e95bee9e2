/*
 * Checks diagnostics, actions, events and font zoom on the fixture's shared editor. Each test
 * drives the editor on the Eto thread through EdFixture.Run. It checks Monaco state by evaluating
 * JavaScript strings in the page, using WaitFor where the page updates later. The zoom checks send
 * real key presses with xdotool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class EditorTests {
        readonly EdFixture f;
        readonly Ed ed;
        public EditorTests(EdFixture f) => (this.f, ed) = (f, f.Ed);

        /// <summary>
        /// Each marker owned by 'ed' becomes [message, severity, start line, end column].
        /// </summary>
        const string markers = "JSON.stringify(monaco.editor.getModelMarkers({ owner: 'ed' }).map(m => [m.message, m.severity, m.startLineNumber, m.endColumn]))";

        [Fact]
        public async Task Diagnostics() {
            // The third and sixth numbers come back as start line and end column. Error, Warning,
            // Information and Hint become Monaco severities 8, 4, 2 and 1.
            var diagnostics = new List<(string, DiagnosticSeverity, int, int, int, int)> {
                ("bad", DiagnosticSeverity.Error, 1, 1, 1, 6), ("odd", DiagnosticSeverity.Warning, 2, 2, 1, 3),
                ("note", DiagnosticSeverity.Information, 2, 2, 3, 4), ("hint", DiagnosticSeverity.Hint, 1, 1, 1, 2)
            };
            await EdFixture.Run(async () => {
                await ed.SetTextAsync("alpha = 1\nal");
                await ed.AddDiagnosticsAsync(diagnostics, true);
            });
            Assert.Equal("[[\"bad\",8,1,6],[\"odd\",4,2,3],[\"note\",2,2,4],[\"hint\",1,1,2]]", await f.Eval(markers));
            await EdFixture.Run(() => ed.ClearDiagnosticsAsync());
            Assert.Equal("[]", await f.Eval(markers));

            await EdFixture.Run(async () => {
                await ed.SetAndRevealCursorPositionAsync(2, 3);
                ed.Focus();
                await ed.TriggerActionAsync("editor.action.triggerSuggest");
            });
            Assert.Equal("true", await f.WaitFor("!!document.querySelector('.suggest-widget.visible')"));
            await EdFixture.Run(async () => {
                Assert.True(await ed.GetCodeCompletionWindowIsVisibleAsync());
                // With the completion list open, adding with true leaves no markers. Adding with
                // false at the next step, while the list is still open, does add them, as the two
                // assertions show.
                await ed.AddDiagnosticsAsync(diagnostics, true);
            });
            Assert.Equal("[]", await f.Eval(markers));
            await EdFixture.Run(async () => {
                await ed.AddDiagnosticsAsync(diagnostics.GetRange(0, 1), false);
                await ed.TriggerActionAsync("hideSuggestWidget");
                Assert.False(await ed.GetCodeCompletionWindowIsVisibleAsync());
            });
            Assert.Equal("[[\"bad\",8,1,6]]", await f.Eval(markers));
            await EdFixture.Run(() => ed.ClearDiagnosticsAsync());
        }

        [Fact]
        public async Task ActionsAndEdCommands() {
            await EdFixture.Run(async () => {
                var actions = await ed.GetSupportedActionsAsync();
                // Ed's own commands are listed with the same string as both tuple items.
                Assert.Contains(actions, a => a.Item1 == "editor.action.commentLine");
                foreach (var command in new[] { "ShowDevTools", "ToggleVimMode", "SayHello", "ScreenTopLeftCoordinates" }) {
                    Assert.Contains((command, command), actions);
                }
                await ed.SetTextAsync("x = 1\ny = 2");
                await ed.SetAndRevealCursorPositionAsync(2, 1);
                await ed.TriggerActionAsync("editor.action.commentLine");
                Assert.Equal("x = 1\n# y = 2", await ed.GetTextAsync());
                await ed.TriggerActionAsync("ToggleVimMode");
            });
            Assert.Equal("true", await f.WaitFor("!!ed.vimMode && document.getElementById('vimStatus').textContent.length > 0"));
            await EdFixture.Run(() => ed.TriggerActionAsync("ToggleVimMode"));
            Assert.Equal("true", await f.WaitFor("!ed.vimMode"));
        }

        [Fact]
        public async Task ContentChangedAndContextMenuEvents() {
            var changes = new List<ContentChangedEventArgs>();
            var contextMenu = new TaskCompletionSource<ContextMenuEventArgs>();
            // The handler is named so it can be removed at the end, because the shared editor
            // outlives this test.
            System.EventHandler<ContentChangedEventArgs> onChanged = (s, e) => changes.Add(e);
            await EdFixture.Run(async () => {
                ed.ContentChanged += onChanged;
                ed.ContextMenu += (s, e) => contextMenu.TrySetResult(e);
                await ed.SetTextAsync("one\ntwo");
                await ed.InsertTextAsync("X", 2, 2);
                await ed.ExecuteScriptAsync("ed.editor.setSelection(new monaco.Range(1, 2, 2, 3))");
            });
            await f.WaitFor("true");
            Assert.Equal((2, 2, 2, 2, 0, "X"), changes[^1].Changes[0]);
            Assert.Equal("one\ntwo", changes[^2].Changes[0].InsertText);
            // A real click moves the cursor, so the selection is set again before the context menu
            // event is sent.
            await f.ClickAt("(r => ({ x: r.left + 40, y: r.top + 5 }))(document.querySelector('.view-lines').getBoundingClientRect())");
            await EdFixture.Run(() => ed.ExecuteScriptAsync("ed.editor.setSelection(new monaco.Range(1, 2, 2, 3))"));
            // The comma expression makes the script return 1 instead of the dispatch result.
            await f.Eval("document.querySelector('.view-lines').dispatchEvent(new MouseEvent('contextmenu', { bubbles: true, clientX: 60, clientY: 10 })), 1");
            var e = await contextMenu.Task.WaitAsync(System.TimeSpan.FromSeconds(5));
            Assert.Equal((1, 2, 2, 3), (e.StartLine, e.StartCharacter, e.EndLine, e.EndCharacter));
            await EdFixture.Run(() => { ed.ContentChanged -= onChanged; return Task.CompletedTask; });
        }

        [Fact]
        public async Task FontZoomKeys() {
            await EdFixture.Run(() => ed.SetTextAsync("x = 1"));
            await f.ClickText(1, 2);
            await EdFixture.Xdotool("key", "ctrl+shift+equal");
            // Each zoom key moves the size by one: up to 15, two steps down to 13, then up to 14.
            Assert.Equal("true", await f.WaitFor("ed.editor.getOption(monaco.editor.EditorOption.fontSize) === 15"));
            await EdFixture.Xdotool("key", "ctrl+minus", "ctrl+minus");
            Assert.Equal("true", await f.WaitFor("ed.editor.getOption(monaco.editor.EditorOption.fontSize) === 13"));
            await EdFixture.Xdotool("key", "ctrl+shift+alt+Right");
            Assert.Equal("true", await f.WaitFor("ed.editor.getOption(monaco.editor.EditorOption.fontSize) === 14"));
        }
    }
}
