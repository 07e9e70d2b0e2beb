/*
 * Switches the window to a chosen sidebar category. The raw name is kept and shown as the page
 * title, while a normalized form picks the eyebrow label and decides whether the category header
 * and pagination bar appear. Dedicated pages hide both, and any other name is treated as a tweak
 * list page.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace planet_tweaks
{
    public partial class MainWindow : Window
    {
        private void SelectNavigation(string rawCategory)
        {
            // The raw name is stored and displayed, but every comparison below uses the normalized
            // value from NormalizeCategory.
            selectedCategory = rawCategory;
            string category = NormalizeCategory(rawCategory);
            currentPage = 1; // Reset index when switching categories
            PageTitle.Text = rawCategory;
            // Unlisted categories fall through to the library label, so a normalized "Network"
            // gives "TWEAK LIBRARY / NETWORK".
            PageEyebrow.Text = category == "Dashboard" ? "SYSTEM OVERVIEW" : category == "Deleted Tabs" ? "SIDEBAR VAULT" : category == "Customize Tabs" ? "WORKSPACE LAYOUT" : "TWEAK LIBRARY / " + category.ToUpperInvariant();
            // Runs on every switch, so the anti-ghosting tester is torn down whichever page is
            // being left.
            CleanupAntiGhostingTester();
            
            // Reset sub-tab state
            if (category == "Random") _activeRandomSubTab = "hub";

            // Show category header only on normal tweak pages
            if (CategoryHeaderGrid != null)
            {
                // Matching is exact on the normalized name, so a page missing from this list still
                // shows the header.
                bool isSpecialPage = category switch
                {
                    "Dashboard" or "Pro Packs" or "Planet AI Assistant" or "Game Booster" or "Deleted Tabs"
                        or "Planet Profiles" or "Latency Lab" or "App Optimizer" or "Windows Tools" or "DNS Optimizer"
                        or "Spec Switcher" or "Custom Crosshair" or "Keyboard Manager" or "Applied Tweaks"
                        or "System Restore" or "Customize Tabs" or "Input & Crosshair" or "MSI & USB Latency"
                        or "Macros" or "Random" or "Logs" or "Settings" => true,
                    _ => false
                };
                CategoryHeaderGrid.Visibility = isSpecialPage ? Visibility.Collapsed : Visibility.Visible;
            }

            // Show pagination only on normal tweak pages
            if (PaginationGrid != null)
            {
                // Lists the same 22 names as the header check, so the header and pagination are
                // hidden or shown together; a new special page must be added to both lists.
                bool isSpecialPage = category switch
                {
                    "Dashboard" or "Pro Packs" or "Game Booster" or "Deleted Tabs" or "Planet AI Assistant"
                        or "MSI & USB Latency" or "Input & Crosshair" or "Macros" or "Random" or "Logs"
                        or "Settings" or "Planet Profiles" or "Latency Lab" or "App Optimizer" or "Windows Tools"
                        or "DNS Optimizer" or "Spec Switcher" or "Custom Crosshair" or "Keyboard Manager"
                        or "Applied Tweaks" or "System Restore" or "Customize Tabs" => true,
                    _ => false
                };
                PaginationGrid.Visibility = isSpecialPage ? Visibility.Collapsed : Visibility.Visible;
            }
        }

    }
}
