/*
 * Declares an empty BlastMapper class within the Qualara.Blast namespace.
 */
using Qualara.Db;
using Qualara.Db.Query;
using Qualara.Exceptions;

namespace Qualara.Blast {
  public class BlastMapper {
  }

}
