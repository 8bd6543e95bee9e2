using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Eto {
    public interface IReadOnlySupport {
        /// <summary>
        /// Returns a list of lines separated by the values of their ReadOnly property.
        /// The first tuple value is the value of the ReadOnly property, the second tuple value contains the lines
        ///  that have the ReadOnly property value of the first tuple value.
        /// </summary>
        Task<IList<(bool readOnly, IList<string> lines)>> GetLinesPartitionedByReadOnlyPropertyAsync ();

        /// <summary>
        /// Sets the text using a list of lines separated by their ReadOnly property.
        /// The first tuple value is the value of the ReadOnly property, the second tuple value contains the lines
        ///  that have the ReadOnly property value of the first tuple value.
        /// </summary>
        Task SetLinesPartitionedByReadOnlyPropertyAsync (IList<(bool readOnly, IList<string> lines)> value);

        /// <summary>
        /// Returns a list of lines where the first tuple value is the value of the ReadOnly property and
        /// the second tuple value is the line.
        /// </summary>
        Task<IList<(bool readOnly, string line)>> GetLinesAsync();

        /// <summary>
        /// Sets the text using a list of lines where the first tuple value is the value of the ReadOnly property and
        /// the second tuple value is the line.
        /// </summary>
        Task SetLinesAsync(IList<(bool readOnly, string line)> value);

        /// <summary>
        /// When reading the text any read-only lines are prefixed with the supplied string.
        /// </summary>
        /// <param name="prefixToAddToReadOnlyLines">Will be added as a prefix on any read-only lines.</param>
        Task<string> GetTextAsync (string prefixToAddToReadOnlyLines);

        /// <summary>
        /// When setting the text any prefix of the supplied prefix is considered a read-only line.
        /// </summary>
        /// <param name="prefixToAddToReadOnlyLines">This prefix is stripped off any lines and considered a read-only prefix.</param>
        Task SetTextAsync (string text, string prefixToAddToReadOnlyLines);

        /// <summary>
        /// Returns the text where any read-only lines have their Code property prefixed.
        /// The second tuple value is a list of the line numbers of any read-only lines.
        /// </summary>
        Task<(string text, IList<int> readOnlyLineNumbers)> GetTextAndReadOnlyLineNumbersAsync ();
        
        /// <summary>
        /// Sets the text and read-only status of lines
        /// </summary>
        Task SetTextAndReadOnlyLineNumbersAsync(string text, IList<int> readOnlyLineNumbers);
    }

    public interface IEd {
        bool ReadOnly { get; set; }

        bool AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpen { get; set; }

        bool WordBasedAutoCompleteIsEnabled { get; set; }

        bool QuickSuggestionsIsEnabled { get; set; }

        bool WhitespaceVisible { get; set; }

        Task<bool> GetIndentationGuidesVisibleAsync ();
        Task SetIndentationGuidesVisibleAsync (bool visible);

        // indentation
        bool InsertSpaces { get; set; }
        int TabSize { get; set; }

        bool LineNumbersEnabled { get; set; }

        Task<(bool indentationSettingChangedBasedOnContent, int tabSize)> SetIndentationSettingsBasedOnContentAsync ();

        Task NormalizeIndentationAsync ();

        string FontFamily { get; set; }
        int FontSize { get; set; }
        string FileName { get; set; }

        // current position
        Task<(int line, int column)> GetCurrentPositionAsync();
        Task<string> GetWordAtCurrentPositionAsync ();
        Task<string> GetSelectedTextAsync ();
        Task<string> GetLineTextAsync (int lineNumber);
        Task<string> GetCurrentLineTextAsync ();

        // various get and set text
        Task<string> GetTextAsync ();
        Task SetTextAsync (string text);
        Task InsertTextAtCursorPositionAsync (string text);
        Task InsertTextAsync (string text, int lineNumber, int character);
        Task<string> RemoveTextAsync (int fromLineNumber, int fromCharacter, int toLineNumber, int toCharacter);
        Task<string> ReplaceTextAsync (string text, int fromLineNumber, int fromCharacter, int toLineNumber, int toCharacter);
        Task<string> ReplaceSelectedTextAsync (string text);

        // code folding
        Task FoldAllMarkerRegionsAsync ();
        Task FoldLevel1Async ();
        Task UnfoldAllMarkerRegionsAsync ();
        Task UnfoldAllAsync ();

        BuiltInTheme Theme { get; set; }

        // language
        Task<IList<string>> GetLanguageIdsAsync ();
        string LanguageId { get; set; }

        // Scrollbars
        bool VerticalScrollbarEnabled { get; set; }
        int VerticalScrollbarWidth { get; set; }
        bool HorizontalScrollbarEnabled { get; set; }
        int HorizontalScrollbarWidth { get; set; }

        // minimap
        bool MinimapEnabled { get; set; }

        // breakpoints
#pragma warning disable CA1716 // Identifiers should not match keywords
        bool BreakpointSupportEnabled { get; set; }
#pragma warning restore CA1716 // Identifiers should not match keywords

        // set and reveal cursor position
        Task SetAndRevealCursorPositionAsync (int lineNumber, int character);

        Task<bool> GetCodeCompletionWindowIsVisibleAsync ();

        /// <summary>
        /// Display diagnostics.  Includes associating diagnostic text with the supplied start and end lines and columns.
        /// </summary>
        Task AddDiagnosticsAsync (IList<(string diagnosticText, DiagnosticSeverity diagnosticSeverity, int startLine, int endLine, int startColumn, int endColumn)> diagnostics, bool ignoreIfCodeCompletionWindowIsVisible);

        /// <summary>
        /// Clear all diagnostic text markers and error icons in the line decoration margin.
        /// </summary>
        Task ClearDiagnosticsAsync ();

        /// <summary>
        /// Display a list of line numbers, columns and the matched search strings.
        /// </summary>
        /// <param name="directionBackwards">Determines the order of the supplied list of results.</param>
        Task<IList<(IList<string> matches, int lineNumber, int beginColumn, int endLine, int endColumn, bool isWordSearch)>> FindMatchesAsync (string searchString, bool isRegex, bool matchCase, bool directionBackwards);

        /// <summary>
        /// Go to the start of the next find match following the supplied position
        /// </summary>
        Task GotoFindMatchStartingAtPositionAsync (int lineNumber, int character);

        /// <summary>
        /// Get the next find match given are string and whether regex and case sensitivity should be used.
        /// If no match is found will return (new string[0], 0, 0, 0).
        /// </summary>
        Task<(IList<string> matches, int lineNumber, int beginColumn, int endLine, int endColumn)> FindNextMatchAsync (string searchString, bool isRegex, bool matchCase);

        /// <summary>
        /// Get the previous find match given are string and whether regex and case sensitivity should be used.
        /// If no match is found will return (new string[0], 0, 0, 0).
        /// </summary>
        Task<(IList<string> matches, int lineNumber, int beginColumn, int endLine, int endColumn)> FindPreviousMatchAsync (string searchString, bool isRegex, bool matchCase);

        /// <summary>
        /// Replace all matches using the find string passed to FindMatchesAsync.
        /// The replacement string can be a regular expression replacement string.
        /// (You have to call FindMatchesAsync before you call this method.)
        /// </summary>
        Task ReplaceFindMatchesAsync (string replacementString);

        /// <summary>
        /// Replace the next match after the current cursor position using the find string passed to FindMatchesAsync.
        /// The replacement string can be a regular expression replacement string.
        /// (You have to call FindMatchesAsync before you call this method.)
        /// </summary>
        Task ReplaceFindMatchAsync (string replacementString);

        /// <summary>
        /// Clears any previous find matches.
        /// (Highlighting any matches will disappear.)
        /// </summary>
        Task ClearFindMatchesAsync ();

        /// <summary>
        /// Toggle the breakpoint at the current line number.
        /// Supports all breakpoint types (see SetBreakpointAsync for explanation).
        /// </summary>
        Task ToggleBreakpointAsync ();

        /// <summary>
        /// Toggle the breakpoint at the supplied line number.
        /// Supports all breakpoint types (see SetBreakpointAsync for explanation).
        /// </summary>
        Task ToggleBreakpointAsync ( int lineNumber);

        /// <summary>
        /// Supports adding normal, expression breakpoints, hit count breakpoints and expression with hit count breakpoints.
        /// Normal breakpoints don't have any additional information.
        /// Expression breakpoints take a JavaScript expression which, if it evaluates to true, causes the breakpoint to activate.
        /// Hit count breakpoints take a hit count.  Each time the breakpoint activates the hit count is decremented until it reaches zero at which point the breakpoint activates.
        /// Expression with hit count breakpoints evaluate the expression first and only then updates the hit count.
        /// The breakpoint syntax is:
        /// 
        /// type       format
        ///   normal            line=X
        ///   expression        line=X,expression=y
        ///   hit count         line=X,hit=y
        ///   expression + hit  line=X,hit=y,expression=z
        ///   
        /// Where X, y and z represent values.  Notice expression should always be last in the list of options and 
        /// should always end with the > delimiter. The expression value y can contain any text except the >.
        /// </summary>
        Task SetBreakpointAsync (int lineNumber);

        Task ClearBreakpointAsync (int lineNumber);

        Task SetDisabledBreakpointAsync (int lineNumber);

        Task<IList<int>> GetBreakpointLineNumbersAsync ();

        /// <summary>
        /// Line numbers with bool which when true indicates a disabled breakpoint.
        /// </summary>
        Task<IList<(int, bool)>> GetBreakpointsAsync ();

        Task ClearAllBreakpointsAsync ();

        // breakpoint visuals
        Task BreakOnLineAsync (int lineNumber);

        Task BreakOnLineWithExceptionAsync (int lineNumber, string exceptionMessage, string exceptionDescription);

        Task BreakOnLineWithExceptionAsync (int lineNumber, string message, int messageMaxDisplayLength);
        
        Task BreakOnLineWithExceptionAsync (int lineNumber, string message);
        
        Task CancelBreakOnLineAsync (int lineNumber);

        Task CancelBreakOnLineAsync ();

        Task ErrorOnLineAsync (int lineNumber, string message, int messageMaxDisplayLength);

        Task CancelErrorOnLineAsync (int lineNumber);

        Task CancelErrorOnAllLinesAsync ();

        // actions
        Task<List<(string id, string description)>> GetSupportedActionsAsync ();

        Task TriggerActionAsync (string actionId);

        /// <summary>
        /// Special event that is fired whenever a change to the editor content is detected.
        /// These are ignored if ContentChanged notifications are disabled.
        /// You can enable and disable these notifications using the EnableContentChangedNotifications method.
        /// </summary>
        event EventHandler<ContentChangedEventArgs> ContentChanged;

        event EventHandler<ErrMsgClickedEventArgs> ErrMsgClicked;

        event EventHandler<ContextMenuEventArgs> ContextMenu;

        event EventHandler<BreakpointsChangedEventArgs> BreakpointsChanged;
    }
}
