/*
 * Distance measures for the k-d tree: point to point, and point to a box.
 */
namespace Qualara.Collections.KDTree
{
    public interface DistanceFunctions
	{
		double Distance(double[] p1, double[] p2);
		double DistanceToRectangle(double[] point, double[] min, double[] max);
	}
}
