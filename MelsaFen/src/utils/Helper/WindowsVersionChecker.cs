using System;

namespace MelsaFen.utils.Helper
{
    /// <summary>
    /// Checks the OS version reported by the runtime for the running process.
    /// </summary>
    public static class WindowsVersionChecker
    {
        public static Boolean isWindows7Higher()
        {
            OperatingSystem OS = Environment.OSVersion;
            Version VS = OS.Version;

            if (OS.Platform == PlatformID.Win32Windows)
                return false;//Win95/Win98/WinME
            else if (OS.Platform == PlatformID.Win32NT) //OS: Win NT-based OS (Windows XP, win vista, SERVER 2003/8/12 or Win NT4/Win2000)
            {
                // Major 6 also includes Vista and Server 2008 (6.0), so this accepts anything from
                // Vista onward, not only Windows 7.
                if (VS.Major >= 6)//Windows 7 and Server 2008 R2 based on Version 6.1, Win Vista and Server2008 – Version 6.0
                    return true;
                else//winXP/2000/server2003= version <=5.x
                    return false;
            }
            else
                return false;
        }
    }
}
