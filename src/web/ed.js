// The page side of Ed: window.ed holds the functions that the C# side calls (ed.<Name>(args)), and
// the page posts its events and provider requests to C# through window.eto.postMessage.
require.config({ paths: { vs: 'vs', 'monaco-vim': 'monaco-vim.umd' } });

window.ed = (function () {
    let editor, model;
    const ed = { subscriptions: {}, pending: {}, nextId: 1 };

    // Posts {name, args[, id]} to C#.
    function post(name, args, id) {
        const msg = { name: name, args: args };
        if (id !== undefined) msg.id = id;
        window.eto.postMessage(JSON.stringify(msg));
    }

    function postIfSubscribed(name, args) {
        if (ed.subscriptions[name]) post(name, args);
    }

    // Asks a C# provider; the handler answers with ed.resolve(id, result).
    function request(name, args) {
        return new Promise(resolve => {
            const id = ed.nextId++;
            ed.pending[id] = resolve;
            post(name, args, id);
        });
    }

    ed.resolve = function (id, result) {
        const resolve = ed.pending[id];
        delete ed.pending[id];
        if (resolve) resolve(result);
    };

    // C# reads a value tuple from {Item1, Item2, ...}.
    function tuple() {
        const t = {};
        Array.prototype.forEach.call(arguments, (v, i) => t['Item' + (i + 1)] = v);
        return t;
    }

    function range(fromLine, fromCharacter, toLine, toCharacter) {
        return new monaco.Range(fromLine, fromCharacter, toLine, toCharacter);
    }

    // Programmatic edits go to the model, so they also work in a read-only editor.
    function edit(r, text) {
        const removed = model.getValueInRange(r);
        model.pushEditOperations(editor.getSelections(), [{ range: r, text: text, forceMoveMarkers: true }], () => null);
        return removed;
    }

    /******** Editor, layout, focus ********/

    ed.EditorFocus = () => editor.focus();

    ed.layoutTo = (width, height) => editor.layout({ width: width, height: height - document.getElementById('vimStatus').offsetHeight });

    /******** Text ********/

    ed.GetText = () => model.getValue();

    ed.SetText = text => model.setValue(text);

    ed.InsertTextAtCursorPosition = text => {
        const p = editor.getPosition();
        edit(range(p.lineNumber, p.column, p.lineNumber, p.column), text);
        editor.setPosition(model.getPositionAt(model.getOffsetAt(p) + text.length));
    };

    ed.InsertText = (text, lineNumber, character) => { edit(range(lineNumber, character, lineNumber, character), text); };

    ed.RemoveText = (fromLine, fromCharacter, toLine, toCharacter) => edit(range(fromLine, fromCharacter, toLine, toCharacter), '');

    ed.ReplaceText = (text, fromLine, fromCharacter, toLine, toCharacter) => edit(range(fromLine, fromCharacter, toLine, toCharacter), text);

    ed.ReplaceSelectedText = text => edit(editor.getSelection(), text);

    ed.GetSelectedText = () => model.getValueInRange(editor.getSelection());

    ed.GetWordAtCurrentPosition = () => (model.getWordAtPosition(editor.getPosition()) || { word: '' }).word;

    ed.GetLineText = lineNumber => model.getLineContent(lineNumber === -1 ? editor.getPosition().lineNumber : lineNumber);

    ed.GetCurrentPosition = () => tuple(editor.getPosition().lineNumber, editor.getPosition().column);

    ed.GetOffsetAtCurrentPosition = () => model.getOffsetAt(editor.getPosition());

    ed.GetOffsetAtPosition = (lineNumber, column) => model.getOffsetAt({ lineNumber: lineNumber, column: column });

    ed.RevealRange = (fromLine, fromCharacter, toLine, toCharacter) => {
        const r = range(fromLine, fromCharacter, toLine, toCharacter);
        editor.setSelection(r);
        editor.revealRangeInCenterIfOutsideViewport(r);
    };

    /******** Model, language, options at start ********/

    // A file name gives the model its uri; the text and language move to the new model.
    ed.SetFileName = fileName => {
        const old = model;
        model = monaco.editor.createModel(old.getValue(), old.getLanguageId(), monaco.Uri.file(fileName || 'untitled'));
        model.updateOptions(old.getOptions());
        editor.setModel(model);
        old.dispose();
    };

    ed.SetLanguageId = languageId => monaco.editor.setModelLanguage(model, languageId);

    // The editor's own options hold the indentation too, with its detection off, so that later
    // option changes re-apply it to the model; the indent size follows the tab size.
    function setIndentation(options) {
        if (options.tabSize) options.indentSize = options.tabSize;
        editor.updateOptions(Object.assign({ detectIndentation: false }, options));
        model.updateOptions(options);
    }

    ed.SetTabSize = tabSize => setIndentation({ tabSize: tabSize });

    ed.SetInsertSpaces = insertSpaces => setIndentation({ insertSpaces: insertSpaces });

    ed.SetReadOnly = readOnly => editor.updateOptions({ readOnly: readOnly });

    /******** Options ********/

    ed.SetWhitespaceVisible = visible => editor.updateOptions({ renderWhitespace: visible ? 'all' : 'none' });

    ed.GetIndentationGuidesVisible = () => editor.getOption(monaco.editor.EditorOption.guides).indentation;

    ed.SetIndentationGuidesVisible = visible => editor.updateOptions({ guides: { indentation: visible } });

    // Detects and applies the indentation of the text: (whether a setting changed, tab size, insert spaces).
    ed.DetectIndentation = () => {
        const before = model.getOptions();
        model.detectIndentation(before.insertSpaces, before.tabSize);
        const after = model.getOptions();
        setIndentation({ tabSize: after.tabSize, insertSpaces: after.insertSpaces });
        return tuple(before.tabSize !== after.tabSize || before.insertSpaces !== after.insertSpaces, after.tabSize, after.insertSpaces);
    };

    // Rewrites the leading whitespace of every line to the insert-spaces and tab-size settings.
    ed.NormalizeIndentation = () => {
        const edits = [];
        for (let line = 1; line <= model.getLineCount(); line++) {
            const indentation = /^\s*/.exec(model.getLineContent(line))[0];
            const normalized = model.normalizeIndentation(indentation);
            if (normalized !== indentation) edits.push({ range: range(line, 1, line, indentation.length + 1), text: normalized });
        }
        model.pushEditOperations(editor.getSelections(), edits, () => null);
    };

    ed.SetLineNumbers = style => editor.updateOptions({ lineNumbers: style });

    ed.SetFontFamily = fontFamily => editor.updateOptions({ fontFamily: fontFamily });

    ed.SetFontSize = fontSize => editor.updateOptions({ fontSize: fontSize });

    ed.SetMinimapEnabled = enabled => editor.updateOptions({ minimap: { enabled: enabled } });

    ed.SetVerticalScrollbarEnabled = (enabled, width) =>
        editor.updateOptions({ scrollbar: { vertical: enabled ? 'auto' : 'hidden', verticalScrollbarSize: width } });

    ed.SetVerticalScrollbarWidth = width => editor.updateOptions({ scrollbar: { verticalScrollbarSize: width } });

    ed.SetHorizontalScrollbarEnabled = (enabled, width) =>
        editor.updateOptions({ scrollbar: { horizontal: enabled ? 'auto' : 'hidden', horizontalScrollbarSize: width } });

    ed.SetHorizontalScrollbarWidth = width => editor.updateOptions({ scrollbar: { horizontalScrollbarSize: width } });

    ed.autoCompleteWhenSignatureHelpIsOpen = true;
    ed.AutoCompleteIsEnabledWhenSignatureHelpWindowIsOpen = enabled => ed.autoCompleteWhenSignatureHelpIsOpen = enabled;

    ed.WordBasedAutoCompleteIsEnabled = enabled => editor.updateOptions({ wordBasedSuggestions: enabled ? 'currentDocument' : 'off' });

    ed.QuickSuggestionsIsEnabled = enabled => editor.updateOptions({ quickSuggestions: enabled });

    /******** Folding ********/

    ed.FoldAllMarkerRegions = () => editor.trigger('ed', 'editor.foldAllMarkerRegions');
    ed.FoldLevel1 = () => editor.trigger('ed', 'editor.foldLevel1');
    ed.UnfoldAllMarkerRegions = () => editor.trigger('ed', 'editor.unfoldAllMarkerRegions');
    ed.UnfoldAll = () => editor.trigger('ed', 'editor.unfoldAll');

    /******** Themes and languages ********/

    ed.SetActiveColorTheme = theme => monaco.editor.setTheme(ed.theme = theme);

    // Gives the current theme another background; false for a string that is not a colour.
    ed.SetThemeBackgroundColor = color => {
        const probe = new Option().style;
        probe.color = color;
        if (!probe.color) return false;
        const ctx = document.createElement('canvas').getContext('2d');
        ctx.fillStyle = color;
        monaco.editor.defineTheme('ed-background', { base: ed.theme, inherit: true, rules: [], colors: { 'editor.background': ctx.fillStyle } });
        monaco.editor.setTheme('ed-background');
        return true;
    };

    ed.ResetThemeBackgroundColor = () => monaco.editor.setTheme(ed.theme);

    ed.GetLanguages = () => monaco.languages.getLanguages().map(l => l.id);

    /******** Diagnostics ********/

    const suggestWidgetVisible = () => !!document.querySelector('.suggest-widget.visible');
    ed.GetCodeCompletionWindowIsVisible = suggestWidgetVisible;

    // Each diagnostic is (text, severity, startLine, endLine, startColumn, endColumn).
    ed.AddDiagnostics = (diagnostics, ignoreIfCodeCompletionWindowIsVisible) => {
        if (ignoreIfCodeCompletionWindowIsVisible && suggestWidgetVisible()) return;
        const markers = monaco.editor.getModelMarkers({ owner: 'ed', resource: model.uri });
        monaco.editor.setModelMarkers(model, 'ed', markers.concat(diagnostics.map(d => ({
            message: d.Item1, severity: d.Item2, startLineNumber: d.Item3, endLineNumber: d.Item4, startColumn: d.Item5, endColumn: d.Item6
        }))));
    };

    ed.ClearDiagnostics = () => monaco.editor.setModelMarkers(model, 'ed', []);

    /******** Actions, key bindings, context menu ********/

    // The editor's own actions carry its id as a prefix: "<editor id>:<action id>".
    ed.GetSupportedActions = () => editor.getSupportedActions().map(a => tuple(a.id.replace(editor.getId() + ':', ''), a.label));

    ed.TriggerAction = actionId => {
        const action = editor.getAction(actionId) || editor.getAction(editor.getId() + ':' + actionId);
        return action ? action.run() && true : editor.trigger('ed', actionId, null);
    };

    ed.DisableBrowserContextMenu = () => editor.updateOptions({ contextmenu: false });

    ed.DisableSearchReplaceCtrlFKeyBinding = () => {
        editor.addCommand(monaco.KeyMod.CtrlCmd | monaco.KeyCode.KeyF, () => { });
        editor.addCommand(monaco.KeyMod.CtrlCmd | monaco.KeyCode.KeyH, () => { });
    };

    ed.DisableComponentPaletteF1KeyBinding = () => editor.addCommand(monaco.KeyCode.F1, () => { });

    // Editor actions whose run hands the command to C#.
    ed.EnableEdCommands = () => ['ShowDevTools', 'ToggleVimMode', 'SayHello', 'ScreenTopLeftCoordinates'].forEach(command =>
        editor.addAction({ id: command, label: command, run: () => post('EdCommand', command) }));

    ed.EnableVimMode = () => require(['monaco-vim'], MonacoVim => {
        if (!ed.vimMode) ed.vimMode = MonacoVim.initVimMode(editor, document.getElementById('vimStatus'));
    });

    ed.DisableVimMode = () => {
        if (ed.vimMode) ed.vimMode.dispose();
        ed.vimMode = null;
    };

    ed.ToggleVimMode = () => ed.vimMode ? ed.DisableVimMode() : ed.EnableVimMode();

    /******** Find and replace ********/

    function rangeToCs(r) {
        return { Start: { Line: r.startLineNumber, Character: r.startColumn }, End: { Line: r.endLineNumber, Character: r.endColumn } };
    }

    function matchToCs(m) {
        return tuple(m.matches, rangeToCs(m.range));
    }

    function select(r) {
        editor.setSelection(r);
        editor.revealRangeInCenterIfOutsideViewport(r);
    }

    ed.find = { matches: [], decorations: [] };

    // Highlights and returns all matches with the current one: the first at or after the cursor,
    // or the last before it when backwards.
    ed.FindMatches = (searchString, isRegex, matchCase, captureMatches, highlight, directionBackwards) => {
        const matches = searchString ? model.findMatches(searchString, false, isRegex, matchCase, null, captureMatches) : [];
        ed.find.search = [searchString, isRegex, matchCase];
        ed.find.matches = matches;
        ed.find.decorations = model.deltaDecorations(ed.find.decorations, highlight
            ? matches.map(m => ({ range: m.range, options: { className: 'findMatch', stickiness: 1 } })) : []);
        if (matches.length === 0) return tuple(null, tuple(null, null));
        const selection = editor.getSelection();
        const current = directionBackwards
            ? matches.filter(m => monaco.Position.isBefore(m.range.getStartPosition(), selection.getEndPosition())).pop() || matches[matches.length - 1]
            : matches.find(m => monaco.Position.isBeforeOrEqual(selection.getStartPosition(), m.range.getStartPosition())) || matches[0];
        select(current.range);
        return tuple(matches.map(matchToCs), matchToCs(current));
    };

    ed.GotoMatchStartingAtPosition = (lineNumber, character) => {
        const match = ed.find.matches.find(m => m.range.startLineNumber === lineNumber && m.range.startColumn === character);
        if (match) select(match.range);
        return !!match;
    };

    // Selects the next (or previous) match from the cursor, wrapping around.
    ed.FindNextMatch = (searchString, isRegex, matchCase, backwards) => {
        const selection = editor.getSelection();
        const match = !searchString ? null : backwards
            ? model.findPreviousMatch(searchString, selection.getStartPosition(), isRegex, matchCase, null, true)
            : model.findNextMatch(searchString, selection.getEndPosition(), isRegex, matchCase, null, true);
        if (!match) return tuple(null, null);
        select(match.range);
        return matchToCs(match);
    };

    function replacementFor(match, replacementString) {
        const [searchString, isRegex, matchCase] = ed.find.search;
        return isRegex ? match.matches[0].replace(new RegExp(searchString, matchCase ? '' : 'i'), replacementString) : replacementString;
    }

    // Replaces every match of the last FindMatches.
    ed.ReplaceFindMatches = replacementString => {
        if (!ed.find.search) return;
        const [searchString, isRegex, matchCase] = ed.find.search;
        const matches = model.findMatches(searchString, false, isRegex, matchCase, null, true);
        model.pushEditOperations(editor.getSelections(), matches.map(m => ({ range: m.range, text: replacementFor(m, replacementString) })), () => null);
        ed.ClearFindMatches();
    };

    // Replaces the selected match, else selects the next one.
    ed.ReplaceFindMatch = replacementString => {
        if (!ed.find.search) return;
        const [searchString, isRegex, matchCase] = ed.find.search;
        const selection = editor.getSelection();
        const match = model.findMatches(searchString, false, isRegex, matchCase, null, true).find(m => m.range.equalsRange(selection));
        if (match) {
            const replacement = replacementFor(match, replacementString);
            edit(match.range, replacement);
            editor.setPosition(model.getPositionAt(model.getOffsetAt(match.range.getStartPosition()) + replacement.length));
        }
        ed.FindNextMatch(searchString, isRegex, matchCase, false);
    };

    ed.ClearFindMatches = () => ed.find.decorations = model.deltaDecorations(ed.find.decorations, []);

    /******** Breakpoints ********/

    ed.breakpoints = {}; // decoration id -> active

    ed.SetBreakpointSupportEnabled = enabled => {
        ed.breakpointSupportEnabled = enabled;
        editor.updateOptions({ glyphMargin: enabled });
    };

    const breakpointLine = id => model.getDecorationRange(id).startLineNumber;
    const breakpointsNow = () => Object.keys(ed.breakpoints)
        .map(id => ({ line: breakpointLine(id), active: ed.breakpoints[id] }))
        .sort((a, b) => a.line - b.line);
    const lineOrCursor = lineNumber => lineNumber === -1 ? editor.getPosition().lineNumber : lineNumber;

    function removeBreakpoints(lineNumber) {
        const ids = Object.keys(ed.breakpoints).filter(id => lineNumber === -1 || breakpointLine(id) === lineNumber);
        model.deltaDecorations(ids, []);
        ids.forEach(id => delete ed.breakpoints[id]);
        return ids.length > 0;
    }

    function addBreakpoint(lineNumber, active) {
        const [id] = model.deltaDecorations([], [{
            range: range(lineNumber, 1, lineNumber, 1),
            options: { stickiness: 1, glyphMarginClassName: 'codicon codicon-debug-breakpoint' + (active ? '' : '-disabled') + ' ed-breakpoint' }
        }]);
        ed.breakpoints[id] = active;
    }

    const breakpointsChanged = () => postIfSubscribed('BreakpointsChanged', breakpointsNow());

    ed.ToggleBreakpoint = lineNumber => {
        lineNumber = lineOrCursor(lineNumber);
        if (!removeBreakpoints(lineNumber)) addBreakpoint(lineNumber, true);
        breakpointsChanged();
    };

    ed.SetBreakpoint = (lineNumber, active) => {
        removeBreakpoints(lineNumber);
        addBreakpoint(lineNumber, active);
        breakpointsChanged();
    };

    // -1 clears all.
    ed.ClearBreakpoint = lineNumber => {
        removeBreakpoints(lineNumber);
        breakpointsChanged();
    };

    ed.GetBreakpointLineNumbers = () => breakpointsNow().map(b => b.line);

    // (line, disabled) for each breakpoint.
    ed.GetBreakpoints = () => breakpointsNow().map(b => tuple(b.line, !b.active));

    /******** Break and error line decorations ********/

    ed.lineDecorations = { break: {}, error: {} }; // kind -> line -> decoration ids
    ed.lineMessages = {}; // decoration id -> full message
    let styleCount = 0;

    function lighten(color, percent) {
        const ctx = document.createElement('canvas').getContext('2d');
        ctx.fillStyle = color;
        const rgb = [1, 3, 5].map(i => parseInt(ctx.fillStyle.substr(i, 2), 16));
        return 'rgb(' + rgb.map(c => Math.round(c + (255 - c) * percent / 100)).join(',') + ')';
    }

    // A CSS class with the given background colour and, for the text after a line, content.
    function backgroundClass(color, content) {
        const name = 'ed-bg-' + (styleCount++);
        const style = document.createElement('style');
        style.textContent = '.' + name + (content ? '::after { content: ' + JSON.stringify(content) + '; ' : ' { ') + 'background-color: ' + color + ' !important; }';
        document.head.appendChild(style);
        return name;
    }

    const icons = { Debug: 'codicon codicon-debug-stackframe ed-debug-icon', Error: 'codicon codicon-error ed-error-icon', None: '' };

    function decorateLine(kind, lineNumber, message, messageMaxDisplayLength, icon, messageBgColor, lineBgColor, hoverMessage) {
        clearLineDecorations(kind, lineNumber);
        editor.updateOptions({ glyphMargin: true });
        const end = model.getLineMaxColumn(lineNumber);
        const shown = message.length > messageMaxDisplayLength ? message.substr(0, messageMaxDisplayLength) + '…' : message;
        // Text after the line is shown for the editor's own decorations.
        const ids = editor.deltaDecorations([], [
            { range: range(lineNumber, 1, lineNumber, 1), options: { isWholeLine: true, className: backgroundClass(lineBgColor), glyphMarginClassName: icons[icon] } },
        ].concat(message ? [{
            range: range(lineNumber, end, lineNumber, end),
            options: {
                afterContentClassName: 'ed-msg ' + backgroundClass(messageBgColor, shown),
                hoverMessage: hoverMessage ? { value: hoverMessage } : null
            }
        }] : []));
        ed.lineDecorations[kind][lineNumber] = ids;
        ids.forEach(id => ed.lineMessages[id] = message);
    }

    ed.DecorateLineWithIconAndRightSideMsg = (lineNumber, message, messageMaxDisplayLength, icon, messageBgColor, lineBgColor,
        showFullMessageInHover, lightenErrBgPercent) =>
        decorateLine('error', lineNumber, message, messageMaxDisplayLength, icon,
            messageBgColor || lighten('#f48771', lightenErrBgPercent), lineBgColor || lighten('#f48771', lightenErrBgPercent + (100 - lightenErrBgPercent) / 2),
            showFullMessageInHover ? message : null);

    // -1 clears all lines.
    const clearLineDecorations = (kind, lineNumber) => Object.keys(ed.lineDecorations[kind])
        .filter(line => lineNumber === -1 || +line === lineNumber)
        .forEach(line => {
            editor.deltaDecorations(ed.lineDecorations[kind][line], []);
            delete ed.lineDecorations[kind][line];
        });

    ed.ClearDecorationsForLine = lineNumber => clearLineDecorations('error', lineNumber);

    ed.BreakOnLine = (lineNumber, message, description, messageMaxDisplayLength) => {
        decorateLine('break', lineNumber, message, messageMaxDisplayLength, 'Debug', '#fff3b0', '#fffbe0', description || message);
        editor.revealLineInCenter(lineNumber);
    };

    ed.CancelBreakOnLine = lineNumber => clearLineDecorations('break', lineNumber);

    /******** Read-only lines ********/

    ed.readOnlyLines = [];

    function setReadOnlyLines(lineNumbers) {
        ed.readOnlyLines = model.deltaDecorations(ed.readOnlyLines, lineNumbers.map(line => ({
            range: range(line, 1, line, 1), options: { isWholeLine: true, className: 'ed-readonly', stickiness: 1 }
        })));
    }

    const readOnlyLineNumbers = () => ed.readOnlyLines.map(id => model.getDecorationRange(id).startLineNumber).sort((a, b) => a - b);

    ed.SetTextAndReadOnlyLineNumbers = (text, lineNumbers) => {
        model.setValue(text);
        setReadOnlyLines(lineNumbers);
    };

    ed.GetTextAndReadOnlyLineNumbers = () => tuple(model.getValue(), readOnlyLineNumbers());

    // Lines that start with the prefix are read-only; the prefix is taken off.
    ed.SetTextWithPrefix = (text, prefix) => {
        const lines = text.split(/\r\n|\n|\r/);
        ed.SetTextAndReadOnlyLineNumbers(lines.map(l => l.startsWith(prefix) ? l.substr(prefix.length) : l).join('\n'),
            lines.map((l, i) => l.startsWith(prefix) ? i + 1 : 0).filter(n => n));
    };

    ed.GetTextWithPrefix = prefix => {
        const readOnly = readOnlyLineNumbers();
        return model.getLinesContent().map((l, i) => readOnly.includes(i + 1) ? prefix + l : l).join(model.getEOL());
    };

    // Whether a key would edit a read-only line.
    function editTouchesReadOnlyLine(e) {
        const key = e.browserEvent.key;
        const editing = key === 'Backspace' || key === 'Delete' || key === 'Enter' || key === 'Tab'
            || (key.length === 1 && !e.ctrlKey && !e.metaKey) || ((e.ctrlKey || e.metaKey) && (key === 'v' || key === 'x'));
        if (!editing || ed.readOnlyLines.length === 0) return false;
        const readOnly = readOnlyLineNumbers();
        return editor.getSelections().some(s => {
            let from = s.startLineNumber, to = s.endLineNumber;
            if (s.isEmpty() && key === 'Backspace' && s.startColumn === 1) from--;
            if (s.isEmpty() && key === 'Delete' && s.endColumn === model.getLineMaxColumn(to)) to++;
            return readOnly.some(line => line >= from && line <= to);
        });
    }

    /******** Completion, signature help and hover providers ********/

    ed.providers = {};

    // Registers a provider for every language, in place of the previous one of that name.
    function registerProvider(name, register) {
        if (ed.providers[name]) ed.providers[name].dispose();
        ed.providers[name] = register();
    }

    const noTrigger = String.fromCharCode(0);
    const kindOf = name => monaco.languages.CompletionItemKind[name] !== undefined ? monaco.languages.CompletionItemKind[name] : monaco.languages.CompletionItemKind.Text;

    function wordRange(model, position) {
        const word = model.getWordUntilPosition(position);
        return range(position.lineNumber, word.startColumn, position.lineNumber, word.endColumn);
    }

    // With suggestions: (code, offset, trigger character) -> items to show.
    function completionProvider(triggers, suggestions, resolve) {
        return monaco.languages.registerCompletionItemProvider('*', {
            triggerCharacters: triggers || [],
            provideCompletionItems: async (model, position, context) => {
                if (!ed.autoCompleteWhenSignatureHelpIsOpen && document.querySelector('.parameter-hints-widget.visible')) return { suggestions: [] };
                const items = await suggestions(model.getValue(), model.getOffsetAt(position), context.triggerCharacter || noTrigger, position);
                const r = wordRange(model, position);
                return { suggestions: (items || []).map(item => Object.assign({ range: r, insertText: item.label }, item)) };
            },
            resolveCompletionItem: resolve
        });
    }

    // useGetCompletions: the constructor's getCompletions, else RegisterProvideCompletions.
    ed.HookupCompletionProvider = (useGetCompletions, triggers) => {
        const name = useGetCompletions ? 'getCompletions' : 'provideCompletions';
        registerProvider(name, () => completionProvider(triggers, async (code, offset, trigger) =>
            (await request(name, [code, offset, trigger]) || []).map(label => ({ label: label, kind: monaco.languages.CompletionItemKind.Text }))));
    };

    ed.HookupCompletionProviderWithSymbolKind = (triggers, withDocs) =>
        registerProvider('provideCompletionsWithKinds', () => completionProvider(triggers, async (code, offset, trigger) =>
            (await request('provideCompletionsWithKinds', [code, offset, trigger]) || []).map(t => ({ label: t.Item1, kind: kindOf(t.Item2) })),
            withDocs ? async item => {
                const docs = await request('resolveCompletion', [item.label]);
                return Object.assign(item, { detail: docs.Item1, documentation: docs.Item2 });
            } : undefined));

    // The CompletionItem provider of the internal registration.
    ed.HookupCompletionProvider2 = triggers =>
        registerProvider('provideCompletionItems', () => completionProvider(triggers, async (code, offset, trigger, position) =>
            (await request('provideCompletionItems', [code, offset, position.lineNumber, position.column, trigger]) || []).map(ci => ({
                label: ci.label, kind: kindOf(ci.kind), detail: ci.detail, documentation: ci.documentation, sortText: ci.sortText,
                insertText: ci.insertText || ci.label, insertTextRules: ci.kind === 'Snippet' ? 4 : 0, ci: ci
            })),
            async item => {
                const ci = await request('resolveCompletionItem', [model.getValue(), model.getOffsetAt(editor.getPosition()), item.ci]);
                return ci ? Object.assign(item, { detail: ci.detail, documentation: ci.documentation }) : item;
            }));

    // The index of the parameter at offset within the innermost open call, or -1.
    function activeParameter(code, offset) {
        let depth = 0, commas = 0;
        for (let i = offset - 1; i >= 0; i--) {
            const c = code[i];
            if (c === ')' || c === ']' || c === '}') depth++;
            else if (c === '[' || c === '{') depth--;
            else if (c === '(' && depth-- === 0) return commas;
            else if (c === ',' && depth === 0) commas++;
        }
        return -1;
    }

    ed.HookupSignatureHelpProvider = () => registerProvider('provideSignatureHelp', () => monaco.languages.registerSignatureHelpProvider('*', {
        signatureHelpTriggerCharacters: ['(', ','],
        signatureHelpRetriggerCharacters: [','],
        provideSignatureHelp: async (model, position) => {
            const code = model.getValue(), offset = model.getOffsetAt(position);
            const help = await request('provideSignatureHelp', [code, offset]);
            if (!help || !help.Item3 || help.Item3.length === 0) return null;
            return {
                value: {
                    signatures: help.Item3.map(s => ({
                        label: s.Item3, documentation: s.Item2,
                        parameters: s.Item4.map(p => ({ label: p.Item2, documentation: p.Item1 }))
                    })),
                    activeSignature: 0,
                    activeParameter: Math.max(0, activeParameter(code, offset))
                },
                dispose: () => { }
            };
        }
    }));

    ed.HookupHoverInfoProvider = () => registerProvider('provideHoverInfo', () => monaco.languages.registerHoverProvider('*', {
        provideHover: async (model, position) => {
            const lines = await request('provideHoverInfo', [model.getValue(), model.getOffsetAt(position)]);
            return lines && lines.length ? { range: wordRange(model, position), contents: lines.map(l => ({ value: l })) } : null;
        }
    }));

    /******** External completion and signature-help windows ********/

    ed.SetUseProvideCompletionsExternalHandler = useExternalHandler => ed.useExternalHandler = useExternalHandler;
    ed.IsUseProvideCompletionsExternalHandler = () => !!ed.useExternalHandler;
    ed.Set_AC_WindowVisibility = visible => ed.acWindowVisible = visible;
    ed.Set_SH_WindowVisibility = visible => ed.shWindowVisible = visible;

    ed.InsertSnippet = snippet => {
        editor.getContribution('snippetController2').insert(snippet);
        return true;
    };

    // Text may hold any character: it is sent as "b64:" + base64 of its UTF-8 bytes.
    const encode = text => 'b64:' + btoa(String.fromCharCode.apply(null, new TextEncoder().encode(text)));

    const lineTextToCursor = () => {
        const p = editor.getPosition();
        return model.getLineContent(p.lineNumber).substr(0, p.column - 1);
    };

    function cursorCoordinates() {
        const c = editor.getScrolledVisiblePosition(editor.getPosition()) || { top: 0, left: 0, height: 0 };
        return { ed_top: c.top, ed_bottom: c.top + c.height, ed_left: c.left, ed_right: c.left };
    }

    function keyboardEvent(e) {
        return {
            browserEvent: { key: e.browserEvent.key }, keyCode: e.keyCode,
            altKey: e.altKey, shiftKey: e.shiftKey, ctrlKey: e.ctrlKey, metaKey: e.metaKey, cursorCoordinates: cursorCoordinates()
        };
    }

    const contentChanges = e => e.changes.map(c => ({
        startLine: c.range.startLineNumber, startCharacter: c.range.startColumn, endLine: c.range.endLineNumber,
        endCharacter: c.range.endColumn, rangeLength: c.rangeLength, text: c.text
    }));

    function cursorPositionWithExtraInfo(keyEvent, contentChanged, lastLineText, positionChanged) {
        postIfSubscribed('CursorPositionWithExtraInfoChanged', {
            cursorPositionChangedEvent: positionChanged ? { position: editor.getPosition() } : null,
            keyboardEvent: keyEvent, contentChanged: contentChanged,
            lineTextToCursor: encode(lineTextToCursor()), lastLineTextToCursor: encode(lastLineText), cursorCoordinates: cursorCoordinates()
        });
    }

    function onKeyDown(e) {
        const key = e.browserEvent.key;
        if (editTouchesReadOnlyLine(e)
            || (ed.acWindowVisible && ['Tab', 'ArrowUp', 'ArrowDown', 'Escape'].includes(key))
            || (ed.shWindowVisible && ['ArrowUp', 'ArrowDown', 'Escape'].includes(key))
            || (ed.useExternalHandler && e.ctrlKey && key === ' ')) {
            e.preventDefault();
            e.stopPropagation();
        }
        const keyEvent = keyboardEvent(e);
        postIfSubscribed('KeyDown', keyEvent);
        const version = model.getAlternativeVersionId(), position = editor.getPosition(), lastLineText = lineTextToCursor();
        ed.pendingKey = keyEvent;
        // After the key has done its work: did it change the content or move the cursor?
        setTimeout(() => {
            ed.pendingKey = null;
            const contentChanged = model.getAlternativeVersionId() !== version;
            if (ed.keyChanges && contentChanged) {
                postIfSubscribed('ContentChangedWithKeyInput', {
                    changes: ed.keyChanges, keyboardEvent: keyEvent, lineTextToCursor: encode(lineTextToCursor()),
                    lastLineTextToCursor: encode(lastLineText), cursorCoordinates: cursorCoordinates()
                });
            }
            ed.keyChanges = null;
            cursorPositionWithExtraInfo(keyEvent, contentChanged, lastLineText, !position.equals(editor.getPosition()));
        }, 0);
    }

    /******** Language server client (JSON-RPC over a WebSocket) ********/

    ed.ConnectToLanguageServer = (port, languageId) => {
        const socket = new WebSocket('ws://localhost:' + port + '/' + languageId);
        const waiting = {};
        let nextId = 1, version = 1;
        const send = message => socket.send(JSON.stringify(Object.assign({ jsonrpc: '2.0' }, message)));
        const notify = (method, params) => send({ method: method, params: params });
        const call = (method, params) => new Promise(resolve => {
            const id = nextId++;
            waiting[id] = resolve;
            send({ id: id, method: method, params: params });
        });
        const documentPosition = (model, position) => ({
            textDocument: { uri: model.uri.toString() }, position: { line: position.lineNumber - 1, character: position.column - 1 }
        });
        const toRange = r => range(r.start.line + 1, r.start.character + 1, r.end.line + 1, r.end.character + 1);
        const severities = { 1: 8, 2: 4, 3: 2, 4: 1 };
        socket.onmessage = e => {
            const message = JSON.parse(e.data);
            if (message.id !== undefined && waiting[message.id]) {
                waiting[message.id](message.result);
                delete waiting[message.id];
            } else if (message.id !== undefined) {
                send({ id: message.id, result: null }); // requests of the server, e.g. workspace/configuration
            } else if (message.method === 'textDocument/publishDiagnostics') {
                const target = monaco.editor.getModels().find(m => m.uri.toString() === message.params.uri);
                if (target) monaco.editor.setModelMarkers(target, 'languageServer', message.params.diagnostics.map(d => Object.assign(
                    { message: d.message, severity: severities[d.severity] || 8 }, (r => ({
                        startLineNumber: r.startLineNumber, startColumn: r.startColumn, endLineNumber: r.endLineNumber, endColumn: r.endColumn
                    }))(toRange(d.range)))));
            }
        };
        socket.onopen = async () => {
            await call('initialize', {
                processId: null, rootUri: null, workspaceFolders: null,
                capabilities: { textDocument: { completion: { completionItem: {} }, hover: { contentFormat: ['markdown', 'plaintext'] }, publishDiagnostics: {} } }
            });
            notify('initialized', {});
            const opened = model;
            notify('textDocument/didOpen', { textDocument: { uri: opened.uri.toString(), languageId: languageId, version: version, text: opened.getValue() } });
            opened.onDidChangeContent(() => notify('textDocument/didChange', {
                textDocument: { uri: opened.uri.toString(), version: ++version }, contentChanges: [{ text: opened.getValue() }]
            }));
            monaco.languages.registerCompletionItemProvider(languageId, {
                triggerCharacters: ['.'],
                provideCompletionItems: async (model, position) => {
                    const result = await call('textDocument/completion', documentPosition(model, position));
                    const r = wordRange(model, position);
                    return {
                        suggestions: ((result && result.items) || result || []).map(i => ({
                            label: i.label, kind: (i.kind || 1) - 1, detail: i.detail, insertText: i.insertText || i.label, range: r
                        }))
                    };
                }
            });
            monaco.languages.registerHoverProvider(languageId, {
                provideHover: async (model, position) => {
                    const result = await call('textDocument/hover', documentPosition(model, position));
                    if (!result || !result.contents) return null;
                    const contents = [].concat(result.contents).map(c => ({ value: typeof c === 'string' ? c : c.value }));
                    return { contents: contents, range: result.range ? toRange(result.range) : undefined };
                }
            });
        };
    };

    require(['vs/editor/editor.main'], function () {
        define('monaco-editor/esm/vs/editor/editor.api', [], () => monaco);
        model = monaco.editor.createModel('', 'plaintext');
        editor = monaco.editor.create(document.getElementById('container'), {
            model: model, minimap: { enabled: false },
            scrollbar: { vertical: 'hidden', horizontal: 'hidden', verticalScrollbarSize: 10, horizontalScrollbarSize: 10 }
        });
        ed.editor = editor;
        ed.theme = 'vs';
        editor.onKeyDown(onKeyDown);
        editor.onDidChangeModelContent(e => {
            postIfSubscribed('ContentChanged', contentChanges(e));
            postIfSubscribed('ModelContentChanged', { changes: contentChanges(e), cursorCoordinates: cursorCoordinates() });
            if (ed.pendingKey) ed.keyChanges = (ed.keyChanges || []).concat(contentChanges(e));
        });
        editor.onDidChangeCursorPosition(e => {
            if (!ed.pendingKey) cursorPositionWithExtraInfo(null, false, '', true);
        });
        editor.onContextMenu(e => {
            const s = editor.getSelection();
            postIfSubscribed('ContextMenu', {
                startLine: s.startLineNumber, startCharacter: s.startColumn, endLine: s.endLineNumber, endCharacter: s.endColumn,
                cursorX: e.event.posx, cursorY: e.event.posy
            });
        });
        editor.onMouseDown(e => {
            const t = e.target;
            if (ed.breakpointSupportEnabled && t.type === monaco.editor.MouseTargetType.GUTTER_GLYPH_MARGIN) {
                ed.ToggleBreakpoint(t.position.lineNumber);
            } else if (t.element && t.element.classList.contains('ed-msg') && t.position) {
                const ids = [].concat(ed.lineDecorations.error[t.position.lineNumber] || [], ed.lineDecorations.break[t.position.lineNumber] || []);
                const id = ids.find(id => ed.lineMessages[id]);
                postIfSubscribed('ErrMsgClicked', { lineNumber: t.position.lineNumber, message: ed.lineMessages[id] || '' });
            }
        });
        post('ready');
    });

    return ed;
})();
