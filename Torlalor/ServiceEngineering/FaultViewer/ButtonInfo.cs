/*
 * Holds the data behind a grid button: its address, visibility, enabled state and three images. It
 * also has a Click event whose handlers receive the address in a ResetEventArgs. The constructor
 * subscribes the supplied handler when it is not null, and RaiseClickEvent does nothing while no
 * handler is attached.
 */
using System;
using System.Drawing;
namespace Torlalor.ServiceEngineering.FaultViewer
{
	public class ResetEventArgs : EventArgs
	{
		public UInt32 Address;
		public ResetEventArgs(UInt32 address)
		{
			Address = address;
		}
	}
	public class ButtonInfo
	{
		public UInt32 Address;
		public bool Visible;
		public Image BackImagePressed;
		public Image BackImageUnpressed;
		public Image BackImageDisable;
		public bool Enable;
		private ResetEvent m_Click;
        public event ResetEvent Click
        {
		    add
		    {
               m_Click+=value;
		    }
		    remove
		    {
			     m_Click-=value;
		    }
        }

		public ButtonInfo(UInt32 address, bool visible, bool enable, Image backImagePressed, Image backImageUnpressed, Image backImageDisable, ResetEvent buttonInfo_Click)
		{
			Address = address;
			Visible = visible;
			Enable = enable;
			BackImagePressed = backImagePressed;
			BackImageUnpressed = backImageUnpressed;
			BackImageDisable = backImageDisable;		
			m_Click = null;
			if(buttonInfo_Click != null)
			{
				m_Click += new ResetEvent(buttonInfo_Click);
			}
		}

		public void RaiseClickEvent()
		{
				if(m_Click != null)
			{
				m_Click(this, new ResetEventArgs(Address));
			}
		}


	}
}
