/*
 * Pairs a display label with any value for list controls. Equality covers both fields, and
 * ToString falls back from the label to the value.
 */
namespace NorveRel.CommonModels
{
    public class DropdownItem : IDropdownItem
    {
        public string Label { get; set; }
        public object Value { get; set; }

        public DropdownItem(string label, object value)
        {
            Label = label;
            Value = value;
        }

        public DropdownItem() : this(null, null) { }

        public bool Equals(DropdownItem other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Label, Label) && Equals(other.Value, Value);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so an instance of a derived class never equals a
            // DropdownItem.
            if (obj.GetType() != typeof(DropdownItem))
            {
                return false;
            }

            return Equals((DropdownItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes both fields, as Equals compares both. Nulls count as 0, and unchecked
                // lets the multiply wrap on overflow.
                return ((Label != null ? Label.GetHashCode() : 0) * 397) ^ (Value != null ? Value.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            // Label "" with Value 5 gives "5", while a null label with a null value gives an empty
            // string.
            return string.IsNullOrEmpty(Label) ? Value == null ? "" : Value.ToString() : Label;
        }
    }
}
