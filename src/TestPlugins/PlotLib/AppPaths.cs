/*
 * Locates the plugin's settings folder under the user's Personal folder and its XML settings file.
 */
using RalleTra.TestPlugins.DataProcessing;
using System;
using static System.Net.Mime.MediaTypeNames;

internal static class AppPaths
{
    public static string DataFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\QA40x_Plugin_Settings";
    public static string SettingsFile = DataFolder + @"\BMConfig.xml";

}
