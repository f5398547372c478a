/*
 * Grid cell that draws a ButtonInfo value as a push button: a raised or pushed frame, one of three
 * images and a localized reset caption. A left click raises the ButtonInfo's Click. Value must be
 * a ButtonInfo, which CustomRow ensures by creating this cell only for ButtonInfo columns. Mouse
 * down and mouse up force an immediate repaint, so the pushed look follows the left button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torlalor.FaultViewer.LocaleService;
using Xceed.Grid;

namespace Torlalor.ServiceEngineering.FaultViewer
{
	internal class ButtonDataCell : DataCell
	{
		protected ButtonDataCell(ButtonDataCell template) : base(template) {}

		public ButtonDataCell(Column parentColumn) : base(parentColumn)
		{
		}
  
		/// <summary>
		/// The grid clones cells through this method, and returning a ButtonDataCell keeps the
		/// copies drawing as buttons.
		/// </summary>
		protected override Cell CreateInstance()
		{
			return new ButtonDataCell(this);
		}
  
		protected override void PaintForeground(GridPaintEventArgs e)
		{	
			if (((ButtonInfo)Value).Visible)
			{
				Rectangle rect = e.DisplayRectangle;
				// Centres a 32 by 32 area in screen coordinates. For a 100 by 60 cell the insets
				// are 34 left and right, 12 top and 14 bottom because of the extra -2, which gives
				// a 32 by 34 image rectangle.
				int ImageWidth = 32, ImageHeight = 32;
				Point LocationTopLeft = new Point();
				Point LocationBottomRight = new Point();
				LocationTopLeft = PointToScreen(new Point(rect.Left, rect.Top));
				LocationBottomRight = PointToScreen(new Point(rect.Right, rect.Bottom));
				int RectWidth = LocationBottomRight.X - LocationTopLeft.X;
				int RectHeight = LocationBottomRight.Y - LocationTopLeft.Y;
				LocationTopLeft.X = LocationTopLeft.X + (RectWidth - ImageWidth) / 2;
				LocationTopLeft.Y = LocationTopLeft.Y + (RectHeight - ImageHeight) / 2 - 2;
				LocationBottomRight.X = LocationBottomRight.X - (RectWidth - ImageWidth) / 2;
				LocationBottomRight.Y = LocationBottomRight.Y - (RectHeight - ImageHeight) / 2;
				LocationTopLeft = PointToClient(LocationTopLeft);
				LocationBottomRight = PointToClient(LocationBottomRight);
				rect.Location = LocationTopLeft;
				rect.Size = new Size(LocationBottomRight.X - LocationTopLeft.X, LocationBottomRight.Y - LocationTopLeft.Y);
				Rectangle container = rect;
				// The frame is the image area grown by 10 pixels on every side. The image itself
				// is then moved up 4 pixels inside it, keeping its size.
				container.Inflate(10, 10);
				LocationTopLeft.Y -= 4;
				rect.Location = LocationTopLeft;
				Rectangle textRect = container;
				Point textPoint = new Point();
				// The caption origin starts at the frame's bottom-left corner. The pushed state
				// moves it 5 right and 17 up instead of 4 and 18, one pixel further down-right, so
				// it looks pressed.
				textPoint = PointToScreen(new Point(textRect.Left, textRect.Bottom));
				if (Control.MouseButtons == MouseButtons.Left)
				{
					// The pushed look shows only while the left button is held with the pointer
					// inside this cell and the button is enabled. A disabled button keeps the
					// raised frame and shows its disabled image.
					if (RectangleToScreen(e.ClientRectangle).Contains(Control.MousePosition))
					{
						if (((ButtonInfo)Value).Enable)
						{
							textPoint.X = textPoint.X + 5;
							textPoint.Y = textPoint.Y - 17;
							ControlPaint.DrawButton(e.Graphics, container, ButtonState.Pushed);
							e.Graphics.DrawImage(((ButtonInfo)Value).BackImagePressed, rect);
						}
						else
						{
							textPoint.X = textPoint.X + 4;
							textPoint.Y = textPoint.Y - 18;
							ControlPaint.DrawButton(e.Graphics, container, ButtonState.Normal);
							e.Graphics.DrawImage(((ButtonInfo)Value).BackImageDisable, rect);
						}
					}
					else
					{
						textPoint.X = textPoint.X + 4;
						textPoint.Y = textPoint.Y - 18;
						ControlPaint.DrawButton(e.Graphics, container, ButtonState.Normal);
						if (((ButtonInfo)Value).Enable)
						{
							e.Graphics.DrawImage(((ButtonInfo)Value).BackImageUnpressed, rect);
						}
						else
						{
							e.Graphics.DrawImage(((ButtonInfo)Value).BackImageDisable, rect);
						}
					}
				}
				else
				{
					textPoint.X = textPoint.X + 4;
					textPoint.Y = textPoint.Y - 18;
					ControlPaint.DrawButton(e.Graphics, container, ButtonState.Normal);
					if (((ButtonInfo)Value).Enable)
					{
						e.Graphics.DrawImage(((ButtonInfo)Value).BackImageUnpressed, rect);
					}
					else
					{
						e.Graphics.DrawImage(((ButtonInfo)Value).BackImageDisable, rect);
					}
				}
				SolidBrush brush = null;
				if (((ButtonInfo)Value).Enable)
				{
					brush = new SolidBrush(GetDisplayVisualStyle(VisualGridElementState.Normal).ForeColor);
				}
				else
				{
					brush = new SolidBrush(Color.Gray);
				}
				textPoint = PointToClient(textPoint);
				textRect.X = textPoint.X;
				textRect.Y = textPoint.Y;
				// The caption box is the frame's size placed at the shifted origin, and drawing is
				// skipped when that box has no area.
				if (textRect.Height > 0 && textRect.Width > 0)
				{
					using (Font f = new Font(FontFamily.GenericSansSerif,10F,FontStyle.Bold))
					{
						e.Graphics.DrawString(LocaleManager.GetString(ResourceKey.FvReset), f,brush, textRect);
					}
				}
				brush.Dispose();
			}
		}
  
		public override Borders Borders
		{
			get
			{
				return Borders.Empty;
			}
		}

		protected override bool DefaultCanBeCurrent
		{
			get
			{
				// False, so this cell is never made the current cell.
				return false;
			}
		}
  
		protected override int GetFittedDisplayHeight(AutoHeightMode mode, int cellDisplayWidth, Graphics graphics, bool printing)
		{
			// Fits the cell to the larger of the pressed and unpressed images plus 4 pixels of
			// margin.
			return (Math.Max(((ButtonInfo)Value).BackImagePressed.Height,((ButtonInfo)Value).BackImageUnpressed.Height)+4);
		}

		protected override int GetFittedDisplayWidth(AutoWidthMode mode, Graphics graphics, bool printing)
		{
			return (Math.Max(((ButtonInfo)Value).BackImagePressed.Width,((ButtonInfo)Value).BackImageUnpressed.Width)+4);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (((ButtonInfo)Value).Visible)
			{
				if (((ButtonInfo)Value).Enable)
				{
					Invalidate();
					GridControl.Update();
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (((ButtonInfo)Value).Visible)
			{
				if (((ButtonInfo)Value).Enable)
				{
					Invalidate();
					GridControl.Update();
				}
			}
		}

		protected override void OnClick(EventArgs e)
		{
			// The cast assumes the grid passes MouseEventArgs. Only a left click on a visible,
			// enabled button raises the ButtonInfo's Click.
			MouseEventArgs mouseEventArgs = (MouseEventArgs) e;
			if (((ButtonInfo)Value).Visible)
			{
				if (((ButtonInfo)Value).Enable)
				{
					if(mouseEventArgs.Button == MouseButtons.Left)
						((ButtonInfo)Value).RaiseClickEvent();
				}
			}
		}
	}
}
