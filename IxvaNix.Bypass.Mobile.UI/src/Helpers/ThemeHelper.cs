/*
 * Switches the app's colours and images between themes by copying theme-prefixed resource entries
 * into the unprefixed keys that views look up. Each template in _dynamicResources yields both
 * keys: removing "_theme_" gives the target key, and replacing it with the theme name gives the
 * source entry. SetTheme copies only when every source entry exists. SetNoConnectionTheme
 * separately picks the driving-mode image from current connectivity.
 */
using IxvaNix.Bypass.Mobile.Core.Models;
using Xamarin.Forms;
using Serilog;
using System;
using Plugin.Connectivity;

namespace IxvaNix.Bypass.Mobile.UI.Helpers
{
    public static class ThemeHelper
    {
        /// <summary>
        /// Adding a name here requires a matching entry for every theme in use, otherwise
        /// CheckResources rejects that theme entirely.
        /// </summary>
        private static string[] _dynamicResources =
        {
            "_theme_DrivingModeBackgroundColor",
            "_theme_DrivingModePrimaryTextColor",
            "_theme_DrivingModeFooterColor",
            "_theme_AlertModeBackgroundColor" ,
            "_theme_AlertModePrimaryTextColor" ,
            "_theme_AlertModeFooterColor" ,
            "_theme_DecisionScreenBackground",
            "_theme_DrivingModeFooterColor",
            "_theme_DecisionScreenPrimaryTextColor" ,
            "_theme_DecisionScreenSecondaryTextColor" ,
            "_theme_InfoAlertPrimaryTextColor" ,
            "_theme_DrivingModeSvg",
            "_theme_NoConnectionSvg",
            "_theme_ApproachingSvg",
            "_theme_PullinSvg",
            "_theme_BypassSvg",
            "_theme_SignsSvg",
            "_theme_TransponderSvg",
            "_theme_HighWindAreaSvg",
            "_theme_NoTrucksAllowedSvg",
            "_theme_TollRoadEntrySvg",
            "_theme_RestAreaSvg",
            "_theme_SteepHillSvg",
            "_theme_WorkZoneSvg",
            "_theme_ErrorColor"
        };

        public static void SetTheme(string themeName)
        {
            // All source keys are verified first, so a theme with any missing entry leaves the
            // current resources untouched rather than half-applied.
            if (CheckResources(themeName))
            {
                // The copy is queued to the UI thread, so callers cannot assume the new values are
                // in place when SetTheme returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var dynamicResource in _dynamicResources)
                    {
                        var dynamicResourceName = GetDynamiceResourceName(dynamicResource);
                        // For the theme "Nighttime", "_theme_DrivingModeSvg" copies
                        // "NighttimeDrivingModeSvg" into "DrivingModeSvg".
                        var staticResourceName = GetStaticResourceName(themeName, dynamicResource);
                        Application.Current.Resources[dynamicResourceName] = Application.Current.Resources[staticResourceName];
                    }
                });
            }
            else
            {
                Log.Debug("Resources are not established");
            }
        }

        public static void SetNoConnectionTheme(string themeName)
        {
            // Connectivity is read at call time, and any theme name other than the Nighttime value
            // falls to the daytime images. SetTheme's queued copy also writes DrivingModeSvg, so
            // whichever write runs last decides the image.
            if(!CrossConnectivity.Current.IsConnected)
            {
                if(themeName == NighttimeMode.Nighttime.ToString())
                {
                    Application.Current.Resources["DrivingModeSvg"] = Application.Current.Resources["NighttimeOfflineDrivingModeSvg"];
                }
                else
                {
                    Application.Current.Resources["DrivingModeSvg"] = Application.Current.Resources["DaytimeOfflineDrivingModeSvg"];
                }
            }
            else
            {
                if (themeName == NighttimeMode.Nighttime.ToString())
                {
                    Application.Current.Resources["DrivingModeSvg"] = Application.Current.Resources["NighttimeDrivingModeSvg"];
                }
                else
                {
                    Application.Current.Resources["DrivingModeSvg"] = Application.Current.Resources["DaytimeDrivingModeSvg"];
                }
            }
        }

        static bool CheckResources(string themeName)
        {
            foreach (var dynamicResource in _dynamicResources)
            {
                var staticResourceName = GetStaticResourceName(themeName, dynamicResource);
                if (!Application.Current.Resources.ContainsKey(staticResourceName))
                {
                    return false;
                }
            }
            return true;
        }

        static string GetDynamiceResourceName(string dynamicResourceTemplate)
        {
            return dynamicResourceTemplate.Replace("_theme_", "");
        }

        static string GetStaticResourceName(string theme, string dynamicResourceTemplate)
        {
            return dynamicResourceTemplate.Replace("_theme_", theme);
        }
    }
}
