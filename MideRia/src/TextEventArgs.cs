/*
 * Carries text with a selection range, plus a success flag and an error message, to event
 * handlers.
 */
using System;

namespace MideRia
{
    public class TextEventArgs : EventArgs
    {
        public string Text;

        public int SelectionStart;

        public int SelectionLength;

        public bool Success;

        public string ErrorMessage;
    }
}
