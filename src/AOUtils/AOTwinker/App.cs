/*
 * Builds the WPF application object, points its startup window at Runner.xaml, then enters the
 * message loop.
 */
using AOUtils;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
namespace AOTwinker {
    public class App : Application {
        [DebuggerNonUserCode]
        public void InitializeComponent() {
            this.StartupUri = new Uri("Runner.xaml", UriKind.Relative);
        }

        [STAThread]
        [DebuggerNonUserCode]
        public static void Main() {
            App anApp = new App();
            // This must run before Run, so that StartupUri is set when startup opens the first
            // window.
            anApp.InitializeComponent();
            anApp.Run();
        }
    }
}
