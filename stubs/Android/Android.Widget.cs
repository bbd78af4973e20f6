// Stands in for Android.Widget (Mono.Android): the widgets, layouts and adapters, keeping what is set on them;
// taps and changes are made through their Perform*/setters, which raise the same events a user's touch would.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Widgets here keep whatever their setters receive and raise their events synchronously, at
    /// the moment of the call. Adapter views reach their data through RawAdapter, so SetSelection
    /// and SmoothScrollToPosition on the base classes can read the item count without knowing the
    /// adapter type. The Shown list on Toast is static and shared across all callers.
    /// </summary>
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum LayoutRules
    {
        Below = 3,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterVertical = 15
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout() { }
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public FrameLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The layout this frame stands for when it came from an inflater.</summary>
        public int LayoutResource { get; set; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout() { }
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout() { }
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) { Gravity = gravity; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();

            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public IDictionary<LayoutRules, int> Rules { get { return rules; } }

            public void AddRule(LayoutRules verb) { rules[verb] = -1; }
            public void AddRule(LayoutRules verb, int subject) { rules[verb] = subject; }
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout() { }
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GridLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView() { }
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }

        public void SmoothScrollTo(int x, int y)
        {
            ScrollX = x;
            // Unlike Android, which clamps the target to the scrollable range and animates the
            // scroll, this stub stores x and y exactly as given.
            ScrollY = y;
        }
    }

    public class TextView : View
    {
        string text = string.Empty;

        public TextView() { }
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                var before = text;
                text = value ?? string.Empty;
                // Android's TextView notifies its text listeners on every setText, even when the
                // text is unchanged. This stub raises TextChanged only when the stored string
                // differs, so setting the same text, or setting null over empty, raises nothing.
                if (before != text)
                {
                    var changed = TextChanged;
                    if (changed != null)
                    {
                        changed(this, new TextChangedEventArgs(text, 0, before.Length, text.Length));
                    }
                }
            }
        }

        public string Hint { get; set; }
        public string Error { get; set; }
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public Color CurrentTextColor { get; private set; }
        public int TextAppearance { get; private set; }
        public IInputFilter[] Filters { get; private set; } = new IInputFilter[0];
        public int[] CompoundDrawables { get; private set; } = new int[4];

        public void SetText(string value) { Text = value; }
        /// <summary>
        /// If the view has no Context, this falls back to the application context.
        /// </summary>
        public void SetText(int resid) { Text = (Context ?? Android.App.Application.Context).Resources.GetString(resid); }
        public void SetTextColor(Color color) { CurrentTextColor = color; }
        public void SetTextAppearance(int resId) { TextAppearance = resId; }
        public void SetTextAppearance(Context context, int resId) { TextAppearance = resId; }
        public void SetFilters(IInputFilter[] filters) { Filters = filters; }

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            CompoundDrawables = new[] { left, top, right, bottom };
        }
    }

    public class EditText : TextView
    {
        public EditText() { }
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button() { }
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton() { }
        protected CompoundButton(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                var changed = CheckedChange;
                if (changed != null)
                {
                    changed(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        /// <summary>A tap toggles the button.</summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox() { }
        public CheckBox(Context context) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch() { }
        public Switch(Context context) : base(context) { }
    }

    public class RadioGroup : LinearLayout
    {
        int checkedId = -1;

        public RadioGroup() { }
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get { return checkedId; } }

        public void Check(int id)
        {
            if (checkedId == id)
            {
                return;
            }
            // Only the id is recorded. Android's RadioGroup also checks the matching child button
            // and unchecks the one checked before, and this stub touches no children.
            checkedId = id;
            var changed = CheckedChange;
            if (changed != null)
            {
                changed(this, new CheckedChangeEventArgs(id));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; private set; }
        }
    }

    public class ImageView : View
    {
        public ImageView() { }
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Bitmap ImageBitmap { get; private set; }
        public int ImageResource { get; private set; }
        public ScaleType Scale { get; private set; }

        public void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; ImageResource = 0; }
        public void SetImageResource(int resId) { ImageResource = resId; ImageBitmap = null; }
        public void SetScaleType(ScaleType scaleType) { Scale = scaleType; }

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
            public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton() { }
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar() { }
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public bool Indeterminate { get; set; }
        /// <summary>
        /// Android clamps progress to the range 0 to Max. This stub stores any value as given,
        /// including negative values or values above Max.
        /// </summary>
        public int Progress { get; set; }
        public int SecondaryProgress { get; set; }
        public int Max { get; set; } = 100;
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar() { }
        protected AbsSeekBar(Context context) : base(context) { }
    }

    public class RatingBar : AbsSeekBar
    {
        float rating;

        public RatingBar() { }
        public RatingBar(Context context) : base(context) { }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public int NumStars { get; set; } = 5;
        public float StepSize { get; set; } = 0.5f;

        public float Rating
        {
            get { return rating; }
            set
            {
                // The value is rounded to the nearest step and then clamped to 0 through NumStars.
                // For example, with a step of 0.5, a value of 3.3 becomes 3.5, and a value of 7
                // with 5 stars becomes 5.
                var stepped = StepSize > 0 ? (float)Math.Round(value / StepSize) * StepSize : value;
                stepped = Math.Max(0, Math.Min(NumStars, stepped));
                if (stepped == rating)
                {
                    return;
                }
                rating = stepped;
                var changed = RatingBarChange;
                if (changed != null)
                {
                    changed(this, new RatingBarChangeEventArgs(this, rating, false));
                }
            }
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
            {
                RatingBar = ratingBar;
                Rating = rating;
                FromUser = fromUser;
            }

            public RatingBar RatingBar { get; private set; }
            public float Rating { get; private set; }
            public bool FromUser { get; private set; }
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker() { }
        public DatePicker(Context context) : base(context) { }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker() { }
        public TimePicker(Context context) : base(context) { }
    }

    /// <summary>A video view: it keeps the video set and plays nothing, reporting a zero-length clip.</summary>
    public class VideoView : View, Android.Media.MediaPlayer.IMediaPlayerControl
    {
        readonly SurfaceHolder holder = new SurfaceHolder();
        Android.Media.MediaPlayer.IOnPreparedListener preparedListener;

        public VideoView() { }
        public VideoView(Context context) : base(context) { }

        public event EventHandler Completion;

        public string VideoPath { get; private set; }
        public Android.Net.Uri VideoUri { get; private set; }
        public bool IsPlaying { get; private set; }
        public int CurrentPosition { get { return 0; } }
        public int Duration { get { return VideoPath == null && VideoUri == null ? -1 : 0; } }
        public ISurfaceHolder Holder { get { return holder; } }

        public void SetVideoPath(string path) { VideoPath = path; VideoUri = null; Prepared(); }
        public void SetVideoURI(Android.Net.Uri uri) { VideoUri = uri; VideoPath = null; Prepared(); }
        public void SetOnPreparedListener(Android.Media.MediaPlayer.IOnPreparedListener l) { preparedListener = l; }

        void Prepared()
        {
            if (preparedListener != null)
            {
                // Android passes the prepared MediaPlayer to this listener after preparing
                // asynchronously. This stub calls it synchronously inside SetVideoPath or
                // SetVideoURI and passes null, so a listener must not use its argument.
                preparedListener.OnPrepared(null);
            }
        }

        /// <summary>A zero-length clip: it completes as soon as it starts.</summary>
        public void Start()
        {
            IsPlaying = false;
            var completion = Completion;
            if (completion != null)
            {
                completion(this, EventArgs.Empty);
            }
        }

        public void StopPlayback() { IsPlaying = false; }

        sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly Surface surface = new Surface();
            public Surface Surface { get { return surface; } }
        }
    }

    public sealed class Toast : Java.Lang.Object
    {
        static readonly List<Toast> shown = new List<Toast>();

        Toast(Context context, string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; private set; }
        public ToastLength Duration { get; private set; }

        /// <summary>The toasts shown, oldest first.</summary>
        public static IList<Toast> Shown { get { lock (shown) { return shown.ToList(); } } }

        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(context, text, duration); }
        public static Toast MakeText(Context context, int resId, ToastLength duration) { return new Toast(context, context.Resources.GetString(resId), duration); }

        /// <summary>
        /// Android draws the toast on screen. This stub only adds it to Shown and writes the text
        /// to the log, and the context given to MakeText is not kept.
        /// </summary>
        public void Show()
        {
            lock (shown)
            {
                shown.Add(this);
            }
            Log.Info("Toast", Text);
        }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        int GetItemViewType(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        int ViewTypeCount { get; }
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public interface ISectionIndexer : Android.Runtime.IJavaObject
    {
        int GetPositionForSection(int sectionIndex);
        int GetSectionForPosition(int position);
        Java.Lang.Object[] GetSections();
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();

        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int GetItemViewType(int position) { return 0; }
        public virtual int ViewTypeCount { get { return 1; } }

        public virtual void RegisterDataSetObserver(Android.Database.DataSetObserver observer)
        {
            lock (observers) { observers.Add(observer); }
        }

        public virtual void UnregisterDataSetObserver(Android.Database.DataSetObserver observer)
        {
            lock (observers) { observers.Remove(observer); }
        }

        public virtual void NotifyDataSetChanged()
        {
            Android.Database.DataSetObserver[] all;
            lock (observers) { all = observers.ToArray(); }
            foreach (var observer in all)
            {
                observer.OnChanged();
            }
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }

        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position)
        {
            object item = this[position];
            return item as Java.Lang.Object ?? (item == null ? null : new Android.Runtime.JavaObject(item));
        }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly List<object> items;

        public ArrayAdapter() { items = new List<object>(); }

        public ArrayAdapter(Context context, int textViewResourceId, System.Collections.IEnumerable objects)
        {
            Context = context;
            Resource = textViewResourceId;
            items = objects.Cast<object>().ToList();
        }

        public Context Context { get; private set; }
        public int Resource { get; private set; }
        public int DropDownViewResource { get; private set; }

        public void SetDropDownViewResource(int resource) { DropDownViewResource = resource; }

        public override int Count { get { return items.Count; } }
        public override Java.Lang.Object GetItem(int position) { return items[position] as Java.Lang.Object ?? new Android.Runtime.JavaObject(items[position]); }
        public override long GetItemId(int position) { return position; }

        internal object RawItem(int position) { return items[position]; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Android's ArrayAdapter inflates the layout named by Resource. This stub ignores that
            // resource and builds a plain TextView, filled by Convert.ToString, whenever the
            // recycled view is not a TextView.
            var view = convertView as TextView ?? new TextView(Context);
            view.Text = Convert.ToString(items[position]);
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects) { }

        public new T GetItem(int position) { return (T)RawItem(position); }
    }

    public abstract class AdapterView : ViewGroup
    {
        int selected = -1;

        protected AdapterView() { }
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public IOnItemClickListener OnItemClickListener { get; set; }
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }

        internal abstract IAdapter RawAdapter { get; }

        public virtual int SelectedItemPosition { get { return selected; } }

        /// <summary>Selects the item and tells the selection listener, as a pick by the user would.</summary>
        public virtual void SetSelection(int position)
        {
            // In Android, the selection listener is not called from within setSelection itself,
            // and it is told only when the selection changes. Here it is called at once on every
            // call, with a null view. Positions outside the adapter's range call
            // OnNothingSelected.
            selected = position;
            var listener = OnItemSelectedListener;
            if (listener != null)
            {
                var adapter = RawAdapter;
                if (adapter != null && position >= 0 && position < adapter.Count)
                {
                    listener.OnItemSelected(this, null, position, adapter.GetItemId(position));
                }
                else
                {
                    listener.OnNothingSelected(this);
                }
            }
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            var handled = false;
            var listener = OnItemClickListener;
            if (listener != null)
            {
                listener.OnItemClick(this, view, position, id);
                handled = true;
            }
            var click = ItemClick;
            if (click != null)
            {
                click(this, new ItemClickEventArgs(this, view, position, id));
                handled = true;
            }
            return handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }
            public View View { get; private set; }
            public int Position { get; private set; }
            public long Id { get; private set; }
        }

        public interface IOnItemClickListener : Android.Runtime.IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemSelectedListener : Android.Runtime.IJavaObject
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);
            void OnNothingSelected(AdapterView parent);
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView() { }
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual T Adapter { get; set; }

        internal override IAdapter RawAdapter { get { return Adapter; } }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        IOnScrollListener scrollListener;

        protected AbsListView() { }
        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsListView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int FirstVisiblePosition { get; private set; }

        public void SetOnScrollListener(IOnScrollListener l) { scrollListener = l; }

        /// <summary>Scrolls so the item is first on screen, telling the scroll listener as a fling would.</summary>
        public void SmoothScrollToPosition(int position)
        {
            FirstVisiblePosition = position;
            var l = scrollListener;
            if (l != null)
            {
                var count = Adapter != null ? Adapter.Count : 0;
                // Android animates the scroll and moves the listener through scrolling states.
                // This stub jumps straight to the position, reports one OnScroll and then Idle.
                // The visible count is the child count capped by the items left: 10 items,
                // position 8 and 5 children give 2.
                l.OnScroll(this, position, Math.Max(0, Math.Min(ChildCount, count - position)), count);
                l.OnScrollStateChanged(this, ScrollState.Idle);
            }
        }

        public override void SetSelection(int position)
        {
            FirstVisiblePosition = position;
            base.SetSelection(position);
        }

        public interface IOnScrollListener : Android.Runtime.IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }
    }

    public class ListView : AbsListView
    {
        public ListView() { }
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Divider { get; set; }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner() { }
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Spinner : AbsSpinner, IDialogInterfaceOnClickListener
    {
        public Spinner() { }
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>The pick from the spinner's list: it selects the item.</summary>
        public virtual void OnClick(IDialogInterface dialog, int which)
        {
            SetSelection(which);
            if (dialog != null)
            {
                dialog.Dismiss();
            }
        }
    }
}
