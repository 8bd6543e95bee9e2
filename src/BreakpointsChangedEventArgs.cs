/*
 * Carries a breakpoint change: the given line/active pairs, plus a separate list of just their
 * line numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ed.Eto {
  public class BreakpointsChangedEventArgs: EventArgs {
    public IList<int> BreakpointLineNumbers { get; private set; }
    public IList<(int LineNumber, bool Active)> Breakpoints { get; private set; }
    
    public BreakpointsChangedEventArgs(IList<(int LineNumber, bool Active)> breakpoints) {
      // ToList copies the numbers once, so later edits to the passed list reach Breakpoints but
      // not this list.
      BreakpointLineNumbers = breakpoints.Select(bp => bp.LineNumber).ToList();
      Breakpoints = breakpoints;
    }
  }
}
