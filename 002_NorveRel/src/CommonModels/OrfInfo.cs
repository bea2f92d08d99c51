/*
 * Value type holding an annotation id with start and end positions in readonly fields.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public struct OrfInfo
    {
        public readonly NumId AnnotId;
        public readonly int Start, End;

        public OrfInfo(NumId annotId, int start, int end)
        {
            AnnotId = annotId;
            Start = start;
            End = end;
        }

        /// <summary>
        /// Unboxes a boxed OrfInfo; any other object, including null, throws ArgumentException.
        /// </summary>
        public OrfInfo(object value)
        {
            if (value is OrfInfo orfInfo)
            {
                AnnotId = orfInfo.AnnotId;
                Start = orfInfo.Start;
                End = orfInfo.End;
            }
            else throw new System.ArgumentException(nameof(value));
        }

        public OrfInfo(OrfInfo other)
        {
            AnnotId = other.AnnotId;
            Start = other.Start;
            End = other.End;
        }
    }
}
