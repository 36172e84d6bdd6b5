/*
 * Adds behaviour to C1DataGrid through extension methods and attached properties: saving and
 * restoring the column layout, exporting visible columns to CSV or Excel, select-all, right-click
 * and Ctrl+click selection, an open command on Enter or double-click, and full-text filtering
 * driven by a text box. Initialize registers class-wide Loaded and Unloaded handlers, which attach
 * the mouse handlers, select-all, default filter paths and the edit-columns command to every
 * C1DataGrid. ReadColumnSettings first stores a snapshot of the designed layout in the
 * DefaultColumnSettings attached property. Each Read* helper then applies saved values and
 * subscribes to change events, deleting a saved key when the value matches the snapshot and
 * writing it otherwise. ResetColumns restores that same snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF;
using C1.WPF.DataGrid;
using C1.WPF.DataGrid.Filters;
using C1.WPF.Excel;
using Microsoft.VisualBasic;
using Color = System.Windows.Media.Color;

namespace QuabeNix.Foundation.Windows
{
    public static class C1DataGridExtensions
    {
        /// <summary>
        /// Snapshot of a grid's column layout, taken once in the constructor. Every dictionary is
        /// keyed by column instance, so a later lookup for a column added after the snapshot has no
        /// entry and the Dictionary indexer throws.
        /// </summary>
        public class ColumnSettings
        {
            public int FrozenColumnCount { get; private set; }
            public Dictionary<DataGridColumn, int> DisplayIndexes { get; private set; }
            public string Sorting { get; private set; }
            public Dictionary<DataGridColumn, bool> Visible { get; private set; }
            public Dictionary<DataGridColumn, DataGridLength> Widths { get; private set; }
            public Dictionary<DataGridColumn, bool> IsPrintable { get; private set; }

            public ColumnSettings(C1DataGrid grid)
            {
                FrozenColumnCount = grid.FrozenColumnCount;
                DisplayIndexes = grid.Columns.Cast<DataGridColumn>().ToDictionary(item => item, item => item.DisplayIndex);
                // Same format that ApplySorting parses: sorted columns in sort-index order, each
                // written as Name plus "+" or "-", separated by tabs.
                Sorting = grid.GetColumnSorting();
                Visible = grid.Columns.Cast<DataGridColumn>().ToDictionary(item => item, item => item.Visibility == Visibility.Visible);
                Widths = grid.Columns.Cast<DataGridColumn>().ToDictionary(item => item, item => item.Width);
                IsPrintable = grid.Columns.Cast<DataGridColumn>().ToDictionary(item => item, PrintingExtensions.GetIsPrintable);
            }
        }

        /// <summary>
        /// Command binding that opens the column editor. Its constructor adds the binding to the
        /// grid's CommandBindings, so constructing one is enough and the caller can discard the
        /// instance.
        /// </summary>
        private class EditColumnsBinding : CommandBinding
        {
            private readonly C1DataGrid _grid;

            public EditColumnsBinding(C1DataGrid grid)
            {
                _grid = grid;

                Command = EditColumns;
                Executed += EditColumnsBinding_Executed;
                _grid.CommandBindings.Add(this);
            }

            private void EditColumnsBinding_Executed(object sender, ExecutedRoutedEventArgs e)
            {
                try
                {
                    if (_grid != null)
                    {
                        // The dialog gets the grid itself as its DataContext and is shown modally
                        // over the grid's window.
                        new C1DataGridColumnsWindow { DataContext = _grid }.ShowDialog(_grid.GetWindow());
                    }
                }
                catch (System.Exception ex)
                {
                    // Failures are shown as a warning instead of escaping the routed command
                    // handler.
                    Prompt.Warning(ex);
                }
            }
        }

        public static readonly RoutedUICommand EditColumns = GeneralCommands.NewCommand(typeof(C1DataGridExtensions), "EditColumns", null);
        /// <summary>
        /// Setting this hooks Enter and double-click on the grid. Both handlers read the command at
        /// event time and do nothing while it is null.
        /// </summary>
        public static readonly DependencyProperty OpenCommandProperty = DependencyProperty.RegisterAttached("OpenCommand", typeof(RoutedUICommand), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null, OpenCommandChanged));
        public static readonly DependencyProperty FilterControlProperty = DependencyProperty.RegisterAttached("FilterControl", typeof(C1TextBoxBase), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null, FilterControlChanged));
        /// <summary>
        /// ExportPath, ExportConverter and ExportConverterParameter are set on a column. For that
        /// column they take precedence over its binding in GetExportValue.
        /// </summary>
        public static readonly DependencyProperty ExportPathProperty = DependencyProperty.RegisterAttached("ExportPath", typeof(PropertyPath), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ExportConverterProperty = DependencyProperty.RegisterAttached("ExportConverter", typeof(IValueConverter), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty ExportConverterParameterProperty = DependencyProperty.RegisterAttached("ExportConverterParameter", typeof(object), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty DragDropProperty = DependencyProperty.RegisterAttached("DragDrop", typeof(C1DataGridDragDrop), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null, DragDropChanged));
        /// <summary>
        /// Holds the ColumnSettings snapshot taken by ReadColumnSettings. Every Read* handler and
        /// ResetColumns compare against it or restore from it.
        /// </summary>
        public static readonly DependencyProperty DefaultColumnSettingsProperty = DependencyProperty.RegisterAttached("DefaultColumnSettings", typeof(ColumnSettings), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// When true, column settings are loaded the next time the grid raises Loaded, using the
        /// parent's settings.
        /// </summary>
        public static readonly DependencyProperty AutoLoadColumnsProperty = DependencyProperty.RegisterAttached("AutoLoadColumns", typeof(bool), typeof(C1DataGridExtensions), new FrameworkPropertyMetadata(false, AutoLoadColumnsChanged));

        /// <summary>
        /// Wraps a fixed default file name in a function so both overloads share one
        /// implementation.
        /// </summary>
        public static CommandBinding AddExporting(this C1DataGrid grid, UISettings settings, string defaultName, Func<IEnumerable<DialogFileType>> extraTypes = null, ExportFileDelegate exportFile = null) => grid.AddExporting(settings, () => defaultName, extraTypes, exportFile);

        public static CommandBinding AddExporting(this C1DataGrid grid, UISettings settings, Func<string> defaultName, Func<IEnumerable<DialogFileType>> extraTypes = null, ExportFileDelegate exportFile = null)
        {
            // Removes any earlier Export binding, so calling this again replaces the handler
            // instead of adding a second one.
            grid.CommandBindings.RemoveWhere(item => item.Command == GeneralCommands.Export);

            var ret = new CommandBinding(GeneralCommands.Export);
            ret.Executed += (sender, e) =>
            {
                Prompt.ShowWaitPointer();
                try
                {
                    // The two built-in types are created anew for each run. The checks below
                    // compare SelectedFileType with these instances by reference, and
                    // caller-supplied types are listed before them.
                    var csvType = new DialogFileType("Comma Separated Values", "csv");
                    var excelType = new DialogFileType("Excel", "xls");
                    var save = new SaveFileDialog(settings, "Export");
                    if (extraTypes != null)
                    {
                        save.FileTypes.AddRange(extraTypes());
                    }
                    save.FileTypes.Add(csvType);
                    save.FileTypes.Add(excelType);
                    var fileName = save.SelectFile(defaultName());

                    // Nothing is exported unless SelectFile returns a non-empty name.
                    if (fileName.IsNotEmpty())
                    {
                        if (save.SelectedFileType == csvType)
                        {
                            grid.ExportToCsv(fileName);
                        }
                        else if (save.SelectedFileType == excelType)
                        {
                            grid.ExportToExcel(fileName);
                        }
                        else if (exportFile != null)
                        {
                            exportFile(save.SelectedFileType, fileName);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Prompt.Warning(ex);
                }
            };
            grid.CommandBindings.Add(ret);
            return ret;
        }

        /// <summary>
        /// Replaces any existing SelectAll binding with one that selects the range from the first
        /// row to the last.
        /// </summary>
        public static void AddSelectAll(this C1DataGrid grid)
        {
            grid.CommandBindings.RemoveWhere(item => item.Command == ApplicationCommands.SelectAll);

            var binding = new CommandBinding(ApplicationCommands.SelectAll);
            binding.CanExecute += (sender, e) =>
            {
                // Starts as false so the command stays disabled before the grid loads and when
                // reading Rows throws.
                e.CanExecute = false;
                if (!grid.IsLoaded)
                {
                    return;
                }
                
                try
                {
                    e.CanExecute = grid.Rows.Count > 0;
                }
                catch (System.Exception ex)
                {
                    Log.Current.Warning(ex);
                    e.CanExecute = false;
                }
            };
            // Runs only after CanExecute reported rows, so First and Last have an element to
            // return.
            binding.Executed += (sender, e) => grid.Selection.Add(grid.Rows.First(), grid.Rows.Last());
            grid.CommandBindings.Add(binding);
        }

        /// <summary>
        /// Parses a sorting string and applies it. In "Date-\tName+", the greedy (.+) captures
        /// everything before the last sign: "Date" descending, then "Name" ascending. Parts with no
        /// sign and names with no matching column are skipped, so an empty string applies nothing.
        /// </summary>
        private static void ApplySorting(C1DataGrid grid, string sorting)
        {
            var first = true;
            foreach (var part in sorting.Split('\t'))
            {
                var sortPart = Regex.Match(part, @"(.+)(\+|-)");
                if (sortPart.Success)
                {
                    var name = sortPart.Groups[1].Value;
                    var direction = sortPart.Groups[2].Value == "+" ? DataGridSortDirection.Ascending : DataGridSortDirection.Descending;
                    var column = grid.Columns.FirstOrDefault(item => item.Name == name);
                    if (column != null)
                    {
                        // The third argument is false only for the first column actually applied,
                        // and true for every later one.
                        grid.SortBy(column, direction, !first);
                        first = false;
                    }
                }
            }
        }

        private static void AutoLoadColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to anything other than a C1DataGrid throws.
            if (!(d is C1DataGrid))
            {
                throw new ArgumentOutOfRangeException("d", "AutoLoadColumns only applies to C1DataGrid");
            }

            var grid = (C1DataGrid)d;
            if (e.NewValue.MakeBool())
            {
                grid.Loaded += AutoLoadColumns_Loaded;
            }
            else
            {
                grid.Loaded -= AutoLoadColumns_Loaded;
            }
        }

        private static void AutoLoadColumns_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (C1DataGrid)sender;
            // Unsubscribes first, so settings are read only on the first load after
            // AutoLoadColumns was set.
            grid.Loaded -= AutoLoadColumns_Loaded;
            grid.ReadColumnSettings(grid.GetParentSettings());
        }

        /// <summary>
        /// Runs on every Loaded of any C1DataGrid once Initialize has been called.
        /// </summary>
        private static void C1DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (C1DataGrid)sender;

            grid.AddSelectAll();
            // C1DataGrid_Unloaded removes these two handlers. Without that, a grid that is loaded
            // again would get each handler twice.
            grid.PreviewMouseRightButtonDown += grid_PreviewMouseRightButtonDown;
            grid.PreviewMouseLeftButtonDown += grid_DeselectOnControlClick;
            foreach (var column in grid.Columns.Cast<DataGridColumn>())
            {
                // Only columns without a filter path are changed: filterable columns reuse their
                // sort path, the rest get "IsDirty". GetExportValue falls back to
                // FilterMemberPath, so this also decides what gets exported for columns without a
                // binding.
                if (column.FilterMemberPath.IsEmpty())
                {
                    if (column.CanUserFilter)
                    {
                        column.FilterMemberPath = column.SortMemberPath;
                    }
                    else
                    {
                        column.FilterMemberPath = "IsDirty";
                    }
                }
            }
            new EditColumnsBinding(grid);
        }

        private static void C1DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            var grid = (C1DataGrid)sender;
            grid.PreviewMouseRightButtonDown -= grid_PreviewMouseRightButtonDown;
            grid.PreviewMouseLeftButtonDown -= grid_DeselectOnControlClick;
        }

        private static void DragDropChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (C1DataGrid)d;

            // The old drag-drop helper is unregistered before the new one registers, so a grid
            // never has both registered at once. A null value on either side is skipped.
            if (e.OldValue != null)
            {
                ((C1DataGridDragDrop)e.OldValue).Unregister(grid);
            }

            if (e.NewValue != null)
            {
                ((C1DataGridDragDrop)e.NewValue).Register(grid);
            }
        }

        /// <summary>
        /// Writes a header line of visible column headers, then one line per row, each ending in
        /// CRLF. WriteAllText replaces any existing file, and each row is then appended in its own
        /// file write.
        /// </summary>
        public static void ExportToCsv(this C1DataGrid grid, string fileName)
        {
            Prompt.ShowWaitPointer();
            var columns = grid.GetVisibleColumns().ToList();
            File.WriteAllText(fileName, columns.Select(item => item.GetExportHeader()).ToCsvLine() + "\r\n");
            foreach (var row in grid.Rows.ToList())
            {
                File.AppendAllText(fileName, columns.Select(item => item.GetExportValue(row)).ToCsvLine() + "\r\n");
            }
        }

        /// <summary>
        /// Fills the first sheet column by column: for each visible column, r restarts at 0, the
        /// header goes to row 0 and values go to rows 1..n. With 2 columns and 3 rows that fills
        /// A1:B4. The book is saved in the BIFF8 format.
        /// </summary>
        public static void ExportToExcel(this C1DataGrid grid, string fileName)
        {
            Prompt.ShowWaitPointer();
            var book = new C1XLBook();
            var sheet = book.Sheets[0];
            var c = 0;
            foreach (var column in grid.GetVisibleColumns())
            {
                var r = 0;
                sheet[r++, c].Value = column.GetExportHeader();
                foreach (var row in grid.Rows.ToList())
                {
                    sheet[r++, c].Value = column.GetExportValue(row);
                }
                c++;
            }
            book.Save(fileName, FileFormat.Biff8);
        }

        private static void FilterControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is C1DataGrid))
            {
                throw new ArgumentOutOfRangeException("d", "FilterControl can only be attached to C1DataGrid");
            }

            var grid = (C1DataGrid)d;
            // Any earlier search behaviour is cleared before a new one is attached, so only one
            // behaviour is active at a time.
            grid.ClearValue(C1FullTextSearchBehavior.FullTextSearchBehaviorProperty);

            var behavior = new C1FullTextSearchBehavior();
            // The behaviour's filter text follows the Text property of the control just assigned.
            // Matches keep the grid's foreground and get no highlight background.
            BindingOperations.SetBinding(behavior, C1FullTextSearchBehavior.FilterProperty, new Binding("Text") { Source = GetFilterControl(grid) });
            behavior.HighlightedBackground = null;
            behavior.HighlightedForeground = grid.Foreground;
            C1FullTextSearchBehavior.SetFullTextSearchBehavior(grid, behavior);

            grid.FilterChanged += grid_FilterChanged;
        }

        public static bool GetAutoLoadColumns(C1DataGrid element)
        {
            return (bool)element.GetValue(AutoLoadColumnsProperty);
        }

        /// <summary>
        /// Builds the sorting string from the current sort state. For example, with Date sorted
        /// descending at index 0 and Name ascending at index 1 it returns "Date-\tName+".
        /// </summary>
        private static string GetColumnSorting(this C1DataGrid grid)
        {
            return
                grid.Columns
                    .Where(item => item.SortState.Direction != DataGridSortDirection.None)
                    .OrderBy(item => item.SortState.Index)
                    .Select(item => item.Name +
                        (item.SortState.Direction == DataGridSortDirection.Ascending ? "+" : "-")
                    ).JoinWith("\t");
        }

        public static ColumnSettings GetDefaultColumnSettings(DependencyObject element)
        {
            return (ColumnSettings)element.GetValue(DefaultColumnSettingsProperty);
        }

        public static C1DataGridDragDrop GetDragDrop(DependencyObject element)
        {
            return (C1DataGridDragDrop)element.GetValue(DragDropProperty);
        }

        public static IValueConverter GetExportConverter(DependencyObject element)
        {
            return (IValueConverter)element.GetValue(ExportConverterProperty);
        }

        public static object GetExportConverterParameter(DependencyObject element)
        {
            return element.GetValue(ExportConverterParameterProperty);
        }

        public static string GetExportHeader(this DataGridColumn column)
        {
            return column.Header.MakeString();
        }

        public static PropertyPath GetExportPath(DependencyObject element)
        {
            return (PropertyPath)element.GetValue(ExportPathProperty);
        }

        /// <summary>
        /// Resolves what to export for one cell. The column's Export* attached properties come
        /// first, then the binding's own path, converter and parameter, and finally
        /// FilterMemberPath, which has no converter. For example, a column bound to "Price" with a
        /// converter exports the converted Price unless ExportPath or ExportConverter overrides it.
        /// A column with no path exports "".
        /// </summary>
        public static string GetExportValue(this DataGridColumn column, DataGridRow row)
        {
            var binding = column as DataGridBoundColumn;
            var path = GetExportPath(column);
            var converter = GetExportConverter(column);
            var parameter = GetExportConverterParameter(column);

            if (binding != null && binding.Binding != null)
            {
                path = path ?? binding.Binding.Path;
                converter = converter ?? binding.Binding.Converter;
                parameter = parameter ?? binding.Binding.ConverterParameter;
            }

            if (path == null && column.FilterMemberPath.IsNotEmpty())
            {
                path = new PropertyPath(column.FilterMemberPath);
            }

            if (path != null)
            {
                return row.DataItem.GetBoundValue(path, converter, parameter).MakeString();
            }
            else
            {
                return "";
            }
        }

        public static C1TextBoxBase GetFilterControl(C1DataGrid element)
        {
            return (C1TextBoxBase)element.GetValue(FilterControlProperty);
        }

        public static RoutedUICommand GetOpenCommand(DependencyObject element)
        {
            return (RoutedUICommand)element.GetValue(OpenCommandProperty);
        }

        /// <summary>
        /// Keeps only visible columns, ordered by DisplayIndex. The result is copied to an array,
        /// so later column changes don't affect an export already in progress.
        /// </summary>
        public static IEnumerable<DataGridColumn> GetVisibleColumns(this C1DataGrid grid)
        {
            return grid.Columns.Where(item => item != null && item.Visibility == Visibility.Visible).OrderBy(item => item != null ? item.DisplayIndex : 0).ToArray();
        }

        /// <summary>
        /// Class handlers apply to every C1DataGrid in the application. Grids that loaded before
        /// this call get nothing until their next Loaded.
        /// </summary>
        public static void Initialize()
        {
            EventManager.RegisterClassHandler(typeof(C1DataGrid), FrameworkElement.LoadedEvent, new RoutedEventHandler(C1DataGrid_Loaded));
            EventManager.RegisterClassHandler(typeof(C1DataGrid), FrameworkElement.UnloadedEvent, new RoutedEventHandler(C1DataGrid_Unloaded));
        }

        private static void OpenCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes again each time the property changes.
            var grid = (C1DataGrid)d;
            grid.KeyDown += grid_KeyDown;
            grid.PreviewMouseDoubleClick += grid_PreviewMouseDoubleClick;
        }

        /// <summary>
        /// Saved keys have the form "&lt;column name&gt;.DisplayIndex". A missing key keeps the
        /// current index. Later reorders delete the key when the column is back at its snapshot
        /// index, and otherwise store the new index.
        /// </summary>
        private static void ReadColumnDisplayIndex(C1DataGrid grid, RegistrySettings settings)
        {
            foreach (var column in grid.Columns.Cast<DataGridColumn>())
            {
                var name = "{0}.DisplayIndex".FormatWith(column.Name);
                column.DisplayIndex = settings.ReadInt(name, column.DisplayIndex);
            }

            grid.ColumnReordered += (sender, e) =>
            {
                var name = "{0}.DisplayIndex".FormatWith(e.Column.Name);
                if (e.Column.DisplayIndex == GetDefaultColumnSettings(grid).DisplayIndexes[e.Column])
                {
                    settings.DeleteValue(name);
                }
                else
                {
                    settings.WriteInt(name, e.Column.DisplayIndex);
                }
            };
        }

        private static void ReadColumnFreezing(C1DataGrid grid, RegistrySettings settings)
        {
            // The default is captured once here. Later changes are compared with this value, not
            // with the snapshot property.
            var defaultValue = GetDefaultColumnSettings(grid).FrozenColumnCount;
            grid.FrozenColumnCount = settings.ReadInt("FrozenColumnCount", defaultValue);
            grid.FrozenColumnCountChanged += (sender, e) =>
            {
                if (e.NewValue == defaultValue)
                {
                    settings.DeleteValue("FrozenColumnCount");
                }
                else
                {
                    settings.WriteInt("FrozenColumnCount", e.NewValue);
                }
            };
        }

        /// <summary>
        /// PrintingExtensions.IsPrintableChanged is a shared event, so each column's handler checks
        /// that the sender is its own column and that the column still belongs to this grid.
        /// </summary>
        private static void ReadColumnPrintable(C1DataGrid grid, RegistrySettings settings)
        {
            foreach (var column in grid.Columns.Cast<DataGridColumn>())
            {
                var name = "{0}.Printable".FormatWith(column.Name);
                column.SetIsPrintable(settings.ReadBoolean(name, column.GetIsPrintable()));
                DependencyPropertyChangedEventHandler printableChanged = (d, e) =>
                {
                    var item = d as DataGridColumn;

                    if ((item == column) && grid.Columns.Contains(item))
                    {
                        var isPrintable = e.NewValue.MakeBool();
                        if (GetDefaultColumnSettings(grid).IsPrintable[item] == isPrintable)
                        {
                            settings.DeleteValue(name);
                        }
                        else
                        {
                            settings.WriteBoolean(name, isPrintable);
                        }
                    }
                };
                PrintingExtensions.IsPrintableChanged += printableChanged;
                // Unloaded detaches the handler from the shared event. Loaded removes it and then
                // adds it again, so repeated loads leave exactly one subscription.
                grid.Unloaded += (sender, e) => PrintingExtensions.IsPrintableChanged -= printableChanged;
                grid.Loaded += (sender, e) =>
                {
                    PrintingExtensions.IsPrintableChanged -= printableChanged;
                    PrintingExtensions.IsPrintableChanged += printableChanged;
                };
            }
        }

        public static void ReadColumnSettings(this C1DataGrid grid, UISettings settings)
        {
            // Does nothing in design mode, so the designer never reads or writes stored settings.
            if (grid.GetIsDesignMode())
            {
                return;
            }

            // A named grid gets a settings scope keyed by its Name, so several grids under the
            // same parent settings don't overwrite each other's keys.
            if (grid.Name.IsNotEmpty())
            {
                settings = new UISettings(settings, grid.Name);
            }

            // Every stored key is built from a column name, so unnamed columns are rejected before
            // anything is read.
            if (grid.Columns.Cast<DataGridColumn>().Any(item => item.Name.IsEmpty()))
            {
                throw new ArgumentOutOfRangeException("grid", "All grid columns must have names");
            }

            // The snapshot must be taken before any stored value is applied. Otherwise the
            // defaults would contain user changes, and resetting or comparing against them would
            // be wrong.
            SetDefaultColumnSettings(grid, new ColumnSettings(grid));

            ReadColumnDisplayIndex(grid, settings);
            ReadColumnWidth(grid, settings);
            ReadColumnVisibility(grid, settings);
            ReadColumnSorting(grid, settings);
            ReadColumnFreezing(grid, settings);
            ReadColumnPrintable(grid, settings);

            grid.SortChanging += (sender, e) => Prompt.ShowWaitPointer();
        }

        /// <summary>
        /// Stored under "Sort". A value that differs from the default is applied immediately only
        /// if the grid already has items. Otherwise it is applied the first time ItemsSource
        /// changes. lastSort is then applied again on every later source change, so a new source
        /// keeps the user's last sort. For example, stored "Date-" with default "Name+" gives Date
        /// descending; sorting back to Name+ deletes the key.
        /// </summary>
        private static void ReadColumnSorting(C1DataGrid grid, RegistrySettings settings)
        {
            var defaultSorting = GetDefaultColumnSettings(grid).Sorting;
            var sorting = settings.ReadString("Sort", "");

            var applied = false;
            if (sorting != defaultSorting && grid.ItemsSource != null)
            {
                ApplySorting(grid, sorting);
                applied = true;
            }

            // An empty stored value falls back to the default, so later sources are sorted by the
            // designed order.
            var lastSort = sorting.IfEmpty(defaultSorting);
            IEnumerable lastSortedItemSource = grid.ItemsSource;
            var itemsSourcePropertyBinding =
                DependencyPropertyDescriptor.FromProperty(C1DataGrid.ItemsSourceProperty, typeof(C1DataGrid));
            itemsSourcePropertyBinding.AddValueChanged(grid, (sender, e) =>
            {
                if (!applied)
                {
                    ApplySorting(grid, sorting);
                    applied = true;
                }

                if (lastSort != null && grid.ItemsSource != null)
                {
                    ApplySorting(grid, lastSort);
                }

                lastSortedItemSource = grid.ItemsSource;
            });

            grid.SortChanged += (sender, e) =>
            {
                // Only sort changes made while ItemsSource is the source last recorded are saved.
                // Sort events raised before the ItemsSource callback records a new source are
                // neither saved nor copied into lastSort.
                if ((grid.ItemsSource != null) && grid.ItemsSource == lastSortedItemSource)
                {
                    var columnSorting = grid.GetColumnSorting();
                    if (columnSorting == defaultSorting)
                    {
                        settings.DeleteValue("Sort");
                    }
                    else
                    {
                        settings.WriteString("Sort", columnSorting);
                    }

                    lastSort = columnSorting;
                }
            };
        }

        private static void ReadColumnVisibility(C1DataGrid grid, RegistrySettings settings)
        {
            foreach (var column in grid.Columns.Cast<DataGridColumn>())
            {
                var name = "{0}.Visible".FormatWith(column.Name);
                // The stored flag defaults to the current visibility and is converted back with
                // ToVisibilityCollapsed. Later visibility changes are compared with the snapshot:
                // a match deletes the key, anything else writes it.
                column.Visibility = settings.ReadBoolean(name, column.Visibility == Visibility.Visible).ToVisibilityCollapsed();
                column.VisibilityChanged += (sender, e) =>
                {
                    var isVisible = ((DataGridColumn)sender).Visibility == Visibility.Visible;
                    if (GetDefaultColumnSettings(grid).Visible[(DataGridColumn)sender] == isVisible)
                    {
                        settings.DeleteValue(name);
                    }
                    else
                    {
                        settings.WriteBoolean(name, isVisible);
                    }
                };
            }
        }

        private static void ReadColumnWidth(C1DataGrid grid, RegistrySettings settings)
        {
            // Loops over the snapshot's columns. A missing key or a stored value of 0 or less
            // keeps the designed width. A positive value becomes a fixed pixel width, so a star or
            // auto width that was saved comes back as pixels.
            foreach (var width in GetDefaultColumnSettings(grid).Widths)
            {
                var name = "{0}.Width".FormatWith(width.Key.Name);
                var value = settings.ReadInt(name, 0);
                if (value > 0)
                {
                    width.Key.Width = new DataGridLength(value);
                }
            }

            grid.ColumnResized += (sender, e) =>
            {
                var name = "{0}.Width".FormatWith(e.Column.Name);
                // A width equal to the snapshot's DataGridLength deletes the key. Otherwise the
                // rendered width is stored truncated to an int, so 153.7 is stored as 153.
                if (e.Column.Width == GetDefaultColumnSettings(grid).Widths[e.Column])
                {
                    settings.DeleteValue(name);
                }
                else
                {
                    settings.WriteInt(name, (int)e.Column.ActualWidth);
                }
            };
        }

        public static void ResetColumns(this C1DataGrid grid)
        {
            var settings = GetDefaultColumnSettings(grid);
            // Does nothing on a grid where ReadColumnSettings never stored a snapshot.
            if (settings != null)
            {
                // Each assignment that raises one of the change events subscribed by
                // ReadColumnSettings reaches a handler that finds the default value and deletes
                // the matching stored key.
                grid.FrozenColumnCount = settings.FrozenColumnCount;
                foreach (var item in settings.DisplayIndexes)
                {
                    item.Key.DisplayIndex = item.Value;
                }
                foreach (var item in settings.Widths)
                {
                    item.Key.Width = item.Value;
                }
                foreach (var item in settings.Visible)
                {
                    item.Key.Visibility = item.Value.ToVisibilityCollapsed();
                }
                foreach (var item in settings.IsPrintable)
                {
                    item.Key.SetIsPrintable(item.Value);
                }
                ApplySorting(grid, settings.Sorting);
            }
        }

        public static void SetAutoLoadColumns(C1DataGrid element, bool value)
        {
            element.SetValue(AutoLoadColumnsProperty, value);
        }

        public static void SetDefaultColumnSettings(DependencyObject element, ColumnSettings value)
        {
            element.SetValue(DefaultColumnSettingsProperty, value);
        }

        public static void SetDragDrop(DependencyObject element, C1DataGridDragDrop value)
        {
            element.SetValue(DragDropProperty, value);
        }

        public static void SetExportConverter(DependencyObject element, IValueConverter value)
        {
            element.SetValue(ExportConverterProperty, value);
        }

        public static void SetExportConverterParameter(DependencyObject element, object value)
        {
            element.SetValue(ExportConverterParameterProperty, value);
        }

        public static void SetExportPath(DependencyObject element, PropertyPath value)
        {
            element.SetValue(ExportPathProperty, value);
        }

        public static void SetFilterControl(C1DataGrid element, C1TextBoxBase value)
        {
            element.SetValue(FilterControlProperty, value);
        }

        public static void SetOpenCommand(DependencyObject element, RoutedUICommand value)
        {
            element.SetValue(OpenCommandProperty, value);
        }

        private static void grid_DeselectOnControlClick(object sender, MouseButtonEventArgs e)
        {
            // Ctrl+click on an already selected row in MultiRow mode removes only that row from
            // the selection. The remaining rows are re-added as single-row ranges after Clear, and
            // the event is marked handled so the grid does not also process the click.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Only acts when the event source is the grid itself.
                var grid = e.Source as C1DataGrid;
                if ((grid != null) && (grid.SelectionMode == DataGridSelectionMode.MultiRow))
                {
                    var point = e.GetPosition(grid);
                    var control = grid.InputHitTest(point);
                    if (control is FrameworkElement)
                    {
                        var fe = (FrameworkElement)control;
                        var rowPresenter = fe.GetAncestorOrSelf<DataGridRowPresenter>();
                        if ((rowPresenter != null) && (rowPresenter.Row != null) && rowPresenter.Row.IsSelected)
                        {
                            var rows = grid.Selection.SelectedRows.ToList();
                            rows.Remove(rowPresenter.Row);
                            grid.Selection.Clear();

                            rows.ForEach(item => grid.Selection.Add(item, item));

                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters again using only visible columns, so a filter on a hidden column no longer
        /// restricts the rows.
        /// </summary>
        private static void grid_FilterChanged(object sender, DataGridFilterChangedEventArgs e)
        {
            var grid = (C1DataGrid)sender;

            var filtering =
                e.NewFilteredColumns
                    .Where(item => item.Column.Visibility == Visibility.Visible)
                    .Select(item => new DataGridColumnValue<DataGridFilterState>(item.Column, item.Column.FilterState))
                    .ToArray();

            grid.FilterBy(filtering);
        }

        private static void grid_KeyDown(object sender, KeyEventArgs e)
        {
            var grid = (C1DataGrid)sender;
            // Enter passes the selected items as an array, with the grid as the command target.
            if ((e != null) && (e.Key == Key.Return) && (GetOpenCommand(grid) != null))
            {
                GetOpenCommand(grid).Execute(grid.SelectedItems.ToArray(), grid);
            }
        }

        /// <summary>
        /// Runs the open command only when the double-click lands inside a row presenter, so
        /// double-clicks on headers or empty space are ignored.
        /// </summary>
        private static void grid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var grid = e.Source as C1DataGrid;
            if ((grid != null) && (GetOpenCommand(grid) != null))
            {
                var point = e.GetPosition(grid);
                var control = grid.InputHitTest(point);
                if (control is FrameworkElement)
                {
                    var fe = (FrameworkElement)control;
                    var rowPresenter = fe.GetAncestorOrSelf<DataGridRowPresenter>();
                    if ((rowPresenter != null) && (rowPresenter.Row != null))
                    {
                        GetOpenCommand(grid).Execute(grid.SelectedItems.ToArray(), grid);
                    }
                }
            }
        }

        private static void grid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = e.Source as C1DataGrid;
            if (grid != null)
            {
                var point = e.GetPosition(grid);
                var control = grid.InputHitTest(point);
                if (control is FrameworkElement)
                {
                    var fe = (FrameworkElement)control;
                    var rowPresenter = fe.GetAncestorOrSelf<DataGridRowPresenter>();
                    var cellPresenter = fe.GetAncestorOrSelf<DataGridCellPresenter>();
                    // Right-clicking a row that is not selected makes it the only selected row and
                    // moves the current cell to the clicked cell, or to null. Right-clicking an
                    // already selected row leaves a multi-row selection as it is.
                    if ((rowPresenter != null) && (rowPresenter.Row != null) && !rowPresenter.Row.IsSelected)
                    {
                        grid.SelectedItem = null;
                        grid.Selection.Clear();
                        grid.Selection.Add(rowPresenter.Row, rowPresenter.Row);
                        grid.CurrentCell = (cellPresenter == null ? null : cellPresenter.Cell);
                    }
                    // The grid takes keyboard focus after any right-click that hit an element
                    // inside it.
                    if (!grid.IsKeyboardFocusWithin)
                    {
                        grid.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Called by AddExporting for any file type other than CSV or Excel, with the chosen type
        /// and path.
        /// </summary>
        public delegate void ExportFileDelegate(DialogFileType fileType, string fileName);
    }
}
