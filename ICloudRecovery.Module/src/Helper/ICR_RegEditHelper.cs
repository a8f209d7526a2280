/*
 * Reads one registry value as a string, either through a key the caller supplies or through the
 * 32-bit registry view of a hive. When the subkey is missing, when the value is missing, or when a
 * security exception is thrown, both methods give an empty result. They differ in two ways: the
 * first method converts any value type to text and closes the root key passed in, while the second
 * method opens and disposes its own keys.
 */
using Microsoft.Win32;
using System;

namespace ICloudRecovery.Module.Helper
{
    public class ICR_RegEditHelper
    {
        /// <summary>
        /// 测试读取注册表64位应用的文件路径
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public static string GetRegistryValue(RegistryKey root, string path, string paramName)
        {
            string keyValue = string.Empty;
            try
            {
                RegistryKey openSubKey = root.OpenSubKey(path);
                if (openSubKey != null)
                {
                    // A missing value falls back to the empty-string default, and a value of any
                    // other type is converted with ToString.
                    keyValue = openSubKey.GetValue(paramName, string.Empty).ToString();
                    // The caller's root key is closed here, so the caller cannot use it after this
                    // call.
                    root.Close();
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Security.SecurityException)
                {
                    //没有权限
                    keyValue = string.Empty;
                }
            }
            // Every exception, including a permission failure, leaves the initial empty string in
            // place.
            return keyValue;
        }
        /// <summary>
        /// 读取32位应用程序注册表方法信息，防止读取系统高版本默认，手动设置32位注册表
        /// </summary>
        /// <param name="root"></param>
        /// <param name="path"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public static string GetRegistryValue32(RegistryHive root, string path, string paramName)
        {
            string keyValue = string.Empty;
            try
            {
                // Registry32 forces the 32-bit view, so on 64-bit Windows the read goes to the
                // WOW6432Node branch.
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(root, RegistryView.Registry32))
                {
                    using (RegistryKey openSubKey = localKey.OpenSubKey(path))
                    {
                        if (openSubKey != null)
                            keyValue = openSubKey.GetValue(paramName) as string;
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is System.Security.SecurityException)
                {
                    //没有权限
                    keyValue = string.Empty;
                }
            }
            return keyValue;
        }
    }
}
