using System.Windows.Forms;
using NorveRel.Highlight;
using NorveRel.MultiMap;
using Qualara.Db;
using Qualara.GUI;
using Garvanor.IoC;
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Garvanor.Controls.MultiMap {

    public class SelectLinesFormLauncher : SingletonFormController<SelectLinesForm> {

        /// <summary>
        /// The one key under which the launcher keeps its form.
        /// </summary>
        private static readonly object SINGLETON_KEY = new object();

        public SelectLinesFormLauncher() :
            base(CreateForm, MainForm.MainFormInstance) {
        }

        /// <summary>
        /// Every new form is registered as a view with the multi-map controller at creation, which
        /// Form_Closed undoes.
        /// </summary>
        /// <summary>
        /// Shows the form, made when none is open, and lets the caller set it up.
        /// </summary>
        public SelectLinesForm Show(FormInitHandler init) {
            return Show(SINGLETON_KEY, null, init);
        }

        private static SelectLinesForm CreateForm() {
            SelectLinesForm ret = new SelectLinesForm();
            ret.FormClosed += Form_Closed;
            Hades.Get<IMultiMapController>().AddView(ret);
            return ret;
        }

        /// <summary>
        /// Runs once per form instance, since the handler unhooks itself before the form's
        /// resources are released.
        /// </summary>
        private static void Form_Closed(object sender, FormClosedEventArgs e) {
            SelectLinesForm frm = sender as SelectLinesForm;
            if (frm != null) {
                frm.FormClosed -= Form_Closed;

                frm.SyntenyController?.Dispose();
                frm.multiPlot?.Dispose();

                // AllAvailableLines is read before RemoveView so the lines the form held can still
                // be found and forgotten after the view is detached.
                IMultiMapController ctlr = (IMultiMapController)frm.ParentController;
                if (ctlr != null) {
                    var pairDict = frm.AllAvailableLines;
                    ctlr.RemoveView(frm);
                    // When the form never loaded any lines, the dictionary may be null and nothing
                    // is forgotten.
                    if (pairDict != null) {
                        ctlr.ForgetLines(SelectLinesForm.Unwrap(pairDict.Values));
                    }
                }
            }
        }

        public void ShowRelatedLines(IVarietyLine lineModel, IntervalD mapRange, string customPrompt) {
            Show((form, isNew) => form.ShowRelatedLines(lineModel, mapRange, customPrompt));
        }
        /// <summary>
        /// Display form to select lines 
        /// </summary>
        /// <param name="newReferenceLine">Line to select as reference</param>
        /// <param name="newOtherLines">Lines to select as other</param>
        /// <param name="customPrompt">Custom prompt to clarify why form is displaying</param>
        /// <param name="itemToHighlight">Optional gene to highlight in the MM</param>
        /// <param name="customParent">optional parent Form to avoid being semi-invisible when tx data has just been uploaded</param>
        public void ShowReplacementLines(IVarietyLine newReferenceLine, ICollection<IVarietyLine> newOtherLines, 
                                         string customPrompt, 
                                         IItemHighlight itemToHighlight, IntervalD spanToZoomIn,
                                         Action<Form, DialogResult> formCloseHandler = null, Control customParent = null) {

            // Wraps the single reference line in an array so both overloads share one path.
            ShowReplacementLines(new[] {newReferenceLine}, newOtherLines, customPrompt, itemToHighlight, 
                                 spanToZoomIn, formCloseHandler, customParent);
        }

        public void ShowReplacementLines(
            ICollection<IVarietyLine> preSelectedLines, ICollection<IVarietyLine> newOtherLines, 
            string customPrompt, 
            IItemHighlight itemToHighlight, IntervalD spanToZoomIn,
            Action<Form, DialogResult> formCloseHandler = null, Control customParent = null) {

            // The first pre-selected line serves as the zoom reference; an empty collection gives
            // no zoom info at all, so spanToZoomIn is ignored.
            IVarietyLine refLine = preSelectedLines.FirstOrDefault();

            Show(SINGLETON_KEY, null, (form, isNew) => 
                form.ShowReplacementLines(preSelectedLines, newOtherLines, 
                                           customPrompt, itemToHighlight, 
                                           refLine == null 
                                               ? null 
                                               : new MultiMapZoomInfo(
                                                   MainForm.MainFormInstance.MultiMapStage, 
                                                   refLine, spanToZoomIn), 
                                           formCloseHandler), 
                customParent);
        }
    }
}
