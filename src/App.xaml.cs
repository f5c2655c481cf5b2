using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using belvezo.Localization;

namespace belvezo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Drag-and-drop format of a ProgramPackage, from DragableProgramListBoxItem to TouchAndGoListBoxItem.
        /// </summary>
        public const string DND_TYPE_PROGRAM_PACKAGE = "belvezo.ProgramPackage";

        /// <summary>
        /// Per-user folder where the editor saves programs and TouchAndGoPage keeps its definitions.
        /// </summary>
        public static string AppDataProgramDirectory { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "belvezo", "Programs");

        protected override void OnStartup(StartupEventArgs e)
        {
            // TagList, SoundScape and TouchAndGoPrograms read paths relative to the program's folder.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            base.OnStartup(e);
        }

        /// <summary>
        /// Lets the dispatcher run everything queued above background priority before returning.
        /// </summary>
        public static void DoEvents()
        {
            Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        public static void ShowExceptionTrace(string where, Exception ex)
        {
            MessageBox.Show(where + ":\n\n" + ex, LanguageDictionary.Current["Error:Title"], MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
