//------------------------------------------------------------------------------
using System;
using System.Reflection;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
namespace PRIROLOR.BasicEnv.Presentation
{
    public partial class CppFFTSpectrumView :CppCompositeControl, ILocalizable
    {
		/// <summary>
		/// Recomputes the auxiliary cursor readout for the selected cursor and writes it to
		/// auxCursorParameterLabel. Most branches read the first channel of fftValues, and simple
		/// cursors get all channels. The label shows "- - -" when no data is present, or when a
		/// delta-type cursor meets Peak or PeakPeak scaling. Each branch leaves its number in
		/// tmpVal, and one shared formatting step at the end turns it into text.
		/// </summary>
		private void UpdateAuxParameterLabel()
		{
			double tmpVal = 0;
			string tmpStr = "";
			// This first format comes from the NoOfDecimals property; the fixed-point branches
			// below rebuild it from the noOfDecimals field before they use it.
			string format = "f" + NoOfDecimals;
			short i;

			if( IsDataPresent == true )
			{
				// When the view's Scaling is Peak or PeakPeak, the delta and symmetric-delta
				// readouts get the placeholder and nothing is recomputed.
				if( ( ( selectedCursor == deltaCursor ) || 
					( selectedCursor == symmetricDeltaCursor ) ) &&
					( ( Scaling == "Peak" ) || ( Scaling == "PeakPeak" ) ) )
				{
					auxCursorParameterLabel.Text = "- - -";
					return;
				}
				else if( selectedCursor == harmonicCursor )
				{
					// Ten slots, matching the ten entries that CursorProperties allocates for
					// harmonic line numbers and frequencies.
					double[] tmpHarmonicValues = new Double[ 10 ];
					short tmpNum = 0, j=0;
					double []tmpFFTValues = (double[])fftValues[ 0 ];

					// Every slot starts at -32768, so a harmonic whose line number is -1 keeps
					// that fill instead of a stale or zero value.
					for( j=0; j < 10; j++ )
					{
						tmpHarmonicValues[ j ] = -32768;
					}

					ConvertValuesArgs cvArgs = new ConvertValuesArgs( tmpHarmonicValues );					

					for( i = 0; i < 10; i++ )
					{
						// A line number of -1 marks a harmonic slot without a line and is skipped;
						// any other number indexes straight into the first channel, so it must lie
						// within tmpFFTValues.
						if( cursorProperties.HarmonicCursorFFTLineNo[ i ] != -1 )
						{
							tmpNum = cursorProperties.HarmonicCursorFFTLineNo[ i ];
							tmpHarmonicValues[ i ] = tmpFFTValues[ tmpNum ];
						}
					}
					
					// In dB mode the harmonic amplitudes go through ConvertDBtoEngg via cvArgs
					// before the cursor receives them.
					if( YaxisInDb == true )
					{
						cvArgs.Values = tmpHarmonicValues;
						ConvertDBtoEngg( this, cvArgs );
					}

					harmonicCursor.UpdateValue( tmpHarmonicValues );
					// The readout is whatever UpdateValue left in cursorValue; it is printed later
					// with a percent sign.
					tmpVal = selectedCursor.cursorValue;
				}
				else if ( selectedCursor == symmetricDeltaCursor )
				{
					double[] tmpFFTValues = new Double[ System.Math.Abs( cursorProperties.SymmetricDeltaDifference ) + 1 ];
					double []tmpValue = (double[])fftValues[ 0 ];					
					short tmpIndex = 0;					
					short endIndex = 0, startIndex = 0;							
					short i1=0,i2=0;
					GetValueEventArgs  gfArgs = new GetValueEventArgs( 0, "" );
					
					// Index 0 is the band start and index 1 the band end; the loop walks upward,
					// so the start must not exceed the end.
					startIndex = cursorProperties.SymmetricDeltaCursorFFTLineNo[ 0 ];
					endIndex = cursorProperties.SymmetricDeltaCursorFFTLineNo[ 1 ];

					for( i1 = startIndex;  i1 <= endIndex; i1++ )
					{
						tmpFFTValues[ tmpIndex++ ] = tmpValue[ i1 ];
					}

					if( cursorProperties.Scaling == "ESD" )
					{
						gfArgs.parameterNumber = 1;
						gfArgs.value = "";
						GetValue( this, gfArgs );
					}

					// DensityCorrection fills both entries. PSD scales each band value by
					// cfValue[0], ESD by cfValue[0] / cfValue[1], and any other scaling leaves the
					// band untouched.
					double []cfValue = new Double[ 2 ];
					ConvertValuesArgs cvArgs1 = new ConvertValuesArgs( cfValue );
					DensityCorrection( this, cvArgs1 );
				
					// In dB mode the band is first converted to engineering units, so the density
					// factors are multiplied into linear values.
					if( YaxisInDb == true )
					{
						ConvertValuesArgs cvArgs = new ConvertValuesArgs( tmpFFTValues );
						ConvertDBtoEngg( this, cvArgs );
						switch( cursorProperties.Scaling )
						{
							case "PSD":
								for( i2 = 0; i2 < tmpFFTValues.Length; i2++ )
								{
									tmpFFTValues[ i2 ] = tmpFFTValues[ i2 ] * cfValue[ 0 ];
								}

								break;

							case "ESD":
								for( i2 = 0; i2 < tmpFFTValues.Length; i2++ )
								{
									// For example, cfValue {2, 4} gives a factor of 0.5, so a line
									// value of 10 becomes 5.
									tmpFFTValues[ i2 ] = tmpFFTValues[ i2 ] * ( cfValue[ 0 ] / cfValue[ 1 ] );
								}

								break;
						}
						// The corrected band and the factors go to the cursor, and PowerSum is
						// read only after this call, so any value the call stores there is the one
						// shown.
						symmetricDeltaCursor.UpdateValue( tmpFFTValues, cfValue );

						// PowerSum is converted back to dB through a one-element array, reusing
						// cvArgs so the same conversion event handles it.
						double []tmpArray = new Double[ 1 ];
						tmpArray[ 0 ] = cursorProperties.PowerSum;
						cvArgs.Values = tmpArray;
						ConvertEnggToDb( this, cvArgs );
						tmpVal = tmpArray[ 0 ];
					}
					else
					{
						// Linear mode applies the same density scaling without any unit conversion
						// and shows PowerSum directly.
						switch( cursorProperties.Scaling )
						{
							case "PSD":
								for( i2 = 0; i2 < tmpFFTValues.Length; i2++ )
								{
									tmpFFTValues[ i2 ] = tmpFFTValues[ i2 ] * cfValue[ 0 ];
								}

								break;

							case "ESD":
								for( i2 = 0; i2 < tmpFFTValues.Length; i2++ )
								{
									tmpFFTValues[ i2 ] = tmpFFTValues[ i2 ] * ( cfValue[ 0 ] / cfValue[ 1 ] );
								}

								break;
						}
						symmetricDeltaCursor.UpdateValue( tmpFFTValues, cfValue );
						
						tmpVal = cursorProperties.PowerSum;
					}
				}
				else if( selectedCursor == deltaCursor )
				{
					GetValueEventArgs  gfArgs =new GetValueEventArgs( 0, "" );
					// The band length is the absolute distance between the main and delta lines
					// plus one, since both end lines are included.
					double[] tmpFFTValues = new Double[ System.Math.Abs( cursorProperties.DeltaDifference ) + 1 ];
					double []tmpValue = (double[])fftValues[ 0 ];
					double []cfValue = new Double[ 2 ];

					short tmpIndex = 0;
					short j1=0,j2=0;
					short endIndex = 0, startIndex = 0;
					
					// Orders the two lines so the copy always runs upward, whichever cursor sits
					// on the left: main 120 and delta 100 give start 100, end 120 and 21 values.
					if( cursorProperties.MainCursorFFTLineNo > cursorProperties.DeltaCursorFFTLineNo )
					{
						startIndex = cursorProperties.DeltaCursorFFTLineNo;
						endIndex = cursorProperties.MainCursorFFTLineNo;
					}
					else
					{
						startIndex = cursorProperties.MainCursorFFTLineNo;
						endIndex = cursorProperties.DeltaCursorFFTLineNo;
					}

					for( j1 = startIndex; j1 <= endIndex; j1++ )
					{
						tmpFFTValues[ tmpIndex++ ] = tmpValue[ j1 ];
					}

					if( cursorProperties.Scaling == "ESD" )
					{
						gfArgs.parameterNumber = 1;
						gfArgs.value = "";
						GetValue( this, gfArgs );
					}

					// From here the steps match the symmetric-delta branch: density factors,
					// optional dB-to-engineering conversion, PSD or ESD scaling, UpdateValue, then
					// PowerSum, converted back to dB in dB mode.
					ConvertValuesArgs cvArgs1 = new ConvertValuesArgs( cfValue );
					DensityCorrection( this, cvArgs1 );
				
					if( YaxisInDb == true )
					{
						ConvertValuesArgs cvArgs = new ConvertValuesArgs( tmpFFTValues );
						ConvertDBtoEngg( this, cvArgs );
						switch( cursorProperties.Scaling )
						{
							case "PSD":
								for( j2 = 0; j2 < tmpFFTValues.Length; j2++ )
								{
									tmpFFTValues[ j2 ] = tmpFFTValues[ j2 ] * cfValue[ 0 ];
								}

								break;

							case "ESD":
								for( j2 = 0; j2 < tmpFFTValues.Length; j2++ )
								{
									tmpFFTValues[ j2 ] =  tmpFFTValues[ j2 ] * ( cfValue[ 0 ] / cfValue[ 1 ] );
								}

								break;
						}
						deltaCursor.UpdateValue( tmpFFTValues, cfValue );

						double []tmpArray = new Double[ 1 ];
						tmpArray[ 0 ] = cursorProperties.PowerSum;
						cvArgs.Values = tmpArray;
						ConvertEnggToDb( this, cvArgs );
						tmpVal = tmpArray[ 0 ];
					}
					else
					{
						switch( cursorProperties.Scaling )
						{
							case "PSD":
								for( j2 = 0; j2 < tmpFFTValues.Length; j2++ )
								{
									tmpFFTValues[ j2 ] = tmpFFTValues[ j2 ] * cfValue[ 0 ];
								}

								break;

							case "ESD":
								for( j2 = 0; j2 < tmpFFTValues.Length; j2++ )
								{
									tmpFFTValues[ j2 ] = tmpFFTValues[ j2 ] * ( cfValue[ 0 ] / cfValue[ 1 ] );
								}

								break;
						}
						deltaCursor.UpdateValue( tmpFFTValues, cfValue );
						tmpVal = cursorProperties.PowerSum;
					}
				}
				else if( ( selectedCursor == referenceCursor ) && ( ISFrequencyCorrectionOn == true ) )
				{
					// With frequency correction on, the reference readout is the difference of the
					// two stored amplitudes, not a value the cursor computes from the spectrum.
					selectedCursor.cursorValue= ampWithCorFreqOn[0] - ampWithCorFreqOn[1];
					// In dB mode the cursor value is divided by 100 before display; the general
					// branch below does the same.
					if( YaxisInDb == true )
						tmpVal = selectedCursor.cursorValue / 100;
					else
						tmpVal = selectedCursor.cursorValue;
				}
				else
				{
					// Cursors without special handling compute their own value from every channel
					// in fftValues.
					selectedCursor.UpdateValue( fftValues );
					if( YaxisInDb == true )
						tmpVal = selectedCursor.cursorValue / 100;
					else
						tmpVal = selectedCursor.cursorValue;	
				}
				// dB values and harmonic percentages are printed fixed-point in the current thread
				// culture; other linear values go through
				// unitsPrefix.ValueToPrefixUnitsCursorValue in engineering format.
				if( YaxisInDb == true )
				{
					format = "f" + noOfDecimals.ToString();
					tmpStr = tmpVal.ToString(format, Thread.CurrentThread.CurrentCulture );
				}					
				else
				{
					if( selectedCursor != harmonicCursor )
					{
	 					tmpStr = unitsPrefix.ValueToPrefixUnitsCursorValue( tmpVal, 12,
							FormatType.Eng,	noOfDecimals );
					}
					else
					{
						format = "f" + noOfDecimals.ToString();
						tmpStr = tmpVal.ToString(format, Thread.CurrentThread.CurrentCulture );
					}
				}

				if( selectedCursor != harmonicCursor )
				{
				    auxCursorParameterLabel.Text = tmpStr;
				}
				else
				{
					// Drops the decimals from an exact 100 with either decimal separator. With two
					// decimals, a value of 100 formats as "100.00" or "100,00" and the label reads
					// "100%"; only one and two decimals are matched.
					if(tmpStr == "100.00"||tmpStr == "100.0" ||  tmpStr == "100,00" || tmpStr == "100,0")
					{
						tmpStr = "100";
					}
					auxCursorParameterLabel.Text = tmpStr + "%";
				}
			}
			else
			{
				// With no data in the first pixel channel, the label keeps only the placeholder.
				auxCursorParameterLabel.Text = "- - -";
			}
		}
		//---------------------------------------------------------------------

