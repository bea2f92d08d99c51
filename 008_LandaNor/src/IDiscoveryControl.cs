/*
 * Discovery panels are set up with a task, report whether discover, cancel and finish are allowed,
 * and receive tree node clicks.
 */
using Crs.Func;

namespace LandaNor {
  public interface IDiscoveryControl {
    void Init(Task currentTask);
    bool CanDiscover { get; }
    bool CanCancel { get; }
    bool CanFinish { get; }

    void Cancel();
    void Finish();
    void Discover();
    void NodeClicked(DiscHier.INode node);
    void NodeDoubleClicked(DiscHier.INode node);
  }
}
