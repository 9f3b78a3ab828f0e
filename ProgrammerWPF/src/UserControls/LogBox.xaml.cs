/*
 * A rich text log view: AddLog picks a colour and a timestamp from the level, and AppendText adds
 * a coloured run to one shared paragraph on the UI thread, then scrolls to the end. Append-level
 * messages reuse the colour of the previous entry and carry no timestamp, so they can continue the
 * line before them. Clear empties that paragraph, Save writes the document's plain text to a file,
 * and loading the control logs the assembly title and version.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ProgrammerWPF.UserControls
{
    /// <summary>
    /// Interaction logic for LogBox.xaml
    /// </summary>
    public partial class LogBox : UserControl
    {
        /// <summary>
        /// Has the same signature as AddLog, so AddLog can be passed wherever this delegate is
        /// expected.
        /// </summary>
        public delegate void AddColorLog(string msg, Level level = Level.Trace, bool isNewLine = true);
        public int MaxLines { get; set; } = 500;
        private Paragraph paragraph;
        /// <summary>
        /// Brush of the most recent run, which an Append-level message reuses.
        /// </summary>
        private Brush? Lastcolor;
        public LogBox()
        {
            InitializeComponent();
            paragraph = new Paragraph();
            LogTextBox.Document.Blocks.Clear(); //消除初始化文本框时的默认带有的空行
            LogTextBox.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// Append continues the previous entry: it gets no timestamp and keeps the previous colour.
        /// </summary>
        public enum Level
        {
            Append,
            Trace,  
            Information,
            Warning,
            Error
        }


        public void AddLog(string msg, Level level = Level.Trace, bool isNewLine = true)
        {
            // Produces a prefix such as "[14:05:09] ", which every level except Append puts in
            // front of the message.
            string now = DateTime.Now.ToString("[HH:mm:ss] ");
            switch (level)
            {
                case Level.Append:
                    AppendText(msg, Lastcolor!, newLine: isNewLine);
                    break;
                case Level.Trace:
                    AppendText(now + msg, Brushes.Black, newLine: isNewLine);
                    break;
                case Level.Information:
                    AppendText(now + msg, Brushes.Blue, newLine: isNewLine);
                    break;
                case Level.Warning:
                    AppendText(now + msg, Brushes.YellowGreen, newLine: isNewLine);
                    break;
                case Level.Error:
                    AppendText(now + msg, Brushes.Red, newLine: isNewLine);
                    break;
            }
        }

        private void AppendText(string text, Brush color, bool newLine)
        {
            // Dispatcher.Invoke runs the update on the UI thread and blocks the caller until it
            // finishes, so AddLog can be called from worker threads.
            base.Dispatcher.Invoke(new Action(() =>
            {
                Lastcolor = color;
                Run myRun = new Run
                {
                    Text = newLine ? text + Environment.NewLine : text,
                    Foreground = color
                };
                paragraph.Inlines.Add(myRun);
                LogTextBox.ScrollToEnd();
            }));
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Only the runs are removed; the paragraph itself stays in the document, so later logs
            // still have a place to go.
            paragraph.Inlines.Clear();
            LogTextBox.UpdateLayout();
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "日志文件(*.log)|*.log";
            if (saveFileDialog.ShowDialog() == true)
            {
                // The range covers the whole document, so the file gets every entry as plain text
                // with the colours dropped.
                TextRange textRange = new
                   TextRange(LogTextBox.Document.ContentStart, LogTextBox.Document.ContentEnd);
                try { System.IO.File.WriteAllText(saveFileDialog.FileName, textRange.Text); }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
        }
        private void LogBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Title and version come from this assembly's attributes and are logged as an
            // Information entry when the control loads.
            AssemblyTitleAttribute title = Assembly.GetExecutingAssembly().GetCustomAttributes(true)
                .OfType<AssemblyTitleAttribute>()
                .FirstOrDefault()!;

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            string titleString = title.Title + " Version: " + version;
            AddLog(titleString, Level.Information);
        }
    }
}
