// Stands in for MvvmCross 3's Cirrious.MvvmCross.Binding.Droid.Views list parts (the adapter that shows
// an items source through an item template, the list view and the view group that follow it) and
// for its string-dictionary parser: one item view per row, holding the inflated template with the
// item as its data context (no layout is bound here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    public interface IMvxAdapter : IListAdapter, ISpinnerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
        event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
    }

    public interface IMvxWithChangeAdapter
    {
        IMvxAdapterWithChangedEvent Adapter { get; }
    }

    /// <summary>
    /// A row: the inflated item template, bound to its item.
    /// </summary>
    public class MvxListItemView : FrameLayout, IMvxBindingContextOwner, IMvxLayoutInflater
    {
        public MvxListItemView(Context context, int templateId, object source) : base(context)
        {
            BindingContext = new MvxAndroidBindingContext(context, this, source);
            TemplateId = templateId;
            AddView(this.BindingInflate(templateId, null));
        }

        public int TemplateId { get; private set; }

        public IMvxBindingContext BindingContext { get; set; }

        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(Context); } }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        IEnumerable itemsSource;

        public MvxAdapter(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set { SetItemsSource(value); }
        }

        /// <summary>
        /// Takes the new source and follows its changes when it reports them.
        /// </summary>
        protected virtual void SetItemsSource(IEnumerable value)
        {
            var old = itemsSource as INotifyCollectionChanged;
            if (old != null)
                old.CollectionChanged -= OnItemsSourceCollectionChanged;
            itemsSource = value;
            var changing = value as INotifyCollectionChanged;
            if (changing != null)
                changing.CollectionChanged += OnItemsSourceCollectionChanged;
            NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyDataSetChanged(e);
        }

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged();
        }

        public override int Count
        {
            get { return itemsSource == null ? 0 : itemsSource.Cast<object>().Count(); }
        }

        public object GetRawItem(int position)
        {
            return itemsSource.Cast<object>().ElementAt(position);
        }

        public override Java.Lang.Object GetItem(int position)
        {
            var item = GetRawItem(position);
            return item as Java.Lang.Object ?? (item == null ? null : new Android.Runtime.JavaObject(item));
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
        /// A row of the same template is reused with the new item; any other gets a new row.
        /// </summary>
        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            var row = convertView as MvxListItemView;
            if (row != null && row.TemplateId == templateId)
            {
                row.DataContext = dataContext;
                return row;
            }
            return new MvxListItemView(Context, templateId, dataContext);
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
            if (adapter != null)
            {
                adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
                Adapter = adapter;
            }
        }

        public new IMvxAdapter Adapter
        {
            get { return base.Adapter as IMvxAdapter; }
            set
            {
                var existing = Adapter;
                if (existing == value)
                    return;
                // The new adapter carries on with the old one's items and template.
                if (existing != null && value != null)
                {
                    value.ItemsSource = existing.ItemsSource;
                    value.ItemTemplateId = existing.ItemTemplateId;
                }
                base.Adapter = value;
            }
        }
    }

    public static class MvxAttributeHelpers
    {
        /// <summary>
        /// The layout's MvxItemTemplate; no layout is inflated here, so no attribute set carries one
        /// and the id is MvvmCross's "none".
        /// </summary>
        public static int ReadListItemTemplateId(Context context, IAttributeSet attrs)
        {
            return 0;
        }
    }

    public static class MvxViewGroupExtensions
    {
        /// <summary>
        /// Mirrors a change of the adapter's items in the group's child views: added items get rows
        /// at their place, removed ones lose theirs, and any other change rebuilds every row.
        /// </summary>
        public static void UpdateDataSetFromChange<T>(this T group, object sender, NotifyCollectionChangedEventArgs e)
            where T : ViewGroup, IMvxWithChangeAdapter
        {
            var adapter = group.Adapter;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        group.AddView(adapter.GetView(e.NewStartingIndex + i, null, group), e.NewStartingIndex + i);
                    return;
                case NotifyCollectionChangedAction.Remove:
                    for (var i = 0; i < e.OldItems.Count; i++)
                        group.RemoveView(group.GetChildAt(e.OldStartingIndex));
                    return;
                default:
                    group.RemoveAllViews();
                    if (adapter == null)
                        return;
                    for (var i = 0; i < adapter.Count; i++)
                        group.AddView(adapter.GetView(i, null, group));
                    return;
            }
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Binders
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public interface IMvxAndroidViewBinder
    {
    }
}

namespace Cirrious.MvvmCross.Binding.JavaResourceWrapper
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public interface IMvxJavaResourceWrapper
    {
    }
}

namespace Cirrious.MvvmCross.Parse.StringDictionary
{
    /// <summary>
    /// Reads a string dictionary in the form that the view requests travel in (see MvxLaunchData).
    /// </summary>
    public class MvxStringDictionaryParser
    {
        public IDictionary<string, string> Parse(string text)
        {
            return Cirrious.MvvmCross.Droid.Views.MvxLaunchData.Parse(text);
        }
    }
}
