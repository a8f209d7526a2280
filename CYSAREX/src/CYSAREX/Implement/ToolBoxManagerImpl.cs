/*
 * Exported as IToolBoxManager. The constructor takes a native toolbox manager pointer without
 * keeping it, and both accessibility methods return true for every device ID and switch type. The
 * methods share no state, so the isEnable value passed to ChangeAccessibility does not change what
 * a later CheckAccessibility reports. Dispose(true) calls the empty Release and suppresses
 * finalization.
 */
using System;
using TS.Foundation;
using System.Runtime.InteropServices;
using TS.Foundation.UtilityClasses;
using libts.service.ios;
using TS.Framework.Patterns.Events;
using System.ComponentModel.Composition;

namespace CYSAREX.Implement
{
    [Export(typeof (IToolBoxManager))]
    public class ToolBoxManagerImpl : IToolBoxManager,IDisposable
    {
        public unsafe ToolBoxManagerImpl(TSToolboxManager* pDesktopManager)
        {
        }
        private void Release()
        {
        }
        /// <summary>
        /// The return value is marshalled as a one-byte boolean when the method is called across a
        /// native boundary.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool CheckAccessibility(string deviceID,EnumAppleDevSwitchType switchType)
        {
            bool result = true;
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ChangeAccessibility(string deviceID,EnumAppleDevSwitchType switchType,[MarshalAs(UnmanagedType.U1)] bool isEnable)
        {
            var result = true;

            return result;
        }
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if(disposing)
            {
                Release();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
