/*
 * Provides a searchable MCU picker. On load it initializes the MCU database on a background
 * thread, fills the combo box and restores the last saved MCU name. Typing narrows the list with a
 * case-insensitive substring-or-subsequence match. When the text exactly equals a list entry, the
 * matching McuInfo goes into the shared view model. Only the TextChanged path also saves the name
 * and raises MCUChanged. Until loading finishes, ItemsSource is null and both input handlers
 * return early.
 */
using MCUDataBase;
using Programmer.Properties;
using ProgrammerWPF.ViewModels;
using CubeProgrammer.Core;
using CubeProgrammer.BriviTo.Offline;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ProgrammerWPF.SubControls
{
    /// <summary>
    /// Interaction logic for SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        /// <summary>
        /// Taken from the inherited DataContext rather than created here, so it is null until a
        /// parent sets a CubeProgrammerViewModel.
        /// </summary>
        private ViewModels.CubeProgrammerViewModel? ViewModel => DataContext as ViewModels.CubeProgrammerViewModel;
        public event EventHandler<McuInfo>? MCUChanged;

        public SearchBox()
        {
            InitializeComponent();
        }

        private string[]? ItemsSource;
        /// <summary>
        /// Matches when target is empty, is a substring of source, or appears in source as a
        /// subsequence. Example: source "abcdef" with target "bdf" walks b, d and f in order, so ti
        /// reaches 3 and the result is true.
        /// </summary>
        private bool Match(string source, string target)
        {
            if (string.IsNullOrEmpty(target)) return true;

            if (source.Contains(target)) return true;

            int si = 0, ti = 0;
            while (si < source.Length && ti < target.Length)
            {
                if (source[si] == target[ti])
                {
                    ti++;
                }
                si++;
            }

            return ti == target.Length;
        }
        private void SearchComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ViewModel == null) return;
            if (ItemsSource == null) return;

            // Needs an exact, case-sensitive match to a list entry, so partial text typed during a
            // search does not select or save anything.
            if (ItemsSource.Contains(SearchComboBox.Text))
            {
                Settings.Default.McuName = SearchComboBox.Text;
                Settings.Default.Save();
                if (MCU.TryGetMcuInfo(SearchComboBox.Text, out McuInfo Selected))
                {
                    ViewModel.McuInfo = Selected;
                    MCUChanged?.Invoke(this, Selected);
                }
            }
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Database setup runs off the UI thread. The code after the await resumes on the UI
            // thread, so it can touch the combo box.
            await Task.Run(() => {
                MCU.Init();
                ItemsSource = MCU.MCUList;
            });

            // Uses ViewModel without a null check, so the DataContext must already be set when the
            // control loads.
            ViewModel.AddLog?.Invoke($"Database Version: {MCU.Version} Last Update: {MCU.Update}",
                UserControls.LogBox.Level.Information, true);

            SearchComboBox.ItemsSource = ItemsSource;

            // Setting Text raises TextChanged, which selects the saved MCU and raises MCUChanged,
            // as long as the saved name is still in the list.
            if (ItemsSource.Contains(Settings.Default.McuName))
                SearchComboBox.Text = Settings.Default.McuName;
        }

        private void SearchComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (ItemsSource == null) return;

            // Clears the selection before swapping ItemsSource, so the typed text is not replaced
            // by a selected item.
            SearchComboBox.SelectedIndex = -1;
            var searchText = SearchComboBox.Text.ToLower();
            // Both sides are lowercased, so the filter ignores case even though Match itself
            // compares case-sensitively.
            var items = ItemsSource.Where(x => Match(x.ToLower(), searchText)).ToList();
            SearchComboBox.ItemsSource = items;

            if (ItemsSource.Contains(SearchComboBox.Text))
            {
                // Updates only the view model. Saving the name and raising MCUChanged are left to
                // TextChanged.
                if(MCU.TryGetMcuInfo(SearchComboBox.Text, out McuInfo Selected))
                {
                    ViewModel.McuInfo = Selected;
                }
            }
        }
    }
}
