using System;
using System.IO;
using System.Reflection;

namespace TLOEditor.Components.Helper
{
    internal static class MyAssemblyInfo
    {
        public static string ProductName()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            Type attributeType = typeof(AssemblyProductAttribute);
            AssemblyProductAttribute productAttribute = assembly.GetCustomAttributes(attributeType, false)[0] as AssemblyProductAttribute;
            if(productAttribute != null)
            {
                return productAttribute.Product;
            }

            throw new InvalidOperationException("productAttribute");
        }

        public static string ApplicationDataPath()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            AssemblyName assemblyName = assembly.GetName();
            Type attributeType = typeof(AssemblyCompanyAttribute);
            AssemblyCompanyAttribute companyAttribute = assembly.GetCustomAttributes(attributeType, false)[0] as AssemblyCompanyAttribute;
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + companyAttribute.Company
                + "\\" + assemblyName.Name + "\\" + assemblyName.Version.ToString();
        }

        public static string ProductDataPath()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            AssemblyName assemblyName = assembly.GetName();
            Type attributeType = typeof(AssemblyCompanyAttribute);
            AssemblyCompanyAttribute companyAttribute = assembly.GetCustomAttributes(attributeType, false)[0] as AssemblyCompanyAttribute;
            attributeType = typeof(AssemblyProductAttribute);
            AssemblyProductAttribute productAttribute = assembly.GetCustomAttributes(attributeType, false)[0] as AssemblyProductAttribute;
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + companyAttribute.Company
                + "\\" + productAttribute.Product + "\\" + assemblyName.Version.ToString();
        }

        public static string ExecutionPath()
        {
            return Path.GetDirectoryName(System.Windows.Application.ResourceAssembly.Location);
        }

        public static string Version()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("V{0}.{1:d2}.{2:d3}", version.Major, version.Minor, version.Build);
        }
    }
}
