using System.Security.Principal;

namespace planet_tweaks.Infrastructure;

public static class PrivilegeService
{
    /// <summary>
    /// Off Windows this is always false without touching the Windows identity APIs.
    /// </summary>
    public static bool IsAdministrator => OperatingSystem.IsWindows() && new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
}
