/*
 * Keeps, for each focus source, a list of path subscriptions sorted by path, then platform, then
 * collection type. It answers which subscribed target a focused process path belongs to. Register
 * first removes any entry with the same source, platform and path, so each such combination
 * appears only once. Resolve copies the list under the lock and searches the copy outside it. It
 * walks from the end, so paths that extend a shorter path are seen before that shorter path.
 */
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager
{
	internal readonly record struct FocusSubscriptionEntry(FOCUS_SOURCE Source, string Platform, string Path, COLLECTION_TYPE CollectionType);

	private sealed class FocusSubscriptionEntryPathComparer : IComparer<FocusSubscriptionEntry>
	{
		public static FocusSubscriptionEntryPathComparer Instance { get; } = new();

		/// <summary>
		/// Sorting by path first keeps the list path-ordered for the binary insert and for
		/// Resolve's backward walk. Platform and collection type only break ties.
		/// </summary>
		public int Compare(FocusSubscriptionEntry x, FocusSubscriptionEntry y)
		{
			int pathCompareResult = string.Compare(x.Path, y.Path, GameDetectionPathFilter.GetPathComparison());
			if (pathCompareResult != 0)
				return pathCompareResult;

			int platformCompareResult = string.Compare(x.Platform, y.Platform, StringComparison.Ordinal);
			if (platformCompareResult != 0)
				return platformCompareResult;

			return x.CollectionType.CompareTo(y.CollectionType);
		}
	}

	public void RegisterFocusSubscription(in FOCUS_SUBSCRIBE_INFO subscription)
	{
		// Ext is used as the platform name. An unknown platform makes GetDetector log a warning,
		// and the subscription is dropped.
		GDDetector? detector = GetDetector(subscription.Ext);
		if (detector == null)
			return;

		string path = NormalizeFocusPath(subscription.Path);
		if (string.IsNullOrWhiteSpace(path))
			return;

		// The stored platform and collection type come from the detector, not from the request.
		FocusSubscriptionEntry entry = new(subscription.Source, detector.Platform(), path, detector.CollectionType);

		lock (m_FocusSubscriptionLock)
		{
			if (!m_FocusSubscriptions.TryGetValue(subscription.Source, out List<FocusSubscriptionEntry>? subscriptions))
			{
				subscriptions = new List<FocusSubscriptionEntry>();
				m_FocusSubscriptions[subscription.Source] = subscriptions;
			}

			// The match ignores collection type, so registering again replaces the old entry
			// rather than adding a second one.
			int removeIndex = subscriptions.FindIndex(item =>
				AreSameSubscription(in item, entry.Source, entry.Platform, entry.Path));
			if (removeIndex >= 0)
				subscriptions.RemoveAt(removeIndex);

			InsertSubscriptionInPathOrder(subscriptions, entry);
		}
	}

	public void UnregisterFocusSubscription(in FOCUS_SUBSCRIBE_INFO subscription)
	{
		FOCUS_SOURCE source = subscription.Source;
		// Unregister does not look up a detector. It matches the raw Ext string ordinally against
		// the platform that was stored from detector.Platform().
		string platform = subscription.Ext;
		string normalizedTargetPath = NormalizeFocusPath(subscription.Path);

		if (string.IsNullOrWhiteSpace(normalizedTargetPath))
			return;

		lock (m_FocusSubscriptionLock)
		{
			if (!m_FocusSubscriptions.TryGetValue(source, out List<FocusSubscriptionEntry>? subscriptions))
				return;

			subscriptions.RemoveAll(item =>
				AreSameSubscription(in item, source, platform, normalizedTargetPath));

			// Empty lists are removed, so the missing-key check in ResolveFocusedTargetPath also
			// covers the empty case.
			if (subscriptions.Count == 0)
				m_FocusSubscriptions.Remove(source);
		}
	}

	/// <summary>
	/// 解析焦点进程命中的订阅目标路径。
	/// </summary>
	/// <param name="source">焦点来源。</param>
	/// <param name="focusedPath">当前焦点进程的路径。</param>
	/// <returns>命中的目标目录；未命中返回空。</returns>
	public string ResolveFocusedTargetPath(FOCUS_SOURCE source, string focusedPath)
	{
		FocusSubscriptionEntry[] subscriptions;
		lock (m_FocusSubscriptionLock)
		{
			if (!m_FocusSubscriptions.TryGetValue(source, out List<FocusSubscriptionEntry>? entries) || entries.Count == 0)
				return string.Empty;

			// The list is copied so that matching runs without holding the lock.
			subscriptions = entries.ToArray();
		}

		return ResolveFocusedTargetPath(subscriptions, focusedPath);
	}

	internal static string ResolveFocusedTargetPath(IReadOnlyList<FocusSubscriptionEntry> subscriptions, string focusedPath)
	{
		string normalizedFocusedPath = NormalizeFocusPath(focusedPath);
		if (string.IsNullOrWhiteSpace(normalizedFocusedPath))
			return string.Empty;

		string subscriptionPath = string.Empty;
		// FILE entries match only an exact path, and return at once. For folder entries, an exact
		// match is remembered and the walk continues, so a later exact FILE match still wins. A
		// child-folder match returns at once, but only if no exact folder match has been found
		// yet. Example: with folder C:\Games and focused path C:\Games\Foo\bar.exe,
		// IsChildFolderMatch succeeds and C:\Games is returned.
		for (int subscriptionIndex = subscriptions.Count - 1; subscriptionIndex >= 0; subscriptionIndex--)
		{
			FocusSubscriptionEntry subscription = subscriptions[subscriptionIndex];
			if (subscription.CollectionType == COLLECTION_TYPE.FILE)
			{
				if (string.Equals(subscription.Path, normalizedFocusedPath, GameDetectionPathFilter.GetPathComparison()))
					return subscription.Path;
				continue;
			}

			if (string.IsNullOrWhiteSpace(subscriptionPath) && string.Equals(subscription.Path, normalizedFocusedPath, GameDetectionPathFilter.GetPathComparison()))
			{
				subscriptionPath = subscription.Path;
				continue;
			}

			if (string.IsNullOrWhiteSpace(subscriptionPath) && IsChildFolderMatch(subscription.Path, normalizedFocusedPath))
				return subscription.Path;
		}

		return subscriptionPath;
	}

	/// <summary>
	/// Uses the same normalization as game paths, so stored paths and focused paths compare alike.
	/// </summary>
	internal static string NormalizeFocusPath(string targetPath)
	{
		return NormalizeGamePath(targetPath);
	}

	internal static bool IsChildFolderMatch(string candidateFolderPath, string focusedPath)
	{
		// The focused path must be strictly longer than the folder and have a separator right
		// after the prefix. So C:\Game does not match C:\Games\x.exe, because the next character
		// is 's'.
		if (string.IsNullOrWhiteSpace(candidateFolderPath) || focusedPath.Length <= candidateFolderPath.Length)
			return false;

		if (!focusedPath.StartsWith(candidateFolderPath, GameDetectionPathFilter.GetPathComparison()))
			return false;

		char separator = focusedPath[candidateFolderPath.Length];
		return separator == Path.DirectorySeparatorChar || separator == Path.AltDirectorySeparatorChar;
	}

	private static bool AreSameSubscription(in FocusSubscriptionEntry subscription, FOCUS_SOURCE source, string platform, string path)
	{
		return subscription.Source == source &&
			string.Equals(subscription.Platform, platform, StringComparison.Ordinal) &&
			string.Equals(subscription.Path, path, GameDetectionPathFilter.GetPathComparison());
	}

	private static void InsertSubscriptionInPathOrder(List<FocusSubscriptionEntry> subscriptions, FocusSubscriptionEntry entry)
	{
		// When no equal entry exists, BinarySearch returns the complement of the insertion point.
		// Flipping it keeps the list sorted.
		int index = subscriptions.BinarySearch(entry, FocusSubscriptionEntryPathComparer.Instance);
		if (index < 0)
			index = ~index;
		subscriptions.Insert(index, entry);
	}
}
