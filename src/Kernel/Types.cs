/*
 * Declares the DataMergeMethod and Cats enumerations and their fixed members.
 */
using Rhino;
using Rhino.Commands;

namespace LegoPod.Kernel
{
    public enum DataMergeMethod { Override, Rebuild, Append, Match, Intersect, Subtract, Exclude }

    public enum Cats { Text, Atts, Blocks, Odds, Files,Hatch, Extera }
}
