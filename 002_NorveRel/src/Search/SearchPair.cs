/*
 * Immutable pair of search subject and topic with value equality, so two pairs holding the same
 * subject and topic compare equal and produce the same hash.
 */
namespace NorveRel.Search
{

    public class SearchPair
    {
        public readonly SearchSubject Subject;
        public readonly SearchTopic Topic;

        public SearchPair(SearchSubject subject, SearchTopic topic)
        {
            Subject = subject;
            Topic = topic;
        }

        public bool Equals(SearchPair other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Subject, Subject) && Equals(other.Topic, Topic);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type check, so an instance of a derived class never equals a SearchPair
            // through this method.
            if (obj.GetType() != typeof(SearchPair))
            {
                return false;
            }

            return Equals((SearchPair) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the subject hash by 397 before the XOR spreads it, so the two parts mix
            // rather than cancel.
            return (Subject.GetHashCode() * 397) ^ Topic.GetHashCode();
        }
    }

}
