/*
 * Checks completions and diagnostics from a language server connected on port 3000, using a
 * separate Ed and form given a file name. The local waitFor polls the page up to 100 times, 200 ms
 * apart, and reports whether the expression ever became true.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Xunit;

namespace Ed.Eto.Tests {
    // Needs the language server proxy on port 3000 (see README): .ci/run starts it.
    [Collection("Ed")]
    public class LanguageServerTests {
        [Fact]
        public async Task CompletionsAndDiagnosticsFromTheServer() {
            Ed ed = null;
            Form form = null;
            async Task<bool> waitFor(string expression) {
                for (var i = 0; i < 100; i++) {
                    if (await EdFixture.Run(() => ed.ExecuteScriptAsync($"return {expression}")) == "true") return true;
                    await Task.Delay(200);
                }
                return false;
            }
            await EdFixture.Run(async () => {
                ed = new Ed("python", "import os\nos.pa", fileName: "/tmp/ed_language_server_test.py");
                form = new Form { ClientSize = new global::Eto.Drawing.Size(600, 400), Content = ed };
                form.Show();
                await ed.ConnectToLanguageServerAsync(3000, "python");
                await ed.SetAndRevealCursorPositionAsync(2, 6);
                ed.Focus();
            });
            await Task.Delay(3000);
            await EdFixture.Run(() => ed.TriggerActionAsync("editor.action.triggerSuggest"));
            // After "os.pa", the server's suggestion list should include path.
            Assert.True(await waitFor("[...document.querySelectorAll('.suggest-widget .monaco-list-row .label-name')].some(l => l.textContent === 'path')"));
            await EdFixture.Run(() => ed.SetTextAsync("x: int = \"s\"\n"));
            Assert.True(await waitFor("monaco.editor.getModelMarkers({ owner: 'languageServer' }).some(m => m.startLineNumber === 1 && m.severity === 8)"));
            await EdFixture.Run(() => { form.Close(); return Task.CompletedTask; });
        }
    }
}
