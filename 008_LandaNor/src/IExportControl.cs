/*
 * Export panels expose one boolean path check through this interface.
 */
namespace LandaNor {
  public interface IExportControl {
    bool CheckPath();
  }
}
