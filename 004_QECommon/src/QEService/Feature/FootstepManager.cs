/*
 * Loads a game list and a per-product table of config items from two JSON files in a Footstep
 * folder under the app's base directory, and pushes each product's items to callbacks registered
 * for it. Every product name passed in is first run through
 * FootstepProductNames.GetConfigProductName, so aliases share one key in both the product table
 * and the listener table. Listeners may register before Start; a successful load then calls those
 * whose product exists in the loaded table. Stop empties games, products and listeners, so
 * listeners must register again.
 */
using common.Footstep;
using System.Text.Json;

namespace QEService.Feature
{
    internal class FootstepManager
    {
        private static readonly string FOOTSTEP_MAP_FILE = Path.Combine(AppContext.BaseDirectory, "Footstep", "games_map.json");
        private static readonly string FOOTSTEP_PRODUCT_FILE = Path.Combine(AppContext.BaseDirectory, "Footstep", "foot_step_config.json");

        private List<GameItem> m_GameItems = new List<GameItem>();
        private Dictionary<string, List<ConfigItem>> m_Products = new Dictionary<string, List<ConfigItem>>();
        private Dictionary<string, List<Action<List<ConfigItem>>>> m_Listeners = new Dictionary<string, List<Action<List<ConfigItem>>>>();

        public bool Start()
        {
            return Load(FOOTSTEP_MAP_FILE, FOOTSTEP_PRODUCT_FILE);
        }

        public void Stop()
        {
            m_GameItems.Clear();
            m_Products.Clear();
            m_Listeners.Clear();
        }

        bool Load(string mapFile, string productFile)
        {
            try
            {
                // The null-coalescing fallback covers a file whose JSON is the literal null,
                // leaving an empty collection instead of a null field.
                m_GameItems = JsonSerializer.Deserialize<List<GameItem>>(File.ReadAllText(mapFile)) ?? new List<GameItem>();
                m_Products = JsonSerializer.Deserialize<Dictionary<string, List<ConfigItem>>>(File.ReadAllText(productFile)) ?? new Dictionary<string, List<ConfigItem>>();
                // Runs only after both files are parsed, so callbacks always see the newly loaded
                // table.
                NotifyAllListeners();
                return true;
            }
            catch (Exception ex)
            {
                // Both collections are emptied, including any game list already replaced before
                // the product file failed.
                m_GameItems.Clear();
                m_Products.Clear();
                QEDebug.Log.Error($"FootstepManager Load failed! ex={ex}");
                return false;
            }
        }

        /// <summary>
        /// 注册监听
        /// </summary>
        /// <param name="productName">产品名称</param>
        /// <param name="listener">回调函数</param>
        public void RegisterListener(string productName, Action<List<ConfigItem>> listener)
        {
            // Aliases collapse here, e.g. "Q350B" and "Q350T" translate to the same name, so both
            // register into one list.
            productName = FootstepProductNames.GetConfigProductName(productName);

            if (!m_Listeners.ContainsKey(productName))
            {
                m_Listeners.Add(productName, new List<Action<List<ConfigItem>>>());
            }
            // The same delegate can be added twice and is then invoked twice per notification.
            m_Listeners[productName].Add(listener);
        }

        /// <summary>
        /// 取消监听
        /// </summary>
        /// <param name="productName">产品名称</param>
        /// <param name="listener">回调函数</param>
        public void UnregisterListener(string productName, Action<List<ConfigItem>> listener)
        {
            productName = FootstepProductNames.GetConfigProductName(productName);
            if (m_Listeners.ContainsKey(productName))
            {
                // List.Remove drops only the first matching delegate, so a doubly registered
                // callback needs two calls.
                m_Listeners[productName].Remove(listener);
                // Empty lists are removed, so the keys hold only products with at least one
                // listener.
                if (m_Listeners[productName].Count == 0)
                    m_Listeners.Remove(productName);
            }
        }

        void NotifyListeners(string productName)
        {
            productName = FootstepProductNames.GetConfigProductName(productName);
            if (m_Listeners.ContainsKey(productName))
            {
                // A product with listeners but no entry in the loaded table yields null, and its
                // callbacks are skipped.
                List<ConfigItem>? configItems = m_Products.FirstOrDefault(p => p.Key == productName).Value;
                if (configItems != null)
                {
                    foreach (var listener in m_Listeners[productName])
                    {
                        // Each callback gets the same list held in the product table, not a copy.
                        listener.Invoke(configItems);
                    }
                }
            }
        }

        void NotifyAllListeners()
        {
            foreach (var productName in m_Listeners.Keys)
            {
                NotifyListeners(productName);
            }
        }



        /// <summary>
        /// 产品音效参数配置
        /// </summary>
        /// <param name="productName">产品名</param>
        /// <returns>返回一个参数配置数组</returns>
        public List<ConfigItem> GetProductConfig(string productName)
        {
            productName = FootstepProductNames.GetConfigProductName(productName);

            // An unknown product gets a fresh empty list that is not stored.
            if (m_Products.ContainsKey(productName))
            {
                // Returns the stored list itself, so edits by the caller change what later
                // listeners receive.
                return m_Products[productName];
            }
            return new List<ConfigItem>();
        }

        /// <summary>
        /// 获取游戏列表
        /// </summary>
        public List<GameItem> GetGameItems()
        {
            // Empty before a successful load, after a failed one and after Stop.
            return m_GameItems;
        }
    }
}
