/*
 * Sets and reads editor options, one page call each. These cover read-only mode, completion
 * behaviour, whitespace and indentation, line numbers, font, minimap, scrollbars, breakpoint
 * support and the external completion handler. Setters complete when the page call finishes.
 * Getters decode the page's JSON, and a missing answer gives false or a default tuple.
 */
using System;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core {
    public class TextEditorOptions : EdScript {
        public TextEditorOptions(Func<string, Task<Option<string>>> executeScriptFunctionAsync) : base(executeScriptFunctionAsync) { }

        public Task SetReadOnlyAsync(bool readOnly) => CallAsync("SetReadOnly", readOnly);

        public Task AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpenAsync(bool enabled) =>
            CallAsync("AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpen", enabled);

        public Task WordBasedAutoCompleteIsEnabledAsync(bool enabled) => CallAsync("WordBasedAutoCompleteIsEnabled", enabled);

        public Task QuickSuggestionsIsEnabledAsync(bool enabled) => CallAsync("QuickSuggestionsIsEnabled", enabled);

        public Task SetWhitespaceVisibleAsync(bool visible) => CallAsync("SetWhitespaceVisible", visible);

        /// <summary>
        /// If the page returns nothing, this reads as false.
        /// </summary>
        public Task<bool> GetIndentationGuidesVisibleAsync() => CallAsync<bool>("GetIndentationGuidesVisible");

        public Task SetIndentationGuidesVisibleAsync(bool visible) => CallAsync("SetIndentationGuidesVisible", visible);

        public Task SetInsertSpacesAsync(bool insertSpaces) => CallAsync("SetInsertSpaces", insertSpaces);

        /// <summary>
        /// The tab size is passed unchecked.
        /// </summary>
        public Task SetTabSizeAsync(int tabSize) => CallAsync("SetTabSize", tabSize);

        // Detects the indentation from the text and applies it:
        // (whether a setting changed, tab size, insert spaces).
        public Task<(bool, int, bool)> DetectIndentationAsync() => CallAsync<(bool, int, bool)>("DetectIndentation");

        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public Task NormalizeIndentationAsync() => CallAsync("NormalizeIndentation");

        public Task SetLineNumbersAsync(Workspace.TextEditorLineNumbersStyle style) =>
            CallAsync("SetLineNumbers", style == Workspace.TextEditorLineNumbersStyle.On ? "on" : "off");

        public Task SetFontFamilyAsync(string fontFamily) => CallAsync("SetFontFamily", fontFamily);

        public Task SetFontSizeAsync(int fontSize) => CallAsync("SetFontSize", fontSize);

        public Task SetMinimapEnabledAsync(bool enabled) => CallAsync("SetMinimapEnabled", enabled);

        /// <summary>
        /// The flag and the width travel together. SetVerticalScrollbarWidthAsync changes only the
        /// width.
        /// </summary>
        public Task SetVerticalScrollbarEnabledAsync(bool enabled, int width) => CallAsync("SetVerticalScrollbarEnabled", enabled, width);

        public Task SetVerticalScrollbarWidthAsync(int width) => CallAsync("SetVerticalScrollbarWidth", width);

        public Task SetHorizontalScrollbarEnabledAsync(bool enabled, int width) => CallAsync("SetHorizontalScrollbarEnabled", enabled, width);

        public Task SetHorizontalScrollbarWidthAsync(int width) => CallAsync("SetHorizontalScrollbarWidth", width);

        public Task SetBreakpointSupportEnabledAsync(bool enabled) => CallAsync("SetBreakpointSupportEnabled", enabled);

        /// <summary>
        /// If the page returns nothing, this reads as false, the same as a handler that is off.
        /// </summary>
        public Task<bool> IsUseProvideCompletionsExternalHandlerAsync() => CallAsync<bool>("IsUseProvideCompletionsExternalHandler");

        public Task SetUseProvideCompletionsExternalHandlerAsync(bool useExternalHandler) =>
            CallAsync("SetUseProvideCompletionsExternalHandler", useExternalHandler);
    }
}
