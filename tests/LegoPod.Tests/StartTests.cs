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

            var server = typeof(LegoPodInfo).Assembly.GetType("LegoPod.Kernel.Server").GetProperty("ActiveRhinoDoc");
            Assert.Same(first, server.GetValue(null));
            var second = Host.NewRhino();
            Assert.Same(second, server.GetValue(null));
        }

        [Fact]
        public void EveryComponentAndParameterIsCreatedWithItsCategory()
        {
            Host.NewRhino();
            var types = typeof(LegoPodInfo).Assembly.GetTypes()
                .Where(t => typeof(Grasshopper.Kernel.IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(System.Type.EmptyTypes) != null);
            foreach (var t in types)
            {
                var o = (Grasshopper.Kernel.IGH_DocumentObject)System.Activator.CreateInstance(t);
                Assert.False(string.IsNullOrEmpty(o.Category), t.Name);
                Assert.False(string.IsNullOrEmpty(o.SubCategory), t.Name);
            }
        }
    }
}
