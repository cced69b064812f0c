/*
 * Checks what loading the plug-in sets up and what every concrete document object declares. One
 * test checks that loading gives the plug-in's category an icon and that a static ActiveRhinoDoc
 * property tracks whichever Rhino document was made active last. The other builds every object and
 * compares its category and subcategory with fixed lists. Both reach into the assembly by
 * reflection, so a renamed type or a new component changes what they see.
 */
using System.Linq;
using Grasshopper.Instances;
using LegoPod.Text;
using Rhino;
using Xunit;

namespace LegoPod.Tests
{
    public class StartTests
    {
        [Fact]
        public void PriorityLoadGivesTheCategoryItsIconAndTheDocumentCacheFollowsSwitches()
        {
            var first = Host.NewRhino();
            var category = new Text_Create().Category;
            Assert.NotNull(ComponentServer.GetCategoryIcon(category));

            // Server is not visible to the tests, so its ActiveRhinoDoc property is found by
            // reflection; GetValue(null) can read it only because it is static.
            var server = typeof(LegoPodInfo).Assembly.GetType("LegoPod.Kernel.Server").GetProperty("ActiveRhinoDoc");
            Assert.Same(first, server.GetValue(null));
            // Making a second document active must move the cached document to it; a cache that
            // kept the first document fails the next assertion.
            var second = Host.NewRhino();
            Assert.Same(second, server.GetValue(null));
        }

        [Fact]
        public void EveryComponentAndParameterIsCreatedInItsCategory()
        {
            Host.NewRhino();
            // Every concrete document object with a parameterless constructor is built, so a new
            // component or parameter enters these checks without a change to the test.
            var objects = typeof(LegoPodInfo).Assembly.GetTypes()
                .Where(t => typeof(Grasshopper.Kernel.IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(System.Type.EmptyTypes) != null)
                .Select(t => (Grasshopper.Kernel.IGH_DocumentObject)System.Activator.CreateInstance(t)).ToList();
            var main = new Text_Create().Category;
            // Components sit in the main category, under the subcategory their Cats value names.
            Assert.Equal(new[] { "Attributes", "Block Instances", "Files", "Hatch", "Miscellaneous", "Text" },
                objects.OfType<Grasshopper.Kernel.GH_Component>().Select(o => o.SubCategory).Distinct().OrderBy(n => n));
            Assert.All(objects.OfType<Grasshopper.Kernel.GH_Component>(), c => Assert.Equal(main, c.Category));
            // Parameters are picked out by the subcategory name Params, and their sorted names
            // must match this list exactly.
            Assert.Equal(new[] { "Attribute", "Block Definition", "Block Instance", "Dictionary", "Hatch", "Hatch Pattern", "Material", "Text" },
                objects.Where(o => o.SubCategory == "Params").Select(o => o.Name).OrderBy(n => n));
        }
    }
}
