/*
 * Cursor objects for an FFT spectrum display. They move line positions held in a shared
 * CursorProperties object in response to arrow keys, soft keys and stylus taps, and compute
 * readout values from spectrum data. The abstract Cursor base holds the key handling: a first
 * press moves one line, later presses while the key is held step further as a press counter grows,
 * and release resets that state. Hard keys move the main cursor line, and the delta, reference and
 * symmetric delta cursors then reposition their own lines or recompute their stored differences
 * from it. Soft keys instead move each cursor's own line through CurrentCursorFFTLineNo.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using PRIROLOR.Platform.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
   public partial class CppFFTSpectrumView : ILocalizable
   {
      #region Cursor-Classes
      /// <summary>
      /// Abstract base for every cursor kind. It keeps the key-press state (hard-key and soft-key
      /// flags plus the acceleration counter acclCnt) and reads and writes line positions only
      /// through cursorProperties. Virtual members default to doing nothing or returning 0 or null,
      /// so each subclass overrides only what it needs.
      /// </summary>
      private abstract class Cursor
      {
         #region Constructor
         /// <summary>
         /// Holds every cursor line number, the range limits, the display resolution and the
         /// computed results. Subclasses share the main cursor line through it, which is how a
         /// hard-key move of the main line drives the companion lines of the delta, reference and
         /// symmetric delta cursors.
         /// </summary>
         protected CppFFTSpectrumView.CursorProperties cursorProperties;
         public Cursor(CppFFTSpectrumView.CursorProperties cursorProperties)
         {
            this.cursorProperties = cursorProperties;
         }
         #endregion
         /// <summary>
         /// The base version reads as 0 and discards writes. Each subclass maps it to its own line
         /// in cursorProperties, and the soft-key stepping in this class moves whichever line it
         /// maps to.
         /// </summary>
         public virtual short CurrentCursorFFTLineNo
         {
            get { return 0; }
            set { ; }
         }
         /// <summary>
         /// Readout computed by subclass UpdateValue methods; stays 0 until one of them runs.
         /// </summary>
         public double cursorValue = 0;
         /// <summary>
         /// Label shown with cursorValue, set by subclass constructors; MainCursor leaves it null.
         /// </summary>
         public string valueName;
         //Hard-Key	
         protected bool isKeyDown = false;

         //Soft-Key
         protected bool isSoftKeyDown = false;
         /// <summary>
         /// True while repeated presses are treated as a held key. It is cleared on release, on a
         /// single press, and when continuous stepping reaches the edge of the range.
         /// </summary>
         protected bool isContinuousKeyPressed = false;
         public bool IsContinuousKeyPressed
         {
            get { return this.isContinuousKeyPressed; }
         }
         public bool IsSoftKeyDown
         {
            get
            {
               return this.isSoftKeyDown;
            }
            // Setting true only takes effect while acclCnt is 0, so a key-down signal during an
            // accelerated run is ignored. Setting false also clears the continuous flag and resets
            // acclCnt, so the next run starts again at the base step.
            set
            {
               if (value == true)
               {
                  if (this.acclCnt == 0)
                  {
                     this.isSoftKeyDown = value;
                  }
               }
               else
               {
                  this.isSoftKeyDown = value;
               }
               if (this.isSoftKeyDown == false)
               {
                  this.isContinuousKeyPressed = false;
               }
               if (this.isSoftKeyDown == false)
               {
                  this.acclCnt = 0;
               }
            }
         }
         /// <summary>
         /// Counts continuous steps since the key went down. Both continuous handlers read it to
         /// choose the step multiplier, and it is reset to 0 on release.
         /// </summary>
         protected short acclCnt = 0;
         /// <summary>
         /// Set on every KeyPressed call and cleared by KeyReleased; the first press of a run
         /// clears it again right after arming isKeyDown.
         /// </summary>
         public bool isKeyPressed = false;

         #region Hard-Key
         /// <summary>
         /// Converts the arrow key to a direction (Right means UP, any other key means DOWN) and
         /// moves the main cursor line through KeyPressed.
         /// </summary>
         public virtual void HardKeyPressed(System.Windows.Forms.Keys keyDetails, ArrayList fftValuesArray)
         {
            // The first list element must be a double[]; any other type makes this cast throw.
            double[] fftValues = (double[])fftValuesArray[0];
            int keyDirection = (int)Enums.HardKeyDirection.DOWN;
            if (keyDetails.Equals(Keys.Right))
               keyDirection = (int)Enums.HardKeyDirection.UP;
            this.KeyPressed(keyDirection);
         }
         #endregion

         #region Soft-Key
         /// <summary>
         /// While isSoftKeyDown is false, a press moves the cursor by exactly one line. Once the
         /// caller sets the flag, each further call takes an accelerated step, and acclCnt is
         /// incremented after the move, so a higher multiplier only applies from the next call.
         /// </summary>
         public virtual void SoftKeyPressed(int keyDirection, ArrayList fftValuesArray)
         {
            if (this.isSoftKeyDown)
            {
               this.isContinuousKeyPressed = true;
               this.HandleContinuousSoftKeyPress(keyDirection);
               this.acclCnt++;
            }
            else
            {
               this.HandleSingleSoftKeyPress(keyDirection);
               this.isContinuousKeyPressed = false;
            }
         }
         /// <summary>
         /// Steps this cursor's own line by a resolution-scaled, accelerated increment, keeping a
         /// margin of one multiplicator from the range ends before it creeps to the limits line by
         /// line.
         /// </summary>
         private void HandleContinuousSoftKeyPress(int keyDirection)
         {
            short newFFTLineValue;
            short cursorIncrement = 0;

            short currentFFTDisplayResolutionMultiplicator = 0;
            // The multiplicator is DisplayResolution truncated to a whole number, or 1 when the
            // resolution is below 1; for example 2.7 gives 2, and that is also the base step.
            if (cursorProperties.DisplayResolution >= 1.0F)
            {
               currentFFTDisplayResolutionMultiplicator = (short)cursorProperties.DisplayResolution;
               cursorIncrement = currentFFTDisplayResolutionMultiplicator;
            }
            else
            {
               currentFFTDisplayResolutionMultiplicator = (short)1;
               cursorIncrement = 1;
            }

            // acclCnt from 16 to 34 doubles the step, 36 to 59 triples it, and 61 and above
            // quadruples it; any other count keeps the base step. With multiplicator 2 and acclCnt
            // 40 the step is 6.
            if (this.acclCnt > 15 && this.acclCnt < 35)
            {
               cursorIncrement = (short)(currentFFTDisplayResolutionMultiplicator * 2);
            }
            else if (this.acclCnt > 35 && this.acclCnt < 60)
            {
               cursorIncrement = (short)(currentFFTDisplayResolutionMultiplicator * 3);
            }
            else if (this.acclCnt > 60)
            {
               cursorIncrement = (short)(currentFFTDisplayResolutionMultiplicator * 4);
            }

            if (keyDirection == (int)Enums.HardKeyDirection.UP)
            {
               newFFTLineValue = this.CurrentCursorFFTLineNo;
               if (cursorProperties.MaxCursorFFTLineNo - currentFFTDisplayResolutionMultiplicator >= newFFTLineValue)
               {
                  newFFTLineValue = (short)(newFFTLineValue + cursorIncrement);
                  if (newFFTLineValue <= cursorProperties.MaxCursorFFTLineNo - currentFFTDisplayResolutionMultiplicator)
                  {
                     this.CurrentCursorFFTLineNo = newFFTLineValue;
                  }
                  else
                  {
                     this.CurrentCursorFFTLineNo = (short)(cursorProperties.MaxCursorFFTLineNo - currentFFTDisplayResolutionMultiplicator + 1);
                  }
               }
               else
               {
                  // Inside the top margin the line creeps one step toward Max, and isSoftKeyDown
                  // is cleared so the following press is handled as a single step.
                  if (cursorProperties.MaxCursorFFTLineNo > newFFTLineValue)
                  {
                     this.CurrentCursorFFTLineNo = (short)(newFFTLineValue + 1);
                     this.isSoftKeyDown = false;
                  }
               }
            }
            else
            {
               newFFTLineValue = this.CurrentCursorFFTLineNo;
               if (cursorProperties.MinCursorFFTLineNo + currentFFTDisplayResolutionMultiplicator + cursorProperties.BasebandOffset <= newFFTLineValue)
               {
                  newFFTLineValue = (short)(newFFTLineValue - cursorIncrement);
                  if (newFFTLineValue >= cursorProperties.MinCursorFFTLineNo + currentFFTDisplayResolutionMultiplicator + cursorProperties.BasebandOffset)
                  {
                     this.CurrentCursorFFTLineNo = newFFTLineValue;
                  }
                  else
                  {
                     this.CurrentCursorFFTLineNo = (short)(cursorProperties.MinCursorFFTLineNo + currentFFTDisplayResolutionMultiplicator + cursorProperties.BasebandOffset - 1);
                  }
               }
               else
               {
                  // Below that bound the line can still creep down to MinCursorFFTLineNo one line
                  // at a time, with BasebandOffset not considered, and continuous mode ends.
                  if (cursorProperties.MinCursorFFTLineNo < newFFTLineValue)
                  {
                     this.CurrentCursorFFTLineNo = (short)(newFFTLineValue - 1);
                     this.isSoftKeyDown = false;
                  }
               }
            }
         }
         /// <summary>
         /// Moves this cursor's own line by one while it stays strictly inside Min..Max. A
         /// direction value other than UP or DOWN changes nothing.
         /// </summary>
         private void HandleSingleSoftKeyPress(int keyDirection)
         {
            short newFFTLineValue = this.CurrentCursorFFTLineNo;
            if (keyDirection == (short)(int)Enums.HardKeyDirection.UP)
            {
               if (cursorProperties.MaxCursorFFTLineNo > newFFTLineValue)
               {
                  this.CurrentCursorFFTLineNo = (short)(newFFTLineValue + 1);
               }
            }
            else if (keyDirection == (short)(int)Enums.HardKeyDirection.DOWN)
            {
               if (cursorProperties.MinCursorFFTLineNo < newFFTLineValue)
               {
                  this.CurrentCursorFFTLineNo = (short)(newFFTLineValue - 1);
               }
            }
         }

         /// <summary>
         /// Both Initialize overloads are empty; subclasses override the one they use to place
         /// their lines from the current main line.
         /// </summary>
         public virtual void Initialize(ArrayList fftValues)
         {
         }

         public virtual void Initialize()
         {
         }
         #endregion

         /// <summary>
         /// Returns null here. Subclasses return a newly built array of their line numbers, so
         /// editing the returned array does not move any cursor.
         /// </summary>
         public virtual short[] CursorFFTLineNos
         {
            get { short[] CursorFFTLine = null; return CursorFFTLine; }
         }

         #region Stylus
         /// <summary>
         /// Stylus taps are ignored unless a subclass overrides one of these overloads.
         /// </summary>
         public virtual void StylusIsTapped(short startFFTLineNo, short endFFTLineNo, ArrayList fftValues)
         {
         }

         public virtual void StylusIsTapped(short newFFTLineNo, ArrayList fftValues)
         {
         }
         #endregion

         #region Update
         public virtual void UpdateValue(ArrayList fftValuesArray)
         {
         }
         #endregion

         #region Key Press
         /// <summary>
         /// Hard-key stepping always acts on MainCursorFFTLineNo, whatever the cursor kind. The
         /// line moves by one only while it is strictly inside the Min..Max range.
         /// </summary>
         public void HandleSingleKeyPress(int keyDirection)
         {
            short currentFFTLineNo = this.cursorProperties.MainCursorFFTLineNo;
            this.isContinuousKeyPressed = false;
            if (keyDirection == (int)Enums.HardKeyDirection.UP)
            {
               if (cursorProperties.MaxCursorFFTLineNo > cursorProperties.MainCursorFFTLineNo)
               {
                  cursorProperties.MainCursorFFTLineNo = (short)(currentFFTLineNo + 1);
               }
            }
            else if (cursorProperties.MinCursorFFTLineNo < cursorProperties.MainCursorFFTLineNo)
            {
               cursorProperties.MainCursorFFTLineNo = (short)(currentFFTLineNo - 1);
            }
         }

         /// <summary>
         /// Uses the same multiplicator, acceleration bands and margins as
         /// HandleContinuousSoftKeyPress, but applies them to the main line.
         /// </summary>
         public void HandleContinuousKeyPress(int keyDirection)
         {
            short newFFTLineValue;
            short cursorIncrement = 0;

            short currentFFTDisplayResolutionMultiplicator = 0;
            if (cursorProperties.DisplayResolution >= 1.0F)
            {
               currentFFTDisplayResolutionMultiplicator = (short)cursorProperties.DisplayResolution;
               cursorIncrement = currentFFTDisplayResolutionMultiplicator;
            }
            else
            {
               currentFFTDisplayResolutionMultiplicator = (short)1;
               cursorIncrement = 1;
            }

            if (this.acclCnt > 15 && this.acclCnt < 35)
            {
               cursorIncrement = (short)(currentFFTDisplayResolutionMultiplicator * 2);
            }
            else if (this.acclCnt > 35 && this.acclCnt < 60)
            {
               cursorIncrement = (short)(currentFFTDisplayResolutionMultiplicator * 3);
            }
            else if (this.acclCnt > 60)
            {
               cursorIncrement = (short)(currentFFTDisplayResolutionMultiplicator * 4);
            }

            if (keyDirection == (int)Enums.HardKeyDirection.UP)
            {
               newFFTLineValue = cursorProperties.MainCursorFFTLineNo;
               if (cursorProperties.MaxCursorFFTLineNo - currentFFTDisplayResolutionMultiplicator >= newFFTLineValue)
               {
                  newFFTLineValue = (short)(cursorProperties.MainCursorFFTLineNo + cursorIncrement);
                  if (newFFTLineValue <= cursorProperties.MaxCursorFFTLineNo - currentFFTDisplayResolutionMultiplicator)
                  {
                     cursorProperties.MainCursorFFTLineNo = newFFTLineValue;
                  }
                  else
                  {
                     cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.MaxCursorFFTLineNo - currentFFTDisplayResolutionMultiplicator + 1);
                     // A clamped jump clears isKeyDown, so KeyPressed takes the single-step path
                     // on the next press and the acceleration run starts over.
                     this.isKeyDown = false;
                     this.isContinuousKeyPressed = false;
                  }
               }
               else
               {
                  // Within the top margin the main line creeps by one. isKeyDown stays set, so
                  // later presses keep entering this method until the line reaches Max.
                  if (cursorProperties.MaxCursorFFTLineNo > newFFTLineValue)
                  {
                     cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.MainCursorFFTLineNo + 1);
                     this.isContinuousKeyPressed = false;
                  }
               }
            }
            else
            {
               newFFTLineValue = cursorProperties.MainCursorFFTLineNo;
               if (cursorProperties.MinCursorFFTLineNo + currentFFTDisplayResolutionMultiplicator + cursorProperties.BasebandOffset <= newFFTLineValue)
               {
                  newFFTLineValue = (short)(cursorProperties.MainCursorFFTLineNo - cursorIncrement);
                  if (newFFTLineValue >= cursorProperties.MinCursorFFTLineNo + currentFFTDisplayResolutionMultiplicator + cursorProperties.BasebandOffset)
                  {
                     cursorProperties.MainCursorFFTLineNo = newFFTLineValue;
                  }
                  else
                  {
                     // Mirrors the top clamp: the line lands one below Min + multiplicator +
                     // BasebandOffset and the held-key state is dropped.
                     cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.MinCursorFFTLineNo + currentFFTDisplayResolutionMultiplicator + cursorProperties.BasebandOffset - 1);
                     this.isKeyDown = false;
                     this.isContinuousKeyPressed = false;
                  }
               }
               else
               {
                  if (cursorProperties.MinCursorFFTLineNo < newFFTLineValue)
                  {
                     cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.MainCursorFFTLineNo - 1);
                     this.isContinuousKeyPressed = false;
                  }
               }
            }
         }

         /// <summary>
         /// Must be called when the hard key goes up. It clears all hard-key state and acclCnt, so
         /// the next press is treated as a fresh first press.
         /// </summary>
         public void KeyReleased()
         {
            this.isKeyDown = false;
            this.isContinuousKeyPressed = false;
            this.acclCnt = 0;
            this.isKeyPressed = false;
         }

         /// <summary>
         /// Works as a small state machine. The first call with isKeyDown false takes a single step
         /// and, when acclCnt is 0, arms isKeyDown. Every later call until KeyReleased takes the
         /// continuous path and increments acclCnt after moving, so press k uses acclCnt k−2 and
         /// the step first doubles on the 18th press.
         /// </summary>
         public void KeyPressed(int keyDirection)
         {
            this.isKeyPressed = true;
            short currentFFTLineNo = this.cursorProperties.MainCursorFFTLineNo;

            if (isKeyDown)
            {
               isKeyDown = true;
               this.isContinuousKeyPressed = true;
               this.HandleContinuousKeyPress(keyDirection);
               this.acclCnt++;
            }
            else
            {
               this.HandleSingleKeyPress(keyDirection);
               if (this.acclCnt == 0)
               {
                  this.isKeyDown = true;
                  this.isKeyPressed = false;
               }
               this.isContinuousKeyPressed = false;
            }
         }

         #endregion
      }
      #endregion

      #region Main Cursor Class
      /// <summary>
      /// A cursor on the main line itself. Its CurrentCursorFFTLineNo is MainCursorFFTLineNo, so
      /// hard keys and soft keys both move the same line.
      /// </summary>
      private class MainCursor : Cursor
      {
         #region Constructor
         public MainCursor(CppFFTSpectrumView.CursorProperties cursorProperties)
            : base(cursorProperties)
         {
         }
         #endregion

         #region Properties
         public override short[] CursorFFTLineNos
         {
            // Wraps the single main line in a new one-element array on every read.
            get { short[] CursorFFTLine = new short[1]; CursorFFTLine[0] = cursorProperties.MainCursorFFTLineNo; return CursorFFTLine; }
         }

         public override short CurrentCursorFFTLineNo
         {
            get
            {
               return cursorProperties.MainCursorFFTLineNo;
            }
            set
            {
               cursorProperties.MainCursorFFTLineNo = value;
            }
         }
         #endregion

         #region Soft-Key
         public override void SoftKeyPressed(int keyDirection, ArrayList fftValues)
         {
            base.SoftKeyPressed(keyDirection, fftValues);
         }
         #endregion

         #region Stylus
         /// <summary>
         /// A tap writes the main line directly with no range check, so the caller must pass a line
         /// within Min..Max.
         /// </summary>
         public override void StylusIsTapped(short newCursorFFTLineNo, ArrayList fftValues)
         {
            cursorProperties.MainCursorFFTLineNo = newCursorFFTLineNo;
         }
         #endregion

         #region Update
         public void UpdateValue()
         {
         }
         #endregion

         #region AutoFind Peak
         public void AutoPeakFind(double[] levelValues)
         {
            double cursorMaxValue = 0.0;
            short cursorMaxLine = 0;

            // Seeding with the Min line's own value rather than 0 lets a spectrum whose values are
            // all negative still yield its true peak.
            cursorMaxValue = levelValues[cursorProperties.MinCursorFFTLineNo];
            cursorMaxLine = cursorProperties.MinCursorFFTLineNo;
            for (short lineNumber = (short)(cursorProperties.MinCursorFFTLineNo + 1); lineNumber <= cursorProperties.MaxCursorFFTLineNo; lineNumber++)
            {
               if (levelValues[lineNumber] > cursorMaxValue)
               {
                  cursorMaxValue = levelValues[lineNumber];
                  cursorMaxLine = lineNumber;
               }

            }
            cursorProperties.MainCursorFFTLineNo = cursorMaxLine;

            return;
         }
         #endregion
      }
      #endregion

      #region Tone Cursor Class
      /// <summary>
      /// A cursor that jumps between entries of toneLines instead of single FFT lines. toneLines
      /// and toneCount are assigned from outside, and the first toneCount entries are treated as
      /// neighbours in array order.
      /// </summary>
      private class ToneCursor : Cursor
      {
         #region Constructor
         /// <summary>
         /// Must hold at least toneCount entries, because the soft-key search reads up to that
         /// count.
         /// </summary>
         public short[] toneLines;
         public short toneCount;
         public ToneCursor(CppFFTSpectrumView.CursorProperties cursorProperties)
            : base(cursorProperties)
         {
            this.valueName = "Tone:";
         }
         #endregion

         #region Properties
         public override short[] CursorFFTLineNos
         {
            get { short[] CursorFFTLine = new short[1]; CursorFFTLine[0] = cursorProperties.ToneCursorFFTLineNo; return CursorFFTLine; }
         }

         public override short CurrentCursorFFTLineNo
         {
            get
            {
               return cursorProperties.ToneCursorFFTLineNo;
            }
            set
            {
               cursorProperties.ToneCursorFFTLineNo = value;
            }
         }

         /// <summary>
         /// Position in toneLines of the tone cursor, stored in cursorProperties next to its line
         /// number so both stay in step.
         /// </summary>
         public short CurrentCursorFFTLineIndex
         {
            get { return cursorProperties.ToneCursorFFTLineIndex; }
            set { cursorProperties.ToneCursorFFTLineIndex = value; }
         }
         #endregion

         #region Initialize
         /// <summary>
         /// Places the cursor on the most prominent tone, copying both its line number and its
         /// index.
         /// </summary>
         public override void Initialize()
         {
            cursorProperties.ToneCursorFFTLineNo = cursorProperties.MostPromToneLineNo;
            cursorProperties.ToneCursorFFTLineIndex = cursorProperties.MostPromToneLineIndex;
         }

         #endregion

         #region Soft-Key
         /// <summary>
         /// Soft keys use no acceleration here; each press moves to the neighbouring tone entry.
         /// </summary>
         public override void SoftKeyPressed(int keyDirection, ArrayList fftValuesArray)
         {
            short newFFTLineValue = this.CurrentCursorFFTLineNo;
            short cursorIndex = 0;

            // Finds the index of the current line. If several entries match, the last one wins; if
            // none matches, the index stays 0, so UP goes to entry 1.
            for (short i = 0; i < toneCount; i++)
            {
               if (toneLines[i] == this.CurrentCursorFFTLineNo)
               {
                  cursorIndex = i;
               }
            }
            if (keyDirection == (int)Enums.HardKeyDirection.UP)
            {
               // Example: toneLines {40, 55, 70}, toneCount 3, cursor on 55 gives index 1, and UP
               // moves to 70. A further UP does nothing because toneCount is not greater than 3.
               // The current line must also be below MaxCursorFFTLineNo, while the target tone
               // line is taken as stored.
               if (cursorProperties.MaxCursorFFTLineNo > newFFTLineValue && toneCount > cursorIndex + 1)
               {
                  this.CurrentCursorFFTLineIndex = (short)(cursorIndex + 1);
                  this.CurrentCursorFFTLineNo = toneLines[this.CurrentCursorFFTLineIndex];
               }
            }
            else if (keyDirection == (int)Enums.HardKeyDirection.DOWN)
            {
               // DOWN needs the current line above MinCursorFFTLineNo and a lower entry to exist
               // (index above 0).
               if (cursorProperties.MinCursorFFTLineNo < newFFTLineValue && cursorIndex > 0)
               {
                  this.CurrentCursorFFTLineIndex = (short)(cursorIndex - 1);
                  this.CurrentCursorFFTLineNo = toneLines[this.CurrentCursorFFTLineIndex];
               }
            }
         }
         #endregion

         #region Stylus
         /// <summary>
         /// A tap sets the shared main cursor line; the two-point overload below uses only its
         /// start line.
         /// </summary>
         public override void StylusIsTapped(short newFFTLineNo, ArrayList fftValuesArray)
         {
            double[] fftValues = (double[])fftValuesArray[0];
            cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
         }
         public override void StylusIsTapped(short startFFTLineNo, short endFFTLineNo, ArrayList fftValuesArray)
         {
            cursorProperties.MainCursorFFTLineNo = startFFTLineNo;
         }
         #endregion
      }
      #endregion

      #region Delta Cursor Class
      /// <summary>
      /// A second line kept at a signed offset DeltaDifference from the main line. The offset is
      /// preserved as the main line moves and is recomputed whenever the delta line itself is moved
      /// by soft key or stylus.
      /// </summary>
      private class DeltaCursor : Cursor
      {
         #region Constructor
         public DeltaCursor(CppFFTSpectrumView.CursorProperties cursorProperties)
            : base(cursorProperties)
         {
            this.valueName = "Sum:";
         }
         #endregion

         #region Hard-Key
         /// <summary>
         /// The main line is moved first; then UpdateDeltaCursor drags the delta line along. The
         /// order matters because UpdateDeltaCursor reads the already-updated main line.
         /// </summary>
         public override void HardKeyPressed(System.Windows.Forms.Keys keyDetails, ArrayList fftValuesArray)
         {
            int keyDirection = (int)Enums.HardKeyDirection.DOWN;
            if (keyDetails.Equals(Keys.Right))
            {
               keyDirection = (int)Enums.HardKeyDirection.UP;
            }

            this.KeyPressed(keyDirection);
            this.UpdateDeltaCursor();
         }
         #endregion

         #region Properties

         public override short[] CursorFFTLineNos
         {
            get { short[] CursorFFTLine = new short[1]; CursorFFTLine[0] = cursorProperties.DeltaCursorFFTLineNo; return CursorFFTLine; }
         }

         /// <summary>
         /// Soft-key stepping in the base class moves the delta line through this property, leaving
         /// the main line where it is.
         /// </summary>
         public override short CurrentCursorFFTLineNo
         {
            get
            {
               return cursorProperties.DeltaCursorFFTLineNo;
            }
            set
            {
               cursorProperties.DeltaCursorFFTLineNo = value;
            }
         }
         #endregion

         #region Initialize
         /// <summary>
         /// Places the delta line at main + DeltaDifference, clamped to Min..Max. When clamped, the
         /// difference is recomputed from the actual lines. For example, main 95, difference 10 and
         /// Max 100 put the delta line on 100 and store 5.
         /// </summary>
         public override void Initialize(ArrayList fftValuesArray)
         {
            short newFFTLineValue;
            short currentFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            short currentFFTLineDifference = cursorProperties.DeltaDifference;

            newFFTLineValue = (short)(currentFFTLineNo + currentFFTLineDifference);
            if (newFFTLineValue > cursorProperties.MaxCursorFFTLineNo)
            {
               cursorProperties.DeltaCursorFFTLineNo = cursorProperties.MaxCursorFFTLineNo;
               this.UpdateDeltaDiff();
            }
            else if (newFFTLineValue < cursorProperties.MinCursorFFTLineNo)
            {
               cursorProperties.DeltaCursorFFTLineNo = cursorProperties.MinCursorFFTLineNo;
               this.UpdateDeltaDiff();
            }
            else
            {
               cursorProperties.DeltaCursorFFTLineNo = newFFTLineValue;
            }
         }

         /// <summary>
         /// Keeps the stored difference and pushes the main line back instead when the delta line
         /// would leave the range. For example, main 95, difference 10 and Max 100 put the delta
         /// line on 100 and the main line on 90.
         /// </summary>
         public void UpdateDeltaCursor()
         {
            short newFFTLineValue;
            short currentFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            short currentFFTLineDifference = cursorProperties.DeltaDifference;

            newFFTLineValue = (short)(currentFFTLineNo + currentFFTLineDifference);
            if (newFFTLineValue > cursorProperties.MaxCursorFFTLineNo)
            {
               cursorProperties.DeltaCursorFFTLineNo = cursorProperties.MaxCursorFFTLineNo;
               cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.DeltaCursorFFTLineNo - currentFFTLineDifference);
            }
            else if (newFFTLineValue < cursorProperties.MinCursorFFTLineNo)
            {
               cursorProperties.DeltaCursorFFTLineNo = cursorProperties.MinCursorFFTLineNo;
               cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.DeltaCursorFFTLineNo - currentFFTLineDifference);
            }
            else
            {
               cursorProperties.DeltaCursorFFTLineNo = newFFTLineValue;
            }
         }

         /// <summary>
         /// Stores delta minus main as a signed value; for example, main 40 and delta 35 give −5. A
         /// negative value means the delta line sits below the main line.
         /// </summary>
         public void UpdateDeltaDiff()
         {
            short oldDiff;
            short startLine, endLine;
            startLine = cursorProperties.MainCursorFFTLineNo;
            endLine = cursorProperties.DeltaCursorFFTLineNo;
            oldDiff = (short)(endLine - startLine);
            cursorProperties.DeltaDifference = oldDiff;
         }
         #endregion

         #region Update
         /// <summary>
         /// An overload with different parameters, not an override, so a call through
         /// Cursor.UpdateValue(ArrayList) runs the empty base method instead. It aggregates every
         /// entry of deltaValues.
         /// </summary>
         public void UpdateValue(double[] deltaValues, double[] corrections)
         {
            double cursorValue = 0.0;
            short point = 0;
            double linearSum = 0;
            double fSum = 0;

            int signalDim = deltaValues.Length;
            // RMS sums squares, while Pwr, PSD and ESD sum the values as they are. Any other
            // scaling string leaves the sum at 0.
            switch (cursorProperties.Scaling)
            {
               case "RMS":
                  {
                     for (point = 0; point < deltaValues.Length; point++)
                     {
                        linearSum += deltaValues[point] * deltaValues[point];
                     }
                  }
                  break;
               case "Pwr":
               case "PSD":
               case "ESD":
                  {
                     for (point = 0; point < deltaValues.Length; point++)
                     {
                        linearSum += deltaValues[point];
                     }
                  }
                  break;
            }
            fSum = linearSum;

            // With Hanning the sum is divided by 1.5 before the final scaling. Example: RMS values
            // 3 and 4 give 25 and a result of 5, or about 4.08 with Hanning (√16.67).
            if (cursorProperties.IsHanning) fSum = linearSum / 1.5;
            if (cursorProperties.Scaling == "RMS")
            {
               cursorValue = Math.Sqrt(fSum);
            }
            else if (cursorProperties.Scaling == "PSD" || cursorProperties.Scaling == "Pwr")
            {
               cursorValue = fSum;
            }
            else if (cursorProperties.Scaling == "ESD")
            {
               // ESD scales by corrections[1], so corrections needs at least two entries whenever
               // ESD is selected.
               cursorValue = fSum * corrections[1];
            }
            else if (cursorProperties.Scaling == "Peak" || cursorProperties.Scaling == "PeakPeak")
            {
               // Peak scalings store a fixed constant that does not depend on deltaValues.
               cursorValue = -32768.00;
            }
            // The result goes both to the shared PowerSum and to this cursor's cursorValue
            // readout.
            cursorProperties.PowerSum = cursorValue;

            this.cursorValue = cursorValue;
         }
         #endregion

         #region Soft-Key
         /// <summary>
         /// The base step moves the delta line; the difference is then recomputed so later hard-key
         /// moves keep the new gap.
         /// </summary>
         public override void SoftKeyPressed(int keyDirection, ArrayList fftValuesArray)
         {
            base.SoftKeyPressed(keyDirection, fftValuesArray);
            this.UpdateDeltaDiff();
         }
         #endregion

         #region Stylus
         /// <summary>
         /// A two-point tap sets both lines and derives the difference from them. A single tap,
         /// below, moves the main line and lets the delta line follow at the kept difference.
         /// </summary>
         public override void StylusIsTapped(short startFFTLineNo, short endFFTLineNo, ArrayList fftValuesArray)
         {
            double[] fftValues = (double[])fftValuesArray[0];
            cursorProperties.MainCursorFFTLineNo = startFFTLineNo;
            cursorProperties.DeltaCursorFFTLineNo = endFFTLineNo;
            this.UpdateDeltaDiff();
         }
         public override void StylusIsTapped(short newFFTLineNo, ArrayList fftValuesArray)
         {
            double[] fftValues = (double[])fftValuesArray[0];
            cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
            this.UpdateDeltaCursor();
         }
         #endregion

      }
      #endregion

      #region Reference Cursor Class
      /// <summary>
      /// A second line whose readout is the level difference between the main line and this
      /// reference line.
      /// </summary>
      private class ReferenceCursor : Cursor
      {
         #region Constructor
         public ReferenceCursor(CppFFTSpectrumView.CursorProperties cursorProperties)
            : base(cursorProperties)
         {
            this.valueName = "Diff:";
         }
         #endregion

         #region Hard-Key
         /// <summary>
         /// Hard keys move only the main line. The reference line stays put and ReferenceDifference
         /// is recomputed, whereas the delta cursor drags its line along.
         /// </summary>
         public override void HardKeyPressed(System.Windows.Forms.Keys keyDetails, ArrayList fftValuesArray)
         {
            int keyDirection = (int)Enums.HardKeyDirection.DOWN;
            if (keyDetails.Equals(Keys.Right))
            {
               keyDirection = (int)Enums.HardKeyDirection.UP;
            }

            this.KeyPressed(keyDirection);
            this.UpdateReferenceDiff();
         }
         #endregion

         #region Properties
         public override short[] CursorFFTLineNos
         {
            get { short[] CursorFFTLine = new short[1]; CursorFFTLine[0] = cursorProperties.ReferenceCursorFFTLineNo; return CursorFFTLine; }
         }

         public override short CurrentCursorFFTLineNo
         {
            get
            {
               return cursorProperties.ReferenceCursorFFTLineNo;
            }
            set
            {
               cursorProperties.ReferenceCursorFFTLineNo = value;
            }
         }
         #endregion

         #region Initialize
         public override void Initialize(ArrayList fftValuesArray)
         {
            short newFFTLineValue;
            short currentFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            short currentFFTLineDifference = cursorProperties.ReferenceDifference;

            newFFTLineValue = (short)(currentFFTLineNo + currentFFTLineDifference);
            if (newFFTLineValue > cursorProperties.MaxCursorFFTLineNo)
            {
               cursorProperties.ReferenceCursorFFTLineNo = cursorProperties.MaxCursorFFTLineNo;
               this.UpdateReferenceDiff();
            }
            else if (newFFTLineValue < cursorProperties.MinCursorFFTLineNo)
            {
               cursorProperties.ReferenceCursorFFTLineNo = cursorProperties.MinCursorFFTLineNo;
               this.UpdateReferenceDiff();
            }
            else
            {
               cursorProperties.ReferenceCursorFFTLineNo = newFFTLineValue;
            }
         }

         /// <summary>
         /// Stores reference minus main as a signed value, for use by the next Initialize.
         /// </summary>
         public void UpdateReferenceDiff()
         {
            short oldDiff;
            short startLine, endLine;
            startLine = cursorProperties.MainCursorFFTLineNo;
            endLine = cursorProperties.ReferenceCursorFFTLineNo;
            oldDiff = (short)(endLine - startLine);
            cursorProperties.ReferenceDifference = oldDiff;
         }
         #endregion

         #region Update
         /// <summary>
         /// Main level minus reference level from the first array in the list; for example, 12.5
         /// and 9.0 give 3.5. Both lines must be valid indices into that array.
         /// </summary>
         public override void UpdateValue(ArrayList fftValuesArray)
         {
            double[] fftValues = (double[])fftValuesArray[0];
            this.cursorValue = fftValues[cursorProperties.MainCursorFFTLineNo] - fftValues[cursorProperties.ReferenceCursorFFTLineNo];
         }
         #endregion

         #region Soft-Key
         /// <summary>
         /// Soft keys move the reference line through CurrentCursorFFTLineNo, then the difference
         /// is refreshed.
         /// </summary>
         public override void SoftKeyPressed(int keyDirection, ArrayList fftValuesArray)
         {
            base.SoftKeyPressed(keyDirection, fftValuesArray);
            this.UpdateReferenceDiff();
         }
         #endregion

         #region Stylus
         public override void StylusIsTapped(short startFFTLineNo, short endFFTLineNo, ArrayList fftValuesArray)
         {
            double[] fftValues = (double[])fftValuesArray[0];
            cursorProperties.MainCursorFFTLineNo = startFFTLineNo;
            cursorProperties.ReferenceCursorFFTLineNo = endFFTLineNo;
            this.UpdateReferenceDiff();
         }
         /// <summary>
         /// A single tap moves the main line; the reference line stays and the difference is
         /// recomputed from the new gap.
         /// </summary>
         public override void StylusIsTapped(short newFFTLineNo, ArrayList fftValuesArray)
         {
            double[] fftValues = (double[])fftValuesArray[0];
            cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
            this.UpdateReferenceDiff();
         }
         #endregion
      }
      #endregion

      #region Symmetric Delta Cursor Class
      private partial class SymmetricDeltaCursor : Cursor
      {
         #region Constructor
         public SymmetricDeltaCursor(CppFFTSpectrumView.CursorProperties cursorProperties)
            : base(cursorProperties)
         {
            this.valueName = "Sum:";
         }
         #endregion

         #region Hard-Key
         /// <summary>
         /// The main line is moved first; then both outer lines are recentred around it at the
         /// stored half span.
         /// </summary>
         public override void HardKeyPressed(System.Windows.Forms.Keys keyDetails, ArrayList fftValuesArray)
         {
            int keyDirection = (int)Enums.HardKeyDirection.DOWN;
            if (keyDetails.Equals(Keys.Right))
            {
               keyDirection = (int)Enums.HardKeyDirection.UP;
            }

            this.KeyPressed(keyDirection);
            this.UpdateSymDeltaCursor();
         }
         #endregion

         #region Properties
         /// <summary>
         /// Element 0 is the lower line and element 1 the upper line, both copied into a new array.
         /// </summary>
         public override short[] CursorFFTLineNos
         {
            get
            {
               short[] CursorFFTLine = new short[2];
               CursorFFTLine[0] = cursorProperties.SymmetricDeltaCursorFFTLineNo[0];
               CursorFFTLine[1] = cursorProperties.SymmetricDeltaCursorFFTLineNo[1];
               return CursorFFTLine;
            }
         }

         /// <summary>
         /// Maps to the upper line only, so inherited soft-key stepping moves just that line and
         /// leaves the lower line in place.
         /// </summary>
         public override short CurrentCursorFFTLineNo
         {
            get
            {
               return cursorProperties.SymmetricDeltaCursorFFTLineNo[1];
            }
            set
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = value;
            }
         }
         #endregion

         #region Initialize
         /// <summary>
         /// Places the lines at main ± SymmetricDeltaDifference / 2 using integer halving. An odd
         /// difference of 7 gives ±3, a span of 6.
         /// </summary>
         public override void Initialize(ArrayList fftValuesArray)
         {
            short[] newFFTLineValue = new short[2];
            short currentFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            short currentFFTLineDifference = cursorProperties.SymmetricDeltaDifference;

            newFFTLineValue[1] = (short)(currentFFTLineNo + (currentFFTLineDifference / 2));
            newFFTLineValue[0] = (short)(currentFFTLineNo - (currentFFTLineDifference / 2));
            if (newFFTLineValue[1] > cursorProperties.MaxCursorFFTLineNo)
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = cursorProperties.MaxCursorFFTLineNo;
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = (short)(cursorProperties.MainCursorFFTLineNo - (cursorProperties.MaxCursorFFTLineNo - cursorProperties.MainCursorFFTLineNo));
               if (cursorProperties.SymmetricDeltaCursorFFTLineNo[0] < cursorProperties.MinCursorFFTLineNo)
               {
                  cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = cursorProperties.MainCursorFFTLineNo;
                  cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = cursorProperties.MainCursorFFTLineNo;
               }
               // Recomputed so the stored difference matches the clamped span rather than the
               // requested one.
               this.UpdateSymmetricDeltaDiff();
            }
            else if (newFFTLineValue[0] < cursorProperties.MinCursorFFTLineNo)
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = cursorProperties.MinCursorFFTLineNo;
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = (short)(cursorProperties.MainCursorFFTLineNo + (cursorProperties.MainCursorFFTLineNo - cursorProperties.MinCursorFFTLineNo));
               if (cursorProperties.SymmetricDeltaCursorFFTLineNo[1] > cursorProperties.MaxCursorFFTLineNo)
               {
                  cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = cursorProperties.MainCursorFFTLineNo;
                  cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = cursorProperties.MainCursorFFTLineNo;
               }
               this.UpdateSymmetricDeltaDiff();
            }
            else
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = newFFTLineValue[0];
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = newFFTLineValue[1];
            }
         }

         /// <summary>
         /// Unlike Initialize, this keeps the half span and moves the main line instead when an
         /// edge is hit; the difference is not recomputed. For example, main 98, difference 10 and
         /// Max 100 give upper 100, main 95 and lower 90.
         /// </summary>
         public void UpdateSymDeltaCursor()
         {
            short[] newFFTLineValue = new short[2];
            short currentFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            short currentFFTLineDifference = cursorProperties.SymmetricDeltaDifference;
            short currentFFTLineDifferenceHalved = (short)(currentFFTLineDifference / 2);

            newFFTLineValue[1] = (short)(currentFFTLineNo + currentFFTLineDifferenceHalved);
            newFFTLineValue[0] = (short)(currentFFTLineNo - currentFFTLineDifferenceHalved);
            if (newFFTLineValue[1] > cursorProperties.MaxCursorFFTLineNo)
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = cursorProperties.MaxCursorFFTLineNo;
               cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.SymmetricDeltaCursorFFTLineNo[1] - currentFFTLineDifferenceHalved);
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = (short)(cursorProperties.MainCursorFFTLineNo - currentFFTLineDifferenceHalved);
            }
            else if (newFFTLineValue[0] < cursorProperties.MinCursorFFTLineNo)
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = cursorProperties.MinCursorFFTLineNo;
               cursorProperties.MainCursorFFTLineNo = (short)(cursorProperties.SymmetricDeltaCursorFFTLineNo[0] + currentFFTLineDifferenceHalved);
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = (short)(cursorProperties.MainCursorFFTLineNo + currentFFTLineDifferenceHalved);
            }
            else
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = newFFTLineValue[0];
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = newFFTLineValue[1];
            }
         }

         /// <summary>
         /// Stores upper minus lower, which is the full span and not the half span.
         /// </summary>
         public void UpdateSymmetricDeltaDiff()
         {
            short oldDiff;
            short startLine, endLine;
            startLine = cursorProperties.SymmetricDeltaCursorFFTLineNo[0];
            endLine = cursorProperties.SymmetricDeltaCursorFFTLineNo[1];
            oldDiff = (short)(endLine - startLine);
            cursorProperties.SymmetricDeltaDifference = oldDiff;
         }
         #endregion

         #region Update
         /// <summary>
         /// Computed the same way as the delta cursor's value, except that Peak scalings store 0
         /// here. Like that method, it is an overload that the base UpdateValue(ArrayList) does not
         /// reach.
         /// </summary>
         public void UpdateValue(double[] symmetricDeltaValues, double[] corrections)
         {
            double cursorValue = 0.0;
            short point = 0;
            double linearSum = 0;
            double fSum = 0;

            int signalDim = symmetricDeltaValues.Length;
            switch (cursorProperties.Scaling)
            {
               case "RMS":
                  {
                     for (point = 0; point < symmetricDeltaValues.Length; point++)
                     {
                        linearSum += symmetricDeltaValues[point] * symmetricDeltaValues[point];
                     }
                  }
                  break;
               case "Pwr":
               case "PSD":
               case "ESD":
                  {
                     for (point = 0; point < symmetricDeltaValues.Length; point++)
                     {
                        linearSum += symmetricDeltaValues[point];
                     }
                  }
                  break;
            }
            fSum = linearSum;

            if (cursorProperties.IsHanning) fSum = linearSum / 1.5;
            if (cursorProperties.Scaling == "RMS")
            {
               cursorValue = Math.Sqrt(fSum);
            }
            else if (cursorProperties.Scaling == "PSD" || cursorProperties.Scaling == "Pwr")
            {
               cursorValue = fSum;
            }
            else if (cursorProperties.Scaling == "ESD")
            {
               cursorValue = fSum * corrections[1];
            }
            else if (cursorProperties.Scaling == "Peak" || cursorProperties.Scaling == "PeakPeak")
            {
               cursorValue = 0.00;
            }
            cursorProperties.PowerSum = cursorValue;

            this.cursorValue = cursorValue;
         }
         #endregion

         #region Soft-Key
         /// <summary>
         /// While isSoftKeyDown is set, presses go to HandleSymmetricContinuousSoftKeyPress and
         /// acclCnt is incremented afterwards. A single press resets acclCnt to 0.
         /// </summary>
         private void HandleSymmetricSoftKeyPressed(int keyDirection)
         {
            if (this.isSoftKeyDown)
            {
               HandleSymmetricContinuousSoftKeyPress(keyDirection);
               this.isContinuousKeyPressed = true;
               this.acclCnt++;
            }
            else
            {
               this.HandleSymmetricSingleSoftKeyPress(keyDirection);
               this.acclCnt = 0;
            }
         }
         /// <summary>
         /// UP widens the pair by one line on each side, as long as there is room at both ends.
         /// DOWN narrows it while the upper line is still above the main line. Each press changes
         /// the span by two, for example from 45/55 to 44/56.
         /// </summary>
         private void HandleSymmetricSingleSoftKeyPress(int keyDirection)
         {
            if (keyDirection == (int)Enums.HardKeyDirection.UP)
            {
               if (cursorProperties.MaxCursorFFTLineNo > cursorProperties.SymmetricDeltaCursorFFTLineNo[1] &&
                   cursorProperties.SymmetricDeltaCursorFFTLineNo[0] > cursorProperties.MinCursorFFTLineNo)
               {
                  cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = (short)(cursorProperties.SymmetricDeltaCursorFFTLineNo[1] + 1);
                  cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = (short)(cursorProperties.SymmetricDeltaCursorFFTLineNo[0] - 1);
               }
            }
            else if (cursorProperties.SymmetricDeltaCursorFFTLineNo[1] > cursorProperties.MainCursorFFTLineNo)
            {
               cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = (short)(cursorProperties.SymmetricDeltaCursorFFTLineNo[1] - 1);
               cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = (short)(cursorProperties.SymmetricDeltaCursorFFTLineNo[0] + 1);
            }
         }
         #endregion
      }
      #endregion
   }
}
