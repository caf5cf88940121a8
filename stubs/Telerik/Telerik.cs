// Stand-in for Telerik UI for WPF: the controls, grid types, rich-text document and image types
// that Print2Fax names, as plain WPF classes with the members it calls. Mapped to the Telerik
// XAML namespace so the views compile unchanged. Images are read with WPF's own decoders, HTML is
// kept as the document's text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.Model;
using Telerik.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class RadComboBox : ComboBox
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadListBox : ListBox
    {
    }

    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(object), typeof(RadWatermarkTextBox));

        /// <summary>
        /// The watermark is stored but never shown, unlike Telerik, which displays it while the box
        /// is empty.
        /// </summary>
        public object WatermarkContent
        {
            get { return GetValue(WatermarkContentProperty); }
            set { SetValue(WatermarkContentProperty, value); }
        }
    }

    /// <summary>
    /// A masked text box: Password holds the text, PasswordChanged is raised on every change.
    /// </summary>
    public class RadPasswordBox : RadWatermarkTextBox
    {
        public static readonly RoutedEvent PasswordChangedEvent =
            EventManager.RegisterRoutedEvent("PasswordChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RadPasswordBox));

        /// <summary>
        /// Password is the Text of a plain TextBox, so what is typed is shown unmasked, unlike
        /// Telerik's password box.
        /// </summary>
        public string Password
        {
            get { return Text; }
            set { Text = value; }
        }

        public event RoutedEventHandler PasswordChanged
        {
            add { AddHandler(PasswordChangedEvent, value); }
            remove { RemoveHandler(PasswordChangedEvent, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            RaiseEvent(new RoutedEventArgs(PasswordChangedEvent, this));
        }
    }

    /// <summary>
    /// Shows its document's text.
    /// </summary>
    public class RadRichTextBox : ContentControl
    {
        private RadDocument document;

        public RadDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                // The text is shown as is in a read-only text block, without formatting or
                // editing, unlike Telerik's rich text editor.
                Content = new ScrollViewer { Content = new TextBlock { Text = value?.Text, TextWrapping = TextWrapping.Wrap } };
            }
        }
    }

    /// <summary>
    /// Shows its image.
    /// </summary>
    public class RadImageEditor : ContentControl
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(RadBitmap), typeof(RadImageEditor),
                new PropertyMetadata(null, (d, e) => ((RadImageEditor)d).Content = new Image { Source = (e.NewValue as RadBitmap)?.Bitmap }));

        public RadBitmap Image
        {
            get { return (RadBitmap)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }

    public class GridViewColumn : FrameworkContentElement
    {
        public object Header { get; set; }

        public DataTemplate CellTemplate { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public BindingBase DataMemberBinding { get; set; }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
    }

    /// <summary>
    /// The grid: rows are the items of ItemsSource, shown in a WPF DataGrid with the columns
    /// given; selection is kept as cells.
    /// </summary>
    [ContentProperty("Columns")]
    public class GridViewDataControl : ContentControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(GridViewDataControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public GridViewDataControl()
        {
            // The grid is built once, on first load, so columns added later are not shown, unlike
            // Telerik, which follows changes to its columns.
            Loaded += (sender, e) => Content = Content ?? BuildGrid();
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private DataGrid BuildGrid()
        {
            var grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            grid.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            foreach (GridViewColumn column in Columns)
            {
                var dataColumn = column as GridViewDataColumn;
                grid.Columns.Add(dataColumn?.DataMemberBinding != null
                    ? new DataGridTextColumn { Header = column.Header, Binding = dataColumn.DataMemberBinding }
                    : (DataGridColumn)new DataGridTemplateColumn { Header = column.Header, CellTemplate = column.CellTemplate });
            }

            return grid;
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GridViewDataControl));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// AutoGenerateColumns is never read: the grid always shows only the declared columns,
        /// unlike Telerik, which generates columns from the items when it is true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }

        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        public DataItemCollection Items => new DataItemCollection(ItemsSource);

        /// <summary>
        /// SelectedCells and SelectedItems change only through SelectAll and SelectCellRegion, not
        /// through clicks in the grid, unlike Telerik, which updates them as the user selects.
        /// </summary>
        public ObservableCollection<GridViewCellInfo> SelectedCells { get; } = new ObservableCollection<GridViewCellInfo>();

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public void SelectAll()
        {
            var items = Items;
            SelectedItems.Clear();
            foreach (object item in items) SelectedItems.Add(item);
            SelectCells(0, 0, Columns.Count, items.Count);
        }

        protected void SelectCells(int column, int row, int columnCount, int rowCount)
        {
            SelectedCells.Clear();
            var items = Items;
            for (int r = row; r < row + rowCount && r < items.Count; r++)
                for (int c = column; c < column + columnCount && c < Columns.Count; c++)
                    SelectedCells.Add(new GridViewCellInfo(items[r], Columns[c]));
        }
    }

    public class RadGridView : GridViewDataControl
    {
        public void SelectCellRegion(CellRegion region)
        {
            SelectCells(region.Left, region.Top, region.Width, region.Height);
        }
    }

    public class GridViewCellInfo
    {
        public GridViewCellInfo(object item, GridViewColumn column)
        {
            Item = item;
            Column = column;
        }

        public object Item { get; }

        public GridViewColumn Column { get; }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewRow : Control
    {
        public object Item { get; set; }

        public GridViewDataControl GridViewDataControl { get; set; }
    }

    public struct CellRegion
    {
        public CellRegion(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int Left { get; }

        public int Top { get; }

        public int Width { get; }

        public int Height { get; }
    }
}

namespace Telerik.Windows.Data
{
    public class DataItemCollection : IEnumerable
    {
        private readonly List<object> items;

        public DataItemCollection(IEnumerable source)
        {
            items = source == null ? new List<object>() : source.Cast<object>().ToList();
        }

        public int Count => items.Count;

        public object this[int index] => items[index];

        public int IndexOf(object item) => items.IndexOf(item);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Telerik.Windows.Documents.Model
{
    public class RadDocument
    {
        public string Text { get; set; }
    }
}

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    public class HtmlFormatProvider
    {
        public RadDocument Import(string html)
        {
            // The HTML is kept as raw text with its markup, unlike Telerik, which parses it into a
            // formatted document.
            return new RadDocument { Text = html };
        }

        public RadDocument Import(byte[] html)
        {
            return Import(System.Text.Encoding.Default.GetString(html));
        }
    }
}

namespace Telerik.Windows.Media.Imaging
{
    public class RadBitmap
    {
        public RadBitmap(BitmapSource bitmap)
        {
            Bitmap = bitmap;
        }

        public BitmapSource Bitmap { get; }
    }
}

namespace Telerik.Windows.Media.Imaging.FormatProviders
{
    public interface IImageFormatProvider
    {
        RadBitmap Import(Stream stream);
    }

    /// <summary>
    /// Reads any image WPF can decode (the captured pages are TIF).
    /// </summary>
    public class PngFormatProvider : IImageFormatProvider
    {
        public RadBitmap Import(Stream stream)
        {
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            return new RadBitmap(frame);
        }
    }
}
