/*
 * Launch view that holds its parent controller and updates from a LaunchSearchStatus.
 */
namespace Garvanor.Launch
{
    public interface IGarvanorLaunchView
    {
        GarvanorLaunchController ParentController { get; set; }

        void Update(LaunchSearchStatus launchSearchStatus);
    }
}
