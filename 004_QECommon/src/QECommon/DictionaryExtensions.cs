/*
 * Builds a dictionary from a sequence that may repeat keys: the first element seen for each key
 * wins, and later elements with the same key are skipped.
 */
namespace QECommon;

public static class DictionaryExtensions
{
    public static Dictionary<TKey, TValue> ToDistinctDictionary<TElement, TKey, TValue>(
        this IEnumerable<TElement> source,
        Func<TElement, TKey> keyGetter,
        Func<TElement, TValue> valueGetter)
        where TKey : notnull
    {
        var dictionary = new Dictionary<TKey, TValue>();
        foreach (var element in source)
        {
            var key = keyGetter(element);
            // Checking first keeps Add from throwing on duplicate keys, and valueGetter runs only
            // for the first element of each key.
            if (!dictionary.ContainsKey(key))
            {
                dictionary.Add(key, valueGetter(element));
            }
        }

        return dictionary;
    }
}
