using System;
using System.Linq;
using System.Threading.Tasks;
using Ed.Common;

namespace Ed.Core {
    // Base of the objects that drive the page: each call runs one ed.<name>(args) function of the
    // page, with the arguments JSON-encoded, and reads its JSON answer.
    public abstract class EdScript {
        protected readonly Func<string, Task<Option<string>>> executeScriptFunctionAsync;

        protected EdScript(Func<string, Task<Option<string>>> executeScriptFunctionAsync) {
            this.executeScriptFunctionAsync = executeScriptFunctionAsync;
        }

        protected Task CallAsync(string name, params object[] args) {
            return CallAsync<object>(name, args);
        }

        protected async Task<T> CallAsync<T>(string name, params object[] args) {
            var result = await executeScriptFunctionAsync(
                $"ed.{name}({string.Join(", ", args.Select(JsInterop.ObjToJson))})");
            return result.IsSome ? JsInterop.JsonToObj<T>(result.Value) : default;
        }
    }
}
