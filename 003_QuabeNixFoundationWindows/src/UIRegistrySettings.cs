/*
 * Keeps WPF window and control state in the registry-backed store inherited from RegistrySettings.
 * Read methods either apply a stored value at once or attach handlers to FileOk, Loaded,
 * SelectionChanged or the window's Closing event; those handlers save the state later, while the
 * Write methods save it only when the caller invokes them. The methods that attach handlers must
 * run before the dialog is shown or the control loads, and ReadListViewColumns rejects a list view
 * that is already loaded. Control values are keyed by the control's Name. A static list of weak
 * references makes sure a list view's columns are restored only once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using JetBrains.Annotations;
using FileDialog = System.Windows.Forms.FileDialog;

namespace QuabeNix.Foundation.Windows
{
public abstract class UIRegistrySettings : RegistrySettings
{
    protected UIRegistrySettings(string path)
        : base(true, path)
    {
    }

    /// <summary>
    /// Loaded handler shared by the three window-size methods; being static, the delegate keeps no
    /// reference to this settings object.
    /// </summary>
    private static void EnsureOnScreen(object sender, RoutedEventArgs e)
    {
        var window = (Window)sender;
        window.EnsureOnScreen();
    }

    /// <summary>
    /// Both keys are built from dialogName; the default gives "FileDialog InitialDirectory" and
    /// "FileDialog FilterIndex", so dialogs that share a name also share these values. A stored
    /// folder that no longer exists is ignored and the dialog keeps its own InitialDirectory. Both
    /// values are saved only when the user confirms with FileOk, and each call adds another pair of
    /// handlers to the dialog.
    /// </summary>
    public void ReadFileDialog(FileDialog dialog, string dialogName = "FileDialog", string initialDirectory = null)
    {
        initialDirectory = initialDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        var initialDirectoryName = dialogName + " InitialDirectory";
        var initialDirectoryValue = ReadString(initialDirectoryName, initialDirectory);
        if (Directory.Exists(initialDirectoryValue))
            dialog.InitialDirectory = initialDirectoryValue;

        // Stores the folder of the chosen file rather than the file path itself.
        dialog.FileOk += delegate { WriteString(initialDirectoryName, FileSystem.TryGetDirectoryName(dialog.FileName)); };

        var filterIndexName = dialogName + " FilterIndex";
        dialog.FilterIndex = ReadInt(filterIndexName, dialog.FilterIndex);
        dialog.FileOk += delegate { WriteInt(filterIndexName, dialog.FilterIndex); };
    }

    /// <summary>
    /// Static, so it is shared by every settings instance; weak references let closed list views be
    /// garbage collected.
    /// </summary>
    private static readonly List<WeakReference> ListsWithLoadedColumns = new List<WeakReference>();

    /// <summary>
    /// The Name becomes the key for the list's settings, and the GridView cast in the Loaded
    /// handler needs that view; restoring is deferred to Loaded, so attaching after load would
    /// never fire.
    /// </summary>
    public void ReadListViewColumns(ListView listView)
    {
        if (listView.Name.IsEmpty())
            throw new ArgumentOutOfRangeException("listView", "ListView must be named");
        if (listView.IsLoaded)
            throw new ArgumentOutOfRangeException("listView", "ListView must not be loaded");
        if (!(listView.View is GridView))
            throw new ArgumentOutOfRangeException("listView", "ListView must have the GridView view");
        listView.Loaded += listView_Loaded;
    }

    private void listView_Loaded(object sender, RoutedEventArgs e)
    {
        var listView = (ListView)sender;

        // Add this list view if wasn't yet loaded
        if (ListsWithLoadedColumns.Any(item => item.Target == listView))
            return;
        // Loaded can be raised more than once for the same control, so this lookup limits
        // restoring columns and attaching the Closing handler to the first time.
        ListsWithLoadedColumns.Add(new WeakReference(listView));

        // Remove weak references to lists without targets
        ListsWithLoadedColumns.RemoveWhere(item => item.Target == null);

        var grid = (GridView)listView.View;
        // Settings for the list are scoped under its Name, and each column's settings are scoped
        // under the list's.
        var listViewSettings = new UISettings(this, listView.Name);

        // Index and width as laid out on first load are the baseline that the Closing handler
        // compares against.
        var columnIndexes = new Dictionary<GridViewColumn, int>();
        var columnSettings = new Dictionary<GridViewColumn, UIRegistrySettings>();
        var columnOriginalWidth = new Dictionary<GridViewColumn, int>();

        // Size and order
        foreach (GridViewColumn column in grid.Columns)
        {
            // Column key: the header's Name, else its Content text, else the header converted with
            // MakeString. For example, a GridViewColumnHeader with no Name and Content "Size"
            // gives the key "Size"; columns that produce the same key share settings.
            var columnName = "";
            if (column.Header is GridViewColumnHeader)
                columnName = ((GridViewColumnHeader)column.Header).Name;
            if (columnName.IsEmpty() && column.Header is GridViewColumnHeader)
                columnName = ((GridViewColumnHeader)column.Header).Content.ToString();
            if (columnName.IsEmpty())
                columnName = column.Header.MakeString();
            var columnSetting = new UISettings(listViewSettings, columnName);

            var currentIndex = grid.Columns.IndexOf(column);
            columnIndexes[column] = currentIndex;

            columnSettings[column] = columnSetting;
            // The baseline is taken before the stored width is applied, so it is the width from
            // the layout.
            columnOriginalWidth[column] = column.ActualWidth.MakeInt();

            column.Width = columnSetting.ReadInt("width", column.ActualWidth.MakeInt());
        }

        // A column without a stored index sorts by its current position. OrderBy is stable: for A,
        // B, C where only C stores 0, the keys are 0, 1, 0 and the order becomes A, C, B. ToList
        // fixes the order before Columns is replaced.
        var sortedColumns = grid.Columns.OrderBy(item => columnSettings[item].ReadInt("index", grid.Columns.IndexOf(item))).ToList();
        grid.Columns.ResetWith(sortedColumns);

        // Sort order
        var defaultView = CollectionViewSource.GetDefaultView(listView.ItemsSource);
        // Only a view with exactly one sort description is restored or saved; none or several are
        // left alone.
        if (defaultView != null && defaultView.SortDescriptions.Count == 1)
        {
            var sortProperty = listViewSettings.ReadString("Sort Column", defaultView.SortDescriptions[0].PropertyName);
            var sortDirection = listViewSettings.ReadBoolean("Sort Ascending", defaultView.SortDescriptions[0].Direction == ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
            // The sort is replaced only when it differs, so a matching sort causes no re-sort.
            if (defaultView.SortDescriptions[0].PropertyName != sortProperty || defaultView.SortDescriptions[0].Direction != sortDirection)
            {
                defaultView.SortDescriptions.Clear();
                defaultView.SortDescriptions.Add(new SortDescription(sortProperty, sortDirection));
            }
        }

        // Runs when the window hosting the list closes.
        listView.GetWindow().Closing += delegate
                                        {
                                            // Columns
                                            foreach (GridViewColumn column in grid.Columns)
                                            {
                                                // A width equal to the baseline is deleted instead
                                                // of written, so a stored width always means a
                                                // change from the layout.
                                                var columnSetting = columnSettings[column];

                                                // Width
                                                if (column.ActualWidth.MakeInt() != columnOriginalWidth[column])
                                                    columnSetting.WriteInt("width", column.ActualWidth.MakeInt());
                                                else
                                                    columnSetting.DeleteValue("width");

                                                // Index
                                                var currentIndex = grid.Columns.IndexOf(column);
                                                // The baseline is the position before stored indexes
                                                // were applied, so a column restored to a stored
                                                // position is written again on every close.
                                                var originalIndex = columnIndexes[column];
                                                if (currentIndex != originalIndex)
                                                    columnSetting.WriteInt("index", currentIndex);
                                                else
                                                    columnSetting.DeleteValue("index");
                                            }

                                            // Sort
                                            if (defaultView != null && defaultView.SortDescriptions.Count == 1)
                                            {
                                                // Saved whenever exactly one sort description
                                                // exists, even if unchanged.
                                                listViewSettings.WriteString("Sort Column", defaultView.SortDescriptions[0].PropertyName);
                                                listViewSettings.WriteBoolean("Sort Ascending", defaultView.SortDescriptions[0].Direction == ListSortDirection.Ascending);
                                            }
                                        };
    }

    public void ReadMainProperty(ComboBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        if (control.IsEditable)
            control.Text = ReadString(control.Name, control.Text);
        else
        {
            // The stored index is capped at Count - 1, so a stored 5 with three items selects 2;
            // there is no lower bound, and with no items the result is -1, which means no
            // selection.
            var value = ReadInt(control.Name, control.SelectedIndex);
            value = Math.Min(value, control.Items.Count - 1);
            control.SelectedIndex = value;
        }
    }

    public void ReadMainProperty(TextBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        control.Text = ReadString(control.Name, control.Text);
    }

    public void ReadMainProperty(PasswordBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        control.Password = ReadSecureString(control.Name).ToUnsecureString();
    }

    public void ReadMainProperty(CheckBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        // The value passes through MakeBool as a plain boolean, so a third, indeterminate state is
        // not kept.
        control.IsChecked = ReadBoolean(control.Name, control.IsChecked.MakeBool());
    }

    public void ReadTabsSelectedIndex([NotNull] TabControl tabs)
    {
        if (tabs == null)
            throw new ArgumentNullException("tabs");

        // Unnamed tab controls all use the key "Tabs Selected Tab" and so share one value.
        var tabsFriendlyName = tabs.Name.IsEmpty() ? "Tabs" : tabs.Name;
        var valueName = "{0} Selected Tab".FormatWith(tabsFriendlyName);

        tabs.Loaded += delegate
                       {
                           // Clamped to the current tabs; a stored 7 with four tabs selects 3.
                           tabs.SelectedIndex = ReadInt(valueName, tabs.SelectedIndex).MakeInRange(0, tabs.Items.Count - 1);
                       };

        tabs.SelectionChanged += delegate
                                 {
                                     // SelectionChanged is a routed event, so selection changes in
                                     // nested selectors inside a tab also lead here; each time,
                                     // the tab control's own index is written.
                                     WriteInt(valueName, tabs.SelectedIndex);
                                 };
    }

    public void ReadWindowHeight(Window window)
    {
        // A stored value of zero or less is ignored. "Window.Height" is also used by
        // ReadWindowSize, so windows sharing a settings instance share the value.
        var height = ReadInt("Window.Height", window.Height.MakeInt());
        if (height > 0)
            window.Height = height;

        window.Loaded += EnsureOnScreen;

        window.Closing += delegate
                          {
                              WriteInt("Window.Height", window.Height.MakeInt());
                          };
    }

    public void ReadWindowSize(Window window)
    {
        var width = ReadInt("Window.Width", window.Width.MakeInt());
        var height = ReadInt("Window.Height", window.Height.MakeInt());
        if (width > 0)
            window.Width = width;
        if (height > 0)
            window.Height = height;
        // Maximized is applied after the size, so the stored size stays as the window's own Width
        // and Height.
        var maximized = ReadBoolean("Window.Maximized", false);
        if (maximized)
            window.WindowState = WindowState.Maximized;

        window.Loaded += EnsureOnScreen;

        window.Closing += delegate
                          {
                              WriteInt("Window.Width", window.Width.MakeInt());
                              WriteInt("Window.Height", window.Height.MakeInt());
                              WriteBoolean("Window.Maximized", window.WindowState == WindowState.Maximized);
                          };
    }

    public void ReadWindowWidth(Window window)
    {
        var width = ReadInt("Window.Width", window.Width.MakeInt());
        if (width > 0)
            window.Width = width;

        window.Loaded += EnsureOnScreen;

        window.Closing += delegate
                          {
                              WriteInt("Window.Width", window.Width.MakeInt());
                          };
    }

    // *** main save
    public void WriteMainProperty(ComboBox control)
    {
        // Saves under the same keys the matching ReadMainProperty overload reads: text for an
        // editable box, otherwise the selected index.
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        if (control.IsEditable)
            WriteString(control.Name, control.Text);
        else
            WriteInt(control.Name, control.SelectedIndex);
    }

    public void WriteMainProperty(TextBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        WriteString(control.Name, control.Text);
    }

    public void WriteMainProperty(PasswordBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        // Converted to a secure string before writing, matching ReadSecureString on the read side.
        WriteSecureString(control.Name, control.Password.ToSecureString());
    }

    public void WriteMainProperty(CheckBox control)
    {
        if (control.Name.IsEmpty())
            throw new ArgumentNullException();

        WriteBoolean(control.Name, control.IsChecked.MakeBool());
    }
}
}
