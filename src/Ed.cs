/*
 * Hosts a code editor page inside an Eto WebView and exposes it as a .NET editor API. The
 * constructor only stores options in fields and starts loading Core.Env.Source. On the first
 * DocumentLoaded while the editor is not yet initialized, InitializeEditor pushes those fields to
 * the page, EditorIsInitialized becomes true and EditorInitialized is raised; after that,
 * main-frame navigations are cancelled. Most properties and methods forward to lazily built
 * Core.Window, Core.Workspace or Core.Languages wrappers around the handler's script function, and
 * many getters go through getAsync, which returns defaults before initialization. Page events
 * arrive from the handler as JSON strings, are parsed, given screen coordinates where needed, and
 * re-raised on the UI thread; an optional mode drives external autocomplete and signature-help
 * windows from those events.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Ed.Common;
using Ed.Core.Json2DotnetTypes;
using Ed.Core;
using System.Linq;
using ExternalWindowsHandling = Ed.Eto.forms;
using System.Runtime.CompilerServices;

namespace Ed.Eto {

    /// <summary>
    /// The Eto.Handler attribute makes Eto resolve the nested IHandler for this control.
    /// base.Handler is therefore the platform implementation of that interface, and every Subscribe
    /// and Register call below goes through it.
    /// </summary>
    [global::Eto.Handler(typeof(IHandler))]
    public class Ed : WebView, IEd, IReadOnlySupport {

        /******** External/silent windows support declarations and related methods ********/
        #region ExternalWindowsSupport

        public static bool UseExternalAC = false;

        /// <summary>
        /// Process-wide list of (character, flag) pairs. The cursor handler reads the flag as
        /// whether a hidden autocomplete window should be shown when that character is typed. An
        /// instance copies this list only if UseExternalAC is true at construction, or when
        /// OnTestEdCommandOptionsChanged is raised. It may be null until something assigns it.
        /// </summary>
        public static List<(char, bool)> Triggers;

        /// <summary>
        /// Static, so one raise reaches every live editor that subscribed in its constructor.
        /// </summary>
        internal static event EventHandler<EventArgs> TestEdCommandOptionsChanged;
        /// <summary>
        /// Raises the static event with a null sender. Set Triggers, AlwaysShowAutocompletions and
        /// AlwaysShowSignatureHelp first, because each subscriber copies those statics during this
        /// call. Any editor's values are overwritten this way, whatever UseExternalAC was when it
        /// was built.
        /// </summary>
        public static void OnTestEdCommandOptionsChanged(EventArgs e) {
            if (TestEdCommandOptionsChanged != null)
                TestEdCommandOptionsChanged(null, e);
        }

        // The static event would keep a disposed editor alive, so the editor leaves it on Dispose.
        EventHandler<EventArgs> edCommandOptionsChanged;
        /// <summary>
        /// Removes the exact delegate stored in edCommandOptionsChanged, then disposes the base.
        /// Each editor stores its own lambda instance, so this detaches only this editor.
        /// </summary>
        protected override void Dispose(bool disposing) {
            TestEdCommandOptionsChanged -= edCommandOptionsChanged;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every constructor writes this as the negation of UseExternalAC. It therefore reflects
        /// the setting seen by the most recently constructed editor, not any one instance.
        /// </summary>
        public static bool EdSetToUseBuiltInAC = false;

        /// <summary>
        /// Shared defaults. An instance copies them only when UseExternalAC is true at construction
        /// or when the static change event is raised; otherwise its values come from EdOptions.
        /// </summary>
        public static bool AlwaysShowAutocompletions = false;
        /// <summary>
        /// Starts as true. With external windows, that makes every cursor move refresh signature
        /// help until it is cleared.
        /// </summary>
        public static bool AlwaysShowSignatureHelp = true;

        #endregion

        /// <summary>
        /// Set only in OnEditorInitialized and never cleared by this class. It gates document
        /// loading, event forwarding, Focus and every getter that goes through getAsync.
        /// </summary>
        bool editorIsInitialized;
        /// <summary>
        /// Raised after InitializeEditor has started its option scripts. Several of those scripts
        /// are fire-and-forget, so they may still be running when handlers of this event run.
        /// </summary>
        public event EventHandler<EventArgs> EditorInitialized;
        /// <summary>
        /// Raised near the end of InitializeEditor, before ed commands are enabled and before
        /// EditorIsInitialized becomes true. Getters that go through getAsync still return defaults
        /// inside these handlers.
        /// </summary>
        public event EventHandler<EventArgs> EditorInitializing;
        /// <summary>
        /// The setter is private, and OnEditorInitialized is its only caller.
        /// </summary>
        public bool EditorIsInitialized {
            private set => editorIsInitialized = value;
            get => editorIsInitialized;
        }

        #region EditorInitialized

        /// <summary>
        /// Sets the flag before raising the event. Subscribers can then call getAsync-based getters
        /// at once, and Ed_DocumentLoading starts cancelling main-frame navigations from this
        /// point.
        /// </summary>
        void OnEditorInitialized(
            EventArgs e
        ) {
            EditorIsInitialized = true;

            EditorInitialized?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// async void override. base.Focus runs synchronously. Only after initialization is a
        /// script sent asking the page-side editor to take focus. Callers cannot await it, so page
        /// focus may arrive after Focus has returned.
        /// </summary>
        public override async void Focus() {
            base.Focus();
            if (EditorIsInitialized) {
                _ = await this.ExecuteScriptAsync("ed.EditorFocus()");
            }
        }

        void OnEditorInitializing(
            EventArgs e
        ) {
            EditorInitializing?.Invoke(this, e);
        }


        #region Eto-specific constructor and properties and methods

        /// <summary>
        /// Packs the parameters into an EdOptions and hands it to the internal constructor. Options
        /// not listed here (scrollbars, minimap, triggers, external windows, suggestion toggles)
        /// keep EdOptions' own defaults.
        /// </summary>
        public Ed(
            string languageId,
            string text = "",
            bool replaceTabsWithSpaces = true,
            int tabSize = 4,
            bool darkMode = false,
            Func<string, int, char, Task<List<string>>> getCompletions = null,
            Action<string> logger = null,
            bool disableContextMenu = true,
            bool disableSearchAndReplace = true,
            bool enableBreakpointSupport = false,
            string fileName = "",
            bool readOnly = false
        ) : this(new EdOptions {
            languageId = languageId,
            text = text,
            replaceTabsWithSpaces = replaceTabsWithSpaces,
            tabSize = tabSize,
            darkMode = darkMode,
            getCompletions = getCompletions,
            logger = logger,
            disableContextMenu = disableContextMenu,
            disableSearchAndReplace = disableSearchAndReplace,
            enableBreakpointSupport = enableBreakpointSupport,
            fileName = fileName,
            readOnly = readOnly
        }) { }

        /// <summary>
        /// Only copies options into fields and wires events; nothing is sent to the page here,
        /// because no page is loaded yet. InitializeEditor applies these values when DocumentLoaded
        /// first fires. Url is assigned after the document handlers are attached, so the first
        /// DocumentLoaded is not missed.
        /// </summary>
        internal Ed(EdOptions edOpts) {

            // The same logger serves this instance (key and coordinate traces) and the platform
            // handler.
            logger = edOpts.logger;
            Handler.Logger = edOpts.logger;

            languageId = edOpts.languageId;
            tabSize = edOpts.tabSize;
            replaceTabsWithSpaces = edOpts.replaceTabsWithSpaces;
            // darkMode chooses only between the two Visual Studio themes. The high-contrast theme
            // can be set later through Theme.
            theme = edOpts.darkMode ? BuiltInTheme.VisualStudioDark : BuiltInTheme.VisualStudioLight;
            textSetThroughCtor = edOpts.text;
            getCompletionsSetThroughCtor = edOpts.getCompletions;
            fileName = edOpts.fileName;

            disableContextMenu = edOpts.disableContextMenu;
            disableSearchAndReplace = edOpts.disableSearchAndReplace;
            enableBreakpointSupport = edOpts.enableBreakpointSupport;

            readOnly = edOpts.readOnly;

            // These fields seed InitializeEditor, which sends a value only when it differs from
            // the field initializers: false for the three suggestion flags, a width other than 10,
            // and true for the scrollbar and minimap flags.
            autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = edOpts.autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen;
            wordBasedAutoCompleteIsEnabled = edOpts.wordBasedAutoCompleteIsEnabled;
            quickSuggestionsIsEnabled = edOpts.quickSuggestionsIsEnabled;

            verticalScrollbarEnabled = edOpts.verticalScrollbarEnabled;
            verticalScrollbarWidth = edOpts.verticalScrollbarWidth;
            horizontalScrollbarEnabled = edOpts.horizontalScrollbarEnabled;
            horizontalScrollbarWidth = edOpts.horizontalScrollbarWidth;
            minimapEnabled = edOpts.minimapEnabled;

            // If UseExternalAC is true, we *have to* use external windows.
            useExternalWindows = UseExternalAC || edOpts.useExternalWindows;

            // If UseExternalAC is set to true the AC is handled
            // by a third-party program.
            EdSetToUseBuiltInAC = !UseExternalAC;

            // If the AC is handled by a third-party program use the values set
            // globally, otherwise use the values from the options.
            // A change of the global options overwrites the local values.
            triggers = UseExternalAC ? Triggers : edOpts.triggers;
            // Example: with UseExternalAC true and the static AlwaysShowAutocompletions false, an
            // editor whose options say true still starts with false.
            alwaysShowAutocompletions = UseExternalAC ? AlwaysShowAutocompletions : edOpts.alwaysShowAutocompletions;
            alwaysShowSignatureHelp = UseExternalAC ? AlwaysShowSignatureHelp : edOpts.alwaysShowSignatureHelp;

            // The lambda is kept in a field so Dispose can remove this same delegate. It reads the
            // statics at raise time, not at construction.
            TestEdCommandOptionsChanged += edCommandOptionsChanged = (s, e) => {
                triggers = Triggers;
                alwaysShowAutocompletions = AlwaysShowAutocompletions;
                alwaysShowSignatureHelp = AlwaysShowSignatureHelp;
            };

            // The three wrappers are created on first access, not here. Each is built from
            // ExecuteScriptFunctionAsync, the handler's script runner.
            languages = new Lazy<Core.Languages>(() => {
                return new Core.Languages(ExecuteScriptFunctionAsync);
            });

            window = new Lazy<Core.Window>(() => {
                return new Core.Window(ExecuteScriptFunctionAsync);
            });

            workspace = new Lazy<Core.Workspace>(() => {
                return new Core.Workspace(ExecuteScriptFunctionAsync);
            });

            // Once the editor is initialized, main-frame navigations are cancelled so the loaded
            // editor page stays in place.
            DocumentLoading += Ed_DocumentLoading;

            // Ed_DocumentLoaded therefore acts only on a load that arrives while
            // EditorIsInitialized is still false.
            DocumentLoaded += Ed_DocumentLoaded; // This event may fire multiple times.

            // Font zoom shortcuts are handled on the .NET side, through the control's own KeyDown.
            KeyDown += Ed_DefaultFontZoomKeyBindings;

            // Assigning Url starts loading the editor page.
            Url = Core.Env.Source;

            LostFocus += (s, e) => {
            };

            GotFocus += (s, e) => {
            };
        }

        /// <summary>
        /// InitializeEditor never sends the font family or size. These values reach the page only
        /// when FontFamily or FontSize is set or a zoom key is used.
        /// </summary>
        const string defaultMonacoFontFamily = "Consolas";
        const int defaultMonacoEdFontSize = 14;
        /// <summary>
        /// Limits for the zoom keys: IncreaseFontSize stops at 60 and DecreaseFontSize at 5. The
        /// FontSize setter itself applies no limit.
        /// </summary>
        const int maxFontSize = 60;
        const int minFontSize = 5;

        string fontFamily = defaultMonacoFontFamily;
        /// <summary>
        /// Holds the last size assigned through FontSize, which ResetFontSize returns to. The zoom
        /// keys change only fontSize.
        /// </summary>
        int fontSizeSetProgrammatically = defaultMonacoEdFontSize;
        int fontSize = defaultMonacoEdFontSize;

        /// <summary>
        /// Logs every key, then tests the reset, increase and decrease groups in that order. A
        /// match marks the key handled and stops. Example: at 14, two presses of Ctrl+Shift+= give
        /// 16, and Ctrl+Shift+Alt+Right returns to 14, or to whatever FontSize was last set to.
        /// </summary>
        void Ed_DefaultFontZoomKeyBindings(object s, KeyEventArgs e) {
            logger?.Invoke(e.KeyData.ToString() + " " + e.Key.ToString());

            // Reset font size to the value with which the editor was initialized.
            if (e.IsKeyDown(Keys.Right, Keys.Shift | Keys.Alt | Keys.Control) ||
                e.IsKeyDown(Keys.Right, Keys.Shift | Keys.Alt | Keys.Control | Keys.Application)) {
                ResetFontSize();
                e.Handled = true;
                return;
            }

            // Increase font size.
            if (e.IsKeyDown(Keys.Equal, Keys.Shift | Keys.Control) ||
                e.IsKeyDown(Keys.Up, Keys.Shift | Keys.Alt | Keys.Control)) {
                IncreaseFontSize();
                e.Handled = true;
                return;
            }

            // Decrease font size.
            if (e.IsKeyDown(Keys.Minus, Keys.Control) ||
                e.IsKeyDown(Keys.Subtract, Keys.Control) ||
                e.IsKeyDown(Keys.Down, Keys.Shift | Keys.Alt | Keys.Control)) {
                DecreaseFontSize();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Before initialization nothing is cancelled, so the first page load goes through.
        /// Afterwards every main-frame navigation is cancelled and the initialized page stays.
        /// Sub-frame loads are not affected.
        /// </summary>
        void Ed_DocumentLoading(object sender, WebViewLoadingEventArgs e) {
            if (EditorIsInitialized && e.IsMainFrame) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// InitializeEditor runs before the flag is set. If it throws, EditorIsInitialized stays
        /// false, and a later DocumentLoaded will try again.
        /// </summary>
        void Ed_DocumentLoaded(object sender, WebViewLoadedEventArgs e) {
            if (!EditorIsInitialized) {
                InitializeEditor();
                OnEditorInitialized(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Replays the constructor options by assigning the public properties. Their setters start
        /// page calls through Window and Workspace without awaiting them. FileName and LanguageId
        /// are issued before the text, and the text only when non-empty. Flags that match the field
        /// initializers are not sent again.
        /// </summary>
        void InitializeEditor() {

            // make sure models are initialized correctly.
            if (!string.IsNullOrWhiteSpace(fileName)) {
                // A blank name is skipped rather than sent.
                FileName = fileName;
            }

            LanguageId = languageId;
            TabSize = tabSize;
            InsertSpaces = replaceTabsWithSpaces;

            Theme = theme;

            // The task is discarded, so initialization does not wait for the text to reach the
            // page.
            if (!string.IsNullOrEmpty(textSetThroughCtor)) {
                _ = SetTextAsync(textSetThroughCtor);
            }

            if (minimapEnabled) {
                MinimapEnabled = true;
            }

            // Register getCompletions if set through the constructor.
            if (getCompletionsSetThroughCtor != null) {
                // A constructor-supplied provider is registered here, not in the constructor,
                // because registration runs a page script.
                _ = RegisterGetCompletionsAsync(getCompletionsSetThroughCtor);
            }

            // Subscribed only after the first load, so layout scripts never target an unloaded
            // page. Each resize sends the control's current width and height. The empty catch
            // keeps a failed script from escaping this async void handler.
            SizeChanged += async (s, ea) => {
                try {
                    logger?.Invoke($"SizeChanged: {Size}");

                    _ = await ExecuteScriptAsync($"ed.layoutTo({Size.Width}, {Size.Height});");
                } catch { }
            };

            if (disableContextMenu) {
                _ = Workspace.DisableBrowserContextMenuAsync();
            }

            if (disableSearchAndReplace) {
                _ = Workspace.DisableSearchReplaceCtrlFKeyBindingAsync();
            }
            // The F1 binding is always disabled. The context-menu and Ctrl+F bindings above follow
            // the options.
            _ = Workspace.DisableComponentPaletteF1KeyBindingAsync();

            if (enableBreakpointSupport) {
                BreakpointSupportEnabled = true;
            }

            if (readOnly) {
                ReadOnly = true;
            }

            // Each of these three setters runs only for false. True equals the field initializer
            // and is not sent.
            if (!this.autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen) {
                AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = this.autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen;
            }

            if (!this.wordBasedAutoCompleteIsEnabled) {
                WordBasedAutoCompleteIsEnabled = this.wordBasedAutoCompleteIsEnabled;
            }

            if (!this.quickSuggestionsIsEnabled) {
                QuickSuggestionsIsEnabled = false;
            }


            // Width 10 is the field's starting value, so only a different width is sent. The
            // enabled fields were already copied in the constructor. So when a scrollbar is
            // enabled, the width setter sends at once; otherwise it only stores. The enable calls
            // below also carry the width.
            if (verticalScrollbarWidth != 10) {
                VerticalScrollbarWidth = verticalScrollbarWidth;
            }

            if (horizontalScrollbarWidth != 10) {
                HorizontalScrollbarWidth = horizontalScrollbarWidth;
            }

            if (verticalScrollbarEnabled) {
                VerticalScrollbarEnabled = verticalScrollbarEnabled;
            }

            if (horizontalScrollbarEnabled) {
                HorizontalScrollbarEnabled = horizontalScrollbarEnabled;
            }

            if (minimapEnabled) {
                MinimapEnabled = minimapEnabled;
            }

            OnEditorInitializing(EventArgs.Empty);

            // Not awaited. It runs the page script only if the handler accepts the command
            // callback.
            EnableEdCommandsAsync();
        }

        /// <summary>
        /// Gate for most getters. Before initialization it returns default(T) without calling the
        /// page, so reference results are null and tuples are all-default. Example: GetTextAsync
        /// before the first load completes yields null, not "".
        /// </summary>
        async Task<T> getAsync<T>(Func<Task<T>> funcAsync) {
            if (!EditorIsInitialized) {
                return default(T);
            }
            return await funcAsync();
        }


        /******** Editor functions ********/
        #region Options-related editor functions

        bool readOnly;
        /// <summary>
        /// Pattern shared by the option properties: the setter stores the field and starts the page
        /// call in one expression, discarding the task. The getter returns the stored field, not a
        /// value read back from the page.
        /// </summary>
        public bool ReadOnly {
            set => Window.ActiveTextEditor.Options.SetReadOnlyAsync(readOnly = value);
            get => readOnly;
        }

        bool autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = true;
        public bool AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpen {
            set => Window.ActiveTextEditor.Options.AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpenAsync(autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = value);
            get => autoCompleteIsEnabledWhenSignatureHelpWindowIsOpen;
        }

        bool wordBasedAutoCompleteIsEnabled = true;
        public bool WordBasedAutoCompleteIsEnabled {
            // RegisterProvideCompletionsWithExtWindowsAsync turns this off, together with
            // QuickSuggestionsIsEnabled.
            set => Window.ActiveTextEditor.Options.WordBasedAutoCompleteIsEnabledAsync(wordBasedAutoCompleteIsEnabled = value);
            get => wordBasedAutoCompleteIsEnabled;
        }

        bool quickSuggestionsIsEnabled = true;
        public bool QuickSuggestionsIsEnabled {
            set => Window.ActiveTextEditor.Options.QuickSuggestionsIsEnabledAsync(quickSuggestionsIsEnabled = value);
            get => quickSuggestionsIsEnabled;
        }

        bool whitespaceVisible = false;
        public bool WhitespaceVisible {
            set => Window.ActiveTextEditor.Options.SetWhitespaceVisibleAsync(whitespaceVisible = value);
            get => whitespaceVisible;
        }

        /// <summary>
        /// Not cached in a field and not gated by getAsync, so each call asks the page directly.
        /// </summary>
        public Task<bool> GetIndentationGuidesVisibleAsync() {
            return Window.ActiveTextEditor.Options.GetIndentationGuidesVisibleAsync();
        }

        public Task SetIndentationGuidesVisibleAsync(bool visible) {
            return Window.ActiveTextEditor.Options.SetIndentationGuidesVisibleAsync(visible);
        }

        bool replaceTabsWithSpaces = true;
        /// <summary>
        /// Backed by replaceTabsWithSpaces. SetIndentationSettingsBasedOnContentAsync also
        /// overwrites that field, without sending anything.
        /// </summary>
        public bool InsertSpaces {
            set => Window.ActiveTextEditor.Options.SetInsertSpacesAsync(replaceTabsWithSpaces = value);
            get => replaceTabsWithSpaces;
        }

        int tabSize = 4;
        public int TabSize {
            set => Window.ActiveTextEditor.Options.SetTabSizeAsync(tabSize = value);
            get => tabSize;
        }

        bool lineNumbersEnabled = true;
        public bool LineNumbersEnabled {
            // The assignment inside the conditional stores the flag and picks On or Off in a
            // single expression.
            set => Window.ActiveTextEditor.Options.SetLineNumbersAsync((lineNumbersEnabled = value) ? Workspace.TextEditorLineNumbersStyle.On : Workspace.TextEditorLineNumbersStyle.Off);
            get => lineNumbersEnabled;
        }

        /// <summary>
        /// Asks the page to detect indentation from the content. It then updates only the cached
        /// tabSize and replaceTabsWithSpaces, so TabSize and InsertSpaces report the detected
        /// values without another page call. It returns whether anything changed and the detected
        /// tab size; the insert-spaces result is cached but not returned.
        /// </summary>
        public async Task<(bool, int)> SetIndentationSettingsBasedOnContentAsync() {
            var (changed, detectedTabSize, insertSpaces) = await Window.ActiveTextEditor.Options.DetectIndentationAsync();
            (tabSize, replaceTabsWithSpaces) = (detectedTabSize, insertSpaces);
            return (changed, detectedTabSize);
        }

        public Task NormalizeIndentationAsync() {
            return Window.ActiveTextEditor.Options.NormalizeIndentationAsync();
        }

        public string FontFamily {
            // A null family is stored and sent as an empty string.
            set => Window.ActiveTextEditor.Options.SetFontFamilyAsync(fontFamily = value ?? "");
            get => fontFamily;
        }

        public int FontSize {
            // Also moves the reset point used by ResetFontSize. No range check is done. Example:
            // after FontSize = 80, the increase key does nothing, while the decrease key steps to
            // 79.
            set => Window.ActiveTextEditor.Options.SetFontSizeAsync(fontSize = fontSizeSetProgrammatically = value);
            get => fontSize;
        }

        /// <summary>
        /// Changes only fontSize, so a reset still returns to the last programmatic size. Example:
        /// at 59 one press gives 60; at 60 nothing happens.
        /// </summary>
        void IncreaseFontSize() {
            if (fontSize < maxFontSize) {
                _ = Window.ActiveTextEditor.Options.SetFontSizeAsync(++fontSize);
            }
        }

        /// <summary>
        /// Example: at 6 one press gives 5; at 5 nothing happens.
        /// </summary>
        void DecreaseFontSize() {
            if (fontSize > minFontSize) {
                _ = Window.ActiveTextEditor.Options.SetFontSizeAsync(--fontSize);
            }
        }

        /// <summary>
        /// Goes through the FontSize setter. That setter reassigns fontSizeSetProgrammatically to
        /// the same value and sends the size to the page.
        /// </summary>
        void ResetFontSize() {
            FontSize = fontSizeSetProgrammatically;
        }

        #endregion

        #region Editor document model-related methods

        public string FileName {
            // Stores the name and sends it to the document. InitializeEditor replays it only when
            // it is not blank.
            set => Window.ActiveTextEditor.Document.SetFileNameAsync(fileName = value);
            get => fileName;
        }

        /// <summary>
        /// Not gated by getAsync, so it calls the page even before initialization. The
        /// external-window code treats Item1 as the line and Item2 as the column.
        /// </summary>
        public Task<(int, int)> GetCurrentPositionAsync() {
            return Window.ActiveTextEditor.Document.GetCurrentPositionAsync();
        }

        internal Task<int> GetCurrentOffsetAtPositionAsync() {
            return Window.ActiveTextEditor.Document.GetOffsetAtCurrentPositionAsync();
        }

        /// <summary>
        /// FetchSetShowSignatureHelp calls this with column 0 as a base offset, then adds a column
        /// offset within the line.
        /// </summary>
        internal Task<int> GetOffsetAtPositionAsync(int lineNumber, int column) {
            return Window.ActiveTextEditor.Document.GetOffsetAtPositionAsync(lineNumber, column);
        }

        public Task<string> GetWordAtCurrentPositionAsync() {
            return getAsync(() => {
                return Window.ActiveTextEditor.Document.GetWordAtCurrentPositionAsync();
            });
        }

        public Task<string> GetSelectedTextAsync() {
            return getAsync(() => {
                return Window.ActiveTextEditor.Document.GetSelectedTextAsync();
            });
        }

        public Task<string> GetLineTextAsync(int lineNumber) {
            return getAsync(() => {
                return Window.ActiveTextEditor.Document.GetLineTextAsync(lineNumber);
            });
        }

        /// <summary>
        /// Passes -1 as the line number. By this method's name, -1 stands for the cursor's line.
        /// CancelBreakOnLineAsync() and ClearDecorationsForAllLinesAsync also pass -1 in place of a
        /// line.
        /// </summary>
        public Task<string> GetCurrentLineTextAsync() {
            return GetLineTextAsync(-1);
        }

        /// <summary>
        /// Null before initialization, via getAsync.
        /// </summary>
        public Task<string> GetTextAsync() {
            return getAsync(() => {
                return Window.ActiveTextEditor.Document.GetTextAsync();
            });
        }

        /// <summary>
        /// Not gated, unlike the getters. That lets InitializeEditor call it while
        /// EditorIsInitialized is still false.
        /// </summary>
        public Task SetTextAsync(string value) {
            return Window.ActiveTextEditor.Document.SetTextAsync(value);
        }

        public Task InsertTextAtCursorPositionAsync(string text) {
            return Window.ActiveTextEditor.Document.InsertTextAtCursorPositionAsync(text);
        }

        public Task InsertTextAsync(string text, int lineNumber, int character) {
            return Window.ActiveTextEditor.Document.InsertTextAsync(text, lineNumber, character);
        }

        public Task<string> RemoveTextAsync(int fromLineNumber, int fromCharacter, int toLineNumber, int toCharacter) {
            return Window.ActiveTextEditor.Document.RemoveTextAsync(fromLineNumber, fromCharacter, toLineNumber, toCharacter);
        }

        public Task<string> ReplaceTextAsync(string text, int fromLineNumber, int fromCharacter, int toLineNumber, int toCharacter) {
            return Window.ActiveTextEditor.Document.ReplaceTextAsync(text, fromLineNumber, fromCharacter, toLineNumber, toCharacter);
        }

        public Task<string> ReplaceSelectedTextAsync(string text) {
            return Window.ActiveTextEditor.Document.ReplaceSelectedTextAsync(text);
        }

        public Task FoldAllMarkerRegionsAsync() {
            return Window.ActiveTextEditor.Document.FoldAllMarkerRegionsAsync();
        }

        public Task FoldLevel1Async() {
            return Window.ActiveTextEditor.Document.FoldLevel1Async();
        }

        public Task UnfoldAllMarkerRegionsAsync() {
            return Window.ActiveTextEditor.Document.UnfoldAllMarkerRegionsAsync();
        }

        public Task UnfoldAllAsync() {
            return Window.ActiveTextEditor.Document.UnfoldAllAsync();
        }

        #endregion


        #region Editor theme-related methods

        BuiltInTheme theme = BuiltInTheme.Unknown;
        /// <summary>
        /// Rejects Unknown, which is also the field's starting value. Any other value is stored and
        /// sent under the string name from Theme_e2s. The constructor always sets a known theme, so
        /// InitializeEditor never hits this check.
        /// </summary>
        public BuiltInTheme Theme {
            set {
                if (value == BuiltInTheme.Unknown) {
                    throw new ArgumentException(
                        $"{nameof(Theme)} cannot be set to {nameof(BuiltInTheme.Unknown)}"
                    );
                }
                _ = Window.SetActiveColorThemeAsync(Theme_e2s(theme = value));
            }
            get => theme;
        }


        /// <summary>
        /// Sets the top-level background color of the current color theme.
        /// You can pass a color string in hex (RGB/RRGGBB) format or a
        /// color literal (of any casing) in the list found here:
        /// https://developer.mozilla.org/en-US/docs/Web/CSS/color_value
        /// </summary>
        internal Task<bool> SetThemeBackgroundColorAsync(string bgClr) {
            return Window.SetThemeBackgroundColorAsync(bgClr);
        }

        /// <summary>
        /// Resets the color theme to its original state.
        /// </summary>
        internal Task ResetThemeBackgroundColorAsync() {
            return Window.ResetThemeBackgroundColorAsync();
        }

        #endregion


        #region Editor language-related methods

        public Task<IList<string>> GetLanguageIdsAsync() {
            return getAsync(() => {
                return Languages.GetLanguagesAsync();
            });
        }

        /// <summary>
        /// Every constructor overwrites this initializer from the options.
        /// </summary>
        string languageId = "python";
        public string LanguageId {
            set => Window.ActiveTextEditor.Document.SetLanguageIdAsync(languageId = value);
            get => languageId;
        }

        #endregion

        bool minimapEnabled = false;
        public bool MinimapEnabled {
            set => Window.ActiveTextEditor.Options.SetMinimapEnabledAsync(minimapEnabled = value);
            get => minimapEnabled;
        }

        bool verticalScrollbarEnabled = false;
        public bool VerticalScrollbarEnabled {
            // Sends the cached width with the flag, so a width stored while the scrollbar was
            // disabled takes effect on enable.
            set => Window.ActiveTextEditor.Options.SetVerticalScrollbarEnabledAsync(verticalScrollbarEnabled = value, verticalScrollbarWidth);
            get => verticalScrollbarEnabled;
        }

        int verticalScrollbarWidth = 10;
        /// <summary>
        /// Decides from the cached enabled flag: while enabled, the width is sent at once; while
        /// disabled, it is only stored and goes out with the next enable call.
        /// </summary>
        public int VerticalScrollbarWidth {
            set {
                if (VerticalScrollbarEnabled) {
                    Window.ActiveTextEditor.Options.SetVerticalScrollbarWidthAsync(verticalScrollbarWidth = value);
                } else {
                    verticalScrollbarWidth = value;
                }
            }
            get => verticalScrollbarWidth;
        }

        bool horizontalScrollbarEnabled = false;
        public bool HorizontalScrollbarEnabled {
            set => Window.ActiveTextEditor.Options.SetHorizontalScrollbarEnabledAsync(horizontalScrollbarEnabled = value, horizontalScrollbarWidth);
            get => horizontalScrollbarEnabled;
        }

        int horizontalScrollbarWidth = 10;
        /// <summary>
        /// Same store-or-send rule as VerticalScrollbarWidth, using the horizontal flag.
        /// </summary>
        public int HorizontalScrollbarWidth {
            set {
                if (HorizontalScrollbarEnabled) {
                    Window.ActiveTextEditor.Options.SetHorizontalScrollbarWidthAsync(horizontalScrollbarWidth = value);
                } else {
                    horizontalScrollbarWidth = value;
                }
            }
            get => horizontalScrollbarWidth;
        }


        bool enableBreakpointSupport;
        public bool BreakpointSupportEnabled {
            set => Window.ActiveTextEditor.Options.SetBreakpointSupportEnabledAsync(enableBreakpointSupport = value);
            get => enableBreakpointSupport;
        }


        /// <summary>
        /// Builds a range whose start and end are the same position and asks the editor to reveal
        /// it.
        /// </summary>
        public Task SetAndRevealCursorPositionAsync(int lineNumber, int character) {
            return Window.ActiveTextEditor.RevealRangeAsync(new Core.Range(new Core.Position(lineNumber, character), new Core.Position(lineNumber, character)));
        }

        public Task<bool> GetCodeCompletionWindowIsVisibleAsync() {
            return Languages.GetCodeCompletionWindowIsVisibleAsync();
        }

        /// <summary>
        /// Maps the .NET severity to the integers the page receives: Information 2, Warning 4,
        /// Error 8, anything else 1.
        /// </summary>
        private int Ed2MonacoDiagnosticSeverity(DiagnosticSeverity s) {
            switch (s) {
                case DiagnosticSeverity.Information: return 2;
                case DiagnosticSeverity.Warning: return 4;
                case DiagnosticSeverity.Error: return 8;
                default: return 1;
            }
        }

        /// <summary>
        /// Each tuple is a string, a severity and four ints. Only the severity is converted; the
        /// ints keep their order. The list is built before the call, and the ignore flag is
        /// forwarded unchanged.
        /// </summary>
        public Task AddDiagnosticsAsync(
            IList<ValueTuple<
                string, DiagnosticSeverity, int, int, int, int
            >> diagnostics, bool ignoreIfCodeCompletionWindowIsVisible = true
        ) {

            return Languages.AddDiagnosticsAsync(
                diagnostics
                  .Select(d => (d.Item1, Ed2MonacoDiagnosticSeverity(d.Item2), d.Item3, d.Item4, d.Item5, d.Item6))
                  .ToList(),
                  ignoreIfCodeCompletionWindowIsVisible
            );
        }

        public Task ClearDiagnosticsAsync() {
            return Languages.ClearDiagnosticsAsync();
        }

        /// <summary>
        /// Compares start and end field by field. FindMatchesAsync uses it to flag which match is
        /// the current one.
        /// </summary>
        private bool rangesEqual(Core.Range a, Core.Range b) {
            return a.Start.Line == b.Start.Line && a.Start.Character == b.Start.Character
          && a.End.Line == b.End.Line && a.End.Character == b.End.Character;
        }


        /// <summary>
        /// Gets the text plus the read-only line numbers. map1 tags each line with a group index,
        /// and map2 then groups runs of lines with the same read-only state. Example: lines a,b,c,d
        /// with read-only [2,3] give (false,[a]), (true,[b,c]), (false,[d]). The result is null
        /// before initialization or when the text is blank.
        /// </summary>
        public async Task<IList<(bool, IList<string>)>> GetLinesPartitionedByReadOnlyPropertyAsync() {
            return await getAsync<IList<(bool, IList<string>)>>(async () => {
                var (text, readOnlyLineNumbers) = await Window.ActiveTextEditor.Document.GetTextAndReadOnlyLineNumbersAsync();
                var lnRoTpl = map1((text, readOnlyLineNumbers));
                return map2(lnRoTpl);
            });
        }

        /// <summary>
        /// Inverse of the getter. It flattens the groups into lines joined with
        /// Environment.NewLine, numbers the lines from 1, and keeps the numbers of lines in
        /// read-only groups. Example: (false,[a]), (true,[b,c]) gives a, b, c on three lines and
        /// read-only [2,3]. With no lines at all, Aggregate throws InvalidOperationException.
        /// </summary>
        public Task SetLinesPartitionedByReadOnlyPropertyAsync(IList<(bool, IList<string>)> value) {
            var text = value.SelectMany(lg => lg.Item2).Aggregate((a, b) => a + Environment.NewLine + b);
            var readOnlyLineNumbers = value
              .SelectMany(lg => lg.Item2.Select(_ => lg.Item1))
              .Select((ro, idx) => (ro, idx + 1))
              .Where(t => t.Item1)
              .Select(t => t.Item2)
              .ToList();
            return SetTextAndReadOnlyLineNumbersAsync(text, readOnlyLineNumbers);
        }

        /* These methods are based on
           GetTextAndReadOnlyLineNumbersAsync() */
        public async Task<IList<(bool, string)>> GetLinesAsync() {
            // Reuses map1's per-line tuples and drops the group index, giving (readOnly, line)
            // pairs. The result is null before initialization or for blank text.
            return await getAsync(async () => {
                return map1(await GetTextAndReadOnlyLineNumbersAsync())
                       ?.Select(t => (t.Item2, t.Item3))
                       .ToList();
            });
        }

        /// <summary>
        /// map3 turns the pairs into joined text and 1-based read-only numbers. Example:
        /// [(true,"x"),(false,"y")] gives x and y on two lines, read-only [1].
        /// </summary>
        public Task SetLinesAsync(IList<(bool, string)> value) {
            var (text, readOnlyLineNumbers) = map3(value);
            return SetTextAndReadOnlyLineNumbersAsync(text, readOnlyLineNumbers);
        }

        /* These methods are based on
           Get/SetTextAndReadOnlyLineNumbersAsync() */
        public async Task<string> GetTextAsync(string prefixToAddToReadOnlyLines) {
            // Only gates and forwards; the prefix goes to the document layer with the request.
            return await getAsync(async () => {
                return await Window.ActiveTextEditor.Document.GetTextAsync(prefixToAddToReadOnlyLines);
            });
        }

        public Task SetTextAsync(string text, string prefixToAddToReadOnlyLines) {
            return Window.ActiveTextEditor.Document.SetTextAsync(text, prefixToAddToReadOnlyLines);
        }

        public async Task<(string text, IList<int> readOnlyLineNumbers)> GetTextAndReadOnlyLineNumbersAsync() {
            return await getAsync(async () => {
                return await Window.ActiveTextEditor.Document.GetTextAndReadOnlyLineNumbersAsync();
            });
        }

        public Task SetTextAndReadOnlyLineNumbersAsync(string text, IList<int> readOnlyLineNumbers) {
            return Window.ActiveTextEditor.Document.SetTextAndReadOnlyLineNumbersAsync(text, readOnlyLineNumbers);
        }

        // These functions are used to map the output of GetLinesAndReadOnlyLineNumbers to the
        // output of GetLinesPartitionedByReadOnlyProperty and back.
        private IList<(int, bool, string)> map1((string, IList<int>) lnRoTpl) {
            // Blank text or a null number list yields null. map2 and GetLinesAsync pass that null
            // through with ?.
            if (string.IsNullOrWhiteSpace(lnRoTpl.Item1) || lnRoTpl.Item2 == null) {
                return null;
            }
            var gc = 0; /* Group count. */
            var ro = lnRoTpl.Item2.FirstOrDefault() == 1;
            // Compares a line's flag with the previous one, then records it. Every change of state
            // therefore bumps gc and starts a new group. This depends on Select visiting lines in
            // order, which LINQ to Objects does as ToList enumerates.
            Func<bool, bool> eq = (bool _ro) => { var _eq = _ro == ro; ro = _ro; return _eq; };
            // Lines come from SplitStringWithEol, so numbering follows the document's own
            // end-of-line split. Each line's flag is found with Any over the whole number list.
            return SplitStringWithEol(lnRoTpl.Item1)
                   .Select((line, idx) => (line, lnRoTpl.Item2.Any((ln) => ln == idx + 1)))
                   .Select(t => (eq(t.Item2) ? gc : ++gc, t.Item2, t.Item1))
                   .ToList();
        }

        /// <summary>
        /// GroupBy keeps groups in order of first appearance. Because gc only grows, that is
        /// document order. Each group takes its flag from its first line.
        /// </summary>
        private IList<(bool, IList<string>)> map2(IList<(int, bool, string)> tpl) {
            return tpl?.GroupBy(t3 => t3.Item1)
                      .Select(t3 => (t3.First().Item2, (IList<string>) t3.Select(z => z.Item3).ToList()))
                      .ToList();
        }

        /// <summary>
        /// Same numbering as SetLinesPartitionedByReadOnlyPropertyAsync, without groups. An empty
        /// list throws from Aggregate.
        /// </summary>
        private (string text, IList<int> readOnlyLineNumbers) map3(IList<(bool, string)> lines) {
            var text = lines
              .Select(l => l.Item2)
              .Aggregate((a, b) => a + Environment.NewLine + b);

            var readOnlyLineNumbers = lines
              .Select((l, idx) => (idx + 1, l.Item1))
              .Where(t => t.Item2)
              .Select(t => t.Item1)
              .ToList();

            return (text, readOnlyLineNumbers);
        }


        /// <summary>
        /// Maps to the theme names sent to the page. Any value without a case, Unknown among them,
        /// becomes a placeholder string.
        /// </summary>
        private string Theme_e2s(BuiltInTheme t) {
            switch (t) {
                case BuiltInTheme.VisualStudioLight: return "vs";
                case BuiltInTheme.VisualStudioDark: return "vs-dark";
                case BuiltInTheme.HighContrastBlack: return "hc-black";
                default: return "<unknown>";
            }
        }

        /// <summary>
        /// Reverse mapping. Unrecognised names fall back to the light theme, not Unknown.
        /// </summary>
        private BuiltInTheme Theme_s2e(string t) {
            switch (t) {
                case "vs": return BuiltInTheme.VisualStudioLight;
                case "vs-dark": return BuiltInTheme.VisualStudioDark;
                case "hc-black": return BuiltInTheme.HighContrastBlack;
                default: return BuiltInTheme.VisualStudioLight;
            }
        }

        /// <summary>
        /// Asks the document for all matches plus the current one; the two fixed true arguments are
        /// passed as given. Each match becomes (string list, start line, start char, end line, end
        /// char, isCurrent). The result is null, never an empty list, both when nothing matches and
        /// before initialization.
        /// </summary>
        public Task<IList<(IList<string>, int, int, int, int, bool)>>
        FindMatchesAsync(string searchString, bool isRegex,
                    bool matchCase, bool directionBackwards = false) {
            return getAsync<IList<(IList<string>, int, int, int, int, bool)>>(async () => {
                var (matches, currentMatch) =
                    await Window.ActiveTextEditor.Document
                        .FindMatchesAsync(searchString, isRegex, matchCase,
                             true, true, directionBackwards);
                return (matches?.Count ?? 0) > 0
                       ? matches.Select(m => (m.Item1,
                                       m.Item2.Start.Line, m.Item2.Start.Character,
                                       m.Item2.End.Line, m.Item2.End.Character,
                                       rangesEqual(m.Item2, currentMatch.Item2))).ToList()
                       : null;
            });
        }

        /// <summary>
        /// Awaits the page and discards its result.
        /// </summary>
        public async Task GotoFindMatchStartingAtPositionAsync(int lineNumber, int character) {
            _ = await Window.ActiveTextEditor.Document.GotoMatchStartingAtPositionAsync(lineNumber, character);
        }

        /// <summary>
        /// When the page reports neither a match nor a range, this returns the all-default tuple
        /// (null, 0, 0, 0, 0). getAsync gives the same value before initialization, so the result
        /// alone cannot tell those two cases apart.
        /// </summary>
        public Task<(IList<string>, int, int, int, int)> FindNextMatchAsync(string searchString, bool isRegex, bool matchCase) {
            return getAsync(async () => {
                var (match, range) = await Window.ActiveTextEditor.Document.FindNextMatchAsync(searchString, isRegex, matchCase);
                return (match == null && range == null)
                       ? default(ValueTuple<IList<string>, int, int, int, int>)
                       : (match,
                          range.Start.Line,
                          range.Start.Character,
                          range.End.Line,
                          range.End.Character);
            });
        }

        /// <summary>
        /// Same as FindNextMatchAsync, searching backwards.
        /// </summary>
        public Task<(IList<string>, int, int, int, int)> FindPreviousMatchAsync(string searchString, bool isRegex, bool matchCase) {
            return getAsync(async () => {
                var (match, range) = await Window.ActiveTextEditor.Document.FindPreviousMatchAsync(searchString, isRegex, matchCase);
                return (match == null && range == null)
                       ? default(ValueTuple<IList<string>, int, int, int, int>)
                       : (match,
                          range.Start.Line,
                          range.Start.Character,
                          range.End.Line,
                          range.End.Character);
            });
        }

        public Task ReplaceFindMatchesAsync(string replacementString) {
            return Window.ActiveTextEditor.Document.ReplaceFindMatchesAsync(replacementString);
        }

        public Task ReplaceFindMatchAsync(string replacementString) {
            return Window.ActiveTextEditor.Document.ReplaceFindMatchAsync(replacementString);
        }

        public Task ClearFindMatchesAsync() {
            return Window.ActiveTextEditor.Document.ClearFindMatchesAsync();
        }

        public Task ToggleBreakpointAsync() {
            return Window.ActiveTextEditor.Document.ToggleBreakpointForCurrentLineNumberAsync();
        }


        public Task ToggleBreakpointAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.ToggleBreakpointAtLineNumberAsync(lineNumber);
        }

        public Task SetBreakpointAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.SetBreakpointAsync(lineNumber);
        }

        public Task SetDisabledBreakpointAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.SetDisabledBreakpointAsync(lineNumber);
        }

        public Task ClearBreakpointAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.ClearBreakpointAsync(lineNumber);
        }

        /// <summary>
        /// Turns a null from getAsync or from the page into an empty list, so callers always get a
        /// list.
        /// </summary>
        public async Task<IList<int>> GetBreakpointLineNumbersAsync() {
            var ret = await getAsync(async () => {
                return await Window.ActiveTextEditor.Document.GetBreakpointLineNumbersAsync();
            });
            return ret ?? new List<int>();
        }

        /// <summary>
        /// Same null-to-empty rule, for (line, bool) pairs.
        /// </summary>
        public async Task<IList<(int, bool)>> GetBreakpointsAsync() {
            var ret = await getAsync(async () => {
                return await Window.ActiveTextEditor.Document.GetBreakpointsAsync();
            });
            return ret ?? new List<(int, bool)>();
        }


        public Task ClearAllBreakpointsAsync() {
            return Window.ActiveTextEditor.Document.ClearAllBreakpointsAsync();
        }

        public Task BreakOnLineAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.BreakOnLineAsync(lineNumber);
        }


        public Task BreakOnLineWithExceptionAsync(int lineNumber, string exceptionMessage, string exceptionDescription) {
            return Window.ActiveTextEditor.Document.BreakOnLineWithExceptionAsync(lineNumber, exceptionMessage, exceptionDescription);
        }

        /// <summary>
        /// Caps the displayed length at maxDecMsgLength. Example: a request of 80 becomes 50; 20
        /// stays 20.
        /// </summary>
        public Task BreakOnLineWithExceptionAsync(int lineNumber, string message, int messageMaxDisplayLength) {
            return Window.ActiveTextEditor.Document.BreakOnLineWithExceptionAsync(lineNumber, message, Math.Min(messageMaxDisplayLength, maxDecMsgLength));
        }

        /// <summary>
        /// Requests the full message length, which the overload above caps at 50. A null message
        /// throws on .Length.
        /// </summary>
        public Task BreakOnLineWithExceptionAsync(int lineNumber, string message) {
            return BreakOnLineWithExceptionAsync(lineNumber, message, message.Length);
        }


        public Task CancelBreakOnLineAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.CancelBreakOnLineAsync(lineNumber);
        }

        public Task CancelBreakOnLineAsync() {
            return Window.ActiveTextEditor.Document.CancelBreakOnLineAsync(-1);
        }

        // Squiggly-error-functions

        public Task ErrorOnLineAsync(int lineNumber, string message, int messageMaxDisplayLength) {
            // Error icon, empty colour strings, no full-message hover, and the error background
            // lightened by maxDecErrBgLightenPercent. The internal overload below differs only in
            // letting the caller choose the hover behaviour.
            return DecorateLineWithMsgAndIconAsync(lineNumber, message, Math.Min(messageMaxDisplayLength, maxDecMsgLength),
                                                   LineDecorationMarginIcon.Error, "", "", false, maxDecErrBgLightenPercent);
        }

        internal Task ErrorOnLineAsync(
            int lineNumber,
            string message,
            int messageMaxDisplayLength,
            bool showFullMessageInHover
        ) {
            return DecorateLineWithMsgAndIconAsync(
                lineNumber,
                message,
                Math.Min(messageMaxDisplayLength, maxDecMsgLength),
                LineDecorationMarginIcon.Error,
                "",
                "",
                showFullMessageInHover,
                maxDecErrBgLightenPercent
            );
        }

        /// <summary>
        /// Goes through the general per-line decoration clear, not an error-specific one.
        /// </summary>
        public Task CancelErrorOnLineAsync(int lineNumber) {
            return ClearDecorationsForLineAsync(lineNumber);
        }

        public Task CancelErrorOnAllLinesAsync() {
            return ClearDecorationsForAllLinesAsync();
        }

        // Lighten error background colors by 50%.
        const int maxDecErrBgLightenPercent = 50;

        // Maximum displayed length of decoration messages.
        const int maxDecMsgLength = 50;

        /// <summary>
        /// Single path to the document's decoration call. The icon is sent as its enum name via
        /// ToString, so renaming an enum member changes what the page receives.
        /// </summary>
        private Task DecorateLineWithMsgAndIconAsync(int lineNumber, string message, int messageMaxDisplayLength,
                                                    LineDecorationMarginIcon icon, string messageBgColor, string lineBgColor,
                                                    bool showFullMessageInHover, int lightenErrBgPercent) {
            return Window.ActiveTextEditor.Document
                         .DecorateLineWithIconAndRightSideMsgAsync(
                             lineNumber,
                             message,
                             messageMaxDisplayLength,
                             icon.ToString(),
                             messageBgColor,
                             lineBgColor,
                             showFullMessageInHover,
                             lightenErrBgPercent
                         );
        }

        /// <summary>
        /// Passes -1 in place of a line number to mean every line.
        /// </summary>
        private Task ClearDecorationsForAllLinesAsync() {
            return ClearDecorationsForLineAsync(-1);
        }

        private Task ClearDecorationsForLineAsync(int lineNumber) {
            return Window.ActiveTextEditor.Document.ClearDecorationsForLineAsync(lineNumber);
        }

        public Task<List<ValueTuple<string, string>>> GetSupportedActionsAsync() {
            return Window.GetSupportedActionsAsync();
        }

        public Task TriggerActionAsync(string actionId) {
            return Window.TriggerActionAsync(actionId);
        }

        #endregion


        #region Events

        /// <summary>
        /// Backing delegates for the custom event accessors below. A null delegate means there are
        /// no .NET subscribers; accessors check that to decide when to subscribe or unsubscribe on
        /// the platform handler.
        /// </summary>
        private EventHandler<ContentChangedEventArgs> contentChanged;
        private EventHandler<ModelContentChangedEventArgs> modelContentChanged;
        private EventHandler<ErrMsgClickedEventArgs> errMsgClicked;
        private EventHandler<ContextMenuEventArgs> contextMenu;
        private EventHandler<BreakpointsChangedEventArgs> breakpointsChanged;

        /// <summary>
        /// The page-side subscription is made only on the first add and dropped when the last
        /// handler is removed, so no change messages are sent while nobody listens. Removing a
        /// handler when none were added also calls Unsubscribe, because the delegate stays null.
        /// </summary>
        public event EventHandler<ContentChangedEventArgs> ContentChanged {
            add {
                if (contentChanged == null)
                    Handler.SubscribeToMonacoModelContentChangedEvent(OnContentChanged);
                contentChanged += value;
            }
            remove {
                contentChanged -= value;
                if (contentChanged == null)
                    Handler.UnsubscribeToMonacoModelContentChangedEvent();
            }
        }

        /// <summary>
        /// Called by the handler with a JSON array. It parses into plain tuples first, then raises
        /// on the UI thread through AsyncInvoke. The IsDisposed check inside the posted delegate
        /// drops events that arrive after disposal. Messages before initialization are ignored.
        /// </summary>
        void OnContentChanged(string jsonEventArgs) {
            if (EditorIsInitialized) {
                var contentChangedEvents = JsInterop.JsonToObj<IList<ContentChangedEvent>>(jsonEventArgs);
                var cceal = contentChangedEvents
                            .Select(c => (c.startLine, c.startCharacter, c.endLine, c.endCharacter, c.rangeLength, c.text))
                            .ToList();
                Application.Instance.AsyncInvoke(() => {
                    if (IsDisposed) {
                        return;
                    }
                    contentChanged?.Invoke(this, new ContentChangedEventArgs(cceal));
                });
            }
        }

        // For internal use only.
        internal event EventHandler<ModelContentChangedEventArgs> ModelContentChanged {
            // Uses the second page-side subscription, separate from ContentChanged's, so both
            // events can be subscribed independently.
            add {
                if (modelContentChanged == null)
                    Handler.SubscribeToMonacoModelContentChangedEvent2(OnModelContentChanged);
                modelContentChanged += value;
            }
            remove {
                modelContentChanged -= value;
                if (modelContentChanged == null)
                    Handler.UnsubscribeToMonacoModelContentChangedEvent2();
            }
        }

        /// <summary>
        /// Besides parsing, it adds screen positions. The page's editor-relative cursor box is
        /// offset by PointToScreen of the working-area top-left, and the four ed_ values are kept.
        /// Example: an offset of (100, 50) with ed_left 30 and ed_bottom 20 gives screen_left 130
        /// and screen_bottom 70.
        /// </summary>
        void OnModelContentChanged(string jsonEventArgs) {
            if (EditorIsInitialized) {
                ModelContentChangedEvent modelContentChangedEvent = JsInterop.JsonToObj<ModelContentChangedEvent>(jsonEventArgs);
                var locNow = PointToScreen(ParentWindow.Screen.WorkingArea.TopLeft);
                var curCoord = modelContentChangedEvent.cursorCoordinates;
                var newcoord = new CursorCoordinates {
                    ed_top = curCoord.ed_top,
                    ed_bottom = curCoord.ed_bottom,
                    ed_left = curCoord.ed_left,
                    ed_right = curCoord.ed_right,
                    screen_top = locNow.Y + curCoord.ed_top,
                    screen_bottom = locNow.Y + curCoord.ed_bottom,
                    screen_left = locNow.X + curCoord.ed_left,
                    screen_right = locNow.X + curCoord.ed_right
                };
                modelContentChangedEvent.cursorCoordinates = newcoord;
                Application.Instance.AsyncInvoke(() => {
                    if (IsDisposed) {
                        return;
                    }
                    modelContentChanged?.Invoke(this, new ModelContentChangedEventArgs(modelContentChangedEvent));
                });
            }
        }

        // For internal use only: used to communicate cursor moves together with
        // key and screen coordinate information to third-party GUI frontends.
        internal event EventHandler<CursorPositionWithExtraInfoChangedEventArgs> CursorPositionWithExtraInfoChanged {
            // Subscribed by SetUseProvideCompletionsExternalHandlerAsync with
            // CursorPositionWithExtraInfoChangedHandler. The page-side subscription follows the
            // same first-add, last-remove rule.
            add {
                if (cursorPositionWithExtraInfoChanged == null)
                    Handler.SubscribeToCursorPositionWithExtraInfoChangedEvent(OnCursorPositionWithExtraInfoEvent);
                cursorPositionWithExtraInfoChanged += value;
            }
            remove {
                cursorPositionWithExtraInfoChanged -= value;
                if (cursorPositionWithExtraInfoChanged == null)
                    Handler.UnsubscribeToCursorPositionWithExtraInfoChangedEvent();
            }
        }

        /// <summary>
        /// Decodes both line-text fields with Base642StrIfEncoded, because the cursor handler
        /// passes them to the trigger-character checks. It then adds screen coordinates as in
        /// OnModelContentChanged and posts to the UI thread unless the control is disposed.
        /// </summary>
        void OnCursorPositionWithExtraInfoEvent(string jsonEventArgs) {
            if (EditorIsInitialized) {
                CursorPositionWithExtraInfoChangedEvent cpweice = JsInterop.JsonToObj<CursorPositionWithExtraInfoChangedEvent>(jsonEventArgs);
                cpweice.lineTextToCursor = JsInterop.Base642StrIfEncoded(cpweice.lineTextToCursor);
                cpweice.lastLineTextToCursor = JsInterop.Base642StrIfEncoded(cpweice.lastLineTextToCursor);
                var loc = PointToScreen(ParentWindow.Screen.WorkingArea.TopLeft);
                var curCoord = cpweice.cursorCoordinates;
                var newcoord = new CursorCoordinates {
                    ed_top = curCoord.ed_top,
                    ed_bottom = curCoord.ed_bottom,
                    ed_left = curCoord.ed_left,
                    ed_right = curCoord.ed_right,
                    screen_top = loc.Y + curCoord.ed_top,
                    screen_bottom = loc.Y + curCoord.ed_bottom,
                    screen_left = loc.X + curCoord.ed_left,
                    screen_right = loc.X + curCoord.ed_right
                };
                logger?.Invoke($"loc X:{loc.X}, Y:{loc.Y}");
                cpweice.cursorCoordinates = newcoord;
                Application.Instance.AsyncInvoke(() => {
                    if (IsDisposed) {
                        return;
                    }
                    cursorPositionWithExtraInfoChanged?.Invoke(this, new CursorPositionWithExtraInfoChangedEventArgs(cpweice));
                });
            }
        }

        /// <summary>
        /// Page key events, given the same screen-coordinate offset before they are raised.
        /// </summary>
        internal event EventHandler<KeyDownEventArgs> MonacoOnKeyDown {
            add {
                if (monacoOnKeyDown == null)
                    Handler.SubscribeToMonacoOnKeyDownEvent(OnKeyDownEvent);
                monacoOnKeyDown += value;
            }
            remove {
                monacoOnKeyDown -= value;
                if (monacoOnKeyDown == null)
                    Handler.UnsubscribeToMonacoOnKeyDownEvent();
            }
        }

        /// <summary>
        /// Same pipeline as OnModelContentChanged: parse, add screen coordinates, log the offset,
        /// then raise on the UI thread unless disposed.
        /// </summary>
        void OnKeyDownEvent(string jsonEventArgs) {
            if (EditorIsInitialized) {
                var keyboardEvent = JsInterop.JsonToObj<KeyboardEvent>(jsonEventArgs);
                var loc = PointToScreen(ParentWindow.Screen.WorkingArea.TopLeft);
                var curCoord = keyboardEvent.cursorCoordinates;
                var newcoord = new CursorCoordinates {
                    ed_top = curCoord.ed_top,
                    ed_bottom = curCoord.ed_bottom,
                    ed_left = curCoord.ed_left,
                    ed_right = curCoord.ed_right,
                    screen_top = loc.Y + curCoord.ed_top,
                    screen_bottom = loc.Y + curCoord.ed_bottom,
                    screen_left = loc.X + curCoord.ed_left,
                    screen_right = loc.X + curCoord.ed_right
                };
                logger?.Invoke($"loc X:{loc.X}, Y:{loc.Y}");
                keyboardEvent.cursorCoordinates = newcoord;
                Application.Instance.AsyncInvoke(() => {
                    if (IsDisposed) {
                        return;
                    }
                    monacoOnKeyDown?.Invoke(this, new KeyDownEventArgs(keyboardEvent));
                });
            }
        }

        internal event EventHandler<ContentChangedWithKeyInputEventArgs> ContentChangedWithKeyInput {
            add {
                if (contentChangedWithKeyInput == null)
                    Handler.SubscribeToContentChangedWithKeyInputEvent(OnContentChangedWithKeyInputEvent);
                contentChangedWithKeyInput += value;
            }
            remove {
                contentChangedWithKeyInput -= value;
                if (contentChangedWithKeyInput == null)
                    Handler.UnsubscribeToContentChangedWithKeyInputEvent();
            }
        }

        /// <summary>
        /// Applies OnCursorPositionWithExtraInfoEvent's base64 decoding together with the same
        /// coordinate offset.
        /// </summary>
        void OnContentChangedWithKeyInputEvent(string jsonEventArgs) {
            if (EditorIsInitialized) {
                var contentChangedWithKeyInputEvent = JsInterop.JsonToObj<ContentChangedWithKeyInputEvent>(jsonEventArgs);
                contentChangedWithKeyInputEvent.lineTextToCursor = JsInterop.Base642StrIfEncoded(contentChangedWithKeyInputEvent.lineTextToCursor);
                contentChangedWithKeyInputEvent.lastLineTextToCursor = JsInterop.Base642StrIfEncoded(contentChangedWithKeyInputEvent.lastLineTextToCursor);
                var loc = PointToScreen(ParentWindow.Screen.WorkingArea.TopLeft);
                var curCoord = contentChangedWithKeyInputEvent.cursorCoordinates;
                var newcoord = new CursorCoordinates {
                    ed_top = curCoord.ed_top,
                    ed_bottom = curCoord.ed_bottom,
                    ed_left = curCoord.ed_left,
                    ed_right = curCoord.ed_right,
                    screen_top = loc.Y + curCoord.ed_top,
                    screen_bottom = loc.Y + curCoord.ed_bottom,
                    screen_left = loc.X + curCoord.ed_left,
                    screen_right = loc.X + curCoord.ed_right
                };
                logger?.Invoke($"loc X:{loc.X}, Y:{loc.Y}");
                contentChangedWithKeyInputEvent.cursorCoordinates = newcoord;
                Application.Instance.AsyncInvoke(() => {
                    if (IsDisposed) {
                        return;
                    }
                    contentChangedWithKeyInput?.Invoke(this, new ContentChangedWithKeyInputEventArgs(contentChangedWithKeyInputEvent));
                });
            }
        }


        // For 3rd-party GUI frontends.
        public event EventHandler<ErrMsgClickedEventArgs> ErrMsgClicked {
            // The page-side subscription starts on the first add.
            add {
                if (errMsgClicked == null)
                    Handler.SubscribeToErrMsgClickedEvent(OnErrMsgClicked);
                errMsgClicked += value;
            }
            remove { errMsgClicked -= value; }
        }

        /// <summary>
        /// Reduces the parsed message to a (lineNumber, message) tuple before posting it to the UI
        /// thread.
        /// </summary>
        void OnErrMsgClicked(string jsonEventArgs) {
            if (EditorIsInitialized) {
                ErrMsgClickedEvent emce = JsInterop.JsonToObj<ErrMsgClickedEvent>(jsonEventArgs);
                var emcet = (emce.lineNumber, emce.message);
                Application.Instance.AsyncInvoke(() => {
                    if (IsDisposed) {
                        return;
                    }
                    errMsgClicked?.Invoke(this, new ErrMsgClickedEventArgs(emcet));
                });
            }
        }

        public event EventHandler<ContextMenuEventArgs> ContextMenu {
            add {
                if (contextMenu == null)
                    Handler.SubscribeToMonacoContextMenuEvent(OnContextMenu);
                contextMenu += value;
            }
            remove {
                contextMenu -= value;
                if (contextMenu == null)
                    Handler.UnsubscribeToMonacoContextMenuEvent();
            }
        }

        /// <summary>
        /// This forwarder has no initialization or disposal check. The page's selection range and
        /// cursor x/y are passed on as a six-value tuple.
        /// </summary>
        void OnContextMenu(string jsonEventArgs) {
            var cme = JsInterop.JsonToObj<ContextMenuEvent>(jsonEventArgs);
            var contextMenuTuple = (cme.startLine, cme.startCharacter, cme.endLine,
                                    cme.endCharacter, cme.cursorX, cme.cursorY);
            Application.Instance.AsyncInvoke(() => {
                contextMenu?.Invoke(this, new ContextMenuEventArgs(contextMenuTuple));
            });
        }

        // For 3rd-party GUI frontends.
        public event EventHandler<BreakpointsChangedEventArgs> BreakpointsChanged {
            add {
                if (breakpointsChanged == null)
                    Handler.SubscribeToMonacoModelBreakpointsChangedEvent(OnBreakpointsChanged);
                breakpointsChanged += value;
            }
            remove {
                breakpointsChanged -= value;
            }
        }

        /// <summary>
        /// Each breakpoint is converted through its AsNamedTuple before the event is posted.
        /// </summary>
        void OnBreakpointsChanged(string msg) {
            if (EditorIsInitialized) {
                var breakpoints = JsInterop.JsonToObj<IList<Breakpoint>>(msg);
                var bcea = new BreakpointsChangedEventArgs(breakpoints.Select(bp => bp.AsNamedTuple).ToList());
                Application.Instance.AsyncInvoke(() => {
                    breakpointsChanged?.Invoke(this, bcea);
                });
            }
        }

        #endregion


        /******** Internal functions ********/

        Lazy<Core.Languages> languages;
        internal Core.Languages Languages => languages.Value;

        Lazy<Core.Window> window;
        internal Core.Window Window => window.Value;

        Lazy<Core.Workspace> workspace;
        internal Core.Workspace Workspace => workspace.Value;

        /// <summary>
        /// Hides WebView.Handler behind the typed interface so the Subscribe and Register members
        /// can be called. The cast throws if the platform handler does not implement Ed.IHandler.
        /// </summary>
        new IHandler Handler => (IHandler)base.Handler;

        #region IEd implementations

        /// <summary>
        /// Expression-bodied, so Handler is read on every access. Each Lazy wrapper captures the
        /// delegate that was current when it was created.
        /// </summary>
        internal Func<string, Task<Option<string>>> ExecuteScriptFunctionAsync
            => Handler.ExecuteScriptFunctionAsync;

        // Registers a provider of getCompletions and hooks up the
        // editor-side completion provider that calls it.
        public Task RegisterGetCompletionsAsync(
            Func<string, int, char, Task<List<string>>> getCompletions
        ) {
            // The callback is stored in the handler before the page hooks up its provider, so the
            // page's first request can already reach it.
            Handler.RegisterGetCompletions(getCompletions);
            return ExecuteScriptAsync("ed.HookupCompletionProvider(true);");
        }

        /// <summary>
        /// A null triggers list is passed on unchanged. Unlike RegisterGetCompletionsAsync, the
        /// hook-up goes through ActiveTextEditor rather than a raw script.
        /// </summary>
        public Task RegisterProvideCompletionsAsync(
            Func<string, int, char, Task<List<string>>> provideCompletions,
            List<char> triggers = null
        ) {
            Handler.RegisterProvideCompletions(provideCompletions);

            // This call hooks up a default completion provider
            // that calls RegisteredProvideCompletions() (if available).
            return Window.ActiveTextEditor
                         .HookupCompletionProviderAsync(triggers);
        }

        public Task RegisterProvideCompletionsWithCompletionItemKindsAsync(
            Func<string, int, char, Task<List<ValueTuple<string, string>>>> provideCompletions,
            List<char> triggers = null
        ) {
            Handler.RegisterProvideCompletionsWithSymbolKinds(provideCompletions);

            // This call hooks up a default completion provider
            // that calls RegisteredProvideCompletions() (if available).
            return Window.ActiveTextEditor
                         .HookupCompletionProviderWithSymbolKindAsync(triggers);
        }

        /// <summary>
        /// Registers a resolver as well, and uses the hook-up variant with docs that the
        /// single-callback overload does not use.
        /// </summary>
        public Task RegisterProvideCompletionsWithCompletionItemKindsAsync(
            Func<string, int, char, Task<List<ValueTuple<string, string>>>> provideCompletions,
            Func<string, Task<ValueTuple<string, string>>> resolveCompletionItem,
            List<char> triggers = null
        ) {
            Handler.RegisterProvideCompletionsWithSymbolKinds(provideCompletions);
            Handler.RegisterResolveCompletionItem(resolveCompletionItem);

            // This call hooks up a default completion provider
            // that calls RegisteredProvideCompletions() (if available).
            return Window.ActiveTextEditor
                         .HookupCompletionProviderWithSymbolKindAndDocsAsync(triggers);
        }

        /// <summary>
        /// Mutates and returns the same item, so ids land in the objects the provider returned.
        /// </summary>
        private CompletionItem ciWithId(CompletionItem ci, int id) {
            ci.id = id;
            return ci;
        }

        /// <summary>
        /// The window is given a callback that reports autocomplete visibility false to the page.
        /// </summary>
        private ExternalWindowsHandling.AutocompleteWindow newACWindow() {
            return new ExternalWindowsHandling.AutocompleteWindow(() => {
                Window.ActiveTextEditor.Set_AC_WindowVisibility(false);
            });
        }

        /// <summary>
        /// Created hidden. It appears only through showExtSigHelpWindow.
        /// </summary>
        private ExternalWindowsHandling.SignatureHelpWindow newSHWindow() {
            return new ExternalWindowsHandling.SignatureHelpWindow(() => {
                Window.ActiveTextEditor.Set_SH_WindowVisibility(false);
            }) {
                Visible = false
            };
        }

        /// <summary>
        /// Recreates the window when none exists or the current one has been closed. It is made
        /// visible only when openIfClosed is true, and visibility true is then reported to the
        /// page. Coordinates of 0 or less mean no position and skip moving; that is the case for
        /// non-keyboard events, whose coordinates stay 0.
        /// </summary>
        private void showExtAutocompleteWindow(
          float cursorScreenLeft,
          float cursorScreenBottom,
          bool openIfClosed
        ) {
            if (extAutocompleteWindow == null || extAutocompleteWindow.FormHasBeenClosed) {
                extAutocompleteWindow = newACWindow();
            }
            if (openIfClosed) {
                extAutocompleteWindow.Visible = true;
            }
            Window.ActiveTextEditor.Set_AC_WindowVisibility(true);
            if (cursorScreenLeft > 0 && cursorScreenBottom > 0) {
                setWindowLocations(cursorScreenLeft, cursorScreenBottom);
            }
        }

        /// <summary>
        /// Same steps as showExtAutocompleteWindow, for the signature window.
        /// </summary>
        private void showExtSigHelpWindow(
          float cursorScreenLeft,
          float cursorScreenBottom,
          bool showIfHidden
        ) {
            if (extSigHelpWindow == null || extSigHelpWindow.FormHasBeenClosed) {
                extSigHelpWindow = newSHWindow();
            }
            if (showIfHidden) {
                extSigHelpWindow.Visible = true;
            }
            Window.ActiveTextEditor.Set_SH_WindowVisibility(true);
            if (cursorScreenLeft > 0 && cursorScreenBottom > 0) {
                setWindowLocations(cursorScreenLeft, cursorScreenBottom);
            }
        }

        /// <summary>
        /// Acts only if the window exists and is visible, so the page hears of a hide only on a
        /// real change.
        /// </summary>
        private void hideExtAutocompleteWindow() {
            if (extAutocompleteWindow?.Visible ?? false) {
                extAutocompleteWindow.Visible = false;
                Window.ActiveTextEditor.Set_AC_WindowVisibility(false);
            }
        }

        private void hideExtSigHelpWindow() {
            if (extSigHelpWindow?.Visible ?? false) {
                extSigHelpWindow.Visible = false;
                Window.ActiveTextEditor.Set_SH_WindowVisibility(false);
            }
        }

        private bool isExtAutocompleteWindowVisible =>
          extAutocompleteWindow?.Visible ?? false;
        private bool isExtSigHelpWindowVisible => extSigHelpWindow?.Visible ?? false;

        /// <summary>
        /// Puts the signature window at the cursor's bottom-left. The autocomplete window goes just
        /// below it when the signature window is visible, otherwise at the same spot. Example: a
        /// cursor bottom of 300 and a visible signature window 80 high put the autocomplete top at
        /// 380. Both window fields must already exist.
        /// </summary>
        private void setWindowLocations(float cursorScreenLeft,
          float cursorScreenBottom) {
            extSigHelpWindow.SetWindowLocation((int)cursorScreenLeft, (int)cursorScreenBottom);
            // ?? binds tighter than ?:, so this reads as (Visible ?? false) ? below the signature
            // window : at the cursor.
            int autocompleteWindowTop = (extSigHelpWindow?.Visible ?? false ?
                                    (int)cursorScreenBottom +
                                    extSigHelpWindow.Height
                                    : (int)cursorScreenBottom);
            extAutocompleteWindow.SetWindowLocation((int)cursorScreenLeft, autocompleteWindowTop);
        }

        /// <summary>
        /// Values that KeyCode does not define map to Unknown rather than to an undefined enum
        /// value.
        /// </summary>
        private KeyCode intToEnum(int keyCode) {
            if (!Enum.IsDefined(typeof(KeyCode), keyCode)) {
                return KeyCode.Unknown;
            }
            return (KeyCode)keyCode;
        }

        /// <summary>
        /// Only space, period, open parenthesis and newline have mappings; everything else becomes
        /// Unknown here, or '\0' in enumToChar.
        /// </summary>
        private KeyCode charToEnum(char keyCode) {
            switch (keyCode) {
                case ' ': return KeyCode.Space;
                case '.': return KeyCode.Period;
                case '(': return KeyCode.BracketLeft;
                case '\n': return KeyCode.Enter;
                default: return KeyCode.Unknown;
            }
        }

        private char enumToChar(KeyCode kc) {
            switch (kc) {
                case KeyCode.Space: return ' ';
                case KeyCode.Period: return '.';
                case KeyCode.BracketLeft: return '(';
                case KeyCode.Enter: return '\n';
                default: return '\0';
            }
        }

        /// <summary>
        /// Sends the whole text, the cursor offset, line, column and key's first character to the
        /// local provider. It then sorts by sortText and assigns ids 0, 1, 2 in that order. The
        /// offset check only logs when the offset is past the end of the text, and the call still
        /// proceeds. An empty key throws on key[0].
        /// </summary>
        private async Task<List<CompletionItem>>
        callLocalProviderCompletionsAsync((int, int) pos, string key) {
            var text = await GetTextAsync();
            var offsetNow = await GetCurrentOffsetAtPositionAsync();
            if (offsetNow > text.Length) {
                logger?.Invoke($"{offsetNow}, text:{text}");
            }
            var ciList = await localProvideCompletions(text, offsetNow, pos.Item1,
                                                       pos.Item2, key[0]);
            if (ciList.Count > 0) {
                ciList = ciList.OrderBy((i) => i.sortText).Select((i, idx) => ciWithId(i, idx)).ToList();
            }
            return ciList;
        }

        /// <summary>
        /// Works out from the line text whether the cursor is inside a call's parentheses, and
        /// which parameter is active. The local provider is queried only when the (line, paren
        /// offset) pair differs from the previous call's, so moving within one argument list just
        /// updates the active parameter.
        /// </summary>
        private async Task FetchSetShowSignatureHelp(Core.Json2DotnetTypes.Position pos, string lineTextToCursor,
          float cursorScreenLeft, float cursorScreenBottom) {
            if (alwaysShowSignatureHelp || extSigHelpWindow.Visible) {
                var (openParenExists, openParenOffset, activeParamIdx) =
                  Functions.IsCursorInSignatureWithData(
                  await GetLineTextAsync(pos.lineNumber),
                  pos.column - 1);
                if (openParenExists) {
                    // (0, 0) is the field's starting value and counts as nothing cached.
                    if (previousOpenParenOffsetOnLine == (0, 0) ||
                       (pos.lineNumber, openParenOffset) != previousOpenParenOffsetOnLine) {
                        var code = await GetTextAsync();
                        // The provider gets the offset just past '(', computed as line-start
                        // offset + paren offset + 1. Example: a line starting at 120 with '(' at
                        // offset 7 gives 128.
                        var offsetInCode = await GetOffsetAtPositionAsync(pos.lineNumber, 0) + openParenOffset + 1;
                        var (sigHelpStartLine, sigHelpStartChar,
                                              sigHelpItems) = await localProvideSignatureHelp(code, offsetInCode);
                        if (sigHelpItems?.Count > 0) {
                            var shil = sigHelpItems.Select(
                                    (si) => new SignatureHelpItem {
                                        label = si.Item3,
                                        description = si.Item2,
                                        parameters = si.Item4.Select(
                                            (prm) => new SignatureHelpParameterItem {
                                                label = prm.Item2,
                                                documentation = prm.Item1
                                            }).ToList()
                                    }).ToList();
                            extSigHelpWindow.SetSignatureHelpItems(
                                      shil, (pos.lineNumber, pos.column)
                            );
                        }
                    }
                    // Applied even when no new items were fetched, using items kept from an
                    // earlier call.
                    if (extSigHelpWindow.HasSignatureHelpItems) {
                        extSigHelpWindow.SetActiveParameterIndex(activeParamIdx);
                    }

                    // alwaysShowSignatureHelp decides whether a hidden window is made visible.
                    // When it is false, only an already visible window is refreshed and moved.
                    showExtSigHelpWindow(cursorScreenLeft, cursorScreenBottom,
                                                                         alwaysShowSignatureHelp);
                } else {
                    hideExtSigHelpWindow();
                }
                // Updated whether or not a paren was found, so the next call compares against this
                // position.
                previousOpenParenOffsetOnLine = (pos.lineNumber, openParenOffset);
            }
        }

        /// <summary>
        /// Always replaces the window's items with a fresh provider result. When filterItems is
        /// set, it filters them by the text typed after the last trigger character, with
        /// resetFilter passed through. It then shows the window, if showIfHidden, while items
        /// remain, and hides it otherwise.
        /// </summary>
        private async Task FetchSetFilterShowCompletionItems(Core.Json2DotnetTypes.Position pos, string key,
          bool filterItems, bool resetFilter, bool showIfHidden,
          float cursorScreenLeft, float cursorScreenBottom) {
            var ciList = await callLocalProviderCompletionsAsync((pos.lineNumber, pos.column), key);
            extAutocompleteWindow.SetCompletionItems(ciList);
            if (filterItems) {
                var linetextToCursor = Functions.LineTextToCursor(await GetLineTextAsync(pos.lineNumber), pos.column);
                var charsToFilterOn = triggers.Select(tpl => tpl.Item1).ToArray();
                var filter = Functions.TextToFilterCompletionItems(linetextToCursor, charsToFilterOn);
                extAutocompleteWindow.FilterCompletionItems(filter, resetFilter);
            }
            // A missing or closed window, or no items left, leads to hiding.
            if (!(extAutocompleteWindow is null) &&
                !extAutocompleteWindow.FormHasBeenClosed &&
                extAutocompleteWindow.HasCompletionItems) {
                if (showIfHidden) {
                    showExtAutocompleteWindow(cursorScreenLeft,
                      cursorScreenBottom, showIfHidden);
                }
            } else {
                hideExtAutocompleteWindow();
            }
        }

        /// <summary>
        /// Dispatcher for the external windows, run for each cursor or key message the handler
        /// posts. It ignores bare modifier keys and records the key, modifiers and screen
        /// coordinates. Keyboard-only commands (Tab, arrows, Escape, Ctrl+Space, Ctrl+Shift+Space)
        /// are tried before cursor moves and typed text. Being async void, a message's awaits can
        /// interleave with the next message.
        /// </summary>
        private async void CursorPositionWithExtraInfoChangedHandler(
            object sender, CursorPositionWithExtraInfoChangedEventArgs e) {
            Console.WriteLine(e);
            var cpweice = e.CursorPositionWithExtraInfoChangedEvent;
            string key = "";
            bool altKey = false;
            bool shiftKey = false;
            bool ctrlKey = false;
            bool metaKey = false;
            float cursorScreenLeft = 0f;
            float cursorScreenBottom = 0f;
            // Only keyboard events supply a key and coordinates. Otherwise key stays "" and the
            // coordinates stay 0, which the show helpers treat as do not move.
            if (cpweice.IsKeyboardEvent) {
                key = cpweice.keyboardEvent.browserEvent.key;
                // A bare modifier press returns before any repositioning or other processing.
                if (key == "Shift" ||
                    key == "Control" ||
                    key == "Alt" ||
                    key == "Meta") {
                    return;
                }
                altKey = cpweice.keyboardEvent.altKey;
                shiftKey = cpweice.keyboardEvent.shiftKey;
                ctrlKey = cpweice.keyboardEvent.ctrlKey;
                metaKey = cpweice.keyboardEvent.metaKey;
                cursorScreenLeft = cpweice.cursorCoordinates.screen_left;
                cursorScreenBottom = cpweice.cursorCoordinates.screen_bottom;
                setWindowLocations(cursorScreenLeft, cursorScreenBottom);
            }
            // Keyboard event without cursor position or content changes.
            if (cpweice.IsKeyboardEventWithNoCursorPositionAndContentChanges) {
                // Tab accepts the selected item. The span on the cursor's line given by
                // RangeToReplaceWithCompletionItem is removed and a snippet inserted, or replaced
                // by the item's label for other kinds. The items are then cleared and the window
                // hidden.
                if (isExtAutocompleteWindowVisible && key == "Tab") {
                    var pos = await GetCurrentPositionAsync();
                    var lineTextToCursor = Functions.LineTextToCursor(await GetCurrentLineTextAsync(), pos.Item2);
                    var charsToFilterOn = triggers.Select(tpl => tpl.Item1).ToArray();
                    var rangeToReplaceWith = Functions.RangeToReplaceWithCompletionItem(
                        lineTextToCursor, charsToFilterOn, key);
                    CompletionItem currentItem = extAutocompleteWindow.SelectedCompletionItem;
                    switch (currentItem.kind) {
                    case "Snippet":
                        _ = await RemoveTextAsync(pos.Item1, rangeToReplaceWith.Item1,
                          pos.Item1, rangeToReplaceWith.Item2);
                        _ = await Window.ActiveTextEditor.Document.InsertSnippetAsync(currentItem.insertText);
                        break;
                    default:
                        _ = await ReplaceTextAsync(currentItem.label, pos.Item1,
                          rangeToReplaceWith.Item1, pos.Item1, rangeToReplaceWith.Item2);
                        break;
                    }

                    extAutocompleteWindow.SetCompletionItems(null);
                    hideExtAutocompleteWindow();
                    setWindowLocations(cursorScreenLeft, cursorScreenBottom);
                    return;
                } else if (key == "ArrowDown" && altKey &&
                                                        isExtSigHelpWindowVisible) {
                    // Alt plus an arrow cycles signatures even while the autocomplete window is
                    // open, because these branches are tested before the plain-arrow ones.
                    extSigHelpWindow.NextSignature();
                    return;
                } else if (key == "ArrowUp" && altKey && isExtSigHelpWindowVisible) {
                    extSigHelpWindow.PreviousSignature();
                    return;
                } else if (key == "ArrowDown") {
                    // Plain arrows move through completion items first, and cycle signatures only
                    // when no autocomplete window is visible. With neither window visible, control
                    // falls through to the cursor handling below.
                    if (isExtAutocompleteWindowVisible) {
                        extAutocompleteWindow.NextSelectedItem();
                        return;
                    } else if (!isExtAutocompleteWindowVisible &&
                                isExtSigHelpWindowVisible) {
                        extSigHelpWindow.NextSignature();
                        return;
                    }
                } else if (key == "ArrowUp") {
                    if (isExtAutocompleteWindowVisible) {
                        extAutocompleteWindow.PreviousSelectedItem();
                        return;
                    } else if (!isExtAutocompleteWindowVisible &&
                                isExtSigHelpWindowVisible) {
                        extSigHelpWindow.PreviousSignature();
                        return;
                    }
                } else if (key == "Escape") {
                    // Hides one window per press, the autocomplete window first.
                    if (isExtAutocompleteWindowVisible) {
                        hideExtAutocompleteWindow();
                    } else if (isExtSigHelpWindowVisible) {
                        hideExtSigHelpWindow();
                    }
                    return;
                } else if (shiftKey && ctrlKey && key == " ") {
                    // Reopens an existing signature window without fetching; a missing or closed
                    // one is left as is. This branch comes before the Ctrl+Space test, which would
                    // also match.
                    if (extSigHelpWindow != null && !extSigHelpWindow.FormHasBeenClosed) {
                        showExtSigHelpWindow(cursorScreenLeft, cursorScreenBottom, true);
                    }
                    return;
                } else if (ctrlKey && key == " ") {
                    // Fetches completions at the cursor, filters them by the typed prefix, and
                    // shows the window even if it was hidden.
                    var (lineNumber, column) = await GetCurrentPositionAsync();
                    await FetchSetFilterShowCompletionItems(new Core.Json2DotnetTypes.Position { lineNumber = lineNumber, column = column },
                      key, true, false, true, cursorScreenLeft, cursorScreenBottom);
                    return;
                }
            }

            // On any cursor move, signature help is refreshed first when it is enabled or visible.
            // Typed-content handling follows only when a key changed the content.
            if (cpweice.IsCursorPositionChangedEvent) {

                if (alwaysShowSignatureHelp || extSigHelpWindow.Visible) {
                    Core.Json2DotnetTypes.Position pos = cpweice.cursorPositionChangedEvent.position;
                    var lineTextNow = await GetLineTextAsync(pos.lineNumber);
                    await FetchSetShowSignatureHelp(pos, lineTextNow, cursorScreenLeft, cursorScreenBottom);
                }

                if (cpweice.IsContentChangedBecauseOfKeyboardEvent) {

                    var charsToTriggerOn =
                        triggers.Select(tpl => tpl.Item1).ToArray();

                    // After this, key[0] is a newline, so it can match a '\n' trigger.
                    if (key == "Enter") {
                        key = "\n";
                    }

                    if (isExtAutocompleteWindowVisible ||
                        (!isExtAutocompleteWindowVisible &&
                         alwaysShowAutocompletions)) {
                        // When a backspace removed a trigger character, completions are fetched
                        // again using the deleted character as the key. The method then returns,
                        // skipping the '(' and trigger checks.
                        var (keyIsBackspaceAndTriggerCharDeleted, deletedCharOnBackspace) =
                            Functions.DidBackspaceOverTriggerChar(
                                cpweice.lastLineTextToCursor,
                                cpweice.lineTextToCursor,
                                charsToTriggerOn,
                                key
                            );
                        if (keyIsBackspaceAndTriggerCharDeleted) {
                            await FetchSetFilterShowCompletionItems(cpweice.cursorPositionChangedEvent.position,
                              deletedCharOnBackspace.ToString(), true, false, alwaysShowAutocompletions, cursorScreenLeft, cursorScreenBottom);
                            return;
                        }
                    }

                    // Show sigHelpWindow on input of '('
                    if (key[0] == '(') {
                        var code = await GetTextAsync();
                        var offsetInCode = await GetCurrentOffsetAtPositionAsync();
                        var (sigHelpStartLine, sigHelpStartChar,
                            sigHelpItems) = await localProvideSignatureHelp(code, offsetInCode);
                        if (sigHelpItems?.Count > 0) {
                            var shil = sigHelpItems.Select(
                                (si) => new SignatureHelpItem {
                                    label = si.Item3,
                                    description = si.Item2,
                                    parameters = si.Item4.Select(
                                        (prm) => new SignatureHelpParameterItem {
                                            label = prm.Item2,
                                            documentation = prm.Item1
                                        }).ToList()
                                }).ToList();
                            var pos = await GetCurrentPositionAsync();
                            extSigHelpWindow.SetSignatureHelpItems(shil, pos);
                            showExtSigHelpWindow(cursorScreenLeft,
                              cursorScreenBottom, true);
                        } else {
                            hideExtSigHelpWindow();
                        }
                    }

                    // Check trigger-chars.
                    if (triggers
                        .Select(tpl => tpl.Item1)
                        .Any((c) => c == key[0])) {
                        // The flag paired with the typed trigger decides whether a hidden window
                        // is shown. SingleOrDefault throws if the same character appears twice in
                        // triggers.
                        var alwaysShow = triggers.SingleOrDefault(tpl => tpl.Item1 == key[0]).Item2;
                        await FetchSetFilterShowCompletionItems(cpweice.cursorPositionChangedEvent.position, key, false, false, alwaysShow, cursorScreenLeft, cursorScreenBottom);
                    }

                    // Filter and redisplay standard-input-based ciWindow.
                    if (isExtAutocompleteWindowVisible || (
                        Functions.KeyIsFirstInputAfterTriggerChar(
                            cpweice.lineTextToCursor,
                            charsToTriggerOn,
                            key
                        )
                    )) {
                        // Reached when the window is visible or this key is the first input after
                        // a trigger. The filter is the text after the last trigger character, and
                        // Backspace passes true as the reset flag.
                        var filter = Functions.TextToFilterCompletionItems(cpweice.lineTextToCursor, charsToTriggerOn);
                        extAutocompleteWindow.FilterCompletionItems(filter, key == "Backspace");
                        if (extAutocompleteWindow.HasCompletionItems) {
                            // A hidden window is opened only on the first key after a trigger or
                            // when alwaysShowAutocompletions is set. Otherwise an already visible
                            // window is just refreshed.
                            var firstOrAlways = alwaysShowAutocompletions ||
                            Functions.KeyIsFirstInputAfterTriggerChar(
                                cpweice.lineTextToCursor,
                                charsToTriggerOn,
                                key
                            );
                            showExtAutocompleteWindow(cursorScreenLeft,
                              cursorScreenBottom, firstOrAlways);
                        } else {
                            hideExtAutocompleteWindow();
                        }
                    }
                    // Skipped after '(', which already fetched signature help above.
                    if (key[0] != '(') {
                        // Filter and redisplay standard-input-based sigHelpWindow.
                        if (alwaysShowSignatureHelp || extSigHelpWindow.Visible) {
                            await FetchSetShowSignatureHelp(
                              cpweice.cursorPositionChangedEvent.position,
                              cpweice.lineTextToCursor, cursorScreenLeft,
                              cursorScreenBottom);
                        }
                    }
                    // Final move, so both windows follow the cursor after any content change.
                    setWindowLocations(cursorScreenLeft, cursorScreenBottom);
                }
            }

        }

        // Registers local providers used by the external completion windows.
        internal Task RegisterProvideCompletionsAsync(
            Func<string, int, int, int, char, Task<List<CompletionItem>>> provideCompletions,
            Func<string, int, CompletionItem, Task<CompletionItem>> resolveCompletionItem,
            List<(char, bool)> triggers
        ) {
            // Registers the item-based provider and resolver with the handler, then hooks up the
            // page using only the trigger characters; the per-trigger flags are dropped here. A
            // null triggers list is passed on as null.
            Handler.RegisterProvideCompletions(provideCompletions);

            Handler.RegisterResolveCompletionItem(resolveCompletionItem);

            return Window.ActiveTextEditor.HookupCompletionProviderAsync2(
                        triggers?.Select(t => t.Item1).ToList());
        }

        /// <summary>
        /// Keeps the provider in this instance rather than the handler and creates a fresh
        /// autocomplete window. It routes cursor and key messages to
        /// CursorPositionWithExtraInfoChangedHandler and turns off word-based and quick
        /// suggestions. It returns a completed task without waiting for the external-handler
        /// script.
        /// </summary>
        internal Task RegisterProvideCompletionsWithExtWindowsAsync(
            Func<string, int, int, int, char, Task<List<CompletionItem>>> provideCompletions,
            Func<string, int, CompletionItem, Task<CompletionItem>> resolveCompletionItem
        ) {
            localProvideCompletions = provideCompletions;
            extAutocompleteWindow = newACWindow();

            _ = SetUseProvideCompletionsExternalHandlerAsync(true);

            WordBasedAutoCompleteIsEnabled = false;
            QuickSuggestionsIsEnabled = false;

            return Task.CompletedTask;
        }

        internal Task IsUseProvideCompletionsExternalHandlerAsync() {
            return Window
                   .ActiveTextEditor
                   .Options
                   .IsUseProvideCompletionsExternalHandlerAsync();
        }

        /// <summary>
        /// extRegistered keeps the subscription single: true twice attaches the handler once, and
        /// false detaches only what was attached. The page is told on every call.
        /// </summary>
        internal Task SetUseProvideCompletionsExternalHandlerAsync(bool useExternalHandler) {

            if (useExternalHandler) {
                if (!extRegistered) {
                    CursorPositionWithExtraInfoChanged += CursorPositionWithExtraInfoChangedHandler;
                }
            } else {
                if (extRegistered) {
                    CursorPositionWithExtraInfoChanged -= CursorPositionWithExtraInfoChangedHandler;
                }
            }
            extRegistered = useExternalHandler;

            return Window
                   .ActiveTextEditor
                   .Options
                   .SetUseProvideCompletionsExternalHandlerAsync(useExternalHandler);
        }

        public Task RegisterProvideSignatureHelpAsync(
            Func<string, int, Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)>> provideSignatureHelp
        ) {
            Handler.RegisterProvideSignatureHelp(provideSignatureHelp);

            // This call hooks up a signature help provider
            // that calls the registered provider.
            return ExecuteScriptAsync($"ed.HookupSignatureHelpProvider();");
        }

        /// <summary>
        /// Same registration and hook-up script as RegisterProvideSignatureHelpAsync.
        /// </summary>
        internal Task RegisterProvideSignatureHelpAsync2(
            Func<string, int, Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)>> provideSignatureHelp
        ) {
            Handler.RegisterProvideSignatureHelp(provideSignatureHelp);

            // This call hooks up a signature help provider
            // that calls the registered provider.
            return ExecuteScriptAsync($"ed.HookupSignatureHelpProvider();");
        }

        /// <summary>
        /// Stores the provider for the external signature window and creates that window hidden.
        /// Nothing is registered with the handler or the page.
        /// </summary>
        internal Task RegisterProvideSignatureHelpWithExtWindowsAsync(
            Func<string, int, Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)>> provideSignatureHelp
        ) {
            localProvideSignatureHelp = provideSignatureHelp;
            extSigHelpWindow = newSHWindow();
            return Task.CompletedTask;
        }

        public Task RegisterProvideHoverInfoAsync(
            Func<string, int, Task<List<string>>> provideHoverInfo
        ) {
            // This registers a ProvideHoverInfo provider.
            Handler.RegisterProvideHoverInfo(provideHoverInfo);

            // This call hooks up a hover info provider that calls the registered provider.
            return ExecuteScriptAsync($"ed.HookupHoverInfoProvider();");
        }

        public Task ConnectToLanguageServerAsync(int serverPortNumber = 3000, string langId = "python") {
            return Languages.ConnectToLanguageServerAsync(serverPortNumber, langId);
        }

        public void ShowDevTools() {
            Handler.ShowDevTools();
        }

        Task EnableEdCommandsKeyBindingAsync() {
            return ExecuteScriptAsync($"ed.EnableEdCommandsKeyBinding();");
        }

        /// <summary>
        /// Callback given to the handler. Known command strings run their action, and any other
        /// string is ignored. ScreenTopLeftCoordinates writes to the page console the same screen
        /// offset used for cursor coordinates.
        /// </summary>
        void evaluateEdCommand(string command) {
            if (command == "ShowDevTools") {
                ShowDevTools();
            } else if (command == "ToggleVimMode") {
                _ = ToggleVimModeAsync();
            } else if (command == "SayHello") {
                _ = MessageBox.Show("Hello", MessageBoxType.Information);
            } else if (command == "ScreenTopLeftCoordinates") {
                var loc = PointToScreen(this.ParentWindow.Screen.WorkingArea.TopLeft);
                var script = $"console.log('x: {loc.X}, y:{loc.Y}')";
                _ = ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// The page script runs only if the handler accepts the callback. A false result leaves ed
        /// commands off and returns a completed task.
        /// </summary>
        internal Task EnableEdCommandsAsync() {
            if (Handler.RegisterEdCommands(evaluateEdCommand)) {
                return ExecuteScriptAsync($"ed.EnableEdCommands();");
            } else {
                return Task.CompletedTask;
            }
        }

        internal Task EnableVimModeAsync() {
            return ExecuteScriptAsync($"ed.EnableVimMode();");
        }

        internal Task DisableVimModeAsync() {
            return ExecuteScriptAsync($"ed.DisableVimMode();");
        }

        internal Task ToggleVimModeAsync() {
            return ExecuteScriptAsync($"ed.ToggleVimMode();");
        }

        /// <summary>
        /// Uses the document's splitter, so map1 numbers lines the same way the text document does.
        /// </summary>
        public IList<string> SplitStringWithEol(string text) {
            return Core.api.Workspace.TextDocument.SplitStringWithEol(text);
        }
        #endregion

        #region Eto-specific implementation

        /// <summary>
        /// May be null; every use goes through ?.Invoke.
        /// </summary>
        Action<string> logger;
        Func<string, int, char, Task<List<string>>> getCompletionsSetThroughCtor;

        /// <summary>
        /// Read only by InitializeEditor; later text changes do not update it.
        /// </summary>
        string textSetThroughCtor = "";
        bool disableContextMenu = true;
        bool disableSearchAndReplace = true;

        string fileName = "";

        #endregion

        #region Units with external/silent partner windows

        /******** Units with external/silent partner windows ********/

        bool useExternalWindows;
        /// <summary>
        /// Per-instance trigger list. The external-window code calls Select on it without a null
        /// check, so it needs a value whenever that code runs.
        /// </summary>
        List<(char, bool)> triggers;
        bool alwaysShowAutocompletions;
        bool alwaysShowSignatureHelp;

        // 3rd-party gui support.
        private EventHandler<CursorPositionWithExtraInfoChangedEventArgs>
        cursorPositionWithExtraInfoChanged;
        private EventHandler<KeyDownEventArgs>
        monacoOnKeyDown;
        private EventHandler<ContentChangedWithKeyInputEventArgs>
        contentChangedWithKeyInput;

        /// <summary>
        /// Set by RegisterProvideCompletionsWithExtWindowsAsync. It is called with the text,
        /// offset, line, column and key character.
        /// </summary>
        private Func<string, int, int, int, char, Task<List<CompletionItem>>>
        localProvideCompletions;

        private Func<string, int, Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)>>
        localProvideSignatureHelp;

        // External AC window
        ExternalWindowsHandling.AutocompleteWindow
        extAutocompleteWindow;

        /// <summary>
        /// Created by RegisterProvideSignatureHelpWithExtWindowsAsync. The cursor handler reads
        /// Visible on it directly, so it has to exist once external completion is active.
        /// </summary>
        ExternalWindowsHandling.SignatureHelpWindow
        extSigHelpWindow;

        (int, int) previousOpenParenOffsetOnLine;

        /// <summary>
        /// True while CursorPositionWithExtraInfoChangedHandler is attached to
        /// CursorPositionWithExtraInfoChanged.
        /// </summary>
        bool extRegistered;

        #endregion

        /// <summary>
        /// Contract for the platform handler: a script runner, a logger sink, callback registration
        /// for completions, signatures, hover and ed commands, and Subscribe/Unsubscribe pairs that
        /// deliver page events to Ed as JSON strings. Error-message clicks and breakpoint changes
        /// have only a Subscribe member.
        /// </summary>
        public new interface IHandler : WebView.IHandler {
            Func<string, Task<Option<string>>> ExecuteScriptFunctionAsync { get; }
            Action<string> Logger { set; }
            bool RegisterEdCommands(Action<string> evaluateEdCommand);
            void RegisterGetCompletions(Func<string, int, char, Task<List<string>>> getCompletions);
            void RegisterProvideCompletions(Func<string, int, char, Task<List<string>>> provideCompletions);
            void RegisterProvideCompletions(Func<string, int, int, int, char, Task<List<CompletionItem>>> provideCompletions);
            void RegisterProvideCompletionsWithSymbolKinds(Func<string, int, char, Task<List<ValueTuple<string, string>>>> provideCompletions);
            void RegisterResolveCompletionItem(Func<string, Task<ValueTuple<string, string>>> resolveCompletionItem);
            void RegisterResolveCompletionItem(Func<string, int, CompletionItem, Task<CompletionItem>> resolveCompletionItem);
            void RegisterProvideSignatureHelp(Func<string, int, Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)>> provideSignatureHelp);
            void RegisterProvideHoverInfo(Func<string, int, Task<List<string>>> provideHoverInfo);
            void SubscribeToMonacoModelContentChangedEvent(Action<string> callback);
            void UnsubscribeToMonacoModelContentChangedEvent();
            void SubscribeToMonacoModelContentChangedEvent2(Action<string> callback);
            void UnsubscribeToMonacoModelContentChangedEvent2();
            void SubscribeToCursorPositionWithExtraInfoChangedEvent(Action<string> callback);
            void UnsubscribeToCursorPositionWithExtraInfoChangedEvent();
            void SubscribeToMonacoOnKeyDownEvent(Action<string> callback);
            void UnsubscribeToMonacoOnKeyDownEvent();
            void SubscribeToContentChangedWithKeyInputEvent(Action<string> callback);
            void UnsubscribeToContentChangedWithKeyInputEvent();
            void SubscribeToErrMsgClickedEvent(Action<string> callback);
            void SubscribeToMonacoContextMenuEvent(Action<string> callback);
            void UnsubscribeToMonacoContextMenuEvent();
            void SubscribeToMonacoModelBreakpointsChangedEvent(Action<string> callback);
            void ShowDevTools();
        }

    }
}
