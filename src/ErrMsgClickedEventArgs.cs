/*
 * Event data carrying a line number and a message, set once when constructed.
 */
using System;

namespace Ed.Eto {



	public class ErrMsgClickedEventArgs : EventArgs {
		public (int line, string msg) Info { get; private set; }
		public ErrMsgClickedEventArgs((int line, string msg) info) : base() { Info = info; }
	}


}
