/*
 * Extension methods on ExportUiFactory that accept ExportDataColumnCategory values and pass on
 * their string form. A generic method builds a column-parameter control purely through reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using NorveRel.Export;
using LandaNor.ExportEngine.UI;

namespace Garvanor.Export
{
  public static class ExportUiFactoryExtensions
  {
    private const string DEFAULT_PROPERTY_NAME = "Text";
    private static readonly object[] EMPTY_ARGS = new object[0];

    /// <summary>
    /// Checks up front for a public parameterless constructor and a public read-write property
    /// named valuePropertyName whose type is TValue, throwing ArgumentException otherwise, so a bad
    /// control type fails at registration instead of at use.
    /// </summary>
    public static void RegisterColumnParametersControl<TControl, TValue>(
      this ExportUiFactory factory,
      string columnCategory,
      string columnName,
      string valuePropertyName = DEFAULT_PROPERTY_NAME)
      where TControl : Control
    {
      var controlType = typeof(TControl);
      var emptyCtor = controlType.GetConstructor(Type.EmptyTypes);
      if (emptyCtor == null)
      {
        throw new ArgumentException($"Type {controlType} does not have a parameterless constructor");
      }
      // Searches for a property whose value type is TValue.
      var propInfo = controlType.GetProperty(valuePropertyName, typeof(TValue));
      if (propInfo == null)
      {
        throw new ArgumentException($"Type {controlType} does not have a property named {valuePropertyName} of type {typeof(TValue)}");
      }
      var getter = propInfo.GetGetMethod();
      if (getter == null)
      {
        throw new ArgumentException($"Property {propInfo} does not have a public getter");
      }
      var setter = propInfo.GetSetMethod();
      if (setter == null)
      {
        throw new ArgumentException($"Property {propInfo} does not have a public setter");
      }
      // The three delegates create a control through the cached constructor, write a value through
      // the setter and read it back through the getter, each using reflection on every call.
      factory.RegisterColumnParametersControl(
        columnCategory,
        columnName,
        new ExportColumnParameterUi<TControl, TValue>(
          () => (TControl)emptyCtor.Invoke(EMPTY_ARGS),
          (c, v) => setter.Invoke(c, new object[] { v }),
          (c) => (TValue)getter.Invoke(c, EMPTY_ARGS)));
    }

    public static void RegisterColumnCaption(
      this ExportUiFactory factory,
      ExportDataColumnCategory columnCategory,
      string columnName,
      ColumnCaptionOptions captionOptions)
    {
      // Categories are keyed by their ToString text, so these overloads must agree with callers
      // that pass the string form directly.
      factory.RegisterColumnCaption(columnCategory.ToString(), columnName, captionOptions);
    }

    public static void RegisterColumnCaption(
      this ExportUiFactory factory,
      ExportDataColumnCategory columnCategory,
      string columnName,
      string caption)
    {
      // A plain caption is wrapped in ColumnCaptionOptions with only the caption given.
      factory.RegisterColumnCaption(columnCategory.ToString(), columnName, new ColumnCaptionOptions(caption));
    }

    public static void RegisterColumnParametersControl(
      this ExportUiFactory factory,
      ExportDataColumnCategory columnCategory,
      string columnName,
      IExportColumnParameterUi controlInfo)
    {
      factory.RegisterColumnParametersControl(columnCategory.ToString(), columnName, controlInfo);
    }
  }
}
