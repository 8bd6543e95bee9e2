/*
 * Data records that completion and signature-help calls carry as JSON. Their lowercase property
 * names are written unchanged as the JSON field names.
 */
using System.Collections.Generic;

namespace Ed.Common {
    public class CompletionItem {
        public int id { get; set; }
        public string label { get; set; }
        public string kind { get; set; }
        public string detail { get; set; }
        public string documentation { get; set; }
        public string sortText { get; set; }
        public string insertText { get; set; }
    }

    public class SignatureHelpItem {
        public string label { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Starts as an empty list, so an item read from JSON that has no parameters field keeps an
        /// empty list instead of null.
        /// </summary>
        public List<SignatureHelpParameterItem> parameters { get; set; } = new List<SignatureHelpParameterItem>();
    }

    public class SignatureHelpParameterItem {
        public string label { get; set; }
        public string documentation { get; set; }
    }
}
