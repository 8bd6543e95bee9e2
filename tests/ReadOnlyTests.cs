/*
 * Checks that read-only line marks convert correctly between partition lists, line-number lists,
 * prefix-marked text and (flag, line) pairs, and that keyboard edits cannot change locked lines
 * while InsertTextAsync can.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class ReadOnlyTests {
        readonly EdFixture f;
        readonly Ed ed;
        public ReadOnlyTests(EdFixture f) => (this.f, ed) = (f, f.Ed);

        [Fact]
        public async Task ReadOnlyMembersRoundTrip() {
            await EdFixture.Run(async () => {
                var partitions = new List<(bool, IList<string>)> {
                    (true, new List<string> { "# header", "# more" }), (false, new List<string> { "x = 1" }), (true, new List<string> { "# footer" })
                };
                await ed.SetLinesPartitionedByReadOnlyPropertyAsync(partitions);
                var (text, readOnly) = await ed.GetTextAndReadOnlyLineNumbersAsync();
                Assert.Equal("# header\n# more\nx = 1\n# footer", text);
                // The read-only line numbers are 1-based: both header lines are 1 and 2, and the
                // footer is 4.
                Assert.Equal(new List<int> { 1, 2, 4 }, readOnly);
                var back = await ed.GetLinesPartitionedByReadOnlyPropertyAsync();
                Assert.Equal(new[] { true, false, true }, System.Linq.Enumerable.Select(back, p => p.Item1));
                Assert.Equal(new[] { "# header", "# more" }, back[0].Item2);
                // The prefix passed to GetTextAsync is put in front of each read-only line only.
                Assert.Equal(">># header\n>># more\nx = 1\n>># footer", await ed.GetTextAsync(">>"));

                // When reading, the "|" prefix marks a line read-only and is removed from the
                // stored text.
                await ed.SetTextAsync("|a\nb\n|c", "|");
                Assert.Equal(new List<(bool, string)> { (true, "a"), (false, "b"), (true, "c") }, await ed.GetLinesAsync());
                await ed.SetLinesAsync(new List<(bool, string)> { (false, "p"), (true, "q") });
                Assert.Equal("p\n!q", await ed.GetTextAsync("!"));
            });
        }

        [Fact]
        public async Task TypingIntoReadOnlyLinesChangesNothing() {
            await EdFixture.Run(() => ed.SetTextAndReadOnlyLineNumbersAsync("locked\nfree\nlocked too", new List<int> { 1, 3 }));
            await f.ClickText(1, 3);
            await EdFixture.Xdotool("type", "xy");
            await EdFixture.Xdotool("key", "BackSpace", "Delete", "Return", "ctrl+x", "ctrl+v");
            await f.ClickText(2, 1);
            await EdFixture.Xdotool("key", "BackSpace");
            await f.ClickText(2, 5);
            await EdFixture.Xdotool("key", "Delete");
            await EdFixture.Xdotool("type", "dom");
            await EdFixture.Run(async () => {
                Assert.Equal("locked\nfreedom\nlocked too", await ed.GetTextAsync());
                await ed.InsertTextAsync("un", 1, 1);
                var (text, readOnly) = await ed.GetTextAndReadOnlyLineNumbersAsync();
                Assert.Equal("unlocked\nfreedom\nlocked too", text);
                Assert.Equal(new List<int> { 1, 3 }, readOnly);
            });
        }
    }
}
