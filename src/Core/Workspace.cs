/*
 * Page-wide switches: three calls without arguments that each run a page disable function. It also
 * holds the line-numbers style that TextEditorOptions maps to "on" or "off".
 */
using System;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core {
    public class Workspace : EdScript {
        public enum TextEditorLineNumbersStyle { On, Off }

        public Workspace(Func<string, Task<Option<string>>> executeScriptFunctionAsync) : base(executeScriptFunctionAsync) { }

        public Task DisableBrowserContextMenuAsync() => CallAsync("DisableBrowserContextMenu");

        public Task DisableSearchReplaceCtrlFKeyBindingAsync() => CallAsync("DisableSearchReplaceCtrlFKeyBinding");

        public Task DisableComponentPaletteF1KeyBindingAsync() => CallAsync("DisableComponentPaletteF1KeyBinding");
    }
}
