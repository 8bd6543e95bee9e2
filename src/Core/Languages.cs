/*
 * Wraps the page's language functions. It lists languages, reports whether the page's completion
 * window is visible, adds or clears diagnostics, and connects to a language server. Each call
 * sends one ed.<Name>(...) through EdScript.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core {
    public class Languages : EdScript {
        public Languages(Func<string, Task<Option<string>>> executeScriptFunctionAsync) : base(executeScriptFunctionAsync) { }

        /// <summary>
        /// When the page returns nothing, the list is null.
        /// </summary>
        public Task<IList<string>> GetLanguagesAsync() => CallAsync<IList<string>>("GetLanguages");

        /// <summary>
        /// No answer from the page reads as false.
        /// </summary>
        public Task<bool> GetCodeCompletionWindowIsVisibleAsync() => CallAsync<bool>("GetCodeCompletionWindowIsVisible");

        // Each diagnostic: (text, Monaco severity, startLine, endLine, startColumn, endColumn).
        public Task AddDiagnosticsAsync(List<(string, int, int, int, int, int)> diagnostics, bool ignoreIfCodeCompletionWindowIsVisible) =>
            CallAsync("AddDiagnostics", diagnostics, ignoreIfCodeCompletionWindowIsVisible);

        public Task ClearDiagnosticsAsync() => CallAsync("ClearDiagnostics");

        public Task ConnectToLanguageServerAsync(int serverPortNumber, string langId) =>
            CallAsync("ConnectToLanguageServer", serverPortNumber, langId);
    }
}
