/*
 * Shows the parent multi-map controller's errors in a label. Each Update reads the parent's
 * LastError and adds it only if it is a different object from the last one shown. When the base
 * display clears its errors, the clear is passed back to the parent.
 */
using System; using System.Data; using System.Linq; using System.Windows.Forms; using Qualara; using Qualara.Db; using NorveRel.MultiMap; using TorleNex.ErrorMessageController; namespace Garvanor.Controls.MultiMap {
   public class MultiMapErrorMessageController : ErrorMessageController, IMultiMapView {
      public IMultiMapControllerBase ParentController { get; set; }
      public string Name { get; private set; }
      public MultiMapUpdate SupportedUpdates => MultiMapUpdate.Progress;
      public MultiMapErrorMessageController(Qualara.GUI.IAnyLabel label, Control parentControl, string name = "MultiMapErrorMessageController")
        : base(label, parentControl, false) { this.Name = name; ErrorsCleared += this_ErrorCleared; }

      /// <summary>
      /// Only the shown error is kept, so the same exception object is added once however often
      /// Update runs.
      /// </summary>
      private Exception lastShownError;

      /// <summary>
      /// Shows the controller's last error, once.
      /// </summary>
      public void Update(MultiMapUpdate updates) {
         Exception error = ParentController?.LastError;
         // Exception does not overload ==, so this compares object references, and a new exception
         // with the same message is still shown.
         if (error != null && error != lastShownError) {
            lastShownError = error;
            AddError(error);
         }
      }

      /// <summary>
      /// lastShownError is not reset here, so the parent raising the same exception object again
      /// does not show it again.
      /// </summary>
      void this_ErrorCleared(object sender, EventArgs e) { ParentController?.ClearError(); }
   }
}
