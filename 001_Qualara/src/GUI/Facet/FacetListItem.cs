using System.Windows.Forms;

namespace Qualara.GUI.Facet
{
    /// <summary>
    /// One value selector of a facet filter: the control that selects, its caption, the side it is
    /// docked to and how much width it takes.
    /// </summary>
    public class FacetListItem
    {
        public enum WeightType
        {
            Narrow,
            Medium,
            Wide
        }

        /// <summary>
        /// Identifies the item in saved layouts.
        /// </summary>
        public string Name { get; }

        public string Caption { get; set; }

        public Control Control { get; }

        /// <summary>
        /// Left, Right, or None for the middle.
        /// </summary>
        public DockStyle DockStyle { get; set; }

        public WeightType Weight { get; set; }

        public FacetListItem(string name, string caption, Control control, WeightType weight = WeightType.Medium,
            DockStyle dockStyle = DockStyle.None)
        {
            Name = name;
            Caption = caption ?? name;
            Control = control;
            Weight = weight;
            DockStyle = dockStyle;
        }

        public override string ToString() => Caption;
    }
}
