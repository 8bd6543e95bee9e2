/*
 * Hosts the editor page in WebKitGTK and forms the two-way bridge between C# and the page.
 * Initialize connects a native handler for messages posted under "__eto__", and each message goes
 * to onMessage as a JSON string. A "ready" message releases every script that is waiting in
 * ExecuteScriptAsync. A message with an id is a request: it is answered by running a registered
 * provider and calling ed.resolve. Any other message is an event and goes to the callback
 * subscribed under its name. The Register methods fill the providers map, and the Subscribe
 * methods fill the callbacks map and update the page's ed.subscriptions flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Ed.Common;
using Eto.GtkSharp.Forms.Controls;

[assembly: Eto.ExportHandler(typeof(Ed.Eto.Ed), typeof(Ed.Eto.Gtk.EdHandler))]

namespace Ed.Eto.Gtk {
    // The Gtk (WebKitGTK) handler of Ed: runs the page's functions once the page is ready and hands
    // the page's messages (window.eto.postMessage) to the subscribed callbacks and providers.
    public class EdHandler : WebViewHandler, Ed.IHandler {
        /// <summary>
        /// Completed by the first "ready" message. TrySetResult makes any later "ready" messages do
        /// nothing. Scripts sent before this point wait here rather than running against a page
        /// that has not loaded.
        /// </summary>
        readonly TaskCompletionSource<bool> ready = new TaskCompletionSource<bool>();
        /// <summary>
        /// One callback per message name. Subscribing again under the same name replaces the
        /// earlier callback.
        /// </summary>
        readonly Dictionary<string, Action<string>> callbacks = new Dictionary<string, Action<string>>();
        /// <summary>
        /// Stored as Delegate so that providers with different signatures can share one map.
        /// provideAsync finds each provider's parameter types by reflection.
        /// </summary>
        readonly Dictionary<string, Delegate> providers = new Dictionary<string, Delegate>();
        Action<string> logger;

        /// <summary>
        /// Receives parse errors and provider errors. While it is unset those errors are dropped
        /// without a trace.
        /// </summary>
        public Action<string> Logger { set => logger = value; }

        // Eto's own WebView.MessageReceived reads the message through WebKitGTK 4.1's JavaScriptCore;
        // this handler takes the messages of window.eto.postMessage through WebKitGTK 4.0 itself.
        protected override void Initialize() {
            base.Initialize();
            var manager = webkit_web_view_get_user_content_manager(Control.Handle);
            // The name registered here must match the detail part of the signal name connected
            // below, "script-message-received::__eto__".
            webkit_user_content_manager_register_script_message_handler(manager, "__eto__");
            // Keeping the delegate in a field keeps it reachable for as long as the handler lives.
            // If only native code held it, the garbage collector could free it while WebKit still
            // calls it.
            messageReceived = (m, result, data) => {
                // jsc_value_to_string returns a newly allocated UTF-8 buffer. It is copied into a
                // managed string first and freed with g_free only afterwards.
                var str = jsc_value_to_string(webkit_javascript_result_get_js_value(result));
                var message = Marshal.PtrToStringUTF8(str);
                g_free(str);
                onMessage(message);
            };
            // No user data and no destroy notify are passed. Flags 0 means the handler runs before
            // the default handler.
            g_signal_connect_data(manager, "script-message-received::__eto__", messageReceived, IntPtr.Zero, IntPtr.Zero, 0);
        }

        // Every script waits for the page's ready message.
        public new async Task<string> ExecuteScriptAsync(string script) {
            // Waits for the page's "ready" message, so scripts issued during start-up run in order
            // once the page exists.
            await ready.Task;
            return await base.ExecuteScriptAsync(script);
        }

        // Runs a call of the page and gives its value as JSON, or None when it has no value.
        public Func<string, Task<Option<string>>> ExecuteScriptFunctionAsync => async script => {
            // Turns the call into a statement that returns its JSON. For example, "ed.GetText()"
            // becomes "return JSON.stringify(ed.GetText());".
            var json = await ExecuteScriptAsync($"return JSON.stringify({script});");
            // A null result, or the text "undefined" or "null", becomes None. A result such as
            // "\"abc\"" becomes Some("\"abc\"").
            return json == null || json == "undefined" || json == "null" ? Option<string>.None : Option<string>.Some(json);
        };

        void onMessage(string message) {
            try {
                // Malformed JSON, a missing "name" field or a non-integer "id" throws here. The
                // error is logged together with the raw message.
                var msg = JsonDocument.Parse(message).RootElement;
                var name = msg.GetProperty("name").GetString();
                // "ready" is checked first, so a "ready" message that carries an id is still
                // treated as ready and not as a request.
                if (name == "ready") {
                    ready.TrySetResult(true);
                } else if (msg.TryGetProperty("id", out var id)) {
                    // The task is discarded because provideAsync catches its own errors and always
                    // answers the page.
                    _ = provideAsync(name, id.GetInt32(), msg.GetProperty("args"));
                } else if (callbacks.TryGetValue(name, out var callback)) {
                    // The callback receives the raw JSON text of "args", or "" when the message
                    // has none. A message whose name has no callback is ignored.
                    callback(msg.TryGetProperty("args", out var args) ? args.GetRawText() : "");
                }
            } catch (Exception ex) {
                logger?.Invoke($"{ex.Message}: {message}");
            }
        }

        // Calls a registered provider with the page's arguments and answers the page with its result.
        async Task provideAsync(string name, int id, JsonElement args) {
            // Starts as "null" so the page's pending request is still resolved when the provider
            // is missing, its arguments do not fit, or it throws.
            string json = "null";
            try {
                // An unregistered name throws KeyNotFoundException, which the catch below handles.
                var provider = providers[name];
                var parameters = provider.Method.GetParameters();
                // Arguments are matched to parameters by position: array element i is deserialized
                // as parameter i's type. A longer array throws on parameters[i], and a shorter
                // array makes DynamicInvoke fail on the parameter count.
                var values = args.EnumerateArray()
                                 .Select((a, i) => a.Deserialize(parameters[i].ParameterType, JsInterop.JsonOptions))
                                 .ToArray();
                // Relies on every registered provider returning a Task<T>.
                var task = (Task) provider.DynamicInvoke(values);
                await task;
                // T differs from provider to provider, so Result is read by reflection and then
                // serialized with the shared options.
                json = JsInterop.ObjToJson(task.GetType().GetProperty("Result").GetValue(task));
            } catch (Exception ex) {
                logger?.Invoke($"{name}: {ex}");
            }
            // Echoes the page's request id so the page can match the answer to its pending call.
            _ = ExecuteScriptAsync($"ed.resolve({id}, {json});");
        }

        /// <summary>
        /// A null callback unsubscribes. Either way the page's ed.subscriptions flag for this name
        /// is set to match.
        /// </summary>
        void subscribe(string name, Action<string> callback) {
            if (callback == null) {
                callbacks.Remove(name);
            } else {
                callbacks[name] = callback;
            }
            _ = ExecuteScriptAsync($"ed.subscriptions['{name}'] = {(callback != null ? "true" : "false")};");
        }

        public bool RegisterEdCommands(Action<string> evaluateEdCommand) {
            // The args of an "EdCommand" message are a JSON string and are decoded to plain text
            // before the call. This writes callbacks directly and does not change
            // ed.subscriptions.
            callbacks["EdCommand"] = command => evaluateEdCommand(JsonSerializer.Deserialize<string>(command));
            return true;
        }

        public void RegisterGetCompletions(Func<string, int, char, Task<List<string>>> getCompletions) =>
            providers["getCompletions"] = getCompletions;

        public void RegisterProvideCompletions(Func<string, int, char, Task<List<string>>> provideCompletions) =>
            providers["provideCompletions"] = provideCompletions;

        /// <summary>
        /// This overload registers under a different message name from the one above, so both
        /// providers can be registered at the same time.
        /// </summary>
        public void RegisterProvideCompletions(Func<string, int, int, int, char, Task<List<CompletionItem>>> provideCompletions) =>
            providers["provideCompletionItems"] = provideCompletions;

        public void RegisterProvideCompletionsWithSymbolKinds(Func<string, int, char, Task<List<(string, string)>>> provideCompletions) =>
            providers["provideCompletionsWithKinds"] = provideCompletions;

        public void RegisterResolveCompletionItem(Func<string, Task<(string, string)>> resolveCompletionItem) =>
            providers["resolveCompletion"] = resolveCompletionItem;

        /// <summary>
        /// Like the overload above, this uses its own message name, so the two resolvers do not
        /// replace each other.
        /// </summary>
        public void RegisterResolveCompletionItem(Func<string, int, CompletionItem, Task<CompletionItem>> resolveCompletionItem) =>
            providers["resolveCompletionItem"] = resolveCompletionItem;

        public void RegisterProvideSignatureHelp(Func<string, int, Task<(int, int, IList<(int, string, string, IList<(string, string)>)>)>> provideSignatureHelp) =>
            providers["provideSignatureHelp"] = provideSignatureHelp;

        public void RegisterProvideHoverInfo(Func<string, int, Task<List<string>>> provideHoverInfo) =>
            providers["provideHoverInfo"] = provideHoverInfo;

        /// <summary>
        /// Each Subscribe/Unsubscribe pair shares one message name.
        /// </summary>
        public void SubscribeToMonacoModelContentChangedEvent(Action<string> callback) => subscribe("ContentChanged", callback);
        public void UnsubscribeToMonacoModelContentChangedEvent() => subscribe("ContentChanged", null);
        public void SubscribeToMonacoModelContentChangedEvent2(Action<string> callback) => subscribe("ModelContentChanged", callback);
        public void UnsubscribeToMonacoModelContentChangedEvent2() => subscribe("ModelContentChanged", null);
        public void SubscribeToCursorPositionWithExtraInfoChangedEvent(Action<string> callback) => subscribe("CursorPositionWithExtraInfoChanged", callback);
        public void UnsubscribeToCursorPositionWithExtraInfoChangedEvent() => subscribe("CursorPositionWithExtraInfoChanged", null);
        public void SubscribeToMonacoOnKeyDownEvent(Action<string> callback) => subscribe("KeyDown", callback);
        public void UnsubscribeToMonacoOnKeyDownEvent() => subscribe("KeyDown", null);
        public void SubscribeToContentChangedWithKeyInputEvent(Action<string> callback) => subscribe("ContentChangedWithKeyInput", callback);
        public void UnsubscribeToContentChangedWithKeyInputEvent() => subscribe("ContentChangedWithKeyInput", null);
        public void SubscribeToErrMsgClickedEvent(Action<string> callback) => subscribe("ErrMsgClicked", callback);
        public void SubscribeToMonacoContextMenuEvent(Action<string> callback) => subscribe("ContextMenu", callback);
        public void UnsubscribeToMonacoContextMenuEvent() => subscribe("ContextMenu", null);
        public void SubscribeToMonacoModelBreakpointsChangedEvent(Action<string> callback) => subscribe("BreakpointsChanged", callback);

        /// <summary>
        /// All the WebKit imports load this WebKitGTK 4.0 library name, so that library must be
        /// installed at run time.
        /// </summary>
        const string webkit = "libwebkit2gtk-4.0.so.37";
        [DllImport(webkit)] static extern IntPtr webkit_web_view_get_user_content_manager(IntPtr webView);
        [DllImport(webkit)] static extern bool webkit_user_content_manager_register_script_message_handler(IntPtr manager, string name);
        [DllImport(webkit)] static extern IntPtr webkit_javascript_result_get_js_value(IntPtr result);
        [DllImport("libjavascriptcoregtk-4.0.so.18")] static extern IntPtr jsc_value_to_string(IntPtr value);
        [DllImport("libgobject-2.0.so.0")]
        static extern ulong g_signal_connect_data(IntPtr instance, string signal, MessageReceivedHandler handler, IntPtr data, IntPtr destroy, int flags);
        [DllImport("libglib-2.0.so.0")] static extern void g_free(IntPtr mem);
        /// <summary>
        /// Matches the signal's arguments: the content manager, the JavaScript result and the user
        /// data.
        /// </summary>
        delegate void MessageReceivedHandler(IntPtr manager, IntPtr result, IntPtr data);
        MessageReceivedHandler messageReceived;
        [DllImport(webkit)] static extern IntPtr webkit_web_view_get_settings(IntPtr webView);
        [DllImport(webkit)] static extern void webkit_settings_set_enable_developer_extras(IntPtr settings, bool enabled);
        [DllImport(webkit)] static extern IntPtr webkit_web_view_get_inspector(IntPtr webView);
        [DllImport(webkit)] static extern void webkit_web_inspector_show(IntPtr inspector);

        // Opens WebKit's inspector.
        public void ShowDevTools() {
            // Developer extras are enabled before the inspector is shown.
            webkit_settings_set_enable_developer_extras(webkit_web_view_get_settings(Control.Handle), true);
            webkit_web_inspector_show(webkit_web_view_get_inspector(Control.Handle));
        }
    }
}
