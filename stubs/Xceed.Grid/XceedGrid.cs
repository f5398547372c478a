// STAND-IN for Xceed's grid for Windows Forms (assembly Xceed.Grid), a commercial library that no
// registry serves. A small working grid with only the types and members FaultViewer calls: it keeps
// data rows sorted by the columns' sort directions, draws the visible columns' cells and the rows'
// borders, scrolls the rows that do not fit, and routes the mouse to the cell under it. Written
// from FaultViewer's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Xceed.UI
{
    public enum UIStyle { System }
}

namespace Xceed.Grid
{
    public static class Licenser
    {
        /// <summary>
        /// The key is only stored here and nothing checks it, unlike Xceed's licenser, which
        /// validates it.
        /// </summary>
        public static string LicenseKey { get; set; }
    }

    public enum AutoHeightMode { Visible }
    public enum AutoWidthMode { Visible }
    public enum VisualGridElementState { Normal }
    public enum SortDirection { None, Ascending, Descending }
    public enum HorizontalAlignment { Left, Center }
    public enum VerticalAlignment { Center }

    public struct Borders
    {
        public static readonly Borders Empty = new Borders(0, 0, 0, 0);

        public Borders(int left, int top, int right, int bottom) : this()
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
    }

    public class GridPaintEventArgs : EventArgs
    {
        public GridPaintEventArgs(Graphics graphics, Rectangle displayRectangle, Rectangle clientRectangle)
        {
            Graphics = graphics; DisplayRectangle = displayRectangle; ClientRectangle = clientRectangle;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle DisplayRectangle { get; private set; }
        public Rectangle ClientRectangle { get; private set; }
    }

    public class VisualStyle
    {
        public Color ForeColor { get; set; }
    }

    public class Column
    {
        internal GridControl grid;

        public Column(string fieldName, Type dataType)
        {
            FieldName = fieldName; DataType = dataType; Visible = true; Width = 75;
        }

        public string FieldName { get; private set; }
        public Type DataType { get; private set; }
        public bool Visible { get; set; }
        public SortDirection SortDirection { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public int Width { get; set; }
        public int Index { get { return grid == null ? -1 : grid.Columns.IndexOf(this); } }
    }

    public class ColumnList : IEnumerable<Column>
    {
        private readonly List<Column> columns = new List<Column>();
        private readonly GridControl grid;

        internal ColumnList(GridControl grid) { this.grid = grid; }

        public int Count { get { return columns.Count; } }
        public Column this[int index] { get { return columns[index]; } }
        public Column this[string fieldName] { get { return columns.FirstOrDefault(c => c.FieldName == fieldName); } }

        public void Add(Column column)
        {
            column.grid = grid;
            columns.Add(column);
        }

