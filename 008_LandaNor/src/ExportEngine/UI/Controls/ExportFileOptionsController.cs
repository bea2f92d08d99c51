/*
 * Base for controllers of format-specific file options: assigning a model runs the subclass hook
 * OnExportFileOptionsChangedImpl and then raises ExportFileOptionsChanged, which subclasses can
 * also raise directly.
 */
using System;
using System.Windows.Forms;

namespace LandaNor.ExportEngine.UI.Controls
{
  public abstract class ExportFileOptionsController
  {
    /// <summary>
    /// This is a public delegate field, not an event, so outside code can overwrite or invoke it.
    /// </summary>
    public EventHandler<EventArgs> ExportFileOptionsChanged;

    protected ExportFileOptionsModel exportFileOptionsModel;

    public ExportFileOptionsModel ExportFileOptionsModel
    {
      get => this.exportFileOptionsModel;
      set
      {
        // There is no equality check, so reassigning the same model still runs the hook and raises
        // the notification.
        this.exportFileOptionsModel = value;
        this.OnExportFileOptionsChanged();
      }
    }

    public abstract Control ShowUserInterface();

    private void OnExportFileOptionsChanged()
    {
      this.OnExportFileOptionsChangedImpl();
      this.FireExportFileOptionsChangedEvent();
    }

    protected abstract void OnExportFileOptionsChangedImpl();

    protected void FireExportFileOptionsChangedEvent()
    {
      this.ExportFileOptionsChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
