/*
 * Starts an Eto application on the Gtk platform and shows an 800×500 form whose content is an Ed
 * editor preloaded with a short Python sample. The form's Edit menu holds one command on the
 * common modifier plus H.
 */
using System;
using Eto.Forms;

namespace Ed.Eto.Example {
    // Opens a window with the editor and a menu command for the find-and-replace form.
    static class Program {
        [STAThread]
        static void Main() {
            var app = new Application(global::Eto.Platforms.Gtk);
            var ed = new Ed("python", "import os\n\ndef greet(name):\n    print(f\"Hello, {name}\")\n\ngreet(os.getcwd())\n");
            var findAndReplace = new Command { MenuText = "Find and replace", Shortcut = Application.Instance.CommonModifier | Keys.H };
            // Each run of the command opens a new, separate find-and-replace form, and every one
            // of them works on this same editor instance.
            findAndReplace.Executed += (s, e) => new FindAndReplaceForm(ed).Show();
            var form = new Form {
                Title = "Ed.Eto example",
                ClientSize = new global::Eto.Drawing.Size(800, 500),
                Content = ed,
                Menu = new MenuBar { Items = { new SubMenuItem { Text = "&Edit", Items = { findAndReplace } } } }
            };
            // Run blocks until the form closes.
            app.Run(form);
        }
    }
}
