namespace Mineria.WinRT
{
    public class DeviceInfo
    {
        /// <summary>
        /// Always false here, so callers never take the remote-desktop path.
        /// </summary>
        public static bool IsRemoteDesktop
        {
            get
            {
                return(false);
            }
        }

        public static bool IsRunningOnWPEmulator
        {
            get
            {
                return(false);
            }
        }

        /// <summary>
        /// Always an empty string here, so callers must not use it as a unique key.
        /// </summary>
        public static string DeviceID
        {
            get
            {
                string ID = string.Empty;
                return(ID);
            }
        }
    }
}