		public string ParameterGroup
		{
			set
			{
				parameterGroup = value;
			}
			get
			{
				return parameterGroup;
			}
		}
		//--------------------------------------------------------------------------------------------

        private void CursorLabel_Click(object sender, System.EventArgs e )
        {
            ((CppLabel) sender).IsActive = true;
            // Marks the tapped label active, then hands the event to the shared cursor selection
            // handler.
            CursorSelectionLabelClick(sender, e);
        }
		//-------------------------------------------------------------------------

        private void fftSpectrum_Click(object sender, System.EventArgs e)
        {
            // Ends a press on the spectrum. A press that became a drag finishes the drag line;
            // otherwise it counts as a tap that moves the selected cursor to the tapped FFT line.
            // The event argument is cast to MouseEventArgs to read X.
            short tmpDragLineEndX;
            short offsetPosition;
            tmpDragLineEndX = (short)((System.Windows.Forms.MouseEventArgs)e).X;
            // Releases the capture taken in fftSpectrum_MouseDown.
            fftSpectrum.Capture = false;



			// Both flags set means MouseMove saw at least 5 pixels of horizontal travel, so this
			// press is a drag end, not a tap.
			if( ( mouseDownFlag == true ) && ( mouseDragFlag == true ) )
			{
				StylusDragEnded(this, e);
				
				dragLineEndX = tmpDragLineEndX;
				// Clamps both drag ends into the control: an end beyond the width becomes Width -
				// 1, while an end exactly at Width stays.
				if( dragLineX < 0 )	
					dragLineX = 0;

				if( dragLineEndX < 0 )
					dragLineEndX = 0;
			
				if( dragLineX > fftSpectrum.Width )
					dragLineX = (short)( fftSpectrum.Width - 1 );
			
				if( dragLineEndX > fftSpectrum.Width )
					dragLineEndX = (short)( fftSpectrum.Width - 1 );

				mouseDragFlag = false;
			}
			else
			{
				// A tap is clamped the same way before the x axis turns the pixel into an FFT line
				// number.
				if( tmpDragLineEndX < 0 )
					tmpDragLineEndX = 0;
				
				if( tmpDragLineEndX > fftSpectrum.Width )
					tmpDragLineEndX = (short)( fftSpectrum.Width - 1 );
						
				offsetPosition = fftXAxis.GetFFTLineNoFromPixel((short)(tmpDragLineEndX));
                backPanel.IsActive = true;
				
				// The tapped line and all channels go to the selected cursor; the scroll and
				// redraw below follow its new position.
				selectedCursor.StylusIsTapped( offsetPosition, fftValues );
				
				// Scrolls only on an expanded axis that is not logarithmic, and only when
				// CheckForScroll finds the driving line outside the visible range.
				if( ( ( fftXAxis.IsExpanded ) == true ) &&
					( ( fftXAxis.IsFFTXaxisLogScale ) == false ) &&
					( CheckForScroll()) )
				{					
					fftXAxis.PerformScrolling( cursorProperties.MainCursorFFTLineNo );					
				}					
				UpdateCursor();

                SetActive(fftSpectrum);

			}		
					
			// Resets the press state for both paths; firstDraw makes the next drag draw a fresh
			// line.
			mouseDownFlag = false;
			firstDraw = true; 
        }
		//-------------------------------------------------------------------------

