using System;

namespace Terminal_SDI12
{
    /// <summary>
    /// Carries the text of one SDI-12 command to be sent.
    /// </summary>
    public class SerialEventArgs : EventArgs
    {
        public SerialEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
