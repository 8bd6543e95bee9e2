using System;
using Ed.Core.Json2DotnetTypes;

namespace Ed.Eto {
  /// <summary>
  /// This EventArgs is meant for internal use, and will not be revealed via the Eto Editor class.
  /// </summary>
  internal class CursorPositionWithExtraInfoChangedEventArgs: EventArgs {
    public CursorPositionWithExtraInfoChangedEvent CursorPositionWithExtraInfoChangedEvent { get; set; }

    public CursorPositionWithExtraInfoChangedEventArgs(CursorPositionWithExtraInfoChangedEvent cursorPositionWithExtraInfoChangedEvent) {
      CursorPositionWithExtraInfoChangedEvent = cursorPositionWithExtraInfoChangedEvent;
    }
  }
}
