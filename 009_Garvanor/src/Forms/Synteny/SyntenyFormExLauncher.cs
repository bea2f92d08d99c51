/*
 * Opens FindSyntenyFormEx through the SingletonFormController base, handing it a factory lambda
 * that builds the form, a parent control and an optional location.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using JetBrains.Annotations;
using Garvanor.Controls;

namespace Garvanor.Forms.Synteny
{
  public class SyntenyFormExLauncher : SingletonFormController<FindSyntenyFormEx>
  {
    public SyntenyFormExLauncher() : base(null, null, null)
    {
    }

    public void Show(NumId parentTrackId, Control parentControl = null, Point? customLocation = null)
    {
      // Uses the main form as parent when no parent control is given.
      Show(parentTrackId, () =>          new FindSyntenyFormEx(parentTrackId), null, parentControl ?? MainForm.MainFormInstance, customLocation);
    }


    public void Show([NotNull]TrackInfo track, [CanBeNull] IMapItem map, IMapStage mapStage, Control parentControl = null, Point? customLocation = null)
    {
      // A track without an id passes NumId.INVALID_ID; MapStage falls back to parentControl if
      // that is an IMapStage, and the parent is mapStage when it is a Control.
      Show(track.TrackId ?? NumId.INVALID_ID, () =>          new FindSyntenyFormEx(track, map) { MapStage = mapStage ?? parentControl as IMapStage }, null, mapStage as Control ?? parentControl ?? MainForm.MainFormInstance, customLocation);
    }

  }
}