        private void SoftKeyPressed( object sender, System.EventArgs e )
        {
            // The cursor's SoftKeyPressed receives 2 when the sender is previousImage and 1 for
            // any other button.
            int pressType = 1;
            bool tmpMainCursorInView = false;

            ((CppButton) sender).IsActive = true;

            if( sender.Equals( previousImage ) == true )
                pressType = 2;

			// Visibility is sampled before the cursor moves. A main cursor that was on screen and
			// steps off triggers a scroll, while one already off screen is only redrawn.
			if( ( cursorProperties.MainCursorFFTLineNo >= fftXAxis.MinDisplayFFTLineNumber ) && 
				( cursorProperties.MainCursorFFTLineNo <= fftXAxis.MaxDisplayFFTLineNumber ) )
			{
				tmpMainCursorInView = true;
			}

            selectedCursor.SoftKeyPressed( pressType, fftValues);

			// Main and harmonic cursors scroll or redraw, and the tone cursor redraws its tones;
			// every cursor then gets the readout refresh at the end.
			if( ( selectedCursor.Equals( mainCursor ) ) || 
				( selectedCursor.Equals( harmonicCursor ) ) )
			{
				if( ( fftXAxis.IsExpanded ) == true )
				{
					if( tmpMainCursorInView == true )
					{
						if ( CheckForScroll() )
						{									
							fftXAxis.PerformScrolling( cursorProperties.MainCursorFFTLineNo );					
							// After a scroll the cursor is drawn in full; without one,
							// UpdateCursor is enough.
							DrawCursor();
						}
						else
						{
							UpdateCursor();
						}
					}
					else
					{
						UpdateCursor();									
					}
				}
				else
				{
					UpdateCursor();
				}
			}
			else if( selectedCursor == toneCursor )
			{
 				DrawTones( toneCursor.toneCount );
			}

			// The tone cursor has its own readout update, and every other cursor shares the
			// general one.
			if( selectedCursor != toneCursor )
			{
    	        UpdateCursorOnSoftKey();
			}
			else
			{
				UpdateToneCursorOnSoftKey();
			}
        }
		//-------------------------------------------------------------------------

