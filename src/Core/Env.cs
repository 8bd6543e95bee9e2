using System;
using System.IO;

namespace Ed.Core {
    public static class Env {
        // The page that hosts the editor, copied beside the assemblies.
        public static Uri Source => new Uri(Path.Combine(AppContext.BaseDirectory, "web", "index.html"));
    }
}
