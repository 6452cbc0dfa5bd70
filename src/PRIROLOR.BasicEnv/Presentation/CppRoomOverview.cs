/*
 * Shows sources and receivers as small panels on a row/column grid, each with an icon, a name
 * label and an annotations marker, and stacks one relation panel per related source under each
 * receiver to show a value and a status smiley. The Add, Remove and Move methods keep the sources
 * and receivers lists in step with the child controls, and SetValue and ResetValues fill the
 * relation panels. Arrow-key navigation goes through SetNearestActive, which picks the closest
 * node or relation panel and hands it to SetActive, BrowseReceiver and SetElementActive. Mouse
 * clicks on child controls are routed to source_Click, receiver_Click and
 * browseReceiverPanel_Click, which move focus and raise the public events. The state shared by
 * these methods is the focused node (activeNode), the browsed receiver and its focused relation
 * (browseReceiver, activeSourcePanel), and the highlighted pair (activatedSource,
 * activatedReceiver).
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Node panels are added to this control's CppControls, and relation panels are added to their
	/// receiver's panel, so removing a receiver's panel takes its relation stack with it out of
	/// this control's list.
	/// </summary>
	public class CppRoomOverview : CppCompositeControl, IMultiline, IMulticolumn
	{
		/// <summary>
		/// SetLocation positions panels from their row and column only in Map mode; in Table mode
		/// it leaves locations as they are.
		/// </summary>
		public enum ViewModeEnum
		{
			Map,
			Table
		}

		/// <summary>
		/// These prefixes are static, so SetPrefixes on one instance changes the prefix that every
		/// instance uses the next time a node's Name is set.
		/// </summary>
		internal static string sourceName = "S";
		internal static string receiverName = "R";

		/// <summary>
		/// Groups a node's panel and child controls with the caller's object; name holds the raw
		/// name used by every lookup, and Row and Column hold the grid position that SetLocation
		/// and the Move methods copy onto thePanel.
		/// </summary>
		private class SourceReceiverNode
		{
			public CppPanel thePanel;
			public CppButton theIcon;
			public CppLabel theLabel;
			public CppButton theAnnotationsImage;
			public object theObject;
			public string name;
			public int Row;
			public int Column;

			/// <summary>
			/// Write-only; the subclasses' setters also write theLabel, so theLabel must be
			/// assigned before Name is set, as AddSource and AddReceiver do.
			/// </summary>
			public virtual string Name
			{
				set
				{
					name = value;
				}
			}
		}

		/// <summary>
		/// A 44 by 20 panel placed in the next free slot under its receiver. It reads
		/// receiverNode.sources.Count to find that slot, so it must be built before it is appended
		/// to that list (AddRelation keeps this order).
		/// </summary>
		private class RelationNode : CppPanel
		{
			public CppLabel relationLabel;
			public CppButton relationSmiley;

			public RelationNode(CppControl parent, ReceiverNode receiverNode, string sourceName) : base(parent)
			{
				CppPanel thePanel = receiverNode.thePanel;

				// Example: a receiver panel at Y = 40 that already has two relations puts the new
				// one at Y = LineHeight * 3 + 40, one line below the current last relation.
				Bounds = new Rectangle(thePanel.Location.X, CppControlStyle.LineHeight * (receiverNode.sources.Count + 1) + thePanel.Location.Y, 44, 20);

				// Only the first relation under a receiver uses PresentationConstants.CppBorder
				// and later ones use BorderAll; RemoveSourceFromReceiver gives CppBorder back to
				// whichever relation becomes first.
				if (receiverNode.sources.Count == 0)
					Border = PresentationConstants.CppBorder;
				else
					Border = BorderStyle.BorderAll;

				ActiveElementColor = parent.ActiveElementColor;
				ActiveElementWidth = 2;
				BackColor = parent.BackColor;
				ForeColor = parent.ForeColor;
				ImageScheme = parent.ImageScheme;
				// Grid row is the receiver's row plus the slot number, e.g. receiver row 4 with
				// one relation already gives row 6. SetNearestActive navigates by this row and
				// column.
				Row = thePanel.Row + receiverNode.sources.Count + 1;
				Column = thePanel.Column;

				// The relation key is the source name followed by the receiver's raw name, e.g.
				// "S1" and "R2" give "S1R2"; SetValue matches relations by this exact text.
				Text = sourceName + receiverNode.name;

				BringToFront();

				relationLabel = new CppLabel(this);
				CppControls.Add(relationLabel);
				// The label is Width - 4 - 7 = 33 pixels wide starting at x = 2, which leaves the
				// 7-pixel smiley column at x = 35.
				relationLabel.Bounds = new Rectangle(2, 2, Width - 4 - 7, Height - 4);
				relationLabel.ForeColor = parent.ForeColor;
				relationLabel.BackColor = parent.BackColor;
				relationLabel.Font = parent.Font;
				relationLabel.ImageScheme = parent.ImageScheme;
				// The cast requires the parent to be a CppRoomOverview, which holds for
				// AddRelation because it passes this.
				relationLabel.Text = ((CppRoomOverview)parent).UndefinedText;

				relationSmiley = new CppButton(this);
				CppControls.Add(relationSmiley);
				relationSmiley.Bounds = new Rectangle(relationLabel.Location.X + relationLabel.Width, relationLabel.Location.Y + 5, 7, 7);
				relationSmiley.ActiveElementColor = parent.ActiveElementColor;
				relationSmiley.ActiveElementWidth = 1;
				relationSmiley.ForeColor = parent.ForeColor;
				relationSmiley.BackColor = parent.BackColor;
				relationSmiley.ImageAlign = CppTextAlign.MiddleCenter;
				relationSmiley.ImageScheme = parent.ImageScheme;
				// Starts in the same neutral state that ResetValues returns every relation to.
				relationSmiley.SetSmiley(CppExternal.StatusCategory.none, true);
			}
		}

		private class SourceNode : SourceReceiverNode
		{
			/// <summary>
			/// Replaces every "S" in the stored name with the current static sourceName, e.g. name
			/// "S3" with prefix "Src" shows "Src3"; name itself stays unchanged for lookups.
			/// </summary>
			public override string Name
			{
				set
				{
					base.Name = value;

					theLabel.Text = name.Replace("S", CppRoomOverview.sourceName);
				}
			}
		}

		/// <summary>
		/// Holds the receiver's relation panels in sources and the matching source name for each in
		/// sourceNames at the same index; AddRelation and RemoveSourceFromReceiver change both
		/// lists together.
		/// </summary>
		private class ReceiverNode : SourceReceiverNode
		{
			public ArrayList sources;
			public ArrayList sourceNames;

			/// <summary>
			/// Replaces every "R" in the stored name with the current static receiverName, leaving
			/// name itself unchanged.
			/// </summary>
			public override string Name
			{
				set
				{
					base.Name = value;

					theLabel.Text = name.Replace("R", CppRoomOverview.receiverName);
				}
			}
		}

		/// <summary>
		/// Tells SourceClick and ReceiverClick handlers which part of the node was clicked; a click
		/// on the panel itself reports Name.
		/// </summary>
		public class ClickEventArgs : EventArgs
		{
			public ClickParts Part = ClickParts.Name;
		}

		public enum ClickParts
		{
			Image,
			Name,
			Annotation
		}

		/// <summary>
		/// Backing delegates for the custom events below. SourceClick and ReceiverClick are raised
		/// with the node's theObject as sender, and RelationClick with the relation key string as
		/// sender.
		/// </summary>
		private EventHandler sourceClick;
		private EventHandler receiverClick;
		private EventHandler relationClick;
		private EventHandler relationSmileyClick;

		public event EventHandler SourceClick
		{
			add
			{
				sourceClick += value;
			}
			remove
			{
				sourceClick -= value;
			}
		}

		public event EventHandler ReceiverClick
		{
			add
			{
				receiverClick += value;
			}
			remove
			{
				receiverClick -= value;
			}
		}

		public event EventHandler RelationClick
		{
			add
			{
				relationClick += value;
			}
			remove
			{
				relationClick -= value;
			}
		}

		public event EventHandler RelationSmileyClick
		{
			add
			{
				relationSmileyClick += value;
			}
			remove
			{
				relationSmileyClick -= value;
			}
		}

		/// <summary>
		/// The getter of ImageScheme returns this field rather than the base value, and new icons
		/// read it when they are created.
		/// </summary>
		private string imageScheme = "";
		/// <summary>
		/// Shown in every relation label when it is created and after ResetValues, until SetValue
		/// writes a value.
		/// </summary>
		private string undefText = "- - -";
		private ArrayList sources;
		private ArrayList receivers;
		/// <summary>
		/// Shared click arguments: the child-control handlers replace it with a new instance
		/// carrying their part, the panel click handlers pass it on and then reset Part to Name, so
		/// a click straight on a panel reports Name.
		/// </summary>
		private ClickEventArgs ea = new ClickEventArgs();
		/// <summary>
		/// When true, every receiver gets one relation per source, in the order of the sources
		/// list, and AddSource and RemoveSource update all receivers; when false, a receiver gets
		/// only the relation for its owning source. Existing relations are not rebuilt when this
		/// changes.
		/// </summary>
		private bool measureAllPositions = true;
		private int noPositionsPerSource = 1;

		/// <summary>
		/// While movePanel is Active, the arrow keys move activeFrame instead of the focus, Return
		/// hands the frame position to movePanel.Return, and any node or relation click cancels the
		/// move.
		/// </summary>
		private CppMovePanel movePanel;

		/// <summary>
		/// The highlighted source and receiver, coloured by SetActivatedColors; this is separate
		/// from the keyboard or mouse focus kept in activeNode.
		/// </summary>
		private SourceNode activatedSource = null;		
		private ReceiverNode activatedReceiver = null;
		
		/// <summary>
		/// Positions of the highlighted nodes in their lists; -1 after removal or Clear.
		/// activatedSourceIndex also selects which relation of the highlighted receiver is
		/// highlighted.
		/// </summary>
		private int activatedSourceIndex = 0;
		private int activatedReceiverIndex = 0;
		private Color activatedForeColor;
		private Color activatedBackColor;
		private Color activatedActiveElementBorderColor;
		
		/// <summary>
		/// The node that currently shows focus; null when nothing has been focused or after Clear.
		/// </summary>
		private SourceReceiverNode activeNode = null;
		
		/// <summary>
		/// Frame that InitializeMovePanel lays over the focused node and that the arrow keys shift
		/// while a move is in progress.
		/// </summary>
		private CppPanel activeFrame;

		/// <summary>
		/// The receiver whose relation panels are being browsed. While it is set, focus display
		/// belongs to activeSourcePanel instead of activeNode's panel, as gotActive and lostActive
		/// show.
		/// </summary>
		private ReceiverNode browseReceiver = null;

		/// <summary>
		/// The focused relation panel inside browseReceiver, or null.
		/// </summary>
		private CppPanel activeSourcePanel = null;

		private ViewModeEnum viewMode = ViewModeEnum.Map;

		/// <summary>
		/// Starts at 240 by 180 pixels with empty lists and two hidden helpers: movePanel covering
		/// the whole control, and activeFrame at 1 by 1 until InitializeMovePanel sizes it.
		/// </summary>
		public CppRoomOverview(CppControl parent) : base(parent)
		{
			Width = 240;
			Height = 180;

			ActivePossible = true;

			// Focus changes of the whole control are passed on to the focused node or relation
			// through these handlers; Dispose detaches them.
			GotActive += new EventHandler(gotActive);
			LostActive += new EventHandler(lostActive);

			sources = new ArrayList();
			receivers = new ArrayList();

			movePanel = new CppMovePanel(this);
			movePanel.Bounds = new Rectangle(0, 0, Width, Height);
			movePanel.ForeColor = ForeColor;
			movePanel.BackColor = BackColor;
			movePanel.Visible = false;
			CppControls.Add(movePanel);

			activeFrame = new CppPanel(this);
			activeFrame.Bounds = new Rectangle(0, 0, 1, 1);
			activeFrame.Border = PresentationConstants.CppBorder;
			activeFrame.BorderWidth = 1;
			activeFrame.BringToFront();
			activeFrame.Visible = false;
			CppControls.Add(activeFrame);
		}

		/// <summary>
		/// One "column,row" string per receiver in list order, e.g. column 3 and row 5 give "3,5";
		/// an empty list gives an empty array.
		/// </summary>
		public string[] ReceiverLocations
		{
			get
			{
				string[] result = new string[receivers.Count];
				for (int i = 0; i < receivers.Count; i ++)
					result[i] = ((SourceReceiverNode)receivers[i]).Column + "," + ((SourceReceiverNode)receivers[i]).Row;
				return result;
			}
		}

		/// <summary>
		/// Same format as ReceiverLocations, one entry per source in list order.
		/// </summary>
		public string[] SourceLocations
		{
			get
			{
				string[] result = new string[sources.Count];
				for (int i = 0; i < sources.Count; i ++)
					result[i] = ((SourceReceiverNode)sources[i]).Column + "," + ((SourceReceiverNode)sources[i]).Row;
				return result;
			}
		}

		/// <summary>
		/// Affects only sources and receivers added or removed after it is set.
		/// </summary>
		public bool MeasureAllPositions
		{
			set
			{
				measureAllPositions = value;
			}
		}

		public int NoPositionsPerSource
		{
			set
			{
				noPositionsPerSource = value;
			}
		}

		/// <summary>
		/// While browsing, the focused relation panel loses its focus display; otherwise the
		/// focused node's panel does. gotActive below does the reverse.
		/// </summary>
		private void lostActive(object sender, EventArgs e)
		{
			if (browseReceiver != null)
			{
				if (activeSourcePanel != null)
					activeSourcePanel.CppPanel_LostActive(null, null);
			}
			else
				if (activeNode != null)
					activeNode.thePanel.CppPanel_LostActive(null, null);
		}
		
		private void gotActive(object sender, EventArgs e)
		{
			if (browseReceiver != null)
			{
				if (activeSourcePanel != null)
					activeSourcePanel.CppPanel_GotActive(null, null);
			}
			else
				if (activeNode != null)
					activeNode.thePanel.CppPanel_GotActive(null, null);
		}

		public CppMovePanel MovePanel
		{
			get
			{
				return movePanel;
			}
		}

		/// <summary>
		/// Requires a focused node. For a receiver the frame is stretched over its relation stack,
		/// e.g. two relations give (2 + 1) * 20 = 60 pixels of height.
		/// </summary>
		public void InitializeMovePanel()
		{
			activeFrame.Bounds = activeNode.thePanel.Bounds;

			if (activeNode is ReceiverNode)
				activeFrame.Height = (((ReceiverNode)activeNode).sources.Count + 1) * 20;

			activeFrame.Visible = true;
			activeFrame.BringToFront();
		}

		/// <summary>
		/// Only hides the frame; movePanel's own state is left to the caller.
		/// </summary>
		public void CloseMovePanel()
		{
			activeFrame.Visible = false;
		}

		private int Max(int x1, int x2)
		{
			if (x1 > x2)
				return x1;
			else
				return x2;
		}

		private int Min(int x1, int x2)
		{
			if (x1 < x2)
				return x1;
			else
				return x2;
		}

		/// <summary>
		/// Read when relations are created and by ResetValues, so a new value reaches existing
		/// labels only after ResetValues.
		/// </summary>
		public string UndefinedText
		{
			get
			{
				return undefText;
			}
			set
			{
				undefText = value;
			}
		}

		/// <summary>
		/// The control's own grid origin; SetLocation and the Move methods subtract it from a
		/// node's row and column to get pixel positions, and nodes are repositioned only by
		/// SetLocationsAndHeights or a Move call.
		/// </summary>
		public override int Row
		{
			get
			{
				return base.Row;
			}
			set
			{
				base.Row = value;
			}
		}

		public override int Column
		{
			get
			{
				return base.Column;
			}
			set
			{
				base.Column = value;
			}
		}

		/// <summary>
		/// Keeps its own copy for the getter and for later AddSource and AddReceiver calls, then
		/// pushes the scheme to every node's panel, icon, label and annotations marker, and to
		/// every relation panel and each of its child controls.
		/// </summary>
		public override string ImageScheme
		{
			get
			{
				return imageScheme;
			}
			set
			{
				base.ImageScheme = value;
				imageScheme = value;

				for (int cp = 0; cp < sources.Count; cp ++)
				{
					SourceNode sourceNode = (SourceNode)sources[cp];

					((CppControl)sourceNode.thePanel).ImageScheme = value;
					((CppControl)sourceNode.theIcon).ImageScheme = value;
					((CppControl)sourceNode.theLabel).ImageScheme = value;
					((CppControl)sourceNode.theAnnotationsImage).ImageScheme = value;
				}

				for (int rp = 0; rp < receivers.Count; rp ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[rp];

					((CppControl)receiverNode.thePanel).ImageScheme = value;
					((CppControl)receiverNode.theIcon).ImageScheme = value;
					((CppControl)receiverNode.theLabel).ImageScheme = value;
					((CppControl)receiverNode.theAnnotationsImage).ImageScheme = value;

					foreach (CppControl relationNode in receiverNode.sources)
					{
						relationNode.ImageScheme = value;
									
						foreach (CppControl relationlabel in relationNode.CppControls)
							relationlabel.ImageScheme = value;
					}
				}
			}
		}

		public override string ImageVariant
		{
			get
			{
				return base.ImageVariant;
			}
			set
			{
				base.ImageVariant = value;
			}
		}

		/// <summary>
		/// Pushes the colour to movePanel, every node child and every relation with its children;
		/// node panel borders get the same colour, as AddSource and AddReceiver set it.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				movePanel.BackColor = value;

				for (int cp = 0; cp < sources.Count; cp ++)
				{
					SourceNode sourceNode = (SourceNode)sources[cp];
					
					((CppControl)sourceNode.thePanel).BackColor = value;
					((CppControl)sourceNode.theIcon).BackColor = value;
					((CppControl)sourceNode.theLabel).BackColor = value;
					((CppControl)sourceNode.theAnnotationsImage).BackColor = value;
					sourceNode.thePanel.BorderColor = value;
				}

				for (int rp = 0; rp < receivers.Count; rp ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[rp];

					((CppControl)receiverNode.thePanel).BackColor = value;
					((CppControl)receiverNode.theIcon).BackColor = value;
					((CppControl)receiverNode.theLabel).BackColor = value;
					((CppControl)receiverNode.theAnnotationsImage).BackColor = value;
					receiverNode.thePanel.BorderColor = value;

					foreach (CppControl relationNode in receiverNode.sources)
					{
						relationNode.BackColor = value;

						foreach (CppControl relationlabel in relationNode.CppControls)
							relationlabel.BackColor = value;
					}
				}
			}
		}

		/// <summary>
		/// Pushes the colour to every node child and every relation panel with its label and
		/// smiley.
		/// </summary>
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;

				for (int cp = 0; cp < sources.Count; cp ++)
				{
					SourceNode sourceNode = (SourceNode)sources[cp];

					((CppControl)sourceNode.thePanel).ForeColor = value;
					((CppControl)sourceNode.theIcon).ForeColor = value;
					((CppControl)sourceNode.theLabel).ForeColor = value;
					((CppControl)sourceNode.theAnnotationsImage).ForeColor = value;
				}

				for (int rp = 0; rp < receivers.Count; rp ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[rp];

					((CppControl)receiverNode.thePanel).ForeColor = value;
					((CppControl)receiverNode.theIcon).ForeColor = value;
					((CppControl)receiverNode.theLabel).ForeColor = value;
					((CppControl)receiverNode.theAnnotationsImage).ForeColor = value;

					foreach (CppControl relationNode in receiverNode.sources)
					{
						relationNode.ForeColor = value;

						foreach (CppControl relationlabel in relationNode.CppControls)
							relationlabel.ForeColor = value;
					}
				}
			}
		}

		/// <summary>
		/// Pushes the colour to every node child and every relation panel with its children.
		/// </summary>
		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				base.ActiveElementColor = value;
				
				for (int cp = 0; cp < sources.Count; cp ++)
				{
					SourceNode sourceNode = (SourceNode)sources[cp];
					
					((CppControl)sourceNode.thePanel).ActiveElementColor = value;
					((CppControl)sourceNode.theIcon).ActiveElementColor = value;
					((CppControl)sourceNode.theLabel).ActiveElementColor = value;
					((CppControl)sourceNode.theAnnotationsImage).ActiveElementColor = value;
				}

				for (int rp = 0; rp < receivers.Count; rp ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[rp];

					((CppControl)receiverNode.thePanel).ActiveElementColor = value;
					((CppControl)receiverNode.theIcon).ActiveElementColor = value;
					((CppControl)receiverNode.theLabel).ActiveElementColor = value;
					((CppControl)receiverNode.theAnnotationsImage).ActiveElementColor = value;

					foreach (CppControl relationNode in receiverNode.sources)
					{
						relationNode.ActiveElementColor = value;

						foreach (CppControl relationlabel in relationNode.CppControls)
							relationlabel.ActiveElementColor = value;
					}
				}
			}
		}

		/// <summary>
		/// The control's own width is forced to 0 and node panels are fixed at 2, so value reaches
		/// only icons, labels and annotations markers; relation panels keep the widths set in their
		/// constructor.
		/// </summary>
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			set
			{
				base.ActiveElementWidth = 0; // set in sources and receivers

				for (int cp = 0; cp < sources.Count; cp ++)
				{
					SourceNode sourceNode = (SourceNode)sources[cp];
					
					((CppControl)sourceNode.thePanel).ActiveElementWidth = 2;
					((CppControl)sourceNode.theIcon).ActiveElementWidth = value;
					((CppControl)sourceNode.theLabel).ActiveElementWidth = value;
					((CppControl)sourceNode.theAnnotationsImage).ActiveElementWidth = value;
				}

				for (int rp = 0; rp < receivers.Count; rp ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[rp];

					((CppControl)receiverNode.thePanel).ActiveElementWidth = 2;
					((CppControl)receiverNode.theIcon).ActiveElementWidth = value;
					((CppControl)receiverNode.theLabel).ActiveElementWidth = value;
					((CppControl)receiverNode.theAnnotationsImage).ActiveElementWidth = value;
				}
			}
		}

		/// <summary>
		/// Only the control's own font changes; labels created later read it, existing labels keep
		/// theirs.
		/// </summary>
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
			}
		}

		/// <summary>
		/// Stores the new static prefixes, then reassigns each node's stored name to its Name so
		/// the overridden setters rebuild the label text with the new prefix.
		/// </summary>
		public void SetPrefixes(string sourceName, string receiverName, string measurementName)
		{
			CppRoomOverview.sourceName = sourceName;
			CppRoomOverview.receiverName = receiverName;

			foreach (SourceNode sourceNode in sources)
			{
				sourceNode.Name = sourceNode.name;
			}

			foreach (ReceiverNode receiverNode in receivers)
			{
				receiverNode.Name = receiverNode.name;
			}
		}

		/// <summary>
		/// Sets the label of the first source with that stored name to the raw name, with "*"
		/// appended when temporary; an unknown name changes nothing.
		/// </summary>
		public void SetTemporarySource(string name, bool temporary)
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];

				if (sourceNode.name == name)
				{
					sourceNode.theLabel.Text = sourceNode.name + (temporary ? "*" : "");
					return;
				}
			}
		}

		/// <summary>
		/// Same as SetTemporarySource, for receivers.
		/// </summary>
		public void SetTemporaryReceiver(string name, bool temporary)
		{
			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];

				if (receiverNode.name == name)
				{
					receiverNode.theLabel.Text = receiverNode.name + (temporary ? "*" : "");
					return;
				}
			}
		}

		/// <summary>
		/// Restores normal colours on the previously highlighted source, then looks up the new one.
		/// If no source matches, activatedSource still refers to the previous node, which is then
		/// highlighted again; with no previous node the method returns.
		/// </summary>
		public void ActivateSource(string name)
		{
			SetActivatedColors(activatedSource, ForeColor, BackColor, ActiveElementColor, false);

			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];

				if (sourceNode.name == name)
				{
					activatedSource = sourceNode;
					activatedSourceIndex = i;
					break;
				}
			}

			if (activatedSource == null)
				return;

			((CppControl)activatedSource.thePanel).BringToFront();

			// Highlight uses the activated colours and switches the annotations marker to the
			// white image.
			SetActivatedColors(activatedSource, activatedForeColor, activatedBackColor, activatedActiveElementBorderColor, true);
		}

		/// <summary>
		/// Same flow as ActivateSource; the receiver's relation panels are also brought to the
		/// front after its panel so they stay on top of it.
		/// </summary>
		public void ActivateReceiver(string name)
		{
			SetActivatedColors(activatedReceiver, ForeColor, BackColor, ActiveElementColor, false);

			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];

				if (receiverNode.name == name)
				{
					activatedReceiver = receiverNode;
					activatedReceiverIndex = i;
					break;
				}
			}

			if (activatedReceiver == null)
				return;

			((CppControl)activatedReceiver.thePanel).BringToFront();

			for (int i = 0; i < activatedReceiver.sources.Count; i ++)
				((CppControl)activatedReceiver.sources[i]).BringToFront();

			SetActivatedColors(activatedReceiver, activatedForeColor, activatedBackColor, activatedActiveElementBorderColor, true);
		}

		/// <summary>
		/// Stores the colour and repaints the current highlighted receiver and source with it
		/// straight away.
		/// </summary>
		public Color ActivatedForeColor
		{
			set
			{
				activatedForeColor = value;
				SetActivatedColors(activatedReceiver, value, activatedBackColor, ActiveElementColor, true);
				SetActivatedColors(activatedSource, value, activatedBackColor, ActiveElementColor, true);
			}
		}

		/// <summary>
		/// Stores the colour and repaints the current highlighted receiver and source with it
		/// straight away.
		/// </summary>
		public Color ActivatedBackColor
		{
			set
			{
				activatedBackColor = value;
				SetActivatedColors(activatedReceiver, activatedForeColor, value, ActiveElementColor, true);
				SetActivatedColors(activatedSource, activatedForeColor, value, ActiveElementColor, true);
			}
		}

		/// <summary>
		/// Only stored; it takes effect at the next ActivateSource or ActivateReceiver call.
		/// </summary>
		public Color ActivatedActiveElementBorderColor
		{
			set
			{
				activatedActiveElementBorderColor = value;
			}
		}

		/// <summary>
		/// Colours a node's panel and children and, when the other side of the pair is also
		/// highlighted, the relation panel that joins them. That relation is found in the
		/// highlighted receiver's list: with measureAllPositions its index equals the source's
		/// index in sources, e.g. highlighted source 2 colours the third relation, otherwise the
		/// receiver has a single relation at index 0.
		/// </summary>
		private void SetActivatedColors(SourceReceiverNode node, Color foreColor, Color backColor, Color activeElementColor, bool active)
		{
			if (node != null)
			{
				node.thePanel.ForeColor = foreColor;
				node.theLabel.ForeColor = foreColor;
				node.thePanel.BackColor = backColor;
				node.theLabel.BackColor = backColor;
				node.theAnnotationsImage.BackColor = backColor;
				node.theIcon.BackColor = backColor;
				node.thePanel.ActiveElementColor = activeElementColor;
				node.thePanel.ChangeActiveBorderColor();
				node.theAnnotationsImage.ImageName = active ? "ANNOTATIONSSMALL_WHITE" : "ANNOTATIONSSMALL";

				if (node is SourceNode)
				{
					if (activatedReceiver != null)
					{
						int relationNumber = measureAllPositions ? activatedSourceIndex : 0;

						RelationNode relationIcon = (RelationNode)activatedReceiver.sources[relationNumber];
						relationIcon.ForeColor = foreColor;
						relationIcon.BackColor = backColor;
						relationIcon.ActiveElementColor = activeElementColor;
						relationIcon.ChangeActiveBorderColor();

						relationIcon.relationLabel.ForeColor = foreColor;
						relationIcon.relationLabel.BackColor = backColor;
						relationIcon.relationSmiley.ForeColor = foreColor;
						relationIcon.relationSmiley.BackColor = backColor;
						relationIcon.relationSmiley.ActiveElementColor = activeElementColor;
					}
				}
				else if (activatedSource != null)
				{
					int relationNumber = measureAllPositions ? activatedSourceIndex : 0;

					RelationNode relationIcon = (RelationNode)activatedReceiver.sources[relationNumber];
					relationIcon.ForeColor = foreColor;
					relationIcon.BackColor = backColor;
					relationIcon.ActiveElementColor = activeElementColor;
					relationIcon.ChangeActiveBorderColor();

					relationIcon.relationLabel.ForeColor = foreColor;
					relationIcon.relationLabel.BackColor = backColor;
					relationIcon.relationSmiley.ForeColor = foreColor;
					relationIcon.relationSmiley.BackColor = backColor;
					relationIcon.relationSmiley.ActiveElementColor = activeElementColor;
				}
			}
		}

		/// <summary>
		/// Colours activeFrame, the frame shown during a move, not movePanel itself.
		/// </summary>
		public Color MovePanelBackColor
		{
			set
			{
				activeFrame.BackColor = value;
			}
		}

		/// <summary>
		/// First node with that raw name, or null.
		/// </summary>
		private SourceNode GetSourceNode(string name)
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];

				if (sourceNode.name == name)
					return sourceNode;
			}

			return null;
		}

		private ReceiverNode GetReceiverNode(string name)
		{
			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];

				if (receiverNode.name == name)
					return receiverNode;
			}
		
			return null;
		}

		/// <summary>
		/// Builds a 44 by 20 panel: icon at x = 2, 11 pixels wide; label at x = 13, 29 pixels wide;
		/// annotations marker just after the measured name. Each child's click handler tags ea with
		/// its part and forwards to source_Click with the panel as sender. Returns the panel so the
		/// caller can keep a reference.
		/// </summary>
		public CppControl AddSource(string name, int row, int col, bool hasAnnotations, object sourceObject)
		{
			CppPanel newPanel = new CppPanel(this);
			newPanel.Row = row;
			newPanel.Column = col;
			newPanel.Size = new Size(44, 20);
			newPanel.ForeColor = ForeColor;
			newPanel.BackColor = BackColor;
			newPanel.ActiveElementColor = ActiveElementColor;
			newPanel.ActiveElementWidth = 2;
			newPanel.Click += new EventHandler(source_Click);
			newPanel.BringToFront();
			newPanel.Border = PresentationConstants.CppBorder;
			newPanel.BorderColor = BackColor;

			CppButton newImage = new CppButton(newPanel);
			newPanel.CppControls.Add(newImage);
			newImage.ImageName = "SOURCE";
			newImage.Bounds = new Rectangle(2, 4, 11, 14);
			newImage.ForeColor = ForeColor;
			newImage.BackColor = BackColor;
			newImage.ImageScheme = imageScheme;
			newImage.Click += new EventHandler(sourceImage_Click);

			CppLabel newLabel = new CppLabel(newPanel);
			newPanel.CppControls.Add(newLabel);
			newLabel.Bounds = new Rectangle(newImage.Location.X + newImage.Width, 2, 29, 16);
			newLabel.ForeColor = ForeColor;
			newLabel.BackColor = BackColor;
			newLabel.Font = Font;
			newLabel.Click += new EventHandler(sourceNameLabel_Click);

			CppButton newAnnotationsImage = new CppButton(newPanel);
			newPanel.CppControls.Add(newAnnotationsImage);
			newAnnotationsImage.ImageName = "ANNOTATIONSSMALL";
			// Marker x is label x + text width of the raw name + 3, e.g. a width of 14 gives 13 +
			// 14 + 3 = 30; the prefixed label text is not what gets measured.
			newAnnotationsImage.Bounds = new Rectangle(newLabel.Location.X + newLabel.GetTextWidth(name) + 3, 2, 8, 13);
			newAnnotationsImage.ForeColor = ForeColor;
			newAnnotationsImage.BackColor = BackColor;
			newAnnotationsImage.ImageScheme = imageScheme;
			newAnnotationsImage.BringToFront();
			newAnnotationsImage.Visible = hasAnnotations;
			newAnnotationsImage.Click += new EventHandler(sourceAnnotations_Click);

			CppControls.Add(newPanel);

			SourceNode sourceNode = new SourceNode();
			sourceNode.theObject = sourceObject;
			sourceNode.thePanel = newPanel;
			sourceNode.theIcon = newImage;
			sourceNode.theLabel = newLabel;
			// Set after theLabel is assigned because the Name setter writes the label.
			sourceNode.Name = name;
			sourceNode.theAnnotationsImage = newAnnotationsImage;
			sourceNode.Row = row;
			sourceNode.Column = col;

			// Positions the panel from row and col before the node is appended to the list.
			SetLocation(sourceNode, sources.Count);

			sources.Add(sourceNode);

			// Each existing receiver gets a relation for this source at the end of its stack,
			// which keeps relation index equal to source index.
			if (measureAllPositions)
			{
				for (int i = 0; i < receivers.Count; i ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[i];

					AddRelation(receiverNode, name);
				}
			}

			return newPanel;
		}

		/// <summary>
		/// The panel of the first source with that raw name, or null.
		/// </summary>
		public CppControl GetSource(string name)
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];
				CppPanel panel = sourceNode.thePanel;

				if (sourceNode.name == name)
					return panel;
			}

			return null;
		}

		/// <summary>
		/// Only the first matching source is removed. The highlighted index is kept pointing at the
		/// same node, e.g. highlighted index 3 with index 1 removed becomes 2. Focus moves to the
		/// nearest other node while the node is still in the list, and FindNearestAndSetActive
		/// skips it. Then its relations are removed from every receiver, its click handlers
		/// detached, and its panel disposed.
		/// </summary>
		public void RemoveSource(string name)
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];
				CppPanel panel = sourceNode.thePanel;

				if (sourceNode.name == name)
				{
					if (sourceNode == activatedSource)
					{
						activatedSource = null;
						activatedSourceIndex = -1;
					}
					else if (activatedSource != null && i < activatedSourceIndex)
						activatedSourceIndex --;

					if (activeNode == sourceNode)
						FindNearestAndSetActive();

					if (measureAllPositions)
					{
						for (int j = 0; j < receivers.Count; j ++)
						{
							ReceiverNode receiverNode = (ReceiverNode)receivers[j];
							RemoveSourceFromReceiver(receiverNode, name);
						}
					}

					sourceNode.thePanel.Click -= new EventHandler(source_Click);
					sourceNode.theAnnotationsImage.Click -= new EventHandler(sourceAnnotations_Click);
					sourceNode.theLabel.Click -= new EventHandler(sourceNameLabel_Click);
					sourceNode.theIcon.Click -= new EventHandler(sourceImage_Click);

					sources.Remove(sourceNode);
					CppControls.Remove(panel);
					panel.Dispose();

					return;
				}
			}
		}

		/// <summary>
		/// Puts the panel at ((col - Column) * 15, (row - Row) * 20), e.g. control origin column 2
		/// row 1 and target column 5 row 4 give (45, 60), whatever ViewMode is. Every source with
		/// that name is moved.
		/// </summary>
		public void MoveSource(string name, int row, int col)
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];
				CppPanel panel = sourceNode.thePanel;

				if (sourceNode.name == name)
				{
					panel.Location = new Point((col - Column) * 15, (row - Row) * 20);
					panel.Row = row;
					panel.Column = col;

					sourceNode.Row = row;
					sourceNode.Column = col;
				}
			}
		}

		/// <summary>
		/// Shows or hides the first matching source's annotations marker.
		/// </summary>
		public void SourceHasAnnotations(string name, bool hasAnnotations)
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SourceNode sourceNode = (SourceNode)sources[i];
				CppPanel sourcePanel = sourceNode.thePanel;

				if (sourceNode.name == name)
				{
					sourceNode.theAnnotationsImage.Visible = hasAnnotations;
					return;
				}
			}
		}

		/// <summary>
		/// The sender's Parent is the node panel, which source_Click compares against to find the
		/// node.
		/// </summary>
		private void sourceImage_Click(object sender, EventArgs e)
		{
			ea = new ClickEventArgs();
			ea.Part = ClickParts.Image;

			source_Click(((CppControl)sender).Parent, ea);
		}

		private void sourceNameLabel_Click(object sender, EventArgs e)
		{
			ea = new ClickEventArgs();
			ea.Part = ClickParts.Name;

			source_Click(((CppControl)sender).Parent, ea);
		}

		private void sourceAnnotations_Click(object sender, EventArgs e)
		{
			ea = new ClickEventArgs();
			ea.Part = ClickParts.Annotation;
			
			source_Click(((CppControl)sender).Parent, ea);
		}

		/// <summary>
		/// A click while a move is in progress only cancels it. Otherwise browse mode is left, the
		/// source whose panel is the sender gets focus, and SourceClick is raised with that
		/// source's object (null if none matches) and the shared ea.
		/// </summary>
		private void source_Click(object sender, EventArgs e)
		{
			if (movePanel.Active)
				movePanel.Cancel();
			else
			{
				if (browseReceiver != null)
					BrowseReceiver(null);

				Object result = null;

				for (int i = 0; i < sources.Count; i ++)
				{
					SourceNode sourceNode = (SourceNode)sources[i];
					CppPanel theSource = sourceNode.thePanel;

					if (theSource == (CppControl)sender)
					{
						result = sourceNode.theObject;
						SetActive(sourceNode);
					}
				}

				if (sourceClick != null)
					sourceClick(result, ea);

				// Reset so that a later click straight on a panel reports Name.
				ea.Part = ClickParts.Name;
			}
		}

		/// <summary>
		/// EnterBottom and EnterTop are only inputs to SetNearestActive, which turns them into Up
		/// or Down searches from a virtual start row.
		/// </summary>
		public enum MoveDirection
		{
			Up,
			Down,
			Left,
			Right,
			EnterBottom,
			EnterTop
		}

		/// <summary>
		/// In Map mode each grid column is 15 pixels and each row 20 pixels, counted from the
		/// control's Row and Column; the panel's Row and Column are synced because navigation reads
		/// them.
		/// </summary>
		private void SetLocation(SourceReceiverNode node, int index)
		{
			switch (viewMode)
			{
				case ViewModeEnum.Map:
					node.thePanel.Location = new Point((node.Column - Column) * 15, (node.Row - Row) * 20);

					node.thePanel.Column = node.Column;
					node.thePanel.Row = node.Row;

					break;

				case ViewModeEnum.Table:
					break;
			}
		}

		/// <summary>
		/// Same layout and click wiring as AddSource, with receiver images and handlers. With
		/// measureAllPositions it gets one relation per existing source in sources order; otherwise
		/// only the relation for owningSource. Returns the new panel.
		/// </summary>
		public CppControl AddReceiver(string name, int row, int col, bool hasAnnotations, object receiverObject, string owningSource)
		{
			CppPanel newPanel = new CppPanel(this);
			newPanel.Row = row;
			newPanel.Column = col;
			newPanel.Size = new Size(44, 20);
			newPanel.ForeColor = ForeColor;
			newPanel.BackColor = BackColor;
			newPanel.ActiveElementColor = ActiveElementColor;
			newPanel.ActiveElementWidth = 2;
			newPanel.Click += new EventHandler(receiver_Click);
			newPanel.BringToFront();
			newPanel.Border = PresentationConstants.CppBorder;
			newPanel.BorderColor = BackColor;

			CppButton newImage = new CppButton(newPanel);
			newPanel.CppControls.Add(newImage);
			newImage.ImageName = "RECEIVER";
			newImage.Bounds = new Rectangle(2, 4, 11, 14);
			newImage.ForeColor = ForeColor;
			newImage.BackColor = BackColor;
			newImage.ImageScheme = imageScheme;
			newImage.Click += new EventHandler(receiverImage_Click);

			CppLabel newLabel = new CppLabel(newPanel);
			newPanel.CppControls.Add(newLabel);
			newLabel.Bounds = new Rectangle(newImage.Location.X + newImage.Width, 2, 29, 16);
			newLabel.ForeColor = ForeColor;
			newLabel.BackColor = BackColor;
			newLabel.Font = Font;
			newLabel.Click += new EventHandler(receiverNameLabel_Click);

			CppButton newAnnotationsImage = new CppButton(newPanel);
			newPanel.CppControls.Add(newAnnotationsImage);
			newAnnotationsImage.ImageName = "ANNOTATIONSSMALL";
			newAnnotationsImage.Bounds = new Rectangle(newLabel.Location.X + newLabel.GetTextWidth(name) + 3, 2, 8, 13);
			newAnnotationsImage.ForeColor = ForeColor;
			newAnnotationsImage.BackColor = BackColor;
			newAnnotationsImage.ImageScheme = imageScheme;
			newAnnotationsImage.BringToFront();
			newAnnotationsImage.Visible = hasAnnotations;
			newAnnotationsImage.Click += new EventHandler(receiverAnnotations_Click);

			CppControls.Add(newPanel);

			ReceiverNode receiverNode = new ReceiverNode();
			receiverNode.theObject = receiverObject;
			receiverNode.thePanel = newPanel;
			receiverNode.theIcon = newImage;
			receiverNode.theLabel = newLabel;
			receiverNode.Name = name;
			receiverNode.theAnnotationsImage = newAnnotationsImage;
			receiverNode.sources = new ArrayList();
			receiverNode.sourceNames = new ArrayList();
			receiverNode.Row = row;
			receiverNode.Column = col;

			SetLocation(receiverNode, receivers.Count);

			if (measureAllPositions)
			{
				for (int i = 0; i < sources.Count; i ++)
					AddRelation(receiverNode, ((SourceNode)sources[i]).name);
			}
			else
				AddRelation(receiverNode, owningSource);

			receivers.Add(receiverNode);

			return newPanel;
		}

		/// <summary>
		/// The relation panel and its label both route to browseReceiverPanel_Click, the smiley to
		/// relationSmiley_Click. The two lists get their entries together, so index j in sources
		/// and sourceNames describes the same relation.
		/// </summary>
		private void AddRelation(ReceiverNode receiverNode, string name)
		{
			RelationNode relationNode = new RelationNode(this, receiverNode, name);
			receiverNode.thePanel.CppControls.Add(relationNode);
			relationNode.Click += new EventHandler(browseReceiverPanel_Click);
			relationNode.relationLabel.Click += new EventHandler(browseReceiverPanel_Click);
			relationNode.relationSmiley.Click += new EventHandler(relationSmiley_Click);
			
			receiverNode.sources.Add(relationNode);
			receiverNode.sourceNames.Add(name);
		}

		/// <summary>
		/// Disposes the relation for that source, then moves every later relation up 20 pixels to
		/// close the gap, e.g. relations for S1, S2, S3 with S2 removed (index 1) move S3 from the
		/// third slot to the second. A focused relation that is removed is cleared from
		/// activeSourcePanel first.
		/// </summary>
		private void RemoveSourceFromReceiver(ReceiverNode receiverNode, string name)
		{
			CppPanel receiverPanel = receiverNode.thePanel;
			int index = 0;

			for (int j = 0; j < receiverNode.sourceNames.Count; j ++)
			{
				if ((string)receiverNode.sourceNames[j] == name)
				{
					RelationNode relationNode = (RelationNode)receiverNode.sources[j];
					
					relationNode.Click -= new EventHandler(browseReceiverPanel_Click);
					relationNode.relationLabel.Click -= new EventHandler(browseReceiverPanel_Click);
					relationNode.relationSmiley.Click -= new EventHandler(relationSmiley_Click);
					
					if (relationNode == activeSourcePanel)
						activeSourcePanel = null;

					receiverPanel.CppControls.Remove(relationNode);
					receiverNode.sources.Remove(relationNode);
					receiverNode.sourceNames.Remove(name);
					relationNode.Dispose();
					index = j;
				}
			}

			for (int j = index; j < receiverNode.sourceNames.Count; j ++)
			{
				CppPanel cp = (CppPanel)receiverNode.sources[j];

				cp.Location = new Point(cp.Location.X, cp.Location.Y - 20);
			}

			// When the first relation was removed, the new first one takes the first-slot border
			// that the RelationNode constructor gives slot one.
			if (index == 0 && receiverNode.sources.Count > 0)
				((CppPanel)receiverNode.sources[0]).Border = PresentationConstants.CppBorder;
		}

		/// <summary>
		/// Empties both lists and disposes every node panel, then clears the highlight, focus and
		/// browse state.
		/// </summary>
		public void Clear()
		{
			// The i ++ and i -- cancel out, so i stays 0 and each pass removes the current first
			// element until the list is empty.
			for (int i = 0; i < sources.Count; i ++, i --)
			{
				SourceNode sourceNode = (SourceNode)sources[i];
				CppPanel theSource = sourceNode.thePanel;
						
				activatedSource = null;
				activatedSourceIndex = -1;

				((CppControl)sourceNode.thePanel).Click -= new EventHandler(source_Click);
				sourceNode.theAnnotationsImage.Click -= new EventHandler(sourceAnnotations_Click);
				sourceNode.theLabel.Click -= new EventHandler(sourceNameLabel_Click);
				sourceNode.theIcon.Click -= new EventHandler(sourceImage_Click);

				sources.Remove(sourceNode);
				CppControls.Remove(theSource);
				theSource.Dispose();
			}

			for (int i = 0; i < receivers.Count; i ++, i --)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];
				CppPanel receiverPanel = receiverNode.thePanel;

				activatedReceiver = null;
				activatedReceiverIndex = -1;

				((CppControl)receiverNode.thePanel).Click -= new EventHandler(source_Click);
				receiverNode.theAnnotationsImage.Click -= new EventHandler(sourceAnnotations_Click);
				receiverNode.theLabel.Click -= new EventHandler(sourceNameLabel_Click);
				receiverNode.theIcon.Click -= new EventHandler(sourceImage_Click);

				receivers.Remove(receiverNode);
				CppControls.Remove(receiverPanel);
				receiverPanel.Dispose();
			}

			activeNode = null;
			activeSourcePanel = null;
			browseReceiver = null;
		}

		public CppControl GetReceiver(string name)
		{
			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];
				CppPanel panel = receiverNode.thePanel;

				if (receiverNode.name == name)
					return panel;
			}

			return null;
		}

		/// <summary>
		/// Only the first matching receiver is removed. Browse mode is left if this receiver is
		/// being browsed and focus moves to the nearest other node, both before the panel, with its
		/// relation stack inside, is disposed.
		/// </summary>
		public void RemoveReceiver(string name)
		{
			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];
				CppPanel panel = receiverNode.thePanel;

				if (receiverNode.name == name)
				{
					if (receiverNode == activatedReceiver)
					{
						activatedReceiver = null;
						activatedReceiverIndex = -1;
					}

					if (receiverNode == browseReceiver)
						BrowseReceiver(null);

					if (activeNode == receiverNode)
						FindNearestAndSetActive();
					
					receiverNode.thePanel.Click -= new EventHandler(source_Click);
					receiverNode.theAnnotationsImage.Click -= new EventHandler(sourceAnnotations_Click);
					receiverNode.theLabel.Click -= new EventHandler(sourceNameLabel_Click);
					receiverNode.theIcon.Click -= new EventHandler(sourceImage_Click);

					receivers.Remove(receiverNode);
					CppControls.Remove(panel);
					panel.Dispose();

					return;
				}
			}
		}

		/// <summary>
		/// With null, leaves browse mode: relation focus is cleared first, then the focus display
		/// goes back to the focused node's panel. With a name, the receiver becomes browseReceiver
		/// before SetElementActive(0) focuses its first relation, because SetElementActive does
		/// nothing without browseReceiver. The receiver then becomes the focused node, and its
		/// panel loses the focus display so that only the relation shows it.
		/// </summary>
		public void BrowseReceiver(string name)
		{
			if (name == null)
			{
				SetElementActive(-1);
			
				browseReceiver = null;

				if (activeNode != null)
					activeNode.thePanel.CppPanel_GotActive(null, null);
			}
			else
			{
				browseReceiver = GetReceiverNode(name);
				
				SetElementActive(0);
				SetActive(browseReceiver);

				if (activeNode != null)
					activeNode.thePanel.CppPanel_LostActive(null, null);
			}
		}

		/// <summary>
		/// Puts every relation of every receiver back to undefText and status none.
		/// </summary>
		public void ResetValues()
		{
			for (int j = receivers.Count, i = 0; i < j; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];

				for (int l = receiverNode.sources.Count, k = 0; k < l; k ++)
				{
					RelationNode relationNode = (RelationNode)receiverNode.sources[k];
					
					relationNode.relationLabel.Text = undefText;
					relationNode.relationSmiley.SetSmiley(CppExternal.StatusCategory.none, true);
				}
			}
		}

		/// <summary>
		/// relation is a key such as "S1R2". The receiver name is everything from the first 'R',
		/// here "R2", and the relation whose text equals the whole key gets the value and status.
		/// An empty key, unknown receiver or unknown key changes nothing.
		/// </summary>
		public void SetValue(string relation, string value, CppExternal.StatusCategory status)
		{
			if (relation != "")
			{
				string receiverName = relation.Substring(relation.IndexOf('R'));

				ReceiverNode receiverNode = GetReceiverNode(receiverName);

				if (receiverNode != null)
				{
					for (int k = 0; k < receiverNode.sourceNames.Count; k ++)
					{
						RelationNode relationNode = (RelationNode)receiverNode.sources[k];

						if (((CppControl)relationNode).Text == relation)
						{
							relationNode.relationLabel.Text = value;
							relationNode.relationSmiley.SetSmiley(status, true);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Repositions each node panel from its stored row and column under the current ViewMode;
		/// relation panels are not moved here.
		/// </summary>
		public void SetLocationsAndHeights()
		{
			for (int i = 0; i < sources.Count; i ++)
			{
				SetLocation((SourceNode)sources[i], i);
			}

			for (int i = 0; i < receivers.Count; i ++)
			{
				SetLocation((ReceiverNode)receivers[i], i);
			}
		}

		/// <summary>
		/// Changing the mode immediately lays out all nodes again.
		/// </summary>
		public ViewModeEnum ViewMode
		{
			get
			{
				return viewMode;
			}
			set
			{
				viewMode = value;
				SetLocationsAndHeights();
			}
		}

		/// <summary>
		/// A click while a move is in progress only cancels it. Otherwise the owning receiver is
		/// found, browse mode entered on it, the clicked relation focused, and RelationClick raised
		/// with the relation key and a left-click MouseEventArgs at the relation's global location.
		/// </summary>
		private void browseReceiverPanel_Click(object sender, EventArgs e)
		{
			if (movePanel.Active)
				movePanel.Cancel();
			else
			{
				for (int i = 0; i < receivers.Count; i ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[i];

					for (int j = 0; j < receiverNode.sources.Count; j ++)
					{
						// The sender is either the relation panel or its first child, which is
						// relationLabel because the RelationNode constructor adds it first.
						if ((receiverNode.sources[j] == sender) || ((CppPanel)receiverNode.sources[j]).CppControls[0] == sender)
						{
							BrowseReceiver(receiverNode.name);
							SetElementActive(j);
							
							MouseEventArgs ea = new MouseEventArgs(MouseButtons.Left, 1, ((CppControl)receiverNode.sources[j]).GlobalLocation.X, ((CppControl)receiverNode.sources[j]).GlobalLocation.Y, 0);

							if (relationClick != null)
								relationClick(((string)receiverNode.sourceNames[j]) + receiverNode.name, ea);

							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Forwards the smiley's own sender and arguments unchanged; focus is not moved.
		/// </summary>
		private void relationSmiley_Click(object sender, EventArgs e)
		{
			if (relationSmileyClick != null)
				relationSmileyClick(sender, e);
		}

		/// <summary>
		/// Requires a focused node. Among all other nodes, sources first and then receivers, keeps
		/// the one with the smallest row distance to it, then the smallest column distance, with
		/// later nodes winning full ties. Example: focused at row 5 column 2, candidates at row 6
		/// column 9 and row 8 column 2 give row distances 1 and 3, so the first wins. With no other
		/// node, focus is cleared.
		/// </summary>
		public void FindNearestAndSetActive()
		{
			int activeRow = activeNode.thePanel.Row;
			int activeColumn = activeNode.thePanel.Column;

			SourceReceiverNode found = null;

			foreach (SourceReceiverNode sourceNode in sources)
			{
				if (sourceNode != activeNode)
					found = ClosestToActive(sourceNode, found, true);
			}

			foreach (SourceReceiverNode receiverNode in receivers)
			{
				if (receiverNode != activeNode)
					found = ClosestToActive(receiverNode, found, true);
			}

			if (found != null)
				SetActive(found);
			else
				activeNode = null;
		}

		/// <summary>
		/// Moves the receiver panel as MoveSource does and restacks its relations at 20-pixel steps
		/// below it, with grid rows following, e.g. a receiver moved to Y = 60 at row 4 puts its
		/// relations at Y = 80 and 100, rows 5 and 6.
		/// </summary>
		public void MoveReceiver(string name, int row, int col)
		{
			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];
				CppPanel receiverPanel = receiverNode.thePanel;

				if (receiverNode.name == name)
				{
					receiverPanel.Location = new Point((col - Column) * 15, (row - Row) * 20);
					receiverPanel.Row = row;
					receiverPanel.Column = col;

					receiverNode.Row = row;
					receiverNode.Column = col;

					int j = 1;

					foreach (CppPanel relationPanel in receiverNode.sources)
					{
						relationPanel.Location = new Point(receiverPanel.Location.X, receiverPanel.Location.Y + j * 20);
						relationPanel.Row = receiverPanel.Row + j;
						relationPanel.Column = receiverPanel.Column;
						j ++;
					}
				}
			}
		}

		/// <summary>
		/// Shows or hides the first matching receiver's annotations marker.
		/// </summary>
		public void ReceiverHasAnnotations(string name, bool hasAnnotations)
		{
			for (int i = 0; i < receivers.Count; i ++)
			{
				ReceiverNode receiverNode = (ReceiverNode)receivers[i];
				CppPanel panel = receiverNode.thePanel;

				if (receiverNode.name == name)
				{
					receiverNode.theAnnotationsImage.Visible = hasAnnotations;
					return;
				}
			}
		}

		/// <summary>
		/// The sender's Parent is the receiver panel that receiver_Click compares against.
		/// </summary>
		private void receiverImage_Click(object sender, EventArgs e)
		{
			ea = new ClickEventArgs();
			ea.Part = ClickParts.Image;
			receiver_Click(((CppControl)sender).Parent, ea);
		}

		private void receiverNameLabel_Click(object sender, EventArgs e)
		{
			ea = new ClickEventArgs();
			ea.Part = ClickParts.Name;
			receiver_Click(((CppControl)sender).Parent, ea);
		}

		private void receiverAnnotations_Click(object sender, EventArgs e)
		{
			ea = new ClickEventArgs();
			ea.Part = ClickParts.Annotation;
			receiver_Click(((CppControl)sender).Parent, ea);
		}

		/// <summary>
		/// Same flow as source_Click: cancels a move, or leaves browse mode, focuses the receiver
		/// whose panel is the sender and raises ReceiverClick with its object.
		/// </summary>
		private void receiver_Click(object sender, EventArgs e)
		{
			if (movePanel.Active)
				movePanel.Cancel();
			else
			{
				if (browseReceiver != null)
					BrowseReceiver(null);

				Object result = null;

				for (int i = 0; i < receivers.Count; i ++)
				{
					ReceiverNode receiverNode = (ReceiverNode)receivers[i];
					CppPanel theReceiver = receiverNode.thePanel;

					if (theReceiver == (CppControl)sender)
					{
						result = receiverNode.theObject;
						SetActive(receiverNode);
					}
				}

				if (receiverClick != null)
					receiverClick(result, ea);

				ea.Part = ClickParts.Name;
			}
		}

		/// <summary>
		/// Returns false when the control is not active or holds no nodes. During a move the frame
		/// goes down one line but never below Height - LineHeight, e.g. 180 - 20 = 160 if
		/// LineHeight were 20; otherwise navigation reports whether anything lay below.
		/// </summary>
		public bool MoveDown()
		{
			if (!IsActive || (sources.Count == 0 && receivers.Count == 0))
				return false;

			if (movePanel.Active)
			{
				activeFrame.Location = new Point(activeFrame.Location.X, Min(activeFrame.Location.Y + CppControlStyle.LineHeight, Height - CppControlStyle.LineHeight));
				return true;
			}

			return SetNearestActive(MoveDirection.Down);
		}

		/// <summary>
		/// During a move the frame goes up one line but not above 0; otherwise focus moves to the
		/// nearest element above.
		/// </summary>
		public bool MoveUp()
		{
			if (!IsActive || (sources.Count == 0 && receivers.Count == 0))
				return false;

			if (movePanel.Active)
			{
				activeFrame.Location = new Point(activeFrame.Location.X, Max(activeFrame.Location.Y - CppControlStyle.LineHeight, 0));
				return true;
			}

			return SetNearestActive(MoveDirection.Up);
		}

		/// <summary>
		/// The value is ignored; any assignment focuses the element nearest to the top-left by
		/// searching down from one row above the topmost node.
		/// </summary>
		public bool IsActiveTop
		{
			set
			{
				SetNearestActive(MoveDirection.EnterTop);
			}
		}

		/// <summary>
		/// Works only while browsing: drops the focus display from the previous relation and shows
		/// it on relation i of browseReceiver; -1 just clears it.
		/// </summary>
		private void SetElementActive(int i)
		{
			if (browseReceiver != null)
			{
				if (activeSourcePanel != null)
					activeSourcePanel.CppPanel_LostActive(null, null);

				if (i != -1)
				{
					activeSourcePanel = (CppPanel)browseReceiver.sources[i];
					activeSourcePanel.CppPanel_GotActive(null, null);
				}
				else
				{
					activeSourcePanel = null;
				}
			}
		}

		/// <summary>
		/// Moves the focus display from the old node's panel to the new one, then makes the whole
		/// control active if it is not; a null node only clears focus.
		/// </summary>
		private void SetActive(SourceReceiverNode node)
		{
			if (activeNode != null)
				activeNode.thePanel.CppPanel_LostActive(null, null);
			
			activeNode = node;
			
			if (activeNode != null)
				activeNode.thePanel.CppPanel_GotActive(null, null);

			if (!IsActive)
				IsActive = true;
		}

		/// <summary>
		/// The value is ignored; any assignment searches upward from row Int32.MaxValue and column
		/// 0, so the lowest element nearest column 0 gets focus.
		/// </summary>
		public bool IsActiveBottom
		{
			set
			{
				SetNearestActive(MoveDirection.EnterBottom);
			}
		}

		/// <summary>
		/// During a move, hands the frame position to movePanel.Return. Otherwise calls
		/// PerformClick on the focused relation panel, else on the focused node's panel, which runs
		/// the same handlers as a mouse click.
		/// </summary>
		public void Return()
		{
			if (movePanel.Active)
				movePanel.Return(activeFrame.Location.X, activeFrame.Location.Y);
			else
			{
				if (activeSourcePanel != null)
					((CppControl)activeSourcePanel).PerformClick();
				else
				{
					if (activeNode != null)
						((CppControl)activeNode.thePanel).PerformClick();
				}
			}
		}

		public string GetTextLine(int lineNumber, int position)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Picks whichever of two candidates lies nearer the focused node. A null candidate loses.
		/// With horizontal the row distance decides first and column distance breaks ties,
		/// otherwise the reverse; on a full tie node1 wins.
		/// </summary>
		private SourceReceiverNode ClosestToActive(SourceReceiverNode node1, SourceReceiverNode node2, bool horizontal)
		{
			if (node1 == null)
				return node2;

			if (node2 == null)
				return node1;

			int node1Row = Math.Abs(node1.thePanel.Row - activeNode.thePanel.Row);
			int node1Column = Math.Abs(node1.thePanel.Column - activeNode.thePanel.Column);
			int node2Row = Math.Abs(node2.thePanel.Row - activeNode.thePanel.Row);
			int node2Column = Math.Abs(node2.thePanel.Column - activeNode.thePanel.Column);

			if (horizontal)
			{
				if (node1Row < node2Row)
					return node1;
				else if (node1Row == node2Row)
				{
					if (node1Column <= node2Column)
						return node1;
					else
						return node2;
				}
				else
					return node2;
			}
			else
			{
				if (node1Column < node2Column)
					return node1;
				else if (node1Column == node2Column)
				{
					if (node1Row <= node2Row)
						return node1;
					else
						return node2;
				}
				else
					return node2;
			}
		}

		/// <summary>
		/// Finds the nearest node or relation panel strictly in the given direction from the start
		/// point. Up and Down rank candidates by column distance first and then by nearest row;
		/// Left and Right rank by row distance first and then by nearest column. Example: moving
		/// Down from row 3 column 4, a panel at row 5 column 4 beats one at row 4 column 6 because
		/// its column distance is 0 rather than 2. Returns false and keeps focus when nothing
		/// qualifies.
		/// </summary>
		private bool SetNearestActive(MoveDirection direction)
		{
			int activeRow;
			int activeColumn;

			// Entering from below starts past every row and searches Up, so every element lies
			// above the start.
			if (direction == MoveDirection.EnterBottom)
			{
				activeRow = Int32.MaxValue;
				activeColumn = 0;
				direction = MoveDirection.Up;
			}
			else if (direction == MoveDirection.EnterTop)
			{
				// Entering from the top starts one row above the topmost node panel and searches
				// Down, so every node and relation lies below the start.
				activeRow = Int32.MaxValue;
				foreach (SourceReceiverNode node in sources)
					activeRow = Min(activeRow, node.thePanel.Row);
				foreach (SourceReceiverNode node in receivers)
					activeRow = Min(activeRow, node.thePanel.Row);
				activeRow --;
				activeColumn = 0;
				direction = MoveDirection.Down;
			}
			else if (browseReceiver != null && activeSourcePanel != null)
			{
				// While browsing, the search starts from the focused relation rather than from its
				// receiver.
				activeRow = activeSourcePanel.Row;
				activeColumn = activeSourcePanel.Column;
			}
			else if (activeNode == null)
				return SetNearestActive(direction == MoveDirection.Up ? MoveDirection.EnterBottom : MoveDirection.EnterTop);
			else
			{
				activeRow = activeNode.thePanel.Row;
				activeColumn = activeNode.thePanel.Column;
			}

			int row = 0;
			int column = 0;
			int comparisonRow = 0;
			int comparisonColumn = 0;
			
			// Seeds for the tie-break comparisons; found_nearestRow and found_nearestColumn start
			// at Int32.MaxValue, so the first qualifying candidate is always taken.
			switch (direction)
			{
				case MoveDirection.Up:
				case MoveDirection.Left:
					row = Int32.MinValue;
					column = Int32.MaxValue;
					break;

				case MoveDirection.Down:
				case MoveDirection.Right:
					row = Int32.MaxValue;
					column = Int32.MaxValue;
					break;
			}

			SourceReceiverNode nearestNode = null;
			CppPanel nearestPanel = null;
			
			int nearestPanelIndex = 0;

			int found_nearestRow = Int32.MaxValue;
			int found_nearestColumn = Int32.MaxValue;
			int comparisonRowPosition = Int32.MaxValue;
			int comparisonColumnPosition = Int32.MaxValue;

			foreach (SourceReceiverNode sourceNode in sources)
			{
				comparisonRow = sourceNode.thePanel.Row;
				comparisonColumn = sourceNode.thePanel.Column;
				comparisonRowPosition = Math.Abs(comparisonRow - activeRow);
				comparisonColumnPosition = Math.Abs(comparisonColumn - activeColumn);

				if (comparisonColumn > activeColumn && direction == MoveDirection.Right && (comparisonRowPosition < found_nearestRow || (comparisonRowPosition == found_nearestRow && comparisonColumn < column)))
				{
					nearestNode = sourceNode;
					column = sourceNode.thePanel.Column;
					row = sourceNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
				}
				else if (comparisonColumn < activeColumn && direction == MoveDirection.Left && (comparisonRowPosition < found_nearestRow || (comparisonRowPosition == found_nearestRow && comparisonColumn > column)))
				{
					nearestNode = sourceNode;
					column = sourceNode.thePanel.Column;
					row = sourceNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
				}
				else if (comparisonRow > activeRow && direction == MoveDirection.Down && (comparisonColumnPosition < found_nearestColumn || (comparisonColumnPosition == found_nearestColumn && comparisonRow < row)))
				{
					nearestNode = sourceNode;
					column = sourceNode.thePanel.Column;
					row = sourceNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
				}
				else if (comparisonRow < activeRow && direction == MoveDirection.Up && (comparisonColumnPosition < found_nearestColumn || (comparisonColumnPosition == found_nearestColumn && comparisonRow > row)))
				{
					nearestNode = sourceNode;
					column = sourceNode.thePanel.Column;
					row = sourceNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
				}
			}

			int foundIndex = 0;

			SourceReceiverNode receiverNode;

			// Receivers are checked after sources, and after each receiver its relation panels,
			// with the same rules. A winning relation records its receiver in nearestNode, itself
			// in nearestPanel and its index in foundIndex; a winning receiver clears nearestPanel.
			foreach (SourceReceiverNode receiverToIterate in receivers)
			{
				receiverNode = (SourceReceiverNode)receiverToIterate;
				comparisonRow = receiverNode.thePanel.Row;
				comparisonColumn = receiverNode.thePanel.Column;
				comparisonRowPosition = Math.Abs(comparisonRow - activeRow);
				comparisonColumnPosition = Math.Abs(comparisonColumn - activeColumn);

				if (comparisonColumn > activeColumn && direction == MoveDirection.Right && (comparisonRowPosition < found_nearestRow || (comparisonRowPosition == found_nearestRow && comparisonColumn < column)))
				{
					nearestNode = receiverNode;
					column = receiverNode.thePanel.Column;
					row = receiverNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
					nearestPanel = null;
				}
				else if (comparisonColumn < activeColumn && direction == MoveDirection.Left && (comparisonRowPosition < found_nearestRow || (comparisonRowPosition == found_nearestRow && comparisonColumn > column)))
				{
					nearestNode = receiverNode;
					column = receiverNode.thePanel.Column;
					row = receiverNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
					nearestPanel = null;
				}
				else if (comparisonRow > activeRow && direction == MoveDirection.Down && (comparisonColumnPosition < found_nearestColumn || (comparisonColumnPosition == found_nearestColumn && comparisonRow < row)))
				{
					nearestNode = receiverNode;
					column = receiverNode.thePanel.Column;
					row = receiverNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
					nearestPanel = null;
				}
				else if (comparisonRow < activeRow && direction == MoveDirection.Up && (comparisonColumnPosition < found_nearestColumn || (comparisonColumnPosition == found_nearestColumn && comparisonRow > row)))
				{
					nearestNode = receiverNode;
					column = receiverNode.thePanel.Column;
					row = receiverNode.thePanel.Row;
					found_nearestRow = Math.Abs(row - activeRow);
					found_nearestColumn = Math.Abs(column - activeColumn);
					nearestPanel = null;
				}

				nearestPanelIndex = 0;

				foreach (CppPanel nodePanel in ((ReceiverNode)receiverNode).sources)
				{
					comparisonRow = nodePanel.Row;
					comparisonColumn = nodePanel.Column;
					comparisonRowPosition = Math.Abs(comparisonRow - activeRow);
					comparisonColumnPosition = Math.Abs(comparisonColumn - activeColumn);

					if (comparisonColumn > activeColumn && direction == MoveDirection.Right && (comparisonRowPosition < found_nearestRow || (comparisonRowPosition == found_nearestRow && comparisonColumn < column)))
					{
						nearestNode = receiverNode;
						nearestPanel = nodePanel;
						foundIndex = nearestPanelIndex;
						column = nodePanel.Column;
						row = nodePanel.Row;
						found_nearestRow = Math.Abs(row - activeRow);
						found_nearestColumn = Math.Abs(column - activeColumn);
					}
					else if (comparisonColumn < activeColumn && direction == MoveDirection.Left && (comparisonRowPosition < found_nearestRow || (comparisonRowPosition == found_nearestRow && comparisonColumn > column)))
					{
						nearestNode = receiverNode;
						nearestPanel = nodePanel;
						foundIndex = nearestPanelIndex;
						column = nodePanel.Column;
						row = nodePanel.Row;
						found_nearestRow = Math.Abs(row - activeRow);
						found_nearestColumn = Math.Abs(column - activeColumn);
					}
					else if (comparisonRow > activeRow && direction == MoveDirection.Down && (comparisonColumnPosition < found_nearestColumn || (comparisonColumnPosition == found_nearestColumn && comparisonRow < row)))
					{
						nearestNode = receiverNode;
						nearestPanel = nodePanel;
						foundIndex = nearestPanelIndex;
						column = nodePanel.Column;
						row = nodePanel.Row;
						found_nearestRow = Math.Abs(row - activeRow);
						found_nearestColumn = Math.Abs(column - activeColumn);
					}
					else if (comparisonRow < activeRow && direction == MoveDirection.Up && (comparisonColumnPosition < found_nearestColumn || (comparisonColumnPosition == found_nearestColumn && comparisonRow > row)))
					{
						nearestNode = receiverNode;
						nearestPanel = nodePanel;
						foundIndex = nearestPanelIndex;
						column = nodePanel.Column;
						row = nodePanel.Row;
						found_nearestRow = Math.Abs(row - activeRow);
						found_nearestColumn = Math.Abs(column - activeColumn);
					}
					nearestPanelIndex ++;
				}
			}

			// The winner becomes the focused node. For a relation, BrowseReceiver first focuses
			// relation 0 and SetElementActive then moves to the found one; for a node, any browse
			// mode is left.
			if (nearestNode != null)
			{
				SetActive(nearestNode);

				if (nearestPanel != null)
				{
					BrowseReceiver(nearestNode.name);

					SetElementActive(foundIndex);
				}
				else
				{
					if (browseReceiver != null)
						BrowseReceiver(null);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// During a move the frame goes right one column, up to ColumnWidth * 12, e.g. 180 if
		/// ColumnWidth were 15; otherwise focus moves to the nearest element to the right.
		/// </summary>
		public bool MoveRight()
		{
			if (!IsActive || (sources.Count == 0 && receivers.Count == 0))
				return false;

			if (movePanel.Active)
			{
				activeFrame.Location = new Point(Min(activeFrame.Location.X + CppControlStyle.ColumnWidth, CppControlStyle.ColumnWidth * 12), activeFrame.Location.Y);
				return true;
			}

			return SetNearestActive(MoveDirection.Right);
		}

		/// <summary>
		/// During a move the frame goes left one column but not below 0; otherwise focus moves to
		/// the nearest element to the left.
		/// </summary>
		public bool MoveLeft()
		{
			if (!IsActive || (sources.Count == 0 && receivers.Count == 0))
				return false;

			if (movePanel.Active)
			{
				activeFrame.Location = new Point(Max(activeFrame.Location.X - CppControlStyle.ColumnWidth, 0), activeFrame.Location.Y);
				return true;
			}

			return SetNearestActive(MoveDirection.Left);
		}

		private bool disposed = false;

		/// <summary>
		/// The disposed flag makes repeated calls do nothing; on an explicit dispose the control's
		/// own focus handlers are detached before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					this.GotActive -= new EventHandler(gotActive);
					this.LostActive -= new EventHandler(lostActive);
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}
	}
}
