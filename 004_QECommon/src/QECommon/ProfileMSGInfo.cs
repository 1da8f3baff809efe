using System.Reflection;

namespace QECommon
{
    /// <summary>
    /// The profile properties by name, with the type of their value and their id: how the values
    /// of a profile file are read back. Built from the ProfileProperty classes and their ID and NAME.
    /// </summary>
    public static class ProfileMSGInfo
    {
        public static readonly IReadOnlyDictionary<string, PROFILE_ITEM> PROFILE_MSG_LIST = Build();

        private static Dictionary<string, PROFILE_ITEM> Build()
        {
            var list = new Dictionary<string, PROFILE_ITEM>();
            foreach (Type type in typeof(ProfileMSGInfo).Assembly.GetTypes())
            {
                Type baseType = type.BaseType;
                while (baseType != null && !(baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(ProfileProperty<>)))
                {
                    baseType = baseType.BaseType;
                }
                object name = type.GetField("NAME", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                object id = type.GetField("ID", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (baseType == null || type.IsAbstract || name is not string propertyName || id == null)
                {
                    continue;
                }
                list[propertyName] = new PROFILE_ITEM { ValueType = baseType.GetGenericArguments()[0], ID = Convert.ToInt32(id) };
            }
            return list;
        }
    }
}
