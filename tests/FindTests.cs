/*
 * Checks the find and replace calls on the fixture's shared editor. It then tests
 * FindAndReplaceForm, whose view model drives that editor, and finally the view model alone with
 * stub delegates that log each call. Each search returns matches as groups plus start and end line
 * and column, together with a flag. Hit counts and cursor positions are traced against short
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Ed.Eto.Tests {
    [Collection("Ed")]
    public class FindTests {
        readonly EdFixture f;
        readonly Ed ed;
        public FindTests(EdFixture f) => (this.f, ed) = (f, f.Ed);

        [Fact]
        public async Task FindAndReplaceCalls() {
            await EdFixture.Run(async () => {
                await ed.SetTextAsync("foo1 bar Foo2 foo3\nfoo4");
                await ed.SetAndRevealCursorPositionAsync(1, 3);
                // A case-sensitive regex matches foo1, foo3 and foo4 but not Foo2. foo3 spans
                // columns 15 to 19, end exclusive, and is flagged as the first match after the
                // cursor at column 3.
                var matches = await ed.FindMatchesAsync("foo(\\d)", true, true);
                Assert.Equal(3, matches.Count);
                Assert.Equal(new[] { "foo1", "1" }, matches[0].Item1);
                Assert.Equal((1, 15, 1, 19, true), (matches[1].Item2, matches[1].Item3, matches[1].Item4, matches[1].Item5, matches[1].Item6));
                // Case-insensitive plain text also finds Foo2.
                Assert.Equal(4, (await ed.FindMatchesAsync("foo", false, false)).Count);
                // No match gives null, not an empty list.
                Assert.Null(await ed.FindMatchesAsync("nothing", false, false));

                await ed.SetAndRevealCursorPositionAsync(1, 17);
                var backwards = await ed.FindMatchesAsync("foo", false, true, true);
                // Searching backwards from column 17 flags foo3, which starts at 15.
                Assert.Equal(15, System.Linq.Enumerable.Single(backwards, m => m.Item6).Item3);

                await ed.SetAndRevealCursorPositionAsync(2, 1);
                Assert.Equal((2, 1, 2, 4), tail(await ed.FindNextMatchAsync("foo", false, true)));
                Assert.Equal((1, 1, 1, 4), tail(await ed.FindNextMatchAsync("foo", false, true)));
                Assert.Equal((2, 1, 2, 4), tail(await ed.FindPreviousMatchAsync("foo", false, true)));
                Assert.Equal(default, await ed.FindNextMatchAsync("nothing", false, true));

                await ed.GotoFindMatchStartingAtPositionAsync(1, 15);
                // The cursor ends at column 18, the end of the three-letter match at 15.
                Assert.Equal((1, 18), await ed.GetCurrentPositionAsync());
                await ed.FindMatchesAsync("foo(\\d)", true, true);
                // Only foo3 becomes X3, with $1 as the captured digit. The other found matches
                // remain for the replace-all step.
                await ed.ReplaceFindMatchAsync("X$1");
                Assert.Equal("foo1 bar Foo2 X3\nfoo4", await ed.GetTextAsync());
                await ed.ReplaceFindMatchesAsync("bar$1");
                Assert.Equal("bar1 bar Foo2 X3\nbar4", await ed.GetTextAsync());
                await ed.FindMatchesAsync("bar", false, false);
                // bar1, bar and bar4 give three decorations.
                Assert.Equal("3", await ed.ExecuteScriptAsync("return ed.find.decorations.length"));
                await ed.ClearFindMatchesAsync();
                Assert.Equal("0", await ed.ExecuteScriptAsync("return ed.find.decorations.length"));
            });
        }

        /// <summary>
        /// Keeps the four position numbers and drops the groups.
        /// </summary>
        static (int, int, int, int) tail((IList<string>, int, int, int, int) m) => (m.Item2, m.Item3, m.Item4, m.Item5);

        [Fact]
        public async Task FindAndReplaceForm() {
            await EdFixture.Run(async () => {
                await ed.SetTextAsync("ab Ab ab1\nab2");
                await ed.SetAndRevealCursorPositionAsync(1, 1);
                var form = new FindAndReplaceForm(ed);
                form.Show();
                var vm = (FindAndReplaceViewModel)form.DataContext;
                vm.SearchText = "ab";
                await vm.FindInAllAsync();
                // In "ab Ab ab1\nab2" there are four hits without case, three with match case, and
                // only the first "ab" as a whole word.
                Assert.Equal("4 hits", vm.MatchCountText);
                vm.MatchCase = true;
                await vm.FindInAllAsync();
                Assert.Equal("3 hits", vm.MatchCountText);
                vm.MatchWholeWord = true;
                await vm.FindInAllAsync();
                Assert.Equal("1 hit", vm.MatchCountText);
                vm.MatchWholeWord = false;

                vm.SearchDirection = 1;
                await vm.FindNextOrPreviousMatch();
                Assert.Equal((1, 9), await ed.GetCurrentPositionAsync());
                vm.SearchDirection = 0;
                await vm.FindNextOrPreviousMatch();
                Assert.Equal((1, 3), await ed.GetCurrentPositionAsync());

                vm.ReplacementText = "cd";
                // The match at column 1 becomes "cd".
                await vm.ReplaceAsync();
                Assert.Equal("cd Ab ab1\nab2", await ed.GetTextAsync());
                vm.TextOrRegex = 1;
                vm.SearchText = "ab(\\d)";
                await vm.FindInAllAsync();
                Assert.Equal("2 hits", vm.MatchCountText);
                vm.ReplacementText = "<$1>";
                vm.ReplaceAll = true;
                await vm.ReplaceAsync();
                Assert.Equal("cd Ab <1>\n<2>", await ed.GetTextAsync());
                Assert.Equal("0 hits", vm.MatchCountText);
                await vm.FindInAllAsync();
                form.Close();
                await ed.GetTextAsync();
                // Closing the form cleared the decorations, and GetTextAsync gives one more round
                // trip before the check.
                Assert.Equal("0", await ed.ExecuteScriptAsync("return ed.find.decorations.length"));
            });
        }

        [Fact]
        public async Task ViewModelRules() {
            var calls = new List<string>();
            IList<(IList<string>, int, int, int, int, bool)> found = new List<(IList<string>, int, int, int, int, bool)> {
                (new[] { "a" }, 1, 1, 1, 2, false)
            };
            var vm = new FindAndReplaceViewModel(
                (s, rx, mc, back) => { calls.Add($"find {back}"); return Task.FromResult(found); },
                (s, rx, mc) => { calls.Add("next"); return Task.FromResult<(IList<string>, int, int, int, int)>((new[] { "a" }, 1, 1, 1, 2)); },
                (s, rx, mc) => { calls.Add("previous"); return Task.FromResult<(IList<string>, int, int, int, int)>(default); },
                r => { calls.Add("replace all"); return Task.CompletedTask; },
                r => { calls.Add("replace"); return Task.CompletedTask; },
                () => { calls.Add("clear"); return Task.CompletedTask; });
            Assert.Equal("", vm.MatchCountText);
            vm.SearchText = "a";
            vm.ReplacementText = "a";
            await vm.FindInAllAsync();
            // One match gives the singular "hit".
            Assert.Equal("1 hit", vm.MatchCountText);
            Assert.False(vm.MatchesExistAndSearchTextNotEqualReplacementText);
            vm.ReplacementText = "b";
            Assert.True(vm.MatchesExistAndSearchTextNotEqualReplacementText);
            await vm.ReplaceAsync();
            // The first ReplaceAsync only asks for the next match; the second one replaces.
            Assert.Equal(new[] { "find False", "next" }, calls);
            await vm.ReplaceAsync();
            Assert.Equal("replace", calls[2]);
            vm.SearchDirection = 0;
            vm.ReplaceAll = true;
            await vm.ReplaceAsync();
            // Replacing all is followed by a new search, which passes true as its last argument
            // with direction 0.
            Assert.Equal(new[] { "replace all", "find True" }, calls.GetRange(4, 2));
            vm.ClearAllHits();
            Assert.Equal("clear", calls[^1]);
            Assert.Equal("0 hits", vm.MatchCountText);
        }
    }
}