		private void SetActive( CppControl sender )
		{
			// Exactly one control on backPanel ends up active, the sender, and all others are
			// cleared.
			int count = backPanel.CppControls.Count;
			for( int i = 0; i < count; i++ )
			{
				( (CppControl)backPanel.CppControls[ i ] ).IsActive   = ( sender == backPanel.CppControls[ i ] );
			}
	
			// The cursor counts as active only while the spectrum has focus and no drag is in
			// progress.
			if( ( ( fftSpectrum.IsActive ) == true  ) &&
				(  mouseDragFlag == false ) )
			{
				ActiveCursor = true;
			}
			else
			{
				ActiveCursor = false;						
			}
			// Leaving the spectrum mid-drag erases the drag line and drops the press, so a later
			// Click on the spectrum takes the tap path.
			if( ( fftSpectrum.IsActive == false ) && ( mouseDragFlag == true ) )
			{
				fftSpectrum.ClearStylusDragLine( 0, - 1, 0, - 1 );
				mouseDragFlag = false;
				mouseDownFlag = false;
		
			}
		}
		//-------------------------------------------------------------------------------------------

        private void gotActive(object sender, EventArgs e)
        {
            // Focus that enters the back panel always goes to the spectrum.
            SetActive(fftSpectrum);
        }

        private void lostActive( object sender, EventArgs e)
        {
			// Clears activity on every child. A drag is discarded only when both the press and
			// drag flags are set, and firstDraw is reset so the next drag starts a new line.
			int count = backPanel.CppControls.Count;
			for( int i = 0; i < count; i++ )
			{
				( (CppControl)backPanel.CppControls[ i ] ).IsActive   = false;
			}
			if( ( mouseDragFlag == true ) && ( mouseDownFlag == true ) )
			{
				fftSpectrum.ClearStylusDragLine( 0, - 1, 0, - 1 );
				mouseDownFlag = false;
				mouseDragFlag = false;
				firstDraw = true;
			}	


			ActiveCursor = false;
        }
		//-------------------------------------------------------------------------

        private void keyUp( object sender, System.Windows.Forms.KeyEventArgs e )
        {
            // When a repeating left or right key is released, the cursor labels are refreshed
            // once; the auxiliary readouts are refreshed too when the main cursor is not selected.
            if(fftSpectrum.IsActive == true)
            {
                if((e.KeyData == Keys.Right)||(e.KeyData == Keys.Left))
                {
                    if( (selectedCursor).IsContinuousKeyPressed)
                    {
                        if(!IsMainCursorSelected)
                        {
                            UpdateAuxCursorReadOut();
                            UpdateAuxParameterLabel();
                        }
                        UpdateCursorLabels();
                    }
                    // The cursor is always told the key is up and the tone generator is updated,
                    // whether or not the key repeated.
                    selectedCursor.KeyReleased();
					ToneGenerator();
                }
            }
        }

