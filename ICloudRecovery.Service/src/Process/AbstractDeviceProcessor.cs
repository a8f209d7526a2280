/*
 * Adds a device context to the processor base; SetDevice stores it and returns this, so the call
 * can be chained before Process.
 */
using ICloudRecovery.Service;
using TS.Foundation.Data.Device;

namespace ICloudRecovery.Service.Process
{
	public abstract class AbstractDeviceProcessor : AbstractProcessor
	{
		protected IDeviceContext device;

		public AbstractDeviceProcessor(ApplicationContext application)
			: base(application)
		{
		}

		public AbstractDeviceProcessor SetDevice(IDeviceContext device)
		{
			this.device = device;
			return this;
		}
	}
}
