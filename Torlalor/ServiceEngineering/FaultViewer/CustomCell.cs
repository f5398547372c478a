/*
 * Grid data cell that reports no borders, and whose CreateInstance clones through the template
 * constructor so copies stay CustomCell.
 */
using Xceed.Grid ;


namespace Torlalor.ServiceEngineering.FaultViewer
{
	internal class CustomCell : DataCell
	{
		protected CustomCell (CustomCell template):base (template)
		{
		}

		public CustomCell(Column parentColumn):base (parentColumn)
		{
		}

		
		protected  override Cell CreateInstance ()
		{
			return new CustomCell (this);
		}

		

		public override Borders Borders
		{
			get
			{
				return Borders.Empty  ;
			}
		}

	}
}
