using System;

namespace Mineria.WinRT
{
    public class TextInput
    {
        public void Close()
        {
        }

        /// <summary>
        /// completionHandler is never invoked, so callers waiting on it never resume.
        /// </summary>
        public void Open(string text, Action<string> completionHandler)
        {
        }
    }
}
