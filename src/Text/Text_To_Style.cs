using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using LegoPod.Kernel;
using LegoPod.Params;
using LegoPod.Properties;
using LegoPod.Template_Components;

namespace LegoPod.Text
{
  /// <summary>
  /// Collects the text objects of one solution and, in Task, writes each one's settings into the
  /// annotation style named alongside it.
  /// </summary>
  public class Text_To_Style : GH_Component_ExpiredDuringSolution
  {
    #region Public Constructors

    public Text_To_Style() : base("Style From Text", "StyleOfText", "Defines a new or modifies an existing annotation-style matching with the given text object", "Commit", Cats.Text)
    {
    }

    #endregion Public Constructors

    #region Public Properties

    public override GH_Exposure Exposure => Exposurium.TextEdit;

    #endregion Public Properties

    #region Protected Methods

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddParameter(new Param_Text(), "Text", "T", "A Text object based on which Style will be redefined",
        GH_ParamAccess.item);
      pManager.AddTextParameter("Style", "S", "Annotation-Style name to create or modify", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }

    #endregion Protected Methods

    /// <summary>
    /// Filled during a solution and read by Task; cleared before each solution so only the current
    /// inputs reach the styles.
    /// </summary>
    private readonly List<GH_Text> txts = new List<GH_Text>();

    protected override void BeforeSolveInstance()
    {
      txts.Clear();
    }

    /// <summary>
    /// Text dots carry no annotation style, so they are skipped and never reach Task; so are items
    /// that are no text.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Stays "Default" when the Style input yields no value.
      var Name = "Default";
      GH_Text T = null;
      DA.GetData(1, ref Name);
      DA.GetData(0, ref T);
      if (T == null || T.IsDot)
        return;
      // The style name travels on a copy of the text object, so Task needs only the list and a
      // text matched with several names keeps each of them.
      T = new GH_Text(T) { Reg_StyleName = Name };
      txts.Add(T);
    }

    #region Public Methods

    /// <summary>
    /// Double-clicking offers the active document's style names as choices for the Style input.
    /// </summary>
    public override void OnDoubleClick()
    {
      AddValuList(1,Server.ActiveRhinoDoc.DimStyles.Select(i => i.Name));
    }

    #endregion Public Methods

    #region Properties

    protected override System.Drawing.Bitmap Icon => Resources.StyleModify;

    #endregion Properties

    #region Methods

    public override Guid ComponentGuid
    {
      get { return new Guid("36a16613-68c4-4664-ab07-f523b6a49b4e"); }
    }

    /// <summary>
    /// Applies every collected text in solution order; when two texts name the same style, the
    /// later one is applied last.
    /// </summary>
    public override void Task(RhinoDoc doc)
    {
      txts.ForEach(t => t.ApplyToStyle(doc));
    }

    #endregion Methods
  }
}
