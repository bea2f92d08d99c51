using Qualara.Db;
using Qualara.GUI.QuickSearchGrid;
using Qualara.Db.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvanor.Controls.NGS
{
  public static class VariantCompareUtils
  {
    public const string QUALIFIERS_PREFIX = "Qualifiers.";

    /// <summary>
    /// Gets the set of all qualifier names that have a value in the given items.
    /// </summary>
    public static HashSet<string> GetQualNamesWithValues<T>(IEnumerable<IQualifierEnabled<T>> items)
    {
      // default(string) is null, so without this branch an empty-string qualifier would count as
      // having a value.
      if (typeof(string).Equals(typeof(T)))
      {
        // For string qualifiers, a qualifier with an empty-string value is treated as valueless.
        return GetQualNamesWithValues(items.Cast<IQualifierEnabled<string>>(), kvp => !string.IsNullOrEmpty(kvp.Value));
      }

      // For value-type qualifiers the default counts as no value, so an int qualifier holding 0 or
      // a bool holding false is left out of the set.
      var defaultT = default(T);
      return GetQualNamesWithValues(items, kvp => !object.Equals(kvp.Value, defaultT));
    }

    /// <summary>
    /// Gets the set of all qualifier names that have a value in the given items.
    /// </summary>
    public static HashSet<string> GetQualNamesWithValues<T, TQ>(IEnumerable<T> items) where T : IQualifierEnabled<TQ>
    {
      // The cast lets callers pass a sequence of their concrete item type instead of the interface
      // type.
      return GetQualNamesWithValues(items.Cast<IQualifierEnabled<TQ>>());
    }

    /// <summary>
    /// A null sequence gives an empty set, and items whose Qualifiers is null are skipped. A name
    /// found in several items appears once.
    /// </summary>
    private static HashSet<string> GetQualNamesWithValues<T>(IEnumerable<IQualifierEnabled<T>> items, Func<KeyValuePair<string, T>, bool> predicate)
    {
      var result = new HashSet<string>();
      if (items != null)
      {
        foreach (var item in items)
        {
          if (item.Qualifiers != null)
          {
            foreach (var kvp in item.Qualifiers.Where(predicate))
            {
              result.Add(kvp.Key);
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Filters out qualifiers that are not in the provided set from the list of fields.
    /// Also returns the list of association property names that were masked.
    /// </summary>
    public static void FilterQualifiers(IEnumerable<FieldInfo> masterFields, HashSet<string> qualNames,
                                        out FieldList filteredFields, out IList<string> maskedAssocFields)
    {
      filteredFields = new FieldList();
      maskedAssocFields = new List<string>();
      // Null inputs still give empty, non-null outputs, so callers can use both out values without
      // checking them.
      if (masterFields == null || qualNames == null)
      {
        return;
      }
      foreach (var field in masterFields)
      {
        bool addField;
        if (field.PropertyName.StartsWith(QUALIFIERS_PREFIX))
        {
          // For example, "Qualifiers.Depth" is looked up as "Depth" in qualNames.
          var qualName = field.PropertyName.Substring(QUALIFIERS_PREFIX.Length);
          addField = qualNames.Contains(qualName);
        }
        else
        {
          // Keep all non-qualifier (built-in) fields.
          maskedAssocFields.Add(field.PropertyName);
          addField = true;
        }
        if (addField)
        {
          filteredFields.Add(field);
        }
        else
        {
          // We intentionally hide qualifiers that don't have a visible value, including null and empty value.
          maskedAssocFields.Add(field.PropertyName);
        }
      }
    }

    /// <summary>
    /// Filters out qualifiers that are not in the provided set from the list of fields.
    /// </summary>
    public static FieldList FilterQualifiers(IEnumerable<FieldInfo> masterFields, HashSet<string> qualNames)
    {
      FieldList result;
      IList<string> maskedFields;
      FilterQualifiers(masterFields, qualNames, out result, out maskedFields);
      return result;
    }

    /// <summary>
    /// Filters out qualifiers that are not in the provided set from the list of fields.
    /// Also returns the property names that were masked.
    /// </summary>
    public static void FilterQualifiers(FieldList masterFields, HashSet<string> qualNames, FieldTree masterFieldTree,
                                        out FieldList filteredFields, out IList<string> maskedAssocFields, out FieldTree filteredFieldTree,
                                        bool includeNodesNotInTree = false)
    {
      FilterQualifiers(masterFields, qualNames, out filteredFields, out maskedAssocFields);

      // When there is no usable tree, filteredFieldTree is null, but filteredFields and
      // maskedAssocFields are already filled by the call above.
      if (masterFieldTree == null || masterFieldTree.Nodes == null || masterFieldTree.Nodes.Count < 1 ||
          filteredFields == null || qualNames == null)
      {
        filteredFieldTree = null;
        return;
      }
      // The set gives fast lookups by property name while walking every tree node.
      var allPropertyNames = new HashSet<string>(filteredFields.Select(f => f.PropertyName));
      var visibleNodeIds = new HashSet<NumId>();
      var visibleFields = new HashSet<string>();
      var bChange = false;
      foreach (var node in masterFieldTree.Nodes.Where(n => !string.IsNullOrEmpty(n.FieldName)))
      {
        var fieldName = node.FieldName;
        if (allPropertyNames.Contains(fieldName))
        {
          bChange = true;
        }
        else
        {
          // Note that some qualifier names overlap with built-in field names.
          // Make sure we use the correct qualifier field name here,
          // in case the built-in and qualifier field names overlap.
          var qualifierFieldName = QUALIFIERS_PREFIX + fieldName;
          if (allPropertyNames.Contains(qualifierFieldName))
          {
            // This changes the node in the caller's master tree, so later reads of that tree see
            // the qualified name.
            node.FieldName = qualifierFieldName; // Replace unqualified with qualified name
            bChange = true;
          }
        }
        if (bChange)
        {
          var field = filteredFields[node.FieldName];
          if (field != null)
          {
            visibleFields.Add(field.PropertyName);
            visibleNodeIds.Add(node.NodeId);
            // An existing label is kept. The caption is only a fallback, and it is also written
            // into the master tree node.
            if (string.IsNullOrEmpty(node.NodeLabel))
            {
              node.NodeLabel = field.Caption;
            }
          }
        }
      }
      // Propagate visibility towards top of the tree
      do
      {
        // Each pass makes group nodes visible one level further up, and the loop ends after a pass
        // adds nothing. A group three levels above a visible field therefore needs three passes.
        bChange = false;
        // Make each invisible group node visible if it has any visible children
        foreach (var node in masterFieldTree.Nodes.Where(n => string.IsNullOrEmpty(n.FieldName) && !visibleNodeIds.Contains(n.NodeId)))
        {
          if (masterFieldTree.Nodes.Any(n => n.ParentId == node.NodeId && visibleNodeIds.Contains(n.NodeId)))
          {
            // At least one child node is visible
            bChange = true;
            visibleNodeIds.Add(node.NodeId);
          }
        }
      } while (bChange);

      // Set the visible nodes
      var nodeList = masterFieldTree.Nodes.Where(n => visibleNodeIds.Contains(n.NodeId)).ToList();

      // Add missing fields so they are visible in quick search grids.
      if (includeNodesNotInTree)
      {
        // Pick a new ID well out of range of other IDs to avoid duplication.
        var noId = int.MaxValue - 1;
        // Synthetic IDs count down from int.MaxValue - 1. For example, three extra fields get
        // int.MaxValue - 1, int.MaxValue - 2 and int.MaxValue - 3.
        foreach (var field in filteredFields)
        {
          if (!visibleFields.Contains(field.PropertyName))
          {
            nodeList.Add(new FieldNode { NodeId = new NumId(noId), FieldName = field.PropertyName, NodeLabel = field.Caption });
            --noId;
          }
        }
      }

      // An empty node list gives a null tree rather than an empty one.
      filteredFieldTree = nodeList.Count > 0 ? new FieldTree { Nodes = nodeList } : null;
    }
  }
}
