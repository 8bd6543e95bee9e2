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

    ed.SetTabSize = tabSize => model.updateOptions({ tabSize: tabSize });

    ed.SetInsertSpaces = insertSpaces => model.updateOptions({ insertSpaces: insertSpaces });

    ed.SetActiveColorTheme = theme => monaco.editor.setTheme(theme);

    ed.SetReadOnly = readOnly => editor.updateOptions({ readOnly: readOnly });

    require(['vs/editor/editor.main'], function () {
        define('monaco-editor/esm/vs/editor/editor.api', [], () => monaco);
        model = monaco.editor.createModel('', 'plaintext');
        editor = monaco.editor.create(document.getElementById('container'), { model: model });
        ed.editor = editor;
        post('ready');
    });

    return ed;
})();
