/*
 * Grid row that creates button cells for ButtonInfo columns and plain borderless cells otherwise,
 * and draws a black line below itself.
 */
using System;
using Xceed.Grid ;
using System.Drawing ;      
using System.Windows.Forms;  
namespace Torlalor.ServiceEngineering.FaultViewer
{
		internal class CustomRow : DataRow
		{
		/// <summary>
		/// Shared by all rows, and its Bottom value sets the height of the black line drawn under
		/// each row.
		/// </summary>
		private static Xceed.Grid.Borders myBorder = new Xceed.Grid.Borders(0,0,0,2);

		public CustomRow():base()
		{

		}
		protected CustomRow (CustomRow template):base(template) {}

		protected override Xceed.Grid.Row CreateInstance ()
		{
			return new CustomRow (this);
		}

		protected override  Cell CreateCell (Column parentColumn)
		{
			if ( parentColumn.DataType.Equals(typeof(ButtonInfo)) )
			{
				return new ButtonDataCell (parentColumn);
			}
			else
			{
				return new CustomCell (parentColumn);
			}
		}

	   
		public override Borders Borders
		{
			get
			{
				return myBorder ;
			}
		}

		protected override void PaintBorders(GridPaintEventArgs e)
		{
			base.PaintBorders (e) ;
			using ( SolidBrush Brush = new SolidBrush(Color.Black))
			{                            
				Rectangle rect = e.DisplayRectangle;     
				  // Painted after the base borders, so this black band starting at the row's
				  // bottom edge lies over them.
				  e.Graphics.FillRectangle ( Brush, rect.Left, rect.Bottom, rect.Width, myBorder.Bottom)  ;
			}
			  
		}
	}
}
