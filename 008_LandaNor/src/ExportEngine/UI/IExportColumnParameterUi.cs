/*
 * Three delegates that create a Control, write an object value into it, and read the value back.
 */
using System;
using System.Windows.Forms;

namespace LandaNor.ExportEngine.UI
{
    public interface IExportColumnParameterUi
    {
        Func<Control> CreateControl { get; }

        Action<Control, object> SetValue { get; }

        Func<Control, object> GetValue { get; }
    }
}
