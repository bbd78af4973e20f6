// Stands in for Android.Views and Android.Views.Animations (Mono.Android): views and view groups that keep what
// is set on them (no measuring by a layout pass, no drawing), menus (read from the app's menu files),
// inflaters (no layout files: an inflated layout is a plain frame), the window manager, the display and
// motion events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        readonly Context baseContext;

        public ContextThemeWrapper()
        {
        }

        public ContextThemeWrapper(Context @base, int themeResId)
        {
            baseContext = @base;
            ThemeResId = themeResId;
        }

        public int ThemeResId { get; private set; }

        public override Context ApplicationContext { get { return baseContext != null ? baseContext.ApplicationContext : base.ApplicationContext; } }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Center = 17
    }

    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateVisible = 4
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    public class View : Java.Lang.Object
    {
        readonly Dictionary<int, View> found = new Dictionary<int, View>();
        int width;
        int height;

        protected View()
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public Context Context { get; internal set; }
        public int Id { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public IViewParent Parent { get; internal set; }
        public Color BackgroundColor { get; private set; }
        public int BackgroundResource { get; private set; }
        public int MinimumHeight { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public bool IsFocused { get; private set; }
        public bool IsAttachedToWindow { get; private set; }
        public object Tag { get; set; }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) { BackgroundColor = color; }
        public void SetBackgroundResource(int resid) { BackgroundResource = resid; }
        public void SetMinimumHeight(int minHeight) { MinimumHeight = minHeight; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public bool RequestFocus()
        {
            if (!Enabled || Visibility != ViewStates.Visible)
            {
                return false;
            }
            // No focusable flag is checked and no other view loses focus, where Android refuses
            // views that are not focusable; IsFocused is never reset here.
            IsFocused = true;
            return true;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            Clickable = true;
            // Each call adds another handler, so two listeners set in turn both run and a null one
            // throws on click, where Android keeps only the last listener set.
            Click += (s, e) => l.OnClick(this);
        }

        /// <summary>A tap: the Click handlers run when the view is enabled.</summary>
        public virtual bool PerformClick()
        {
            var click = Click;
            // A disabled view returns false without running handlers; Android's performClick calls
            // the listener whatever the enabled state, and only its touch handling passes over
            // disabled views.
            if (click == null || !Enabled)
            {
                return false;
            }
            click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>There is no layout pass: the measured size is the size the layout parameters ask, or what was last laid out.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var lp = LayoutParameters;
            // The specs are ignored, and MatchParent (-1) or WrapContent (-2) fall back to the
            // laid-out size; only the height honours MinimumHeight: laid out 0 high with a minimum
            // of 48, MeasuredHeight is 48, while a 0 width stays 0.
            MeasuredWidth = lp != null && lp.Width > 0 ? lp.Width : width;
            MeasuredHeight = lp != null && lp.Height > 0 ? lp.Height : Math.Max(height, MinimumHeight);
        }

        /// <summary>Gives the view a size, as a layout pass would, and tells it of the change.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldw = width, oldh = height;
            width = r - l;
            height = b - t;
            if (oldw != width || oldh != height)
            {
                OnSizeChanged(width, height, oldw, oldh);
            }
        }

        public bool Post(Action action)
        {
            // The action goes to the main looper at once, attached or not, where Android holds
            // actions posted to a detached view until it is attached.
            Android.OS.Looper.MainLooper.Post(action);
            return true;
        }

        public virtual void Draw(Canvas canvas)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // An Up alone clicks: no Down is needed and the coordinates are not checked against
            // the view, where Android clicks only after a press that began inside it.
            if (e.Action == MotionEventActions.Up && Clickable)
            {
                PerformClick();
                return true;
            }
            return Clickable;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual void DispatchAttached(bool attached)
        {
            if (attached == IsAttachedToWindow)
            {
                return;
            }
            IsAttachedToWindow = attached;
            if (attached)
            {
                OnAttachedToWindow();
            }
            else
            {
                OnDetachedFromWindow();
            }
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        /// <summary>The view of that id in this view's tree, or one plain view kept per id.</summary>
        public View FindViewById(int id)
        {
            return FindViewById<View>(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            var inTree = FindViewTraversal(id);
            if (inTree is T)
            {
                return (T)inTree;
            }
            lock (found)
            {
                View view;
                if (found.TryGetValue(id, out view) && view is T)
                {
                    return (T)view;
                }
                var created = Create<T>(Context, id);
                found[id] = created;
                return created;
            }
        }

        /// <summary>A plain view of the type asked, through its (Context), (Context, IAttributeSet) or parameterless constructor; a frame stands for an abstract group.</summary>
        internal static T Create<T>(Context context, int id) where T : View
        {
            var type = typeof(T);
            if (type.IsAbstract && type.IsAssignableFrom(typeof(Android.Widget.FrameLayout)))
            {
                type = typeof(Android.Widget.FrameLayout);
            }
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var withContext = type.GetConstructor(all, null, new[] { typeof(Context) }, null);
            var withAttributes = type.GetConstructor(all, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            View view;
            if (withContext != null)
            {
                view = (View)withContext.Invoke(new object[] { context });
            }
            else if (withAttributes != null)
            {
                view = (View)withAttributes.Invoke(new object[] { context, null });
            }
            else
            {
                view = (View)Activator.CreateInstance(type, true);
                view.Context = context;
            }
            view.Id = id;
            return (T)view;
        }

        public interface IOnClickListener : Android.Runtime.IJavaObject
        {
            void OnClick(View v);
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup()
        {
        }

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount { get { lock (children) { return children.Count; } } }

        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public View GetChildAt(int index)
        {
            lock (children)
            {
                return index >= 0 && index < children.Count ? children[index] : null;
            }
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, int index)
        {
            AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        /// <summary>What a child added without layout parameters gets.</summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            lock (children)
            {
                // An index past the end appends, where Android throws IndexOutOfBoundsException; a
                // negative index appends, as there.
                children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            }
            child.LayoutParameters = @params;
            child.Parent = this;
            if (child.Context == null)
            {
                child.Context = Context;
            }
            if (IsAttachedToWindow)
            {
                child.DispatchAttached(true);
            }
        }

        public virtual void RemoveView(View view)
        {
            bool removed;
            lock (children)
            {
                removed = children.Remove(view);
            }
            if (removed)
            {
                Detach(view);
            }
        }

        public virtual void RemoveAllViews()
        {
            List<View> all;
            lock (children)
            {
                all = children.ToList();
                children.Clear();
            }
            foreach (var child in all)
            {
                Detach(child);
            }
        }

        void Detach(View child)
        {
            child.Parent = null;
            if (IsAttachedToWindow)
            {
                child.DispatchAttached(false);
            }
            var removed = ChildViewRemoved;
            if (removed != null)
            {
                removed(this, new ChildViewRemovedEventArgs(this, child));
            }
        }

        internal override void DispatchAttached(bool attached)
        {
            base.DispatchAttached(attached);
            View[] all;
            lock (children)
            {
                all = children.ToArray();
            }
            foreach (var child in all)
            {
                child.DispatchAttached(attached);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            View[] all;
            lock (children)
            {
                all = children.ToArray();
            }
            foreach (var child in all)
            {
                var match = child.FindViewTraversal(id);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        public class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; private set; }
            public View Child { get; private set; }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams()
            {
            }

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                if (source != null)
                {
                    Width = source.Width;
                    Height = source.Height;
                }
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams()
            {
            }

            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                var margins = source as MarginLayoutParams;
                if (margins != null)
                {
                    LeftMargin = margins.LeftMargin;
                    TopMargin = margins.TopMargin;
                    RightMargin = margins.RightMargin;
                    BottomMargin = margins.BottomMargin;
                }
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    /// <summary>Layouts are not inflated here: a layout comes back as a plain frame that remembers its layout id.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new Android.Widget.FrameLayout(Context) { LayoutResource = resource };
            if (root != null)
            {
                // Any root gives match-parent width and wrap-content height whatever the layout
                // declares, and with no root the frame has no layout parameters.
                view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                if (attachToRoot)
                {
                    root.AddView(view);
                    return root;
                }
            }
            return view;
        }
    }

    /// <summary>
    /// Inflates a menu from its file where the app ships one (Resources/menu/&lt;name in the app's
    /// Resource.Menu&gt;.xml beside the app): its items in order, with their ids from the app's Resource.Id
    /// and their action views.
    /// </summary>
    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
        readonly Context context;

        internal MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var name = ResourceFields("Menu").Where(f => Equals(f.GetValue(null), menuRes)).Select(f => f.Name).FirstOrDefault();
            var file = name == null ? null : System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "menu", name + ".xml");
            // A menu id that no Resource.Menu field holds, or whose file is absent, adds no items
            // and raises nothing, where Android throws Resources.NotFoundException.
            if (file == null || !System.IO.File.Exists(file))
            {
                return;
            }
            var ids = new Dictionary<string, int>();
            foreach (var field in ResourceFields("Id"))
            {
                ids.TryAdd(field.Name, (int)field.GetValue(null));
            }
            // Only top-level item elements are read, so items inside a group are skipped and
            // submenus are not built; titles, icons, visibility and order stay unset, and each
            // item needs an android:id whose name is in some Resource.Id.
            foreach (var element in XDocument.Load(file).Root.Elements("item"))
            {
                var item = menu.Add(0, ids[((string)element.Attribute(AndroidNs + "id")).Split('/').Last()], 0, null);
                var viewClass = (string)element.Attribute(AppNs + "actionViewClass");
                if (viewClass != null)
                {
                    // The class name is matched, ignoring case, against full names of types in
                    // View's assembly, so android.support.v7.widget.SearchView matches a type
                    // named Android.Support.V7.Widget.SearchView; it is built with the context as
                    // its one argument.
                    var type = typeof(View).Assembly.GetTypes().First(t => string.Equals(t.FullName, viewClass, StringComparison.OrdinalIgnoreCase));
                    item.SetActionView((View)Activator.CreateInstance(type, context));
                }
            }
        }

        /// <summary>The int fields of the apps' Resource.&lt;kind&gt; classes, the context's own first.</summary>
        IEnumerable<FieldInfo> ResourceFields(string kind)
        {
            return new[] { context.GetType().Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct()
                .Where(a => a != typeof(View).Assembly)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.Name == kind && t.DeclaringType != null && t.DeclaringType.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => f.FieldType == typeof(int));
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        int Size();
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        void RemoveItem(int id);
        void Clear();
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        bool IsChecked { get; }
        bool IsVisible { get; }
        string TitleFormatted { get; }
        View ActionView { get; }
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetTitle(string title);
        IMenuItem SetActionView(View view);
    }

    /// <summary>
    /// An options menu: its items are kept. Looking up an id that no item has finds none, as on Android, unless a
    /// menu without a file was inflated into it: then a plain item is added for it.
    /// </summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> items = new List<MenuItem>();

        public int Size() { return items.Count; }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // groupId and order are dropped, so items keep the order they were added in, where
            // Android sorts them by order.
            var item = new MenuItem(itemId) { Title = title };
            items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id)
        {
            return items.FirstOrDefault(i => i.ItemId == id);
        }

        public IMenuItem GetItem(int index) { return items[index]; }

        public void RemoveItem(int id) { items.RemoveAll(i => i.ItemId == id); }

        public void Clear()
        {
            items.Clear();
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId)
        {
            ItemId = itemId;
        }

        public int ItemId { get; private set; }
        public bool IsChecked { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public string Title { get; set; }
        public string TitleFormatted { get { return Title; } }
        public View ActionView { get; private set; }

        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float x;
        readonly float y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(action, x, y);
        }

        public MotionEventActions Action { get; private set; }
        public float GetX() { return x; }
        public float GetY() { return y; }
    }

    public sealed class Surface : Java.Lang.Object
    {
    }

    public interface ISurfaceHolder : Android.Runtime.IJavaObject
    {
        Surface Surface { get; }
    }

    /// <summary>The device's screen; its size and metrics are the ones a host sets in DisplayMetrics.Device.</summary>
    public sealed class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.SetTo(DisplayMetrics.Device);
        }

        public void GetSize(Point outSize)
        {
            outSize.X = DisplayMetrics.Device.WidthPixels;
            outSize.Y = DisplayMetrics.Device.HeightPixels;
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    /// <summary>The window service: keeps the views added over the app's windows.</summary>
    public sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        readonly List<View> views = new List<View>();
        readonly Display display = new Display();

        public Display DefaultDisplay { get { return display; } }

        public IList<View> Views { get { lock (views) { return views.ToList(); } } }

        public void AddView(View view, ViewGroup.LayoutParams @params)
        {
            lock (views)
            {
                if (views.Contains(view))
                {
                    throw new Java.Lang.IllegalStateException("View has already been added to the window manager.");
                }
                views.Add(view);
            }
            view.LayoutParameters = @params;
            view.DispatchAttached(true);
        }

        public void RemoveView(View view)
        {
            lock (views)
            {
                if (!views.Remove(view))
                {
                    throw new Java.Lang.IllegalArgumentException("View not attached to window manager");
                }
            }
            view.DispatchAttached(false);
        }
    }

    public sealed class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetLayout(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2
    }

    public enum WindowManagerTypes
    {
        ApplicationAttachedDialog = 1003
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(WindowManagerTypes type, WindowManagerFlags flags, Format format) : base(MatchParent, MatchParent)
        {
            Type = type;
            Flags = flags;
            Format = format;
        }

        public WindowManagerTypes Type { get; set; }
        public WindowManagerFlags Flags { get; set; }
        public Format Format { get; set; }
        public float DimAmount { get; set; }
    }
}

namespace Android.Views.Animations
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public abstract class Animation : Java.Lang.Object
    {
    }
}
