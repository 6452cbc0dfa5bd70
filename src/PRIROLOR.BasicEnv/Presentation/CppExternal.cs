/*
 * Declares the managed entry points into BasicEnvCppControlsNative.dll for a family of natively
 * drawn controls: text and tree lists, measurement tables, bar and FFT graphs, segment grids and
 * box surfaces. A control comes from CppCreateControl, CppCreateButton or CppCreateForm, which
 * return an opaque handle through an out parameter. The caller then passes that handle as the
 * first argument of the other calls until CppDestroyControl ends its life. No state is kept on the
 * managed side; everything lives behind the handle, and the class holds only static methods. Each
 * import with a Dll prefix binds to its unprefixed native export through EntryPoint and has a
 * managed wrapper near the end, and some of those wrappers turn bool arguments into the 0/1
 * integers the exports take. GetExcluded does the reverse for one out flag.
 */
using System;
using System.Text;
using System.Runtime.InteropServices; // for DllImport
using System.Windows.Forms;
using System.Drawing;
using PRIROLOR.Platform.Utility.Win32;
using Win32 = PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Static P/Invoke surface over BasicEnvCppControlsNative.dll. Every call takes the native
	/// control handle produced by CppCreateControl, CppCreateButton or CppCreateForm, and every int
	/// result comes straight from the native side; this class never checks it, so callers that care
	/// must inspect it themselves.
	/// </summary>
	public class CppExternal
	{
		/// <summary>Text alignment enumeration. ref: CppCommon.h.</summary>
		public enum EnumTextAlignment
		{
			/// <summary>
			/// AlignNone takes the first implicit value, 0. These members cross to the native side
			/// as plain integers, so their numbering has to match what the native code expects for
			/// each alignment.
			/// </summary>
			AlignNone,
			/// <summary>
			/// AlignTop is the same value as AlignLeft, so code that switches on this enum cannot
			/// tell the two apart.
			/// </summary>
			AlignLeft,   AlignTop = AlignLeft,      // synonyms
			/// <summary>
			/// AlignCenter follows AlignTop, which equals AlignLeft (1), so it gets 1 + 1 = 2, and
			/// AlignRight after it gets 3. Inserting a member before this one shifts both numbers.
			/// </summary>
			AlignCenter, // same for both horizontal and vertical
			/// <summary>
			/// AlignBottom is the same value as AlignRight.
			/// </summary>
			AlignRight,  AlignBottom = AlignRight,  // synonyms
		}
		// StatusCategory \Dev\C\Basic_Environment\Resource\Headers\CommunicationCommon.h
		public enum StatusCategory
		{
			/// <summary>
			/// The values are implicit: none 0, green 1, yellow 2, red 3, exclude 4. Reordering or
			/// inserting a member changes the number of every member after it, which matters
			/// wherever these are exchanged as integers.
			/// </summary>
			none,
			green,
			yellow,
			red,
			exclude
		}

		/// <summary>
		/// The graph array is pinned for the duration of the call only. The native code must copy
		/// the data it keeps, because managed memory can move once the call returns.
		/// </summary>
		[DllImport( "BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode )]
		public static extern int CppSetFFTGraph( IntPtr cppControl, short[] graph, byte graphNumber );
		///////////////////////////////////////////////////////

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppEnableDisableDrawingOfToleranceWindows(
			IntPtr cppControl,
			bool enable);

		/// <summary>
		/// Entry points that take flags are imported under a Dll prefix and wrapped further down
		/// with a bool signature. Callers should use the wrappers, which turn each bool into 0 or
		/// 1.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppDrawToleranceWindow", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppDrawToleranceWindow(
			IntPtr cppControl,
			Int16 windowIndex,
			bool windowOn,
			Int16 windowStartX,
			Int16 windowStartY,
			Int16 windowEndX,
			Int16 windowEndY,
			String windowCaption);

		/// <summary>
		/// Takes only the handle. The Dll prefix on the managed name frees the export's own name
		/// for the public CppResetToleranceWindows wrapper. SetLastError, which every import here
		/// sets, lets Marshal.GetLastWin32Error read the native error after the call, separately
		/// from the int that is returned.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppResetToleranceWindows", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppResetToleranceWindows(
			IntPtr cppControl);

		/// <summary>
		/// isMainCursorOn is a 16-bit 0/1 flag; the CppDrawCursor wrapper produces it from a bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppDrawCursor", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppDrawCursor(
			IntPtr cppControl,
			Int16 isMainCursorOn,
			Int16 position);
		
		/// <summary>
		/// toneCount is passed separately from the array, so it must not exceed
		/// tonePixelPosition.Length, or the native side reads past the pinned buffer.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppDrawTones", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppDrawTones(
			IntPtr cppControl,
			short[] tonePixelPosition,
			int toneCount,
			Int16 isToneOn);

		/// <summary>
		/// The tone array crosses with no length, so unlike DllCppDrawTones the number of entries
		/// read is decided on the native side. A short[] is blittable and is pinned rather than
		/// copied, so any values the native code writes into it are visible to the caller
		/// afterwards.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetNumberOfTones", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppSetNumberOfTones(
			IntPtr cppControl, 
			short[] toneResult);

		/// <summary>
		/// Start, end and level travel as 16-bit values, so wider numbers must be narrowed by the
		/// caller before the call. The CppDrawCriticalBand wrapper forwards them unchanged.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppDrawCriticalBand", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppDrawCriticalBand(
			IntPtr cppControl,
			Int16 cbStart,
			Int16 cbEnd,
			Int16 cbLevel);

		/// <summary>
		/// Only the array pointer is passed, with no length, so the native side decides how many
		/// elements to read.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppDrawMultipleCursors(
			IntPtr cppControl,
			short[] position);
		
		/// <summary>
		/// Both flags are Int16. The CppSetActiveFFTCursor wrapper builds each one from a bool, so
		/// only 0 or 1 arrives through it.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetActiveFFTCursor", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppSetActiveFFTCursor(
			IntPtr cppControl,
			Int16 isMainCursorOn,
			Int16 active);
		
		/// <summary>
		/// A single 16-bit flag, which the CppResetFFTAuxCursor wrapper produces from a bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppResetFFTAuxCursor", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppResetFFTAuxCursor(
			IntPtr cppControl,
			Int16 isAuxCursorOn);

		/// <summary>
		/// The node name crosses as a UTF-16 string because of CharSet.Unicode. Later node
		/// operations address nodes by index, not by this name.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppAddNode(
			IntPtr cppControl,
			String name);

		/// <summary>
		/// isLink and bold are ints. The CppAddText wrapper reduces both from bools to 0 or 1
		/// independently.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppAddText", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int DllCppAddText(
			IntPtr cppControl,
			String text,
			int isLink,
			int bold);

		/// <summary>
		/// x and id are both Int32, and the caller supplies id. CppRemoveAnnotation takes an Int32
		/// id of the same type, so the caller has to keep that number to remove the annotation
		/// later.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppAddSoundAnnotation( 
			IntPtr cppControl,
			Int32 x,
			Int32 id );

		/// <summary>
		/// Same shape as CppAddSoundAnnotation, with a position x and a caller-chosen id.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppAddTextAnnotation( 
			IntPtr cppControl,
			Int32 x,
			Int32 id );

		/// <summary>
		/// The third annotation kind, again with position x and a caller-chosen id.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppAddImageAnnotation( 
			IntPtr cppControl,
			Int32 x,
			Int32 id );

		/// <summary>
		/// Sets the image by string ID rather than by handle. The marshaller frees its temporary
		/// copy of the string after the call.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetSoundAnnotationImage(
			IntPtr cppControl,
			String imageID );

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetTextAnnotationImage(
			IntPtr cppControl,
			String imageID );

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetImageAnnotationImage(
			IntPtr cppControl,
			String imageID );

		/// <summary>
		/// Sets the overload image the same way the annotation image setters do, by string ID.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetOverloadImage(
			IntPtr cppControl,
			String imageID );

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveAnnotation(
			IntPtr cppControl,
			Int32 id );

		/// <summary>
		/// Nodes are removed by position index, whereas annotations are removed by id.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveNode(
			IntPtr cppControl,
			Int32 index);

		/// <summary>
		/// Three strings and one int flag. The CppAddFile wrapper converts hasAnnotations from
		/// bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppAddFile", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppAddFile(
			IntPtr cppControl,
			String name,
			String image,
			String info,
			int hasAnnotations );

		/// <summary>
		/// Addresses a file by Int32 index. No list of files is kept in managed code, so the index
		/// space belongs to the native side.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetFileName(
			IntPtr cppControl, 
			Int32 index, 
			String name ); 

		/// <summary>
		/// Removes one file by index. CppRemoveAllFiles below clears all of them with only the
		/// handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveFile(
			IntPtr cppControl,
			Int32 index);


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveAllFiles(
			IntPtr cppControl);

		/// <summary>
		/// All three flags are ints. The CppAddMeasurement wrapper maps hasAnnotations, isDefined
		/// and excluded to 0 or 1 in that order.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppAddMeasurement", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppAddMeasurement(
			IntPtr cppControl,
			String name,
			String localName,
			String value,
			String smiley,
			int hasAnnotations,
			int isDefined,
			int excluded );


		/// <summary>
		/// Same parameter list as DllCppAddMeasurement; only the entry point differs. Calling one
		/// in place of the other therefore compiles without any type error.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppAddCheckBox", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppAddCheckBox(
			IntPtr cppControl,
			String name,
			String localName,
			String value,
			String smiley,
			int hasAnnotations,
			int isDefined,
			int excluded );
	
		/// <summary>
		/// This setter and CppSetMeasurementName take an index that the managed side never checks,
		/// so an out-of-range index is left for the native code to handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetMeasurementLocalName(
			IntPtr cppControl, 
			Int32 index, 
			String localName ); 


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetMeasurementName(
			IntPtr cppControl, 
			Int32 index, 
			String name ); 


		/// <summary>
		/// Exactly four heading strings are sent on every call. A null heading reaches the native
		/// side as a null pointer.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetHeader(
			IntPtr cppControl, 
			String heading0,
			String heading1,
			String heading2,
			String heading3 ); 

		/// <summary>
		/// Both value and smiley are strings here, whereas the multi-column add takes the value as
		/// Int32.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetMeasurementValue(
			IntPtr cppControl, 
			Int32 index, 
			String value,
		    String smiley );


		/// <summary>
		/// Selects a row by index. Showing that selection is controlled by a separate call that
		/// takes a bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetCurrentMeasurement(
			IntPtr cppControl, 
			Int32 index);

		/// <summary>
		/// This bool has no wrapper. With no MarshalAs attribute it crosses as a 4-byte Win32 BOOL:
		/// 1 for true, 0 for false.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetShowCurrentMeasurement(
			IntPtr cppControl, 
			bool show);
			

		/// <summary>
		/// excluded is an int. The CppSetMeasurementExcluded wrapper restricts it to 0 or 1.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetMeasurementExcluded", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetMeasurementExcluded(
			IntPtr cppControl, 
			Int32 index, 
			int excluded );

		/// <summary>
		/// annotations is an int flag. The CppSetMeasurementAnnotations wrapper fills it from a
		/// bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetMeasurementAnnotations", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetMeasurementAnnotations(
			IntPtr cppControl, 
			Int32 index, 
			int annotations );

		/// <summary>
		/// hasTotalIn is an int. CppSetHasTotal fills it from a bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetHasTotal", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetHasTotal(
			IntPtr cppControl, 
			int hasTotalIn );


		/// <summary>
		/// Removes one row by index. CppRemoveAllMeasurements below clears every row with only the
		/// handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveMeasurement(
			IntPtr cppControl, 
			Int32 index);


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveAllMeasurements(
			IntPtr cppControl);


		/// <summary>
		/// Four int flags follow smiley in the order hasAnnotations, isDefined, excluded, passive.
		/// The wrapper has to keep that order, because all four share one type and a swap would
		/// still compile.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppAddMeasurementMultiColumn", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppAddMeasurementMultiColumn(
			IntPtr cppControl,
			String name,
			String localName,
			Int32 value,
			String smiley,
			int hasAnnotations,
			int isDefined,
			int excluded,
			int passive );

		/// <summary>
		/// Multi-column cells are addressed row first (yIndex), then column (xIndex). The excluded
		/// and annotations setters below use the same order.
		/// </summary>
		[DllImport( "BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode )]
		public static extern int CppSetMeasurementSmileyMultiColumn(
			IntPtr cppControl, 
			Int32 yIndex, 
			Int32 xIndex, 
			String smiley );

		/// <summary>
		/// excluded is an int. The CppSetMeasurementExcludedMultiColumn wrapper fills it from a
		/// bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetMeasurementExcludedMultiColumn", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetMeasurementExcludedMultiColumn(
			IntPtr cppControl, 
			Int32 yIndex,
			Int32 xIndex,
			int excluded );

		/// <summary>
		/// Same cell addressing as the excluded setter, with annotations as an int flag.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetMeasurementAnnotationsMultiColumn", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetMeasurementAnnotationsMultiColumn(
			IntPtr cppControl,
			Int32 yIndex,
			Int32 xIndex,
			int annotations );


		/// <summary>
		/// Clears the multi-column rows with one call. The single-column CppRemoveAllMeasurements
		/// is a separate export.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveMeasurementsMultiColumn(
			IntPtr cppControl);


		/// <summary>
		/// The node the leaf belongs to is the last argument here, whereas CppSetLeafText and its
		/// siblings take nodeIndex first.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppAddLeaf(
			IntPtr cppControl, 
			String leftString, 
			String rightString, 
			int nodeIndex);

		/// <summary>
		/// Same as CppAddLeaf, but the right side is an image name instead of text.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppAddLeafImage(
			IntPtr cppControl, 
			String leftString, 
			String imageName, 
			int nodeIndex);

		/// <summary>
		/// The order is leafIndex, then nodeIndex, the reverse of CppSetLeafText, CppSetLeafImage
		/// and CppSetLeafColor. Both are ints, so swapped arguments compile without error.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRemoveLeaf(
			IntPtr cppControl, 
			int leafIndex, 
			int nodeIndex);


		/// <summary>
		/// No CharSet is given, which has no effect here because no string is passed.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppBringToFront(
			IntPtr cppControl);

		/// <summary>
		/// The new native handle is returned through cppControl. It stays valid until
		/// CppDestroyControl is called, and the caller owns it.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppCreateButton(
			System.IntPtr hWndParent,
			String typeName,
			String winName,
			out System.IntPtr cppControl);


		/// <summary>
		/// Unlike CppCreateButton there is no window name. The handle comes back through out and
		/// has to be released later with CppDestroyControl.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppCreateControl(
			System.IntPtr hWndParent,
			String typeName,
			  out System.IntPtr cppControl);

		/// <summary>
		/// This creates a top-level form, with no parent window, unlike CppCreateControl.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppCreateForm(
			[In]string typeName,
			[Out]out System.IntPtr cppControl);

		/// <summary>
		/// Takes only the handle; the native side decides what is cleared.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppClear(
			IntPtr cppControl);

		/// <summary>
		/// Releases the native control. The handle must not be passed to any other call afterwards.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppDestroyControl(
			IntPtr cppControl);

		/// <summary>
		/// Takes only the handle and returns a status like every other int import.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetFocus(
			IntPtr cppControl);

		/// <summary>
		/// The colour comes back as a plain int through out, the same type CppSetBackColor takes.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetBackColor(
			IntPtr cppControl,
			out int rgb);

		/// <summary>
		/// Capture state comes back as an int. Treat any nonzero value as captured, the same rule
		/// GetExcluded applies to its flag.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetCapture(
			IntPtr cppControl,
			out int isCaptured);


		/// <summary>
		/// Returns x, y, width and height, whereas CppGetSelectionRectangle returns right and
		/// bottom edges instead of sizes.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetClientRectangle(
			IntPtr cppControl,
			out int x,
			out int y,
			out int width,
			out int height);


		/// <summary>
		/// Client size is a separate export from CppGetSize; both return width and height through
		/// out ints.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetClientSize(
			IntPtr cppControl,
			out int width,
			out int height);


		/// <summary>
		/// Enabled state comes back as an int. CppSetEnabled takes an int as well.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetEnabled(
			IntPtr cppControl,
			out int isEnabled);


		/// <summary>
		/// Focus state comes back as an int through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetFocused(
			IntPtr cppControl,
			out int hasFocus);

		/// <summary>
		/// The caller supplies the faceName buffer, and lengthFaceName must be its capacity in
		/// chars. The buffer has to stay fixed in memory during the call.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		[CLSCompliant(false)]
		public static extern unsafe int CppGetFont(
			IntPtr cppControl,
			char* faceName,
			int lengthFaceName,
			out float pointSize,
			out int bold,
			out int italic,
			out int underline);

		/// <summary>
		/// Foreground colour as an int, matching CppSetForeColor.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetForeColor(
			IntPtr cppControl,
			out int rgb);

		/// <summary>
		/// Fetches a second handle through out IntPtr, separate from the cppControl handle. IntPtr
		/// keeps it pointer-sized in both 32-bit and 64-bit processes.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGethWnd(
			IntPtr cppControl,
			out IntPtr hWnd);


		/// <summary>
		/// Location comes back as x and y through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetLocation(
			IntPtr cppControl,
			out int x,
			out int y);


		/// <summary>
		/// Maps a position to a line number, returned through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetLine(
			IntPtr cppControl,
			int position,
			out int line);

		/// <summary>
		/// Overall size comes back as width and height; CppGetClientSize is the client-area
		/// variant.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetSize(
			IntPtr cppControl,
			out int width,
			out int height);

		/// <summary>
		/// Measures the control's current text. CppGetNewTextWidth measures a supplied string
		/// instead.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetTextWidth(
			IntPtr cppControl,
			out int width);

		/// <summary>
		/// The string is passed as UTF-16 and the measured width returns through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetNewTextWidth(
			IntPtr cppControl,
			String newText,
			out int width);

		/// <summary>
		/// All the texts travel as one string, together with a delimiter string, because the
		/// signature has no array. The widest result comes back through width.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetMaxTextWidth(
			IntPtr cppControl,
			String texts,
			String delimiter,
			out int width);


		/// <summary>
		/// Takes a width in and reports the resulting line count through lines.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppFormatMultipleLines(
			IntPtr cppControl,
			string texts,
			int width,
			out int lines);

		/// <summary>
		/// length should be at most the StringBuilder capacity so the native copy stays inside the
		/// buffer.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetText(
			IntPtr cppControl,
			[In, Out]StringBuilder str,
			int length);

		/// <summary>
		/// Both outputs are raw native integers cast to EnumTextAlignment, so they can hold values
		/// outside the declared members.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetTextAlignment(
			IntPtr cppControl, 
			out CppExternal.EnumTextAlignment horizontal, 
			out CppExternal.EnumTextAlignment vertical);

		/// <summary>
		/// Read this first to size the StringBuilder passed to CppGetText.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetTextLength(
			IntPtr cppControl,
			out int length);

		/// <summary>
		/// The short, double and limit getters each write through an out parameter. The int they
		/// return is a separate status, not the value.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppGetValue(IntPtr cppControl, out short theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppGetValueDouble(IntPtr cppControl, out double theValue);

		/// <summary>
		/// The max delta sum and the upper and lower limits below are doubles, matching their
		/// setters further down.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppGetMaxDeltaSumValue(IntPtr cppControl, out double theMaxValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppGetUpperLimitValue(IntPtr cppControl, out double theUpperLimitValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int CppGetLowerLimitValue(IntPtr cppControl, out double theLowerLimitValue);

		/// <summary>
		/// YMin and YMax come back as short and are set as Int16, the same 16-bit type, so a value
		/// read here can be written back unchanged.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetYMin(
			IntPtr cppControl,
			out short newValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetYMax(
			IntPtr cppControl,
			out short newValue);

		/// <summary>
		/// channel selects which value is read; it is not range-checked on the managed side.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetChannelValue(
			IntPtr cppControl,
			int channel,
			out short theValue);

		/// <summary>
		/// A marker is opened with two x positions and a y. CppIncreaseMarker later takes only an
		/// x2.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppNewMarker( 
			IntPtr cppControl,
			Int32 x1,
			Int32 x2,
			Int32 y );

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppIncreaseMarker( 
			IntPtr cppControl,
			Int32 x2);

		/// <summary>
		/// A single Int32 x position, like the marker calls.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetMark( 
			IntPtr cppControl,
			Int32 x );

		/// <summary>
		/// The main cursor and CppGetCursor below are separate exports, each returning an int
		/// through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetMainCursor(
			IntPtr cppControl,
			out int theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetCursor(
			IntPtr cppControl,
			out int theValue);

		/// <summary>
		/// The native side fills the caller's array, so it must be large enough for every value the
		/// native side writes.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppGetFFTAuxCursor(
			IntPtr cppControl,
			int[] theValue);

		/// <summary>
		/// Points, number of lines and text height come back as out ints through three separate
		/// calls.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetPoints(
			IntPtr cppControl,
			out int theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetNoOfLines(
			IntPtr cppControl,
			out int theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetTextHeight(
			IntPtr cppControl,
			out int theValue);

		/// <summary>
		/// Getter paired with CppSetCursorAtLine over the same int cursor line.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetCursorAtLine(
			IntPtr cppControl,
			out int theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetCursorAtLine(
			IntPtr cppControl,
			int theValue);


		/// <summary>
		/// int parameter. The bool CppSetActiveCursor wrapper sends only 0 or 1 through it.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetActiveCursor", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetActiveCursor(
			IntPtr cppControl, 
			int theValue);

		/// <summary>
		/// Active line and active column are set by separate int calls.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetActiveLine(
			IntPtr cppControl,
			int theValue );

		/// <summary>
		/// start and count give the range, and scroll is an int too. All three share one type, so
		/// their order is easy to mix up without a compile error.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSelectRange(
			IntPtr cppControl,
			int start,
			int count, 
			int scroll );

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetActiveColumn(
			IntPtr cppControl,
			int theValue );

		/// <summary>
		/// Left and right margins are set by separate int calls.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetLeftMargin(
			IntPtr cppControl,
			int theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetRightMargin(
			IntPtr cppControl,
			int theValue);

		/// <summary>
		/// Visibility comes back as an int. CppSetVisible takes an int as well.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetVisible(
			IntPtr cppControl,
			out int isVisible);


		/// <summary>
		/// Invalidates the whole control. CppInvalidateRectangle limits this to one RECT.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppInvalidate(
			IntPtr cppControl);


		/// <summary>
		/// RECT is passed by reference and must keep a layout matching the native RECT.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppInvalidateRectangle(
			IntPtr cppControl,
			ref Rectangles.RECT rect);


		/// <summary>
		/// Point is passed by ref, so the native side gets a pointer to the struct's two int
		/// coordinates, and any change it makes is seen by the caller.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppPerformClick(
			IntPtr cppControl,
			ref System.Drawing.Point p);


		/// <summary>
		/// Both points are by ref, with the screen point first and the client point second, the
		/// reverse of CppPointToScreen below.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppPointToClient(
			IntPtr cppControl,
			ref System.Drawing.Point pointScreen,
			ref System.Drawing.Point pointClient);

		/// <summary>
		/// Mirror of CppPointToClient, with the client point first.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppPointToScreen(
			IntPtr cppControl,
			ref System.Drawing.Point pointClient,
			ref System.Drawing.Point pointScreen);


		/// <summary>
		/// RECTs are passed by ref in screen-then-client order. CppRectangleToScreen swaps the
		/// order.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppRectangleToClient(
			IntPtr cppControl, 
			ref Rectangles.RECT rectScreen, 
			ref Rectangles.RECT rectClient);


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppRectangleToScreen(
			IntPtr cppControl, 
			ref Rectangles.RECT rectClient, 
			ref Rectangles.RECT rectScreen);


		/// <summary>
		/// Takes only the handle, like CppInvalidate and CppRedraw.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppRefresh(
			IntPtr cppControl);


		/// <summary>
		/// Counterpart to CppBringToFront, with only the handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSendToBack(
			IntPtr cppControl);

		/// <summary>
		/// Colours throughout are plain ints; no conversion from System.Drawing.Color is done in
		/// this class.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetBackColor(
			IntPtr cppControl,
			int rgb);

		/// <summary>
		/// border and width are ints, followed by two colours: rgb and rgb3D.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetBorder(
			IntPtr cppControl, 
			int border, 
			int width,
			int rgb,
			int rgb3D );

		/// <summary>
		/// Both parameters are IntPtr, so passing the control handle where the window handle
		/// belongs compiles without error.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetCallbackWindow(
			IntPtr cppControl,
			IntPtr hWndCallback );

		/// <summary>
		/// Takes an int, not a bool, and has no wrapper, so the caller supplies 0 or 1 itself.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetCapture(
			IntPtr cppControl,
			int capture);

		/// <summary>
		/// Like CppSetCapture, the caller passes the int flag directly.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetEnabled(
			IntPtr cppControl,
			int enable);


		/// <summary>
		/// pointSize is ref, so the native side receives a pointer and may write a changed size
		/// back into the caller's variable. bold, italic and underline are int flags.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetFont(
			IntPtr cppControl,
			string faceName,
			ref float pointSize,
			int bold,
			int italic,
			int underline );

		/// <summary>
		/// Same signature as CppSetFont, under a different export.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetBoldFont(
			IntPtr cppControl,
			string faceName,
			ref float pointSize,
			int bold,
			int italic,
			int underline );

		/// <summary>
		/// Alternative to CppSetFont that takes an existing font handle as IntPtr instead of a face
		/// name and size.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetFontHandle( 
			IntPtr cppControl, 
			IntPtr hFont);

		/// <summary>
		/// Fore colour, current fore colour and current back colour are three separate exports, all
		/// taking an int.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetForeColor(
			IntPtr cppControl,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetCurrentForeColor(
			IntPtr cppControl,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetCurrentBackColor(
			IntPtr cppControl,
			int rgb);

		/// <summary>
		/// graph picks which graph gets the colour; both arguments are Int32.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetGraphColor(
			IntPtr cppControl,
			Int32 graph,
			Int32 rgb);

		/// <summary>
		/// A single colour for the noise floor, passed as Int32.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetNoiseFloorColor(
			IntPtr cppControl,
			Int32 rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppRedraw(
			IntPtr cppControl);


		/// <summary>
		/// Sets only the location. CppSetBounds below takes the arguments of this call and
		/// CppSetSize together.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetLocation(
			IntPtr cppControl,
			int x,
			int y);


		/// <summary>
		/// nodeIndex, then leafIndex; boldFace is an int flag sent as given.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetLeafText(
			IntPtr cppControl,
			int nodeIndex,
			int leafIndex,
			String leftText,
			String rightText,
			int boldFace);

		/// <summary>
		/// Same addressing as CppSetLeafText, with an image name in place of the right text.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetLeafImage(
			IntPtr cppControl,
			int nodeIndex,
			int leafIndex,
			String leftText,
			String image);

		/// <summary>
		/// Sets a node's left text and right text together.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetNodeText(
			IntPtr cppControl,
			int nodeIndex,
			String text,
			String rightText);

		/// <summary>
		/// Same node-then-leaf order as CppSetLeafText; the colour is Int32.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetLeafColor(
			IntPtr cppControl,
			int nodeIndex,
			int leafIndex,
			Int32 color);

		/// <summary>
		/// Reparents the control to another window handle after creation.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetParent( 
			IntPtr cppControl, 
			IntPtr hWndParent);


		/// <summary>
		/// Width and height only; the location is left to CppSetLocation.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetSize(
			IntPtr cppControl, 
			int width,
			int height);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetBounds(
			IntPtr cppControl,
			int x, 
			int y,
			int width,
			int height);


		/// <summary>
		/// The text is sent as UTF-16. The read-back path is CppGetText with a StringBuilder sized
		/// by the caller.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetText(
			IntPtr cppControl,
			string text);

		/// <summary>
		/// The enum crosses as its underlying int: AlignTop sends 1, the same as AlignLeft, and
		/// AlignCenter sends 2 on either axis.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetTextAlignment(
			IntPtr cppControl, 
			CppExternal.EnumTextAlignment horizontal, 
			CppExternal.EnumTextAlignment vertical);

		/// <summary>
		/// Images use the text alignment enum too, with the same integer values.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetImageAlignment(
			IntPtr cppControl,  
			CppExternal.EnumTextAlignment horizontal, 
			CppExternal.EnumTextAlignment vertical);

		/// <summary>
		/// Int16 holds at most 32767, so larger values need the double setter below.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetValue(
			IntPtr cppControl,
			Int16 newValue);

		/// <summary>
		/// Double counterpart to CppSetValue.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetValueDouble(
			IntPtr cppControl,
			double newValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetMaxDeltaSumValue(
			IntPtr cppControl,
			double newMaxValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetUpperLimitValue(
			IntPtr cppControl,
			double newUpperLimitValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetLowerLimitValue(
			IntPtr cppControl,
			double newLowerLimitValue);

		/// <summary>
		/// YMin and YMax setters take Int16, matching their short getters.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetYMin(
			IntPtr cppControl,
			Int16 newValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetYMax(
			IntPtr cppControl,
			Int16 newValue);

		/// <summary>
		/// channel is an int and the value is an Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetChannelValue(
			IntPtr cppControl,
			int channel,
			Int16 newValue);


		/// <summary>
		/// The block count is an int, but block spacing and tick spacing are Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetTotalNumOfBlocks(
			IntPtr cppControl,
			int numOfBlocks);


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetBlockSpacing(
			IntPtr cppControl,
			Int16 spacing);


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetTickSpacing(
			IntPtr cppControl,
			Int16 tickSpacing);

		/// <summary>
		/// The integer range and tick setters have double counterparts: CppSetTickSpacingDouble and
		/// CppSetBarGraphRangeDouble.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetBarGraphRange(
			IntPtr cppControl,
			int range);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetTickSpacingDouble(
			IntPtr cppControl,
			double tickSpacing);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetBarGraphRangeDouble(
			IntPtr cppControl,
			double range);

		/// <summary>
		/// graph and broadBands are blittable int arrays pinned for the call, with no lengths. The
		/// native code decides how many entries to read, so both arrays must be at least that long.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetGraph(
			IntPtr cppControl,
			int[] graph,
			int[] broadBands,
			int graphNumber);

		/// <summary>
		/// bool[] is not blittable. By default the marshaller copies directionValues and
		/// bbDirections into temporary native arrays of 4-byte BOOLs, so native writes to them are
		/// not copied back.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetGraphSI(
			IntPtr cppControl,
			int[] graph,
			int[] broadBands,
			bool[] directionValues,
			bool[] bbDirections,
			int graphNumber);

		/// <summary>
		/// lines tells how many Int16 entries to read from hasSerialMeasureIcon, so the array needs
		/// at least that many.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetSerialMeasureIcons(
			IntPtr cppControl,
			Int16[] hasSerialMeasureIcon,
			int lines,
			String serialIcon );

		/// <summary>
		/// number is the count of entries read from status, and graphNumber picks the graph.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetStatus(
			IntPtr cppControl,
			int[] status,
			int number,
			int graphNumber);

		/// <summary>
		/// length gives the number of elements read from each of the three arrays, so every array
		/// needs at least that many elements.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetValues(
			IntPtr cppControl,
			int[] xPositions,
			int[] yPositions,
			int[] overload,
			int length);

		/// <summary>
		/// Same as CppSetValues, but it targets the series selected by nr.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetValues2(
			IntPtr cppControl,
			int nr,
			int[] xPositions,
			int[] yPositions,
			int[] overload,
			int length);

		/// <summary>
		/// Correlation and curvature travel as Unicode strings, while the four start and stop
		/// coordinates are Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetRegressionValues(
			IntPtr cppControl,
			int graphNo,
			String RTCorrelation,
			Int16 RTXStart,
			Int16 RTXStop,
			Int16 RTYStart,
			Int16 RTYStop,
			String RTCurvature);

		/// <summary>
		/// Resetting still sends correlation and curvature strings for graphNo.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppResetRegressionValues(
			IntPtr cppControl,
			int graphNo,
			String RTCorrelation,
			String RTCurvature);

		/// <summary>
		/// Adds one x,y point at a time, the incremental alternative to CppSetValues.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppAppendValue(
			IntPtr cppControl,
			int xPosition,
			int yPosition);

		/// <summary>
		/// Resets one graph by number. CppResetGraphs below takes only the handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppResetGraph(
			IntPtr cppControl,
			int graphNumber);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppResetGraphs(
			IntPtr cppControl);

		/// <summary>
		/// Three int counts in the order spectrum lines, line spacing, broadband lines.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLines(
			IntPtr cppControl,
			int spectrumLines,
			int lineSpacing,
			int broadbandLines);


		/// <summary>
		/// enableCurve is an int, which the CppSetDrawCurve wrapper converts from a bool. graph and
		/// visibleValue go across with no lengths.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetDrawCurve", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetDrawCurve(
			IntPtr cppControl,
			int enableCurve, 
			int[] graph,
			int[] visibleValue,
			int graphNumber);

		/// <summary>
		/// Same as DllCppSetDrawCurve, with upper and lower limit arrays added between graph and
		/// visibleValue.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetDrawCurveNoise", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetDrawCurveNoise(
			IntPtr cppControl,
			int enableCurve, 
			int[] graph,
			int[] upperLimitCurve,
			int[] lowerLimitCurve,
			int[] visibleValue,
			int graphNumber);
		
		/// <summary>
		/// A mismatch between EntryPoint and the export name shows up only when this method is
		/// first called, as EntryPointNotFoundException, not at compile or load time.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppResetNoiseCuve", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppResetNoiseCuve(
			IntPtr cppControl);

		/// <summary>
		/// A single int cursor value. CppGetCursor reads one back.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetCursor(
			IntPtr cppControl,
			int newValue);

		/// <summary>
		/// X, then Y, as ints.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppSetClickAt(
			IntPtr cppControl,
			int X,
			int Y);


		/// <summary>
		/// The four int setters here (multi-line, edit mode, invert at click, invert colours) are
		/// reached through bool wrappers that send only 0 or 1.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetMultiLine", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetMultiLine(
			IntPtr cppControl,
			int newValue);


		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetEditMode", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetEditMode(
			IntPtr cppControl,
			int newValue);


		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetInvertAtClick", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetInvertAtClick(
			IntPtr cppControl,
			int newValue);


		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetInvertColors", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetInvertColors(
			IntPtr cppControl,
			int newValue);

		/// <summary>
		/// A node colour as a plain int.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetNodeColor(
			IntPtr cppControl,
			int color);

		/// <summary>
		/// Reached through the CppSetCursorOn wrapper, which sends 0 or 1.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetCursorOn", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  DllCppSetCursorOn(
			IntPtr cppControl, 
			int newValue);

		/// <summary>
		/// Visibility as an int with no bool wrapper.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetVisible(
			IntPtr cppControl,
			int visible);


		/// <summary>
		/// startIndex and count are both ints and sent as given.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppSetVisibleArea(
			IntPtr cppControl,
			int startIndex,
			int count);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppSetLinkColor(
			IntPtr cppControl,
			int color);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetHandle(
			IntPtr cppControl );

		/// <summary>
		/// index selects the entry, and expanded is an int flag with no bool wrapper.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetExpanded(
			IntPtr cppControl,
			int index,
			int expanded );

		/// <summary>
		/// Tick marks arrive as one string; tick height, tick width and both margins are ints.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetXAxis(
			IntPtr cppControl,
			String tickmarks,
			int tickHeight,
			int tickWidth,
			int marginLeft, 
			int marginRight);

		/// <summary>
		/// A single int position for the end mark.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetEndMarkPos(
			IntPtr cppControl,
			int endMarkPos);

		/// <summary>
		/// Range bounds are Int16, unlike CppFFTSetRange, which takes doubles.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetRange(
			IntPtr cppControl, 
			Int16 minValue, 
			Int16 maxValue );

		/// <summary>
		/// isFFTXAxisLogScale crosses as a 4-byte BOOL. logticksPixel is pinned and passed without
		/// a length.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppFFTSetLogScale", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppFFTSetLogScale(
			IntPtr cppControl,
			bool isFFTXAxisLogScale,
			short[] logticksPixel);

		/// <summary>
		/// The log text is sent as UTF-16; the wrapper first calls ToString on it.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppSetLogText", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppSetLogText(
			IntPtr cppControl, 
			String logText);

		/// <summary>
		/// Takes only the handle and undoes the log-scale setting through the wrapper of the same
		/// name.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppFFTResetLogScale", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppFFTResetLogScale(
			IntPtr cppControl);

		/// <summary>
		/// unitPrefix is a string and linearFlag an int, with no bool wrapper.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppFFTSetUnit(
			IntPtr cppControl, 
			String unitPrefix, 
			int linearFlag);

		/// <summary>
		/// noOfTicks sets how many entries are read from tickMarkValue and realTickMarkValue.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppFFTSetRange(
			IntPtr cppControl, 
			Int16 noOfTicks, 
			double minValue, 
			double maxValue, 
			double[] tickMarkValue,
			double[] realTickMarkValue );

		/// <summary>
		/// Two Int16 positions, noise first, then minimum.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppDisplayNoiseRect(
			IntPtr cppControl, 
			Int16 noisePosition,
			Int16 minPosition);

		/// <summary>
		/// Image ID, suffix and variant are three separate Unicode string setters.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetImageID(
			IntPtr cppControl, 
			string ImageID);

		/// <summary>
		/// smileyCat is a plain int, and the image ID is a Unicode string.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetSmileyImageID(
			IntPtr cppControl,
			int smileyCat,
			string ImageID );

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetImageSuffix(
			IntPtr cppControl,
			string suffix);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetImageVariant(
			IntPtr cppControl, 
			string variant);

		/// <summary>
		/// The Y axis margin comes back as an int.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetYAxisMargin(
			IntPtr cppControl, 
			out int margin);

		/// <summary>
		/// Y axis tick spacing comes back as short, whereas FFT axis tick spacing below comes back
		/// as float.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetYAxisTickSpacing(
			IntPtr cppControl,
			out short spacing);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppGetFFTAxisTickSpacing(
			IntPtr cppControl,
			out float spacing);

		/// <summary>
		/// This one also lacks CharSet.Unicode, unlike most string-taking imports.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetFFTAxisSeparator(
			IntPtr cppControl,
			String separator);

		/// <summary>
		/// No CharSet is given here, so the string is marshalled with the default rules and not as
		/// explicit Unicode, unlike most string-taking imports in this class.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppSetDecimalSeparator(
			IntPtr cppControl,
			String separator);
		
		/// <summary>
		/// Takes only the handle, like CppRefresh and CppRedraw.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppUpdate(
			IntPtr cppControl);
		
		/// <summary>
		/// Returns only the int status; no dialog result is passed back through a parameter.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppShowDialog(
			IntPtr cppControl);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppClose(
			IntPtr cppControl);

		/// <summary>
		/// Int16[] pinned with no length, so the native code decides how many values it reads.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppDraw(
			IntPtr cppControl,
			Int16[] data);

		/// <summary>
		/// int overload. The bool CppShowCursor wrapper near the end forwards here after converting
		/// its argument.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppShowCursor(
			IntPtr cppControl,
			int theValue);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int CppReset(
			IntPtr cppControl);

		/// <summary>
		/// wrap is a bool and crosses as a 4-byte BOOL; table type, column count and height are
		/// ints.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppDefineColumns(
			IntPtr cppControl,
			int tableType,
			int noOfColumns,
			int colHeight,
			bool wrap);

		/// <summary>
		/// Column text by int column number, sent as UTF-16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetColumnText(
			IntPtr cppControl,
			int colNumber,
			string colText);

		/// <summary>
		/// x1, y1, x2 and y are Int16, so coordinates above 32767 do not fit.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", EntryPoint = "CppDisplayStylusDragLine", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int DllCppDisplayStylusDragLine(
			IntPtr cppControl,
			Int16 x1,
			Int16 y1,
			Int16 x2,
			Int16 y,
			Int16 firstDraw);

		/// <summary>
		/// Takes the same four coordinates as the display call, without the firstDraw flag.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppClearStylusDragLine(
			IntPtr cppControl,
			Int16 x1,
			Int16 y1,
			Int16 x2,
			Int16 y);


		/// <summary>
		/// The display resolution is a float.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppCalculateWidth(
			IntPtr cppControl,
			float  displayResolution);


		/// <summary>
		/// CppCreateDIB and CppDeleteDIB below form a pair on the same handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppCreateDIB(
			IntPtr cppControl);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppDeleteDIB(
			IntPtr cppControl);

		/// <summary>
		/// The returned pointer belongs to the native control; it is never released here.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern IntPtr CppGetData(
			IntPtr cppControl);

		/// <summary>
		/// There is no int status here; the pointer itself is the result.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern IntPtr CppGetHData(
			IntPtr cppControl);

		/// <summary>
		/// The file name is sent as a UTF-16 string.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSaveFrame(
			IntPtr cppControl,
			String filename);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppSetHandleStill(
			IntPtr cppControl);

		/// <summary>
		/// bEnableDisplay crosses as a 4-byte BOOL.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppEnableDisplay(
			IntPtr cppControl,
			bool bEnableDisplay);

		/// <summary>
		/// Takes only the handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppDoPaint(
			IntPtr cppControl);

		/// <summary>
		/// The native control receives the bitmap handle only; this call does not hand over
		/// ownership.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppShowImage(
			IntPtr cppControl,
			IntPtr hbitmap,
			Int32 width,
			Int32 height);

		/// <summary>
		/// Takes only the handle, separate from CppInvalidate.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int CppInvalidateBitmap( 
			IntPtr cppControl);

		/// <summary>
		/// Height comes before width here, the reverse of CppSetSurfaceSize. Both are floats, so
		/// swapping them compiles.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetDimensions(
			IntPtr cppControl,
			int rows,
			int columns,
			float height,
			float width);	

		/// <summary>
		/// Turns x,y into a position that CppGetExcluded and CppGetCoordinates accept as their int
		/// position.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppClickToPosition(
			IntPtr cppControl,	
			int  x,
			int  y,
			out int position);


		/// <summary>
		/// Reached through GetExcluded, which turns the int flag into a bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetExcluded( 
			IntPtr cppControl,
			int  position,
			out int  exclude);

		/// <summary>
		/// Returns x and y for a position through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetCoordinates( 
			IntPtr cppControl,
			int  position,
			out int  x,
			out int  y );


		/// <summary>
		/// Surface width and height are floats, set and read separately here or together through
		/// CppSetSurfaceSize.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSurfaceWidth(
			IntPtr cppControl,
			float width);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSurfaceWidth(
			IntPtr cppControl,
			out float width);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSurfaceHeight(
			IntPtr cppControl,
			float height);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSurfaceHeight(
			IntPtr cppControl,
			out float height);

		/// <summary>
		/// Segment rows and columns are Int16, both as set and as read back.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentRows(
			IntPtr cppControl,
			Int16 rows);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSegmentRows(
			IntPtr cppControl,
			out Int16 rows);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentColumns(
			IntPtr cppControl,
			Int16 columns);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSegmentColumns(
			IntPtr cppControl,
			out Int16 columns);

		/// <summary>
		/// The segment count also comes back as Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSegmentCount(
			IntPtr cppControl,
			out Int16 segmentCount);	

		/// <summary>
		/// Segments are addressed by row, then column, both Int16, in every segment call in this
		/// class.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentValue( 
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			float value);

		/// <summary>
		/// valid is an Int16 flag with no bool wrapper.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentValid(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			Int16 valid);

		/// <summary>
		/// The segment text is sent as UTF-16, unlike the text in CppUpdateSegment.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int   CppSetSegmentText(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			string text);

		/// <summary>
		/// The float value returns through out.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int   CppGetSegmentValue(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			out float value );

		/// <summary>
		/// An out string makes the marshaller free the returned native buffer, so the native side
		/// must allocate it with the COM task allocator.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppGetSegmentText( 
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			out string text);

		/// <summary>
		/// Segment colours are ints, with matching getters below.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentBackColor(
			IntPtr cppControl, 
			Int16 row,
			Int16 column,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentForeColor( 
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSegmentBackColor(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			out int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSegmentForeColor(
			IntPtr cppControl,
			Int16 row, 
			Int16 column,
			out int rgb);

		/// <summary>
		/// The label count is Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLabelCount(
			IntPtr cppControl,
			Int16 labelCount);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetLabelCount(
			IntPtr cppControl,
			out Int16 labelCount);

		/// <summary>
		/// Labels are addressed by Int16 index, and the text goes as UTF-16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int  CppSetLabelText(
			IntPtr cppControl,
			Int16 index,
			string text);

		/// <summary>
		/// Same allocation rule as CppGetSegmentText.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppGetLabelText(
			IntPtr cppControl,
			Int16 index,
			out string text);

		/// <summary>
		/// Direction and style are Int16 codes, each with a getter.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLabelDirection(
			IntPtr cppControl,
			Int16 direction);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetLabelDirection(
			IntPtr cppControl,
			out Int16 direction);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLabelStyle(
			IntPtr cppControl,
			Int16 style);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetLabelStyle(
			IntPtr cppControl,
			out Int16 style);

		/// <summary>
		/// Pixel sizes come back as Int16, so they top out at 32767.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSurfaceWidthInPixels(
			IntPtr cppControl,
			out Int16 width);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSurfaceHeightInPixels(
			IntPtr cppControl,
			out Int16 height);

		/// <summary>
		/// Multi-label width and height in pixels are Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetMultiLabelWidthInPixels(
			IntPtr cppControl,
			Int16 width);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetMultiLabelHeightInPixels(
			IntPtr cppControl,
			Int16 height);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSurfaceBitmap(
			IntPtr cppControl,
			int bitmap);

		/// <summary>
		/// Returns an IntPtr directly, as CppGetData and CppGetHData do.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern IntPtr CppGetThumbnailHData(
			IntPtr cppControl);

		/// <summary>
		/// excluded is an Int16 flag, readable through CppGetSegmentExcluded.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentExcluded( 
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			Int16 excluded);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSegmentExcluded( 
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			out Int16 excluded);
        
		/// <summary>
		/// Activates a segment by row and column. CppGetActiveSegment reads both back.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentActive(
			IntPtr cppControl,
			Int16 row,
			Int16 column);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetActiveSegment(
			IntPtr cppControl,
			out Int16 row,
			out Int16 column);

		/// <summary>
		/// Activates a label by Int16 index.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLabelActive(
			IntPtr cppControl,
			Int16 index);

		/// <summary>
		/// The back image is an Int16 code, both read and written.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetBackImage(
			IntPtr cppControl,
			out Int16 image);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBackImage(
			IntPtr cppControl,
			Int16 image);


		/// <summary>
		/// The setter takes left, top, width, height and colour, but CppGetSelectionRectangle
		/// reports left, top, right and bottom. To feed read values back in, convert with width =
		/// right - left; for example, left 10 and right 110 give 100.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSelectionRectangle(
			IntPtr cppControl,
			Int32 left,
			Int32 top,
			Int32 width,
			Int32 height,
			Int32 color);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSelectionRectangle(
			IntPtr cppControl,
			out Int32 left,
			out Int32 top,
			out Int32 right,
			out Int32 bottom);


		/// <summary>
		/// Sets width and height together as floats, in that order.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSurfaceSize(
			IntPtr cppControl,
			float width,
			float height);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetSurfaceSize(
			IntPtr cppControl,
			out float width,
			out float height);

		/// <summary>
		/// Active back colour and active text colour are separate int setters.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetActiveBackColor(
			IntPtr cppControl,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetActiveTextColor(
			IntPtr cppControl,
			int rgb);
		
		/// <summary>
		/// smiley is an Int16 code, not an image ID string as in the measurement calls.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentSmiley(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			Int16 smiley);

		/// <summary>
		/// Active segment colour as an int.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetActiveSegmentColor(
			IntPtr cppControl,
			int rgb);
		
		/// <summary>
		/// appearence is an Int16 code per segment.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentAppearence(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			Int16 appearence);
		
		/// <summary>
		/// Cursor and grid colours are separate int setters.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorColor(
			IntPtr cppControl,
			int rgb);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetGridColor(
			IntPtr cppControl,
			int rgb);
		
		/// <summary>
		/// Sets frame colour, fill colour and appearance in one call; the setters below change each
		/// one alone.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorInfo(
			IntPtr cppControl,
			int rgbFrame,
			int rgbFill,
			Int16 appearence);
		
		/// <summary>
		/// active is an Int16 flag.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorActive(
			IntPtr cppControl,
			Int16 active);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorFrameWidth(
			IntPtr cppControl,
			Int16 width);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorFrameColor(
			IntPtr cppControl,
			int rgbFrame);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorFillColor(
			IntPtr cppControl,
			int rgbFill);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetCursorAppearence(
			IntPtr cppControl,
			Int16 appearence);
		
		/// <summary>
		/// The show switches take Int16 flags with no bool wrapper; only cursor and grid have
		/// getters.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowSegments(
			IntPtr cppControl,
			Int16 show);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowLabels(
			IntPtr cppControl,
			Int16 show);


		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowSmileys(
			IntPtr cppControl,
			Int16 show);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowCursor(
			IntPtr cppControl,
			Int16 show);
		
		/// <summary>
		/// Another Int16 show flag, set on its own.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowNothing(
			IntPtr cppControl,
			Int16 show);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetShowCursor(
			IntPtr cppControl,
			out Int16 show);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowGrid(
			IntPtr cppControl,
			Int16 show);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetShowGrid(
			IntPtr cppControl,
			out Int16 show);
		
		/// <summary>
		/// The blend mode is an Int16 code with a getter.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBlendMode(
			IntPtr cppControl,
			Int16 blendMode);
		
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetBlendMode(
			IntPtr cppControl,
			out Int16 blendMode);
		
		/// <summary>
		/// state is a plain int.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSurfaceState(
			IntPtr cppControl,
			int state);

		/// <summary>
		/// value is Int16, and direction is a bool sent as a 4-byte BOOL.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int   CppSetValueSI(
			IntPtr cppControl,
			Int16 value,
			bool  direction);

		/// <summary>
		/// active crosses as a 4-byte BOOL.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetActiveFrame(
			IntPtr cppControl,
			bool  active);

		/// <summary>
		/// The number of decimals is Int16, both set and read.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetNumberOfDecimals(
			IntPtr cppControl,
			Int16 numberOfDecimals);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetNumberOfDecimals(
			IntPtr cppControl,
			out Int16 numberOfDecimals);

		/// <summary>
		/// Day and night schemes are chosen by two calls that take no arguments beyond the handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetImageSchemeDay(
			IntPtr cppControl);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetImageSchemeNight(
			IntPtr cppControl);

		/// <summary>
		/// Drawing labels and enabling drawing are separate Int16 flags.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetDrawLabels(
			IntPtr cppControl,
			Int16 draw);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetDrawEnable(
			IntPtr cppControl,
			Int16 draw);

		/// <summary>
		/// The value is a float and the direction an Int16, unlike CppSetValueSI, whose direction
		/// is a bool.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetSegmentValueAndDirection(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			float value,
			Int16 fieldDirection);

		/// <summary>
		/// The field type is an Int16 code.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetFieldType(
			IntPtr cppControl,
			Int16 fieldType);

		/// <summary>
		/// Without a CharSet the strings are marshalled with the default rules.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLocalizedRowAndColumnLabels(
			IntPtr cppControl,
			string row, 
			string column);

		/// <summary>
		/// The render mode is an Int16 code with a getter.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetRenderMode(
			IntPtr cppControl,
			Int16 renderMode);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetRenderMode(
			IntPtr cppControl,
			out Int16 renderMode);

		/// <summary>
		/// A single float in. CppGetMaximumLevels returns two floats, maximumLevel and
		/// maximumLevelAdjusted.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetMaximumLevel(
			IntPtr cppControl,
			float maximumLevel);

		/// <summary>
		/// Node values and level curves are updated by two calls that take only the handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppUpdateNodeValues(
			IntPtr cppControl);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppUpdateLevelCurves(
			IntPtr cppControl);

		/// <summary>
		/// Dynamic range and level step are Int16, each with a getter.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetDynamicRange(
			IntPtr cppControl,
			Int16 dynamicRange);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetDynamicRange(
			IntPtr cppControl,
			out Int16 dynamicRange);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetLevelStep(
			IntPtr cppControl,
			Int16 levelStep);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetLevelStep(
			IntPtr cppControl,
			out Int16 levelStep);

		/// <summary>
		/// Sets a colour count. CppSetPositiveColor and CppSetNegativeColor then take an index and
		/// an rgb, and the index is not checked here.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetNumberOfColors(
			IntPtr cppControl,
			int count);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetPositiveColor(
			IntPtr cppControl,
			int index,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetNegativeColor(
			IntPtr cppControl,
			int index,
			int rgb);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetMaximumLevels(
			IntPtr cppControl,
			out float maximumLevel,
			out float maximumLevelAdjusted);

		/// <summary>
		/// Auto scale is an Int16 flag, both read and written.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetAutoScale(
			IntPtr cppControl,
			out Int16 autoScale);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetAutoScale(
			IntPtr cppControl,
			Int16 autoScale);

		/// <summary>
		/// Transparency is an Int16.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetContourTransparency(
			IntPtr cppControl,
			Int16 transparency);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetShowMaxima(
			IntPtr cppControl,
			Int16 draw);

		/// <summary>
		/// CharSet has no effect here because only floats are passed, in the order width, height,
		/// length.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppSetBoxDimensions(
			IntPtr cppControl,
			float width,
			float height,
			float length);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetTotalSurfaceMode(
			IntPtr cppControl,
			Int16 totalSurfaceMode);

		/// <summary>
		/// Box surfaces are ints here and in CppSetBoxSurfaceValue, but Int16 in the appearance,
		/// smiley, excluded, active and selected calls. A caller holding an int must narrow it for
		/// those.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int  CppSetBoxSurfaceText(
			IntPtr cppControl,
			int surface,
			string text);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceValue(
			IntPtr cppControl,
			int surface,
			float value);

		/// <summary>
		/// The float value and the Int16 direction go to one surface.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceValueAndDirection(
			IntPtr cppControl,
			int surface,
			float value,
			Int16 direction);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceAppearence(
			IntPtr cppControl,
			Int16 surface,
			Int16 appearence);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceSmiley(
			IntPtr cppControl,
			Int16 surface,
			Int16 smiley);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceExcluded(
			IntPtr cppControl,
			Int16 surface,
			Int16 excluded);

		/// <summary>
		/// Active and selected are set by separate calls. CppGetActiveBoxSurface reads the active
		/// one back.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceActive(
			IntPtr cppControl,
			Int16 surface);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetBoxSurfaceSelected(
			IntPtr cppControl,
			Int16 surface);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppGetActiveBoxSurface(
			IntPtr cppControl,
			out Int16 surface);

		/// <summary>
		/// Layout and colour-scale updates take only the handle.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppUpdateLayout(
			IntPtr cppControl);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppUpdateColorScaleScheme(
			IntPtr cppControl);

		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppSetElementActive(
			IntPtr cppControl,
			Int16 elementActive);

		/// <summary>
		/// No CharSet is given, so text is marshalled by the default rules rather than as the
		/// UTF-16 string CppSetSegmentText sends.
		/// </summary>
		[DllImport("BasicEnvCppControlsNative.dll", SetLastError=true)]
		public static extern int  CppUpdateSegment(
			IntPtr cppControl,
			Int16 row,
			Int16 column,
			float value,
			Int16 smiley,
			string text);

		/// <summary>
		/// Managed wrapper around the CppDrawToleranceWindow export. It passes every argument
		/// through unchanged, so start and end coordinates must already fit in Int16.
		/// </summary>
		public static int CppDrawToleranceWindow(
			IntPtr cppControl,
			Int16 windowIndex,
			bool windowOn,
			Int16 windowStartX,
			Int16 windowStartY,
			Int16 windowEndX,
			Int16 windowEndY,
			String windowCaption)
		{
			// The bool is marshalled with the default P/Invoke rules, not converted to 0/1 by hand
			// the way the cursor and tone wrappers do it.
			return DllCppDrawToleranceWindow(
				cppControl, 
				windowIndex,
				windowOn,
				windowStartX,
				windowStartY,
				windowEndX,
				windowEndY,
				windowCaption);
		}
		
		
		/// <summary>
		/// Pure pass-through to the import, so callers can use the unprefixed name.
		/// </summary>
		public static int CppResetToleranceWindows(
			IntPtr cppControl)
		{
			return CppExternal.DllCppResetToleranceWindows(cppControl);
		}

		/// <summary>
		/// Forwards the three Int16 values unchanged.
		/// </summary>
		public static int CppDrawCriticalBand(
			IntPtr cppControl,
			Int16 cbStart,
			Int16 cbEnd,
			Int16 cbLevel)
		{
			return CppExternal.DllCppDrawCriticalBand(cppControl,
				cbStart, cbEnd, cbLevel);
		}
		/// <summary>
		/// Pass-through with only the handle.
		/// </summary>
		public static int CppFFTResetLogScale(
			IntPtr cppControl)
		{
			return CppExternal.DllCppFFTResetLogScale(cppControl);
		}
		/// <summary>
		/// The bool and the array are passed on unchanged; the bool crosses as a 4-byte BOOL rather
		/// than as a 0/1 built here.
		/// </summary>
		public static int CppFFTSetLogScale(
			IntPtr cppControl, 
			bool isFFTXAxisLogScale, 
			short[] logticksPixel)
		{
			return CppExternal.DllCppFFTSetLogScale(cppControl,
				isFFTXAxisLogScale,
				logticksPixel);
		}
		public static int CppSetLogText(
			IntPtr cppControl, 
			String logText)
		{
			// ToString on a string returns the same string, so a null logText throws
			// NullReferenceException here instead of reaching the native side as a null pointer.
			return CppExternal.DllCppSetLogText(cppControl,
				logText.ToString());
		}

		/// <summary>
		/// Converts the bool to the 16-bit 0/1 flag the native CppDrawCursor expects.
		/// </summary>
		public static int CppDrawCursor(
			IntPtr  cppControl,
			Boolean  isMainCursorOn,
			Int16 position)
		{
			// true becomes 1 and false 0. The casts are needed because a conditional of two int
			// literals has type int, which does not convert implicitly to Int16.
			Int16 converted = isMainCursorOn ? (Int16)1 : (Int16)0;
			return CppExternal.DllCppDrawCursor(cppControl, 
				converted,
				position);
		}

		/// <summary>
		/// toneCount must not exceed tonePixelPosition.Length, since the native side reads that
		/// many entries.
		/// </summary>
		public static int CppDrawTones(
			IntPtr  cppControl,
			short[] tonePixelPosition,
			int toneCount,
			Boolean isToneOn)
		{
			// Only the flag is converted; for example, isToneOn false sends 0, while the array and
			// the count pass through untouched.
			Int16 converted = isToneOn ? (Int16)1 : (Int16)0;
			return CppExternal.DllCppDrawTones(cppControl, 
				tonePixelPosition,
				toneCount,
				converted);
		}

		/// <summary>
		/// Forwards the tone array without conversion.
		/// </summary>
		public static int CppSetNumberOfTones(
			IntPtr cppControl, 
			short[] toneResult)
		{
			return CppExternal.DllCppSetNumberOfTones(cppControl, toneResult);
		}

		/// <summary>
		/// Both bools become separate 16-bit 0/1 flags.
		/// </summary>
		public static int CppSetActiveFFTCursor(
			IntPtr cppControl, 
			bool isMainCursorOn,
			bool active)
		{
			// Each flag is converted separately, so main on and inactive sends 1 and 0.
			Int16 converted = isMainCursorOn ? (Int16)1 : (Int16)0;
			Int16 ac = active ? (Int16)1 : (Int16)0;
			return CppExternal.DllCppSetActiveFFTCursor(cppControl, converted, ac);
		}

		public static int CppResetFFTAuxCursor(
			IntPtr cppControl, 
			bool isAuxCursorOn)
		{
			// Same 16-bit conversion for the single aux flag.
			Int16 converted = isAuxCursorOn ? (Int16)1 : (Int16)0;
			return CppExternal.DllCppResetFFTAuxCursor(cppControl, converted);
		}

		public static int CppAddText(
			IntPtr cppControl,
			String text,
			bool isLink,
			bool bold)
		{
			// Two independent flags; for example, isLink true and bold false send 1 and 0.
			int converted = isLink ? 1 : 0;
			int convertedBold = bold ? 1 : 0;
			return CppExternal.DllCppAddText(cppControl, text, converted, convertedBold);
		}

		public static int CppAddFile(
			IntPtr cppControl,
			String name,
			String image,
			String info,
			bool  hasAnnotations )
		{
			// Only hasAnnotations is converted; the three strings pass through.
			int converted = hasAnnotations ? 1 : 0;
			return CppExternal.DllCppAddFile(cppControl, name, image, info, converted );
		}


		/// <summary>
		/// Each bool becomes an int 0/1. The strings are passed unchanged, and a null string
		/// reaches the native side as a null pointer.
		/// </summary>
		public static int CppAddMeasurement(
			IntPtr cppControl,
			String name,
			String localName,
			String value,
			String smiley,
			bool hasAnnotations,
			bool isDefined,
			bool excluded )
		{
			// converted1 to converted3 must stay in the import's order (hasAnnotations, isDefined,
			// excluded), because all three are ints.
			int converted1 = hasAnnotations ? 1 : 0;
			int converted2 = isDefined ? 1 : 0;
			int converted3 = excluded ? 1 : 0;
			return CppExternal.DllCppAddMeasurement(cppControl, name, localName, value, smiley,
				converted1, converted2, converted3 );
		}

		public static int CppAddCheckBox(
			IntPtr cppControl,
			String name,
			String localName,
			String value,
			String smiley,
			bool hasAnnotations,
			bool isDefined,
			bool excluded )
		{
			// The conversion is identical to CppAddMeasurement; only the target export differs.
			int converted1 = hasAnnotations ? 1 : 0;
			int converted2 = isDefined ? 1 : 0;
			int converted3 = excluded ? 1 : 0;
			return DllCppAddCheckBox(cppControl, name, localName, value, smiley,
				converted1, converted2, converted3 );
		}

		public static int CppSetMeasurementExcluded(
			IntPtr cppControl,
			Int32 index,
			bool  excluded )
		{
			// Same bool-to-int step as the other measurement setters.
			int  converted = excluded ? 1 : 0;
			return DllCppSetMeasurementExcluded(cppControl, index, converted );
		}

		public static int CppSetMeasurementAnnotations(
			IntPtr cppControl,
			Int32 index,
			bool  annotations )
		{
			int  converted = annotations ? 1 : 0;
			return DllCppSetMeasurementAnnotations(cppControl, index, converted );
		}

		public static int CppSetHasTotal(
			IntPtr cppControl,
			bool  hasTotalIn )
		{
			// Same bool-to-int step for the total flag.
			int  converted = hasTotalIn ? 1 : 0;
			return DllCppSetHasTotal(cppControl, converted );
		}

		/// <summary>
		/// value is passed as a number here, unlike CppAddMeasurement, which takes it as text.
		/// </summary>
		public static int CppAddMeasurementMultiColumn(
			IntPtr cppControl, 
			String name, 
			String localName, 
			Int32 value, 
			String smiley,
			bool hasAnnotations,
			bool isDefined,
			bool excluded,
			bool passive )
		{
			// Four flags become four ints in declaration order, while value stays Int32 and passes
			// unchanged.
			int converted1 = hasAnnotations ? 1 : 0;
			int converted2 = isDefined ? 1 : 0;
			int converted3 = excluded ? 1 : 0;
			int converted4 = passive ? 1 : 0;
			return DllCppAddMeasurementMultiColumn( cppControl, name, localName, value, smiley,
				converted1, converted2, converted3, converted4 );
		}

		public static int CppSetMeasurementExcludedMultiColumn(
			IntPtr cppControl, 
			Int32 yIndex,
			Int32 xIndex,
			bool  excluded )
		{
			// Row and column indexes pass through; only excluded is converted.
			int  converted = excluded ? 1 : 0;
			return DllCppSetMeasurementExcludedMultiColumn(cppControl, yIndex, 
				xIndex, converted );
		}

		public static int CppSetMeasurementAnnotationsMultiColumn(
			IntPtr cppControl,
			Int32 yIndex,
			Int32 xIndex,
			bool  annotations )
		{
			// Same as the excluded setter, for annotations.
			int  converted = annotations ? 1 : 0;
			return DllCppSetMeasurementAnnotationsMultiColumn(cppControl, yIndex, xIndex, converted );
		}

		/// <summary>
		/// This is a bool overload of the native int parameter, so only 0 or 1 ever reaches the
		/// native side.
		/// </summary>
		public static int CppSetActiveCursor(
			IntPtr cppControl, 
			bool theValue)
		{
			// Only 0 or 1 reaches the int parameter of the import.
			int  converted = theValue? 1 : 0;
			return DllCppSetActiveCursor( cppControl, converted);
		}
		
		public static int CppSetDrawCurve(
			IntPtr cppControl,
			bool  enableCurve, 
			int[] graph,
			int[] visibleValue,
			int graphNumber)
		{
			// Only enableCurve is converted; the arrays pass through as they are, pinned for the
			// call.
			int converted = enableCurve ? 1 : 0;
			return DllCppSetDrawCurve( cppControl, converted, graph, visibleValue, graphNumber );
		}

		public static int CppSetDrawCurveNoise(
			IntPtr cppControl,
			bool  enableCurve, 
			int[] graph,
			int[] upperLimitCurve,
			int[] lowerLimitCurve,
			int[] visibleValue,
			int graphNumber)
		{
			// Same single conversion, with four arrays passed on.
			int converted = enableCurve ? 1 : 0;
			return DllCppSetDrawCurveNoise( cppControl, converted, graph, upperLimitCurve,
				lowerLimitCurve, visibleValue, graphNumber );
		}

		public static int CppResetNoiseCurve(
			IntPtr cppControl)
		{
			// The native export is spelled CppResetNoiseCuve; the EntryPoint on
			// DllCppResetNoiseCuve has to keep that exact spelling, even though this managed
			// wrapper is named CppResetNoiseCurve.
			return CppExternal.DllCppResetNoiseCuve(cppControl);
		}

		public static int CppSetMultiLine(
			IntPtr cppControl,
			Boolean newValue)
		{
			// The multi-line, edit mode, invert and cursor-on wrappers all turn a Boolean into an
			// int 0 or 1.
			int  converted = newValue? 1 : 0;
			return DllCppSetMultiLine(cppControl, converted);
		}

		public static int CppSetEditMode(
			IntPtr cppControl,
			Boolean newValue)
		{
			int  converted = newValue? 1 : 0;
			return DllCppSetEditMode(cppControl, converted);
		}

		
		public static int CppSetInvertAtClick(
			IntPtr cppControl,
			Boolean newValue)
		{
			int  converted = newValue? 1 : 0;
			return DllCppSetInvertAtClick(cppControl, converted);
		}

		public static int CppSetInvertColors(
			IntPtr cppControl,
			Boolean newValue)
		{
			int converted = newValue? 1 : 0;
			return DllCppSetInvertColors(cppControl, converted);
		}

		public static int CppSetCursorOn(
			IntPtr cppControl, 
			Boolean newValue)
		{
			int converted = newValue? 1 : 0;
			return DllCppSetCursorOn(cppControl, converted);
		}

		/// <summary>
		/// Overload of the extern CppShowCursor with a bool parameter; C# picks this one when the
		/// argument is a bool.
		/// </summary>
		public static int CppShowCursor(
			IntPtr cppControl,
			bool theValue)
		{
			int converted = theValue ? 1 : 0;
			// This overload takes a bool and passes an int, so the call binds to the extern
			// CppShowCursor(IntPtr, int) and not back to itself. If the extern parameter type
			// changed to bool, or the local became a bool, the call would recurse until the stack
			// overflowed.
			return CppShowCursor(cppControl, converted);
		}
		/// <summary>
		/// firstDraw becomes a 16-bit 0/1 flag.
		/// </summary>
		public static int CppDisplayStylusDragLine(
			IntPtr cppControl,
			Int16 x1,
			Int16 y1,
			Int16 x2,
			Int16 y,
			Boolean firstDraw)
		{
			// Converts firstDraw with the same Int16 casts as CppDrawCursor.
			Int16 converted = firstDraw ? (Int16)1 : (Int16)0;
			return CppExternal.DllCppDisplayStylusDragLine(cppControl,
				x1,
				y1,
				x2,
				y,
				converted);
		}

		/// <summary>
		/// Wraps CppGetExcluded to give a bool in place of the native int.
		/// </summary>
		public static int GetExcluded( 
			IntPtr cppControl,
			int  position,
			out bool  excluded )
		{
			// No initial value is needed, because out requires CppGetExcluded to assign it before
			// it is read.
			int converted;
			// The native flag comes back as an int; any nonzero value counts as excluded. The
			// native return code is passed through unchanged, and excluded is still assigned when
			// that code reports failure.
			int validity = CppExternal.CppGetExcluded(cppControl, position, out converted );
			// For example, a native flag of 2 or -1 gives true, and only 0 gives false.
			excluded = converted == 0 ? false : true;
			// The native status, not the flag, is what this method returns.
			return validity;
		}
	}
}
