/*
 * Opens a URL with the system's default handler through Process.Start and discards any exception,
 * so a failed launch is silent.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows;

namespace WebCompanionInstaller.Utils
{
    public class BrowserNavigator

{

        public static void Navigate(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.Exception )
            {
            }
        }
    }
}
