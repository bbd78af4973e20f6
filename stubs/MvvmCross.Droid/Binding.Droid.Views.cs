// Stands in for MvvmCross 3's Cirrious.MvvmCross.Binding.Droid.Views: the adapter over an items source
// (each row a list item view whose data context is its item, reinflated from the item template),
// the adapter that raises its data-set changes, the list view that carries such an adapter, and the
// helpers that read the item template and rebuild a view group's rows when the data set changes.
// No layout attribute is read here (only the binding context reads the layouts the app ships as files),
// so a template id comes from code.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Binding.JavaResourceWrapper;

namespace Cirrious.MvvmCross.Binding.JavaResourceWrapper
{
    /// <summary>A .NET item handed to Android as a Java object.</summary>
    public class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object item)
        {
            Object = item;
        }

        public object Object { get; private set; }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Binders
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public interface IMvxAndroidViewBinder
    {
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    public interface IMvxAdapter : IListAdapter, ISpinnerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        object GetRawItem(int position);
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
        event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
    }

    public interface IMvxWithChangeAdapter
    {
        void AdapterOnDataSetChanged(object sender, NotifyCollectionChangedEventArgs eventArgs);
    }

    /// <summary>A row: its inflated template, with a binding context on the row's item.</summary>
    public class MvxListItemView : FrameLayout, IMvxBindingContextOwner
    {
        public MvxListItemView(Context context, object dataContext, int templateId) : base(context)
        {
            TemplateId = templateId;
            BindingContext = new MvxAndroidBindingContext(context, null, dataContext);
            this.BindingInflate(templateId, this);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public int TemplateId { get; private set; }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        IEnumerable itemsSource;
        int itemTemplateId;

        public MvxAdapter(Context context) : this(context, null)
        {
        }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext;
        }

        public Context Context { get; private set; }
        public IMvxAndroidBindingContext BindingContext { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { SetItemsSource(value); }
        }

        public int ItemTemplateId
        {
            get { return itemTemplateId; }
            set
            {
                if (itemTemplateId == value)
                    return;
                itemTemplateId = value;
                if (itemsSource != null)
                    NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Follows the new source's collection changes, and forgets the old one's.
        /// </summary>
        protected virtual void SetItemsSource(IEnumerable value)
        {
            if (ReferenceEquals(itemsSource, value))
                return;
            var oldObservable = itemsSource as INotifyCollectionChanged;
            if (oldObservable != null)
                oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;
            itemsSource = value;
            var newObservable = itemsSource as INotifyCollectionChanged;
            if (newObservable != null)
                newObservable.CollectionChanged += OnItemsSourceCollectionChanged;
            NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged(e);
        }

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged();
        }

        public override int Count
        {
            get { return itemsSource == null ? 0 : itemsSource.Cast<object>().Count(); }
        }

        public virtual object GetRawItem(int position)
        {
            return itemsSource.Cast<object>().ElementAt(position);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return new MvxJavaContainer(GetRawItem(position));
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return GetBindableView(convertView, GetRawItem(position), ItemTemplateId);
        }

        /// <summary>
        /// A recycled row of the same template gets the item as its data context; otherwise a
        /// new row is made.
        /// </summary>
        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            var row = convertView as MvxListItemView;
            if (row != null && row.TemplateId == templateId)
            {
                row.DataContext = dataContext;
                return row;
            }
            return new MvxListItemView(Context, dataContext, templateId);
        }
    }

    public class MvxAdapterWithChangedEvent : MvxAdapter, IMvxAdapterWithChangedEvent
    {
        public MvxAdapterWithChangedEvent(Context context) : base(context)
        {
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;

        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged(e);
            var handler = DataSetChanged;
            if (handler != null)
                handler(this, e);
        }
    }

    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
            Adapter = adapter;
        }

        public new IMvxAdapter Adapter
        {
            get { return base.Adapter as IMvxAdapter; }
            set
            {
                var existing = Adapter;
                if (existing == value)
                    return;
                // The new adapter takes over the items and the template of the old one.
                if (existing != null && value != null)
                {
                    value.ItemsSource = existing.ItemsSource;
                    value.ItemTemplateId = existing.ItemTemplateId;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get { return Adapter.ItemsSource; }
            set { Adapter.ItemsSource = value; }
        }

        public int ItemTemplateId
        {
            get { return Adapter.ItemTemplateId; }
            set { Adapter.ItemTemplateId = value; }
        }
    }

    public static class MvxAttributeHelpers
    {
        /// <summary>
        /// The MvxItemTemplate of the layout attributes; there are none to read here, so 0.
        /// </summary>
        public static int ReadListItemTemplateId(Context context, IAttributeSet attrs)
        {
            return 0;
        }
    }

    public static class MvxViewGroupExtensions
    {
        /// <summary>
        /// Rebuilds the group's children from the adapter that changed, one view per item.
        /// </summary>
        public static void UpdateDataSetFromChange(this ViewGroup viewGroup, object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            var adapter = sender as IMvxAdapter;
            viewGroup.RemoveAllViews();
            if (adapter == null)
                return;
            for (var i = 0; i < adapter.Count; i++)
                viewGroup.AddView(adapter.GetView(i, null, viewGroup));
        }
    }
}
