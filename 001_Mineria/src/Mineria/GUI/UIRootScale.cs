/*
 * Sets the NGUI root's fixed height for the device class and returns the virtual screen width that
 * height gives. If that width is below the minimum, the height is raised until the width fits.
 */
using UnityEngine;
using Mineria.Utils;

namespace Mineria.GUI
{
    public class UIRootScale
    {
        public static int UpdateUIRoot(UIRoot ui, int targetWidth, int targetHeight, int width)
        {
            ui.scalingStyle = UIRoot.Scaling.FixedSizeOnMobiles;

            var deviceClass = StorageHelper.GetDeviceClass();
            if(deviceClass == StorageHelper.DeviceClass.IPad)
            {
                // iPads take targetWidth as their height; other device classes keep the root's
                // current height.
                ui.maximumHeight = ui.minimumHeight = ui.manualHeight = targetWidth;
            }
            else if(deviceClass == StorageHelper.DeviceClass.IPhone)
            {
                ui.maximumHeight = ui.minimumHeight = ui.manualHeight = targetHeight;
            }

            // Integer math. With height 640 on a 1136x640 screen this gives 1136; a minimum width
            // of 1200 raises the height to 1200*640/1136 = 676 and returns 1200.
            int scaledWidth = ui.manualHeight * Screen.width / Screen.height;
            if (scaledWidth < width)
            {
                ui.maximumHeight = ui.minimumHeight = ui.manualHeight = width * Screen.height / Screen.width;
                scaledWidth = width;
            }
            return scaledWidth;
        }
    }
}
