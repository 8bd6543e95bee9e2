/*
 * Checks constructor arguments, editing and cursor calls, and line splitting. The first test
 * builds its own instance inside a form, reads the values inside the Run block, and closes the
 * form before returning them as a tuple. The other tests use the shared instance from the fixture.
 * EditsAndCursor chains its edits, so each expected string depends on the edits before it.
 */
using System.Threading.Tasks;
using Eto.Forms;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class TextTests {
        readonly EdFixture f;
        public TextTests(EdFixture f) => this.f = f;

        [Fact]
        public async Task ConstructorOptionsReachTheEditor() {
            var (text, languageId, tabSize, readOnly, initialized) = await EdFixture.Run(async () => {
                var initialized = false;
                var ed = new Ed("csharp", "class A { }", tabSize: 2, readOnly: true);
                // The handler is attached only after construction, yet initialized is expected to
                // be true once the form is shown and a script has been awaited.
                ed.EditorInitialized += (s, e) => initialized = true;
                var form = new Form { ClientSize = new global::Eto.Drawing.Size(300, 200), Content = ed };
                form.Show();
                await ed.ExecuteScriptAsync("return 1");
                var result = (await ed.GetTextAsync(), ed.LanguageId,
                    await ed.ExecuteScriptAsync("return ed.editor.getModel().getOptions().tabSize"),
                    await ed.ExecuteScriptAsync("return ed.editor.getOption(monaco.editor.EditorOption.readOnly)"),
                    initialized);
                form.Close();
                return result;
            });
            Assert.Equal("class A { }", text);
            Assert.Equal("csharp", languageId);
            // Script results come back as strings, so tab size 2 is compared with "2".
            Assert.Equal("2", tabSize);
            Assert.Equal("true", readOnly);
            Assert.True(initialized);
        }

        [Fact]
        public async Task EditsAndCursor() {
            var ed = f.Ed;
            await EdFixture.Run(async () => {
                await ed.SetTextAsync("first line\nsecond line");
                // Inserting "my " at column 7 gives "first my line".
                await ed.InsertTextAsync("my ", 1, 7);
                // In "first my line", column 12 is the 'n', so the range 1,12 to 2,4 covers
                // "ne\nsec"; the replaced text is returned.
                Assert.Equal("ne\nsec", await ed.ReplaceTextAsync("NE\nSEC", 1, 12, 2, 4));
                Assert.Equal("first my liNE\nSECond line", await ed.GetTextAsync());
                // The removed range starts at column 7 ("my") and runs up to column 4 of the
                // merged line, leaving "first ond line".
                Assert.Equal("my liNE\nSEC", await ed.RemoveTextAsync(1, 7, 2, 4));
                Assert.Equal("first ond line", await ed.GetTextAsync());
                await ed.SetAndRevealCursorPositionAsync(1, 9);
                Assert.Equal((1, 9), await ed.GetCurrentPositionAsync());
                // Column 9 is just before the 'd' of "ond", so the word at the cursor is "ond".
                Assert.Equal("ond", await ed.GetWordAtCurrentPositionAsync());
                await ed.InsertTextAtCursorPositionAsync("X");
                Assert.Equal("first onXd line", await ed.GetCurrentLineTextAsync());
                // The cursor moves one column past the inserted "X", from 9 to 10.
                Assert.Equal((1, 10), await ed.GetCurrentPositionAsync());
                await ed.ExecuteScriptAsync("ed.editor.setSelection(new monaco.Range(1, 1, 1, 6))");
                Assert.Equal("first", await ed.GetSelectedTextAsync());
                Assert.Equal("first", await ed.ReplaceSelectedTextAsync("last"));
                Assert.Equal("last onXd line", await ed.GetLineTextAsync(1));
            });
        }

        [Fact]
        public void SplitStringWithEol() {
            // "\r\n" counts as one line break, but "\r\r" counts as two, which gives the empty
            // string between "c" and "d".
            Assert.Equal(new[] { "a", "b", "c", "", "d" }, f.Ed.SplitStringWithEol("a\nb\r\nc\r\rd"));
        }
    }
}
