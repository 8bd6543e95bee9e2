// Records of the events that the page posts as JSON; the field names are those of the page's JSON.
namespace Ed.Core.Json2DotnetTypes {
    /// <summary>
    /// Like the other records here, this uses public fields rather than properties. JsInterop's
    /// IncludeFields option is what lets the deserializer fill them.
    /// </summary>
    public class ContentChangedEvent {
        public int startLine;
        public int startCharacter;
        public int endLine;
        public int endCharacter;
        public int rangeLength;
        public string text;
    }

    // Coordinates of the cursor within the editor (ed_*) and on the screen (screen_*).
    public class CursorCoordinates {
        public float ed_top;
        public float ed_bottom;
        public float ed_left;
        public float ed_right;
        public float screen_top;
        public float screen_bottom;
        public float screen_left;
        public float screen_right;
    }

    /// <summary>
    /// Not the same type as Ed.Core.Position: this one holds the page's lineNumber and column
    /// fields.
    /// </summary>
    public class Position {
        public int lineNumber;
        public int column;
    }

    public class CursorPositionChangedEvent {
        public Position position;
    }

    public class BrowserEvent {
        /// <summary>
        /// The key's name as text. For example, Functions.DidBackspaceOverTriggerChar compares it
        /// with "Backspace".
        /// </summary>
        public string key;
    }

    public class KeyboardEvent {
        public BrowserEvent browserEvent;
        /// <summary>
        /// An int and not KeyCode, so it is compared with cast enum values such as
        /// (int)KeyCode.Enter.
        /// </summary>
        public int keyCode;
        public bool altKey;
        public bool shiftKey;
        public bool ctrlKey;
        public bool metaKey;
        public CursorCoordinates cursorCoordinates;
    }

    public class ModelContentChangedEvent {
        public ContentChangedEvent[] changes;
        public CursorCoordinates cursorCoordinates;
    }

    public class CursorPositionWithExtraInfoChangedEvent {
        public CursorPositionChangedEvent cursorPositionChangedEvent;
        public KeyboardEvent keyboardEvent;
        // Whether the key of keyboardEvent changed the content.
        public bool contentChanged;
        public string lineTextToCursor;
        /// <summary>
        /// The line's text before the cursor, before and after the key. DidBackspaceOverTriggerChar
        /// expects the earlier text to be exactly one character longer.
        /// </summary>
        public string lastLineTextToCursor;
        public CursorCoordinates cursorCoordinates;

        public bool IsKeyboardEvent => keyboardEvent != null;
        public bool IsCursorPositionChangedEvent => cursorPositionChangedEvent != null;
        /// <summary>
        /// True whenever a keyboard event is present and contentChanged is set, whether or not the
        /// cursor moved.
        /// </summary>
        public bool IsContentChangedBecauseOfKeyboardEvent => IsKeyboardEvent && contentChanged;
        /// <summary>
        /// True only when a keyboard event is present and neither the cursor nor the content
        /// changed.
        /// </summary>
        public bool IsKeyboardEventWithNoCursorPositionAndContentChanges =>
            IsKeyboardEvent && !IsCursorPositionChangedEvent && !contentChanged;
    }

    public class ContentChangedWithKeyInputEvent {
        public ContentChangedEvent[] changes;
        public KeyboardEvent keyboardEvent;
        public string lineTextToCursor;
        public string lastLineTextToCursor;
        public CursorCoordinates cursorCoordinates;
    }

    public class ErrMsgClickedEvent {
        public int lineNumber;
        public string message;
    }

    public class ContextMenuEvent {
        public int startLine;
        public int startCharacter;
        public int endLine;
        public int endCharacter;
        public int cursorX;
        public int cursorY;
    }

    public class Breakpoint {
        public int line;
        public bool active;

        /// <summary>
        /// The same two values as a tuple with named elements.
        /// </summary>
        public (int LineNumber, bool Active) AsNamedTuple => (line, active);
    }

    // Monaco's key codes, as far as the editor uses them.
    public enum KeyCode {
        /// <summary>
        /// These are the numeric values the page sends in keyCode. Any other code has no name here.
        /// </summary>
        Unknown = 0,
        Enter = 3,
        Space = 10,
        Period = 89,
        BracketLeft = 92
    }
}
