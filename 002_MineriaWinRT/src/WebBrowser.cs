using System;

namespace Mineria.WinRT
{
    /// <summary>
    /// Margins only store values; nothing is shown, loaded or released.
    /// </summary>
    public class WebBrowser : IDisposable
    {
        public void Show(bool fShow)
        {
        }

        public double MarginTopPercent
        {
            get;
            set;
        }

        public double MarginLeftPercent
        {
            get;
            set;
        }

        public double MarginRightPercent
        {
            get;
            set;
        }

        public double MarginBottomPercent
        {
            get;
            set;
        }

        public void Dispose()
        {
        }

        public void OpenUrl(string url)
        {
        }
    }
}
