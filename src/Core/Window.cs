/*
 * Makes window-level calls to the page: the colour theme, the theme background colour, and listing
 * or triggering editor actions. The single TextEditor created here is the active editor and shares
 * the window's script function.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core {
    public class Window : EdScript {
        public Window(Func<string, Task<Option<string>>> executeScriptFunctionAsync) : base(executeScriptFunctionAsync) {
            ActiveTextEditor = new TextEditor(executeScriptFunctionAsync);
        }

        public TextEditor ActiveTextEditor { get; }

        public Task SetActiveColorThemeAsync(string theme) => CallAsync("SetActiveColorTheme", theme);

        /// <summary>
        /// If the page gives no answer, this reads as false.
        /// </summary>
        public Task<bool> SetThemeBackgroundColorAsync(string color) => CallAsync<bool>("SetThemeBackgroundColor", color);

        public Task ResetThemeBackgroundColorAsync() => CallAsync("ResetThemeBackgroundColor");

        /// <summary>
        /// Each pair is decoded from the page's JSON. No answer gives null.
        /// </summary>
        public Task<List<(string, string)>> GetSupportedActionsAsync() => CallAsync<List<(string, string)>>("GetSupportedActions");

        public Task TriggerActionAsync(string actionId) => CallAsync("TriggerAction", actionId);
    }
}
