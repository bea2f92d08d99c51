/*
 * A chromosome item with a length and an order number, plus a comparison that sorts chromosomes by
 * OrderNo and then by name.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class NgsBaseChromModel : ChromosomeItem
    {
        public int Length { get; set; }
        public int OrderNo { get; set; }

        public NgsBaseChromModel(NumId genomeDnaId)
            : base()
        {
            GenomeDnaId = genomeDnaId;
        }
        public NgsBaseChromModel()
            : base()
        {
        }
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// A null sorts after any instance, and two nulls are equal. Ties on OrderNo go to
        /// NaturalCompare with the flag true. If the names are still equal, NaturalCompare runs
        /// again with false, so names that tie under the first pass can still be told apart.
        /// </summary>
        public static int CompareOrderNo(NgsBaseChromModel a, NgsBaseChromModel b)
        {
            if (a == null)
            {
                return (b == null) ? 0 : 1;
            }
            if (b == null)
            {
                return -1;
            }
            var result = a.OrderNo.CompareTo(b.OrderNo);
            if (result != 0)
            {
                return result;
            }
            result = Qualara.Common.QualaraUtil.NaturalCompare(a.Name, b.Name, true);
            return result == 0 ? Qualara.Common.QualaraUtil.NaturalCompare(a.Name, b.Name, false) : result;
        }
    }
}
