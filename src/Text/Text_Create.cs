/*
 * Builds one Rhino text entity per solve from a plane, a string, a size, an optional attribute and
 * a justification index, and wraps it in a GH_Text that is marked as a dot or not. Menu toggles
 * are stored as named boolean settings that GetValue and SetValue read and write.
 * BeforeSolveInstance reads the dot and mask settings once per solution, and SolveInstance applies
 * those cached values to every item. The font lives in a field that the menu's text box replaces.
 * The Enhanced Unicode toggle also switches a gate that is shared through GH_Text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using LegoPod;
using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Properties;
using LegoPod.Template_Components;
using Font = Rhino.DocObjects.Font;

namespace LegoPod.Text
{
  public class Text_Create : GH_Component_With_Reset
  {
    #region Public Constructors

    public Text_Create() : base("Create Text", "CreateText", "Creates Either TextDot or 3d-Text", Cats.Text)
    {
      // Courier New is the font until a name is typed into the menu's Font box and confirmed with
      // Return.
      font = new Font("Courier New");
    }

    #endregion Public Constructors

    #region Protected Properties

    /// <summary>
    /// Swaps with the dot setting; toggleHandler clears the icon cache on that toggle so the new
    /// image is drawn.
    /// </summary>
    protected override Bitmap Icon => GetValue(Resources.t_DotText, false) ? Resources.DOTEXT : Resources.TextCreate;

    #endregion Protected Properties

    #region Public Properties

    public override Guid ComponentGuid => new Guid("{CD4FC408-B955-46EA-AB76-8236E449A3E0}");
    public override GH_Exposure Exposure => Exposurium.Text;

    #endregion Public Properties

    #region Protected Methods

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);
      Menu_AppendSeparator(menu);
      // While dot mode is on, the on-screen and mask items are added disabled, because their
      // enabled argument is !Current.
      var Current = GetValue(Resources.t_DotText, false);
      Menu_AppendItem(menu, Resources.t_DotText, toggleHandler, Resources.DOTEXT, true, Current).ToolTipText =
        "Insert DotText";

      Menu_AppendSeparator(menu);
      Menu_AppendItem(menu, Resources.t_On_Screen, toggleHandler, Resources.film, !Current,
        GetValue(Resources.t_On_Screen, false)).ToolTipText = "On-Screen displaying";

      Menu_AppendItem(menu, EnableMAsk, toggleHandler, !Current, GetValue(EnableMAsk, false)).ToolTipText =
        "Enables Text background Mask";
      Menu_AppendSeparator(menu);
      Menu_AppendItem(menu, Resources.t_Enhanced_Unicode, toggleHandler, true,
        GetValue(Resources.t_Enhanced_Unicode, false)).ToolTipText = "Fixes UTF problems";
      Menu_AppendSeparator(menu);
      // The box starts with the current family name; autocomplete only suggests the listed names,
      // and any typed text is accepted.
      var tTxt = Menu_AppendTextItem((Menu_AppendItem(menu, "Font:").DropDown), font.FamilyName, keydown,
        null, true, 200, true);
      tTxt.AutoCompleteCustomSource.AddRange(new string[]
        { "Courier New", "Arial", "Courier", "Sans-Serif", "Arial Black", "Lucida Console", "Lucida", "Console", 
          "Lucida Sans", "Lucida Grande", "Monaco", "Monospace"
        }
        );
      tTxt.AutoCompleteSource=AutoCompleteSource.CustomSource;
      tTxt.AutoCompleteMode = AutoCompleteMode.Suggest;
    }

    private void keydown(GH_MenuTextBox sender, KeyEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Escape:
          sender.CloseEntireMenuStructure();
          break;
        // Return builds a Font from whatever was typed and re-solves. Escape closes the menu
        // without changing anything.
        case Keys.Return:
          e.Handled = true;
          font = new Font(sender.Text);
          OnObjectChanged(GH_ObjectEventType.NickName);
          ExpireSolution(true);
          break;
      }
    }

    private void toggleHandler(object sender, EventArgs e)
    { RecordUndoEvent("Menu");
      // The item's text is also its setting key, since each toggle item is created with its key as
      // its label.
      var ss = sender.ToString();
      var mode = !GetValue(ss, false);
      SetValue(ss,mode);
      // Only the dot toggle changes the icon, and only the Unicode toggle drives the shared UTF
      // gate.
      if (ss ==  Resources.t_DotText)
        DestroyIconCache();
      if(ss== Resources.t_Enhanced_Unicode)
        GH_Text.ActivateUTFGate(mode); 
      ExpireSolution(true);
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddPlaneParameter("Location", "L", "Location of the Text", GH_ParamAccess.item);
      pManager.AddTextParameter("Text", "T", "Text to bake", GH_ParamAccess.item);
      pManager.AddNumberParameter("Size", "S", "Text Size", GH_ParamAccess.item, 1.0);
      pManager.AddParameter(new Param_Attribute());
      // The default 6 is index 6 of _just, BottomLeft.
      pManager.AddIntegerParameter("Justification", "J", "Text Justification (Optional)", GH_ParamAccess.item, 6);
      pManager[3].Optional = true;
      Param_Integer pint = pManager[4] as Param_Integer;
      int i = 0;
      // Labels are built rows first, so "Top Left"=0, "Top Center"=1 … "Bottom Right"=8, which
      // matches the order of _just.
      foreach (var tmp in _va.SelectMany(v => _ha.Select(h => v + " " + h)))
        pint?.AddNamedValue(tmp, i++);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.RegisterParam(new Param_Text());
    }

    protected override void BeforeSolveInstance()
    {
      // When the Attribute input gives no data, the base attribute is used.
      DefAtt = GH_Attribute.BaseAtt;
      Bank.Clear();
      _mask = GetValue(EnableMAsk, false);

      ModList = new List<int>();
      _IsDotText = GetValue(Resources.t_DotText, false);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Plane L = new Plane();
      var Size = 0.0;
      var justIndex = 5;
      string UTxt = "";
      DA.GetData("Text", ref UTxt);
      DA.GetData("Size", ref Size);
      DA.GetData("Location", ref L);
      DA.GetData("Justification", ref justIndex);
      // Wraps any integer into 0..8. For example, -1 gives ((-1%9)+9)%9 = 8 (BottomRight), and 10
      // gives 1 (TopCenter).
      justIndex = ((justIndex % 9) + 9) % 9;
      Message = _just[justIndex].ToString();
      var OAtt = DefAtt;
      DA.GetData("Attribute", ref OAtt);
      // The converted string is what gets drawn; UTxt keeps the raw input.
      string Txt = GH_Text.UTF(UTxt);

      // Starts from the document's first dimension style, then overrides the justification,
      // height, font and mask.
      TextEntity t = TextEntity.Create(Txt,L,Server.ActiveRhinoDoc.DimStyles[0],false,-1,0);
      t.Justification = _just[justIndex];
      t.TextHeight = Size;
      t.Font = font;
      t.MaskEnabled = _mask;
      t.MaskUsesViewportColor = true;
      // The mask margin is half the text height, so Size 2 gives an offset of 1.
      t.MaskOffset = Size / 2;
      
      // The raw input is kept as the "Content" user string only when the UTF conversion changed
      // it.
      if (UTxt != Txt) t.SetUserString("Content", UTxt);
      var result = new GH_Text(t) { IsDot = _IsDotText, TextAttribute = OAtt };
      Bank.Add(result);
      DA.SetData(0, result);
    }

    #endregion Protected Methods

    #region Public Methods

    /// <summary>
    /// Brings the shared UTF gate into line with this component's setting; if the gate is already
    /// on while the setting is off, only the setting is written, turned on.
    /// </summary>
    public override void OnDoubleClick()
    {
      var active = GetValue(Resources.t_Enhanced_Unicode, false);
      if (GH_Text.UtfActivation & !active)
        SetValue(Resources.t_Enhanced_Unicode, true);
      else
        GH_Text.ActivateUTFGate(active);
    }

    #endregion Public Methods

    /// <summary>
    /// _va and _ha must keep the row and column order of _just, or the named values in
    /// RegisterInputParams point at the wrong justifications.
    /// </summary>
    private readonly string[] _ha = { "Left", "Center", "Right" };

    private readonly TextJustification[] _just =
    {
      TextJustification.TopLeft, TextJustification.TopCenter, TextJustification.TopRight,
      TextJustification.MiddleLeft, TextJustification.MiddleCenter, TextJustification.MiddleRight,
      TextJustification.BottomLeft, TextJustification.BottomCenter, TextJustification.BottomRight
    };

    private readonly string[] _va = { "Top", "Middle", "Bottom" };

    private ObjectAttributes DefAtt;
    private List<GH_Text> Bank = new List<GH_Text>();
    private bool _IsDotText;
    private bool _mask;

    public List<int> ModList;
    private Font font;
    private const string EnableMAsk = "Enable Mask";
  }
}
