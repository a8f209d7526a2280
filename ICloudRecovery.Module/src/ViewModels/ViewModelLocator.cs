/*
 * Provides one lazily created, shared ViewModelLocator through GetInstance; the private
 * constructor blocks other instances, and the class holds no other state.
 */
namespace ICloudRecovery.Module.ViewModels
{
    /// <summary>
    /// 单例模式(Singleton)的具体应用
    /// </summary>
    public class ViewModelLocator
    {
        private static ViewModelLocator Instance;
        private static readonly object _lock = new object();  //局部锁 确保一个实例，保证安全性

        public static ViewModelLocator GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    // Checked again inside the lock, so two threads that race past the first check
                    // create only one instance.
                    if (Instance == null)
                    {
                        //实例化
                        Instance = new ViewModelLocator();
                    }
                }
            }

            return Instance;
        }

        private ViewModelLocator()
        {

        }
    }
}
