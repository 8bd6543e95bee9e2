/*
 * Reads and edits the document through the page. It handles file name and language, cursor
 * position and offsets, text reads and edits, folding, text with read-only lines, find and
 * replace, breakpoints, break-on-line markers and line decorations. Each method sends one
 * ed.<Name>(...) call. Answers are decoded from JSON, and when the page returns nothing the result
 * is the default (null, 0, false or a default tuple). Several methods reach one page function and
 * differ only in a flag or in -1 for "current" or "all".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core.api.Workspace {
    // The editor's document: its model, text, find matches, breakpoints and line decorations.
    public class TextDocument : EdScript {
        public TextDocument(Func<string, Task<Option<string>>> executeScriptFunctionAsync) : base(executeScriptFunctionAsync) { }

        // Splits at \r\n, \n or \r; the line ends are not kept.
        public static IList<string> SplitStringWithEol(string text) {
            // \r\n is tried first, so "a\r\nb" gives ["a","b"] and not an empty middle element.
            // "a\n" gives ["a",""], and null gives [""].
            return Regex.Split(text ?? "", "\r\n|\n|\r");
        }

        public Task SetFileNameAsync(string fileName) => CallAsync("SetFileName", fileName);

        public Task SetLanguageIdAsync(string languageId) => CallAsync("SetLanguageId", languageId);

        /// <summary>
        /// The cursor as a two-number pair. With no answer it is (0, 0).
        /// </summary>
        public Task<(int, int)> GetCurrentPositionAsync() => CallAsync<(int, int)>("GetCurrentPosition");

        public Task<int> GetOffsetAtCurrentPositionAsync() => CallAsync<int>("GetOffsetAtCurrentPosition");

        public Task<int> GetOffsetAtPositionAsync(int lineNumber, int column) => CallAsync<int>("GetOffsetAtPosition", lineNumber, column);

        public Task<string> GetWordAtCurrentPositionAsync() => CallAsync<string>("GetWordAtCurrentPosition");

        public Task<string> GetSelectedTextAsync() => CallAsync<string>("GetSelectedText");

        // -1 is the cursor's line.
        public Task<string> GetLineTextAsync(int lineNumber) => CallAsync<string>("GetLineText", lineNumber);

        public Task<string> GetTextAsync() => CallAsync<string>("GetText");

        public Task SetTextAsync(string text) => CallAsync("SetText", text);

        public Task InsertTextAtCursorPositionAsync(string text) => CallAsync("InsertTextAtCursorPosition", text);

        public Task InsertTextAsync(string text, int lineNumber, int character) => CallAsync("InsertText", text, lineNumber, character);

        /// <summary>
        /// Returns the page's answer as text, or null when the page returns nothing.
        /// </summary>
        public Task<string> RemoveTextAsync(int fromLineNumber, int fromCharacter, int toLineNumber, int toCharacter) =>
            CallAsync<string>("RemoveText", fromLineNumber, fromCharacter, toLineNumber, toCharacter);

        public Task<string> ReplaceTextAsync(string text, int fromLineNumber, int fromCharacter, int toLineNumber, int toCharacter) =>
            CallAsync<string>("ReplaceText", text, fromLineNumber, fromCharacter, toLineNumber, toCharacter);

        public Task<string> ReplaceSelectedTextAsync(string text) => CallAsync<string>("ReplaceSelectedText", text);

        public Task<bool> InsertSnippetAsync(string snippet) => CallAsync<bool>("InsertSnippet", snippet);

        public Task FoldAllMarkerRegionsAsync() => CallAsync("FoldAllMarkerRegions");

        public Task FoldLevel1Async() => CallAsync("FoldLevel1");

        public Task UnfoldAllMarkerRegionsAsync() => CallAsync("UnfoldAllMarkerRegions");

        public Task UnfoldAllAsync() => CallAsync("UnfoldAll");

        /// <summary>
        /// Decoded from the page's JSON into a text/list pair. With no answer, both parts are null.
        /// </summary>
        public Task<(string, IList<int>)> GetTextAndReadOnlyLineNumbersAsync() => CallAsync<(string, IList<int>)>("GetTextAndReadOnlyLineNumbers");

        public Task SetTextAndReadOnlyLineNumbersAsync(string text, IList<int> readOnlyLineNumbers) =>
            CallAsync("SetTextAndReadOnlyLineNumbers", text, readOnlyLineNumbers);

        /// <summary>
        /// Differs from GetTextAsync() only by the extra prefix, which sends it to the page's
        /// GetTextWithPrefix.
        /// </summary>
        public Task<string> GetTextAsync(string prefixToAddToReadOnlyLines) => CallAsync<string>("GetTextWithPrefix", prefixToAddToReadOnlyLines);

        public Task SetTextAsync(string text, string prefixToAddToReadOnlyLines) => CallAsync("SetTextWithPrefix", text, prefixToAddToReadOnlyLines);

        // The matches (text with its capture groups, range) and the current match.
        public Task<(IList<(IList<string>, Range)>, (IList<string>, Range))> FindMatchesAsync(
            string searchString, bool isRegex, bool matchCase, bool captureMatches, bool highlight, bool directionBackwards) =>
            CallAsync<(IList<(IList<string>, Range)>, (IList<string>, Range))>(
                "FindMatches", searchString, isRegex, matchCase, captureMatches, highlight, directionBackwards);

        public Task<bool> GotoMatchStartingAtPositionAsync(int lineNumber, int character) =>
            CallAsync<bool>("GotoMatchStartingAtPosition", lineNumber, character);

        /// <summary>
        /// Both find directions call the same page function. The last argument is false here and
        /// true in FindPreviousMatchAsync.
        /// </summary>
        public Task<(IList<string>, Range)> FindNextMatchAsync(string searchString, bool isRegex, bool matchCase) =>
            CallAsync<(IList<string>, Range)>("FindNextMatch", searchString, isRegex, matchCase, false);

        public Task<(IList<string>, Range)> FindPreviousMatchAsync(string searchString, bool isRegex, bool matchCase) =>
            CallAsync<(IList<string>, Range)>("FindNextMatch", searchString, isRegex, matchCase, true);

        public Task ReplaceFindMatchesAsync(string replacementString) => CallAsync("ReplaceFindMatches", replacementString);

        public Task ReplaceFindMatchAsync(string replacementString) => CallAsync("ReplaceFindMatch", replacementString);

        public Task ClearFindMatchesAsync() => CallAsync("ClearFindMatches");

        /// <summary>
        /// Passes -1 where ToggleBreakpointAtLineNumberAsync passes a line number.
        /// </summary>
        public Task ToggleBreakpointForCurrentLineNumberAsync() => CallAsync("ToggleBreakpoint", -1);

        public Task ToggleBreakpointAtLineNumberAsync(int lineNumber) => CallAsync("ToggleBreakpoint", lineNumber);

        /// <summary>
        /// SetBreakpoint takes a second flag: true here and false in SetDisabledBreakpointAsync.
        /// </summary>
        public Task SetBreakpointAsync(int lineNumber) => CallAsync("SetBreakpoint", lineNumber, true);

        public Task SetDisabledBreakpointAsync(int lineNumber) => CallAsync("SetBreakpoint", lineNumber, false);

        public Task ClearBreakpointAsync(int lineNumber) => CallAsync("ClearBreakpoint", lineNumber);

        /// <summary>
        /// The same page function as ClearBreakpointAsync, with -1 in place of a line number.
        /// </summary>
        public Task ClearAllBreakpointsAsync() => CallAsync("ClearBreakpoint", -1);

        public Task<IList<int>> GetBreakpointLineNumbersAsync() => CallAsync<IList<int>>("GetBreakpointLineNumbers");

        // (line, disabled) for each breakpoint.
        public Task<IList<(int, bool)>> GetBreakpointsAsync() => CallAsync<IList<(int, bool)>>("GetBreakpoints");

        /// <summary>
        /// Sends an empty message, an empty description and a display length of 0.
        /// </summary>
        public Task BreakOnLineAsync(int lineNumber) => CallAsync("BreakOnLine", lineNumber, "", "", 0);

        public Task BreakOnLineWithExceptionAsync(int lineNumber, string exceptionMessage, string exceptionDescription) =>
            CallAsync("BreakOnLine", lineNumber, exceptionMessage, exceptionDescription, exceptionMessage.Length);

        public Task BreakOnLineWithExceptionAsync(int lineNumber, string message, int messageMaxDisplayLength) =>
            CallAsync("BreakOnLine", lineNumber, message, "", messageMaxDisplayLength);

        // -1 cancels every line.
        public Task CancelBreakOnLineAsync(int lineNumber) => CallAsync("CancelBreakOnLine", lineNumber);

        /// <summary>
        /// All eight arguments pass to the page unchanged, in this order.
        /// </summary>
        public Task DecorateLineWithIconAndRightSideMsgAsync(int lineNumber, string message, int messageMaxDisplayLength, string icon,
            string messageBgColor, string lineBgColor, bool showFullMessageInHover, int lightenErrBgPercent) =>
            CallAsync("DecorateLineWithIconAndRightSideMsg", lineNumber, message, messageMaxDisplayLength, icon,
                      messageBgColor, lineBgColor, showFullMessageInHover, lightenErrBgPercent);

        // -1 clears every line.
        public Task ClearDecorationsForLineAsync(int lineNumber) => CallAsync("ClearDecorationsForLine", lineNumber);
    }
}
