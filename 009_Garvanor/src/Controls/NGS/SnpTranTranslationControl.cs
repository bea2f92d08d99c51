using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Garvanor.Elements.SnpTranslation;
using Qualara.Db;

namespace Garvanor.Controls.NGS
{
    /// <summary>
    /// The translation of the region: the base sequence and its protein in the first row, the
    /// selected sample's in the second, each letter drawn by the lane's SnpTranslationElement.
    /// Clicking a variant letter of the selected sample opens a switcher of its alleles; the
    /// chosen allele is translated anew.
    /// </summary>
    public class SnpTranTranslationControl : UserControl
    {
        private const int TOP_PADDING = 5;
        private const int NAME_TOP_PADDING = 10;

        private SnpTranslationModel model;
        private SnpTranslationElement baseElement;
        private readonly Dictionary<NumId, SnpTranslationElement> elements = new Dictionary<NumId, SnpTranslationElement>();
        private readonly List<NumId> laneOrder = new List<NumId>();
        private readonly List<ListBox> allelesPanels = new List<ListBox>();

        public SnpTranTranslationControl()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            Height = TOP_PADDING + 2 * SnpTranslationElement.HEIGHT;
            Paint += SnpTranTranslationControl_Paint;
            MouseClick += SnpTranTranslationControl_MouseClick;
        }

        /// <summary>A label of the names column, at the height of its row.</summary>
        public class LaneLabel
        {
            public string Name { get; set; }
            public string FullName { get; set; }
            public int Y { get; set; }
        }

        public void Init(SnpTranslationModel translationModel)
        {
            model = translationModel;
            elements.Clear();
            baseElement = new SnpTranslationElement(model.BaseSequenceModel, RowRect(0));
        }

        private Rectangle RowRect(int row) => new Rectangle(0, TOP_PADDING + row * SnpTranslationElement.HEIGHT, Width, SnpTranslationElement.HEIGHT);

        /// <summary>Every sample lane shares the second row; only the selected one is drawn there.</summary>
        public void AddLane(TranslatedSnpLaneModel laneModel)
        {
            elements[laneModel.LaneId] = new SnpTranslationElement(laneModel, RowRect(1));
            if (!laneOrder.Contains(laneModel.LaneId))
                laneOrder.Add(laneModel.LaneId);
            Invalidate();
        }

        public void RemoveLane(NumId laneId)
        {
            elements.Remove(laneId);
            laneOrder.Remove(laneId);
            HideAllelesPanels();
            Invalidate();
        }

        /// <summary>The order of the sample lanes, the first of which stands for a missing selection.</summary>
        public void ArrangeLanes(IList<NumId> orderedLaneIds)
        {
            laneOrder.Clear();
            laneOrder.AddRange(orderedLaneIds.Where(elements.ContainsKey));
            laneOrder.AddRange(elements.Keys.Where(id => !laneOrder.Contains(id)).ToList());
            Invalidate();
        }

        public SnpTranslationElement GetPanelById(NumId laneId) => elements.TryGetValue(laneId, out var element) ? element : null;

        private SnpTranslationElement SelectedElement
        {
            get
            {
                if (model?.SelectedLane == null)
                    return laneOrder.Select(GetPanelById).FirstOrDefault(e => e != null);
                return GetPanelById(model.SelectedLaneId);
            }
        }

        /// <summary>The names of the base row and of the selected sample, at their rows.</summary>
        public IList<LaneLabel> GetNamesToShow()
        {
            var labels = new List<LaneLabel>();
            if (model == null)
                return labels;
            labels.Add(new LaneLabel { Name = "Base:", FullName = "Base:", Y = RowRect(0).Y + NAME_TOP_PADDING });
            var selected = SelectedElement;
            if (selected != null)
                labels.Add(new LaneLabel { Name = selected.Model.Name, FullName = selected.Model.FullName ?? selected.Model.Name, Y = selected.Y + NAME_TOP_PADDING });
            return labels;
        }

        public void HideAllelesPanels()
        {
            foreach (var panel in allelesPanels)
            {
                Controls.Remove(panel);
                panel.Dispose();
            }
            allelesPanels.Clear();
        }

        private void SnpTranTranslationControl_Paint(object sender, PaintEventArgs e)
        {
            if (model == null || baseElement == null)
                return;
            baseElement.RectInParent.Width = Width;
            baseElement.Render(e);
            foreach (var element in elements.Values)
            {
                element.RectInParent.Width = Width;
                element.Render(e);
            }
        }

        /// <summary>
        /// The letter under the click in the selected lane; a variant there opens its alleles,
        /// unless it has one allele only and such switchers are hidden.
        /// </summary>
        private void SnpTranTranslationControl_MouseClick(object sender, MouseEventArgs e)
        {
            HideAllelesPanels();
            var element = SelectedElement;
            var lane = element?.Model;
            if (lane?.LetterPositions == null || lane.Snps == null || !element.RectInParent.Contains(e.Location))
                return;
            var coord = (e.X - element.RectInParent.X - model.OffsetX) / SnpTranslationElement.CharSize;
            var snp = lane.Snps.FirstOrDefault(s => coord >= s.TranscriptCoord && coord < s.TranscriptCoord + System.Math.Max(1, (int)lane.LetterPositions[s.TranscriptCoord].SnpLength));
            if (snp == null)
                return;
            var alleles = lane.GetAllelesList(snp.Pos, out _);
            if (alleles == null || (model.HideUselessSwitcher && alleles.Distinct().Count() < 2))
                return;
            var list = new ListBox
            {
                IntegralHeight = true,
                Location = new Point(e.X, element.RectInParent.Bottom),
                Width = 60,
                Height = (alleles.Count + 1) * 14,
            };
            list.Items.AddRange(alleles.Cast<object>().ToArray());
            // The lane keeps, for each variant, the index of its chosen allele in this list.
            if (lane.SnpsIndexes.TryGetValue(snp.Pos, out var current) && current < alleles.Count)
                list.SelectedIndex = current;
            list.Click += (s, a) =>
            {
                if (list.SelectedIndex < 0)
                    return;
                lane.SetSnpsIndexes(snp, list.SelectedIndex, out _);
                model.UpdateSnps();
                model.OnTranslationChanged(true);
            };
            allelesPanels.Add(list);
            Controls.Add(list);
            list.BringToFront();
        }
    }
}
