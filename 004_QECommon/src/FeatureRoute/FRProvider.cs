/*
 * Ties a subclass to one manager and key, so it hears of controllers registered there, earlier or
 * later, and of their removal.
 */
namespace FeatureRoute;

public abstract class FRProvider : IFRProvider
{
    protected readonly FeatureRouteManager m_Manager;
    protected readonly FeatureRouteType m_Key;

    protected FRProvider(FeatureRouteManager manager, in FeatureRouteType key)
    {
        m_Manager = manager;
        m_Key = key;
    }

    public void Subscribe()
    {
        m_Manager.Subscribe(in m_Key, OnControlerChanged );
    }

    public void Unsubscribe()
    {
        // A fresh delegate still matches the subscribed one, as delegates of the same method and
        // instance compare equal.
        m_Manager.Unsubscribe(in m_Key, OnControlerChanged );
    }

    /// <summary>
    /// 控制器状态变更回调
    /// </summary>
    /// <param name="controler">控制器</param>
    /// <param name="bOnline">是否在线</param>
    protected abstract void OnControlerChanged(IFRController controler, bool bOnline);
}