        /// <summary>
        /// On the spectrum, Left and Right move the selected cursor and scroll an expanded axis
        /// when the main cursor leaves the view. On the y axis, Right returns focus to the spectrum
        /// and Enter acts as a y-axis click.
        /// </summary>
        private void keyDown( object sender, System.Windows.Forms.KeyEventArgs e )
        {
            bool tmpMainCursorInView = false;


            if(fftSpectrum.IsActive == true)
            {
                //based on user keypressed event initiate corresponding action
                if((e.KeyData == Keys.Right)||(e.KeyData == Keys.Left))
                {
					// Left at the lowest allowed main cursor line moves focus to the y axis
					// instead of the cursor, and refreshes the auxiliary label before returning.
					if( ( e.KeyData == Keys.Left ) && 
						( cursorProperties.MainCursorFFTLineNo == cursorProperties.MinCursorFFTLineNo ) )
					{
						SetActive(fftYAxis);
						selectedCursor.KeyReleased();

						UpdateAuxParameterLabel();

						return;
					}
					
					// Same before-and-after visibility check as SoftKeyPressed: it scrolls only
					// when a cursor that was visible has moved out of view.
					if( ( cursorProperties.MainCursorFFTLineNo >= fftXAxis.MinDisplayFFTLineNumber ) && 
						( cursorProperties.MainCursorFFTLineNo <= fftXAxis.MaxDisplayFFTLineNumber ) )
					{
						tmpMainCursorInView = true;
					}

					// The cursor moves itself from the key and the spectrum data; the redrawing
					// and scrolling below follow.
					selectedCursor.HardKeyPressed( e.KeyData, fftValues );

					if( ( fftXAxis.IsExpanded ) == true )
					{
						if( tmpMainCursorInView == true )
						{
							if ( CheckForScroll() )
							{									
								fftXAxis.PerformScrolling( cursorProperties.MainCursorFFTLineNo );					
								DrawCursor();
							}
							else
							{
								UpdateCursor();									
							}
						}
						else
						{
							UpdateCursor();									
						}
					}
					else
					{
						UpdateCursor();									
					}
                }
            }
            else if(fftYAxis.IsActive == true)
            {
					if(e.KeyData == Keys.Right)
					{
						SetActive(fftSpectrum);
					}
					if(e.KeyData == Keys.Enter)
					{
                        YaxisClick(fftYAxis, null);
					}
            }
        }
		//------------------------------------------------------------------------

        private bool CheckForScroll()
        {
            // Returns true when the line that drives scrolling is outside the x axis's displayed
            // range. For the harmonic cursor that is the main harmonic's line; for any other
            // cursor it is the main cursor line.
            bool scrollRequired = false;

            if (selectedCursor == harmonicCursor)
            {
                // MainHarmonicIndex is 1-based here: a value of 3 checks
                // HarmonicCursorFFTLineNo[2], and a value of 0 would index out of range.
                if ((cursorProperties.HarmonicCursorFFTLineNo[cursorProperties.MainHarmonicIndex - 1] < fftXAxis.MinDisplayFFTLineNumber) ||
                    (cursorProperties.HarmonicCursorFFTLineNo[cursorProperties.MainHarmonicIndex - 1] > fftXAxis.MaxDisplayFFTLineNumber))
                {
                    scrollRequired = true;
                }
            }
            else if ((cursorProperties.MainCursorFFTLineNo < fftXAxis.MinDisplayFFTLineNumber) ||
                (cursorProperties.MainCursorFFTLineNo > fftXAxis.MaxDisplayFFTLineNumber))
            {
                scrollRequired = true;
            }
            return scrollRequired;
        }
		//-------------------------------------------------------------------------

		private bool CheckForScrollForToneCursor()
		{
			// Returns false whenever the tone cursor is not selected; otherwise it returns true
			// when the tone line lies outside the displayed range.
			bool scrollRequired = false;
			if( selectedCursor == toneCursor )
			{
				if( ( cursorProperties.ToneCursorFFTLineNo < fftXAxis.MinDisplayFFTLineNumber ) || 
					( cursorProperties.ToneCursorFFTLineNo > fftXAxis.MaxDisplayFFTLineNumber ) )
				{
					scrollRequired = true;
				}
			}
			return scrollRequired;
		}
		//-------------------------------------------------------------------------

        public void fftSpectrum_MouseDown( object sender, EventArgs e )
        {
            // Starts a press: the mouse is captured so moves outside the spectrum still arrive,
            // and the start point is stored. Y is clamped to 0..Height here, while X is clamped
            // only when the press ends.
            mouseDownFlag = true;
            fftSpectrum.Capture = true;
            
            dragLineX = (short)((System.Windows.Forms.MouseEventArgs)e).X;
            dragLineY = (short)((System.Windows.Forms.MouseEventArgs)e).Y;
			
			if( dragLineY < 0 )
				dragLineY = 0;
			else if( dragLineY > fftSpectrum.Height )
				dragLineY = (short)fftSpectrum.Height;

			StylusDragStarted(this, e);
        }
		//-------------------------------------------------------------------------

