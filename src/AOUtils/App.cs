/*
 * Declares a WPF Application subclass with an empty constructor and no members.
 */
using System.Windows;

namespace AOUtils {
    public class App : Application {
        public App() {}
    }
}
