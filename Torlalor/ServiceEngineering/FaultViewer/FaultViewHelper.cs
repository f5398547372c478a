/*
 * Displays scanned devices and their faults in an Xceed grid. Each fault update drops every row
 * carrying the device's address, then adds one device row and one row per fault, active faults
 * first. Rows are filled through the shared currentRow cursor, which addNewRow, GetCell and the
 * mouse-over handlers all move, and cells are addressed by ColumnName's integer value.
 * UpdateFaultCounts must run before any row is built, because the text, color and row builders
 * read its counts. A hidden column marks each row as device (2), active fault (1) or inactive
 * fault (0), and the tooltips choose their text from that mark.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;
using Xceed.Grid;
using System.Windows.Forms;
using System.Resources;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Torlalor.FaultViewer.LocaleService;
using Torlalor.ServiceEngineering.FaultProcessing;

namespace Torlalor.ServiceEngineering.FaultViewer
{
	/// <summary>
	/// This class implements the FaultView functions that work with an Xceed grid
	/// control to display faults and the device information for those faults.
	/// </summary>
    public class FaultViewHelper
    {
        //Constants
        private const Int32 imageSizeX = 52;
        /// <summary>
        /// Every image taken from the resources is stretched to imageSizeX by imageSizeY pixels,
        /// and imageSizeX is also the width of most columns, so changing it changes the layout as
        /// well as the icons.
        /// </summary>
        private const Int32 imageSizeY = 52;
        /// <summary>
        /// Used by the Xceed grid control to format the Description 
        /// column font size
        /// </summary>
        private const Single gridFontSize = 18.0f;

        //Datamembers
	    private Boolean flagInactiveFault = false;
        /// <summary>
        /// The grid that holds all rows and columns; its columns are built once in the constructor,
        /// and its data rows are removed and added again for each device update.
        /// </summary>
        GridControl grid;
        /// <summary>
        /// One ButtonInfo instance shared by every fault row, built with address UInt32.MaxValue;
        /// UpdateResetButton recognises fault rows by reference equality with this object, so it
        /// must not be replaced after construction.
        /// </summary>
        ButtonInfo disabledButton;
	    private ResourceManager resMan;
        private NetworkProtocol protocol;
        private ToolTip toolTip;
        /// <summary>
        /// Fault totals for the device being added, rewritten by UpdateFaultCounts on each
        /// AddDeviceAndFaults call; after a call they hold the last device's totals, not a sum over
        /// the grid. Example: 2 active and 3 inactive faults give activeFaults 2 and inactiveFaults
        /// 3.
        /// </summary>
        private UInt32 activeFaults = 0;
        private UInt32 inactiveFaults = 0;
        /// <summary>
        /// Serialises fault updates, which may arrive on several threads.
        /// </summary>
        private object gridRowsLock = new object();
        /// <summary>
        /// The font of the OC and Text cells, shared by every row.
        /// </summary>
        private System.Drawing.Font cellFont = new System.Drawing.Font( System.Drawing.FontFamily.GenericSansSerif, gridFontSize );
        /// <summary>
        /// Addresses that are looked up as their own image resource, ImageAddress&lt;n&gt; for
        /// J1939 and ImageMID&lt;n&gt; otherwise; any address missing from the list, or whose
        /// resource is absent, gets the unknown image.
        /// </summary>
        int[] J1939KnownDevices = new int[] { 0, 2, 3, 11, 15, 23, 28, 29, 51 };
        int[] J1708KnownDevices = new int[] { 128, 130, 136, 140, 141, 159, 160, 166, 167, 173, 219 };
        /// <summary>
        /// Cursor row read by GetCell and CurrentCell; AddNewRow moves it to each new row and the
        /// mouse-over handlers move it to the hovered row, so a GetCell call reads whichever row
        /// was set last.
        /// </summary>
        private DataRow currentRow; 
		private Column currentCol;

        /// <summary>
        ///The ColumnInfo array holds the column names, which are used to identify
        ///columns internally, their data type, their width and whether or not they
        ///should be visable.
        /// </summary>
        private ColumnInfo[] columnInfo =
{
			new ColumnInfo( ColumnName.DeviceImage, typeof( Bitmap ), imageSizeX ),
			new ColumnInfo( ColumnName.OC, typeof( string ), 52, true, SortDirection.None, Xceed.Grid.HorizontalAlignment.Center, Xceed.Grid.VerticalAlignment.Center ),
			new ColumnInfo( ColumnName.Text, typeof( string ), imageSizeX ),
            new ColumnInfo( ColumnName.Lamp1, typeof( Bitmap ), imageSizeX ),
            new ColumnInfo( ColumnName.Lamp2, typeof( Bitmap ), imageSizeX ),
            new ColumnInfo( ColumnName.Lamp3, typeof( Bitmap ), imageSizeX ),
            new ColumnInfo( ColumnName.Lamp4, typeof( Bitmap ), imageSizeX ),
			new ColumnInfo( ColumnName.ResetButton, typeof( ButtonInfo ), imageSizeX ),
			new ColumnInfo( ColumnName.ActiveFaults, typeof( UInt32 ), imageSizeX, false, SortDirection.Descending ),
			new ColumnInfo( ColumnName.InactiveFaults, typeof( UInt32 ), imageSizeX, false, SortDirection.Descending ),
			new ColumnInfo( ColumnName.Address, typeof( UInt32 ), imageSizeX, false, SortDirection.Ascending ),
			new ColumnInfo( ColumnName.ActiveInactive, typeof( UInt32 ), imageSizeX, false, SortDirection.Descending ),
			new ColumnInfo( ColumnName.FaultCode, typeof( UInt32 ), imageSizeX, false, SortDirection.Ascending ),
			new ColumnInfo( ColumnName.FailureMode, typeof( UInt32 ), imageSizeX, false, SortDirection.None )
		};

        /// <summary>
        /// Raised from a device row's reset button. AddDeviceAndFaults passes the delegate as it
        /// stands when the row is built, and delegates are immutable, so handlers subscribed later
        /// do not reach rows already in the grid.
        /// </summary>
        public event ResetEvent ResetClick;

        /// <summary>
        /// Constructor - To be called when first loading the Fault View Tab.
        /// </summary>
        /// <param name="grid">Opened FaultView grid</param>
        /// <param name="toolTip">ToolTip object common to the FaultView</param>
        /// <param name="protocol">Communication protocol</param>
        public FaultViewHelper(GridControl grid, ToolTip toolTip, NetworkProtocol protocol)
        {
            // The grid, protocol and tooltip are kept for the helper's lifetime; protocol later
            // picks the image set, the description tables and the tooltip labels.
            this.grid = grid;
            this.protocol = protocol;
            this.toolTip = toolTip;

            // The row template is installed before any row is added, since the grid builds its new
            // data rows from it.
            Xceed.Grid.DataRow template = new CustomRow();

            // Associate the custom row template with containing grid.
            grid.DataRowTemplate = template;

            //Don't allow row selection. This is not a row that the user can select
            // and interact with.
            grid.DataRowTemplate.CanBeSelected = false;

            // Instantiate the ResourceManager
            resMan = new ResourceManager("Torlalor.FaultViewer.ResourceTable", System.Reflection.Assembly.GetExecutingAssembly());
            // resMan has to exist before this line because GetImage reads it; the shared disabled
            // button is built once here and reused for every fault row.
            disabledButton = new ButtonInfo(UInt32.MaxValue, false, false, GetImage("ImageActiveFault"), GetImage("ImageInactiveFault"), GetImage("ImageDisableReset"), null);
            // InitializeColumns reads grid.ClientSize, so the Text column width depends on the
            // grid's size at this moment.
            InitializeColumns();
            // Clear the fixed header rows so the header outside the grid is not seen.
            grid.FixedHeaderRows.Clear();
            grid.RowSelectorPane.Visible = false;
        }

		/// <summary>
		/// Creates the columns required by the grid and sets the attributes of
		/// the columns.
		/// </summary>
		private void InitializeColumns()
		{
			// Columns are added in columnInfo order and AddColumn then fetches each by
			// ColumnName's integer value, so the array must list columns in the enum's order for
			// these attributes to land on the right column.
			foreach( ColumnInfo column in this.columnInfo )
			{
				AddColumn( column.Name, column.Type );
				CurrentColumn.Visible = column.Visible;
				CurrentColumn.SortDirection = column.SortDirection;
				CurrentColumn.HorizontalAlignment = column.HorizontalAlignment;
				CurrentColumn.VerticalAlignment = column.VerticalAlignment;
				if( column.Name.Equals( ColumnName.Text ) )
				{
                    // The Text column takes what is left of the client width after fixed
                    // deductions; for example a client width of 900 gives 900 - 364 - 30 = 506
                    // pixels. AdjustGridToNewResolution later widens or narrows it from this
                    // value.
                    CurrentColumn.Width = grid.ClientSize.Width - 364 - 30;

				}
				else
				{	
					CurrentColumn.Width = column.width;
				}
			}
		}

        /// <summary>
        /// Grows the Text column and the grid by the same number of pixels, or shrinks them when
        /// the value is negative, then sets the grid height to fit its rows. Example:
        /// resolutionDiff 100 turns a 506-pixel Text column into 606 and widens the grid by 100.
        /// </summary>
        public void AdjustGridToNewResolution(Int32 resolutionDiff)
        {
            grid.Columns[ColumnName.Text.ToString()].Width = grid.Columns[ColumnName.Text.ToString()].Width + resolutionDiff;
            grid.Size = new Size(grid.Size.Width + resolutionDiff, grid.Height);

            // Height is rebuilt from zero as the sum of the rows' fitted heights, so an empty grid
            // ends at height 0; rows are refitted first because a changed Text width can change
            // their fitted height.
            grid.Height = 0;
            //calculate total visible height
            foreach (DataRow row in grid.DataRows)
            {
                row.Height = row.GetFittedHeight(AutoHeightMode.Visible);
                grid.Height += row.Height;
            }
        }

        /// <summary>
        /// This function is called when a new device is autoscanned or manually scanned. First, the device information and its' faults
        /// are put into RowInfo elements then they are passed to the AddNewRow function. 
        /// </summary>
        /// <param name="sender">Object who signed up for the event</param>
        /// <param name="ea">Event object, which contains the result object.</param>
        public void model_FaultUpdateEventHandler(Object sender, FaultUpdateEventArgs ea)
        {
            // If there are inactive faults, turn FaultView RESET button image on
            if (ea.Faults != null && ea.Faults.InactiveFaults.Length > 0)
            {
                // The flag only goes from false to true here and only Clear resets it, so it stays
                // set after a later update with no inactive faults.
                flagInactiveFault = true;
            }
            // The lock covers both the removal of the device's old rows and the adding of its new
            // ones, so two updates passing through this handler cannot interleave their rows.
            lock (gridRowsLock)
            {
                //First remove device from the list
                int rowCount = grid.DataRows.Count;
                // Every row whose hidden Address equals the device's is removed, which covers the
                // device row and all its fault rows, since fault rows copy the device address. The
                // index advances only when nothing was removed, because RemoveAt shifts the
                // following rows down one place.
                for (int gridRow = 0; gridRow < grid.DataRows.Count; )
                {
                    Xceed.Grid.DataRow gridDataRow = grid.DataRows[gridRow];
                    // Cells are read by the enum's integer value, as in GetCell, so reordering
                    // columnInfo changes what these reads return.
                    int address = Convert.ToInt32(gridDataRow.Cells[(int)ColumnName.Address].Value);
                    int active = Convert.ToInt32(gridDataRow.Cells[(int)ColumnName.ActiveInactive].Value);

                    if (address == ea.Device.Address)
                    {
                        grid.DataRows.RemoveAt(gridDataRow.Index);
                        grid.UpdateDetailGrids();
                    }
                    else
                    {
                        gridRow++;
                    }
                }
                Dictionary<LampType, LampStatus> lamps = null;
                IFault[] faults = null;
                if (ea.Faults != null)
                {
                    // Every LampType value gets an entry because AddDeviceAndFaults indexes the
                    // dictionary by four lamp types, and a missing key would throw
                    // KeyNotFoundException.
                    lamps = new Dictionary<LampType, LampStatus>();
                    //copy the lamps into the dictionary object
                    foreach (LampType lampType in Enum.GetValues(typeof(LampType)))
                    {
                        lamps[lampType] = ea.Faults.GetLampStatus(lampType);
                    }

                    // Active faults are placed first and inactive ones after them, which fixes the
                    // order of the fault rows. Example: 2 active and 3 inactive give an array of
                    // 5, with actives at 0 and 1 and inactives at 2 to 4.
                    faults = new Fault[ea.Faults.ActiveFaults.Length + ea.Faults.InactiveFaults.Length];

                    ea.Faults.ActiveFaults.CopyTo(faults, 0);
                    ea.Faults.InactiveFaults.CopyTo(faults, ea.Faults.ActiveFaults.Length);
                }
                else
                {
                    // copy the lamps into the dictionary object
                    lamps = new Dictionary<LampType, LampStatus>();
                    // With no fault data every lamp is Off, so the device row shows no lamp
                    // images, and faults stays null, so only the device row is added.
                    foreach (LampType lampType in Enum.GetValues(typeof(LampType)))
                    {
                        lamps[lampType] = LampStatus.Off;
                    }
                }
                AddDeviceAndFaults(ea.Device, faults, lamps);
            }
        }

		/// <summary>
		/// Function used from the calling program to clear the Fault View Tab's
		/// Data.
		/// </summary>
        public void Clear()
        {
            // activeFaults and inactiveFaults are left as they are; the next update recounts them.
            grid.DataRows.Clear();
            flagInactiveFault = false;
        }

        /// <summary>
        /// Enables the reset button on each row whose InactiveFaults count is above zero; the count
        /// is read back from the cell's display text, and fault rows carry their device's count
        /// too, so they pass the same test.
        /// </summary>
        public void UpdateResetButton()
        {
            
            for (int row = 0; row < this.grid.DataRows.Count; row++)
            {
                if (Convert.ToInt16(grid.DataRows[row].Cells["InactiveFaults"].GetDisplayText()) > 0)
                {
                    // BeginEdit and EndEdit bracket the change to the ButtonInfo, and Invalidate
                    // repaints the cell, because changing a field of the held object leaves the
                    // cell's value itself unchanged.
                    grid.DataRows[row].BeginEdit();
                    ButtonDataCell cell = (ButtonDataCell)grid.DataRows[row].Cells["ResetButton"];
						ButtonInfo info = (ButtonInfo)cell.Value;
						// Fault rows share the single disabledButton object, which stays disabled;
						// only the device's own button is enabled.
						if (info != disabledButton)
						{
							info.Enable = true;
						}

                    cell.Invalidate();
                    grid.DataRows[row].EndEdit();
                }
            }
        }

        /// <summary>
        /// True once any update since the last Clear reported an inactive fault for any device,
        /// even if that device was rescanned later without one.
        /// </summary>
        public Boolean InactiveFaultsAvailable
        {
            get
            {
                return this.flagInactiveFault;
            }
        }

		/// <summary>
		/// Sets the description tooltip for the hovered row: device rows (mark 2) get labels for
		/// the parts of the device text, and fault rows get labels for the parameter and
		/// failure-mode lines. A protocol other than J1939 or J1708 leaves the tooltip unchanged.
		/// </summary>
		private void OnDescriptionMouseOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

            switch (protocol)
            {
			case NetworkProtocol.J1939:
				// Value + "" turns the boxed mark into a string before parsing; every handler
				// below reads the mark the same way.
				if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2)
                {
                    toolTip.SetToolTip(grid, string.Format(CultureInfo.CurrentCulture, "{0} : {1}\n{2}", LocaleManager.GetString(ResourceKey.DeviceAddress), LocaleManager.GetString(ResourceKey.DeviceName), LocaleManager.GetString(ResourceKey.Faults)));
                }
				else
				{
                    toolTip.SetToolTip(grid, string.Format(CultureInfo.CurrentCulture, "{0} : {1}\n{2} : {3}", LocaleManager.GetString(ResourceKey.FrSpn), LocaleManager.GetString(ResourceKey.FaultDescription), LocaleManager.GetString(ResourceKey.FrFmi), LocaleManager.GetString(ResourceKey.FMIDescription)));
				}
                break;
            case NetworkProtocol.J1708:
                if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2)
                {
                    toolTip.SetToolTip(grid, string.Format(CultureInfo.CurrentCulture, "{0} : {1}\n{2}", LocaleManager.GetString(ResourceKey.DeviceMid), LocaleManager.GetString(ResourceKey.DeviceName), LocaleManager.GetString(ResourceKey.Faults)));
                }
				else {
                    toolTip.SetToolTip(grid, string.Format(CultureInfo.CurrentCulture, "{0} : {1}\n{2} : {3}", LocaleManager.GetString(ResourceKey.FvPidsid), LocaleManager.GetString(ResourceKey.FaultDescription), LocaleManager.GetString(ResourceKey.FrFmi), LocaleManager.GetString(ResourceKey.FMIDescription)));
				}
                break;
            }
		}

		/// <summary>
		/// Shared by the OC and Text cells; the empty string clears the tooltip for the whole grid.
		/// </summary>
		private void OnFaultViewMouseLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Tooltip for the DeviceImage cell, naming the fault as active (mark 1) or inactive (mark
		/// 0); device rows (mark 2) match neither branch and set nothing.
		/// </summary>
		private void OnFaultStatusDescriptionOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

			if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 1)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}",  LocaleManager.GetString( ResourceKey.FvActiveFault ) ) );
			}
			else if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 0)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}",  LocaleManager.GetString( ResourceKey.FvInactiveFault ) ) );
			}
		}

		private void OnFaultStatusDescriptionLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Lamp tooltips show only on device rows, and only when AddNewRow stored a lamp name in
		/// the cell's Tag, which it does for exactly the cells that received a lamp image; fault
		/// rows never get lamp images.
		/// </summary>
		private void OnLamp1MouseOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

			if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2 && GetCell(ColumnName.Lamp1).Tag != null)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}",  GetCell( ColumnName.Lamp1 ).Tag ) );
			}
		}

		private void OnLamp1MouseLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Same check as the Lamp1 handler, for the Lamp2 cell.
		/// </summary>
		private void OnLamp2MouseOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

			if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2 && GetCell(ColumnName.Lamp2).Tag != null)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}",  GetCell( ColumnName.Lamp2 ).Tag ) );
			}			
		}

		private void OnLamp2MouseLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Same check as the Lamp1 handler, for the Lamp3 cell.
		/// </summary>
		private void OnLamp3MouseOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

			if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2 && GetCell(ColumnName.Lamp3).Tag != null)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}",  GetCell( ColumnName.Lamp3 ).Tag ) );
			}			
		}

		private void OnLamp3MouseLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Same check as the Lamp1 handler, for the Lamp4 cell.
		/// </summary>
		private void OnLamp4MouseOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

			if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2 && GetCell(ColumnName.Lamp4).Tag != null)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}",  GetCell( ColumnName.Lamp4 ).Tag ) );
			}			
		}

		private void OnLamp4MouseLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Occurrence-count tooltip, shown for fault rows only, since the device row's OC cell
		/// holds an empty string; it reads as the localized label, a colon and the count, for
		/// example label:3.
		/// </summary>
		private void OnOCMouseOverEventHandler( object sender, EventArgs e )
		{
			this.CurrentRow = ((DataCell)sender).ParentRow;

			if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") != 2)
			{
				toolTip.SetToolTip( grid, string.Format( CultureInfo.CurrentCulture, "{0}:{1}",  LocaleManager.GetString( ResourceKey.FvOc ), GetCell( ColumnName.OC ).Value ) );
			}
		}

        /// <summary>
        /// Reset tooltip for device rows only; fault rows hold the shared disabled button and get
        /// no tooltip.
        /// </summary>
        private void OnResetButtonMouseOverEventHandler(object sender, EventArgs e)
        {
            this.CurrentRow = ((DataCell)sender).ParentRow;

            if (uint.Parse(GetCell(ColumnName.ActiveInactive).Value + "") == 2)
            {
                toolTip.SetToolTip(grid, string.Format(CultureInfo.CurrentCulture, "{0}", LocaleManager.GetString(ResourceKey.FvResetButtonToolTip)));
            }
        }

		private void OnResetButtonLeaveEventHandler( object sender, EventArgs e )
		{
			//Clear tool tip
			toolTip.SetToolTip( grid, "" );
		}

		/// <summary>
		/// Column cursor used while building columns; AddColumn also assigns the backing field
		/// directly.
		/// </summary>
		private Column CurrentColumn
		{
			set
			{
				this.SetCurrentCol( value );
			}
			get
			{
				return currentCol ;
			}
		}

		/// <summary>
		/// Looks up a column by the enum's integer value and returns null, instead of throwing,
		/// when the lookup fails for any reason.
		/// </summary>
		private Column GetColumn( ColumnName columnName )
		{
            Column column = null;
            try
            {
                column = grid.Columns[(int)columnName];
            }
            catch (Exception) { }
            return column;
		}

		private DataRow CurrentRow
		{
			set
			{
				this.setCurrentRow( value );
			}
			get
			{
				return currentRow;
			}
		}

		/// <summary>
		/// Cell at the current row and current column, so both cursors must be set first.
		/// </summary>
		private DataCell CurrentCell
		{
			get
			{
                return (DataCell)CurrentRow.Cells[CurrentColumn.Index];
			}
		}

		/// <summary>
		/// Reads the cell at the enum's integer position in CurrentRow, so CurrentRow must be set
		/// and the column order must match ColumnName.
		/// </summary>
		private DataCell GetCell( ColumnName columnName )
		{
			return (DataCell)CurrentRow.Cells[(int)columnName];
		}
		private Column SetCurrentCol( Column currentCol )
		{
			this.currentCol = currentCol;

			return this.currentCol;
		}

		/// <summary>
		/// Description
		/// image - Image to be resized
		/// nWidth - Desired width of the image
		/// nHeight - Desired height of the image
		/// Returns the resized image.
		/// </summary>
		private static Bitmap ResizeBitmap( Bitmap b, int nWidth, int nHeight )
		{
			// A new bitmap is returned every time, with the source stretched to fill it regardless
			// of aspect ratio; for example a 64x32 source becomes a 52x52 image. The source bitmap
			// is not disposed here.
			Bitmap result = new Bitmap( nWidth, nHeight );
			using ( Graphics g = Graphics.FromImage(result) )
			{
				g.DrawImage( b, 0, 0, nWidth, nHeight );
			}
			return result;
		}

		/// <summary>
		/// Description
		/// columnName - Name of the column to be added
		/// columnType - Type of the column
		/// Returns the Column Added.
		/// </summary>
		private Column AddColumn( ColumnName columnName, Type columnType )
		{
			// The column's key is the enum's name, which UpdateResetButton relies on when it reads
			// cells by names such as "InactiveFaults"; the index lookup on the next line assumes
			// the new column sits at the enum's integer value.
			grid.Columns.Add( new Column( columnName.ToString( ), columnType ) );
			currentCol = grid.Columns[(int)columnName];

			return currentCol;
		}

		private DataRow setCurrentRow( DataRow currentRow )
		{
			this.currentRow = currentRow;

			return this.currentRow;
		}

		private DataRow addNewRow( )
		{
			// Moves the row cursor to the new row; AddNewRow fills it through GetCell and finishes
			// it with EndEdit.
			currentRow = grid.DataRows.AddNew( );

			return currentRow;
		}
        /// <summary>
        /// Values for one grid row. AddDeviceAndFaults builds one instance for the device row, then
        /// rewrites that same instance through UpdateRowInfo for each fault row; lamp holds up to
        /// four images indexed amber, MIL, protect and stop.
        /// </summary>
        public struct RowInfo
        {
            public Bitmap firstImage;    // Images for the left most 'indent' column.
            public Color backColor;
            public String occurrenceCount;
            public String text;
            public Bitmap[] lamp;
            public ButtonInfo resetButton;
            public UInt32 address;
            public UInt32 activeFaults;
            public UInt32 inactiveFaults;
            public UInt32 isActive;
            public UInt32 faultCode;
            public UInt32 failureMode;

            public RowInfo(Bitmap firstImage, Color backColor, String occurrenceCount, String text, Bitmap[] lamp, ButtonInfo resetButton, UInt32 address, UInt32 activeFaults, UInt32 inactiveFaults, UInt32 isActive, UInt32 faultCode, UInt32 failureMode)
            {
                this.firstImage = firstImage;
                this.backColor = backColor;
                this.occurrenceCount = occurrenceCount;
                this.text = text;
                this.lamp = lamp;
                this.resetButton = resetButton;
                this.address = address;
                this.activeFaults = activeFaults;
                this.inactiveFaults = inactiveFaults;
                this.isActive = isActive;
                this.faultCode = faultCode;
                this.failureMode = failureMode;

            }
        };

		/// <summary>
		/// Description
		/// sRowInfo - RowInfo struct containing information to be added to a Row
		/// Adds a new DataRow and populates the Row with the information from the
		/// RowInfo struct.
		/// </summary>
		private DataRow AddNewRow( RowInfo sRowInfo )
		{
			// addNewRow moves the row cursor, so every GetCell call below writes into the new row.
			addNewRow( );

			GetCell( ColumnName.Address ).Value = sRowInfo.address;
			GetCell( ColumnName.ActiveFaults ).Value = sRowInfo.activeFaults;
			GetCell( ColumnName.InactiveFaults ).Value = sRowInfo.inactiveFaults;
			GetCell( ColumnName.ActiveInactive ).Value = sRowInfo.isActive;
			GetCell( ColumnName.FaultCode ).Value = sRowInfo.faultCode;
			GetCell( ColumnName.DeviceImage ).Value = sRowInfo.firstImage;
			GetCell( ColumnName.DeviceImage ).BackColor = sRowInfo.backColor;
			// The DeviceImage cell carries both the status tooltip and the row's status color;
			// fault rows use Color.Empty.
			GetCell( ColumnName.DeviceImage ).MouseEnter += new EventHandler( OnFaultStatusDescriptionOverEventHandler );
			GetCell( ColumnName.DeviceImage ).MouseLeave += new EventHandler( OnFaultStatusDescriptionLeaveEventHandler );

			GetCell( ColumnName.OC ).Value = sRowInfo.occurrenceCount;
			GetCell( ColumnName.OC ).Font = cellFont;
			GetCell( ColumnName.OC ).MouseEnter += new EventHandler( OnOCMouseOverEventHandler );
			GetCell( ColumnName.OC ).MouseLeave += new EventHandler( OnFaultViewMouseLeaveEventHandler );

			GetCell( ColumnName.Text ).Value = sRowInfo.text;
			GetCell( ColumnName.Text ).Font = cellFont;
			GetCell( ColumnName.Text ).MouseEnter += new EventHandler( OnDescriptionMouseOverEventHandler );
			GetCell( ColumnName.Text ).MouseLeave += new EventHandler( OnFaultViewMouseLeaveEventHandler );

			GetCell( ColumnName.FailureMode ).Value = sRowInfo.failureMode;

            GetCell(ColumnName.Lamp1).MouseEnter += new EventHandler(OnLamp1MouseOverEventHandler);
            GetCell(ColumnName.Lamp1).MouseLeave += new EventHandler(OnLamp1MouseLeaveEventHandler);

            GetCell(ColumnName.Lamp2).MouseEnter += new EventHandler(OnLamp2MouseOverEventHandler);
            GetCell(ColumnName.Lamp2).MouseLeave += new EventHandler(OnLamp2MouseLeaveEventHandler);
            	
            GetCell(ColumnName.Lamp3).MouseEnter += new EventHandler(OnLamp3MouseOverEventHandler);
            GetCell(ColumnName.Lamp3).MouseLeave += new EventHandler(OnLamp3MouseLeaveEventHandler);

            GetCell(ColumnName.Lamp4).MouseEnter += new EventHandler(OnLamp4MouseOverEventHandler);
            GetCell(ColumnName.Lamp4).MouseLeave += new EventHandler(OnLamp4MouseLeaveEventHandler);

            GetCell(ColumnName.ResetButton).MouseEnter += new EventHandler(OnResetButtonMouseOverEventHandler);
            GetCell(ColumnName.ResetButton).MouseLeave += new EventHandler(OnResetButtonLeaveEventHandler);

			// Non-null lamp images are packed from Lamp4 leftward, and each cell is tagged with
			// the name of the lamp its index stands for. Example: lamps [amber, null, null, stop]
			// put stop in Lamp4 with the red stop name and amber in Lamp3 with the amber name,
			// leaving Lamp1 and Lamp2 empty. Decrementing currColumn relies on Lamp1 to Lamp4
			// having consecutive enum values.
			ColumnName currColumn = ColumnName.Lamp4;
            for (Int16 i = (Int16)((Int16)sRowInfo.lamp.Length - 1); i >= 0; i--)
            {
                if (sRowInfo.lamp[i] != null)
                {
                    GetCell(currColumn).Value = sRowInfo.lamp[i];

                    if (i == 0)
                    {
                        GetCell(currColumn).Tag = LocaleManager.GetString(ResourceKey.FvAmberWarningLamp);
                    }
                    else if (i == 1)
                    {
                        GetCell(currColumn).Tag = LocaleManager.GetString(ResourceKey.FvMalfunctionIndicatorLamp);
                    }
                    else if (i == 2)
                    {
                        GetCell(currColumn).Tag = LocaleManager.GetString(ResourceKey.FvProtectLamp);
                    }
                    else if (i == 3)
                    {
                        GetCell(currColumn).Tag = LocaleManager.GetString(ResourceKey.FvRedStopLamp);
                    }
                    else
                    {
                        // Indexes above 3 get no name, so their cells show no tooltip.
                        GetCell(currColumn).Tag = null;
                    }

                    currColumn--;
                }
            }

			GetCell( ColumnName.ResetButton ).Value = sRowInfo.resetButton;

			// EndEdit commits the row once all cells are set.
			CurrentRow.EndEdit( );

			// Autofit the height of each row in the grid by calling
			// GetFittedHeight( ).
			foreach( DataRow row in grid.DataRows )
			{
                row.Height = row.GetFittedHeight(AutoHeightMode.Visible);

			}

			return CurrentRow;
		}

		/// <summary>
		/// Turns the row info into a fault row: the status image by IsActive, mark 1 or 0, the
		/// fault's source as FaultCode, an empty lamp array so no lamp cells are filled, and the
		/// shared disabled button. ActiveFaults and InactiveFaults copy the device totals, so each
		/// fault row carries the same counts as its device row.
		/// </summary>
		private void UpdateRowInfo( ref RowInfo sRowInfo, IDevice device, IFault[] faults, Dictionary<LampType, LampStatus> lamps, IFault fault )
		{
			sRowInfo.firstImage = GetImage( fault.IsActive ? "ImageActiveFault" : "ImageInactiveFault" );
            sRowInfo.backColor = Color.Empty;
			sRowInfo.occurrenceCount = fault.OccurrenceCount.ToString(CultureInfo.CurrentCulture);
			sRowInfo.text = GetFaultText(device, fault);
			sRowInfo.lamp = new Bitmap[4];

			sRowInfo.resetButton = disabledButton;

			sRowInfo.address = device.Address;
			sRowInfo.activeFaults = activeFaults;
			sRowInfo.inactiveFaults = inactiveFaults;
            sRowInfo.isActive = fault.IsActive ? 1u : 0u;
			sRowInfo.faultCode = fault.Source;
			sRowInfo.failureMode = fault.FailureMode;
		}

		/// <summary>
		/// Description
		/// device - Object with the data describing a scanned device.
		/// faults - faults reported by the device.
		/// Used to add ECM information row and create a Row for each
		/// Fault.
		/// </summary>
		private void AddDeviceAndFaults( IDevice device, IFault[] faults, Dictionary<LampType, LampStatus> lamps)
		{
			// Counts must be updated first, because GetDeviceColor, GetDeviceText and the RowInfo
			// below all read activeFaults and inactiveFaults.
			UpdateFaultCounts( faults );
						
			Bitmap[] lampImg = new Bitmap[4];
            ///Note: lampImg[0] is Amber Warning Lamp, lampImg[1] is MIL, 
            ///          lampImg[2] is ProtectLamp and lampImg[3] is Stop

			// Check on the status of the Amber Warning Lamp
            if (lamps[LampType.AmberWarningLamp] == LampStatus.SlowFlash ||
				lamps[LampType.AmberWarningLamp] == LampStatus.FastFlash ||
				lamps[LampType.AmberWarningLamp] == LampStatus.On)
			{
				// A lamp image is chosen for SlowFlash, FastFlash or On; any other status leaves
				// the slot null, which AddNewRow skips. GetImage returns null when the resource is
				// missing, so a missing image is handled like an unlit lamp.
				lampImg[0] = GetImage( "ImageAmberWarningLamp" );
			}
			else
			{
				lampImg[0] = null;
			}

			// Check on the status of the MIL
            if (lamps[LampType.MalfunctionIndicatorLamp] == LampStatus.SlowFlash ||
				lamps[LampType.MalfunctionIndicatorLamp] == LampStatus.FastFlash ||
				lamps[LampType.MalfunctionIndicatorLamp] == LampStatus.On)
			{
				lampImg[1] = GetImage( "ImageMalfunctionIndicatorLamp" );
			}
			else
			{
				lampImg[1] = null;
			}

			// Check on the status of the ProtectLamp
            if (lamps[LampType.ProtectLamp] == LampStatus.SlowFlash ||
				lamps[LampType.ProtectLamp] == LampStatus.FastFlash ||
				lamps[LampType.ProtectLamp] == LampStatus.On)
			{
				lampImg[2] = GetImage( "ImageProtectLamp" );
			}
			else
			{
				lampImg[2] = null;
			}

			// Check on the status of the Stop
            if (lamps[LampType.RedStopLamp] == LampStatus.SlowFlash ||
				lamps[LampType.RedStopLamp] == LampStatus.FastFlash ||
				lamps[LampType.RedStopLamp] == LampStatus.On)
			{
				lampImg[3] = GetImage( "ImageRedStopLamp" );
			}
			else
			{
				lampImg[3] = null;
			}

			// The device row: status color from the counts, an empty OC, mark 2, fault code and
			// failure mode 0, and its own reset button carrying the device address and the
			// ResetClick delegate.
			RowInfo ecmInfo = new RowInfo( GetAddressImage( device.Address ),
			                               GetDeviceColor(),
			                               "",
			                               GetDeviceText( device ),
			                               lampImg, 
			                               new ButtonInfo( device.Address, true, false, GetImage( "ImageResetPressed" ), GetImage( "ImageResetUnpressed" ), GetImage( "ImageDisableReset" ), ResetClick ),
			                               device.Address, 
			                               activeFaults, 
			                               inactiveFaults, 
			                               2, 
			                               0,
			                               0);

			AddNewRow( ecmInfo );

			// Fault rows follow the device row in the order of faults, actives before inactives as
			// the update handler built them; with null faults only the device row is added.
			if( null != faults )
			{
                foreach (IFault fault in faults)
                {
					UpdateRowInfo( ref ecmInfo, device, faults, lamps, fault );
					AddNewRow( ecmInfo );
				}
			}

			grid.UpdateDetailGrids( );
		}

		/// <summary>
		/// Red when the device has any active fault, yellow when it has only inactive ones, green
		/// when it has none. Example: 0 active and 2 inactive give yellow.
		/// </summary>
		private Color GetDeviceColor( )
		{
			Color color = Color.LawnGreen;
			
			if( 0 < activeFaults )
			{
				color = Color.Red;
			}
			else if( 0 < inactiveFaults )
			{
				color = Color.Yellow;
			}

			return color;
		}

		/// <summary>
		/// J1939 addresses in J1939KnownDevices load ImageAddress&lt;n&gt;, and under any other
		/// protocol addresses in J1708KnownDevices load ImageMID&lt;n&gt;; for example address 128
		/// under J1708 loads ImageMID128. Unknown addresses, and known ones whose resource is
		/// missing, fall back to ImageAddressUnknown, and each image returned is resized to 52x52.
		/// </summary>
		private Bitmap GetAddressImage( UInt32 address )
		{
            try
            {
                Bitmap image = null;

                if (protocol.Equals(NetworkProtocol.J1939))
                {
                    bool known = false;
                    for (int i = 0; i < J1939KnownDevices.Length; i++)
                    {
                        if (address == J1939KnownDevices[i])
                        {
                            known = true;
                            break;
                        }
                    }
                    if (known)
                    {
                        image = (Bitmap)resMan.GetObject("ImageAddress" + address);
                    }
                    else
                    {
                        return ResizeBitmap((Bitmap)resMan.GetObject("ImageAddressUnknown"), imageSizeX, imageSizeY);
                    }
                }
                else
                {
                    bool known = false;
                    for (int i = 0; i < J1708KnownDevices.Length; i++)
                    {
                        if (address == J1708KnownDevices[i])
                        {
                            known = true;
                            break;
                        }
                    }
                    if (known)
                    {
                        image = (Bitmap)resMan.GetObject("ImageMID" + address);
                    }
                    else
                    {
                        return ResizeBitmap((Bitmap)resMan.GetObject("ImageAddressUnknown"), imageSizeX, imageSizeY);
                    }
                }
                if (image != null)
                {
                    return ResizeBitmap(image, imageSizeX, imageSizeY);
                }
                else
                {
                    return ResizeBitmap((Bitmap)resMan.GetObject("ImageAddressUnknown"), imageSizeX, imageSizeY);
                }
            }
            catch (MissingManifestResourceException)
            {
                // A missing resource set has no unknown image either, so the row shows none.
                return null;
            }
		}

		/// <summary>
		/// Returns the named resource stretched to 52x52, or null when GetObject finds nothing
		/// under that name.
		/// </summary>
		private Bitmap GetImage( string imageName )
		{
			Bitmap image = (Bitmap)(resMan.GetObject( imageName ));
			
			if( null != image )
			{
				return ResizeBitmap ( image, imageSizeX, imageSizeY );
			}

			return null;
		}

		/// <summary>
		/// Builds the two-line device text. Null or blank make, model and serial number are
		/// replaced by localized unknown strings, and the name comes from the address table for
		/// J1939 or from the MID table otherwise. Example: address 0 with 3 active and 2 inactive
		/// faults gives "0: name, make, model, serial", then "5 &lt;faults&gt;    3
		/// &lt;active&gt;".
		/// </summary>
		private String GetDeviceText( IDevice device )
		{
			string model = device.Model != null ? device.Model.Trim() : "";
			if( 0 == model.Length )
			{
				model = LocaleManager.GetString( ResourceKey.FvUnknownModel );
			}

			string make = (null != device.Make ? device.Make.Trim( ) : "");
			if( 0 == make.Length )
			{
				make = LocaleManager.GetString( ResourceKey.FvUnknownMake );
			}

			string serialNum = (null != device.SerialNumber ? device.SerialNumber.Trim( ) : "");
			if( 0 == serialNum.Length )
			{
				serialNum = LocaleManager.GetString( ResourceKey.FvUnknownSerialNumber );
			}

            string name;
            if(protocol == NetworkProtocol.J1939)
            {
                name = LocaleManager.GetAddressName(device.Address);
            }
            else
            {
                name = LocaleManager.GetMIDDescription(device.Address);
            }
			
			return string.Format( CultureInfo.CurrentCulture, "{0}: {1}, {2}, {3}, {4}\n{5} {6}    {7} {8}", device.Address, name, make, model, serialNum, ( activeFaults + inactiveFaults ), LocaleManager.GetString( ResourceKey.FvFaults ), ( activeFaults ), LocaleManager.GetString( ResourceKey.FrActive ) );
		}

		private String GetFaultText( IDevice device, IFault fault )
		{
			string sid = LocaleManager.GetString( ResourceKey.FvUnknownParameter );

			switch( fault.SourceType )
			{
			case FaultSource.Spn:
				sid = LocaleManager.GetSPNDescription( fault.Source );
				break;
			case FaultSource.Pid:
				sid = LocaleManager.GetPIDDescription( fault.Source );
				break;
			case FaultSource.Sid:
				// SID descriptions also depend on the device address, unlike SPN and PID
				// descriptions.
				sid = LocaleManager.GetSIDDescription( device.Address, fault.Source );
				break;
			}

			if( 0 == sid.Length )
			{
				sid = LocaleManager.GetString( ResourceKey.FvUnknownParameter );
			}

			string fmi = LocaleManager.GetString( ResourceKey.FvUnknownFmi );

            switch (protocol)
            {
            case NetworkProtocol.J1939:
                fmi = LocaleManager.GetJ1939FMIDescription(fault.FailureMode);
                break;
            case NetworkProtocol.J1708:
                fmi = LocaleManager.Get1708FMIDescription(fault.FailureMode);
                break;
            }

			if( 0 == fmi.Length )
			{
				fmi = LocaleManager.GetString( ResourceKey.FvUnknownFmi );
			}

			return string.Format( CultureInfo.CurrentCulture, "{0}:{1}\n{2}:{3}", fault.Source, sid, fault.FailureMode, fmi );
		}

		/// <summary>
		/// Both counts are reset before counting, so a null array leaves them at zero. Example:
		/// faults whose IsActive values are true, false and false give 1 active and 2 inactive.
		/// </summary>
		private void UpdateFaultCounts( IFault[] faults )
		{
			activeFaults = 0;
			inactiveFaults = 0;
			if( null != faults )
			{
				foreach( IFault fault in faults )
				{
					if( fault.IsActive )
					{
						activeFaults++;
					}
					else
					{
						inactiveFaults++;
					}
				}
			}
		}
    }
}
