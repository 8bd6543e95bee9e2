/*
 * Holds the editor's settings as public mutable fields with defaults: starting text, tab handling,
 * feature switches, scrollbar widths, and optional callbacks for completions and logging.
 * Reference-typed members without initializers, such as languageId, getCompletions, logger and
 * triggers, start out null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;



namespace Ed.Eto {
    class EdOptions {
        public string languageId;
        public string text = "";
        public bool replaceTabsWithSpaces = true;
        public int tabSize = 4;
        public bool disableContextMenu = true;
        public bool disableSearchAndReplace = true;
        public bool darkMode;
        public string fileName = "";
        public bool autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = true;
        public bool wordBasedAutoCompleteIsEnabled = true;
        public bool quickSuggestionsIsEnabled = true;
        /// <summary>
        /// Completion provider: receives a string, an int and a char, and asynchronously yields a
        /// list of candidate strings.
        /// </summary>
        public Func<string, int, char, Task<List<string>>> getCompletions;
        public Action<string> logger;
        public bool enableBreakpointSupport;
        public bool readOnly;
        public bool verticalScrollbarEnabled;
        public bool horizontalScrollbarEnabled;
        public bool minimapEnabled;
        public bool useExternalWindows;
        public int verticalScrollbarWidth = 10;
        public int horizontalScrollbarWidth = 10;
        public List<(char trigger, bool alwaysShow)> triggers;
        public bool alwaysShowAutocompletions;
        public bool alwaysShowSignatureHelp;
    }
}
