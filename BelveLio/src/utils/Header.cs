using System.Windows.Forms;

namespace BelveLio.utils
{
	/// <summary>
	/// A single column header of the HeaderControl.
	/// </summary>
	public class Header
	{
		/// <summary>
		/// Pushed is set by HeaderControl's mouse handlers and offsets the header's text while it
		/// is drawn.
		/// </summary>
		internal bool Pushed = false;
		/// <summary>
		/// Left is the pixel start of the header within the control and is used for hit testing.
		/// </summary>
		internal int Left = 0;
		private string text;
		internal bool ascending;
		private int width;	//width in pixels, not a percentage
		private HorizontalAlignment textAlign;

		public Header(string text)
		{
			this.text = text;
			ascending = false;
			textAlign = HorizontalAlignment.Left;
		}

		public HorizontalAlignment TextAlign
		{
			get { return textAlign; }
			set { textAlign = value; }
		}
		/// <summary>
		/// width in pixels
		/// </summary>
		public int Width
		{
			get{return width;}
			set{width = value;}
		}

		public string Text
		{
			get{return text;}
			set{text = value;}
		}
	}
}
