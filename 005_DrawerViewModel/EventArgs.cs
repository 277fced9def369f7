/*
 * Event argument types that each carry values fixed in the constructor and readable only
 * afterwards: a text, a text with a duration, or a help popup.
 */
using System;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// A text and a duration in milliseconds.
    /// </summary>
    public class StringIntEventArgs : EventArgs
    {
        public StringIntEventArgs(string text, int milliseconds)
        {
            String = text;
            Int = milliseconds;
        }

        public string String { get; }

        public int Int { get; }
    }

    public class StringEventArg : EventArgs
    {
        public StringEventArg(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    /// <summary>
    /// Carries a HelpPopup, the only payload here that is not text.
    /// </summary>
    public class HelpPopupEventArgs : EventArgs
    {
        public HelpPopupEventArgs(HelpPopup value)
        {
            Value = value;
        }

        public HelpPopup Value { get; }
    }
}
