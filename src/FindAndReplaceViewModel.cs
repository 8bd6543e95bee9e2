/*
 * Keeps the search options and match state behind a find-and-replace panel and raises
 * PropertyChanged so bound controls refresh. The real searching, stepping, replacing and highlight
 * clearing happen in six delegates that the owner supplies to the constructor. Changing regex
 * mode, case or whole-word starts FindInAllAsync again (a whole-word text search is sent as a
 * regex). That method stores the returned match
 * list, takes the entry flagged as selected and then raises the count and availability
 * notifications. ReplaceAsync replaces all matches or the selected one and then searches again;
 * with no selection it only steps to a match. Notification names are taken from lambda expressions
 * such as () => MatchCase.
 */
namespace Ed.Eto
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    internal class FindAndReplaceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Called with the search text (a regex for a whole-word search), the regex flag, match case
        /// and the inverted direction (true when descending); the last bool of each returned tuple
        /// marks the match the editor has selected.
        /// </summary>
        Func<string, bool, bool, bool, Task<IList<(IList<string>, int, int, int, int, bool)>>> findMatches;
        Func<string, bool, bool, Task<(IList<string>, int, int, int, int)>> findNextMatch;
        Func<string, bool, bool, Task<(IList<string>, int, int, int, int)>> findPreviousMatch;
        Func<string, Task> replaceFindMatches;
        Func<string, Task> replaceFindMatch;
        Func<Task> clearFindMatches;

        public string SearchText { get; set; } = "";

        private string replacementText = "";

        //1 = ascending, 0 = descending
        public int SearchDirection { get; set; } = 1;


        private readonly string hitStr = "hit";
        private readonly string hitsStr = "hits";
        private readonly Tuple<int, string> unselectedHit = Tuple.Create(-1, "");

        public FindAndReplaceViewModel(
            Func<string, bool, bool, bool, Task<IList<(IList<string>, int, int, int, int, bool)>>> findMatches,
            Func<string, bool, bool, Task<(IList<string>, int, int, int, int)>> findNextMatch,
            Func<string, bool, bool, Task<(IList<string>, int, int, int, int)>> findPreviousMatch,
            Func<string, Task> replaceFindMatches,
            Func<string, Task> replaceFindMatch,
            Func<Task> clearFindMatches)
        {
            this.findMatches = findMatches;
            this.findNextMatch = findNextMatch;
            this.findPreviousMatch = findPreviousMatch;
            this.replaceFindMatches = replaceFindMatches;
            this.replaceFindMatch = replaceFindMatch;
            this.clearFindMatches = clearFindMatches;
        }

        public bool SearchTextExists => !string.IsNullOrEmpty(SearchText);

        public string ReplacementText
        {
            get => this.replacementText;
            set
            {
                // Only a real change notifies, and it refreshes the replace availability, which
                // depends on both texts.
                if (!this.replacementText.Equals(value))
                {
                    this.replacementText = value;
                    RaisePropertyChanged(() => MatchesExistAndSearchTextNotEqualReplacementText);
                }
            }
        }

        public bool ReplaceAll { get; set; }

        //1 = ascending, 0 = descending
        private bool SearchAscending => this.SearchDirection == 1;


        private int textOrRegex;
        //0 = Text, 1 = RegEx
        public int TextOrRegex
        {
            get => this.textOrRegex;
            set
            {
                if (this.textOrRegex != value)
                {
                    this.textOrRegex = value;
                    RaisePropertyChanged(() => SearchWithoutRegex);
                    // The search is started without awaiting, so the setter returns at once and
                    // the count notifications follow when the task completes.
                    FindInAllAsync();
                }
            }
        }

        private bool SearchWithRegex => this.TextOrRegex == 1;


        public bool SearchWithoutRegex => this.TextOrRegex == 0;

        // A whole-word text search runs as a regex: the escaped text between word boundaries.
        private bool SearchWholeWords => MatchWholeWord && SearchWithoutRegex && SearchTextExists;

        private bool SearchPatternIsRegex => SearchWithRegex || SearchWholeWords;

        private string SearchPattern => SearchWholeWords
            ? $@"\b{Regex.Replace(this.SearchText, @"[\\^$.*+?()[\]{}|/]", @"\$&")}\b"
            : this.SearchText;

        private bool matchCase;

        public bool MatchCase
        {
            get => this.matchCase;
            set
            {
                if (this.matchCase != value)
                {
                    this.matchCase = value;
                    RaisePropertyChanged(() => MatchCase);
                    FindInAllAsync();
                }
            }
        }

        private bool matchWholeWord;

        public bool MatchWholeWord
        {
            get => this.matchWholeWord;
            set
            {
                if (this.matchWholeWord != value)
                {
                    this.matchWholeWord = value;
                    RaisePropertyChanged(() => MatchWholeWord);
                    FindInAllAsync();
                }
            }
        }

        private bool multiline;

        public bool Multiline
        {
            get => this.multiline;
            set
            {
                if (this.multiline != value)
                {
                    this.multiline = value;
                    // Only the control height depends on this option, so no new search is started.
                    RaisePropertyChanged(() => TextControlHeight);
                }
            }
        }
        public int ButtonHeight { get; set; }

        /// <summary>
        /// For example, a ButtonHeight of 24 gives 48 in multiline mode and 24 otherwise.
        /// </summary>
        public int TextControlHeight => Multiline ? ButtonHeight * 2 : ButtonHeight;

        private IList<(IList<string>, int, int, int, int, bool)> matches;

        public int MatchCount => this.matches?.Count ?? 0;

        /// <summary>
        /// Gives "1 hit" for one match and "3 hits" for three; empty search text always gives "",
        /// whatever the list holds.
        /// </summary>
        public string MatchCountText => string.IsNullOrEmpty(this.SearchText)
            ? ""
            : $"{MatchCount} {(MatchCount == 1 ? hitStr : hitsStr)}";

        /// <summary>
        /// The clearing task is not awaited, and emptying the list drops MatchCount to 0, but no
        /// property notifications are raised here.
        /// </summary>
        public void ClearAllHits()
        {
            this.clearFindMatches?.Invoke();
            this.matches?.Clear();
        }

        public async Task FindInAllAsync()
        {
            this.matches = await this.findMatches(
                SearchPattern,
                SearchPatternIsRegex, MatchCase, !SearchAscending);

            if (MatchesExist)
            {
                // With no flagged entry, FirstOrDefault yields the default tuple (null, 0, 0, 0,
                // 0, false), which the comparison below treats as "none". In that case the
                // previous SelectedMatch is kept.
                var matchSel = this.matches.FirstOrDefault(m => m.Item6);
                (IList<string>, int, int, int, int, bool) mst = (null, 0, 0, 0, 0, false);

                if (!matchSel.Equals(mst))
                    SelectedMatch = (matchSel.Item1, matchSel.Item2, matchSel.Item3, matchSel.Item4, matchSel.Item5);
            }

            // These are raised after the await, so they always describe the newly stored list.
            RaisePropertyChanged(() => MatchCountText);

            RaisePropertyChanged(() => MatchesExist);

            RaisePropertyChanged(() => MatchesExistAndSearchTextNotEqualReplacementText);
        }

        public bool MatchesExist => MatchCount > 0;

        /// <summary>
        /// Replacing is offered only when there are matches and the replacement differs from the
        /// search text, since replacing a text with itself changes nothing.
        /// </summary>
        public bool MatchesExistAndSearchTextNotEqualReplacementText =>
            MatchesExist && !SearchText.Equals(ReplacementText);


        public async Task FindNextOrPreviousMatch()
        {
            (IList<string>, int, int, int, int) matchSelected;
            // A SearchDirection of 1 steps forward; any other value steps backward.
            if (SearchAscending)
                matchSelected = await this.findNextMatch(SearchPattern, SearchPatternIsRegex, MatchCase);
            else
                matchSelected = await this.findPreviousMatch(SearchPattern, SearchPatternIsRegex, MatchCase);

            SelectedMatch = matchSelected;
        }


        /// <summary>
        /// The default (null, 0, 0, 0, 0) means no selection; AMatchIsSelected tests against
        /// exactly that value.
        /// </summary>
        private (IList<string>, int, int, int, int) SelectedMatch { get; set; }

        private bool AMatchIsSelected => !SelectedMatch.Equals((null, 0, 0, 0, 0));

        /// <summary>
        /// Both replace paths search again afterwards so that the count and selection reflect the
        /// edited text. With nothing selected, the first call only moves to a match, and a second
        /// call is needed to replace it.
        /// </summary>
        public async Task ReplaceAsync()
        {
            if (ReplaceAll)
            {
                await this.replaceFindMatches(this.replacementText);
                await FindInAllAsync();
            }
            else if (AMatchIsSelected)
            {
                await this.replaceFindMatch(this.replacementText);
                await FindInAllAsync();
            }

            else
                await FindNextOrPreviousMatch();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Accepts only an instance property access, e.g. () =&gt; MatchCase yields "MatchCase". It
        /// throws ArgumentNullException for null and ArgumentException for other bodies, fields or
        /// static properties. The getter lookup includes non-public getters.
        /// </summary>
        internal static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new System.ArgumentNullException("propertyExpression");
            }

            if (!(propertyExpression.Body is MemberExpression memberExpression))
            {
                throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            }

            if (!(memberExpression.Member is PropertyInfo property))
            {
                throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
            }

            var getMethod = property.GetGetMethod(true);
            if (getMethod.IsStatic)
            {
                throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
            }

            return memberExpression.Member.Name;
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var propertyName = ExtractPropertyName(propertyExpression);
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Virtual so a subclass can change how notifications are raised; it does nothing when
        /// there are no subscribers.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
