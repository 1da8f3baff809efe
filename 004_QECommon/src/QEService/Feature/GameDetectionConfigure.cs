/*
 * Keeps the game-detection settings and the game list in one in-memory snapshot, writes each
 * change to a DeviceProfile file through four prof objects, and reports changes through the
 * registered callbacks. Register stores the callbacks and binds the prof objects. Start opens the
 * profile, reloads the snapshot from it and moves a single default-game entry to the front of the
 * list. Each mutator updates the snapshot first, then writes the affected value to its prof, then
 * fires a callback. Games are flagged Removed or Uninstalled in place, and an entry is dropped
 * from the list, along with its unshared cached art file, once both flags hold or a
 * Custom-platform entry is removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QECommon;

namespace QEService.Feature
{
    internal class GameDetectionConfigure
    {
        /// <summary>
        /// Returns the profile file path at Start time, so the path is resolved on each Start
        /// rather than once in the constructor.
        /// </summary>
        private readonly Func<string> m_ProfilePathProvider;
        private readonly DeviceProfile m_Profile = new DeviceProfile();
        private readonly IsEnableGameDetectionProf m_IsEnableProf = new IsEnableGameDetectionProf();
        private readonly IsVisibleGameDetectionOverlayProf m_IsOverlayVisibleProf = new IsVisibleGameDetectionOverlayProf();
        private readonly GameListViewTypeProf m_GameListViewTypeProf = new GameListViewTypeProf();
        private readonly GameInfoListProf m_GameInfoListProf = new GameInfoListProf();
        /// <summary>
        /// Current values that the setters compare against and that GetSnapshot returns. Most list
        /// edits change entries of its GameInfoList array in place and then persist the whole
        /// array.
        /// </summary>
        private GameDetectionSnapshot m_Snapshot;
        private GameDetectionConfigureCallbacks m_Callbacks;

        public GameDetectionConfigure(Func<string> profilePathProvider = null)
        {
            m_ProfilePathProvider = profilePathProvider ?? DefaultProfilePathProvider;
            // Values used until Start succeeds: enabled, overlay visible, view type 0, and a list
            // holding only a default-game entry with an empty linked profile id. If Start fails,
            // these stay in place.
            m_Snapshot = new GameDetectionSnapshot
            {
                IsEnabled = 1,
                IsOverlayVisible = 1,
                GameListViewType = 0,
                GameInfoList = new GAME_INFO_LIST
                {
                    GameInfoList =
                    [
                        QECommon.Feature.GameDetectionDefaultGame.Create(string.Empty),
                    ],
                },
            };
        }

        /// <summary>
        /// Start reads every value back through these four prof objects, so Register is meant to be
        /// called before Start.
        /// </summary>
        public void Register(in GameDetectionConfigureCallbacks callbacks)
        {
            m_Callbacks = callbacks;
            m_IsEnableProf.Register(m_Profile, in m_Snapshot.IsEnabled);
            m_IsOverlayVisibleProf.Register(m_Profile, in m_Snapshot.IsOverlayVisible);
            m_GameListViewTypeProf.Register(m_Profile, in m_Snapshot.GameListViewType);
            m_GameInfoListProf.Register(m_Profile, in m_Snapshot.GameInfoList.GameInfoList);
        }

        public void Unregister()
        {
            // Unbinds the prof objects in the reverse of the order Register bound them.
            m_GameInfoListProf.Unregister();
            m_GameListViewTypeProf.Unregister();
            m_IsOverlayVisibleProf.Unregister();
            m_IsEnableProf.Unregister();
        }

        public bool Start()
        {
            var iniPath = m_ProfilePathProvider();
            // On failure, the snapshot is left untouched and no callback fires.
            if (!m_Profile.Start(iniPath))
            {
                return false;
            }

            // Reloading replaces the whole snapshot object. Normalizing afterwards makes sure the
            // loaded list starts with exactly one default entry, even when the file held none or
            // several.
            SyncSnapshotFromProfileInternal();
            EnsureDefaultGameInfoInternal();
            return true;
        }

        public void Stop()
        {
            // Guarded so that calling Stop after a failed Start, or calling it twice, does not
            // stop a profile that is not running.
            if (m_Profile.IsStarted())
            {
                m_Profile.Stop();
            }
        }

        public GameDetectionSnapshot GetSnapshot()
        {
            // Returns the live snapshot object itself, with no copy made in this method.
            return m_Snapshot;
        }

        public void SetIsEnabled(in byte value)
        {
            // An unchanged value returns early, so there is no profile write and no callback. The
            // same pattern holds for the two setters below.
            if (m_Snapshot.IsEnabled == value)
            {
                return;
            }

            m_Snapshot.IsEnabled = value;
            m_IsEnableProf.Set(in value);
            m_Callbacks.OnIsEnabledChanged?.Invoke(in value);
        }

        public void SetIsOverlayVisible(in byte value)
        {
            if (m_Snapshot.IsOverlayVisible == value)
            {
                return;
            }

            m_Snapshot.IsOverlayVisible = value;
            m_IsOverlayVisibleProf.Set(in value);
            m_Callbacks.OnIsOverlayVisibleChanged?.Invoke(in value);
        }

        public void SetGameListViewType(in byte value)
        {
            if (m_Snapshot.GameListViewType == value)
            {
                return;
            }

            m_Snapshot.GameListViewType = value;
            m_GameListViewTypeProf.Set(in value);
            m_Callbacks.OnGameListViewTypeChanged?.Invoke(in value);
        }

        public void SetGameInfoList(in GAME_INFO_LIST value)
        {
            // A null list is treated as empty, and normalization always puts a default entry
            // first. For example, an empty input becomes [default("")], and [A, default(P), B]
            // becomes [default(P), A, B].
            var normalized = NormalizeGameInfoList(value.GameInfoList ?? Array.Empty<GAME_INFO>());
            // If the normalized list equals the current one, nothing is written or reported.
            if (IsSameGameInfoList(m_Snapshot.GameInfoList.GameInfoList, normalized))
            {
                return;
            }

            m_Snapshot.GameInfoList = new GAME_INFO_LIST
            {
                GameInfoList = normalized,
            };
            m_GameInfoListProf.Set(in normalized);
            // The callback receives the new list, not the caller's unnormalized input.
            m_Callbacks.OnGameInfoListChanged?.Invoke(in m_Snapshot.GameInfoList);
        }

        public void SetGameInfoList(GAME_INFO[] value)
        {
            // Convenience overload: it wraps a raw array, with null becoming empty, and goes
            // through the same normalization and comparison.
            var gameInfoList = new GAME_INFO_LIST { GameInfoList = value ?? Array.Empty<GAME_INFO>() };
            SetGameInfoList(in gameInfoList);
        }

        public void AddAppGame(in GAME_INFO value)
        {
            AddAppGameInternal(in value);
        }

        public void AddControlGame(in GAME_INFO value)
        {
            AddControlGameInternal(in value);
        }

        public void UninstallGame(in STRING value)
        {
            if (string.IsNullOrEmpty(value.Name))
            {
                return;
            }

            var oldGameInfoList = m_Snapshot.GameInfoList.GameInfoList;
            var gameIndex = FindGameIndexByPath(value.Name);
            if (gameIndex < 0)
            {
                return;
            }

            // The flag is set on the snapshot array entry itself. If the game is not deleted
            // below, UpdateSingleGameInfoInternal persists it.
            oldGameInfoList[gameIndex].Uninstalled = true;

            // A game that the user has also removed has nothing left to keep, so it is dropped
            // from the list entirely instead of just being flagged.
            if (ShouldDeleteGame(in oldGameInfoList[gameIndex]))
            {
                DeleteGameInternal(value.Name);
                return;
            }

            UpdateSingleGameInfoInternal(gameIndex);
        }

        private void AddAppGameInternal(in GAME_INFO value)
        {
            var gamePath = value.Path;
            var newGameInfo = value;
            var oldGameInfoList = m_Snapshot.GameInfoList.GameInfoList;
            var existingIndex = FindGameIndexByPath(gamePath);

            if (existingIndex >= 0)
            {
                var oldGameInfo = oldGameInfoList[existingIndex];
                // An active entry with the same path is not overwritten. The caller gets
                // DUPLICATE, and the full list is re-broadcast so listeners can resync.
                if (!oldGameInfo.Removed)
                {
                    NotifyGameInfoListChangedInternal();
                    m_Callbacks.OnAddGameResp?.Invoke(new ADD_GAME_RESP { Path = value.Path, Resp = AddGameResp.DUPLICATE });
                    return;
                }

                // A previously removed entry is replaced wholesale by the new info and revived,
                // with both flags cleared, keeping its position in the list.
                oldGameInfoList[existingIndex] = newGameInfo;
                oldGameInfoList[existingIndex].Removed = false;
                oldGameInfoList[existingIndex].Uninstalled = false;
                UpdateSingleGameInfoInternal(existingIndex);
                m_Callbacks.OnAddGameResp?.Invoke(new ADD_GAME_RESP { Path = value.Path, Resp = AddGameResp.SUCESS });
                return;
            }

            // A brand-new entry starts with both flags cleared whatever the caller passed, and is
            // appended at the end.
            newGameInfo.Removed = false;
            newGameInfo.Uninstalled = false;
            AppendGameInternal(in newGameInfo);
            m_Callbacks.OnAddGameResp?.Invoke(new ADD_GAME_RESP { Path = value.Path, Resp = AddGameResp.SUCESS });
        }

        private GAME_INFO_LIST AddControlGameInternal(in GAME_INFO value)
        {
            var gamePath = value.Path;
            var newGameInfo = value;
            newGameInfo.Uninstalled = false;
            var oldGameInfoList = m_Snapshot.GameInfoList.GameInfoList;
            var existingIndex = FindGameIndexByPath(gamePath);

            if (existingIndex >= 0)
            {
                // An entry the user removed stays removed even if the game is detected again. Only
                // the current list is re-broadcast.
                if (oldGameInfoList[existingIndex].Removed)
                {
                    NotifyGameInfoListChangedInternal();
                    return m_Snapshot.GameInfoList;
                }

                // A detected game updates only fields that carry data. Relocate paths are replaced
                // only if at least one of them is non-empty, and the three art fields only if
                // ArtPath is set. All other stored fields of the existing entry are kept.
                if (newGameInfo.RelocatePathList.Any(item => !string.IsNullOrEmpty(item)))
                {
                    oldGameInfoList[existingIndex].RelocatePathList = newGameInfo.RelocatePathList;
                }

                if (!string.IsNullOrEmpty(newGameInfo.ArtPath))
                {
                    oldGameInfoList[existingIndex].ArtPath = newGameInfo.ArtPath;
                    oldGameInfoList[existingIndex].ArtHash = newGameInfo.ArtHash;
                    oldGameInfoList[existingIndex].ArtType = newGameInfo.ArtType;
                }

                oldGameInfoList[existingIndex].Removed = false;
                oldGameInfoList[existingIndex].Uninstalled = false;
                return UpdateSingleGameInfoInternal(existingIndex);
            }

            newGameInfo.Removed = false;
            return AppendGameInternal(in newGameInfo);
        }

        public void RemoveGame(in STRING_LIST value)
        {
            // A null or empty request does nothing, and OnRemoveGameResp is not fired.
            if (value.Value == null || value.Value.Length == 0)
            {
                return;
            }

            var appGamePathList = new List<GAME_INFO>();
            var controlGamePathList = new List<GAME_INFO>();

            var anyChanged = false;
            foreach (var pathItem in value.Value)
            {
                // The snapshot array is not replaced inside the loop, so each iteration flags
                // entries of the same array.
                var oldGameInfoList = m_Snapshot.GameInfoList.GameInfoList;
                if (string.IsNullOrEmpty(pathItem.Name))
                {
                    continue;
                }

                var index = FindGameIndexByPath(pathItem.Name);
                if (index < 0)
                {
                    continue;
                }

                var oldGameInfo = oldGameInfoList[index];
                // The default entry can never be removed.
                if (QECommon.Feature.GameDetectionDefaultGame.IsDefaultGame(in oldGameInfo))
                {
                    continue;
                }

                oldGameInfoList[index].Removed = true;
                anyChanged = true;
                // Entries that are also uninstalled, and Custom-platform entries, are deleted from
                // the list. Other removed entries stay with the Removed flag set and are reported
                // as updated.
                if (ShouldDeleteGame(in oldGameInfoList[index]) || oldGameInfoList[index].GamePlatform == "Custom")
                {
                    appGamePathList.Add(oldGameInfoList[index]);
                }
                else
                {
                    controlGamePathList.Add(oldGameInfoList[index]);
                }
            }

            // If every path was empty, unknown or the default entry, nothing is persisted or
            // reported.
            if (!anyChanged)
            {
                return;
            }

            if (appGamePathList.Count > 0)
            {
                // Path matching is case-insensitive here, so two entries that differ only in case
                // are both dropped.
                var deletedPathSet = new HashSet<string>(
                    appGamePathList.Select(item => item.Path),
                    StringComparer.OrdinalIgnoreCase);
                m_Snapshot.GameInfoList = new GAME_INFO_LIST
                {
                    GameInfoList = m_Snapshot.GameInfoList.GameInfoList
                        .Where(item => !deletedPathSet.Contains(item.Path))
                        .ToArray(),
                };
                // This runs after the snapshot has been replaced, so the remaining-art set no
                // longer counts the deleted entries.
                DeleteUnusedManagedArtCacheInternal(appGamePathList);
            }

            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);

            // Echoes the caller's full request list, including paths that were skipped.
            NotifyAppGameRemovedInternal(in value);
            NotifyGameInfoDeletedInternal(appGamePathList);
            NotifyGameInfoUpdatedInternal(controlGamePathList);
        }

        public virtual GAME_INFO_LIST PurgeRemovedGames()
        {
            // Reports only removed entries that have a path. The filter below drops every Removed
            // entry, including those with no path.
            var removedGames = m_Snapshot.GameInfoList.GameInfoList
                .Where(item => item.Removed && !string.IsNullOrEmpty(item.Path))
                .ToArray();
            if (removedGames.Length == 0)
            {
                return m_Snapshot.GameInfoList;
            }

            m_Snapshot.GameInfoList = new GAME_INFO_LIST
            {
                GameInfoList = m_Snapshot.GameInfoList.GameInfoList
                    .Where(item => !item.Removed)
                    .ToArray(),
            };
            // As in RemoveGame, art cleanup runs after the list replacement, so art still shared
            // with a kept entry survives.
            DeleteUnusedManagedArtCacheInternal(removedGames);
            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);
            NotifyGameInfoDeletedInternal(removedGames);
            return m_Snapshot.GameInfoList;
        }

        public void EnableProfile(in GAME_ENABLE_PROFILE_INFO value)
        {
            if (value.Paths == null || value.Paths.Length == 0)
            {
                return;
            }

            var gameInfoList = m_Snapshot.GameInfoList.GameInfoList;
            var updatedGames = new List<GAME_INFO>();
            bool anyChanged = false;

            foreach (var gamePath in value.Paths)
            {
                var index = FindGameIndexByPath(gamePath);
                // Unknown paths and entries already holding the requested value are skipped, so
                // only actual changes are persisted and reported.
                if (index >= 0 && gameInfoList[index].ProfileEnabled != value.Enabled)
                {
                    gameInfoList[index].ProfileEnabled = value.Enabled;
                    updatedGames.Add(gameInfoList[index]);
                    anyChanged = true;
                }
            }

            if (!anyChanged)
            {
                return;
            }

            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);
            NotifyGameInfoUpdatedInternal(updatedGames);
        }

        public void UpdateGameLinkedProfile(in UPDATE_GAME_LINKED_PROFILE_LIST value)
        {
            var gameInfoList = m_Snapshot.GameInfoList.GameInfoList;
            var updatedGames = new List<GAME_INFO>();
            var anyChanged = false;

            foreach (var item in value.Value)
            {
                var index = FindGameIndexByPath(item.Path);
                // The same change-only rule as EnableProfile, applied to each entry's
                // LinkedProfileId.
                if (index >= 0 && gameInfoList[index].LinkedProfileId != item.LinkedProfileId)
                {
                    gameInfoList[index].LinkedProfileId = item.LinkedProfileId;
                    updatedGames.Add(gameInfoList[index]);
                    anyChanged = true;
                }
            }

            if (!anyChanged)
            {
                return;
            }

            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);
            NotifyGameInfoUpdatedInternal(updatedGames);
        }

        private void SyncSnapshotFromProfileInternal()
        {
            m_Snapshot = new GameDetectionSnapshot
            {
                IsEnabled = m_IsEnableProf.Get(),
                IsOverlayVisible = m_IsOverlayVisibleProf.Get(),
                GameListViewType = m_GameListViewTypeProf.Get(),
                GameInfoList = new GAME_INFO_LIST
                {
                    GameInfoList = m_GameInfoListProf.Get(),
                },
            };
        }

        private void EnsureDefaultGameInfoInternal()
        {
            var normalized = NormalizeGameInfoList(m_Snapshot.GameInfoList.GameInfoList);
            if (IsSameGameInfoList(m_Snapshot.GameInfoList.GameInfoList, normalized))
            {
                return;
            }

            m_Snapshot.GameInfoList = new GAME_INFO_LIST
            {
                GameInfoList = normalized,
            };

            // Guards the profile write. On the Start path, the profile has already started
            // successfully.
            if (m_Profile.IsStarted())
            {
                m_GameInfoListProf.Set(in normalized);
            }
        }

        private GAME_INFO_LIST DeleteGameInternal(string gamePath)
        {
            if (string.IsNullOrEmpty(gamePath))
            {
                return m_Snapshot.GameInfoList;
            }

            return DeleteSingleGameInfoInternal(gamePath);
        }

        private static bool ShouldDeleteGame(in GAME_INFO gameInfo)
        {
            // A game is deleted only when it is both removed by the user and uninstalled. Either
            // flag alone keeps the entry.
            return gameInfo.Removed && gameInfo.Uninstalled;
        }

        private GAME_INFO_LIST AppendGameInternal(in GAME_INFO gameInfo)
        {
            return AddSingleGameInfoInternal(in gameInfo);
        }

        private int FindGameIndexByPath(string gamePath)
        {
            return QECommon.Feature.GameDetectionPathFilter.FindGameIndexByPath(m_Snapshot.GameInfoList.GameInfoList, gamePath);
        }

        private static GAME_INFO[] NormalizeGameInfoList(IEnumerable<GAME_INFO> gameInfoList)
        {
            // Takes the linked profile id from the first default entry, and moves on to later
            // default entries only while that id is blank. For example, [default(""), A,
            // default(P)] yields [default(P), A].
            var preferredProfileId = string.Empty;
            var normalized = new List<GAME_INFO>();
            foreach (var gameInfo in gameInfoList)
            {
                if (QECommon.Feature.GameDetectionDefaultGame.IsDefaultGame(in gameInfo))
                {
                    if (string.IsNullOrWhiteSpace(preferredProfileId))
                    {
                        preferredProfileId = gameInfo.LinkedProfileId;
                    }

                    continue;
                }

                normalized.Add(gameInfo);
            }

            var defaultGame = QECommon.Feature.GameDetectionDefaultGame.Create(preferredProfileId);
            // Always builds a fresh array, so the caller's IsSameGameInfoList check relies on
            // element comparison rather than reference equality.
            return [defaultGame, .. normalized];
        }

        private static bool IsSameGameInfoList(GAME_INFO[] left, GAME_INFO[] right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left.Length != right.Length)
            {
                return false;
            }

            // Compares element by element, using GAME_INFO's default equality.
            return left.SequenceEqual(right);
        }

        private static string DefaultProfilePathProvider()
        {
            return UtilPath.GetGameDetectionIniPath();
        }

        private void NotifyGameInfoListChangedInternal()
        {
            m_Callbacks.OnGameInfoListChanged?.Invoke(in m_Snapshot.GameInfoList);
        }

        private void NotifyGameInfoAddedInternal(in GAME_INFO value)
        {
            m_Callbacks.OnGameInfoAdded?.Invoke(in value);
        }

        private void NotifyGameInfoDeletedInternal(IEnumerable<GAME_INFO> values)
        {
            var valueArray = new List<GAME_INFO>();
            valueArray.AddRange(values);
            // An empty batch fires no callback. NotifyGameInfoUpdatedInternal below follows the
            // same rule.
            if (valueArray.ToArray().Length == 0)
            {
                return;
            }
            m_Callbacks.OnGameInfoDeleted?.Invoke(new GAME_INFO_LIST { GameInfoList = valueArray.ToArray() });
        }

        private void NotifyGameInfoUpdatedInternal(IEnumerable<GAME_INFO> values)
        {
            var valueArray = new List<GAME_INFO>();
            valueArray.AddRange(values);
            if (valueArray.ToArray().Length == 0)
            {
                return;
            }
            m_Callbacks.OnGameInfoUpdated?.Invoke(new GAME_INFO_LIST { GameInfoList = valueArray.ToArray() });
        }

        private void NotifyAppGameRemovedInternal(in STRING_LIST value)
        {
            m_Callbacks.OnRemoveGameResp?.Invoke(in value);
        }
        private GAME_INFO_LIST UpdateSingleGameInfoInternal(int index)
        {
            // Callers have already changed the entry in place, so this method only persists the
            // whole array and reports that one entry.
            QEDebug.QE.Verify(index >= 0);
            QEDebug.QE.Verify(index < m_Snapshot.GameInfoList.GameInfoList.Length);

            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);
            NotifyGameInfoUpdatedInternal(new List<GAME_INFO> { m_Snapshot.GameInfoList.GameInfoList[index] });
            return m_Snapshot.GameInfoList;
        }

        private GAME_INFO_LIST AddSingleGameInfoInternal(in GAME_INFO gameInfo)
        {
            // Builds a new array with the entry appended, instead of growing the old one, then
            // persists it and raises OnGameInfoAdded rather than the list-changed callback.
            m_Snapshot.GameInfoList = new GAME_INFO_LIST
            {
                GameInfoList = [.. m_Snapshot.GameInfoList.GameInfoList, gameInfo],
            };
            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);

            NotifyGameInfoAddedInternal(gameInfo);
            return m_Snapshot.GameInfoList;
        }

        private GAME_INFO_LIST DeleteSingleGameInfoInternal(string gamePath)
        {
            var oldGameInfoList = m_Snapshot.GameInfoList;
            var index = FindGameIndexByPath(gamePath);
            // An unknown path changes nothing, but the full list is re-broadcast.
            if (index < 0)
            {
                NotifyGameInfoListChangedInternal();
                return m_Snapshot.GameInfoList;
            }

            m_Snapshot.GameInfoList = new GAME_INFO_LIST
            {
                GameInfoList = oldGameInfoList.GameInfoList
                    .Where(item => !QECommon.Feature.GameDetectionPathFilter.IsSameGamePath(item.Path, gamePath))
                    .ToArray()
            };

            if (m_Snapshot.GameInfoList == oldGameInfoList)
            {
                NotifyGameInfoListChangedInternal();
                return m_Snapshot.GameInfoList;
            }

            DeleteUnusedManagedArtCacheInternal(new List<GAME_INFO> { oldGameInfoList.GameInfoList[index] });
            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);

            NotifyGameInfoDeletedInternal(new List<GAME_INFO> { oldGameInfoList.GameInfoList[index] });
            return m_Snapshot.GameInfoList;
        }

        private void DeleteUnusedManagedArtCacheInternal(IEnumerable<GAME_INFO> deletedGames)
        {
            // Collects the cache-folder art paths still referenced after the deletion, so shared
            // art files are kept.
            var remainingArtPathSet = new HashSet<string>(
                m_Snapshot.GameInfoList.GameInfoList
                    .Select(item => TryNormalizeManagedArtCachePath(item.ArtPath))
                    .Where(item => !string.IsNullOrEmpty(item)),
                StringComparer.OrdinalIgnoreCase);

            var deletedArtPathSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var deletedGame in deletedGames)
            {
                var artPath = TryNormalizeManagedArtCachePath(deletedGame.ArtPath);
                // Skips art outside the cache folder, art a kept entry still uses, and paths
                // already deleted in this call. For example, if two deleted games share file C and
                // no remaining game uses it, C is deleted once.
                if (string.IsNullOrEmpty(artPath) ||
                    remainingArtPathSet.Contains(artPath) ||
                    !deletedArtPathSet.Add(artPath))
                {
                    continue;
                }

                TryDeleteManagedArtCachePath(artPath);
            }
        }

        private static string TryNormalizeManagedArtCachePath(string artPath)
        {
            if (string.IsNullOrWhiteSpace(artPath))
            {
                return string.Empty;
            }

            try
            {
                var cacheFolder = Path.GetFullPath(UtilPath.GetGameDetectionGameCacheFolder());
                var fullArtPath = Path.GetFullPath(artPath);
                // Art outside the game cache folder is never treated as managed, so a user's own
                // image files are left alone.
                if (!QECommon.Feature.GameDetectionPathFilter.IsSameOrChildPath(cacheFolder, fullArtPath))
                {
                    return string.Empty;
                }

                return fullArtPath;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static void TryDeleteManagedArtCachePath(string artPath)
        {
            try
            {
                if (File.Exists(artPath))
                {
                    File.Delete(artPath);
                }
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning($"[GameDetection] Failed to delete managed art cache '{artPath}'. {ex.Message}");
            }
        }

        private GAME_INFO_LIST UpdateGameInfoListInternal(GAME_INFO[] gameInfoList)
        {
            // Replaces the whole list without normalization, persists it, and broadcasts the full
            // list.
            m_Snapshot.GameInfoList = new GAME_INFO_LIST
            {
                GameInfoList = gameInfoList,
            };

            m_GameInfoListProf.Set(in m_Snapshot.GameInfoList.GameInfoList);
            NotifyGameInfoListChangedInternal();
            return m_Snapshot.GameInfoList;
        }
    }
}
