using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using LandaNor;
using NorveRel.CommonModels;
using Qualara.Collections.Generic;
using Qualara.Db;
using TorleNex.Tree;
using Xunit;

namespace Garvanor.Tests.LandaNor
{
    public class DefineMapSetControlTests
    {
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>The control shown with the map-set tree's folder Crops (1), as its load fills it.</summary>
        private static DefineMapSetControl WithAFolder(Form form)
        {
            var control = new DefineMapSetControl { Dock = DockStyle.Fill };
            form.Controls.Add(control);
            form.Show();
            var nodes = new ObservableList<MapSetTreeNode>
            {
                new MapSetTreeNode(new NumId(1L), "Crops", null) { Description = "crops" },
            };
            typeof(DefineMapSetControl).GetMethod("PopulateMapSet_complete", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { control, new RunWorkerCompletedEventArgs(nodes, null, false) });
            Field<Control>(control, "textBoxMapSetDisplayName").Text = "Rice";
            Field<Control>(control, "textDescription").Text = "rice genome";
            return control;
        }

        private static void Click(DefineMapSetControl control, NumId nodeId) => Field<QuickSearchTreeEx>(control, "mapSetTree").SelectKeys(nodeId);

        private static void Press(DefineMapSetControl control, string button) => Field<Button>(control, button).PerformClick();

        /// <summary>
        /// A click on the preview node, then Undo, which removes it: the parent is a node of the
        /// tree still, so the next preview goes under it, not under the removed node.
        /// </summary>
        [Fact]
        public void UndoAfterAClickOnThePreviewNodeKeepsAParentThatIsInTheTree()
        {
            using (var form = new Form())
            {
                var control = WithAFolder(form);
                Click(control, new NumId(1L));
                Press(control, "buttonAdd");
                var preview = control.GetSelectedNode();
                Click(control, preview.NodeId);
                Press(control, "buttonUndo");
                Assert.NotSame(preview, control.ParentNode);

                Press(control, "buttonAdd");
                var items = (ObservableList<MapSetTreeNode>)Field<QuickSearchTreeEx>(control, "mapSetTree").Items;
                Assert.Contains(items, n => n.NodeId == control.GetSelectedNode().ParentId);
            }
        }
    }
}
