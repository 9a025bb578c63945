/*
 * Code-behind for the main window, which edits one shared NormeviaSettings object kept in
 * Application.Current.Properties under "aNormeviaSettings"; each handler fetches it from there
 * again instead of holding a field. The constructor binds the controls to that object and to its
 * two mode collections. The handlers pass user actions back to it: GetRowIndex turns mode-grid
 * edits into a row index, which is forwarded with the slot 1 and slot 2 collections.
 * Button-combination combos reject repeats, and the File menu loads a HEX file or, after
 * validation, saves one through the object's Load and Save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace CydeRix
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// The settings object must be stored in Application.Current.Properties before this window
        /// is built; if it is missing, the as-cast yields null and reading modesSlot1Collection
        /// below throws a NullReferenceException.
        /// </summary>
        public Window1()
        {
            // Initialize components of main window
            InitializeComponent();

            // Set reference for our settings instance
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;

            #region Data Bindings

            // These controls get the whole settings object as DataContext, so their XAML bindings
            // resolve against its properties.
            invertLEDIndicators.DataContext = normeviaSettings;
            guideButtonImageSlot1.DataContext = normeviaSettings;
            guideButtonImageSlot2.DataContext = normeviaSettings;
            comboHardwareID.DataContext = normeviaSettings;
            checkChainedMode.DataContext = normeviaSettings;
            comboToggleSlot1.DataContext = normeviaSettings;
            comboChangeModeSlot1.DataContext = normeviaSettings;
            comboToggleSlot2.DataContext = normeviaSettings;
            comboChangeModeSlot2.DataContext = normeviaSettings;

            // Each list view gets one slot's collection itself, so its rows are bound to
            // individual mode items rather than to the settings object.
            listViewSlot1Modes.DataContext = normeviaSettings.modesSlot1Collection;
            listViewSlot2Modes.DataContext = normeviaSettings.modesSlot2Collection;

            #endregion
        }

        private void comboHardwareID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The controller name is taken from the settings object's selectedControllerName
            // rather than from the event arguments.
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
            normeviaSettings.UpdateNormeviaInfo(normeviaSettings.selectedControllerName);
        }

        /// <summary>
        /// Walks up the visual tree from the element that raised an event to its ListViewItem
        /// container, then asks the given slot's list view for that container's index; for a
        /// control in the third row of slot 2 this returns 2.
        /// </summary>
        private int GetRowIndex(DependencyObject obj, int slot)
        {
            // Navigate the visual tree up until the ListViewItem is found, using the index of the ListView, return the index of a particular row
            while (obj != null && !(obj is ListViewItem))
                obj = VisualTreeHelper.GetParent(obj);
            // No container found, or a slot other than 1 or 2, gives 0, which cannot be told apart
            // from the first row, so such events act on row 0.
            if (obj == null) return 0;
            else if (slot == 1)
                return listViewSlot1Modes.ItemContainerGenerator.IndexFromContainer(obj);
            else if (slot == 2)
                return listViewSlot2Modes.ItemContainerGenerator.IndexFromContainer(obj);
            return 0;
        }
        
        // Slot 1 - Value
        private void NameModeSlot1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items both added and removed means an existing name in the row was replaced, so slot
            // 2's collection is synchronized from slot 1's at that row. Only added means the row
            // had no name before, so the chosen name goes to SetCompatibleModeNames for slot 2. A
            // change with only removed items does nothing.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
                int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 1);
                normeviaSettings.SynchronizeTargetModesCollection(rowIndex, normeviaSettings.modesSlot1Collection, normeviaSettings.modesSlot2Collection, 2);
            }
            else if (e.AddedItems.Count > 0 && e.RemovedItems.Count == 0)
            {
                var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
                ComboBox nameModeSlot1 = sender as ComboBox;
                // The row is found from e.OriginalSource, while the chosen value is read from the
                // sender combo box.
                int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 1);
                normeviaSettings.SetCompatibleModeNames(rowIndex, nameModeSlot1.SelectedValue.ToString(), normeviaSettings.modesSlot2Collection, 2);
            }
        }

        // Slot 2 - Value
        private void NameModeSlot2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same two cases as the slot 1 handler with the roles swapped: here slot 1's
            // collection is the one brought in line with this slot 2 row.
            if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0)
            {
                var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
                int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 2);
                normeviaSettings.SynchronizeTargetModesCollection(rowIndex, normeviaSettings.modesSlot2Collection, normeviaSettings.modesSlot1Collection, 1);
            }
            else if (e.AddedItems.Count > 0 && e.RemovedItems.Count == 0)
            {
                var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
                ComboBox nameModeSlot2 = sender as ComboBox;
                int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 2);
                normeviaSettings.SetCompatibleModeNames(rowIndex, nameModeSlot2.SelectedValue.ToString(), normeviaSettings.modesSlot1Collection, 1);
            }
        }

        private void ValueMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void CustomFieldMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        // Slot 1 - Mode
        private void addButtonSlot1_Click(object sender, RoutedEventArgs e)
        {
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
            int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 1);                
            // The other slot's collection is passed first and the clicked slot's collection
            // second, with slot number 1; the slot 1 delete handler uses the same order. A click
            // that finds no row passes index 0.
            normeviaSettings.InsertModeItem(rowIndex, normeviaSettings.modesSlot2Collection, normeviaSettings.modesSlot1Collection, 1);
        }
        
        // Slot 1 - Mode
        private void deleteButtonSlot1_Click(object sender, RoutedEventArgs e)
        {                              
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
            int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 1);
            // Removes at the row holding the clicked button, with the same argument order as the
            // slot 1 add handler.
            normeviaSettings.RemoveModeItem(rowIndex, normeviaSettings.modesSlot2Collection, normeviaSettings.modesSlot1Collection, 1);
        }

        // Slot 2 - Mode
        private void addButtonSlot2_Click(object sender, RoutedEventArgs e)
        {
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
            int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 2);
            // Mirror of the slot 1 add: slot 1's collection first, slot 2's second, slot number 2.
            normeviaSettings.InsertModeItem(rowIndex, normeviaSettings.modesSlot1Collection, normeviaSettings.modesSlot2Collection, 2);
        }

        // Slot 2 - Mode
        private void deleteButtonSlot2_Click(object sender, RoutedEventArgs e)
        {                              
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
            int rowIndex = GetRowIndex((DependencyObject)e.OriginalSource, 2);
            normeviaSettings.RemoveModeItem(rowIndex, normeviaSettings.modesSlot1Collection, normeviaSettings.modesSlot2Collection, 2);
        }

        // Toggle Button Combinations
        private void checkChainedMode_Click(object sender, RoutedEventArgs e)
        {
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
            // IsChecked is compared with false, so only an unchecked box re-enables the slot 2
            // combos. A checked or null state disables them and clears both their stored values
            // and their selections.
            if (checkChainedMode.IsChecked == false)
            {
                normeviaSettings.isComboToggleSlot2Enabled = true;
                normeviaSettings.isComboChangeSlot2Enabled = true;
           }
            else
            {
                normeviaSettings.isComboToggleSlot2Enabled = false;
                normeviaSettings.selectedToggleSlot2 = "";
                // Setting SelectedIndex to -1 raises comboToggleSlot2_SelectionChanged again, but
                // its duplicate check is skipped for a null SelectedValue, so no warning appears.
                comboToggleSlot2.SelectedIndex = -1;
  
                normeviaSettings.isComboChangeSlot2Enabled = false;
                normeviaSettings.selectedChangeModeSlot2 = "";
                comboChangeModeSlot2.SelectedIndex = -1;
 
            }

            // Synchronize backup collections when modes were unchained/chained
            normeviaSettings.SynchronizeTargetModesCollection(0, normeviaSettings.modesSlot1Collection, normeviaSettings.modesSlot2Collection, 2);
            // Both directions are synchronized at row 0: slot 2 from slot 1 first, then slot 1
            // from slot 2, with the same source-then-target order as the mode-name handlers.
            normeviaSettings.SynchronizeTargetModesCollection(0, normeviaSettings.modesSlot2Collection, normeviaSettings.modesSlot1Collection, 1);
        }

        // Toggle Button Combinations
        private void comboToggleSlot1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboToggleSlot1 = sender as ComboBox;

            // Because && binds tighter than ||, this is three tests, each true when this combo's
            // value equals one of the other three combos' values and is neither empty nor null;
            // any match shows the warning and clears this combo.
            if (comboToggleSlot1.SelectedValue == comboToggleSlot2.SelectedValue && comboToggleSlot1.SelectedValue != "" && comboToggleSlot1.SelectedValue != null || comboToggleSlot1.SelectedValue == comboChangeModeSlot1.SelectedValue && comboToggleSlot1.SelectedValue != "" && comboToggleSlot1.SelectedValue != null || comboToggleSlot1.SelectedValue == comboChangeModeSlot2.SelectedValue && comboToggleSlot1.SelectedValue != "" && comboToggleSlot1.SelectedValue != null)
        	{
                // The dialog caption is the executing assembly's CodeBase, its location as a URI
                // string.
                MessageBox.Show("This button combination is already used. Please select another one.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Clearing the selection raises this handler again with a null value, which fails
                // every test, so the warning is not repeated.
                comboToggleSlot1.SelectedIndex = -1;
        	}
        }

        // Toggle Button Combinations
        private void comboToggleSlot2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same duplicate test for the slot 2 toggle combo, against the slot 1 toggle and both
            // change-mode combos.
            ComboBox comboToggleSlot2 = sender as ComboBox;

            if (comboToggleSlot2.SelectedValue == comboToggleSlot1.SelectedValue && comboToggleSlot2.SelectedValue != "" && comboToggleSlot2.SelectedValue != null || comboToggleSlot2.SelectedValue == comboChangeModeSlot1.SelectedValue && comboToggleSlot2.SelectedValue != "" && comboToggleSlot2.SelectedValue != null || comboToggleSlot2.SelectedValue == comboChangeModeSlot2.SelectedValue && comboToggleSlot2.SelectedValue != "" && comboToggleSlot2.SelectedValue != null)
        	{
                MessageBox.Show("This button combination is already used. Please select another one.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);
                comboToggleSlot2.SelectedIndex = -1;
        	}
        }

        // Change Mode Button Combinations
        private void comboChangeModeSlot1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same duplicate test for the slot 1 change-mode combo, against both toggle combos and
            // the slot 2 change-mode combo.
            ComboBox comboChangeModeSlot1 = sender as ComboBox;

            if (comboChangeModeSlot1.SelectedValue == comboToggleSlot2.SelectedValue && comboChangeModeSlot1.SelectedValue != "" && comboChangeModeSlot1.SelectedValue != null || comboChangeModeSlot1.SelectedValue == comboToggleSlot1.SelectedValue && comboChangeModeSlot1.SelectedValue != "" && comboChangeModeSlot1.SelectedValue != null || comboChangeModeSlot1.SelectedValue == comboChangeModeSlot2.SelectedValue && comboChangeModeSlot1.SelectedValue != "" && comboChangeModeSlot1.SelectedValue != null)
            {
                MessageBox.Show("This button combination is already used. Please select another one.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);
                comboChangeModeSlot1.SelectedIndex = -1;
        	}
        }

        // Change Mode Button Combinations
        private void comboChangeModeSlot2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same duplicate test for the slot 2 change-mode combo, against the other three
            // combos.
            ComboBox comboChangeModeSlot2 = sender as ComboBox;

            if (comboChangeModeSlot2.SelectedValue == comboToggleSlot1.SelectedValue && comboChangeModeSlot2.SelectedValue != "" && comboChangeModeSlot2.SelectedValue != null || comboChangeModeSlot2.SelectedValue == comboToggleSlot2.SelectedValue && comboChangeModeSlot2.SelectedValue != "" && comboChangeModeSlot2.SelectedValue != null || comboChangeModeSlot2.SelectedValue == comboChangeModeSlot1.SelectedValue && comboChangeModeSlot2.SelectedValue != "" && comboChangeModeSlot2.SelectedValue != null)
        	{
                MessageBox.Show("This button combination is already used. Please select another one.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);
                comboChangeModeSlot2.SelectedIndex = -1;
        	}
        }

        // Logo
        private void logo_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a web address hands it to the shell, which opens it in the
            // default browser.
            System.Diagnostics.Process.Start("http://controller-mods.example/");
        }

        // MenuItem "Open...", "Ctrl+O"
        private void MenuItemOpen_Click(object sender, RoutedEventArgs e)
                {
            // Create OpenFileDialog 
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.FileName = "";
            dlg.DefaultExt = ".hex";
            // Only files with the .hex extension are listed.
            dlg.Filter = "Intel HEX files (.hex)|*.hex";

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = dlg.ShowDialog();

            // Load the selected file 
            if (result == true)
            {
                var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;
                // Loading happens only when ShowDialog returns true; a cancelled dialog returns
                // false and nothing is loaded.
                normeviaSettings.Load(dlg.FileName);
            }
        }

        // MenuItem "Save As...", "Ctrl+S"
        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            #region Error Handling

            // Controller type not selected
            if (comboHardwareID.SelectedIndex == -1)
            {
                // The checks run in order, and the first failure shows its warning and returns, so
                // the user sees one problem at a time and the save dialog is never opened.
                MessageBox.Show("The controller type is not selected. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }
            // Button for toggle slot 1 is not selected
            else if (comboToggleSlot1.SelectedIndex == -1)
            {
                MessageBox.Show("Button for toggle slot 1 is not selected. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }
            // Button for change mode in slot 1 is not selected
            else if (comboChangeModeSlot1.SelectedIndex == -1)
            {
                MessageBox.Show("Button for change mode in slot 1 is not selected. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }
            // Button for toggle slot 2 is not set and chained mode is not selected
            else if (comboToggleSlot2.SelectedIndex == -1 && checkChainedMode.IsChecked == false)
            {
                // Slot 2 buttons are required only when chained mode is unchecked; because the
                // test is IsChecked == false, a checked or null state skips both slot 2 checks.
                MessageBox.Show("Button for toggle slot 2 is not selected. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }
            // Button for change mode in slot 2 is not set and chained mode is not selected
            else if (comboChangeModeSlot2.SelectedIndex == -1 && checkChainedMode.IsChecked == false)
            {
                MessageBox.Show("Button for change mode in slot 2 is not selected. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }

            // Set reference for our settings instance
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;

            // Flags to check whether the mode names are empty or slot not populated(must be same for each slot)
            bool slot1ZeroModes = false;
            // The ZeroModes flags mark a blank name at or before a filled row; the NonZeroModes
            // flags mark a slot with at least one filled name.
            bool slot2ZeroModes = false;
            bool slot1NonZeroModes = false;
            bool slot2NonZeroModes = false;

            // Check whether the mode names are empty in modes collection for slot 1
            for (int count = 0; count < normeviaSettings.modesSlot1Collection.Count; count++)
            {
                // For each row with a name, every row from it back to the start is scanned for a
                // blank, so blanks count only when they come before a filled row. Names "A", "",
                // "B" set slot1ZeroModes at row 2, while "A", "B", "" leave it false because the
                // trailing blank is never scanned.
                if (normeviaSettings.modesSlot1Collection[count].selectedName != null && normeviaSettings.modesSlot1Collection[count].selectedName != "")
                {
                    slot1NonZeroModes = true;

                    // The scan starts at the filled row itself, which cannot match, and runs down
                    // to row 0.
                    for (int i = count; i >= 0; i--)
                    {
                        if (normeviaSettings.modesSlot1Collection[i].selectedName == null || normeviaSettings.modesSlot1Collection[i].selectedName == "")
                        {
                            slot1ZeroModes = true;
                        }
                    }
                }      
            }
            // Check whether the mode names are empty in modes collection for slot 2
            for (int count = 0; count < normeviaSettings.modesSlot2Collection.Count; count++)
            {
                // Same check for slot 2's collection.
                if (normeviaSettings.modesSlot2Collection[count].selectedName != null && normeviaSettings.modesSlot2Collection[count].selectedName != "")
                {
                    slot2NonZeroModes = true;

                    for (int i = count; i >= 0; i--)
                    {
                        if (normeviaSettings.modesSlot2Collection[i].selectedName == null || normeviaSettings.modesSlot2Collection[i].selectedName == "")
                        {
                            slot2ZeroModes = true;
                        }
                    }
                }      
            }

            // Mode names in grid of slot 1 are empty
            if (slot1ZeroModes == true)
            {
                // Blanks in slot 1 are reported before blanks in slot 2, and both are reported
                // before the all-empty case.
                MessageBox.Show("There are blank modes in grid of slot 1. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }
            // Mode names in grid of slot 2 are empty
            else if (slot2ZeroModes == true)
            {
                MessageBox.Show("There are blank modes in grid of slot 2. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }
            // Grids are empty in both slots
            else if (slot1NonZeroModes == false && slot2NonZeroModes == false)
            {
                // Both slots empty is rejected, but one empty slot is accepted if the other has
                // names.
                MessageBox.Show("There are no selected modes in slot 1 and slot 2. Please select and try again.", System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Warning);           
                return;
            }

            #endregion

            // Reached only once every check above has passed.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // Default file name
            dlg.FileName = "";
            // Default file extension
            dlg.DefaultExt = ".hex";
            // Filter files by extension
            dlg.Filter = "Intel HEX files (.hex)|*.hex";

            // Show save file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save is called only for a confirmed dialog; cancelling after validation writes
                // nothing.
                normeviaSettings.Save(dlg.FileName);
            }
        }

        // MenuItem Close
        private void MenuItemClose_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown ends the whole application, not only this window.
            Application.Current.Shutdown();
        }

        // MenuItem About Us
        private void MenuItemAboutUs_Click(object sender, RoutedEventArgs e)
        {
            AboutBox aboutBox = new AboutBox(this);
            // ShowDialog blocks here until the about box is closed.
            aboutBox.ShowDialog();
        }

        // Invert Guide Button LED Indicators Check Box
        private void InvertLEDIndicators_Click(object sender, RoutedEventArgs e)
        {
            var normeviaSettings = Application.Current.Properties["aNormeviaSettings"] as NormeviaSettings;

            // Unchecked shows the left guide-button image in slot 1 and the right one in slot 2;
            // checked swaps them. The strings are pack URIs to images in the application's
            // resources.
            if (invertLEDIndicators.IsChecked == false)
            {
                normeviaSettings.guideButtonImageSlot1 = "pack://application:,,,/Resources/xbox360_left_guide_button_small.png";
                normeviaSettings.guideButtonImageSlot2 = "pack://application:,,,/Resources/xbox360_right_guide_button_small.png";
            }
            else
            {
                normeviaSettings.guideButtonImageSlot1 = "pack://application:,,,/Resources/xbox360_right_guide_button_small.png";
                normeviaSettings.guideButtonImageSlot2 = "pack://application:,,,/Resources/xbox360_left_guide_button_small.png";
            }
        }
    }
}
