namespace LegoPod.Text
{
    using Grasshopper.Kernel;

    /// <summary>
    ///     Defined GH_Exposure Parameters in order of relevance and frequency.
    /// </summary>
    public static class Exposurium
    {
        /// <summary>Exposure for a native grasshopper component</summary>
        public static readonly GH_Exposure Native = GH_Exposure.primary;

        /// <summary>Exposure for an inserted Geometry</summary>
        public static readonly GH_Exposure Insert = GH_Exposure.primary;

        /// <summary>Exposure for a block tool.</summary>
        public static readonly GH_Exposure Block = GH_Exposure.secondary;

        /// <summary>
        /// Block tools sit one level below Block, so they appear in the section after plain block
        /// components.
        /// </summary>
        public static readonly GH_Exposure BlockTools = GH_Exposure.tertiary;

        /// <summary>
        /// Quarternary is shared with Table and Params. Components of the same category at this
        /// level appear in one toolbar section.
        /// </summary>
        public static readonly GH_Exposure InstanceTools = GH_Exposure.quarternary;

        /// <summary>Exposure for a 'meta data' component.</summary>
        public static readonly GH_Exposure MetaData = GH_Exposure.secondary;

        /// <summary>
        /// One level below MetaData, the same pattern as the TextEdit and TextExtera pair.
        /// </summary>
        public static readonly GH_Exposure ExteraMetaData = GH_Exposure.tertiary;

        /// <summary>Exposure for tabular compoenents.</summary>
        public static readonly GH_Exposure Table = GH_Exposure.quarternary;

        /// <summary>Exposure for text editing component.</summary>
        public static readonly GH_Exposure TextEdit = GH_Exposure.secondary;

        /// <summary>Exposure for Extera textual compoenents.</summary>
        public static readonly GH_Exposure TextExtera = GH_Exposure.tertiary;

        /// <summary>Exposure level for hatch components.</summary>
        public static readonly GH_Exposure Hatch = GH_Exposure.quinary;

        /// <summary>Exposure for any text utilities.</summary>
        public static readonly GH_Exposure Text = GH_Exposure.primary;

        /// <summary>Exposure for anything that deals with attributes.</summary>
        public static readonly GH_Exposure Attribute = GH_Exposure.primary;

        /// <summary>Exposure for a components that deals with rhionceros.</summary>
        public static readonly GH_Exposure Rhino = GH_Exposure.quinary;

        /// <summary>Exposure for components that deal with files.</summary>
        public static readonly GH_Exposure Files = GH_Exposure.senary;

        /// <summary>Exposure for a special components.</summary>
        public static readonly GH_Exposure Params = GH_Exposure.quarternary;
    }
}
