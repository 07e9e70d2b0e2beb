#nullable disable
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace planet_tweaks.Services
{
    /// <summary>
    /// Windows FilterKeys tuning service.
    /// Reads and writes the keyboard response settings in the current user's
    /// registry and applies them through SystemParametersInfo.
    /// </summary>
    public sealed class FilterKeysService
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref FILTERKEYS pvParam, uint fWinIni);

        private const uint SPI_GETFILTERKEYS = 0x0032;
        private const uint SPI_SETFILTERKEYS = 0x0033;
        private const uint SPIF_UPDATEINIFILE = 0x0001;
        private const uint SPIF_SENDCHANGE    = 0x0002;

        private const uint FKF_FILTERKEYSON     = 0x00000001;
        private const uint FKF_AVAILABLE        = 0x00000002;
        private const uint FKF_HOTKEYACTIVE     = 0x00000004;
        private const uint FKF_CONFIRMHOTKEY    = 0x00000008;

        private const string RegKeyPath = @"Control Panel\Accessibility\Keyboard Response";

        [StructLayout(LayoutKind.Sequential)]
        private struct FILTERKEYS
        {
            public uint cbSize;
            public uint dwFlags;
            public uint iWaitMSec;
            public uint iDelayMSec;
            public uint iRepeatMSec;
            public uint iBounceMSec;
        }

        /// <summary>
        /// Checks if Windows FilterKeys is currently active.
        /// Primary: reads the current user's keyboard response registry values.
        /// Fallback: API call.
        /// </summary>
        public static bool IsFilterKeysActive()
        {
            try
            {
                // Primary: current user's keyboard response settings
                using (var regKey = Registry.CurrentUser.OpenSubKey(RegKeyPath, false))
                {
                    if (regKey != null)
                    {
                        string? flagStr = regKey.GetValue("Flags")?.ToString();
                        string? delayStr = regKey.GetValue("AutoRepeatDelay")?.ToString();

                        // 122 or 126 = restored defaults
                        // 0 or 2    = fully disabled
                        if (int.TryParse(flagStr, out int flagVal))
                        {
                            // These exact values are treated as off before any bit test, so 0x7A
                            // (122) is off even though other bits are set.
                            if (flagVal is 122 or 126 or 0 or 2)
                                return false;

                            // Active bit set = enabled
                            if ((flagVal & 1) != 0)
                                return true;

                            // Flags 26/27 with a quick delay (<500ms) also count as active
                            if (flagVal is 26 or 27 && int.TryParse(delayStr, out int dVal) && dVal < 500)
                                return true;

                            return false;
                        }
                    }
                }
            }
            catch { }

            // Fallback: API call
            var filterKeys = new FILTERKEYS
            {
                cbSize = (uint)Marshal.SizeOf<FILTERKEYS>()
            };
            bool success = SystemParametersInfo(SPI_GETFILTERKEYS, filterKeys.cbSize, ref filterKeys, 0);
            return success && (filterKeys.dwFlags & FKF_FILTERKEYSON) != 0;
        }

        /// <summary>
        /// Reads the currently saved delay and repeat values.
        /// </summary>
        public static (int DelayMs, int RepeatMs) GetCurrentSettings()
        {
            // Defaults used when the registry holds no value, zero, a negative or unparsable
            // value; they match SetFilterKeysPro's default arguments.
            int delay = 150;
            int repeat = 25;

            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(RegKeyPath, false))
                {
                    if (regKey != null)
                    {
                        string? delayStr = regKey.GetValue("AutoRepeatDelay")?.ToString();
                        if (int.TryParse(delayStr, out int dVal) && dVal > 0) delay = dVal;

                        string? repeatStr = regKey.GetValue("AutoRepeatRate")?.ToString();
                        if (int.TryParse(repeatStr, out int rVal) && rVal > 0) repeat = rVal;
                    }
                }
            }
            catch { }

            return (delay, repeat);
        }

        /// <summary>
        /// Enables FilterKeys with the given delay and repeat rate, or restores the default keyboard response values.
        /// 
        /// Config when enabled:
        ///   API flags      = 6 (powerToysSafe) or 7 (with FilterKeysOn)
        ///   Registry Flags = 26 (powerToysSafe) or 27
        ///   Delay          = delayMs clamped to 20–1000ms
        ///   Repeat         = repeatMs clamped to 2–500ms
        ///   Bounce         = 0ms → Debounce disabled
        /// </summary>
        public static bool SetFilterKeysPro(bool enable, int delayMs = 150, int repeatMs = 25, bool powerToysSafe = true)
        {
            try
            {
                var fk = new FILTERKEYS
                {
                    cbSize = (uint)Marshal.SizeOf<FILTERKEYS>(),
                    dwFlags = 0,
                    iWaitMSec = 0,          // No wait before full-speed
                    iDelayMSec = 0,         // No hold delay
                    iRepeatMSec = 0,        // Initialized below
                    iBounceMSec = 0         // No bounce/debounce lag
                };

                if (enable)
                {
                    // Flags = 6 = Available + HotkeyActive, 7 adds FilterKeysOn
                    // Delay and rate come from the clamped arguments
                    fk.dwFlags = powerToysSafe ? 6u : 7u;
                    fk.iWaitMSec = 0;
                    // Clamp keeps values in range, e.g. delayMs 5 becomes 20 and 3000 becomes
                    // 1000; the uint cast is safe because both bounds are positive.
                    fk.iDelayMSec = (uint)Math.Clamp(delayMs, 20, 1000);
                    fk.iRepeatMSec = (uint)Math.Clamp(repeatMs, 2, 500);
                    fk.iBounceMSec = 0;

                    // Write to registry directly
                    using (var regKey = Registry.CurrentUser.CreateSubKey(RegKeyPath))
                    {
                        // Values are stored as strings because the readers above parse them from
                        // text.
                        regKey.SetValue("AutoRepeatDelay", fk.iDelayMSec.ToString(), RegistryValueKind.String);
                        regKey.SetValue("AutoRepeatRate", fk.iRepeatMSec.ToString(), RegistryValueKind.String);
                        regKey.SetValue("BounceTime", "0", RegistryValueKind.String);
                        regKey.SetValue("DelayBeforeAcceptance", "0", RegistryValueKind.String);
                        regKey.SetValue("Flags", powerToysSafe ? "26" : "27", RegistryValueKind.String);
                    }

                    // Apply via API (SPIF_UPDATEINIFILE | SPIF_SENDCHANGE)
                    SystemParametersInfo(SPI_SETFILTERKEYS, fk.cbSize, ref fk, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);

                    return true;
                }
                else
                {
                    // Disable: registry Flags = 122
                    // Restore basic defaults
                    fk.dwFlags = 0;
                    fk.iWaitMSec = 0;
                    fk.iDelayMSec = 1000;   // default 1s hold delay
                    fk.iRepeatMSec = 500;   // default 0.5s repeat
                    fk.iBounceMSec = 0;

                    using (var regKey = Registry.CurrentUser.CreateSubKey(RegKeyPath))
                    {
                        regKey.SetValue("AutoRepeatDelay", "1000", RegistryValueKind.String);
                        regKey.SetValue("AutoRepeatRate", "500", RegistryValueKind.String);
                        regKey.SetValue("BounceTime", "0", RegistryValueKind.String);
                        regKey.SetValue("DelayBeforeAcceptance", "1000", RegistryValueKind.String);
                        // 122 is one of the values IsFilterKeysActive treats as off, keeping read
                        // and write in agreement.
                        regKey.SetValue("Flags", "122", RegistryValueKind.String);
                    }

                    // dwFlags 0 clears FilterKeysOn at the API level while the registry keeps the
                    // default timings above.
                    SystemParametersInfo(SPI_SETFILTERKEYS, fk.cbSize, ref fk, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);

                    return true;
                }
            }
            catch
            {
                // Only exceptions, such as a registry access failure, give false; a partial
                // registry write is not rolled back.
                return false;
            }
        }
    }
}
