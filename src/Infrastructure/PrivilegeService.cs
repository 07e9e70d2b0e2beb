/*
 * Reports whether the current process runs as a member of the Windows built-in Administrators
 * role; on any other operating system it returns false.
 */
using System.Security.Principal;

namespace planet_tweaks.Infrastructure;

public static class PrivilegeService
{
    public static bool IsAdministrator
    {
        get
        {
            if (!OperatingSystem.IsWindows()) return false;
            using var identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
