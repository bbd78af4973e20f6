/*
 * Holds the text of an overlay message plus callbacks to close it or change its text.
 */
using System;


namespace Cyroto.MvxPlugins.UI.Core
{
    public class OverlayMessage
    {
        public string Message { get; set; }

        public Action Close { get; set; }

        public Action<string> UpdateMessage { get; set; }

        public OverlayMessage()
        {
            // Only UpdateMessage gets a no-op default; Close stays null until assigned.
            UpdateMessage = message => { };
        }
    }
}
