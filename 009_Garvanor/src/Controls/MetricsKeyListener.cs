/*
 * Turns key presses into position navigation. The constructor registers the listener as a position
 * view with the given controller and copies that controller's navigation keys. ProcessKeyDown
 * forwards each key event to ParentPositionController.
 */
using Qualara.Common;
using GeneCompactView;
using System.Windows.Forms;

namespace Garvanor.Controls {
    public class MetricsKeyListener : KeyListener, IMetricsPositionView {
        public Keys[] InputKeys { get; private set; }
        public IMetricsPositionController ParentPositionController { get; set; }

        public uint SmallNucStep {
            get { return 1; }
        }

        public uint BigNucStep {
            get { return 0; }
        }

        public MetricsKeyListener(IMetricsPositionController positionController) {
            positionController.AddPositionView(this);
            InputKeys = positionController.NavigationKeys;
        }

        /// <summary>
        /// This uses ParentPositionController, not the controller given to the constructor, so that
        /// property must be assigned before the first key event arrives.
        /// </summary>
        public void ProcessKeyDown(KeyEventArgs e) {
            ParentPositionController.ProcessKeyDownFromPositionView(this, e);
        }

        public void SetMetricSelection(Interval nucSelection) {
        }
    }
}
