/*
 * Stands for the active editor. It creates its TextEditorOptions and TextDocument on the same
 * script function, so all three send their calls to the one page. It reveals ranges, hooks up the
 * page's completion providers and tells the page whether the external completion and
 * signature-help windows are shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Common;
using Ed.Core.api.Workspace;

namespace Ed.Core {
    public class TextEditor : EdScript {
        public TextEditor(Func<string, Task<Option<string>>> executeScriptFunctionAsync) : base(executeScriptFunctionAsync) {
            Options = new TextEditorOptions(executeScriptFunctionAsync);
            Document = new TextDocument(executeScriptFunctionAsync);
        }

        public TextEditorOptions Options { get; }
        public TextDocument Document { get; }

        // Moves the cursor to the range and scrolls it into view.
        public Task RevealRangeAsync(Range range) =>
            CallAsync("RevealRange", range.Start.Line, range.Start.Character, range.End.Line, range.End.Character);

        public Task HookupCompletionProviderAsync(List<char> triggers) =>
            CallAsync("HookupCompletionProvider", false, triggers);

        public Task HookupCompletionProviderWithSymbolKindAsync(List<char> triggers) =>
            CallAsync("HookupCompletionProviderWithSymbolKind", triggers, false);

        public Task HookupCompletionProviderWithSymbolKindAndDocsAsync(List<char> triggers) =>
            CallAsync("HookupCompletionProviderWithSymbolKind", triggers, true);

        public Task HookupCompletionProviderAsync2(List<char> triggers) => CallAsync("HookupCompletionProvider2", triggers);

        // While a floating window is shown the page leaves Tab, Up, Down and Escape to C#.
        public Task Set_AC_WindowVisibility(bool visible) => CallAsync("Set_AC_WindowVisibility", visible);

        /// <summary>
        /// Takes the same one-flag form as Set_AC_WindowVisibility.
        /// </summary>
        public Task Set_SH_WindowVisibility(bool visible) => CallAsync("Set_SH_WindowVisibility", visible);
    }
}
