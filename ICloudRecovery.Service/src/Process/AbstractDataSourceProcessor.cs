/*
 * Routes Process input to ProcessDataSource when it is an IDataSource; any other object, including
 * null, is skipped and reported as CODE_SUCCESS.
 */
using ICloudRecovery.Service.Data;

namespace ICloudRecovery.Service.Process
{
	public abstract class AbstractDataSourceProcessor : AbstractProcessor
	{
		protected abstract int ProcessDataSource(IDataSource dataSource);

		public AbstractDataSourceProcessor(ApplicationContext application)
			: base(application)
		{
		}

		protected override int ProcessObject(object data)
		{
			if (data is IDataSource)
			{
				return ProcessDataSource((IDataSource)data);
			}
			return CODE_SUCCESS;
		}
	}
}
