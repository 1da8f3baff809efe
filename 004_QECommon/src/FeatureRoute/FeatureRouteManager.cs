/*
 * Tracks, per route key, the registered controllers and the callbacks subscribed to them, with
 * every change made under one lock. Registering or unregistering a controller calls each
 * subscriber of its key with true or false. Subscribing replays every controller already
 * registered as online, so a subscriber sees the same set whatever the order. Keys whose list
 * empties are removed. Callbacks run while the lock is held.
 */
using QEDebug;

namespace FeatureRoute;

public class FeatureRouteManager
{
    private readonly Dictionary<FeatureRouteType, List<IFRController>> m_RegisteredControler = new();
    private readonly Dictionary<FeatureRouteType, List<OnControlerDelegate>> m_Subscribes = new();
    private readonly object m_Lock = new();

    /// <summary>
    /// 控制器状态变更委托
    /// </summary>
    /// <param name="controler">控制器</param>
    /// <param name="bOnline">true=上线, false=下线</param>
    public delegate void OnControlerDelegate(IFRController controler, bool bOnline);

    /// <summary>
    /// 注册控制器
    /// </summary>
    /// <param name="key">功能路由类型</param>
    /// <param name="controler">控制器实例</param>
    /// <returns>是否注册成功</returns>
    public bool Register(in FeatureRouteType key, IFRController controler)
    {
        lock (m_Lock)
        {
            if (!m_RegisteredControler.TryGetValue(key, out var pControlers))
            {
                // The first controller for a key creates that key's list.
                m_RegisteredControler[key] = [controler];
            }
            else
            {
                QE.Verify(pControlers != null);
                QE.Verify(!pControlers.Contains(controler));
                pControlers.Add(controler);
            }

            if( m_Subscribes.TryGetValue(key, out var pSubscribes) && pSubscribes != null )
            {
                // A copy is iterated so that a callback which subscribes or unsubscribes cannot
                // change the list mid-loop; the re-entrant lock lets such a call proceed on this
                // thread.
                foreach (var pSubscribe in pSubscribes.ToArray())
                {
                    pSubscribe(controler, true);
                }
            }
        }
        
        // Every call that completes reports success.
        return true;
    }

    /// <summary>
    /// 注销控制器
    /// </summary>
    /// <param name="key">功能路由类型</param>
    /// <param name="controler">控制器实例</param>
    public void Unregister(in FeatureRouteType key, IFRController controler)
    {
        lock (m_Lock)
        {
            if( m_RegisteredControler.TryGetValue(key, out var pControlers) &&
                QE.Verify(pControlers != null) )
            {
                pControlers.Remove(controler);

                // Subscribers hear of the removal whether or not the controller was in the list.
                if (m_Subscribes.TryGetValue(key, out var pSubscribes) && pSubscribes != null)
                {
                    foreach (var pSubscribe in pSubscribes.ToArray())
                    {
                        pSubscribe(controler, false);
                    }
                }

                // An emptied entry is removed, so a later Register for this key builds a new list.
                if (pControlers.Count == 0)
                {
                    m_RegisteredControler.Remove(key);
                }
            }
        }
    }

    /// <summary>
    /// 订阅控制器状态变更
    /// </summary>
    /// <param name="key">功能路由类型</param>
    /// <param name="OnControlerChanged">状态变更回调</param>
    public void Subscribe(in FeatureRouteType key, in OnControlerDelegate OnControlerChanged )
    {
        lock (m_Lock)
        {
            if (!m_Subscribes.TryGetValue(key, out var pSubscribes))
            {
                m_Subscribes[key] = [ OnControlerChanged ];
            }
            else
            {
                QE.Verify(pSubscribes != null);
                QE.Verify(!pSubscribes.Contains(OnControlerChanged));
                pSubscribes.Add(OnControlerChanged);
            }

            // An absent key yields an empty list, so nothing is replayed; otherwise the new
            // callback gets each current controller as online.
            foreach( var pControler in m_RegisteredControler.GetValueOrDefault(key, []) )
            {
                OnControlerChanged(pControler, true);
            }
        }
    }

    /// <summary>
    /// 取消订阅控制器状态变更
    /// </summary>
    /// <param name="key">功能路由类型</param>
    /// <param name="OnControlerChanged">状态变更回调</param>
    public void Unsubscribe(in FeatureRouteType key, OnControlerDelegate OnControlerChanged)
    {
        lock (m_Lock)
        {
            if( m_Subscribes.TryGetValue(key, out var pSubscribes) && pSubscribes != null )
            {
                pSubscribes.Remove(OnControlerChanged);

                // Dropping the empty entry lets the next Subscribe create a fresh list.
                if (pSubscribes.Count == 0 )
                {
                    m_Subscribes.Remove(key);
                }
            }
        }
    }
}