        public void fftSpectrum_MouseMove( object sender, EventArgs e )
        {
			short tmpEndX, tmpEndY;
        
			// Moves matter only during a press, and a drag starts once horizontal travel reaches 5
			// pixels. Pressed at X 100, a move to 103 does nothing, while a move to 106 sets
			// mouseDragFlag and draws the line.
			if( mouseDownFlag == true )
			{
				short tmpLength = 0;
				tmpEndX = (short)((System.Windows.Forms.MouseEventArgs)e).X;
				tmpEndY = (short)((System.Windows.Forms.MouseEventArgs)e).Y;
			
				if( tmpEndY < 0 )
					tmpEndY = 0;
				else if( tmpEndY > fftSpectrum.Height )
					tmpEndY = (short)fftSpectrum.Height;						

				if( tmpEndX > dragLineX )
				{
					tmpLength = (short)( tmpEndX - dragLineX );
				}
				else
				{
					tmpLength = (short)( dragLineX - tmpEndX );
				}

				if( tmpLength >= 5 )
				{
					mouseDragFlag = true;			
					// firstDraw marks the first line drawn in this drag; the back panel is
					// activated once, then the flag is cleared.
					fftSpectrum.DisplayStylusDragLine( dragLineX, dragLineY, tmpEndX, tmpEndY, firstDraw );
					if( firstDraw == true )
        	            backPanel.IsActive = true;
					firstDraw = false;
				}			
			}

        }
		//-------------------------------------------------------------------------

        public void HandleAutoPeakFind()
        {
			// The main cursor searches the first channel for a peak, then an expanded axis scrolls
			// if that cursor ended up outside the view.
			mainCursor.AutoPeakFind( (double[])fftValues[ 0 ] );
			
			if( ( ( fftXAxis.IsExpanded ) == true ) && ( CheckForScroll() ) )
			{
				fftXAxis.PerformScrolling( cursorProperties.MainCursorFFTLineNo );
			}				
			UpdateCursor();
        }
		//-------------------------------------------------------------------------

        public bool IsDataPresent
        {
            get
            {
				// True when any of the first 200 pixel values of the first channel differs from
				// -32768; if all 200 equal it, there is no data. The array must hold at least 200
				// entries.
				bool isDataPresent = false;
				double[] values = (double[])fftPixelValues[ 0 ];
				for( int j=0; j < 200; j++ )
				{
					if( values[ j ] != -32768 )
					{
						isDataPresent = true;
						break;
					}
				}
				return isDataPresent;
            }
        }


        /// <summary>
        /// Shared cursor state read by the handlers above: the line number of each cursor, band
        /// widths, the power sum, the resolution and scaling settings, and tone-cursor bookkeeping.
        /// </summary>
        class CursorProperties
        {
            private short mainCursorFFTLineNo;
            private float mainFrequency;
            private short deltaCursorFFTLineNo;
            private short deltaDifference;	//delta and harmonic difference for properly
            /// <summary>
            /// Two entries: band start at index 0 and band end at index 1, as
            /// UpdateAuxParameterLabel reads them.
            /// </summary>
            private short[] symmetricDeltaCursorFFTLineNo;
            private short symmetricDeltaDifference;	//delta and harmonic difference for properly	
            private double powerSum;
            private short referenceCursorFFTLineNo;
            private short referenceDifference;
            /// <summary>
            /// Ten entries, one per harmonic; -1 marks a harmonic without a line.
            /// </summary>
            private short[] harmonicCursorFFTLineNo;
            private float[] harmonicFrequencies;
            private short mainHarmonicIndex;
            private short minCursorFFTLineNo;
            private short maxCursorFFTLineNo;
            private float displayResolution;
            private float frequencyResolution;
            private short basebandOffset;
            private bool isHanning;
            private string scaling;
            private double observationTime;

            //tone cursor management data
            private short toneCursorFFTLineNo;
            private short toneCursorFFTLineIndex;
            private short mostPromToneLineNo;
            private short mostPromToneLineIndex;


            public CursorProperties()
            {
                // Fixed sizes match the ten-harmonic loops and the two-ended symmetric band. The
                // get-only array properties below return these same arrays, so callers write their
                // entries in place.
                harmonicCursorFFTLineNo = new short[10];
                harmonicFrequencies = new float[10];
                symmetricDeltaCursorFFTLineNo = new short[2];

                basebandOffset = 0;
                // The observation time starts at 1, not 0.
                observationTime = 1;
            }
            public string Scaling
            {
                set
                {
                    scaling = value;
                }
                get
                {
                    return scaling;
                }
            }
            public double ObservationTime
            {
                set
                {
                    observationTime = value;
                }
                get
                {
                    return observationTime;
                }
            }

            public short BasebandOffset
            {
                set
                {
                    basebandOffset = value;
                }
                get
                {
                    return basebandOffset;
                }
            }

