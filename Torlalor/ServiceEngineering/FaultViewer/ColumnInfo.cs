/*
 * Holds one grid column's display settings: which column, its value type, visibility, sort
 * direction, alignments and width. The three shorter constructors chain to the full one, which
 * fills in no sort, left horizontal and centered vertical alignment wherever the caller gives
 * none.
 */
using System;

using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.ServiceEngineering.FaultViewer
{    
    /// <summary>
    /// COLUMN INFO CLASS
    /// </summary>
    public class ColumnInfo
    {
        public ColumnName Name;
        public Type Type;
        public Boolean Visible;
        public Xceed.Grid.SortDirection SortDirection;
        public Xceed.Grid.HorizontalAlignment HorizontalAlignment;
        public Xceed.Grid.VerticalAlignment VerticalAlignment;
        public Int32 width;

        /// <summary>
        /// Visible defaults to true here.
        /// </summary>
        public ColumnInfo(ColumnName name, Type type, Int32 width)
            : this(name, type, width, true, Xceed.Grid.SortDirection.None, Xceed.Grid.HorizontalAlignment.Left, Xceed.Grid.VerticalAlignment.Center)
        {
        }

        /// <summary>
        /// Width is stored as 0 here; what a zero width means is left to the code that reads it.
        /// </summary>
        public ColumnInfo(ColumnName name, Type type, Boolean visible)
            : this(name, type, 0, visible, Xceed.Grid.SortDirection.None, Xceed.Grid.HorizontalAlignment.Left, Xceed.Grid.VerticalAlignment.Center)
        {
        }

        /// <summary>
        /// Only the two alignments take defaults here.
        /// </summary>
        public ColumnInfo(ColumnName name, Type type, Int32 width, Boolean visible, Xceed.Grid.SortDirection sortDirection)
            : this(name, type, width, visible, sortDirection, Xceed.Grid.HorizontalAlignment.Left, Xceed.Grid.VerticalAlignment.Center)
        {
        }

        /// <summary>
        /// Every argument is copied into the public fields as given, with no checks, so a null type
        /// or a negative width is kept unchanged.
        /// </summary>
        public ColumnInfo(ColumnName name, Type type, Int32 width, Boolean visible, Xceed.Grid.SortDirection sortDirection, Xceed.Grid.HorizontalAlignment horizontalAlignment, Xceed.Grid.VerticalAlignment verticalAlignment)
        {
            this.Name = name;
            this.Type = type;
            this.Visible = visible;
            this.SortDirection = sortDirection;
            this.HorizontalAlignment = horizontalAlignment;
            this.VerticalAlignment = verticalAlignment;
            this.width = width;
        }
    }
}
