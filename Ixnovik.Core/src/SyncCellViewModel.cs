/*
 * Base class for cells that show whether their model has been synchronized. Each constructor that
 * takes a model copies the model's local id when it implements IDualPrimaryKey. It then sets
 * IsSynchronized to the opposite of "awaiting publish". That answer comes from the publishing
 * queue, from the caller, or from a SyncCellStateUpdater. Models without that interface leave
 * LocalId at 0 and IsSynchronized false.
 */
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
    public abstract class SyncCellViewModel : BaseCellViewModel
    {

        protected int localId;
        private bool isSynchronized;

        public SyncCellViewModel()
        {
        }

        public SyncCellViewModel(object model)
            : base(model)
        {
            var item = model as IDualPrimaryKey;
            if (item != null)
            {
                LocalId = item.LocalId;
                // The queue is looked up by the model's runtime type name together with its local
                // id.
                bool isAwaiting = PublishingMessagesQueue.IsAwaiting(Model.GetType().Name, localId);
                IsSynchronized = !isAwaiting;
            }
        }

        public SyncCellViewModel(object model, bool isAwaiting)
            : base(model)
        {
            var item = model as IDualPrimaryKey;
            if (item != null)
            {
                this.LocalId = item.LocalId;
                this.IsSynchronized = !isAwaiting;
            }
        }

        public SyncCellViewModel(object model, SyncCellStateUpdater updater)
            : base(model)
        {
            var item = model as IDualPrimaryKey;
            if (item != null)
            {
                this.LocalId = item.LocalId;
                this.IsSynchronized = !updater.IsAwaiting(this.LocalId);
            }
        }

        /// <summary>
        /// A plain field-backed value; unlike IsSynchronized, its setter raises no change
        /// notification.
        /// </summary>
        public virtual int LocalId
        {
            get
            {
                return localId;
            }
            set
            {
                localId = value;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return this.isSynchronized;
            }
            set
            {
                this.isSynchronized = value;
                // Raises the notification on every set, even when the value is unchanged.
                RaisePropertyChanged(() => IsSynchronized);
            }
        }
    }
}
