namespace FeatureRoute;

public abstract class FRController : IFRController
{
    /// <summary>
    /// 注册控制器到路由管理器
    /// </summary>
    /// <param name="key">功能路由类型</param>
    /// <param name="manager">功能路由管理器</param>
    /// <returns>是否注册成功</returns>
    public bool RegisterControler(in FeatureRouteType key, FeatureRouteManager manager)
    {
        return manager.Register(in key, this);
    }

    /// <summary>
    /// 从路由管理器注销控制器
    /// </summary>
    /// <param name="key">功能路由类型</param>
    /// <param name="manager">功能路由管理器</param>
    public void UnregisterControler(in FeatureRouteType key, FeatureRouteManager manager)
    {
        manager.Unregister(key, this);
    }
}
