/*
 * Base of the processors: the constructor takes the system context from the ApplicationContext,
 * and Process hands its input to the subclass's ProcessObject and returns that status, 0 for
 * success and -1 for failure.
 */
using ICloudRecovery.Service.Data;

namespace ICloudRecovery.Service.Process
{
	public abstract class AbstractProcessor : IProcessor
	{
		public static int CODE_SUCCESS = 0;

		public static int CODE_FAILURE = -1;

		protected TS.Foundation.ISystemContext systemService;

		public AbstractProcessor(ApplicationContext application)
		{
			systemService = application.GetSystemContext();
		}

		public int Process(object data)
		{
			return ProcessObject(data);
		}

		protected abstract int ProcessObject(object data);
	}
}
