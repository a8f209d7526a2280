/*
 * Base for these dialogs; it attaches an empty Initialized handler and removes it again once the
 * window has closed.
 */
using System;

namespace ICloudRecovery.Module.Dialogs
{
    public class BaseWindow : TS.UI.Controls.ModernWindow
    {
        public BaseWindow()
        {
            this.Initialized += BaseWindow_Initialized;
            this.Closed += BaseWindow_Closed;
        }

        private void BaseWindow_Closed(object sender, EventArgs e)
        {
            this.Initialized -= BaseWindow_Initialized;
        }

        private void BaseWindow_Initialized(object sender, EventArgs e)
        {
        }
    }
}