            public short MainCursorFFTLineNo
            {
                set
                {
                    // Clamps only from above: with MaxCursorFFTLineNo at 400, setting 450 stores
                    // 400, while values below MinCursorFFTLineNo are kept. The maximum must be set
                    // before the main line, or the clamp uses the old maximum.
                    mainCursorFFTLineNo = value;
                    if (mainCursorFFTLineNo > maxCursorFFTLineNo)
                    {
                        mainCursorFFTLineNo = maxCursorFFTLineNo;
                    }
                }
                get
                {
                    return mainCursorFFTLineNo;
                }
            }
            public float FrequencyResolution
            {
                set
                {
                    frequencyResolution = value;
                }
                get
                {
                    return frequencyResolution;
                }
            }
            public float DisplayResolution
            {
                set
                {
                    displayResolution = value;
                }
                get
                {
                    return displayResolution;
                }
            }
            public float MainFrequency
            {
                set
                {
                    mainFrequency = value;
                }
                get
                {
                    return mainFrequency;
                }
            }
            public short DeltaCursorFFTLineNo
            {
                set
                {
                    deltaCursorFFTLineNo = value;
                }
                get
                {
                    return deltaCursorFFTLineNo;
                }
            }
            public short[] SymmetricDeltaCursorFFTLineNo
            {
                get
                {
                    return symmetricDeltaCursorFFTLineNo;
                }
            }
            public short ReferenceCursorFFTLineNo
            {
                set
                {
                    referenceCursorFFTLineNo = value;
                }
                get
                {
                    return referenceCursorFFTLineNo;
                }
            }		

            public short ToneCursorFFTLineNo
            {
                set
                {
                    toneCursorFFTLineNo = value;
                }
                get
                {
                    return toneCursorFFTLineNo;
                }
            }

            public short ToneCursorFFTLineIndex
            {
                set
                {
                    toneCursorFFTLineIndex = value;
                }
                get
                {
                    return toneCursorFFTLineIndex;
                }
            }

            public short MostPromToneLineNo
            {
                set
                {
                    mostPromToneLineNo = value;
                }
                get
                {
                    return mostPromToneLineNo;
                }
            }

            public short MostPromToneLineIndex
            {
                set
                {
                    mostPromToneLineIndex = value;
                }
                get
                {
                    return mostPromToneLineIndex;
                }
            }

            public short ReferenceDifference
            {
                set
                {
                    referenceDifference = value;
                }
                get
                {
                    return referenceDifference;
                }
            }
            public short MainHarmonicIndex
            {
                set
                {
                    mainHarmonicIndex = value;
                }
                get
                {
                    return mainHarmonicIndex;
                }
            }
            public short DeltaDifference
            {
                set
                {
                    deltaDifference = value;
                }
                get
                {
                    return deltaDifference;
                }
            }
            public short SymmetricDeltaDifference
            {
                set
                {
                    symmetricDeltaDifference = value;
                }
                get
                {
                    return symmetricDeltaDifference;
                }
            }
            public double PowerSum
            {
                set
                {
                    powerSum = value;
                }
                get
                {
                    return powerSum;
                }
            }
            public short MinCursorFFTLineNo
            {
                set
                {
                    minCursorFFTLineNo = value;
                }
                get
                {
                    return minCursorFFTLineNo;
                }
            }
            public short MaxCursorFFTLineNo
            {
                set
                {
                    maxCursorFFTLineNo = value;
                }
                get
                {
                    return maxCursorFFTLineNo;
                }
            }
            public short[] HarmonicCursorFFTLineNo
            {
                get
                {
                    return harmonicCursorFFTLineNo;
                }
            }
            public float[] HarmonicFrequencies
            {
                set
                {
                    harmonicFrequencies = value;
                }
                get
                {
                    return harmonicFrequencies;
                }
            }
            public bool IsHanning
            {
                set
                {
                    isHanning = value;
                }
                get
                {
                    return isHanning;
                }
            }
        }	


        /// <summary>
        /// Settings for one tolerance window: visibility, left and right frequency, top and bottom
        /// level, and a caption.
        /// </summary>
        class ToleranceWindows
        {
            // Config params
            private bool showWindow;

            // Window(Overview) params
            private float leftFrequency = -1f;
            /// <summary>
            /// The frequency and level bounds hold -1 until they are set.
            /// </summary>
            private float rightFrequency = -1f;
            private double topLimitLevel = -1;
            private double bottomLimitLevel = -1;
            private string caption = "";

            public bool ShowWindow
            {
                set
                {
                    showWindow = value;
                }
                get 
                {
                    return showWindow;
                }
            }

            public float LeftFrequency
            {
                set
                {
                    leftFrequency = value;
                }
                get 
                {
                    return leftFrequency;
                }
            }

            public float RightFrequency
            {
                set
                {
                    rightFrequency = value;
                }
                get 
                {
                    return rightFrequency;
                }
            }

            public double TopLimitLevel
            {
                set
                {
                    topLimitLevel = value;
                }
                get 
                {
                    return topLimitLevel;
                }
            }
		
            public double BottomLimitLevel
            {
                set
                {
                    bottomLimitLevel = value;
                }
                get 
                {
                    return bottomLimitLevel;
                }
            }

            public string Caption
            {
                set
                {
                    caption = value;
                }
                get
                {
                    return caption;
                }
            }
        }

        #region Localization Methods

