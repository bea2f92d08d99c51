namespace Qualara.GUI.Animation
{
    /// <summary>
    /// A control that redraws itself on request, at once or when its own refresh throttling allows.
    /// </summary>
    public interface IRefreshCapable
    {
        void RefreshIfNeeded();
    }
}
