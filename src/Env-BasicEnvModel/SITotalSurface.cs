using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Summary description for SITotalSurface.
	/// </summary>
	public class SITotalSurface : IDisposable
	{
		/// <summary>
		/// Path and Name for the total surface
		/// </summary>
		public const string FolderName = "Surfaces";
		public const string fileName = "TotalSurface.xml";
		protected string pathName = "";
		protected bool disposed = false;

		/// <summary>
		/// Total surface type
		/// </summary>
		TotalSurfaceType type;
		bool delayCalculation;
		private string totalFilePath = "";

		protected int currSurf = 0;

		protected IModel model = null;

		protected SurfaceCollection surfaceCollection = null;

		/// <summary>
		/// The clipboard
		/// </summary>
		private ClipBoard clipBoard = null;

		#region Constructors
		public SITotalSurface()
		{
			clipBoard = new ClipBoard();
			type = TotalSurfaceType.Undefined;
			currSurf = 1;
			delayCalculation = false;
		}

		public SITotalSurface(IModel model)
		{
			this.model = model;
			surfaceCollection = new SurfaceCollection(this.model);
			type = TotalSurfaceType.Undefined;
			currSurf = 1;
			delayCalculation = false;
			clipBoard = new ClipBoard();
		}
		#endregion Constructors

		public virtual void LoadData()
		{
			lock(this) 
			{
				bool justWritten = false;
				ReadXML();

				// Keeps the Selected value read from the XML while currSurf is held at 1 during
				// loading. It is restored before fillParam.
				int saveSel = currSurf;

				currSurf = 1;

				// The count comes from info files on disk, not from TotalSurface.xml.
				int surfaceCount = NumberOfSurfaces;

				// Type None means TotalSurface.xml was missing or unreadable. This is treated as
				// first use: the file is written as Custom with surface 1, which the loop below
				// creates, selected.
				if( type == TotalSurfaceType.Undefined )
				{
					Type = TotalSurfaceType.Custom;
					SelectedSurface = 1;
					Save();
					justWritten = true;
					surfaceCount = 1;
				}

				string[] surfNames = new String[surfaceCount];
				object[] surfNumbers = new Object[surfaceCount];

				for( int jj = 0; jj < surfaceCount; jj++ )
				{
					int kk = jj + 1;
					ISurfaceManager srfa = AddSurface(kk, null);
					srfa.LoadData(false);

					string nm = srfa.Name;

					// Only on first use are surfaces renamed to the localized plane label plus
					// their number (e.g. label + "3"), given the configured grid cursor, and
					// saved.
					if( justWritten )
					{
						nm = model.Localization.GetString( "GUI.SI.Plane" ) + kk.ToString();
						srfa.Name = nm;
						srfa.CurrentSegment = new GridCoordinates( model.SetupParameters[ "GridCursor"].ValueInt32 );
						srfa.SaveSurfaceInfo();
					}

					surfNames[jj] = nm;
					surfNumbers[jj] = kk;
				}

				currSurf = saveSel;
				if( currSurf < 1 || currSurf > surfaceCount )
					currSurf = 1;
				fillParam( surfNames, surfNumbers);
			}
		}
		
		public ClipBoard ClipBoard
		{
			get
			{
				return clipBoard;
			}
		}

		public virtual string CurrentPath
		{
			get
			{
				return pathName;
			}
			set
			{
				pathName = value;
				// Changing the path rewrites the full, recording and info paths of every loaded
				// surface.
				foreach( ISurfaceManager item in surfaceCollection )
				{
					item.SetFullPath( pathName );
					item.RecordingPath = pathName + SIRecording.FileName( item.SurfaceNumber );
					item.SegmentInfoPath = pathName + SurfaceInfo.FileName( item.SurfaceNumber );
				}
			}
		}

		public TotalSurfaceType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		public int SelectedSurface
		{
			get
			{
				return currSurf;
			}
			set
			{
				currSurf = value;
			}
		}

		public int NumberOfSurfaces
		{
			get
			{
				return GetNumberOfSurfaces( pathName );
			}
		}

		public static int GetNumberOfSurfaces( string pathName )
		{
			int counter = 0;

			// Counts consecutive info files starting at surface 1 and stops at the first gap. With
			// files for 1, 2 and 4 it returns 2. A backslash is added only if it is missing; the
			// other paths here append to pathName directly, so CurrentPath is expected to end with
			// one.
			while( File.Exists( pathName + (pathName.EndsWith( "\\") ? "" : "\\") + SurfaceInfo.FileName( counter+1 ) ) )
				counter++;
			return counter;
		}

		/// <summary>
		/// Gets the current surface manager
		/// </summary>
		public ISurfaceManager CurrentSurface
		{
			get
			{
				return surfaceCollection.GetSurface( currSurf );
			}
		}
		
		/// <summary>
		/// Gets the selected surface manager
		/// </summary>
		/// <param name="surfaceNumber">The surface number</param>
		/// <returns>
		/// The surface manager
		/// </returns>
		public ISurfaceManager Surface( int surfaceNumber )
		{
			// Refreshes the recording and full path on each lookup, but leaves SegmentInfoPath as
			// it is.
			ISurfaceManager returnValue = surfaceCollection.GetSurface( surfaceNumber );

			if( returnValue != null )
			{
				returnValue.RecordingPath = pathName + SIRecording.FileName( surfaceNumber );
				returnValue.SetFullPath( pathName );
			}

			return returnValue;
		}

		/// <summary>	
		/// Inform wether or not all scans are deletable.
		/// </summary>
		/// <param name="newNoOfRows">New number of rows.</param>
		/// <returns>True if no measurement data exist in the rows that will be deleted.</returns>
		public bool RowsCanBeDeleted(int newNoOfRows)
		{
			bool returnValue = false;

			returnValue = !this.CurrentSurface.RowsHasData(newNoOfRows);

			if(returnValue && SIStandard.ANSIs12_2 == (SIStandard)model.SetupParameters["Standard"].Value)
			{
				// Under ANSI the surface numbered one higher is taken as the twin, and it must
				// exist as an IANSISurfaceManager. If its rows are doubled, the check uses twice
				// the count: 3 rows become 6.
				int idx = 1 + this.CurrentSurface.SurfaceNumber;
				IANSISurfaceManager mgr = (IANSISurfaceManager)this.Surface(idx);

				if(DoubleWhat.Rows  == mgr.DoubleRowsOrCols)
				{
					returnValue = !mgr.RowsHasData(newNoOfRows*2);
				}
				else
				{
					returnValue = !mgr.RowsHasData(newNoOfRows);
				}
			}

			return returnValue;
		}

		/// <summary>	
		/// Inform wether or not all scans are deletable.
		/// </summary>
		/// <param name="newNoOfColumns">New number of columns</param>
		/// <returns>True if no measurement data exist in the columns that will be deleted.</returns>
		public bool ColumnsCanBeDeleted(int newNoOfColumns)
		{
			bool returnValue = false;
			
			returnValue = !this.CurrentSurface.ColumnsHasData(newNoOfColumns);
			if (returnValue && SIStandard.ANSIs12_2 == (SIStandard) model.SetupParameters["Standard"].Value)
			{
				// Same twin rule as RowsCanBeDeleted, applied to columns.
				int idx = 1 + this.CurrentSurface.SurfaceNumber;
				IANSISurfaceManager mgr = (IANSISurfaceManager)this.Surface(idx);

				if(DoubleWhat.Columns == mgr.DoubleRowsOrCols)
				{
					returnValue = !mgr.ColumnsHasData(newNoOfColumns*2);
				}
				else
				{
					returnValue = !mgr.ColumnsHasData(newNoOfColumns);
				}

			}

			return returnValue;
		}

		/// <summary>
		/// Recalculates the values for the entire surface
		/// </summary>
		public void RecalculateAllSurfaces()
		{
			// When several surfaces have an axis descriptor, the last non-null one is the one
			// passed on.
			IDescriptor ad = null;			//Used to share descriptors.

			if( !delayCalculation )
			{
				ArrayList allSegments = new ArrayList();

				// Recalculate ALL surfaces:
				for( int i=0; i<surfaceCollection.Count; i++ )
				{
					// Looks surfaces up by number i+1, so they must be numbered 1..Count with no
					// gaps.
					ISurfaceManager srfA = surfaceCollection.GetSurface( i+1 );

					SurfaceInfo info = srfA.GetSurfaceInfo();

					if( info.AxisDescriptor != null )
						ad = info.AxisDescriptor;			//Share descriptor.
					allSegments.Add( info );
				}

				SIPostProcessing.UpdateSoundPowerAll( model, allSegments, ad );

				model.SetupParameters[ "TotalSegmentInfo" ].UserObject = allSegments;
				model.SetupParameters[ "TotalSegmentInfo" ].ValueBoolean = true;
			}
		}

		/// <summary>
		/// Adds a new surface to the collection
		/// </summary>
		/// <param name="surfaceNumber">The surface number</param>
		/// <param name="name">The name of the surface</param>
		public virtual ISurfaceManager AddSurface( int surfaceNumber, string name )
		{
			// If the number is already present, the existing manager is returned unchanged and
			// name is ignored.
			ISurfaceManager s = surfaceCollection.GetSurface( surfaceNumber );
			
			if( s == null )
			{
				s = new SurfaceManager( model );
				s.SurfaceNumber = surfaceNumber;
				s.StepPattern =  ( SegmentOrder ) model.SetupParameters[ "SegmentOrder" ].Value;
				s.SetFullPath( pathName );

				s.RecordingPath = pathName + SIRecording.FileName( surfaceNumber );
				s.SegmentInfoPath = pathName + SurfaceInfo.FileName( surfaceNumber );

				s.CurrentSegment = s.FirstSegment;
				surfaceCollection.Add( s, surfaceNumber );

				// A null name means the info is loaded later from file. A given name is saved to
				// the info file at once.
				if( name != null )
				{
					s.Name = name;
					s.SaveSurfaceInfo();
				}
			}

			return s;
		}

		public virtual void NewSurface( IANSISurfaceManager original )
		{
			ISurfaceManager sSec = new SurfaceManager( ( short )original.Rows, ( short )original.Columns, model );

			// Integer division maps surfaces 5 and 6 both to 3, and surface 1 to 1.
			int secondRepresentation = ( original.SurfaceNumber + 1 ) / 2;

			sSec.SurfaceNumber = secondRepresentation;
			sSec.SurfaceHeight = original.SurfaceHeight;
			sSec.SurfaceWidth = original.SurfaceWidth;
			sSec.StepPattern = original.StepPattern;
			sSec.ImageName = original.ImageName;
			sSec.ImageMeasurementBlendMode = original.ImageMeasurementBlendMode;
			sSec.ImageMeasurementVisible = original.ImageMeasurementVisible;
			sSec.ImageResultBlendMode = original.ImageResultBlendMode;
			sSec.ImageResultVisible = original.ImageResultVisible;
			// Copies the array so both managers do not share one instance.
			sSec.ImageSelection = new int[original.ImageSelection.Length];
			original.ImageSelection.CopyTo(sSec.ImageSelection,0);
			sSec.Name = original.BaseName;
			sSec.CurrentSegment = original.CurrentSegment;

			CopyExcludes( sSec, original );

			sSec.SetFullPath( pathName );
			sSec.RecordingPath = pathName + SIRecording.FileName( secondRepresentation );
			sSec.SegmentInfoPath = pathName + SurfaceInfo.FileName( secondRepresentation );
			surfaceCollection.Add( sSec, secondRepresentation );

			sSec.SaveSurfaceInfo();
		}

		public void Clear()
		{
			surfaceCollection.Clear(); 
		}

		public virtual void RemoveSurface( int surfaceNumber )
		{
			ISurfaceManager s = surfaceCollection.GetSurface( surfaceNumber );
			
			if( s != null )
			{
				// The manager is removed and disposed first. Both files are deleted even if no
				// manager was loaded for that number.
				surfaceCollection.Remove( s );
				((SurfaceManager) s).Dispose();
				s = null;
			}

			string fileDataName = SIRecording.FileName( surfaceNumber );

			if( File.Exists( pathName + fileDataName ) )
				File.Delete( pathName + fileDataName );

			string fileInfoName = SurfaceInfo.FileName( surfaceNumber );
			if( File.Exists( pathName + fileInfoName ) )
				File.Delete( pathName + fileInfoName );
		}

		public bool AnyData()
		{
			foreach( ISurfaceManager srfMngr in surfaceCollection )
			{
				if( srfMngr.SegmentRecordings > 0 )
					return true;
			}
			return false;
		}

		public virtual bool HasData
		{
			get
			{
				// Requires the selected surface to be loaded; CurrentSurface is null otherwise.
				if( CurrentSurface.SegmentRecordings > 0 )
					return true;
				return false;
			}
		}

		public void ResetCursors()
		{
			foreach( ISurfaceManager sm in surfaceCollection )
			{
				SurfaceInfo scand = sm.GetSurfaceInfo();
				scand.CursorIndex = 0;
				sm.SaveSurfaceInfo();
			}

			if( CurrentSurface != null )
			{
				CurrentSurface.CurrentSegment = CurrentSurface.FirstSegment;
			}
		}

		public void Reset()
		{
			surfaceCollection.Reset();
		}

		public void CopySurfaceInformation( IStorageFolder dataFolder)
		{
			string newpath = dataFolder.Device.DevicePath + dataFolder.FullPath + "\\";

			string oldPath = CurrentPath;
			// Switches paths temporarily so TotalSurface.xml and each info file are written into
			// the new folder. Each SegmentInfoPath and then CurrentPath are restored, and
			// restoring CurrentPath rewrites every surface path again.
			CurrentPath = newpath;
			Save();
			string oldFullPath;
			foreach( ISurfaceManager srfa in surfaceCollection )
			{
				oldFullPath = srfa.SegmentInfoPath;
				srfa.SetFullPath( newpath );
				srfa.SaveSurfaceInfo();
				srfa.SegmentInfoPath = oldFullPath;
			}
			CurrentPath = oldPath;
		}

		public SegmentOrder SegmentOrder
		{
			set
			{
				foreach( ISurfaceManager item in surfaceCollection )
				{
					item.StepPattern = value;
				}
			}
		}
		
		public bool DelayCalculation
		{
			get
			{
				return delayCalculation;
			}
			set
			{
				delayCalculation = value;
				// Clearing the flag runs the recalculations deferred while it was set: segments,
				// then the current surface, then all surfaces. Setting false when it is already
				// false also recalculates.
				if( !value )
				{
					RecalculateSegmentValues();
					RecalculateSurfaceValues();
					RecalculateAllSurfaces();
				}
			}
		}
		
		public void RecalculateSegmentValues()
		{
			if( !delayCalculation )
			{
				CurrentSurface.RecalculateSegmentValues();
			}
		}

		public void RecalculateSurfaceValues()
		{
			if( !delayCalculation )
			{
				CurrentSurface.RecalculateSurfaceValues();
			}
		}

		public void Save()
		{
			WriteXML();
		}

		/// <summary>
		/// Add surfaces to the collection
		/// </summary>
		public virtual void AddSurfaces( int surfaceNumber, string name )
		{
		}

		/// <summary>
		/// Do something when new
		/// </summary>
		public virtual void NewSurfaces( ISurfaceManager original, ref string[] newNames )
		{
		}

		/// <summary>
		/// Do something when doubling
		/// </summary>
		public virtual void AlterDoubleWhat( DoubleWhat nDouble )
		{
		}

		/// <summary>
		/// Do something when doubling
		/// </summary>
		public virtual void DoubleExisting( )
		{
		}

		public virtual IANSISurfaceManager TwinSurface( int surfaceNumber )
		{
			return null;
		}

		protected void CopyExcludes( ISurfaceManager destination, ISurfaceManager original )
		{
			int noOfColumns = original.Columns;
			int noOfRows = original.Rows;

			SurfaceInfo sr = original.GetSurfaceInfo();
			SurfaceInfo sd = destination.GetSurfaceInfo();

			// Uses the original's dimensions, so the destination grid must be at least that large.
			// Only excluded cells are written; other destination cells stay untouched.
			for( int row=0; row<noOfRows; row++ )
			{
				for( int col=0; col<noOfColumns; col++ )
				{
					ISegmentInfo segmentInfoValue = sr[row, col];
					if( segmentInfoValue != null )
					{
						bool seg = segmentInfoValue.Excluded;
						if( seg )
						{
							if( sd[ row, col ] == null )
							{
								sd[ row, col ] = new SegmentInfo(( short )row, ( short )col );
							}
							sd[ row, col ].Excluded = seg;
						}
					}
				}
			}
		}

		protected void fillParam(string [] surfNames, object [] surfNumbers)
		{
			IParameter pSelSurf = model.SetupParameters[ "SurfaceNames" ];
			IParameter pSurfNo = model.SetupParameters[ "SurfaceNumber" ];

			// Validation is off while the list and the current value are replaced, and back on
			// once both match.
			pSurfNo.Validating = false;
			pSelSurf.Validating = false;

			((IValueDomainExplicitList)pSelSurf.ValueDomain.Elements[ 0 ]).ListValues = surfNames;
			// Requires currSurf to lie in 1..surfNames.Length when the list is not empty.
			if( surfNames.Length > 0 )
				pSelSurf.ValueString = surfNames[ currSurf-1 ];

			((IValueDomainExplicitList)pSurfNo.ValueDomain.Elements[ 0 ]).ListValues = surfNumbers;
			pSurfNo.ValueInt32 = currSurf;

			pSelSurf.Validating = true;
			pSurfNo.Validating = true;

			model.SetupParameters[ "TotalSurfaceType" ].Value = type;
			model.SetupParameters[ "NumberOfSurfaces" ].ValueInt32 = surfNumbers.Length;
		}

		#region File handling
		protected bool ReadXML()
		{
			totalFilePath = pathName + fileName;
			
			BKXmlTextReader reader = null;

			bool succeded = true;
			// Depth counts open elements, with Total counted as 1. The loop ends when </Total>
			// brings it to 0.
			int depth = 1;
			currSurf = 1;
			// Defaults apply when the file is missing. Type None is what LoadData takes as first
			// use.
			type = TotalSurfaceType.Undefined;

			try
			{
				if( totalFilePath != null && File.Exists( totalFilePath ) )
				{
					reader = new BKXmlTextReader( totalFilePath );
					// Read the Total Element
					reader.Read();
					if( reader.Name != "Total" )
					{
						succeded = false;
					}
					
					while( (succeded) && ( depth > 0 ) && reader.Read() )
					{
						switch( reader.NodeType )									//read element type
						{
							case XmlNodeType.Element:								// only care about element type
								// Empty elements such as <Type/> open nothing, so depth is
								// unchanged.
								if( !reader.IsEmptyElement )							// some kind have emptytag and some have not, we need to be able to handle both
								{
									depth ++;

									switch( reader.Name )							//handle all of the element that we want
									{
										case "Type":
											reader.Read();							//read the txt in the element, .net put the txt in a empty element when we use reader.Read()
											if( reader.NodeType == XmlNodeType.Text )// .net put the txt in a empty element when we use reader.Read() so that we need to read it again
											{
												type = ( TotalSurfaceType ) BKEnum.Parse( typeof( TotalSurfaceType ), reader.Value );
											}
											break;
										case "Selected":
											reader.Read();							//read the txt in the element, .net put the txt in a empty element when we use reader.Read()
											if( reader.NodeType == XmlNodeType.Text )// .net put the txt in a empty element when we use reader.Read() so that we need to read it again
											{
												// Only IOException is caught, so a FormatException
												// from a non-numeric Selected value reaches the
												// caller.
												currSurf = int.Parse( reader.Value );
											}
											break;
									}

									// When an element has no text, as in <Type></Type>, the inner
									// Read lands on its end tag, which is counted here.
									if( reader.NodeType == XmlNodeType.EndElement )
										depth--;
								}
								break;
							case XmlNodeType.EndElement:							// when the depth is 0 the end-element is </Total>
								depth--;
								break;
						}
					}
				}
				else
					succeded = false;
			}
			catch(IOException)
			{
				// Error reading file.
			}
			finally
			{
				if( reader != null )
					reader.Close();
			}
			return succeded;
		}

		private void WriteXML()
		{
			totalFilePath = pathName + fileName;
			XmlTextWriter totalFile = null;

			try 
			{
				if( totalFilePath != null )
				{
					// Replaces any existing TotalSurface.xml.
					totalFile = new XmlTextWriter(totalFilePath, System.Text.Encoding.UTF8);
				
					totalFile.Formatting = System.Xml.Formatting.Indented;
					//Write the root element.
					totalFile.WriteStartElement( "Total" );
				
					totalFile.WriteStartElement( "Type" );
					// Written as the enum name, which ReadXML parses back by name.
					totalFile.WriteValue( type.ToString() );
					totalFile.WriteEndElement();

					totalFile.WriteStartElement( "Selected" );
					totalFile.WriteValue( currSurf );
					totalFile.WriteEndElement();

					totalFile.WriteEndElement();
				}
				else
				{
					((ITemplateModelSupport)model).QueryUser("SISurface: <" + totalFilePath + "> will NOT be written!", PopUpButtons.Ok, PopUpSeverity.Warning);
				}
			}
			catch
			{
				// Error writing file.
			}
			finally
			{
				if( totalFile != null )
					totalFile.Close();
			}
		}
		#endregion File handling
		
		#region Dispose-related
		~SITotalSurface()
		{
			//
			// Simply call Dispose(false).
			//
			
			Dispose (false);
		}
		
		/// <summary>
		/// Disposes the object.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Disposes the object.
		/// </summary>
		/// <param name="disposing">True if disposing.</param>
		protected virtual void Dispose(bool disposing)
		{
			lock(this)
			{
				// Releases the collection and clipboard only once; later calls only set the flag
				// again.
				if(!disposed)
				{
					// Release managed resources: release all references to other IDisposable object(s).
					if( model != null )
						this.model = null;
					if( surfaceCollection != null )
					{
						surfaceCollection.Dispose();
						surfaceCollection = null;
					}
					if( this.clipBoard != null )
					{
						this.clipBoard.Dispose();
						this.clipBoard = null;
					}
				}
				disposed = true;
			}
		}
		#endregion Dispose-related
	}
}
