/*
 * Creates text that uses an annotation style chosen by name. The plane, string, style name and
 * attributes are handed together to a GH_Text constructor. Double-clicking fills the StyleName
 * input with the active document's style names and syncs the shared UTF gate with this component's
 * setting. The single menu toggle flips that same setting and gate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using LegoPod;
using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Properties;
using LegoPod.Template_Components;

namespace LegoPod.Text
{
  public class Text_Create_WithStyle : GH_Component_With_Reset
  {
    #region Public Constructors

    public Text_Create_WithStyle():base("Create Text (Style)","Style Text", "Creates Text with a text-style",Cats.Text)
    {
    }

    #endregion Public Constructors

    #region Public Properties

    public override GH_Exposure Exposure => Exposurium.Text;

    #endregion Public Properties

    #region Protected Methods

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    { base.AppendAdditionalComponentMenuItems(menu);
      Menu_AppendSeparator(menu);
      // The item's label is the setting key that toggleHandler reads back from the sender.
      Menu_AppendItem(menu, Resources.t_Enhanced_Unicode, toggleHandler, true,
              GetValue(Resources.t_Enhanced_Unicode, false)).ToolTipText = "Fixes UTF problems";      
    }

    private void toggleHandler(object sender, EventArgs e)
    {
      RecordUndoEvent("Menu");
      var ss = sender.ToString();
      var mode = !GetValue(ss, false);
      SetValue(ss, mode);
      // This menu has only the Unicode item, so every toggle sets the gate to the new value.
      GH_Text.ActivateUTFGate(mode);
      ExpireSolution(true);
    }

    protected override void BeforeSolveInstance()
    {
      Bank.Clear();
      // A fresh, empty attribute set serves each solution as the fallback when the Attribute input
      // is empty.
      DefAtt = new ObjectAttributes();
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddPlaneParameter("Location", "L", "Location of the Text", GH_ParamAccess.item);
      pManager.AddTextParameter("Text", "T", "Text to bake", GH_ParamAccess.item);
      pManager.AddTextParameter("StyleName", "S", "Text-StyleName Name. If the styleName with the name doesn't exist a new styleName styleName with such name will be created", GH_ParamAccess.item,"Default");
      pManager.AddParameter(new Param_Attribute());
      
      // StyleName has its own default, "Default", and Attribute falls back to DefAtt.
      pManager[2].Optional = true;
      pManager[3].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.RegisterParam(new Param_Text());
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // If Location gives no data, Plane.Unset is passed on to GH_Text unchanged.
      Plane L = Plane.Unset;
      var Name = "Default";
      var str = "";
      DA.GetData(0, ref L);
      DA.GetData(1, ref str);
      DA.GetData(2, ref Name);
      var OAtt = DefAtt;
      // The attribute is looked up by name, while the other inputs are read by index.
      DA.GetData("Attribute", ref OAtt);
      var t = new GH_Text(str, L, Name, OAtt);
      Bank.Add(t);
      DA.SetData(0, t);
    }
    #endregion Protected Methods

    #region Public Methods

    /// <summary>
    /// Offers the document's style names for the StyleName input, then brings the shared UTF gate
    /// into line with this component's setting; if the gate is already on while the setting is
    /// off, the setting is turned on instead.
    /// </summary>
    public override void OnDoubleClick()
    {
      // Index 2 is the StyleName input; it receives the name of every dimension style in the
      // active document.
      AddValuList(2,Server.ActiveRhinoDoc.DimStyles.Select(i => i.Name));
      var active = GetValue(Resources.t_Enhanced_Unicode, false);
      if (GH_Text.UtfActivation & !active)
        SetValue(Resources.t_Enhanced_Unicode, true);
      else
        GH_Text.ActivateUTFGate(active);
    }
    #endregion Public Methods

    #region Properties

    protected override Bitmap Icon => Resources.TextbyStyle;

    #endregion Properties

    private List<GH_Text> Bank = new List<GH_Text>();
    private ObjectAttributes DefAtt;

    public override Guid ComponentGuid => new Guid("{62638394-0C01-4BDB-A093-E0DA687E201C}");
  }
}
