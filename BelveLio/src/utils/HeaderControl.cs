/*
 * Draws a row of column headers into an offscreen bitmap and copies that bitmap to the screen in
 * one step. SetColumnsTextAndWidth must run before the first paint: it lays the headers out left
 * to right with a separator gap, sizes the control to their total width and creates the bitmap and
 * Graphics that OnPaint draws into. AddScrollMargin appends an empty trailing header and rebuilds
 * the bitmap. Pressing the mouse on a header marks it Pushed so its text paints offset, and
 * releasing the mouse clears it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace BelveLio.utils
{
    /// <summary>
    /// Draws a row of column headers.
    /// </summary>
    class HeaderControl : Control
    {
        Brush textBrush;
        Pen borderPen;
        Color backColor;
        Color foreColor;
        Color borderColor;
        ArrayList _headerList;
        /// <summary>
        /// Pixel gap between headers; SetColumnsTextAndWidth raises it to 2 in hi-res mode.
        /// </summary>
        private int _sepWid = 1;
        /// <summary>
        /// Width of the empty header added by AddScrollMargin; 30 in hi-res mode.
        /// </summary>
        private int _scrollMargin = 15;
        Graphics gxOff; // GDI+ for Offscreen drawing
        Bitmap bitmapOff; // Bitmap for Offscreen drawing
        internal Point[]		m_arrowPoints = new Point[3];
        Size			DropArrowSize = new Size(7,4);
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public HeaderControl()
        {
            backColor = SystemColors.Control;
            foreColor = SystemColors.ControlText;
            // The pen starts black independently of the borderColor field, which keeps its default
            // until BorderColor is set.
            borderPen = new Pen(Color.Black);
            textBrush = new SolidBrush(foreColor);
            _headerList = new ArrayList();
            // Height is read when the offscreen bitmap is created, so a later height change does
            // not resize the bitmap.
            Height = 30;
        }

        /// <summary>
        /// The finalizer releases the pen, brush, offscreen Graphics and bitmap; Dispose does not
        /// release them.
        /// </summary>
        ~HeaderControl()
        {
            borderPen.Dispose();
            textBrush.Dispose();

            if (gxOff != null) gxOff.Dispose();
            if (bitmapOff != null) bitmapOff.Dispose();
        }
        /// <summary>
        /// Only as many headers as both arrays can supply are created. With hiRes false and widths
        /// 50 and 80, the headers start at 0 and 51, ww ends at 132 including a trailing gap, and
        /// the control becomes 132 pixels wide.
        /// </summary>
        public void SetColumnsTextAndWidth(string[] hdrTxt, int[] hdrWid, bool hiRes)
        {
            int hdrCnt = hdrTxt.Length;
            int ww = 0;
            if (hiRes)
            {
                _sepWid = 2;
                _scrollMargin = 30;
            }
            hdrCnt = Math.Min(hdrCnt, hdrWid.Length);
            _headerList.Clear();
            for (int i = 0; i < hdrCnt; i++)
            {
                AddColumnHeader(hdrTxt[i], hdrWid[i], ref ww);
            } 
            
            Width = ww;
            bitmapOff = new Bitmap(Width,Height); 
            gxOff = Graphics.FromImage(bitmapOff); // Get graphics context in offscreen
        }
        /// <summary>
        /// Sets Left from the running position, then advances that position past the header and one
        /// separator; every header added here is centered.
        /// </summary>
        private void AddColumnHeader(string txt, int wid, ref int leftPos)
        {
            Header hdr = new Header(txt);
            hdr.Width = wid;
            hdr.Left = leftPos;
            hdr.TextAlign = HorizontalAlignment.Center;
            leftPos += wid + _sepWid;
            _headerList.Add(hdr);
        }
        /// <summary>
        /// The new empty header starts at the current Width: with Width 132 and a margin of 15 the
        /// control grows to 148. The bitmap is rebuilt because it must match the new size.
        /// </summary>
        public void AddScrollMargin()
        {
            int ww = Width;
            AddColumnHeader("", _scrollMargin, ref ww);
            Width = ww;
            if (gxOff != null) gxOff.Dispose();
            if (bitmapOff != null) bitmapOff.Dispose();
            bitmapOff = new Bitmap(Width,Height); 
            gxOff = Graphics.FromImage(bitmapOff); // Get graphics context in offscreen

            Invalidate();
        }
        /// <summary>
        /// Hides Control.BackColor and only stores the value; the next paint clears with it before
        /// the gradient is drawn.
        /// </summary>
        public Color BackColor
        {
            get { return backColor; }
            set
            {
                backColor = value;
            }
        }
        public Color ForeColor
        {
            get { return foreColor; }
            set
            {
                if (foreColor != value)
                {
                    foreColor = value;
                    textBrush.Dispose();
                    textBrush = new SolidBrush(foreColor);
                }
            }
        }
        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                if (borderColor != value)
                {
                    borderColor = value;
                    borderPen.Dispose();
                    borderPen = new Pen(borderColor);
                }
            }
        }

        /// <summary>
        /// Paints the headers offscreen and copies the image to the screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Draws into the offscreen Graphics, which is null until SetColumnsTextAndWidth has
            // run.
            Graphics gr = gxOff;

            // First paint the background
            gr.Clear(backColor);

            // Fill the background with gradient
            GradientFill.Fill(gr,ClientRectangle,Color.White,Color.LightGray,GradientFill.FillDirection.TopToBottom);
            // now loop thru column headers and paint borders and text
            Rectangle rc = Rectangle.Empty;
            // xOffset steps by Width + _sepWid, so it stays on each header's Left.
            int xOffset = 0;
            for (int i = 0; i < _headerList.Count; i++)
            {
                Header hdr = (Header) _headerList[i];
                SizeF dim = gr.MeasureString(hdr.Text,Font);
                // Centered text is offset by half the free space, so a header 80 wide with text 40
                // wide puts the text at xOffset + 20. Right puts the text flush with the header's
                // right edge, and Left indents it 5 pixels.
                switch(hdr.TextAlign)
                {
                case HorizontalAlignment.Center :
                    rc = new Rectangle(
                        (int)(hdr.Width - dim.Width)/2 + xOffset,
                        (int)(Height -dim.Height)/2,
                        (int)dim.Width,
                        (int)dim.Height);
                    break;
                case HorizontalAlignment.Left :
                    rc = new Rectangle(xOffset + 5,
                        (int)(Height -dim.Height)/2,
                        (int)dim.Width,
                        (int)dim.Height);
                    break;
                case HorizontalAlignment.Right :
                    rc = new Rectangle(
                        (int)(hdr.Width-dim.Width)+ xOffset ,
                        (int)(Height -dim.Height)/2,
                        (int)dim.Width,
                        (int)dim.Height);
                    break;
                }
                if (hdr.Pushed)
                {
                    rc.X += 1;
                    rc.Y += 1;
                }

                gr.DrawString(hdr.Text,Font,textBrush,rc);
                gr.DrawLine(borderPen,xOffset,0,xOffset,Height);
                // shadow
                gr.DrawLine(Pens.White,xOffset + 1,0,xOffset + 1,Height);
                xOffset += hdr.Width + _sepWid;
            } // for all columns
            DrawBorder(gr);

            e.Graphics.DrawImage(bitmapOff,0,0); // Image to screen
            // end OnPaint
        }

        /// <summary>
        /// Checks headers in order: those before the hit lose Pushed, the hit one gains it and the
        /// loop stops, so later headers keep their state. A click in a separator gap matches none
        /// and clears every header.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            for (int i = 0; i < _headerList.Count; i++)
            {
                Header hdr = (Header) _headerList[i];
                // e.X and e.Y are client coordinates, so the header spans from 0 to Height.
                Rectangle rc = new Rectangle(
                    hdr.Left,
                    0,
                    hdr.Width,
                    Height);
                if (rc.Contains(e.X,e.Y))
                {
                    hdr.Pushed = true;
                    Invalidate();
                    return;
                }
                hdr.Pushed = false;
            }
        }

        /// <summary>
        /// Clears only the first pushed header found and repaints; with none pushed nothing is
        /// redrawn.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            for (int i = 0; i < _headerList.Count; i++)
            {
                Header hdr = (Header) _headerList[i];
                if (hdr.Pushed == true)
                {
                    hdr.Pushed = false;
                    Invalidate();
                    return;
                }
            }
        }

        /// <summary>
        /// Prevent base class from painting background
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Intentionally do nothing
        }

        /// <summary>
        /// Draw a border around the panel
        /// </summary>
        private void DrawBorder(Graphics gr)
        {
            // DrawRectangle covers one pixel more than its width and height, so shrinking by one
            // keeps the right and bottom edges inside the client area.
            Rectangle rc = ClientRectangle;
            rc.Height -= 1;
            rc.Width -= 1;
            gr.DrawRectangle(borderPen,rc);
        }
        /// <summary>
        /// Both arrows start 11 pixels left of xPos. Down has a 7-pixel base with its tip 4 pixels
        /// below the middle, and up has a 9-pixel base with its tip 5 pixels above. With Height 30
        /// and font size 8, the base sits at y = 13 + 4 - 2 = 15.
        /// </summary>
        private void PrepareArrowpoints(int xPos, bool arrowDown)
        {
            if (arrowDown)
            {
                m_arrowPoints[0].X = xPos- (DropArrowSize.Width + 4);
                m_arrowPoints[0].Y = ((Height - DropArrowSize.Height+1)/2)
                    + ((int)Font.Size/2)-2;
                m_arrowPoints[1].X = m_arrowPoints[0].X + DropArrowSize.Width;
                m_arrowPoints[1].Y = m_arrowPoints[0].Y ;
                m_arrowPoints[2].X = m_arrowPoints[0].X + (DropArrowSize.Width/2);
                m_arrowPoints[2].Y = m_arrowPoints[0].Y + DropArrowSize.Height;
            }
            else
            {
                m_arrowPoints[0].X = xPos- (DropArrowSize.Width + 4);
                m_arrowPoints[0].Y = ((Height - DropArrowSize.Height+1)/2)
                    + ((int)Font.Size/2)-2;
                m_arrowPoints[1].X = m_arrowPoints[0].X + DropArrowSize.Width + 2;
                m_arrowPoints[1].Y = m_arrowPoints[0].Y ;
                m_arrowPoints[2].X = m_arrowPoints[0].X + (DropArrowSize.Width/2) + 1;
                m_arrowPoints[2].Y = m_arrowPoints[0].Y - (DropArrowSize.Height + 1);
            }

        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Releases only the designer container; the pen, brush and bitmap are left to the
            // finalizer.
            if( disposing && components != null )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
		#endregion
        // end HeaderControl
    }
}
