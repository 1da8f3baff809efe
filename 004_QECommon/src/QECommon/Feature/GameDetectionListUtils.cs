/*
 * Produces game lists from an existing one by appending, replacing or removing a GAME_INFO,
 * matching entries by normalized path. Each method returns either a new list or the original one
 * and never writes into the input array.
 */
using System;
using System.Linq;

namespace QECommon.Feature {
    internal static class GameDetectionListUtils {
        /// <summary>
        /// A null array counts as empty, so appending to it gives a one-element list. No duplicate
        /// check is made.
        /// </summary>
        public static GAME_INFO_LIST Append(this in GAME_INFO_LIST currentList, in GAME_INFO gameInfo)
        {
            GAME_INFO_LIST updated = new GAME_INFO_LIST();

            GAME_INFO[] currentItems = currentList.GameInfoList ?? Array.Empty<GAME_INFO>();

            int offset = 0;
            // The new array is one longer than the old; existing items are copied first and the
            // new item goes in the last slot.
            var list = new GAME_INFO[currentItems.Length + 1];

            var from = new ReadOnlySpan<GAME_INFO>(currentItems);
            from.CopyTo(new System.Span<GAME_INFO>(list).Slice(offset, from.Length));
            offset += from.Length;

            list[offset] = gameInfo;
            offset++;

            updated.GameInfoList = list;
            return updated;
        }

        public static GAME_INFO_LIST Delete(this in GAME_INFO_LIST currentList, string gamePath)
        {
            // A blank or whitespace path returns the input list itself, untouched.
            if (string.IsNullOrWhiteSpace(gamePath))
            {
                return currentList;
            }

            GAME_INFO_LIST updated = new GAME_INFO_LIST();
            System.Collections.Generic.List<GAME_INFO> filteredList = new System.Collections.Generic.List<GAME_INFO>();
            // Every entry whose path matches is dropped, so duplicates of one game go together.
            filteredList.AddRange(
                (currentList.GameInfoList ?? Array.Empty<GAME_INFO>())
                .Where(item => !IsSameGamePath(item.Path, gamePath)));

            updated.GameInfoList = filteredList.ToArray();
            return updated;
        }

        public static GAME_INFO_LIST Update(this in GAME_INFO_LIST currentList, in GAME_INFO gameInfo)
        {
            GAME_INFO[] currentItems = currentList.GameInfoList ?? Array.Empty<GAME_INFO>();
            GAME_INFO updatedGameInfo = gameInfo;
            // Only the first match is replaced. With no match, the input list itself is returned.
            int updateIndex = Array.FindIndex(currentItems, item => IsSameGamePath(item.Path, updatedGameInfo.Path));
            if (updateIndex < 0)
            {
                return currentList;
            }

            GAME_INFO[] updatedItems = new ReadOnlySpan<GAME_INFO>(currentItems).ToArray();
            updatedItems[updateIndex] = updatedGameInfo;
            return new GAME_INFO_LIST
            {
                GameInfoList = updatedItems,
            };
        }

        private static bool IsSameGamePath(string leftPath, string rightPath)
        {
            // Both paths pass through the path filter's normalization and its comparison mode, so
            // matching follows its rules.
            return string.Equals(
                GameDetectionPathFilter.NormalizeGamePath(leftPath),
                GameDetectionPathFilter.NormalizeGamePath(rightPath),
                GameDetectionPathFilter.GetPathComparison());
        }
    }
}
