/*
 * Brings one window of a given form type to the front, reusing an open one or creating it.
 */
using System;
using System.Windows.Forms;

namespace WeltaVan.Logic.Helpers
{
    public static class WindowHelper
    {
        public static void Show<T>() where T : Form
        {
            // Runs on the tray's UI thread, so callers on other threads can open windows.
            Program.MainTray.Invoke(new MethodInvoker(delegate
            {
                // Looks up the open form whose Name matches the type name.
                var window = Application.OpenForms[typeof(T).Name] as T;
                if (window == null || !window.Visible)
                {
                    if (window == null)
                    {
                        window = Activator.CreateInstance<T>();
                    }
                    window.Show();
                }
                if (window.WindowState == FormWindowState.Minimized)
                {
                    window.WindowState = FormWindowState.Normal;
                }
                window.Activate();
            }));
        }
    }
}
