/*
 * Wraps a native label control: both constructors create it under the class name BasicEnvCppLabel,
 * hook the active-state handlers and then call InitializeInput. Every property setter forwards to
 * one native call and throws InvalidOperationException when that call returns 0. TextAlign
 * translates between the nine CppTextAlign values and a horizontal plus a vertical native
 * alignment. The border has two looks: while inactive it uses the stored style and width, and
 * while active it uses ActiveElementWidth and ActiveElementColor, switched by the got-active and
 * lost-active handlers.
 */
using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
   public class CppLabel : CppControl
   {
      /// <summary>
      /// The native control is created before the handlers are hooked, so a failed creation leaves
      /// no subscriptions.
      /// </summary>
      public CppLabel(System.Windows.Forms.Form parent) : base(parent)
      {
         if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppLabel", out cppControl) == 0)
            throw new InvalidOperationException("Could not create C++ label control");
         GotActive += new EventHandler(this.CppLabel_GotActive);
         LostActive += new EventHandler (this.CppLabel_LostActive);
         // Runs last, once cppControl holds the native control.
         InitializeInput();
      }

      public CppLabel (CppControl parent): base (parent)
      {
         if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppLabel", out cppControl) == 0)
            throw new InvalidOperationException("Could not create C++ label control");
         GotActive += new EventHandler(this.CppLabel_GotActive);
         LostActive += new EventHandler (this.CppLabel_LostActive);
         InitializeInput();
      }

      public CppTextAlign TextAlign 
      {
         get 
         {
            // These defaults only satisfy definite assignment; the native call overwrites both.
            CppExternal.EnumTextAlignment horAlign = CppExternal.EnumTextAlignment.AlignLeft;
            CppExternal.EnumTextAlignment verAlign = CppExternal.EnumTextAlignment.AlignLeft;
            if (CppExternal.CppGetTextAlignment(cppControl, out horAlign, out verAlign) == 0)
               throw new InvalidOperationException("Could not retrieve the text alignment from the C++ form");
            // The native vertical value reuses the horizontal names: AlignLeft means top,
            // AlignCenter middle and AlignRight bottom.
            switch (horAlign)
            {
               case CppExternal.EnumTextAlignment.AlignLeft:
                  switch (verAlign)
                  {
                     case CppExternal.EnumTextAlignment.AlignLeft:    
                        return CppTextAlign.TopLeft;
                     case CppExternal.EnumTextAlignment.AlignCenter:
                        return CppTextAlign.MiddleLeft;
                     case CppExternal.EnumTextAlignment.AlignRight:
                        return CppTextAlign.BottomLeft;
                  }
                  // A vertical value outside the three cases leaves the switch and falls through
                  // to TopLeft below.
                  break;
               case CppExternal.EnumTextAlignment.AlignCenter:
                  switch (verAlign)
                  {
                     case CppExternal.EnumTextAlignment.AlignLeft:    
                        return CppTextAlign.TopCenter;
                     case CppExternal.EnumTextAlignment.AlignCenter:
                        return CppTextAlign.MiddleCenter;
                     case CppExternal.EnumTextAlignment.AlignRight:
                        return CppTextAlign.BottomCenter;
                  }
                  break;
               case CppExternal.EnumTextAlignment.AlignRight:
                  switch (verAlign)
                  {
                     case CppExternal.EnumTextAlignment.AlignLeft:    
                        return CppTextAlign.TopRight;
                     case CppExternal.EnumTextAlignment.AlignCenter:
                        return CppTextAlign.MiddleRight;
                     case CppExternal.EnumTextAlignment.AlignRight:
                        return CppTextAlign.BottomRight;
                  }
                  break;
            }
            return CppTextAlign.TopLeft; // no default in C# case, table is compleet
         }
         set 
         {
            // A value not listed in the switch keeps these defaults and is sent as TopLeft.
            CppExternal.EnumTextAlignment horAlign = CppExternal.EnumTextAlignment.AlignLeft;
            CppExternal.EnumTextAlignment verAlign = CppExternal.EnumTextAlignment.AlignLeft;
            switch (value)
            {
               // As in the getter, vertical AlignLeft, AlignCenter and AlignRight stand for top,
               // middle and bottom.
               case CppTextAlign.TopLeft: horAlign = CppExternal.EnumTextAlignment.AlignLeft; verAlign = CppExternal.EnumTextAlignment.AlignLeft; break;
               case CppTextAlign.TopCenter: horAlign = CppExternal.EnumTextAlignment.AlignCenter; verAlign = CppExternal.EnumTextAlignment.AlignLeft; break;
               case CppTextAlign.TopRight: horAlign = CppExternal.EnumTextAlignment.AlignRight; verAlign = CppExternal.EnumTextAlignment.AlignLeft; break;
               case CppTextAlign.MiddleLeft: horAlign = CppExternal.EnumTextAlignment.AlignLeft; verAlign = CppExternal.EnumTextAlignment.AlignCenter; break;
               case CppTextAlign.MiddleCenter: horAlign = CppExternal.EnumTextAlignment.AlignCenter; verAlign = CppExternal.EnumTextAlignment.AlignCenter; break;
               case CppTextAlign.MiddleRight: horAlign = CppExternal.EnumTextAlignment.AlignRight; verAlign = CppExternal.EnumTextAlignment.AlignCenter; break;
               case CppTextAlign.BottomLeft: horAlign = CppExternal.EnumTextAlignment.AlignLeft; verAlign = CppExternal.EnumTextAlignment.AlignRight; break;
               case CppTextAlign.BottomCenter: horAlign = CppExternal.EnumTextAlignment.AlignCenter; verAlign = CppExternal.EnumTextAlignment.AlignRight; break;
               case CppTextAlign.BottomRight: horAlign = CppExternal.EnumTextAlignment.AlignRight; verAlign = CppExternal.EnumTextAlignment.AlignRight; break;   
            }
            if (CppExternal.CppSetTextAlignment(cppControl, horAlign, verAlign) == 0)
               throw new InvalidOperationException("Could not set the text alignment for the C++ control");
         }
      }

      /// <summary>
      /// Read and written through the native control; nothing is cached here.
      /// </summary>
      public int Cursor
      {
         get
         {
            int cursor;
            if (CppExternal.CppGetCursor(cppControl, out cursor) == 0)
               throw new InvalidOperationException("Could not get cursor of C++ label control");
            return cursor;
         }
         set
         {
            if (CppExternal.CppSetCursor(cppControl, value) == 0)
               throw new InvalidOperationException("Could not set cursor of C++ label control");
         }
      }

      /// <summary>
      /// Write-only: passes the point's coordinates to the native control.
      /// </summary>
      public System.Drawing.Point ClickAt
      {
         set
         {
            if (CppExternal.CppSetClickAt(cppControl, value.X, value.Y) == 0)
               throw new InvalidOperationException("Could not click at C++ label control");
         }
      }

      /// <summary>
      /// This and the next two flags are write-only and forwarded unchanged; none is stored here.
      /// </summary>
      public bool CursorOn
      {
         set
         {
            if (CppExternal.CppSetCursorOn(cppControl, value) == 0)
               throw new InvalidOperationException("Could set cursor on at C++ label control");
         }
      }

      public bool InvertAtClick
      {
         set
         {
            if (CppExternal.CppSetInvertAtClick(cppControl, value) == 0)
               throw new InvalidOperationException("Could set invert at click at C++ label control");
         }
      }

      public bool InvertColors
      {
         set
         {
            if (CppExternal.CppSetInvertColors(cppControl, value) == 0)
               throw new InvalidOperationException("Could set invert colors at C++ label control");
         }
      }

      /// <summary>
      /// Stored so the lost-active handler and the other border setters can resend the inactive
      /// border.
      /// </summary>
      private BorderStyle border = BorderStyle.BorderNone;
      public BorderStyle Border 
      {
         set 
         {
            border = value;
            // While active the native side shows the active border, so the new style is only
            // stored and applied on the next LostActive.
            if (!IsActive)
            {
               if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, ForeColor.ToArgb() & 0xffffff, ForeColor.ToArgb() & 0xffffff) == 0)
                  throw new InvalidOperationException("Could set border at C++ label control");
            }
         }
      }

      /// <summary>
      /// Width of the inactive border, 1 pixel until BorderWidth is set.
      /// </summary>
      private int borderWidth = 1;
      private Color borderColor = Color.Cyan;
      public Color BorderColor
      {
         get
         {
            return borderColor;
         }
         set
         {
            // Sends borderColor as both colours, while Border, BorderWidth, ForeColor and the
            // lost-active handler send ForeColor, so any of those replaces this colour on the
            // native side.
            borderColor = value;
            if (!IsActive)
            { 
               if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, borderColor.ToArgb() & 0xffffff, borderColor.ToArgb() & 0xffffff) == 0)
                  throw new InvalidOperationException("Could set border color at C++ label control");
            }
         }
      }

      public int BorderWidth
      {
         set
         {
            borderWidth = value;
            if (!IsActive)
            {
               if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, ForeColor.ToArgb() & 0xffffff, ForeColor.ToArgb() & 0xffffff) == 0)
                  throw new InvalidOperationException("Could set border width at C++ label control");
            }
         }
      }

      /// <summary>
      /// Besides storing the colour, resends the border because the inactive border is drawn in
      /// ForeColor.
      /// </summary>
      public override System.Drawing.Color ForeColor
      {
         get
         {
            return base.ForeColor;
         }
         set
         {
            base.ForeColor = value;
            if (!IsActive)
            {
               if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, ForeColor.ToArgb() & 0xffffff, ForeColor.ToArgb() & 0xffffff) == 0)
                  throw new InvalidOperationException("Could set border at C++ label control");
            }
            else
            {
               // While active, the active border is reapplied instead.
               if (CppExternal.CppSetBorder(cppControl, 0xffff, ActiveElementWidth, ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0)
                  throw new InvalidOperationException("Could set border at C++ label control");
            }
         }
      }
      
      private void CppLabel_GotActive(object sender, EventArgs e)
      {
         // Shows the active border from ActiveElementWidth and ActiveElementColor, with alpha
         // removed from the colour.
         if(CppExternal.CppSetBorder(cppControl, 0xffff, ActiveElementWidth, ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0) 
            throw new InvalidOperationException("Could set border at C++ label control");
      }

      private void CppLabel_LostActive(object sender, EventArgs e)
      {
         // Restores the inactive border from the stored style and width, coloured with ForeColor.
         if(CppExternal.CppSetBorder(cppControl, (int) border, borderWidth, ForeColor.ToArgb() & 0xffffff, ForeColor.ToArgb() & 0xffffff) == 0) 
            throw new InvalidOperationException("Could set border at C++ label control");
      }

      /// <summary>
      /// Adds the label text in parentheses to the base description.
      /// </summary>
      public override string ToString()
      {
         return base.ToString () + "(" + this.Text + ")";
      }

      #region Dispose
      private bool disposed;

      /// <summary>
      /// The disposed flag makes a second call do nothing; handlers are removed only when disposing
      /// is true.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (!disposed)
         {
            lock (this)
            {
               if (disposing)
               {
                  GotActive -= new EventHandler(this.CppLabel_GotActive);
                  LostActive -= new EventHandler (this.CppLabel_LostActive);
               }
               disposed = true;
               base.Dispose(disposing);
            }
         }
      }
      #endregion
   }
}
