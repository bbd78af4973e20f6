using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
    /// <summary>
    /// This class provides the mechanism that updates the state of all the awaiting
    /// appointment cells that are being displayed in the app (only visible ones).
    /// </summary>
    public class SyncCellStateUpdater
    {
        /// <summary>
        /// The check runs every 3 s until nothing is awaiting, StopChecking is called, or a new
        /// StartChecking call replaces it.
        /// </summary>
        private static TimeSpan CheckPeriod = TimeSpan.FromSeconds(3);
        private readonly object watchingItemsLock = new object();
        private readonly string entityClassName;

        /// <summary>
        /// This holds the ids that were still pending at the last check. A cell becomes
        /// synchronized when its id drops out of this set.
        /// </summary>
        private int[] awaitingIds;
        private List<SyncCellViewModel> awaitingCells;
        private Dictionary<int, SyncCellViewModel> watchingItems = null;
        private CancellationTokenSource checkTaskCancelSource;
        private bool wasStopped = false;

        public SyncCellStateUpdater()
        {
        }

        public SyncCellStateUpdater(string entityClassName)
        {
            this.entityClassName = entityClassName;
        }

        /// <summary>
        /// Retrieves the LocalId of all the PublishingMessagesQueue objects that has
        /// the defined entityClassName and are awaiting for sync.
        /// </summary>
        private int[] GetAwaiting()
        {
            return (from item in PublishingMessagesQueue.GetAwaiting(this.entityClassName)
                    select item.ObjectLocalId).ToArray<int>();
        }

        /// <summary>
        /// Retrieves the ids of all the SyncCellViewModel that are awaiting for sync.
        /// </summary>
        private int[] GetAwaitingFromCells()
        {
            // This has a side effect: every awaiting cell is marked unsynchronized.
            var awaitingList = new List<int>();

            // This throws if awaitingCells is null, so it only runs after LoadAwaiting.
            foreach (var cell in this.awaitingCells)
            {
                var cellModel = cell.Model as IDualPrimaryKey;

                if (cellModel != null && PublishingMessagesQueue.IsAwaiting(cellModel))
                {
                    awaitingList.Add(cell.LocalId);
                    cell.IsSynchronized = false;
                }
            }

            return awaitingList.ToArray();
        }

        /// <summary>
        /// Always call this method when the awaiting list becomes outdated and
        /// you want to be sure that all the awaiting objects are up-to-date.
        /// </summary>
        public void ReloadAwaiting()
        {
            this.StopCurrentTask();
            this.awaitingIds = this.GetAwaiting();
        }

        /// <summary>
        /// Loads the awaiting states from a list of SyncCellViewModel.
        /// </summary>
        private void LoadAwaiting<T>(List<T> items) where T : SyncCellViewModel
        {
            this.StopCurrentTask();

            // The list is copied so that later changes to the caller's list do not change which
            // cells are checked.
            this.awaitingCells = new List<SyncCellViewModel>(items);
            this.awaitingIds = this.GetAwaitingFromCells();
        }

        /// <summary>
        /// Stops the checking for good and cancels the current ongoing checking task.
        /// </summary>
        public void StopChecking()
        {
            // Once this flag is set, StartChecking returns early on every call, because nothing
            // resets it.
            this.wasStopped = true;
            this.StopCurrentTask();
        }

        /// <summary>
        /// This method cancels the current ongoing checking task, if there is one.
        /// </summary>
        public void StopCurrentTask()
        {
            if (checkTaskCancelSource != null && !checkTaskCancelSource.IsCancellationRequested)
            {
                this.checkTaskCancelSource.Cancel();
            }
        }

        /// <summary>
        /// Starts checking for a new awaiting appointment state change.
        /// </summary>
        /// <param name="items">Items.</param>
        public void StartChecking<T>(List<T> items) where T : SyncCellViewModel
        {
            this.StopCurrentTask();

            // just in case the appointments were not loaded yet
            if (string.IsNullOrEmpty(this.entityClassName))
            {
                this.LoadAwaiting(items);
            }

            // When nothing is awaiting there is nothing to watch, so no periodic task is started.
            if (this.awaitingIds == null || this.awaitingIds.Length < 1 || this.wasStopped)
                return;

            this.RelateWatchingItems(items);

            try
            {
                // A new token source is made for each start, so cancelling an old task does not
                // affect this one.
                this.checkTaskCancelSource = new CancellationTokenSource();

                var task = PeriodicTaskFactory.Start(() =>
                {
                    this.Check();
                }, intervalInMilliseconds: (int)SyncCellStateUpdater.CheckPeriod.TotalMilliseconds, cancelToken: this.checkTaskCancelSource.Token);
            }
            catch (Exception e)
            {
                Mvx.Error("SyncCellStateUpdater.StartChecking :  " + e.ToString());
            }
        }

        /// <summary>
        /// Updates the state of the items in the watchingItems object with those
        /// of the issaving set.
        /// </summary>
        private void RelateWatchingItems<T>(List<T> items) where T : SyncCellViewModel
        {
            lock (this.watchingItemsLock)
            {
                // This is rebuilt on each start so that only the currently visible awaiting items
                // are watched.
                this.watchingItems = new Dictionary<int, SyncCellViewModel>();

                foreach (var item in items)
                {
                    if (this.IsAwaiting(item.LocalId))
                    {
                        // Duplicate LocalIds are logged, and only the first cell is kept.
                        if (this.watchingItems.ContainsKey(item.LocalId))
                            Mvx.Error("SyncCellStateUpdater.RelateWatchingItems : there are repeated items on the list!");
                        else
                            this.watchingItems.Add(item.LocalId, item);
                    }
                }
            }
        }

        /// <summary>
        /// This method stops the checking if neccessary and calls CheckAwaiting, which
        /// updates the state of all the dissapeared items in the cells being watched.
        /// We need this complicated way to be able to retrieve the awaiting messages faster,
        /// by keeping them in memory as long as we can.
        /// </summary>
        private void Check()
        {
            Mvx.Trace("SyncCellStateUpdater.Check : checking");

            try
            {
                if (this.wasStopped)
                {
                    // The task cancels itself here so that it stops promptly after StopChecking.
                    this.checkTaskCancelSource.Cancel();
                    return;
                }

                this.CheckAwaiting();

                // The periodic task ends itself once every awaiting item has synced.
                if (this.awaitingIds.Length < 1)
                    this.checkTaskCancelSource.Cancel();
            }
            catch (System.Exception e)
            {
                Mvx.Error("SyncCellStateUpdater.Check : " + e.ToString());
            }
        }

        /// <summary>
        /// Retrives the new awaiting objects.
        /// </summary>
        private void CheckAwaiting()
        {
            int[] newAwaitingIds;

            if (!string.IsNullOrEmpty(this.entityClassName))
            {
                newAwaitingIds = GetAwaiting();
            }
            else if (this.awaitingCells != null)
            {
                newAwaitingIds = GetAwaitingFromCells();
            }
            else
                throw new InvalidOperationException("Can't get awaiting ids because entityClassName wasn't provided.");

            // This must run before awaitingIds is replaced, because the difference is computed
            // against the old set.
            this.UpdateSyncState(newAwaitingIds);

            // atomic instruction
            this.awaitingIds = newAwaitingIds;
        }

        /// <summary>
        /// Updates the watched cells.
        /// </summary>
        private void UpdateSyncState(int[] newAwaiting)
        {
            // Ids pending before but not now have synced. For example, old {1,2,3} and new {2}
            // means cells 1 and 3 are marked synchronized.
            var requiredUpdates = new HashSet<int>(this.awaitingIds);
            requiredUpdates.ExceptWith(newAwaiting);

            lock (this.watchingItemsLock)
            {
                foreach (var requiredUpdateId in requiredUpdates)
                {
                    if (this.watchingItems.ContainsKey(requiredUpdateId))
                    {
                        this.watchingItems[requiredUpdateId].IsSynchronized = true;
                        // A synced cell is removed so it is not updated again.
                        this.watchingItems.Remove(requiredUpdateId);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if an appointment of LocalId localId is still awaiting for sync.
        /// </summary>
        public bool IsAwaiting(int localId)
        {
            return (this.awaitingIds != null && this.awaitingIds.Length > 0)
                   && this.awaitingIds.Contains(localId);
        }
    }
}
