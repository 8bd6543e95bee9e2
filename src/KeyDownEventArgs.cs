/*
 * Carries a KeyboardEvent to key-down handlers through the standard EventArgs pattern.
 */
namespace Ed.Eto
{
    using System;
    using global::Ed.Core.Json2DotnetTypes;
    internal class KeyDownEventArgs : EventArgs
    {
        public KeyboardEvent KeyboardEvent { get; set; }

        public KeyDownEventArgs(KeyboardEvent keyboardEvent)
        {
            KeyboardEvent = keyboardEvent;
        }
    }
}
