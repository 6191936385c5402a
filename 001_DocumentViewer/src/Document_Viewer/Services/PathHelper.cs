using System.IO;
using System.Reflection;

namespace Document_Viewer.Services
{
    public static class PathHelper
    {
        public static string GetLogFilePath(string fileName)
        {
            try
            {
                // Get the current assembly's location (where the DLL is running from)
                string exePath = Assembly.GetExecutingAssembly().Location;
                // The Logs folder is created beside this assembly, so that directory must be
                // writable.
                string exeDir = Path.GetDirectoryName(exePath);

                // Define the 'Logs' folder next to the EXE
                string logFolder = Path.Combine(exeDir, "Logs");

                // Ensure the folder exists
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                // Combine folder path with the specific file name
                return Path.Combine(logFolder, fileName);
            }
            catch
            {
                // Any failure, such as no permission to create the folder, yields null instead of
                // an exception; callers must check.
                return null;
            }
        }
    }
}
