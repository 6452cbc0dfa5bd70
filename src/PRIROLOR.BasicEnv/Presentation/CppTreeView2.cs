using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
  /// <summary>
  /// Implements a tree view with expansion capabilities.
  /// Control uses the C++ control.  This _one_ dont perform overdraw two-step drawing.
  /// </summary>
  public class CppTreeView2: CppScollableMultilineBase {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="parent">The parent <code>CppControl</code>  of the control</param>
      public CppTreeView2(CppControl parent): base(parent, "BasicEnvCppTreeView")
      {
        // event handlers
        this.Click += new System.EventHandler(this.CppTreeView2_Click);
        this.ActivePossible = true;
        this.GotActive += new System.EventHandler(this.CppTreeView2_GotActive);
        this.LostActive += new System.EventHandler(this.CppTreeView2_LostActive);
        this.Resize += new System.EventHandler(this.CppTreeView2_Resize);
        this.Visible = false;
      }
    
    
      protected override void Dispose(bool disposing)
      {
        if(disposed)
          return;
    
        lock(this)
        {
          // Event handlers
          if(disposing)
          {
            this.Click -= new System.EventHandler(this.CppTreeView2_Click);
            this.GotActive -= new System.EventHandler(this.CppTreeView2_GotActive);
            this.LostActive -= new System.EventHandler(this.CppTreeView2_LostActive);
            this.Resize -= new System.EventHandler(this.CppTreeView2_Resize);
          }
          disposed=true;
          base.Dispose (disposing);
        }
      }
      
      #region Data

      private const int maxNodes = 20;
      private const int maxLeaves = 50;
      
      /// <summary>
      /// Node and leaf arrays get one spare slot so the shift loop in RemoveNode can read index i+1
      /// for the last node without going out of range.
      /// </summary>
      private const int maxNodesAlloc = maxNodes + 1; // +1 because indices from 1 to Max-1 is used (0 also for graphing purposes)
      private const int maxLeavesAlloc = maxLeaves + 1; // +1 because indices from 1 to Max-1 is used (0 also for graphing purposes)
    
      private bool disposed;

      // Node data
      private int     nodeCount = 0;
      /// <summary>
      /// All per-node and per-leaf arrays are parallel to the tree held by the native control;
      /// every add, remove and expand must update both sides in the same order or indices stop
      /// matching.
      /// </summary>
      private bool [] expanded = new bool[maxNodesAlloc];

      private int [] leaves = new int[maxNodesAlloc];
      private object [,] args = new object[maxNodesAlloc, maxLeavesAlloc];
      private bool   [,] disabled = new bool[maxNodesAlloc, maxLeavesAlloc];
      private bool   [,] link = new bool[maxNodesAlloc, maxLeavesAlloc];
      
      private object [] nodeRefs = new object[maxNodesAlloc];
      private object [,] leafRefs = new object[maxNodesAlloc, maxLeavesAlloc];
      
      private string[] nodeTexts = new string[maxNodesAlloc];
      /// <summary>
      /// The leaf dimension of leafTexts and leafImages is maxLeaves, not maxLeavesAlloc, so a 51st
      /// leaf fits the per-leaf flag arrays but not the text or image arrays.
      /// </summary>
      private string[,,] leafTexts = new string[maxNodesAlloc,maxLeaves,2];
      private string[,] leafImages = new string[maxNodesAlloc,maxLeaves];

      // active line stored while the control is not active
      private int storedActive = -1;
    
      // color of links in the tree view
      private System.Drawing.Color linkColor;
      
      #endregion Data
    
    
      #region Public functions
      
      /// <summary>
      /// Setting the color of the node strings.
      /// Default is of color black
      /// </summary>
      public System.Drawing.Color NodeColor
      {
        set
        {
          int colvalue = value.ToArgb() & 0x00FFFFFF ;
          if(CppExternal.CppSetNodeColor (cppControl, colvalue) == 0)
            throw new InvalidOperationException("Could not set node color");
        }
      }
    
      /// <summary>
      /// Adds a new node.
      /// </summary>
      /// <param name="name">The name of the node</param>
      public void AddNode(string name)
      {
        AddNode(name,null);            
      }


      /// <summary>
      /// Adds a new node.
      /// </summary>
      /// <param name="name">The name of the node</param>
      /// <param name="reference">A custom object reference that can be used when using <code>GetNodeIndex</code></param>
      public void AddNode(string name, object reference) 
      {
        if(CppExternal.CppAddNode (cppControl, name) == 0)
          throw new InvalidOperationException("Could not add node");
        // Expanded default
        if(CppExternal.CppSetExpanded(cppControl,nodeCount,0)==0)
          throw new InvalidOperationException("Could not set expanded state of node");

        nodeTexts[nodeCount] = name;
        nodeRefs[nodeCount] = reference;
        leaves[nodeCount] = 0;
        nodeCount++;

        // Update line height
        TotalLines+=1;      
        OnScrollStepsChanged();
      }

      
      /// <summary>
      /// Removes a node and all its leaves
      /// </summary>
      /// <param name="index">The index of the node to remove</param>
      public void RemoveNode(int index) 
      {
        if(CppExternal.CppRemoveNode (cppControl, index) == 0)
          throw new InvalidOperationException("Could not remove node");

        
        // Update line height
        int removedLines = (expanded[index]?leaves[index]+1:1);
        TotalLines -= removedLines;

        // Update
        for(int i=0; i<nodeCount; i++)
        {
          // Entries from the removed index onward are shifted down by one; with nodeCount nodes
          // the read of i+1 reaches the spare slot, which is why the arrays are allocated one
          // larger.
          if(i>=index)
          {
            nodeTexts[i] = nodeTexts[i+1];
            expanded[i] = expanded[i+1];
            nodeRefs[i] = nodeRefs[i+1];
            // Copying up to the larger of the two leaf counts overwrites every leaf slot that
            // either node used, so no leftover entries of the removed node remain under the moved
            // node's index.
            int maxleaves = leaves[i]>leaves[i+1]?leaves[i]:leaves[i+1];
            
            for(int j=0; j<maxleaves; j++)
            {
              leafTexts[i,j,0] = leafTexts[i+1,j,0];
              leafTexts[i,j,1] = leafTexts[i+1,j,1];
              leafImages[i,j] = leafImages[i+1,j];
              args[i,j] = args[i+1,j];
              disabled[i,j] = disabled[i+1,j];
              link[i,j] = link[i+1,j];
              
              // A null leaf reference is not copied, so the previous reference in that slot stays
              // in place.
              if(leafRefs[i+1,j] != null)
                leafRefs[i,j] = leafRefs[i+1,j];
            }        
            leaves[i] = leaves[i+1];
          }
        }
        //Update
        nodeCount--;
        // Colors, scroll range and expanded flags in the native control are pushed again because
        // every node after the removed one now has a new index.
        UpdateDisabledLeaves();
        UpdateLinkLeaves();
        UpdateScroll();
        UpdateExpanded();
        // Removing lines can shrink ScrollSteps below the current Scroll; clamping keeps the first
        // visible line inside the tree.
        if(Scroll > ScrollSteps)
          Scroll = ScrollSteps;
        OnScrollStepsChanged();
      }
      
      
      /// <summary>
      /// Adds a new leaf.
      /// </summary>
      /// <param name="leftString">Text on the left side</param>
      /// <param name="image">Path of the image file (14x14 pixels, BMP format)</param>
      /// <param name="arg">A custom object that can be used to convey information</param>
      public void AddLeafImage(string leftString, string image, object arg)
      {
        AddLeafImage(leftString,image,arg,null);
      }
      
      /// <summary>
      /// Adds a new leaf.
      /// </summary>
      /// <param name="leftString">Text on the left side</param>
      /// <param name="image">Path of the image file (14x14 pixels, BMP format)</param>
      /// <param name="arg">A custom object that can be used to convey information</param>
      /// <param name="reference">A custom object reference that can be used when writing <code>GetLeafIndex</code></param>
      public void AddLeafImage(string leftString, string image, object arg, object reference)
      {
        // Without a node index the leaf goes to the last added node; with no nodes this passes -1
        // and the array access fails.
        AddLeafImage(leftString,image,arg,reference,nodeCount-1);
      }

      /// <summary>
      /// Adds a new leaf.
      /// </summary>
      /// <param name="leftString">Text on the left side</param>
      /// <param name="image">Path of the image file (14x14 pixels, BMP format)</param>
      /// <param name="arg">A custom object that can be used to convey information</param>
      /// <param name="reference">A custom object reference that can be used when writing <code>GetLeafIndex</code></param>
      /// <param name="index">The index of the node to which this leaf is added</param>
      public void AddLeafImage(string leftString, string image, object arg, object reference, int index) 
      {
        // The native call comes first so that on failure the managed arrays are left unchanged and
        // stay in step with the native tree.
        if(CppExternal.CppAddLeafImage (cppControl, leftString, image, index) == 0)
          throw new InvalidOperationException("Could not add node");
        // leaves[index] is the next free slot; it is read here before being incremented on the
        // following lines.
        args[index,leaves[index]] = arg;
        leafTexts[index,leaves[index],0] = leftString;
        leafImages[index,leaves[index]] = image;
        leafRefs[index,leaves[index]] = reference;
        leaves[index]++;

        // A leaf under a collapsed node adds no visible line, so TotalLines only grows when the
        // node is expanded.
        if(expanded[index])
          TotalLines += 1;              // Update line height
          
        UpdateEnabledOnScreen();
        OnScrollStepsChanged();
      }
      
      /// <summary>
      /// Adds a new leaf.
      /// </summary>
      /// <param name="leftString">Text on the left side</param>
      /// <param name="rightString">Text on the right side. rightText can be null if only one column.</param>
      /// <param name="arg">A custom object that can be used to convey information</param>
      public void AddLeaf(string leftString, string rightString, object arg) 
      {
        AddLeaf(leftString, rightString, arg, null);
      }

      /// <summary>
      /// Adds a new leaf.
      /// </summary>
      /// <param name="leftString">Text on the left side</param>
      /// <param name="rightString">Text on the right side. rightText can be null if only one column.</param>
      /// <param name="arg">A custom object that can be used to convey information</param>
      /// <param name="reference">A custom object reference that can be used when writing <code>GetLeafIndex</code></param>
      public void AddLeaf(string leftString, string rightString, object arg, object reference) 
      {
        AddLeaf(leftString, rightString, arg, reference, nodeCount-1);
      }

      /// <summary>
      /// Adds a new leaf.
      /// </summary>
      /// <param name="leftString">Text on the left side</param>
      /// <param name="rightString">Text on the right side. rightText can be null if only one column.</param>
      /// <param name="arg">A custom object that can be used to convey information</param>
      /// <param name="reference">A custom object reference that can be used when writing <code>GetLeafIndex</code></param>
      /// <param name="index">The index of the node to which this leaf is added</param>
      public void AddLeaf(string leftString, string rightString, object arg, object reference, int index) 
      {
        if(CppExternal.CppAddLeaf (cppControl, leftString, rightString, index) == 0)
          throw new InvalidOperationException("Could not add node");
        args[index,leaves[index]] = arg;
        leafTexts[index,leaves[index],0] = leftString;
        leafTexts[index,leaves[index],1] = rightString;
        leafRefs[index,leaves[index]] = reference;
        leaves[index]++;

        if(expanded[index])
          TotalLines += 1;              // Update line height
        
        UpdateEnabledOnScreen();      
        OnScrollStepsChanged();
      }


      /// <summary>
      /// Removes a leaf
      /// </summary>
      /// <param name="leafIndex">The index of the leaf to remove</param>
      /// <param name="nodeIndex">The index of the node that has this leaf</param>
      public void RemoveLeaf(int leafIndex, int nodeIndex) 
      {
        if(CppExternal.CppRemoveLeaf (cppControl, leafIndex, nodeIndex) == 0)
          throw new InvalidOperationException("Could not remove leaf");

        // Update
        for(int i=0; i<leaves[nodeIndex]-1; i++)
        {
          if(i>=leafIndex)
          {
            args[nodeIndex,i] = args[nodeIndex,i+1];
            leafTexts[nodeIndex,i,0] = leafTexts[nodeIndex,i+1,0];
            leafTexts[nodeIndex,i,1] = leafTexts[nodeIndex,i+1,1];
            leafRefs[nodeIndex,i] = leafRefs[nodeIndex,i+1];
            leafImages[nodeIndex,i] = leafImages[nodeIndex,i+1];
            disabled[nodeIndex,i] = disabled[nodeIndex,i+1];
            link[nodeIndex,i] = link[nodeIndex,i+1];
          }
        }

        leaves[nodeIndex]--;
        disabled[nodeIndex,leaves[nodeIndex]] = false;
        link[nodeIndex,leaves[nodeIndex]] = false;
        
        // Update line height
        if(expanded[nodeIndex])
          TotalLines -= 1;
        
        UpdateDisabledLeaves();
        UpdateLinkLeaves();
        
        UpdateEnabledOnScreen();
        OnScrollStepsChanged();
      }
      
      
      /// <summary>
      /// Sets the text of a node
      /// </summary>
      /// <param name="index">The node index</param>
      /// <param name="text">Text on left side</param>
      /// <param name="rightText">Text on right side. Can be null</param>
      public void SetNodeText (int index, string text, string rightText) 
      {
        if(CppExternal.CppSetNodeText (cppControl, index, text, rightText) == 0)
            throw new InvalidOperationException("Could not set node text");
        nodeTexts[index] = text;
      }
      
    
      /// <summary>
      /// Removes all nodes and their leaves
      /// </summary>
      public void Clear() 
      {
        // Fresh arrays replace the old ones instead of clearing them, so no entry of a previous
        // tree survives; nodeRefs, leafRefs and leafImages are kept.
        nodeCount = 0;
        expanded = new bool[maxNodesAlloc];        
        leaves = new int[maxNodesAlloc];
        args = new object[maxNodesAlloc,maxLeavesAlloc];
        disabled = new bool[maxNodesAlloc,maxLeavesAlloc];
        link = new bool[maxNodesAlloc,maxLeavesAlloc];
        nodeTexts = new string[maxNodesAlloc];
        leafTexts = new string[maxNodesAlloc,maxLeaves,2];
        storedActive = -1;
        // activeAt of -1 means no highlighted line, matching the value passed to the native
        // control when the control loses focus.
        disabledOnScreen = new bool[maxTotalLines];
        TotalLines=0;
        activeAt = -1;

        if(CppExternal.CppClear (cppControl) == 0)
          throw new InvalidOperationException("Could not clear a tree view");
      }
      
      
      /// <summary>
      /// Sets the texts on both sides of a leaf.
      /// </summary>
      /// <param name="nodeIndex">The index of the node</param>
      /// <param name="leafIndex">The index of the leaf</param>
      /// <param name="leftText">Text on the left side</param>
      /// <param name="rightText">Text on the right side. rightText can be null if only one column.</param>
      /// <param name="boldFace">Display bold text (left side), if true</param>
      public void SetLeafText(int nodeIndex, int leafIndex, string leftText, string rightText, bool boldFace)
      {
        // The native side takes the bold flag as an int, 1 for bold and 0 for normal.
        int bold = 0;
        if(boldFace)
          bold = 1;
        if(CppExternal.CppSetLeafText(cppControl, nodeIndex, leafIndex, leftText, rightText, bold) == 0)
          throw new InvalidOperationException("Could not add node");
        leafTexts[nodeIndex,leafIndex,1] = rightText;
        leafTexts[nodeIndex,leafIndex,0] =leftText;
      }
      
    
      /// <summary>
      /// Sets the texts on both sides of a leaf. Non-bold texts are used.
      /// </summary>
      /// <param name="nodeIndex">The index of the node</param>
      /// <param name="leafIndex">The index of the leaf</param>
      /// <param name="leftText">Text on the left side</param>
      /// <param name="rightText">Text on the right side. rightText can be null if only one column.</param>
      public void SetLeafText(int nodeIndex, int leafIndex, string leftText, string rightText)
      {
        SetLeafText(nodeIndex, leafIndex, leftText, rightText, false);
      }

      /// <summary>
      /// Sets the left text of a leaf and the image
      /// </summary>
      /// <param name="nodeIndex">The index of the node</param>
      /// <param name="leafIndex">The index of the leaf</param>
      /// <param name="leftText">Text on the left side</param>
      /// <param name="image">Path of the image file (14x14 pixels, BMP format)</param>
      public void SetLeafImage(int nodeIndex, int leafIndex, string leftText, string image)
      {
        if(CppExternal.CppSetLeafImage(cppControl, nodeIndex, leafIndex, leftText, image) == 0)
          throw new InvalidOperationException("Could not set the leaf image");
        leafImages[nodeIndex,leafIndex] = image;
      }


      /// <summary>
      /// Sets whether a leaf is enabled or disabled
      /// </summary>
      /// <param name="nodeIndex">The index of the node</param>
      /// <param name="leafIndex">The index of the leaf</param>
      /// <param name="enabled">Whether this leaf is enabled or disabled. The current value
      /// is retrieved by reading the Enabled property</param>
      public void SetLeafEnabled(int nodeIndex, int leafIndex, bool enabled)
      {
        // Disabled state lives only on the managed side; the native control sees it as a leaf
        // color and through disabledOnScreen.
        disabled[nodeIndex,leafIndex] = !enabled;
        UpdateEnabledOnScreen();
        // UpdateLinkLeaves runs after UpdateDisabledLeaves so that link color overrides the normal
        // or disabled color for link leaves.
        UpdateDisabledLeaves();
        UpdateLinkLeaves();
      }


      /// <summary>
      /// Sets whether a leaf is a link or not
      /// </summary>
      /// <param name="nodeIndex">The index of the node</param>
      /// <param name="leafIndex">The index of the leaf</param>
      /// <param name="link">Whether this leaf is a link or not</param>
      public void SetLeafLink(int nodeIndex, int leafIndex, bool link)
      {
        this.link[nodeIndex,leafIndex] = link;
        UpdateLinkLeaves();
      }

      /// <summary>
      /// Returns the index of a node.
      /// </summary>
      /// <param name="nodeRef">The node reference</param>
      /// <returns>The index, or -1 if not found</returns>
      public int GetNodeIndex(object nodeRef)
      {
        // References are compared by identity, not by Equals, so only the very object passed to
        // AddNode is found.
        int index = -1;
        for(int i=0; i<nodeCount; i++)
        {
          if(nodeRef == nodeRefs[i])
          {
            index = i;
            break;
          }
        }
        return index;
      }
      
      /// <summary>
      /// Returns the index of a leaf.
      /// </summary>
      /// <param name="nodeIndex">The index of the node that has this leaf</param>
      /// <param name="leafRef">The leaf reference</param>
      /// <returns>The index, or -1 if not found</returns>
      public int GetLeafIndex(int nodeIndex, object leafRef)
      {
        int index = -1;
        for(int i=0; i<leaves[nodeIndex]; i++)
        {
          if(leafRef == leafRefs[nodeIndex,i])
          {
            index = i;
            break;
          }
          
        }
        return index;
      }
      
      /// <summary>
      /// Updates the color of disabled leaves
      /// </summary>
      private void UpdateDisabledLeaves()
      {          
        for(int i = 0; i < nodeCount; i++)
        {
          for(int j = 0; j < leaves[i]; j++)
          {
            // Colors are passed to native code as 24-bit RGB; the mask drops the alpha byte, e.g.
            // 0xFF336699 becomes 0x336699.
            int tempcol = 0;
            // Every leaf color is set here, which overwrites link colors; callers run
            // UpdateLinkLeaves afterwards to restore them.
            if(disabled[i,j] == false)
            {
              System.Drawing.Color normalcolor = NormalForeColor;
              tempcol = normalcolor.ToArgb() & 0x00FFFFFF;
            }
            else
              tempcol = DisabledForeColor.ToArgb() & 0x00FFFFFF;
            
            if(CppExternal.CppSetLeafColor(cppControl, i, j, tempcol) == 0)
              throw new InvalidOperationException("Could not set leaf color");
          }
        }
      }
      
      /// <summary>
      /// Standard property.
      /// Gets the color of the font for normal text,
      /// or sets the color of the font for normal text and updates the tree view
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
          UpdateDisabledLeaves();
        }
      }
      
      public override string ImageName
      {
        get
        {
          return base.ImageName;
        }
        set
        {                
          base.ImageName=value;
        }
      }
      
      public override string ImageScheme
      {
        get
        {
          return base.ImageScheme;
        }
        set
        {
          base.ImageScheme = value;
          // Only "DAY" and "NIGHT" switch the native scheme; any other value is stored in the base
          // but not passed on.
          switch(value)
          {
            case("DAY"):
              if(CppExternal.CppSetImageSchemeDay(cppControl) == 0)
                throw new InvalidOperationException("Could not Set Image Scheme Day");
              break;
            case("NIGHT"):
              if(CppExternal.CppSetImageSchemeNight(cppControl) == 0)
                throw new InvalidOperationException("Could not Set Image Scheme Night");
              break;
            default:
              break;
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
      
      public override int ActiveElementWidth 
      {get {return base.ActiveElementWidth;}
        set
        {
          base.ActiveElementWidth = value;
          // The first argument 0xffff is passed as given; the same call with 0x0 and width 0 is
          // used elsewhere to remove the border.
          if(CppExternal.CppSetBorder(cppControl, 0xffff, ActiveElementWidth, ActiveElementColor.ToArgb() & 0x00ffffff, ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
            throw new InvalidOperationException("Could not set border of C++ CppTreeView2 control");
        }
      }
      
      public override Color ActiveElementColor 
      {get {return base.ActiveElementColor;}
        set
        {
          base.ActiveElementColor = value;
          if(CppExternal.CppSetBorder(cppControl, 0xffff, ActiveElementWidth, ActiveElementColor.ToArgb() & 0x00ffffff, ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
            throw new InvalidOperationException("Could not set border of C++ CppTreeView2 control");
        }
      }
      
      
      public override Color DisabledForeColor 
      {
        get 
        {
          return base.DisabledForeColor;
        }
        set 
        {
          base.DisabledForeColor = value;
          UpdateDisabledLeaves();
        }
      }
      
      /// <summary>
      /// Color of links in the tree view.
      /// Can only assign a value, cannot get a value.
      /// Updates the tree view
      /// </summary>
      public Color LinkColor
      {
        set 
        {
          linkColor = value;
          UpdateLinkLeaves();
        }
      }      
    
      /// <summary>
      /// Updates the color of links
      /// </summary>
     private void UpdateLinkLeaves()
      {          
        for(int i = 0; i < nodeCount; i++)
        {
          for(int j = 0; j < leaves[i]; j++)
          {
            if(link[i,j] == true)
            {
              int tempcol = linkColor.ToArgb() & 0x00FFFFFF;
            
              if(CppExternal.CppSetLeafColor(cppControl, i, j, tempcol) == 0)
                throw new InvalidOperationException("Could not set leaf color");
            }
          }
        }
      }
      
      
      #endregion Public functions
      
      
      #region Private functions
      
      /// <summary>
      /// Event handler when something is clicked on the control
      /// </summary>
      private void CppTreeView2_Click(object sender, System.EventArgs e) 
      {

        // Click detected so now set action on screen
        int lineAtMouse = ((System.Windows.Forms.MouseEventArgs)e).Y / CppControlStyle.LineHeight + Scroll;
        bool clickedOnNode = false;
        bool clickedOnLeaf = false;
        int nodeIndex = 0;
        int leafIndex = 0;
        bool disabledLeaf = false;          

        int line = 0;
        // Lines are counted the same way they are drawn: one per node, then one per leaf only for
        // an expanded node.
        for(int i=0; i<nodeCount; i++)
        {
          if(line == lineAtMouse)
          {
            clickedOnNode = true;
            nodeIndex = i;
            break;
          }
          line ++;
          if(expanded[i])
          {
            for(int j=0; j<leaves[i]; j++)
            {
              if(line == lineAtMouse)
              {
                clickedOnLeaf = true;
                nodeIndex = i;
                leafIndex = j;
                disabledLeaf = disabled[i,j];
                break;
              }
              line ++;
            }
            if(clickedOnLeaf)
              break;
          }
        }


        // Node was clicked
        if(clickedOnNode)
        {
          // Collapse all others
          if(expanded[nodeIndex] == false)
          {
            for(int i=0; i<nodeCount; i++)
              expanded[i] = false;
          }
          // Invert
	        expanded[nodeIndex] = !(expanded[nodeIndex]);

          // Update line height
          TotalLines = (expanded[nodeIndex]?nodeCount+leaves[nodeIndex]:TotalLines-leaves[nodeIndex]);
          UpdateExpanded();
          // Collapsing can shrink ScrollSteps below Scroll; clamping keeps the view inside the
          // tree.
          if(Scroll > ScrollSteps)
            Scroll = ScrollSteps;

          // The node is made active before the scroll is adjusted, so activeAt is computed from
          // the clamped Scroll.
          SetNodeActive(nodeIndex);
          UpdateEnabledOnScreen();
          OnScrollStepsChanged();
          // After expanding, the view is scrolled so the newly shown leaves can be seen.
          if(expanded[nodeIndex])
            ScrollWhenLinesAdded(leaves[nodeIndex]);
        }

        // Leaf was clicked
        else if(clickedOnLeaf)
        {
          // A disabled leaf is never highlighted, but LeafClick is still raised with disabledLeaf
          // set so handlers can react to it.
          if(disabledLeaf == false)
            SetLeafActive(nodeIndex, leafIndex);

          if(LeafClick != null)
          {
            // The args are passed as plain EventArgs through System.EventHandler; handlers must
            // cast to LeafClickEventArgs.
            LeafClickEventArgs e2 = new LeafClickEventArgs();
            e2.UserObject = args[nodeIndex,leafIndex];
            e2.Line = lineAtMouse;
            e2.NodeUserObject = nodeRefs[nodeIndex];              
            e2.disabledLeaf = disabledLeaf;
            LeafClick(this,e2);
          }
        }
      }
      
      
      /// <summary>
      /// Set the active line to a node
      /// </summary>
      private void SetNodeActive(int index) 
      {
        // Set the active node
        int activeline = -1 * Scroll;
        for(int i=0; i<index; i++)
        {
          int lines = expanded[i] ? leaves[i]+1 : 1;
          activeline += lines;
        }
        activeAt = activeline;		
        if(CppExternal.CppSetActiveLine(cppControl, activeAt)==0)
          throw new InvalidOperationException("Could not set active line of C++ CppTreeView2 control");
        if(!IsActive)
          IsActive = true;
      }

    
      /// <summary>
      /// Set the active line to a leaf
      /// </summary>
      /// <param name="nodeIndex">The node index of the leaf</param>
      /// <param name="leafIndex">The leaf index</param>
      public void LeafActive(int nodeIndex, int leafIndex)
      {
        // If the active line is outside the view CheckBounds scrolls, and the line is set again so
        // activeAt matches the new Scroll.
        SetLeafActive(nodeIndex, leafIndex);        
        if(CheckBounds())
          SetLeafActive(nodeIndex, leafIndex);
      }
      
      /// <summary>
      /// Set the active line to a leaf
      /// </summary>
      private void SetLeafActive(int nodeIndex, int leafIndex) 
      {
        int activeline = -1 * Scroll;
        for(int i=0; i<nodeIndex; i++)
        {
          int lines = expanded[i] ? leaves[i]+1 : 1;
          activeline += lines;
        }
        
        // Node counts as a line
        activeline += (1+leafIndex);
        
        activeAt = activeline;            
        if(CppExternal.CppSetActiveLine(cppControl, activeAt)==0)
          throw new InvalidOperationException("Could not set active line of C++ CppTreeView2 control");
        if(!IsActive)
          IsActive = true;
      }
      
      /// <summary>
      /// Checks the bounds of the active element and scrolls the control 
      /// to show the active element
      /// </summary>
      /// <returns>True if scrolling took place</returns>
      private bool CheckBounds() {
        
        int tempscroll = 0;

        // lineHeight counts visible lines, so valid activeAt values run from 0 to lineHeight-1;
        // e.g. activeAt 12 with 10 lines scrolls by 3 and leaves activeAt at 9.
        if(activeAt >= lineHeight) {
        // Scroll downwards
          tempscroll = activeAt+1-lineHeight;
        }
        else if(activeAt < 0) {
        // Scroll upwards
          tempscroll = activeAt;
        }
        if(tempscroll != 0) {
          activeAt -= tempscroll;
          Scroll += tempscroll;
        }
        // Returns true only when Scroll changed.
        return(tempscroll == 0 ? false : true);
      }
      
      
      /// <summary>
      /// Updates the array that holds the enabled state of lines on screen
      /// </summary>
      private void UpdateEnabledOnScreen() 
      {
        // One entry per tree line in display order, indexed by absolute line from 0, not by
        // visible line.
        int index=0;

        for(int i=0; i<nodeCount; i++)
        {
          disabledOnScreen[index++] = false;
          if(expanded[i]) 
          {
            for(int j=0; j<leaves[i]; j++)
              disabledOnScreen[index++] = disabled[i,j];
          }
        }

      }
      
      
      /// <summary>
      /// Collapses all nodes
      /// </summary>
      public void CollapseAll()
      {
        for(int i=0; i<nodeCount; i++)
          SetExpandedState(i,false);
      }
      
      /// <summary>
      /// Expands a node
      /// </summary>
      /// <param name="node">The node index</param>
      public void Expand(int node)
      {
        SetExpandedState(node,true);
      }

      /// <summary>
      /// Collapses a node
      /// </summary>
      /// <param name="node">The node index</param>
      public void Collapse(int node)
      {
        SetExpandedState(node,false);
      }
      
      
      /// <summary>
      /// Sets the expanded state of a node
      /// </summary>
      private void SetExpandedState(int node, bool state)
      {
        // Returning early when nothing changes keeps TotalLines from being adjusted twice for the
        // same node.
        if(state == expanded[node])
          return;
            
        expanded[node] = state;

        // Only this node's leaves change the count, unlike a click, which collapses all others.
        TotalLines = (expanded[node]?TotalLines+leaves[node]:TotalLines-leaves[node]);

        // Clamped before the native control is updated so the visible area sent there is within
        // range.
        Scroll = (Scroll > ScrollSteps ? ScrollSteps : Scroll);

        UpdateExpanded();
        UpdateScroll();
        OnScrollStepsChanged();
      }

      
      /// <summary>
      /// Updates all expanded states in C++ code
      /// </summary>
      private void UpdateExpanded()
      {
        for(int i = 0; i < nodeCount; i++)
        {
          if(expanded[i] == true)
          {
            if(CppExternal.CppSetExpanded (cppControl, i, 1) == 0)
              throw new InvalidOperationException("Could not set expanded of C++ CppTreeView2 control");
          }
          else
          {
              if(CppExternal.CppSetExpanded (cppControl, i, 0) == 0)
                throw new InvalidOperationException("Could not set expanded of C++ CppTreeView2 control");
          }                
        }
      }


      
      /// <summary>
      /// Update the scrolling of the tree view
      /// </summary>
      protected override void UpdateScroll()
      {        
        // Update scrolling
        if(CppExternal.CppSetVisibleArea(cppControl,Scroll,Height/CppControlStyle.LineHeight+1)==0)
          throw new InvalidOperationException("Could not set visible area of C++ CppTreeView2 control");
        
        UpdateEnabledOnScreen();
      }
      
      
      /// <summary>
      /// Called from the event when this CppControl looses focus
      /// </summary>
      private void CppTreeView2_LostActive(object sender, System.EventArgs e) 
      {
        // The active line is kept while inactive so GotActive can restore it; -1 tells the native
        // control to show no highlight.
        storedActive = activeAt;
        activeAt = -1;

        if(CppExternal.CppSetActiveLine(cppControl, activeAt)==0)
          throw new InvalidOperationException("Could not set active line of C++ CppTreeView2 control");
      }
      
      
      /// <summary>
      /// Called from the event when this CppControl gets focus
      /// </summary>
      private void CppTreeView2_GotActive(object sender, System.EventArgs e) 
      {
        // Only restores when no line was set meanwhile, so a line chosen while inactive is not
        // replaced by the stored one.
        if(activeAt == -1)
          activeAt = storedActive;
        if(CppExternal.CppSetActiveLine(cppControl, activeAt)==0)
          throw new InvalidOperationException("Could not set active line of C++ CppTreeView2 control");
      }
      
      
      /// <summary>
      /// Gets the text for a line. Is called when something is to be writting to screen
      /// </summary>
      /// <param name="lineNumber">The line number</param>
      /// <param name="position">The position to write at</param>
      public override string GetTextLine(int lineNumber, int position) 
      {
        
        bool isNode = false;
        bool isLeaf = false;
        
        int nodeIndex = 0;
        int leafIndex = 0;


        // Find out what node or leaf this line belongs to
        int offsetline = lineNumber + Scroll;
        int line = 0;
        for(int i=0; i<nodeCount; i++)
        {
          if(line == offsetline)
          {
            isNode = true;
            nodeIndex = i;
            break;
          }
          line ++;
          if(expanded[i])
          {
            for(int j=0; j<leaves[i]; j++)
            {
              // A disabled leaf still takes a line, so it is matched like any other leaf.
              if(line==offsetline)
              {
                isLeaf = true;
                nodeIndex = i;
                leafIndex = j;
                break;
              }
              line ++;
            }
            if(isLeaf)
              break;
          }
        }
               
        string text;
        if(isNode)
        {
          // Positions up to 15 are the expander column, showing "-" for an expanded node and "+"
          // for a collapsed one.
          if(position > 15)
            text = nodeTexts[nodeIndex];
          else
            text = (expanded[nodeIndex]?"-":"+");
        }
        else
        {
          // Positions below 100 return the left column text, others the right column, which may be
          // null.
          if(position < 100)
            text = leafTexts[nodeIndex,leafIndex,0];
          else
            text = leafTexts[nodeIndex,leafIndex,1];
        }

        return(text);
      }
      
    
      /// <summary>
      /// Updates the height of
      /// the window, in term of lines, when the
      /// size of the window has been changed
      /// </summary>
      private void CppTreeView2_Resize(object sender, System.EventArgs e) 
      {
        // Kept in whole lines; CheckBounds uses it as the number of visible lines.
        lineHeight = Height/CppControlStyle.LineHeight;
      }

      /// <summary>
      /// Invoked when a leaf is clicked
      /// </summary>
      public event System.EventHandler LeafClick;

      /// <summary>
      /// For storing click data in tree view.
      /// UserObject is there to hold the object specified when calling AddLeaf/AddLeafImage
      /// Line is the line number clicked on (0-based)
      /// NodeUserObject is there to hold the node the user clicked on
      /// </summary>
      public class LeafClickEventArgs: EventArgs 
      {
        public object UserObject;
        public int Line;
        public object NodeUserObject;
        public bool disabledLeaf;
      }
      #endregion Private functions
      
    } // CppTreeView2
    
  /***************************************************************************/
  
  /// <summary>
  /// This class implements a controller for the x-axis.
  /// This class is used to set the appropriate markLines
  /// vertical lines and their names on the y-axis
  /// </summary>
    public class CppXAxis: CppControl
    {
      private bool disposed;

      private string smileyNeutralImageId = "";
      private string smileyUnhappyImageId = "";
      private string smileyExcludeImageId = "";
      private string smileyNeutralImageName = "";
      private string smileyUnhappyImageName = "";
      private string smileyExcludeImageName = "";
      private string imageScheme = "";
      private string imageVariant = "";

      public CppXAxis(System.Windows.Forms.Form parent): base(parent) 
      {
          // The normal creation
        if(CppExternal.CppCreateControl(hWndParent,"BasicEnvCppXAxis", out cppControl) == 0)
          throw new InvalidOperationException("Could not create C++ X-axis control");
      
        // Create the one and only C++ output control that we can use
        InitializeInput();

        // Event handlers. These must be set after the InitializeInput calls
        this.GotActive += new System.EventHandler(this.CppXAxis_GotActive);
        this.LostActive += new System.EventHandler(this.CppXAxis_LostActive);
        
      }

      /// <summary>
      /// Called when object is to be removed from memory.
      /// Releases the memory assigned to this object,
      /// and removes the event handler
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if(disposed)
          return;
    
        lock(this)
        {
            // Event handlers
            if(disposing)
            {
              this.GotActive -= new System.EventHandler(this.CppXAxis_GotActive);
              this.LostActive -= new System.EventHandler(this.CppXAxis_LostActive);
            }
            disposed=true;
            base.Dispose (disposing);
        }
      }
      
      public CppXAxis(CppControl parent): base(parent) 
      {
        // The normal creation
        if(CppExternal.CppCreateControl(hWndParent,"BasicEnvCppXAxis", out cppControl) == 0)
        throw new InvalidOperationException("Could not create C++ X-axis control");
      
        // Create the one and only C++ output control that we can use
        InitializeInput();

        // Event handlers. These must be set after the InitializeInput calls
        this.GotActive += new System.EventHandler(this.CppXAxis_GotActive);
        this.LostActive += new System.EventHandler(this.CppXAxis_LostActive);        
      }      

    
      /// <summary>
      /// Sets the appropriate details.
      /// </summary>
      /// <param name="tickmarks">ImageSlices kHz/div</param>
      /// <param name="tickHeight">The height of one tick</param>
      /// <param name="tickWidth">The width of one tick</param>
      /// <param name="marginLeft">The start and stop margins in number of y-axis ticks</param>
      public void SetXAxis(string tickmarks, int tickHeight, int tickWidth, int marginLeft)
      {
        // marginLeft is passed twice, so start and stop margins are always equal.
        if(CppExternal.CppSetXAxis(cppControl, tickmarks, tickHeight, tickWidth, marginLeft, marginLeft) == 0)
          throw new InvalidOperationException("Could not set C++ CppXAxis control");
      }
      
      
      /// <summary>
      /// Sets the Graph number and the status in CppXAxes
      /// </summary>
      /// <param name="status">The status values</param>
      /// <param name="number">The count of data</param>
      /// <param name="graphNumber">The graph number</param>
      public void SetStatus(int[] status, int number, int graphNumber)
      {
        if(CppExternal.CppSetStatus(cppControl, status, number, graphNumber)==0)     
              throw new InvalidOperationException("Could not set graph status of C++ CppSpectrum control");
      }


    
      /// <summary>
      /// Called from the event when this CppControl gets focus
      /// </summary>
      private void CppXAxis_GotActive(object sender, System.EventArgs e) 
      {
        // On focus the border is drawn with the active width and color; LostActive sends width 0
        // to remove it.
        if(CppExternal.CppSetBorder(cppControl, 0xffff, ActiveElementWidth, ActiveElementColor.ToArgb() & 0x00ffffff, ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
          throw new InvalidOperationException("Could not set border of C++ CppYAxis control");
      }

    
    
      /// <summary>
      /// Called from the event when this CppControl looses focus
      /// </summary>
      private void CppXAxis_LostActive(object sender, System.EventArgs e) 
      {
        if(CppExternal.CppSetBorder(cppControl, 0x0, 0, ActiveElementColor.ToArgb() & 0x00ffffff, ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
          throw new InvalidOperationException("Could not set border of C++ CppYAxis control");
      }
      
      
    
      /// <summary>
      /// Gets or sets a neutral smiley image name
      /// </summary>          
      public string SmileyNeutralImageName
      {
        get
        {
          return(smileyNeutralImageName);
        }
        set
        {
          smileyNeutralImageName = value;
          UpdateNeutralImage();
        
        }
      }
      /// <summary>
      /// Gets or sets an unhappy smiley image name
      /// </summary>          
      public string SmileyUnhappyImageName
      {
        get
        {
          return(smileyUnhappyImageName);
        }
        set
        {
          smileyUnhappyImageName = value;
          UpdateUnhappyImage();
        
        }
      }
      /// <summary>
      /// Gets or sets an exclude image name
      /// </summary>          
      public string SmileyExcludeImageName
      {
        get
        {
          return(smileyExcludeImageName);
        }
        set
        {
          smileyExcludeImageName = value;
          UpdateExcludeImage();
        
        }
      }

      
      /// <summary>
      /// Gets or sets the current image scheme.
      /// </summary>
      public override string ImageScheme
      {
        get
        {
          return(imageScheme);
        }
        set
        {
          imageScheme = value;
          UpdateNeutralImage();
          UpdateUnhappyImage();
          UpdateExcludeImage();
        }
      }
    
      /// <summary>
      /// Gets or sets the current image variant.
      /// </summary>
      public override string ImageVariant
      {
        get
        {
          return(imageVariant);
        }
        set
        {
          imageVariant = value;
          UpdateNeutralImage();
          UpdateUnhappyImage();
          UpdateExcludeImage();
        }
      }

      /// <summary>
      /// Updates C++ code with the appropriate neutral smiley image name
      /// </summary>
      private void UpdateNeutralImage() 
      {
        string imagename = smileyNeutralImageName;
        // The id is built as name, optional "_" plus variant, then "_" plus scheme; e.g. name
        // "ok", variant "big", scheme "DAY" gives "ok_big_DAY".
        if(imageVariant != "")
          imagename += "_" + imageVariant;
        imagename += "_" + imageScheme;
        // Nothing is sent until both a name and a scheme are set, so setting them in either order
        // works and the stored id only changes when sent.
        if(smileyNeutralImageName != "" && imageScheme != "")
        {
          SetSmileyId(CppExternal.StatusCategory.yellow, imagename);
          smileyNeutralImageId = imagename;
        }
      }
      
      /// <summary>
      /// Updates C++ code with the appropriate unhappy smiley image name
      /// </summary>
      private void UpdateUnhappyImage() 
      {
        string imagename = smileyUnhappyImageName;
        if(imageVariant != "")
          imagename += "_" + imageVariant;
        imagename += "_" + imageScheme;
        if(smileyUnhappyImageName != "" && imageScheme != "")
        {
          SetSmileyId(CppExternal.StatusCategory.red, imagename);
          smileyUnhappyImageId = imagename;
        }
      }

      /// <summary>
      /// Updates C++ code with the appropriate exclude image name
      /// </summary>
      private void UpdateExcludeImage() 
      {
        string imagename = smileyExcludeImageName;
        if(imageVariant != "")
          imagename += "_" + imageVariant;
        imagename += "_" + imageScheme;
        if(smileyExcludeImageName != "" && imageScheme != "")
        {
          SetSmileyId(CppExternal.StatusCategory.exclude, imagename);
          smileyExcludeImageId = imagename;
        }
      }
      
      /// <summary>
      /// Gets current smiley neutral image identifier.
      /// </summary>
      public string SmileyNeutralImageId 
      {
        get
        {
          return(smileyNeutralImageId);
        }
      }

      /// <summary>
      /// Gets current smiley unhappy image identifier.
      /// </summary>
      public string SmileyUnhappyImageId
      {
        get
        {
          return(smileyUnhappyImageId);
        }
      }

      /// <summary>
      /// Gets current smiley exclude image identifier.
      /// </summary>
      public string SmileyExcludeImageId
      {
        get
        {
          return(smileyExcludeImageId);
        }
      }

      /// <summary>
      /// Sets the smiley image id of the Xaxis
      /// </summary>
      /// <param name="category">The which kind of image</param>
      /// <param name="imageID">identifier which is simply the base file name
      /// the BMP and GIF extensions. Can be null for no image</param>
      private void SetSmileyId(CppExternal.StatusCategory category, string imageID) 
      {

        // Smiley id shall _not_ contain ranking variant
        string imagen = null;
        if(imageID != null && imageID.Length > 0)
        {
          imagen = imageID;
          // Everything from the first underscore on is removed, so "ok_big_DAY" is sent as "ok";
          // if that leaves an empty string, null is sent instead. Null or empty input also sends
          // null.
          int index = imagen.IndexOf("_");
          if(index >= 0)
            imagen = ("" == imagen.Remove(index, imagen.Length-index) ? null : imagen.Remove(index, imagen.Length-index));
        }
        if(CppExternal.CppSetSmileyImageID(cppControl, (int)category, imagen) == 0)
          throw new InvalidOperationException("Could not set image of CppXAxis control");
      }
      

      
      /// <summary>
      /// Sets the appropriate details.
      /// </summary>
      /// <param name="tickmarks">ImageSlices kHz/div</param>
      /// <param name="tickHeight">The height of one tick</param>
      /// <param name="tickWidth">The width of one tick</param>
      public void SetXAxis(string tickmarks, int tickHeight, int tickWidth)
      {
        // A left margin of 15 is the default, used for both margins.
        SetXAxis(tickmarks, tickHeight, tickWidth, 15);
      }
    
      /// <summary>
      /// Sets the appropriate details.
      /// </summary>
      /// <param name="tickmarks">ImageSlices kHz/div</param>
      public void SetXAxis(string tickmarks)
      {
        // Defaults are tick height 8, tick width 1 and margin 15.
        SetXAxis(tickmarks, 8, 1, 15);
      }
  } // CppXAxis
}
