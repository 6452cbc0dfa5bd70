using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation {
	/// <summary>
	/// Cpp version of the MeasurementListMultiColumn control
	/// </summary>
	/// <remarks>
	/// <para>
	/// <img src="CppMeasurementListMultiColumn.JPG" />
	/// </para>
	/// <para>
	/// The measurement list displays a certain number of measurements of each 
	/// of four functions. Typically the L1, L2, B2, T2 functions are used. 
	/// Each column consists of up to four subcolumns: Exclusion state, function
	/// name, annotation symbol and smiley. An 'A' appears in the exclusion state
	/// column if the function is excluded solely because of the put-through
	/// mode. An 'E' signifies that there were no measured values. 
	/// </para>	
	/// <para>
	/// The functions have a measurement counter which is incremented by 1 with
	/// every call to <see cref="AddMeasurement" />. <see cref="Clear" /> resets all the counters.
	/// </para>
	/// <para>
	/// Smiley's are accepted for each function.
	/// </para>
	/// </remarks>
	public class CppMeasurementListMultiColumn : CppScollableMultilineBase,
	                                             IMulticolumn  {
		/// <summary>
		/// Per-function measurement counts, indexed by function column 0..3 (L1, L2, B2, T2). Each
		/// entry is the next free slot in that column's parallel arrays.
		/// </summary>
		private int[] measurementCount;
		/// <summary>
		/// The arrays below are parallel: for a column c and slot i, every [c][i] describes the
		/// same measurement. Redimension and Clear keep them the same length.
		/// </summary>
		private string[][] measurementNames;
		private bool[][] hasSmiley;
		private bool[][] hasAnnotations;
		private bool[][] isPassive;
		private bool[][] isDefined;
		private bool[][] isExcluded;
		private object[][] args;
		private bool hasTotal;
		/// <summary>
		/// Native active column, 0..15: four fields per function (0 excluded, 1 name, 2 annotation,
		/// 3 smiley) times four functions, so column / 4 is the function.
		/// </summary>
		private int column;
		/// <summary>
		/// Function (0..3) that the active column belongs to. Indexes the per-function arrays
		/// during navigation.
		/// </summary>
		private int globalColumn;
		private bool disposed;

		/// <summary>
		/// Constructor for the class.
		/// </summary>
		/// <param name="parent">Containing control</param>
		public CppMeasurementListMultiColumn (CppControl parent) :
			base ( parent, "BasicEnvCppMeasurementListMultiColumn" ) {

			ActivePossible = true;

			// attach event handlers
			this.GotActive += new
				System.EventHandler ( CppMeasurementListMultiColumn_GotActive );
			this.LostActive += new
				System.EventHandler ( CppMeasurementListMultiColumn_LostActive );
			this.Resize +=
				new System.EventHandler ( CppMeasurementListMultiColumn_Resize );
			this.Click +=
				new System.EventHandler ( CppMeasurementListMultiColumn_Click );

			// This runs before the field initialisers below are overwritten, so column is still 0
			// here and native starts on the first field.
			if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
				throw new InvalidOperationException ( "Could not set column" );

			measurementNames = new string [ 4 ] [];
			hasSmiley = new bool [ 4 ][];
			hasAnnotations = new bool [ 4 ] [];
			isPassive = new bool [ 4 ] [];
			isDefined = new bool [ 4 ] [];
			isExcluded = new bool [ 4 ] [];
			args = new object [ 4 ] [];
			// Four functions, so the outer arrays have four entries. The inner arrays are created
			// by Redimension.
			measurementCount = new int [ 4 ];

			// initialise first batch of arrays to the default max
			Redimension ( maxMeasurements );

		}

		protected override void Dispose(bool disposing) {
			// Guards against a second Dispose detaching handlers or calling base twice.
			if ( disposed )
				return;
			if ( disposing ) {
				// detach event handlers
				this.GotActive -= new
					System.EventHandler ( CppMeasurementListMultiColumn_GotActive );
				this.LostActive -= new
					System.EventHandler ( CppMeasurementListMultiColumn_LostActive );
				this.Resize -=
					new System.EventHandler ( CppMeasurementListMultiColumn_Resize );
				this.Click -=
					new System.EventHandler ( CppMeasurementListMultiColumn_Click );
			}
			disposed = true;
			base.Dispose(disposing);
		}

		// Maximum number of measurements per function in the current arrays. Grows
		// on demand.
		private int maxMeasurements = 20;

		/// <summary>
		/// Active line and column saved on LostActive. -1 means nothing stored, and GotActive then
		/// falls back to 0.
		/// </summary>
		private int storedActive = -1;
		private int storedColumn = -1;

		// Width of one function column in pixels
		private int globalColumnWidth = 56;

		/// <summary>
		/// Adds a measurement to a function.
		/// </summary>
		/// <param name="measurementName">Measurement name, including function</param>
		/// <param name="measurementLocalName">Measurement localname</param>
		/// <param name="value">Function name</param>
		/// <param name="category">Measurement evaluation result</param>
		/// <param name="hasAnnotations">Has annotations</param>
		/// <param name="isDefined">Has a state</param>
		/// <param name="excluded">Is excluded</param>
		/// <param name="arg">Argument to be reported when the measurement is
		/// selected</param>
		/// <param name="passive">Named separator</param>
		public void AddMeasurement ( string measurementName, string measurementLocalName,
		                             string value, CppExternal.StatusCategory category,
		                             bool hasAnnotations, bool isDefined, bool excluded,
		                             object arg, bool passive ) {
			string dsmiley = "";
			int column, i;
			
			// Green and any other category leave dsmiley empty, which means no smiley is shown and
			// hasSmiley stays false.
			switch ( category ) {
				case CppExternal.StatusCategory.yellow:
					dsmiley = "SMILEY_NEUTRALSMALL";
					break;
				case CppExternal.StatusCategory.red:
					dsmiley = "SMILEY_UNHAPPYSMALL";
					break;
			}
			
			// determine functions of the column
			column = getFunctionColumn ( value );

			// add measurement to the native arrays
			if ( !passive ) {
				// determine local name (temporary hack)
				i = measurementName.IndexOf ( "R" );
				// The local name becomes the text after the last match. For example, "xR12" gives
				// "12", and "Pos" overrides "R" because it is checked second.
				if ( i >= 0 )
					measurementLocalName = measurementName.Substring ( i + 1 );
				i = measurementName.IndexOf ( "Pos" );
				if ( i >= 0 )
					measurementLocalName = measurementName.Substring (  i + 4 );
				if ( CppExternal.CppAddMeasurementMultiColumn ( cppControl,
				                                                measurementName,
				                                                measurementLocalName,
				                                                column, dsmiley,
				                                                hasAnnotations,
				                                                isDefined, excluded,
				                                                passive ) == 0 )
					throw new InvalidOperationException ( "Could not add a measurement" );
			}
			else {
				// Passive rows are separators, and the local name is shown with a trailing colon.
				if ( CppExternal.CppAddMeasurementMultiColumn ( cppControl, measurementName,
				                                                measurementLocalName + ":",
				                                                column, dsmiley,
				                                                hasAnnotations,
				                                                isDefined, excluded,
				                                                passive ) == 0 )
					throw new InvalidOperationException ( "Could not add a measurement" );
			}
			
			// if there are functions, check the arrays and copy measurement name and
			// smiley
			if ( column != -1 ) {
				// should the arrays be redimensioned
				if ( measurementCount [ column ]  >= maxMeasurements )
					Redimension ( maxMeasurements * 2 );
				// store values
				i = measurementCount [ column];
				this.measurementNames [ column ] [ i ] = measurementName;
				hasSmiley [ column ] [ i ] = dsmiley != "";
				this.hasAnnotations [ column ] [ i ] = hasAnnotations;
				this.isPassive [ column ] [ i ] = passive;
				this.isDefined [ column ] [ i ] = isDefined;
				isExcluded [ column ] [ i ] = excluded;
				args [ column ] [ i ] = arg;
				// increment count
				measurementCount [ column ] ++;
				// The visible line count is the longest function column.
				totalLines = getTotalLines();
			}
			
			// Notify scrolling even for unknown functions, because native gained a row either way.
			OnScrollStepsChanged();
			Invalidate();
		}
		
		public int[] MeasurementCount {
			get { return measurementCount; }
		}
		
		public override string ImageScheme {
			get { return base.ImageScheme; }
			set {
				base.ImageScheme = value;
				string suffix = "_" + value;
				if ( CppExternal.CppSetImageSuffix ( cppControl, suffix ) == 0 )
					throw new InvalidOperationException ( "Could set image suffix" );
			}
		}
		
		public override int ActiveElementWidth {
			get { return base.ActiveElementWidth; }
			set {
				base.ActiveElementWidth = value;
				// 65535 and the colour masked to 24-bit RGB, so alpha is dropped. The same colour
				// is passed for both border colour arguments.
				if ( CppExternal.CppSetBorder ( cppControl, 65535,
				                                ActiveElementWidth,
				                                ActiveElementColor.ToArgb() & 0xffffff,
				                                ActiveElementColor.ToArgb() & 0xffffff ) == 0 )
					throw new InvalidOperationException ( "Could set border" );
			}
		}

		public override Color ActiveElementColor {
			get { return base.ActiveElementColor; }
			set {
				base.ActiveElementColor = value;
				if ( CppExternal.CppSetBorder ( cppControl, 65535,
				                                ActiveElementWidth,
				                                ActiveElementColor.ToArgb() & 0xffffff,
				                                ActiveElementColor.ToArgb() & 0xffffff ) == 0 )
					throw new InvalidOperationException ( "Could set border" );
			}
		}
		
		// Grow the arrays to a new size 
		private void Redimension ( int newMax ) {
			int i;
			string [] lnewNames;
			bool [] lnewHasAnnotations, lnewDefined, lnewExcluded, lnewPassive, lnewHasSmiley;
			object [] lnewArg;
			
			// don't let conversions interfere
			lock ( this ) {
				// create new arrays
				for ( i = 0; i < 4; i ++ ) {
					lnewNames = new string [ newMax ];
					lnewHasAnnotations = new bool [ newMax ];
					lnewDefined = new bool [ newMax ];
					lnewExcluded = new bool [ newMax ];
					lnewPassive = new bool [ newMax ];
					lnewArg = new object [ newMax ];
					lnewHasSmiley = new bool [ newMax ];
					
					// copy old info into new arrays
					if ( measurementNames [ i ] != null )
						measurementNames [ i ].CopyTo ( lnewNames, 0 );
					if ( hasAnnotations [ i ] != null )
						hasAnnotations [ i ].CopyTo ( lnewHasAnnotations, 0 );
					if ( isDefined [ i ] != null )
						isDefined [ i ].CopyTo ( lnewDefined, 0 );
					if ( isExcluded [ i ] != null )
						isExcluded [ i ].CopyTo ( lnewExcluded, 0 );
					if ( args [ i ] != null )
						args [ i ].CopyTo ( lnewArg, 0 );
					if ( hasSmiley [ i ] != null )
						hasSmiley [ i ].CopyTo ( lnewHasSmiley, 0 );
					if ( isPassive [ i ] != null )
						isPassive [ i ].CopyTo ( lnewPassive, 0 );

					// make new arrays the only reference
					measurementNames [ i ] = lnewNames;
					this.hasAnnotations [ i ] = lnewHasAnnotations;
					isDefined [ i ] = lnewDefined;
					isExcluded [ i ] = lnewExcluded;
					args [ i ] = lnewArg;
					hasSmiley [ i ] = lnewHasSmiley;
					isPassive [ i ] = lnewPassive;
				}
				//set the new maximum
				maxMeasurements = newMax;
			}
		}

		/// <summary>
		/// Clears the list
		/// </summary>
		public void Clear() {
			int i, j;

			// Native is emptied first. If that fails the managed state is left untouched, so the
			// two sides stay consistent.
			if ( CppExternal.CppRemoveMeasurementsMultiColumn ( cppControl ) == 0 )
				throw new InvalidOperationException ( "Could not remove a measurement" );

			// clear old references and reset counts
			for ( i = 0; i < 4; i ++ ) {
				// Only used slots are reset. Array lengths are kept, so capacity is not shrunk.
				for ( j = 0; j < measurementCount [ i ]; j ++ ) {
					measurementNames [ i ] [ j ] = null;
					hasAnnotations [ i ] [ j ] = false;
					isDefined [ i ] [ j ] = false;
					isExcluded [ i ] [ j ] = false;
					args [ i ] [ j ] =  null;
					hasSmiley [ i ] [ j ] = false;
					isPassive [ i ] [ j ] = false;
				}
				measurementCount [ i ] = 0;
				totalLines = 0;
			}
			
			OnScrollStepsChanged();
		}

		/// <summary>
		/// Resets the name of a specified measurement.
		/// </summary>
		/// <param name="measurementNumber">The number of the measurement to adapt</param>
		/// <param name="name">new name</param>
		public void SetMeasurementName ( int measurementNumber, string name ) {
			// With a total row, native rows are shifted by one, so the caller's index is moved
			// past it.
			if ( hasTotal )
				measurementNumber ++;
			if ( CppExternal.CppSetMeasurementName ( cppControl, measurementNumber, name ) == 0 )
				throw new InvalidOperationException   ( "Could not set a measurement name" );
		}
		
		public void SetMeasurementLocalName ( int measurementNumber, string localName ) {
			if ( CppExternal.CppSetMeasurementLocalName ( cppControl, measurementNumber, localName ) == 0 )
				throw new InvalidOperationException   ( "Could not set a measurement local name" );
		}
		
		/// <summary>
		/// Gives a measurement the smiley it deserves (and the measurement args)
		/// </summary>
		/// <remarks>
		/// All attributes are updated simultaneously for the benefit of arg setting.
		/// Equivalent to C# version but does not accept value as an arg
		/// </remarks>
		/// <param name="measName">Measurement name, including the function the measurement belongs to.</param>
		/// <param name="value">Function name</param>
		/// <param name="category">Smiley value to be set</param>
		/// <param name="arg">Arg to be passed along with the measurement click event.</param>
		public void SetMeasurementSmiley ( string measName, string value,
		                                   CppExternal.StatusCategory category,
		                                   object arg ) {
			string dsmiley = "";
			int column, i;
			
			switch ( category ) {
				case CppExternal.StatusCategory.yellow:
					dsmiley = "SMILEY_NEUTRALSMALL";
					break;
				case CppExternal.StatusCategory.red:
					dsmiley = "SMILEY_UNHAPPYSMALL";
					break;
			}
			
			// determine measurements that make up the function
			column = getFunctionColumn ( value );
				
			// locate the correct measurement
			if ( column == -1 )
				return;
			for ( i = 0; i < measurementNames [ column ].Length; i ++ ) {
				if ( measurementNames [ column ] [ i ] == measName ) {
					// remove old smilie and set the new one
					if ( CppExternal.CppSetMeasurementSmileyMultiColumn  ( cppControl, i, column,
					                                                       dsmiley ) == 0)
						throw new InvalidOperationException ( "Could not set a measurement smiley" );
					isDefined [ column ] [ i ] = true;
					args [ column ] [ i ] = arg;
					hasSmiley [ column ] [ i ] = dsmiley != "";
					return;
				}
			}
		}

		// Set the exclusion mark for a measurement
		public void SetMeasurementExcluded ( string measName, string value,
		                                     bool excluded ) {
			int column, i;
			
			// determine functions of the column
			column = getFunctionColumn ( value );
			
			// locate the correct measurement
			if ( column == -1 )
				return;
			for ( i = 0; i < measurementNames [ column ].Length; i ++ ) {
				if ( measurementNames [ column ] [ i ] == measName ) {
					isExcluded [ column ] [ i ] = excluded;
					if ( CppExternal.CppSetMeasurementExcludedMultiColumn ( cppControl,
					                                                        i, column,
					                                                        excluded )
					     == 0 )
						throw new InvalidOperationException ( "Could not set measurement excluded" );
					return;
				}
			}
		}
		
		// Set the annotation option for a measurement
		public void SetMeasurementAnnotations ( string measName, string value,
		                                        bool annotations ) {
			int column, i;
			
			// determine measurements that make up the function
			column = getFunctionColumn ( value );
			
			// locate the correct measurement
			if ( column == -1 )
				return;
			for ( i = 0; i < measurementNames [ column ].Length; i ++ ) {
				if ( measurementNames [ column ] [ i ] == measName ) {
					hasAnnotations [ column ] [ i ] = annotations;
					if ( CppExternal.CppSetMeasurementAnnotationsMultiColumn ( cppControl,
					                                                        i, column,
					                                                        annotations )
					     == 0 )
						throw new InvalidOperationException ( "Could not set measurement excluded" );
					return;
				}
			}
		}
		
		// Set the header at the top of the control
		public void SetHeader ( string heading0, string heading1, string heading2,
		                        string heading3 ) {
			if ( CppExternal.CppSetHeader ( cppControl, heading0, heading1,
			                                heading2, heading3 ) == 0 )
				throw new InvalidOperationException ( "Could not set header" );
		}
		
		/// <summary>
		/// Variant of the graphics to be used
		/// </summary>
		public override string ImageVariant {
			set {
				if ( CppExternal.CppSetImageVariant ( cppControl, "_" + value  ) == 0)
					throw new InvalidOperationException (
						"Could not set image variant to CppMeasurementListMultiColumn control" );
			}
			get {
				return base.ImageVariant;
			}
		}
		
		/// <summary>
		/// The foreground colour for symbols(annotation icon)
		/// </summary>
		public virtual Color CurrentForeColor {
			set {
				if ( CppExternal.CppSetCurrentForeColor ( cppControl, value.ToArgb() & 0xffffff ) == 0 )
					throw new InvalidOperationException
						( "Could not set the currentforeground colour of a C++ control" );
			}
		}
		
		/// <summary>
		/// The background colour for symbols(annotation icon)
		/// </summary>
		public virtual Color CurrentBackColor {
			set {
				if ( CppExternal.CppSetCurrentBackColor ( cppControl, value.ToArgb() & 0xffffff ) == 0 )
					throw new InvalidOperationException
						( "Could not set the currentbackground colour of a C++ control" );
			}
		}
		
		// Return the index of the function the argument represents
		private int getFunctionColumn ( string value ) {
			int column = -1;
			// Exact, case-sensitive match. Any other value gives -1.
			switch ( value ) {
				case "L1":
					column = 0;
					break;
				case "L2":
					column = 1;
					break;
				case "B2":
					column = 2;
					break;
				case "T2":
					column = 3;
					break;
			}
			return column;
		}
		
		// event handlers
		
		/// <summary>
		/// Event that occurs when a measurement is clicked.
		/// </summary>
		public event System.EventHandler MeasurementClick;
		
		/// <summary>
		/// Describes part of the <see cref="MeasurementClickEventArgs" /> class.
		/// </summary>
		/// <remarks>
		/// When the control is clicked near the name of the measurement it is the 
		/// <b>Name</b> option. In the vicinity of the smiley, it is the 
		/// <b>Smiley</b> option. Indicating the measurement annotations symbol sets
		/// the <b>Annotation</b> option. Finally, when clicked near the lefthand 
		/// type change symbol, the chosen option is <b>Excluded</b>.
		/// </remarks>
		public enum MeasurementClickParts { Excluded, Name, Annotation, Smiley }
		
		/// <summary>
		/// Used as an argument for event handlers that handle the user interaction
		/// with the <see cref="CppMeasurementListMultiColumn" /> control.
		/// </summary>
		/// <remarks>
		/// It combines the functionality of a <see cref="EventArgs" /> class with the
		/// identification details of the area in which the measurement was clicked.
		/// </remarks>
		public class MeasurementClickEventArgs : EventArgs {
			/// <summary>
			/// Indication of which part of the line was clicked.
			/// </summary>
			/// <remarks>
			/// See <see cref="MeasurementClickParts" />
			/// </remarks>
			public MeasurementClickParts Part;
			
			/// <summary>
			/// Index of the measurement
			/// </summary>
			public int Measurement;
			
			/// <summary>
			/// Line of the measurement
			/// </summary>
			public int line;
			
			/// <summary>
			/// Name of the measurement
			/// </summary>
			public string Name;
			
			/// <summary>
			/// Global column number
			/// </summary>
			public int globalColumn;
			
			/// <summary>
			/// Argument passed when SetMeasurementSmiley or AddMeasurement was called.
			/// </summary>
			///<remarks>
			/// Typically used to point to an information structure in the application.
			///</remarks>
			public object Arg = 0;


		}
		
		
		/*** MULTICOLUMN ***/
		private void CppMeasurementListMultiColumn_Click ( object sender,  EventArgs e) {
			int columnWidth =  globalColumnWidth;
			
			// Function index from the tap X: 0..55 is function 0, 56..111 is function 1, and so
			// on.
			globalColumn =  ((MouseEventArgs) e).X / columnWidth;
			int ex =  ((MouseEventArgs) e ).X - columnWidth * globalColumn;
			// Line 0 is the header row, so the line is offset by one from the measurement index.
			// Scroll adds the rows hidden above.
			int ey =  (((MouseEventArgs) e ).Y  / CppControlStyle.LineHeight ) + Scroll;
			
			// if only the header was clicked, or a passive measurement, return
			if ( ey > measurementCount [ globalColumn ] || ey == 0
			     || isPassive [ globalColumn ] [ ey - 1 ] )
				return;
			
			// buildup the classes argument structure
			MeasurementClickEventArgs mcea = new MeasurementClickEventArgs();
			// Convert the line (1-based below the header) to the measurement index.
			ey --;
			mcea.Measurement = ey;
			mcea.Arg = args [ globalColumn ] [ ey ];

			// determine the part clicked (excluded, measurement name, annotation symbol, smiley)
			if ( ex < 15 ) {
				mcea.Part = MeasurementClickParts.Excluded;
				// The native column is the field offset plus four times the function.
				column = globalColumn * 4;
			}
			else
				if ( ex > 30 && ex < 44 && hasAnnotations [ globalColumn ] [ ey ] ) {
				mcea.Part = MeasurementClickParts.Annotation;
				column = 2 + globalColumn * 4;
			}
			else
				if ( ex >= 45 && hasSmiley [ globalColumn ] [ ey ]  ) {
				mcea.Part = MeasurementClickParts.Smiley;
				column = 3 + globalColumn * 4;
			}
			else {
				mcea.Part = MeasurementClickParts.Name;
				column = 1 + globalColumn * 4;
			}

			// set the measurement active
			activeAt= ey - Scroll;
			IsActive = true;
			mcea.line = activeAt;
			mcea.Name = measurementNames [ globalColumn ] [ ey ];
			mcea.globalColumn = globalColumn;
			if ( CppExternal.CppSetActiveLine ( cppControl, activeAt ) == 0 )
				throw new InvalidOperationException ( "Could not set active line to CppMeasurementListMultiColumn control" );
			if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
				throw new InvalidOperationException ( "Could not set active column to CppMeasurementListMultiColumn control" );

			// invoke user defined click callback
			if ( MeasurementClick != null ) {
				MeasurementClick ( this, mcea );
			}
			
		}
		
		protected override void UpdateScroll() {
			// Visible rows equal the height minus the header row, divided by line height. For
			// example, (200 - 20) / 20 gives 9.
			if  ( CppExternal.CppSetVisibleArea ( cppControl, Scroll,
			                                      ( this.Height -
			                                        CppControlStyle.LineHeight ) /
			                                           CppControlStyle.LineHeight ) == 0 )
				throw new InvalidOperationException (
					"Could not set visible area to CppMeasurementListMultiColumn control" );
		}
		
		////////////////////////////////////////////////////////
		/// EVENT HANDLERS

		// lose focus 
		private void CppMeasurementListMultiColumn_LostActive (
		object sender, EventArgs e) {
			// reset activity
			storedActive = activeAt;
			// -1 tells native to show no active line or column while the control is inactive.
			activeAt = -1;
			storedColumn = column;
			column = -1;
			if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
				throw new InvalidOperationException ( "Could not set column" );
			if ( CppExternal.CppSetActiveLine ( cppControl, activeAt ) == 0 )
				throw new InvalidOperationException ( "Could not set active line to CppMeasurementListMultiColumn control" );
		}

		// receive focus
		private void CppMeasurementListMultiColumn_GotActive (
		object sender, EventArgs e) {
			// reset activity
			if ( this.activeAt == -1 )
				activeAt = storedActive == -1 ? 0 : storedActive;
			// Restore the last position, or default to the first row and field on the first
			// activation.
			if ( column == -1 )
				column = storedColumn == -1 ? 0 : storedColumn;
			// check for validity of active column/element
			if ( ! hasAnnotations [ globalColumn ] [ activeAt + Scroll ] ) {
				// Annotation fields of the four functions (2, 6, 10, 14). Fall back to the name
				// field when the row has no annotation.
				if ( column == 2 || column == 6 || column == 10 || column == 14 )
					column = 1 + globalColumn * 4;
			}
			if ( ! hasSmiley [ globalColumn ] [ activeAt + Scroll ] ) {
				// Smiley fields. Fall back to the annotation field if present, otherwise to the
				// name field.
				if ( column == 3 || column == 7 || column == 11|| column == 15 )
					column = hasAnnotations [ globalColumn ] [ activeAt + Scroll ] ?
						2 + globalColumn * 4 : 1 + globalColumn * 4;
			}
			if ( CppExternal.CppSetActiveLine ( cppControl, activeAt ) == 0 )
				throw new InvalidOperationException ( "Could not set active line to CppMeasurementListMultiColumn control" );
			if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
				throw new InvalidOperationException ( "Could not set column" );
		}
		
		// set control visible or not
		public override bool Visible {
			get {
				return base.Visible;
			}
			set {
				base.Visible = value;
				if ( this.IsActive && activeAt > -1 ) {
					// check for validity of active column/element
					int columnType = column % 4 ;
					if ( ! hasAnnotations[ globalColumn ] [ activeAt + Scroll ] ) {
						if ( columnType == 2 )
							column = 1 + globalColumn * 4;
					}
					if ( ! hasSmiley [ globalColumn ] [ activeAt + Scroll ] ) {
						if ( columnType == 3 ) {
							column = hasAnnotations [ globalColumn ] [ activeAt + Scroll ] ?
								2 + globalColumn * 4 : 1 + globalColumn * 4;
						}
					}
					if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
						throw new InvalidOperationException ( "Could not set column" );
				}
			}
		}
		
		// resize the control for control variables
		private void CppMeasurementListMultiColumn_Resize ( object sender,
		                                                   EventArgs e) {
			lineHeight = ( this.Height - CppControlStyle.LineHeight ) /
				CppControlStyle.LineHeight;
		}
		
		// Set the element belonging to the current active values as active
		public override void Return() {
			// X offsets inside a function column used to simulate a tap on the active field. Field
			// 0 maps to columnOffsetName and field 1 to columnOffsetExcl.
			int x = 0;
			int columnOffsetName = 10;
			int columnOffsetExcl = 20;
			int columnOffsetAnnotation = 35;
			int columnOffsetSmiley = 45;
			switch ( column ) {
				case 0: x = columnOffsetName; break;
				case 1: x = columnOffsetExcl; break;
				case 2: x = columnOffsetAnnotation; break;
				case 3: x = columnOffsetSmiley; break;
				case 4: x = columnOffsetName + globalColumnWidth; break;
				case 5: x = columnOffsetExcl + globalColumnWidth; break;
				case 6: x = columnOffsetAnnotation + globalColumnWidth; break;
				case 7: x = columnOffsetSmiley + globalColumnWidth; break;
				case 8:  x = columnOffsetName + globalColumnWidth * 2; break;
				case 9: x = columnOffsetExcl + globalColumnWidth * 2; break;
				case 10: x = columnOffsetAnnotation + globalColumnWidth * 2; break;
				case 11: x = columnOffsetSmiley + globalColumnWidth * 2; break;
				case 12: x = columnOffsetName + globalColumnWidth * 3; break;
				case 13: x = columnOffsetExcl + globalColumnWidth * 3; break;
				case 14: x = columnOffsetAnnotation + globalColumnWidth * 3; break;
				case 15: x = columnOffsetSmiley + globalColumnWidth * 3; break;
			}
			// Y assumes 20 px rows. activeAt + 1 skips the header line.
			OnClick ( x, 20 * ( activeAt + 1 ) );
		}
		
		public override bool IsActiveBottom {
			set {
				// Jump to the first function that has measurements, so globalColumn points at a
				// non-empty column.
				column = getFirstFunction();
				// Limit the bottom to the active function's length while the base moves, then
				// restore the overall line count.
				this.totalLines = measurementCount [ globalColumn ];
				base.IsActiveBottom = value;
				totalLines = getTotalLines();
			}
		}

		public override bool IsActiveTop {
			set {
				column = getFirstFunction();
				base.IsActiveTop = value;
				// Skip a leading separator row.
				if ( isPassive [ globalColumn ] [ 0 ] )
					base.MoveDown();
			}
		}

		/// <summary>
		/// Returns the name-less first field (i * 4) of the first non-empty function and sets
		/// globalColumn. If all are empty it returns 0 and leaves globalColumn unchanged.
		/// </summary>
		private int getFirstFunction() {
			for ( int i = 0; i < 4; i ++ )
				if ( measurementCount [ i ] > 0 ) {
					globalColumn = i;
					return i * 4;
			}
			return 0;
		}
		
		private int getTotalLines() {
			int nrLines = measurementCount [ 0 ];
			for ( int i = 1; i < 4; i ++ )
				if ( measurementCount [ i ] > nrLines )
					nrLines = measurementCount [ i ];
			return nrLines;
		}

		public override string GetTextLine ( int lineNumber, int position ) {
			return "Todo";
		}
		
		// Move up one position
		public override bool MoveUp() {
			bool returnValue = base.MoveUp();
			// Separator rows cannot be active. One more step skips a single separator.
			if ( isPassive [ globalColumn ] [ activeAt + Scroll ] ) {
				returnValue = base.MoveUp();
			}
			// After a vertical move, a field the new row lacks is left for the next field to its
			// left.
			if ( ! hasAnnotations [ globalColumn ] [ activeAt + Scroll ] )
				if ( column == 2 + globalColumn * 4 )
					MoveLeft ();
			if ( ! hasSmiley [ globalColumn ] [ activeAt + Scroll ] )
				if ( column == 3 + globalColumn * 4 ) 
					MoveLeft ();
			return returnValue;
		}

		// Move down one position
		public override bool MoveDown() {
			// Bound the move by the current function's length rather than the longest column, then
			// restore it.
			totalLines = measurementCount [ globalColumn ];
			bool returnValue = base.MoveDown();
			if ( isPassive [ globalColumn ] [ activeAt + Scroll ] ) {
				returnValue = base.MoveDown();
			}
			totalLines = getTotalLines();
			if ( ! hasAnnotations [ globalColumn ] [ activeAt + Scroll ] )
				if ( column == 2 + globalColumn * 4 )
					MoveLeft ();
			if ( ! hasSmiley [ globalColumn ] [ activeAt + Scroll ] ) 
				if ( column == 3 + globalColumn * 4 )
					MoveLeft ();
			return returnValue;
		}

		// Move one position to the right
		public bool MoveRight() {
			bool moved = false;
			int firstColumn, deltaGlobalColumn = 0;

			// Field index inside a function is column % 4, and deltaGlobalColumn is how far column
			// advances.
			globalColumn = column / 4;
			switch ( column ) {
				case 0: case 4: case 8: case 12: // name field in current group
					deltaGlobalColumn = 1;
					break;
				case 1: case 5: case 9: // excluded field
					if ( hasAnnotations [ globalColumn ] [ activeAt + Scroll ] )
						deltaGlobalColumn = 1;
					else
						if ( hasSmiley [ globalColumn ] [ activeAt + Scroll ] )
							deltaGlobalColumn = 2;
					else { // look for next full field
						deltaGlobalColumn = 0;
						firstColumn = globalColumn;
						do {
							globalColumn ++;
							if ( measurementCount [ globalColumn ] > 0 ) {
								// Step from the current field (1) to the next non-empty function's
								// field 0: (k - first) * 4 - 1.
								deltaGlobalColumn +=
									( globalColumn - firstColumn ) *
										4 - 1;
								if ( measurementNames [ globalColumn ] [ activeAt +
								                                         Scroll ]
								     == null ) {
									// If the target function is shorter than the current row, jump
									// to its last row. The 11 is the number of rows per scroll
									// page assumed here.
									this.Scroll = measurementCount [ globalColumn ] / 11;
									activeAt = measurementCount [ globalColumn ] - Scroll * 11 - 1;
									if ( CppExternal.CppSetActiveLine ( cppControl, this.activeAt ) == 0 )
										throw new InvalidOperationException ( "Could not set column" );
								}
								if ( isPassive [ globalColumn ] [ activeAt + Scroll ] ) {
									activeAt ++;
									Scroll = activeAt / 11;
									if ( CppExternal.CppSetActiveLine ( cppControl, this.activeAt ) == 0 )
										throw new InvalidOperationException ( "Could not set column" );
								}
							}
						} while ( (globalColumn < 3) &&
						          (deltaGlobalColumn == 0) );
					}
					break; 
				case 13: // excluded field last column
					if ( hasAnnotations [ globalColumn ] [ activeAt + Scroll ] )
						deltaGlobalColumn = 1;
					else
						if ( hasSmiley [ globalColumn ] [ activeAt + Scroll ] )
							deltaGlobalColumn = 2;
					break;
				case 2: case 6: case 10: // annotation field
					if ( hasSmiley [ globalColumn ] [ activeAt + Scroll ] )
						deltaGlobalColumn = 1;
					else { // look for next column
						deltaGlobalColumn = 0;
						firstColumn = globalColumn;
						do {
							globalColumn ++;
							if ( measurementCount [ globalColumn ] > 0 ) {
								deltaGlobalColumn +=
									( globalColumn - firstColumn) *
										4 - 2;
								if ( measurementNames [ globalColumn ] [ activeAt +
								                                         Scroll ]
								     == null ) {
									this.Scroll = measurementCount [ globalColumn ] / 11;
									activeAt = measurementCount [ globalColumn ] - Scroll * 11 - 1;
									if ( CppExternal.CppSetActiveLine  ( cppControl, this.activeAt ) == 0 )
										throw new InvalidOperationException ( "Could not set column" );
								}
							}
						} while ( (globalColumn < 3) &&
						          (deltaGlobalColumn == 0) );
					}
					break; 
				case 14: // annotation field last column
					if ( hasSmiley [ globalColumn ] [ activeAt + Scroll ] )
						deltaGlobalColumn = 1;
					break;
					
				case 3: case 7: case 11: // smiley field
					deltaGlobalColumn = 0;
					firstColumn = globalColumn;
					do {
						globalColumn ++;
						if ( measurementCount [ globalColumn ] > 0 ) {
							// From the smiley field (3), the next function's field 0 is (k -
							// first) * 4 - 3 ahead.
							deltaGlobalColumn += ( globalColumn - firstColumn ) *
								4 - 3;
							if ( measurementNames [ globalColumn ] [ activeAt +
							                                         Scroll ]
							     == null ) {
								this.Scroll = measurementCount [ globalColumn ] / 11;
								activeAt = measurementCount [ globalColumn ] - Scroll * 11 - 1;
								if ( CppExternal.CppSetActiveLine  ( cppControl, this.activeAt ) == 0 )
										throw new InvalidOperationException ( "Could not set column" );
							}
						}
					} while ( (globalColumn < 3) &&
					          (deltaGlobalColumn == 0) );
					break;
			}
			// Native is only updated when a move happened. The return value tells the caller
			// whether to handle the key.
			if ( deltaGlobalColumn != 0 ) {
				column += deltaGlobalColumn;
				if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
					throw new InvalidOperationException ( "Could not set column" );
				moved = true;
			}
			return moved;
		}

		// Move one position to the left
		public bool MoveLeft() {
			bool moved = false;
			// Default step is one field left, used for fields 1 and 2 of every function.
			int deltaGlobalColumn = 1;

			globalColumn = column / 4;
			switch ( column ) {
				case 0: // name field first column
					deltaGlobalColumn = 0;
					break;
				case 4: case 8: case 12: // name field other columns
					deltaGlobalColumn = 0;
					// sum all columns with preceding features
					int lastColumn = globalColumn - 1;
					do  {
						globalColumn --;
						if ( measurementCount [ globalColumn ] > 0 ) {
							// Land on the last present field of the previous non-empty function:
							// smiley, else annotation, else excluded, counted back from this
							// function's field 0.
							deltaGlobalColumn += ( lastColumn - globalColumn) * 4;
							if ( measurementNames [ globalColumn ] [ activeAt +
							                                         Scroll ]
							     == null ) {
								this.Scroll = measurementCount [ globalColumn ] / 11;
								activeAt = measurementCount [ globalColumn ] - Scroll * 11 - 1;
								if ( CppExternal.CppSetActiveLine ( cppControl, this.activeAt ) == 0 )
										throw new InvalidOperationException ( "Could not set column" );
							}
							if ( isPassive [ globalColumn ] [ activeAt + Scroll] ) {
								activeAt ++;
								Scroll = activeAt / 11;
								if ( CppExternal.CppSetActiveLine ( cppControl, this.activeAt ) == 0 )
									throw new InvalidOperationException ( "Could not set column" );
							}
							if ( hasSmiley [ globalColumn ] [ activeAt + Scroll ] )
								deltaGlobalColumn ++;
							else
								if ( hasAnnotations [ globalColumn ] [ activeAt + Scroll ] )
								deltaGlobalColumn += 2;
							else
								deltaGlobalColumn += 3;
						}
					} while ( globalColumn > 0 && deltaGlobalColumn == 0 );
					break;
				case 3: case 7: case 11: case 15: // smiley field
					// From smiley, step back to annotation if present, otherwise two fields to the
					// excluded field.
					deltaGlobalColumn = hasAnnotations [ globalColumn ]
					                    [ activeAt + Scroll ] ? 1 : 2;
					break;
				// move one field left within the current column
				case 1: case 2: case 5: case 6: case 9: case 10: case 13: case 14:
					break;
			}
			if ( deltaGlobalColumn != 0 ) {
				column -= deltaGlobalColumn;
				if ( CppExternal.CppSetActiveColumn ( cppControl, column ) == 0 )
					throw new InvalidOperationException ( "Could not set column" );
				moved = true;
			}
			return moved;
		}
	} // class CppMeasurementListMultiColumn
} // namespace PRIROLOR.BasicEnv.Presentation
