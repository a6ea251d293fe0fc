/*
 * Appends lines stamped with the date and time to a log file for each day, next to the executing
 * assembly. A write that throws is ignored, so callers see no error.
 */
namespace Fenleno.ExtensionKit.VAF.Installer
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class Log
    {
        private static readonly string Directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static void Write(string message)
        {
            try
            {
                File.AppendAllLines(Path.Combine(Directory, $"log-{DateTime.Today:yyyy-MM-dd}.txt"), new string[] { $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}" });
            }
            catch (Exception)
            {
            }
        }
    }
}
