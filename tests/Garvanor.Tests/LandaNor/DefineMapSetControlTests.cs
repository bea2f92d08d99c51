/*
 * Tests of DefineMapSetControl that reach its private parts by reflection. They find fields by
 * name and call the private PopulateMapSet_complete handler directly, handing it a
 * RunWorkerCompletedEventArgs like the one a background tree load would deliver. One test seeds a
 * one-folder tree, adds a preview, undoes it and checks the parent. The other feeds in a load
 * error and catches the resulting message box with a timer.
 */
using System.ComponentModel;
using System.Linq;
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
        /// <summary>
        /// If no private instance field has that name, GetField returns null and the GetValue call
        /// throws a NullReferenceException.
        /// </summary>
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
            // The arguments are the node list as the result, no error and not cancelled, so the
            // tree fills without any database.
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
                // Selecting the preview itself is the case under test, because Undo then removes
                // the node that is selected.
                Click(control, preview.NodeId);
                Press(control, "buttonUndo");
                Assert.NotSame(preview, control.ParentNode);

                Press(control, "buttonAdd");
                var items = (ObservableList<MapSetTreeNode>)Field<QuickSearchTreeEx>(control, "mapSetTree").Items;
                // The new preview's ParentId must match a node still in the tree's items, so no
                // removed node can serve as its parent.
                Assert.Contains(items, n => n.NodeId == control.GetSelectedNode().ParentId);
            }
        }

        /// <summary>A tree load that failed on the worker, as with the database out of reach, is told in a message.</summary>
        [Fact]
        public void AFailedTreeLoadIsToldInAMessage()
        {
            using (var form = new Form())
            using (var timer = new Timer { Interval = 100 })
            {
                var control = new DefineMapSetControl { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                form.Show();
                object[] texts = null;
                // The handler runs on this UI thread, so texts is set only if the box pumps its
                // own messages while the Invoke below is blocked.
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                    // Ticks every 100 ms and does nothing until a visible MessageBoxForm is open.
                    if (box == null) return;
                    timer.Stop();
                    // Reads every private field of the box, so the message is found whichever
                    // field holds it; closing the box lets the Invoke return.
                    texts = box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(x => x.GetValue(box)).ToArray();
                    box.Close();
                };
                timer.Start();
                typeof(DefineMapSetControl).GetMethod("PopulateMapSet_complete", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(control, new object[] { control, new RunWorkerCompletedEventArgs(null, new System.Exception("Unable to connect"), false) });
                // Assert.Contains compares each element for equality, so one field must hold
                // exactly this string.
                Assert.Contains("Unable to connect", texts);
            }
        }
    }
}