        /// <summary>
        /// Reloads every localized label and cursor value name from lm, building each key from
        /// componentName. Labels that show a setting get the translated prefix followed by the
        /// current value. With a null manager nothing changes, and the method returns true either
        /// way.
        /// </summary>
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            if (lm != null)
            {
                //Localization implementation
                averagingText = lm.GetString (componentName + ".Graph.Averaging");
                avgNumberLabel.Text = averagingText + averagingValue;
                triggerText = lm.GetString (componentName + ".Graph.Trigger");
                triggerNumberLabel.Text = triggerText + triggerValue;
                toneFrequencyText = lm.GetString (componentName + ".Graph.Tone");
                mostPromToneFreqText = lm.GetString (componentName + ".Graph.MostProminentTone");
                toneNameLabel.Text = toneFrequencyText;
                selectedToneParam = lm.GetString(componentName + ".Graph.Audibility");

                frequencyCorrectionText = lm.GetString (componentName + ".Graph.FrequencyCorrectionText");
                frequencyCorrection.Text = frequencyCorrectionText + frequencyCorrectionValue;
                postweightingText = lm.GetString (componentName + ".Graph.PostweightingText");
                postWeighing.Text = postweightingText + postweightingValue;
				
                // The key suffix is the selected cursor name, so both cursor labels follow the
                // current cursor when localized again.
                CursorLabel.Text = lm.GetString(componentName + ".Cursor.Cur" + selectedCursorName);
				auxCursorLabel.Text = lm.GetString(componentName + ".Cursor.Aux" + selectedCursorName);
				
				deltaCursor.valueName			= lm.GetString(componentName + ".Cursor.DeltaValueName");
				referenceCursor.valueName		= lm.GetString(componentName + ".Cursor.ReferenceValueName");
				harmonicCursor.valueName        = lm.GetString(componentName + ".Cursor.HarmonicValueName");
				// The symmetric delta cursor reuses the delta cursor's value-name key.
				symmetricDeltaCursor.valueName  = lm.GetString(componentName + ".Cursor.DeltaValueName");
				
                //stringId="Graph.totalLabel"
                for (int i = 0; i < graphs; i++ )
                {
                    ((CppLabel)totalTitleLabels[i]).Text = lm.GetString (componentName + ".Graph.totalLabel");
                }

                //stringId="Graph.LogText"
                logText = lm.GetString (componentName + ".Graph.LogText");
				// The x axis receives the translated log text as well.
				fftXAxis.LogText = logText;
            }
            return true;
        }
        #endregion Localization Methods

        protected override void Dispose(bool disposing)
        {
          // A second call returns at once; the flag is set inside the lock before base.Dispose
          // runs.
          if(disposed == true)
              return;
          lock(this)
          {
            if(disposing)
            {
                // Detaching with a new delegate works because delegates compare equal by target
                // and method, so each line releases the matching handler.
                backPanel.GotActive -= new EventHandler(gotActive);
                backPanel.LostActive -= new EventHandler(lostActive);
                backPanel.KeyDown -= new System.Windows.Forms.KeyEventHandler(keyDown);
                backPanel.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.keyUp);

                fftYAxis.Click -= new EventHandler(Yaxis_Click);
                fftXAxis.OnXAxisExpand -= new EventHandler(SetValuesOnExpandCompress);
                fftXAxis.OnXAxisCompress -= new EventHandler(SetValuesOnExpandCompress);    
                fftXAxis.OnXAxisScroll -= new EventHandler(SetValuesOnXAxisOperations);
                fftXAxis.Click -= new EventHandler(fftXAxis_Click);
                spectrumDisplay.Click -= new EventHandler(spectrumDisplay_Click);
                spectrumDisplay.LostActive -= new EventHandler(spectrumDisplay_LostActive);
                jumpLeftImage.Click -= new EventHandler(jumpLeft_Click);
                jumpRightImage.Click -= new EventHandler(jumpRight_Click);			
                scalingType.Click -= new EventHandler(ScalingType_Click);
                postWeighing.Click -= new EventHandler(PostWeighing_Click);
                frequencyCorrection.Click -= new EventHandler(frequencyCorrection_Click);
                averagingType.Click -= new EventHandler(SpectrumAveraging_Click);

                fftSpectrum.Click -= new EventHandler(fftSpectrum_Click);
                fftSpectrum.MouseDown -= new EventHandler(fftSpectrum_MouseDown);
                fftSpectrum.MouseMove -= new EventHandler(fftSpectrum_MouseMove);
                
                cursorPanel.Click -= new EventHandler(doClick);
                previousImage.Click -= new EventHandler(previousImage_Click );
                previousImage.KeyDown -= new System.Windows.Forms.KeyEventHandler(previousImage_KeyDown);
                previousImage.KeyUp -= new System.Windows.Forms.KeyEventHandler(previousImage_KeyUp);
                previousImage.MouseDown -= new EventHandler(previousImage_MouseDown);
	            previousImage.MouseMove -= new EventHandler(SoftKey_MouseMove);
                CursorLabel.Click -= new EventHandler(CursorLabel_Click);
                nextImage.Click -= new EventHandler(nextImage_Click);
                nextImage.MouseDown -= new EventHandler(nextImage_MouseDown);
                nextImage.MouseMove -= new EventHandler(SoftKey_MouseMove);
                nextImage.KeyDown -= new System.Windows.Forms.KeyEventHandler(nextImage_KeyDown);
                nextImage.KeyUp -= new System.Windows.Forms.KeyEventHandler(nextImage_KeyUp);
				timer.Tick -= new EventHandler(timer_Tick);
            }
            disposed = true;
            base.Dispose ( disposing );
          }
        }  
        
    }
}
