/*
 * Wraps a ModelContentChangedEvent in EventArgs so editor content changes can reach ordinary .NET
 * event handlers.
 */
namespace Ed.Eto
{
    using System;
    using global::Ed.Core.Json2DotnetTypes;
    internal class ModelContentChangedEventArgs : EventArgs
    {
        public ModelContentChangedEvent ModelContentChangedEvent { get; set; }

        public ModelContentChangedEventArgs(ModelContentChangedEvent modelContentChangedEvent)
        {
            this.ModelContentChangedEvent = modelContentChangedEvent;
        }
    }
}
