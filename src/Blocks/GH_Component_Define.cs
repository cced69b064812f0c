using Grasshopper.Kernel;
using LegoPod.Params;
using LegoPod.Template_Components;

using Rhino.DocObjects;
using Rhino.Geometry;

using System.Collections.Generic;

namespace LegoPod.Blocks
{
    /// <summary>
    /// Abstract version of the define class
    /// </summary>
    /// <seealso cref="LegoPod.Template_Components.LegoPod_Component" />
    public abstract class GH_Component_Define : LegoPod_Component
    {
        /// <summary>
        /// The active
        /// </summary>
        public bool active;
        /// <summary>
        /// The instances
        /// </summary>
        public List<GH_Block_Instance> instances;
        /// <summary>
        /// The defs
        /// </summary>
        public List<int> defs;
        /// <summary>
        /// The references
        /// </summary>
        public List<GH_Block_Instance> refs;
        /// <summary>
        /// The tranformes
        /// </summary>
        public List<Transform> tranformes;
        /// <summary>
        /// The atts
        /// </summary>
        public List<Rhino.DocObjects.ObjectAttributes> atts;

        /// <summary>
        /// Initializes a new instance of the <see cref="GH_Component_Define"/> class.
        /// </summary>
        /// <param name="constructorName">Name of the constructor.</param>
        /// <param name="constructorNickname">The constructor nickname.</param>
        /// <param name="constructorDescription">The constructor description.</param>
        /// <param name="cat">The cat.</param>
        protected GH_Component_Define(string constructorName,
                                 string constructorNickname,
                                 string constructorDescription, Kernel.Cats cat)
            : base(constructorName, constructorNickname, constructorDescription,cat)
        {
            // Init list
            instances = new List<GH_Block_Instance>();
            
        }
        /// <summary>
        /// The define components share the native exposure tier.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return Text.Exposurium.Native;
            }
        }
        /// <summary>
        /// Resets the collected lists before solving.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            // All collection lists are recreated per solution so earlier runs leave nothing
            // behind; instances is created once in the constructor and is not reset here.
            atts = new List<ObjectAttributes>();
            tranformes = new List<Transform>();
            defs = new List<int>();
            refs = new List<GH_Block_Instance>();
        }


    }

}
