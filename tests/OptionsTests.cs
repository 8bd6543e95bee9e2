/*
 * Checks that settings assigned on the C# side show up as Monaco editor or model options in the
 * page, and that the indentation, folding, theme and language calls change the editor as expected.
 * Each test changes state inside EdFixture.Run and then compares the text output of JavaScript
 * expressions, often JSON-stringified, with expected strings. Every test in the "Ed" collection
 * uses the same instance taken from the fixture, so state carries over between tests. For that
 * reason OptionsReachThePage ends by switching whitespace, minimap and the vertical scrollbar off
 * and line numbers and suggestions back on, and tests set their own text before relying on it.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class OptionsTests {
        readonly EdFixture f;
        readonly Ed ed;
        public OptionsTests(EdFixture f) => (this.f, ed) = (f, f.Ed);

        /// <summary>
        /// JSON.stringify keeps string results quoted, so option("fontFamily") is compared with
        /// "\"monospace\"", quotes included, while numbers come back bare, such as "20".
        /// </summary>
        string option(string name) => $"JSON.stringify(ed.editor.getOption(monaco.editor.EditorOption.{name}))";

        [Fact]
        public async Task OptionsReachThePage() {
            await EdFixture.Run(async () => {
                ed.WhitespaceVisible = true;
                ed.LineNumbersEnabled = false;
                ed.FontFamily = "monospace";
                ed.FontSize = 20;
                ed.MinimapEnabled = true;
                ed.VerticalScrollbarEnabled = true;
                ed.VerticalScrollbarWidth = 15;
                ed.WordBasedAutoCompleteIsEnabled = false;
                ed.QuickSuggestionsIsEnabled = false;
                await ed.SetIndentationGuidesVisibleAsync(false);
                // Setting the value both ways shows that the getter follows each change rather
                // than returning a fixed value.
                Assert.False(await ed.GetIndentationGuidesVisibleAsync());
                await ed.SetIndentationGuidesVisibleAsync(true);
                Assert.True(await ed.GetIndentationGuidesVisibleAsync());
            });
            // WhitespaceVisible = true is expected to appear as renderWhitespace "all".
            Assert.Equal("\"all\"", await f.Eval(option("renderWhitespace")));
            // With LineNumbersEnabled = false, the renderType field of the lineNumbers option is
            // expected to be 0.
            Assert.Equal("0", await f.Eval("ed.editor.getOption(monaco.editor.EditorOption.lineNumbers).renderType"));
            Assert.Equal("\"monospace\"", await f.Eval(option("fontFamily")));
            Assert.Equal("20", await f.Eval(option("fontSize")));
            Assert.Equal("true", await f.Eval("ed.editor.getOption(monaco.editor.EditorOption.minimap).enabled"));
            // The scrollbar option is cut down to two fields before stringifying, so its other
            // fields cannot affect the comparison; a width of 15 appears as verticalScrollbarSize.
            Assert.Equal("{\"vertical\":1,\"verticalScrollbarSize\":15}", await f.Eval(
                "JSON.stringify((o => ({ vertical: o.vertical, verticalScrollbarSize: o.verticalScrollbarSize }))(ed.editor.getOption(monaco.editor.EditorOption.scrollbar)))"));
            // Setting QuickSuggestionsIsEnabled to false is expected to turn each of the three
            // quickSuggestions categories "off".
            Assert.Equal("{\"other\":\"off\",\"comments\":\"off\",\"strings\":\"off\"}", await f.Eval(option("quickSuggestions")));
            await EdFixture.Run(async () => {
                ed.WhitespaceVisible = false;
                ed.LineNumbersEnabled = true;
                ed.FontSize = 14;
                ed.MinimapEnabled = false;
                ed.VerticalScrollbarEnabled = false;
                ed.WordBasedAutoCompleteIsEnabled = true;
                ed.QuickSuggestionsIsEnabled = true;
                await ed.GetTextAsync();
            });
        }

        [Fact]
        public async Task IndentationIsNormalizedAndDetected() {
            // Tab size and insertSpaces are read from the model's own options, joined with a
            // space, so TabSize 3 with InsertSpaces true reads "3 true".
            const string modelIndentation = "(o => o.tabSize + ' ' + o.insertSpaces)(ed.editor.getModel().getOptions())";
            await EdFixture.Run(async () => {
                ed.TabSize = 3;
                ed.InsertSpaces = true;
                ed.WhitespaceVisible = true;
                await ed.GetTextAsync();
            });
            Assert.Equal("3 true", await f.Eval(modelIndentation));
            await EdFixture.Run(async () => {
                ed.TabSize = 2;
                ed.WhitespaceVisible = false;
                await ed.SetTextAsync("");
            });
            // The text is empty and TabSize is 2, so one Tab keystroke at 1,1 should insert
            // exactly two spaces; this relies on InsertSpaces still being true from the block
            // above.
            await f.ClickText(1, 1);
            await EdFixture.Xdotool("key", "Tab");
            await EdFixture.Run(async () => {
                Assert.Equal("  ", await ed.GetTextAsync());

                await ed.SetTextAsync("if a:\n\tb\n\tc\n\t\td");
                // Item1 is true here, yet InsertSpaces ends up false, so Item1 is not the detected
                // spaces flag; the repeat call below on unchanged content returns false.
                Assert.True((await ed.SetIndentationSettingsBasedOnContentAsync()).Item1);
                Assert.False(ed.InsertSpaces);
                ed.TabSize = 3;
                // The text is indented with tabs only, and the returned size is the 3 assigned
                // just before.
                Assert.Equal((false, 3), await ed.SetIndentationSettingsBasedOnContentAsync());

                await ed.SetTextAsync("if a:\n  b\n  c\n    d");
                // Indents of two and four spaces give a detected size of 2 with spaces.
                Assert.Equal((true, 2), await ed.SetIndentationSettingsBasedOnContentAsync());
                Assert.Equal(2, ed.TabSize);
                Assert.True(ed.InsertSpaces);

                ed.TabSize = 4;
                await ed.SetTextAsync("if a:\n\tb\n\t  c");
                // With TabSize 4, "\t" becomes four spaces and "\t  " becomes six, keeping the two
                // extra spaces after the tab.
                await ed.NormalizeIndentationAsync();
                Assert.Equal("if a:\n    b\n      c", await ed.GetTextAsync());
            });
        }

        /// <summary>
        /// {0} appears twice and string.Format fills both places; the expression is true when any
        /// visible range covers that line.
        /// </summary>
        const string lineVisible = "ed.editor.getVisibleRanges().some(r => r.startLineNumber <= {0} && r.endLineNumber >= {0})";

        [Fact]
        public async Task FoldingHidesLines() {
            await EdFixture.Run(() => ed.SetTextAsync("#region a\nx = 1\ny = 2\n#endregion\ndef f():\n    z = 3\n    w = 4\n"));
            await EdFixture.Run(() => ed.FoldAllMarkerRegionsAsync());
            Assert.Equal("true", await f.WaitFor("!" + string.Format(lineVisible, 2)));
            Assert.Equal("true", await f.Eval(string.Format(lineVisible, 6)));
            await EdFixture.Run(() => ed.UnfoldAllMarkerRegionsAsync());
            Assert.Equal("true", await f.WaitFor(string.Format(lineVisible, 2)));
            await EdFixture.Run(() => ed.FoldLevel1Async());
            Assert.Equal("true", await f.WaitFor("!" + string.Format(lineVisible, 6)));
            await EdFixture.Run(() => ed.UnfoldAllAsync());
            Assert.Equal("true", await f.WaitFor(string.Format(lineVisible, 6) + " && " + string.Format(lineVisible, 2)));
        }

        /// <summary>
        /// Reads the computed CSS colour of the editor background element, so results come back as
        /// "rgb(r, g, b)" strings.
        /// </summary>
        const string background = "getComputedStyle(document.querySelector('.monaco-editor-background')).backgroundColor";

        [Fact]
        public async Task ThemesAndBackground() {
            await EdFixture.Run(async () => {
                ed.Theme = BuiltInTheme.VisualStudioDark;
                Assert.Equal("\"vs-dark\"", await ed.ExecuteScriptAsync("return JSON.stringify(ed.theme)"));
                Assert.Equal("rgb(30, 30, 30)", await ed.ExecuteScriptAsync($"return {background}"));
                Assert.True(await ed.SetThemeBackgroundColorAsync("Red"));
                Assert.Equal("rgb(255, 0, 0)", await ed.ExecuteScriptAsync($"return {background}"));
                // A name that is not a colour returns false.
                Assert.False(await ed.SetThemeBackgroundColorAsync("notacolour"));
                await ed.ResetThemeBackgroundColorAsync();
                Assert.Equal("rgb(30, 30, 30)", await ed.ExecuteScriptAsync($"return {background}"));
                ed.Theme = BuiltInTheme.HighContrastBlack;
                Assert.Equal("\"hc-black\"", await ed.ExecuteScriptAsync("return JSON.stringify(ed.theme)"));
                // An Unknown theme throws, and the next assert shows that the earlier theme stays
                // set.
                Assert.Throws<ArgumentException>(() => ed.Theme = BuiltInTheme.Unknown);
                Assert.Equal(BuiltInTheme.HighContrastBlack, ed.Theme);
                ed.Theme = BuiltInTheme.VisualStudioLight;
                Assert.Equal("rgb(255, 255, 254)", await ed.ExecuteScriptAsync($"return {background}"));
            });
        }

        [Fact]
        public async Task LanguagesAndFileName() {
            await EdFixture.Run(async () => {
                var ids = await ed.GetLanguageIdsAsync();
                Assert.Contains("python", ids);
                Assert.Contains("csharp", ids);
                ed.LanguageId = "csharp";
                Assert.Equal("csharp", await ed.ExecuteScriptAsync("return ed.editor.getModel().getLanguageId()"));
                ed.FileName = "/tmp/sample.py";
                Assert.Equal("file:///tmp/sample.py", await ed.ExecuteScriptAsync("return ed.editor.getModel().uri.toString()"));
                Assert.Equal("csharp", await ed.ExecuteScriptAsync("return ed.editor.getModel().getLanguageId()"));
                ed.LanguageId = "python";
                Assert.Equal("python", await ed.ExecuteScriptAsync("return ed.editor.getModel().getLanguageId()"));
            });
        }
    }
}
