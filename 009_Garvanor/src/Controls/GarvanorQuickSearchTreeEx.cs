using System.ComponentModel;
using EvtaTo.HtmlTextParser;
using TorleNex.Tree;

namespace Garvanor.Controls
{
    /// <summary>
    /// Quick search tree that has a Label tooltipper that automatically interpretes HTML and converts it to something the label understands
    /// </summary>
    [Description("Just like the regular tree control, but with automatic HTML to DevExpress text conversion")]
    public class GarvanorQuickSearchTreeEx : QuickSearchTreeEx
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GarvanorQuickSearchTreeEx" /> class.
        /// </summary>
        public GarvanorQuickSearchTreeEx()
        {
            // Tooltip text is converted from HTML to DevExpress formatted text before it is shown.
            TooltipTextConverter = HtmlTextConverter.HtmlToDevExpress;
        }
    }
}
