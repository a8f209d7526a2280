/*
 * Declares a finish-callback signature and the three-value outcome it carries, nested in
 * DataRecoverVM.
 */
using AppService.VVM;
using ICloudRecovery.Service.Core;

namespace ICloudRecovery.Module.ViewModels.RecoverFromDevice
{
	internal partial class DataRecoverVM : ViewModelBase, IProgressor
	{
		public delegate void RecoverFinishEventHandler(object sender, RecoverResult result);

		/// <summary>
		/// Fail is 0, the enum default, so an unassigned RecoverResult reads as Fail.
		/// </summary>
		public enum RecoverResult
		{
			Fail,
			Success,
			Complete
		}
	}
}
