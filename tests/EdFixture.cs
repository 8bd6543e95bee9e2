using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ed.Eto.Tests {
    // Runs the Eto application on its own thread with a real Ed in a Form; tests run their calls on
    // that thread.
    public class EdFixture : IDisposable {
        public Ed Ed { get; private set; }
        public Form Form { get; private set; }
        readonly Thread thread;

        public EdFixture() {
            var started = new TaskCompletionSource<bool>();
            thread = new Thread(() => {
                var app = new Application(global::Eto.Platforms.Gtk);
                Ed = new Ed("python", enableBreakpointSupport: true);
                Form = new Form { ClientSize = new global::Eto.Drawing.Size(800, 600), Content = Ed };
                app.Initialized += (s, e) => started.SetResult(true);
                app.Run(Form);
            });
            thread.IsBackground = true;
            thread.Start();
            started.Task.Wait();
            Run(() => Ed.ExecuteScriptAsync("return 1")).Wait();
        }

        // Runs f on the Eto thread.
        public static Task<T> Run<T>(Func<Task<T>> f) => Application.Instance.InvokeAsync(f).Unwrap();

        public static Task Run(Func<Task> f) => Application.Instance.InvokeAsync(f).Unwrap();

        // Evaluates an expression in the page.
        public Task<string> Eval(string expression) => Run(() => Ed.ExecuteScriptAsync($"return {expression};"));

        // Evaluates an expression until it is true (the page works asynchronously); gives the last value.
        public async Task<string> WaitFor(string expression) {
            var value = "";
            for (var i = 0; i < 50 && (value = await Eval(expression)) != "true"; i++) {
                await Task.Delay(100);
            }
            return value;
        }

        // Real input through xdotool, e.g. Xdotool("type", "abc"), Xdotool("key", "ctrl+minus").
        public static async Task Xdotool(params string[] args) {
            var p = System.Diagnostics.Process.Start("xdotool", args);
            await p.WaitForExitAsync();
            await Task.Delay(300);
        }

        // Clicks the page of ed (the fixture's by default) at a point given by a JavaScript
        // expression of {x, y} in page coordinates.
        public async Task ClickAt(string pointExpression, Ed ed = null) {
            ed ??= Ed;
            var point = (await Run(() => ed.ExecuteScriptAsync($"return (p => p.x + ' ' + p.y)({pointExpression});"))).Split(' ');
            var origin = await Run(() => Task.FromResult(ed.PointToScreen(new global::Eto.Drawing.PointF(0, 0))));
            await Xdotool("mousemove", ((int)(origin.X + float.Parse(point[0]))).ToString(), ((int)(origin.Y + float.Parse(point[1]))).ToString(), "click", "1");
        }

        // Clicks into the text at a line and column.
        public Task ClickText(int line, int column, Ed ed = null) => ClickAt(
            $"(c => ({{ x: ed.editor.getDomNode().getBoundingClientRect().left + c.left + 1, y: ed.editor.getDomNode().getBoundingClientRect().top + c.top + c.height / 2 }}))" +
            $"(ed.editor.getScrolledVisiblePosition({{ lineNumber: {line}, column: {column} }}))", ed);

        public void Dispose() => Application.Instance.AsyncInvoke(() => Application.Instance.Quit());
    }

    [CollectionDefinition("Ed")]
    public class EdCollection : ICollectionFixture<EdFixture> { }
}
