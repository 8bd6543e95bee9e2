/*
 * Read-only position and range values that TextEditor.RevealRangeAsync sends to the page and that
 * TextDocument's find results carry back.
 */
namespace Ed.Core {
    public class Position {
        public int Line { get; }
        public int Character { get; }

        public Position(int line, int character) {
            Line = line;
            Character = character;
        }
    }

    public class Range {
        public Position Start { get; }
        public Position End { get; }

        public Range(Position start, Position end) {
            Start = start;
            End = end;
        }
    }
}
