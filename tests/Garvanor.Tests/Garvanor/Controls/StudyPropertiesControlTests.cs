/*
 * Checks that StudyPropertiesControl.SetBusy shows its private spinnerQualifiers overlay and hides
 * it again.
 */
using System.Reflection;
using global::Garvanor.Controls;
using Qualara.GUI;
using Xunit;

namespace Garvanor.Tests.Garvanor.Controls
{
    public class StudyPropertiesControlTests
    {
        /// <summary>SetBusy shows the study panel's spinner, and SetBusy(false) hides it again.</summary>
        [Fact]
        public void SetBusyShowsAndHidesTheSpinner()
        {
            using (var control = new StudyPropertiesControl())
            {
                // The field is looked up by name, so it must match the control's private field, or
                // the cast gets null.
                var spinner = (TransparentSpinnerOverlay)typeof(StudyPropertiesControl)
                    .GetField("spinnerQualifiers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
                control.SetBusy(true);
                Assert.True(spinner.Visible);
                control.SetBusy(false);
                Assert.False(spinner.Visible);
            }
        }
    }
}
