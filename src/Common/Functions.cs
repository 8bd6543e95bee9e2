using System;
using System.Linq;

namespace Ed.Common {
    // Text rules of the external completion and signature-help windows. Columns are 1-based.
    public static class Functions {
        // The line's text before the cursor at the given column.
        public static string LineTextToCursor(string lineText, int column) {
            lineText = lineText ?? "";
            return lineText.Substring(0, Math.Max(0, Math.Min(column - 1, lineText.Length)));
        }

        static int filterStart(string lineTextToCursor, char[] charsToFilterOn) {
            var i = lineTextToCursor.Length;
            while (i > 0 && !charsToFilterOn.Contains(lineTextToCursor[i - 1])
                   && (char.IsLetterOrDigit(lineTextToCursor[i - 1]) || lineTextToCursor[i - 1] == '_')) {
                i--;
            }
            return i;
        }

        // The word typed since the last trigger character or word boundary, e.g. "pa" in "os.pa".
        public static string TextToFilterCompletionItems(string lineTextToCursor, char[] charsToFilterOn) {
            lineTextToCursor = lineTextToCursor ?? "";
            return lineTextToCursor.Substring(filterStart(lineTextToCursor, charsToFilterOn));
        }

        // The columns (from, to) of the typed word that a chosen completion item replaces.
        public static (int, int) RangeToReplaceWithCompletionItem(string lineTextToCursor, char[] charsToFilterOn, string key) {
            lineTextToCursor = lineTextToCursor ?? "";
            return (filterStart(lineTextToCursor, charsToFilterOn) + 1, lineTextToCursor.Length + 1);
        }

        // Whether key is the first character typed right after a trigger character.
        public static bool KeyIsFirstInputAfterTriggerChar(string lineTextToCursor, char[] triggers, string key) {
            return key?.Length == 1 && lineTextToCursor?.Length >= 2
                   && lineTextToCursor[^1] == key[0] && triggers.Contains(lineTextToCursor[^2]);
        }

        // Whether a Backspace deleted a trigger character, and which one.
        public static (bool, char) DidBackspaceOverTriggerChar(string lastLineTextToCursor, string lineTextToCursor, char[] triggers, string key) {
            if (key == "Backspace" && lastLineTextToCursor?.Length == (lineTextToCursor?.Length ?? 0) + 1
                && lastLineTextToCursor.StartsWith(lineTextToCursor ?? "", StringComparison.Ordinal)
                && triggers.Contains(lastLineTextToCursor[^1])) {
                return (true, lastLineTextToCursor[^1]);
            }
            return (false, '\0');
        }

        // Whether the cursor (a 0-based index into the line) is inside an open call, the index of
        // its "(" and the index of the active parameter.
        public static (bool, int, int) IsCursorInSignatureWithData(string lineText, int cursorIndex) {
            lineText = lineText ?? "";
            int depth = 0, commas = 0;
            for (var i = Math.Min(cursorIndex, lineText.Length) - 1; i >= 0; i--) {
                var c = lineText[i];
                if (c == ')' || c == ']' || c == '}') {
                    depth++;
                } else if (c == '[' || c == '{') {
                    depth--;
                } else if (c == '(') {
                    if (depth == 0) {
                        return (true, i, commas);
                    }
                    depth--;
                } else if (c == ',' && depth == 0) {
                    commas++;
                }
            }
            return (false, 0, 0);
        }
    }
}
