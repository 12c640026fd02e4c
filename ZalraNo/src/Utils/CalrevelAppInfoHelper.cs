using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace ZalraNo.Utils
{
    /// <summary>
    /// The class CalrevelAppInfoHelper provides a general convention for identification of Calrevel software 
    /// applications.
    /// </summary>
    public static class CalrevelAppInfoHelper
    {
        public const string MPQCONTROLLER_EXE = "MeterConfig.exe";
        public const string VIEWER_EXE = "StartCalrevelViewer.exe";
        public const string METDACMONITOR_EXE = "MetDacMonitor.exe";
        public const string METDAC_EXE = "MetDac.exe";
        public const string HF_CONTROLLER_EXE = "HF Controller.exe";
        public const string DB_VIEWER_EXE = "RunDBViewer.exe";
        public const string SC_CONTROLLER_EXE = "SC_Controller.exe";

        public const string MPQCONTROLLER_NAME = "Calrevel PQ Controller";
        public const string VIEWER_NAME = "Calrevel PQ Viewer";
        public const string METDACMONITOR_NAME = "Calrevel MetDac Monitor";
        public const string METDAC_NAME = "Calrevel MetDac Multiple Port";
        public const string HF_CONTROLLER_NAME = "Calrevel HF Controller";
        public const string DB_VIEWER_NAME = "Calrevel Db Viewer";

        public const string MSI_MPQCONTROLLER = "SetupMPQController.msi";
        public const string MSI_VIEWER = "SetupCalrevelPQViewer.msi";
        public const string MSI_METDAC = "SetupMetDacService.msi";
        public const string MSI_METDAC_MONITOR = "SetupMetDacMonitor.msi";
        public const string MSI_DB_VIEWER = "SetupDBViewer.msi";

        /// <summary>
        /// The ProgramData is a folder where programs drop licenses and other data 
        /// which works for 32 and 64 bit OSs and all Vista versions.
        /// http://msdn.microsoft.com/en-us/library/aa364723.aspx
        /// On Windows 2000, Windows XP, and Windows Server 2003, the all users application data 
        /// directory is named Documents and Settings\All Users\Application Data. On Windows Vista 
        /// and Windows Server 2008, the all users application data directory is C:\ProgramData.
        /// VB.NET:
        /// Dim PDPath As String = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
        /// </summary>
        /// <returns></returns>
        public static string GetCommonAppDir(bool caVersion)
        {
            // The caVersion flag picks the folder name. The folder is created if it is missing, so
            // callers always get a path that exists.
            string s = caVersion ? "CA Ixralin" : "Calrevel";
            s = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                s);
            if (!Directory.Exists(s))
            {
                Directory.CreateDirectory(s);
            }
            return s;
        }
      
        public static string GetLicenseFilePath(bool caVersion)
        {
            // The license file sits in the shared folder for all users of the chosen brand.
            return Path.Combine(GetCommonAppDir(caVersion), "gd.txt");
        }

        /// <summary>
        /// in Vista and later the program config files goes in:
        /// C:\Users\[name]\AppData\Local\[AppName].
        /// They should use the ApplicationData folder only for 
        /// configuration data that follows the user, LocalApplicationData for 
        /// machine-specific data and CommonApplicationData for data that 
        /// needs to be used by serveral users.
        /// 
        /// VB
        /// Dim PDPath As String = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAppDir(bool caVersion)
        {
            string s = caVersion ? "CA Ixralin" : "Calrevel";
            s = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                s);
            if (!Directory.Exists(s))
            {
                Directory.CreateDirectory(s);
            }
            return s;
        }

        public static string GetCAIxralinName(string calrevelName)
        {
            return GetCAIxralinName(calrevelName, false);
        }

        /// <summary>
        /// Accepts either a product display name or an installer file name. An unknown name throws
        /// unless defaultToCalrevel is true, in which case the input is returned unchanged.
        /// </summary>
        public static string GetCAIxralinName(string calrevelName, bool defaultToCalrevel)
        {
            switch (calrevelName)
            {
                case MPQCONTROLLER_NAME:
                    return ("E-Qual Premium");

                case VIEWER_NAME:
                    return ("Qual-View");

                case METDACMONITOR_NAME:
                    return ("CADac Monitor");

                case METDAC_NAME:
                    return ("CADac Multiple Port");

                case HF_CONTROLLER_NAME:
                    return ("E-Qual PLC");

                case DB_VIEWER_NAME:
                    return ("Qual-DbView");

                case MSI_MPQCONTROLLER:
                    return ("SetupEQualPremium.msi");

                case MSI_VIEWER:
                    return ("SetupQualView.msi");

                case MSI_METDAC:
                    return ("SetupCADacService.msi");

                case MSI_METDAC_MONITOR:
                    return ("SetupCADacMonitor.msi");

                case MSI_DB_VIEWER:
                    return ("SetupQualDbView.msi");

                default:
                    if (defaultToCalrevel)
                    {
                        return calrevelName;
                    }
                    else throw new Exception("No CA Ixralin name implemented for " + calrevelName);
            }
        }

        public static string GetInstalledPathFromRegistry(string exeName)
        {
            return GetInstalledPathFromRegistry(exeName, false);
        }

        /// <summary>
        /// Maps the exe to a registry value name, then reads HKLM\SOFTWARE\&lt;manufacturer&gt;. If
        /// that fails it tries the Wow6432Node copy, where a 32-bit installer's entries land on a
        /// 64-bit system. Registry errors are swallowed and give null, and only an unknown exe
        /// throws.
        /// </summary>
        public static string GetInstalledPathFromRegistry(string exeName, bool caMode)
        {
            string result = null;
            string value = String.Empty;
            switch (exeName)
            {
                case MPQCONTROLLER_EXE: value = caMode ? "E-Qual Premium path" : "MPQController path"; break;
                case VIEWER_EXE: value = caMode ? "Qual-View path" : "Calrevel PQ Viewer path"; break;
                case METDACMONITOR_EXE: value = caMode ? "CADac Monitor path" : "MetDac Monitor path"; break;
                case METDAC_EXE: value = caMode ? "CADac path" : "MetDac path"; break;
                case HF_CONTROLLER_EXE: value = caMode ? "E-Qual PLC path" : "HF Controller path"; break;
                case DB_VIEWER_EXE: value = caMode ? "QualDbView path" : "DbViewer path"; break;
                case SC_CONTROLLER_EXE: value = caMode ? "Qual-SRTc path" : "SC Controller path"; break;
            }
            if (String.IsNullOrEmpty(value))
            {
                throw new Exception("No implementation for exe :" + exeName);
            }
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    string manufacturer = caMode ? "CA Ixralin" : "Calrevel";
                    RegistryKey sw = Registry.LocalMachine.OpenSubKey("SOFTWARE");
                    try
                    {
                        // A missing key makes OpenSubKey return null, and the resulting exception
                        // is caught so the Wow6432Node path is still tried.
                        result = (string)sw.OpenSubKey(manufacturer).GetValue(value);
                    }
                    catch
                    {
                    }
                    if (result == null)
                    {
                        try
                        {
                            result = (string)sw.OpenSubKey("Wow6432Node").OpenSubKey(manufacturer).GetValue(value);
                        }
                        catch
                        {               
                        }
                    }
                }
                catch
                {
                }
            }
            return result;
        }

    }

}
