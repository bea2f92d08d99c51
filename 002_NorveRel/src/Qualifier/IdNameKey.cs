/*
 * Identifies an item by a numeric id plus a name, renders both into one key string, and compares
 * and hashes by value on both parts so that equal keys hash alike.
 */
using System;
using System.Text;
using Qualara.Db;
using Qualara.DataStore;
using JetBrains.Annotations;

namespace NorveRel.Qualifier
{
  public class IdNameKey : IItemKey, IEquatable<IdNameKey>
  {
    public NumId Id { get; }
    [NotNull] public string Name { get; }

    public IdNameKey(NumId id, [NotNull] string name)
    {
      Id   = id;
      Name = name;
    }

    public string ToKeyString()
    {
      var buff = new StringBuilder();
      // The key string is this prefix, the id's string form, an underscore, then the name.
      buff.Append("IdName_");
      buff.Append(Id);
      buff.Append("_");
      buff.Append(Name);
      return buff.ToString();
    }

    public bool Equals(IdNameKey other)
    {
      // The name is compared with string.Equals, which is ordinal and case-sensitive.
      return Id == other?.Id && Name.Equals(other.Name);
    }

    public override bool Equals(object obj)
    {
      if(ReferenceEquals(null, obj))
      {
        return false;
      }

      if(ReferenceEquals(this, obj))
      {
        return true;
      }

      if(obj.GetType() != GetType())
      {
        return false;
      }

      return Equals((IdNameKey) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        unchecked
        {
          return (Id.GetHashCode() * 397) ^ Name.GetHashCode();
        }
      }
    }
  }
}