        internal int IndexOf(Column column) { return columns.IndexOf(column); }
        public IEnumerator<Column> GetEnumerator() { return columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Row
    {
        internal GridControl grid;
        private int height = 20;

        public bool CanBeSelected { get; set; }
        public int Height { get { return height; } set { height = value; } }
        public virtual Borders Borders { get { return Borders.Empty; } }
        public GridControl GridControl { get { return grid; } }
        public int Index { get { return grid == null ? -1 : grid.DataRows.IndexOf(this as DataRow); } }

        protected virtual Row CreateInstance() { throw new NotSupportedException(); }
        internal Row CloneRow() { return CreateInstance(); }

        public virtual int GetFittedHeight(AutoHeightMode mode) { return height; }

        protected virtual void PaintBorders(GridPaintEventArgs e) { }
        internal void DoPaintBorders(GridPaintEventArgs e) { PaintBorders(e); }
    }

    public class GroupByRow : Row, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ColumnManagerRow : Row, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class CellList : IEnumerable<Cell>
    {
        private readonly List<Cell> cells = new List<Cell>();

        public int Count { get { return cells.Count; } }
        public Cell this[int index] { get { return cells[index]; } }
        public Cell this[string fieldName] { get { return cells.FirstOrDefault(c => c.ParentColumn.FieldName == fieldName); } }

        internal void Add(Cell cell) { cells.Add(cell); }
        public IEnumerator<Cell> GetEnumerator() { return cells.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DataRow : Row, ISupportInitialize
    {
        private readonly CellList cells = new CellList();

        public DataRow() { }

        protected DataRow(DataRow template)
        {
            CanBeSelected = template.CanBeSelected;
            Height = template.Height;
        }

        public CellList Cells { get { return cells; } }

        protected override Row CreateInstance() { return new DataRow(this); }

        protected virtual Cell CreateCell(Column parentColumn) { return new DataCell(parentColumn); }

        internal void AddCell(Column column)
        {
            Cell cell = CreateCell(column);
            cell.ParentRow = this;
            cells.Add(cell);
        }

        public override int GetFittedHeight(AutoHeightMode mode)
        {
            int fitted = 0;
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                foreach (Cell cell in cells.Where(c => c.ParentColumn.Visible))
                {
                    fitted = Math.Max(fitted, cell.FittedHeight(mode, cell.ParentColumn.Width, graphics));
                }
            }
            return fitted + Borders.Top + Borders.Bottom;
        }

        public void BeginEdit() { }

        /// <summary>A new row joins the grid here; an edited one takes its place in the sort order again.</summary>
        public void EndEdit()
        {
            if (grid != null)
            {
                grid.DataRows.Place(this);
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class DataRowList : IEnumerable<DataRow>
    {
        private readonly List<DataRow> rows = new List<DataRow>();
        private readonly GridControl grid;

        internal DataRowList(GridControl grid) { this.grid = grid; }

        public int Count { get { return rows.Count; } }
        public DataRow this[int index] { get { return rows[index]; } }

        /// <summary>A new row built from the grid's template, in edit until EndEdit adds it.</summary>
        public DataRow AddNew()
        {
            DataRow row = (DataRow)grid.DataRowTemplate.CloneRow();
            row.grid = grid;
            foreach (Column column in grid.Columns)
            {
                row.AddCell(column);
            }
            return row;
        }

        public void RemoveAt(int index)
        {
            rows.RemoveAt(index);
            grid.Invalidate();
        }

        public void Clear()
        {
            rows.Clear();
            grid.Invalidate();
        }

        internal int IndexOf(DataRow row) { return rows.IndexOf(row); }

        /// <summary>Puts the row after every row that does not sort after it.</summary>
        internal void Place(DataRow row)
        {
            rows.Remove(row);
            int index = rows.Count;
            while (index > 0 && Compare(rows[index - 1], row) > 0)
            {
                index--;
            }
            rows.Insert(index, row);
            grid.Invalidate();
        }

        private int Compare(DataRow a, DataRow b)
        {
            foreach (Column column in grid.Columns.Where(c => c.SortDirection != SortDirection.None))
            {
                IComparable x = a.Cells[column.Index].Value as IComparable;
                object y = b.Cells[column.Index].Value;
                int result = x == null ? (y == null ? 0 : -1) : (y == null ? 1 : x.CompareTo(y));
                if (result != 0)
                {
                    return column.SortDirection == SortDirection.Ascending ? result : -result;
                }
            }
            return 0;
        }

        public IEnumerator<DataRow> GetEnumerator() { return rows.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class RowList
    {
        private readonly List<Row> rows = new List<Row>();

        /// <summary>
        /// Rows added here are only stored and never drawn, so no column headers or group-by area
        /// appear, unlike Xceed's grid, which shows its fixed header rows above the data rows.
        /// </summary>
        public void Add(Row row) { rows.Add(row); }
        public void Clear() { rows.Clear(); }
    }

    public class RowSelectorPane
    {
        /// <summary>
        /// Setting this changes nothing here, because the stub draws no row selector pane; Xceed's
        /// grid shows one beside the rows while it is visible.
        /// </summary>
        public bool Visible { get; set; }
    }

    public abstract class Cell
    {
        private Font font;

        protected Cell(Column parentColumn) { ParentColumn = parentColumn; }

        protected Cell(Cell template)
        {
            ParentColumn = template.ParentColumn;
            BackColor = template.BackColor;
            font = template.font;
        }

        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;

        public Column ParentColumn { get; private set; }
        public DataRow ParentRow { get; internal set; }
        public GridControl GridControl { get { return ParentRow == null ? null : ParentRow.GridControl; } }
        public object Value { get; set; }
        public object Tag { get; set; }
        public Color BackColor { get; set; }
        public Font Font { get { return font ?? (GridControl == null ? Control.DefaultFont : GridControl.Font); } set { font = value; } }
        public virtual Borders Borders { get { return Borders.Empty; } }
        protected virtual bool DefaultCanBeCurrent { get { return true; } }

        protected virtual Cell CreateInstance() { throw new NotSupportedException(); }

        public string GetDisplayText() { return Value == null ? "" : Value.ToString(); }

        public VisualStyle GetDisplayVisualStyle(VisualGridElementState state)
        {
            return new VisualStyle { ForeColor = GridControl == null ? Control.DefaultForeColor : GridControl.ForeColor };
        }

        public void Invalidate()
        {
            if (GridControl != null)
            {
                GridControl.Invalidate();
            }
        }

        public Point PointToScreen(Point point) { return GridControl.PointToScreen(point); }
        public Point PointToClient(Point point) { return GridControl.PointToClient(point); }
        public Rectangle RectangleToScreen(Rectangle rectangle) { return GridControl.RectangleToScreen(rectangle); }

        /// <summary>Draws the value: an image centred, anything else as text in the column's alignment.</summary>
        protected virtual void PaintForeground(GridPaintEventArgs e)
        {
            Image image = Value as Image;
            Rectangle rect = e.DisplayRectangle;
            if (image != null)
            {
                e.Graphics.DrawImage(image, rect.Left + (rect.Width - image.Width) / 2, rect.Top + (rect.Height - image.Height) / 2, image.Width, image.Height);
            }
            else
            {
                using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center })
                using (Brush brush = new SolidBrush(GetDisplayVisualStyle(VisualGridElementState.Normal).ForeColor))
                {
                    format.Alignment = ParentColumn.HorizontalAlignment == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
                    e.Graphics.DrawString(GetDisplayText(), Font, brush, rect, format);
                }
            }
        }

        protected virtual int GetFittedDisplayHeight(AutoHeightMode mode, int cellDisplayWidth, Graphics graphics, bool printing)
        {
            Image image = Value as Image;
            return image != null ? image.Height + 4 : (int)Math.Ceiling(graphics.MeasureString(GetDisplayText(), Font, Math.Max(cellDisplayWidth, 1)).Height) + 4;
        }

        protected virtual int GetFittedDisplayWidth(AutoWidthMode mode, Graphics graphics, bool printing)
        {
            Image image = Value as Image;
            return image != null ? image.Width + 4 : (int)Math.Ceiling(graphics.MeasureString(GetDisplayText(), Font).Width) + 4;
        }

        protected virtual void OnMouseDown(MouseEventArgs e) { }
        protected virtual void OnMouseUp(MouseEventArgs e) { }
        protected virtual void OnClick(EventArgs e) { }

        internal int FittedHeight(AutoHeightMode mode, int width, Graphics graphics) { return GetFittedDisplayHeight(mode, width, graphics, false); }
        internal void Paint(GridPaintEventArgs e) { PaintForeground(e); }
        internal void MouseDown(MouseEventArgs e) { OnMouseDown(e); }
        internal void MouseUp(MouseEventArgs e) { OnMouseUp(e); }
        internal void Click(MouseEventArgs e) { OnClick(e); }
        internal void Enter() { if (MouseEnter != null) MouseEnter(this, EventArgs.Empty); }
        internal void Leave() { if (MouseLeave != null) MouseLeave(this, EventArgs.Empty); }
    }

    public class DataCell : Cell
    {
        public DataCell(Column parentColumn) : base(parentColumn) { }
        protected DataCell(DataCell template) : base(template) { }
        protected override Cell CreateInstance() { return new DataCell(this); }
    }

    public class GridControl : Control, ISupportInitialize
    {
        private readonly DataRowList dataRows;
        private readonly ColumnList columns;
        private readonly VScrollBar scrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false, SmallChange = 20 };
        private Cell hovered, pressed;

        public GridControl()
        {
            dataRows = new DataRowList(this);
            columns = new ColumnList(this);
            FixedHeaderRows = new RowList();
            RowSelectorPane = new RowSelectorPane();
            DataRowTemplate = new DataRow();
            BackColor = SystemColors.Window;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            scrollBar.ValueChanged += delegate
            {
                Invalidate();
                // The rows moved under a still pointer.
                Point pointer = PointToClient(MousePosition);
                if (ClientRectangle.Contains(pointer)) Hover(pointer);
            };
            Controls.Add(scrollBar);
        }

        /// <summary>
        /// AllowCellNavigation, ShowFocusRectangle and UIStyle are only stored and never read. The
        /// stub has no current cell, keyboard navigation or focus rectangle, which Xceed's grid
        /// provides.
        /// </summary>
        public bool AllowCellNavigation { get; set; }
        public DataRow DataRowTemplate { get; set; }
        public RowList FixedHeaderRows { get; private set; }
        public bool ShowFocusRectangle { get; set; }
        public Xceed.UI.UIStyle UIStyle { get; set; }
        public DataRowList DataRows { get { return dataRows; } }
        public ColumnList Columns { get { return columns; } }
        public RowSelectorPane RowSelectorPane { get; private set; }

        public void UpdateDetailGrids() { Invalidate(); }
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>Each visible cell with its rectangle, row by row from the top.</summary>
        private IEnumerable<KeyValuePair<Cell, Rectangle>> LayoutCells(Action<DataRow, Rectangle> eachRow = null)
        {
            int top = -scrollBar.Value;
            int width = ClientSize.Width - (scrollBar.Visible ? scrollBar.Width : 0);
            foreach (DataRow row in dataRows)
            {
                Borders borders = row.Borders;
                Rectangle content = new Rectangle(borders.Left, top + borders.Top, width - borders.Left - borders.Right, row.Height - borders.Top - borders.Bottom);
                int left = content.Left;
                foreach (Cell cell in row.Cells.Where(c => c.ParentColumn.Visible))
                {
                    yield return new KeyValuePair<Cell, Rectangle>(cell, new Rectangle(left, content.Top, cell.ParentColumn.Width, content.Height));
                    left += cell.ParentColumn.Width;
                }
                if (eachRow != null)
                {
                    eachRow(row, content);
                }
                top += row.Height;
            }
        }

        /// <summary>Shows the scrollbar while the data rows are taller than the client area, over their whole height.</summary>
        private void UpdateScrollBar()
        {
            int height = dataRows.Sum(r => r.Height);
            int page = Math.Max(ClientSize.Height, 1);
            scrollBar.Visible = height > page;
            scrollBar.Maximum = Math.Max(height - 1, 0);
            scrollBar.LargeChange = page;
            ScrollTo(scrollBar.Value);
        }

        /// <summary>Moves the rows to the offset, kept between the first row and the last page.</summary>
        private void ScrollTo(int value)
        {
            scrollBar.Value = Math.Max(0, Math.Min(value, scrollBar.Maximum + 1 - scrollBar.LargeChange));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            ScrollTo(scrollBar.Value - e.Delta / 120 * 3 * scrollBar.SmallChange);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            UpdateScrollBar();
            e.Graphics.Clear(BackColor);
            foreach (KeyValuePair<Cell, Rectangle> cell in LayoutCells((row, content) =>
            {
                e.Graphics.SetClip(new Rectangle(0, content.Top - row.Borders.Top, ClientSize.Width, row.Height));
                row.DoPaintBorders(new GridPaintEventArgs(e.Graphics, content, content));
                e.Graphics.ResetClip();
            }))
            {
                e.Graphics.SetClip(cell.Value);
                if (!cell.Key.BackColor.IsEmpty)
                {
                    using (Brush brush = new SolidBrush(cell.Key.BackColor))
                    {
                        e.Graphics.FillRectangle(brush, cell.Value);
                    }
                }
                cell.Key.Paint(new GridPaintEventArgs(e.Graphics, cell.Value, cell.Value));
                e.Graphics.ResetClip();
            }
        }

        private Cell CellAt(Point point)
        {
            return LayoutCells().Where(c => c.Value.Contains(point)).Select(c => c.Key).FirstOrDefault();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Hover(e.Location);
        }

        private void Hover(Point location)
        {
            Cell cell = CellAt(location);
            if (cell != hovered)
            {
                if (hovered != null) hovered.Leave();
                hovered = cell;
                if (hovered != null)
                {
                    hovered.Enter();
                    // Each cell is entered as the control anew, so a tooltip its handler set shows.
                    base.OnMouseEnter(EventArgs.Empty);
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (hovered != null) hovered.Leave();
            hovered = null;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            pressed = CellAt(e.Location);
            if (pressed != null) pressed.MouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Cell cell = CellAt(e.Location);
            if (cell != null)
            {
                cell.MouseUp(e);
                if (cell == pressed) cell.Click(e);
            }
            pressed = null;
        }
    }
}
