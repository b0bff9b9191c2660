using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace PetitKiller32
{
    class Program
    {
        static int Main(string[] args)
        {
            string target_process = args[0];
            string asm_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string target = string.Format("{0}\\{1}.exe", asm_path, target_process);

            // The argument must be given without ".exe".
            Process[] rawp = Process.GetProcessesByName(target_process);
            foreach (Process p in rawp)
            {
                // Modules[0] is the main executable, so only copies started from this helper's own
                // folder match. A copy whose modules can't be read (another user, elevated, other
                // bitness) is passed over, so the rest are still checked.
                try
                {
                    if (target == p.Modules[0].FileName)
                    {
                        p.Kill();
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                }
            }
            return 0;
        }
    }
}
