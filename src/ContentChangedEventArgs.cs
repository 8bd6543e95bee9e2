/*
 * Carries a content change event as a list of edits, each a start/end line and character range
 * with a line delta and inserted text.
 */
using System;
using System.Collections.Generic;

namespace Ed.Eto {
  public class ContentChangedEventArgs: EventArgs {
    public IList<(int StartLine, int StartCharacter, int EndLine, int EndCharacter, int LineDelta, string InsertText)> Changes { get; private set; }

    public ContentChangedEventArgs(IList<(int StartLine, int StartCharacter, int EndLine, int EndCharacter, int LineDelta, string InsertText)> changes) {
      // The caller's list is stored as is, without a copy or check.
      Changes = changes;
    }
  }
}
