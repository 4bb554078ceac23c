/*
 * Reads descriptive metadata and the version of the process's entry assembly and offers each as a
 * static string property. The assembly is looked up once, when the type initializes, and every
 * property then reads from it again on each access. The attribute properties return the first
 * matching attribute's value, or String.Empty when the assembly has no such attribute. Version
 * instead comes from the assembly name, so it always has a value.
 */
using System;
using System.Reflection;


namespace TLOEditor.Diagnostics
{
   /// <summary>
   /// Static class to support assembly version control.
   /// </summary>
   public static class AssemblyInformation
   {
      #region Variables

      /// <summary>
      /// Looked up once, when the type initializes; if GetEntryAssembly yields null, as it can when
      /// the process was not started from a managed executable, every property below throws on
      /// access.
      /// </summary>
      private static Assembly _asm = Assembly.GetEntryAssembly();

      #endregion

      #region Properties

      public static string Title
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
            // Only the first attribute found is used; a missing attribute gives String.Empty
            // rather than null, so callers can display the value without a null check.
            return attributes.Length > 0 ? ((AssemblyTitleAttribute)attributes[0]).Title : String.Empty;
         }
      }

      public static string Description
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true);
            return attributes.Length > 0 ? ((AssemblyDescriptionAttribute)attributes[0]).Description : String.Empty;
         }
      }

      public static string Configuration
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), true);
            return attributes.Length > 0 ? ((AssemblyConfigurationAttribute)attributes[0]).Configuration : String.Empty;
         }
      }

      public static string Company
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            return attributes.Length > 0 ? ((AssemblyCompanyAttribute)attributes[0]).Company : String.Empty;
         }
      }

      public static string Product
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            return attributes.Length > 0 ? ((AssemblyProductAttribute)attributes[0]).Product : String.Empty;
         }
      }

      public static string Copyright
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
            return attributes.Length > 0 ? ((AssemblyCopyrightAttribute)attributes[0]).Copyright : String.Empty;
         }
      }

      public static string Trademark
      {
         get 
         { 
            object[] attributes = _asm.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), true);
            return attributes.Length > 0 ? ((AssemblyTrademarkAttribute)attributes[0]).Trademark : String.Empty;
         }
      }

      public static string Version
      {
         get { return _asm.GetName().Version.ToString(); }
      }

      #endregion
   
   }
}
