/*
 * Holds a context menu request's selected line and character range and its X/Y position in one
 * tuple, exposed as read-only properties.
 */
using System;

namespace Ed.Eto {
  public class ContextMenuEventArgs: EventArgs {
    private (int StartLine, int StartCharacter, int EndLine, int EndCharacter, int X, int Y) data;

    public int StartLine => data.StartLine;
    public int StartCharacter => data.StartCharacter;
    public int EndLine => data.EndLine;
    public int EndCharacter => data.EndCharacter;
    public int X => data.X;
    public int Y => data.Y;

    /// <summary>
    /// The tuple is a value copy, so these values stay fixed after construction.
    /// </summary>
    public ContextMenuEventArgs((int StartLine, int StartCharacter, int EndLine, int EndCharacter, int X, int Y) data) {
      this.data = data;
    }
  }
}
