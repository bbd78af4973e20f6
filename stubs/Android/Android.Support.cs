// Stands in for the Android Support libraries (Android.Support.V4.*, Android.Support.V7.*): the action bar
// activity and action bar, the toolbar, the search view, the drawer layout and its toggle, MenuItemCompat
// and FileProvider.
using System;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        TaskStackBuilder()
        {
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        /// <summary>A content Uri for the file under the authority: content://authority/files/relative path.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            // A file outside the data directory gives a path with .. segments rather than an
            // error, and no declared paths are read, where Android's provider maps the file
            // through its declared paths and throws IllegalArgumentException for one outside them.
            var relative = System.IO.Path.GetRelativePath(Context.DataDirectory, file.AbsolutePath).Replace('\\', '/');
            return Android.Net.Uri.Parse("content://" + authority + "/" + Uri.EscapeUriString(relative));
        }
    }
}

namespace Android.Support.V4.View
{
    public static class MenuItemCompat
    {
        /// <summary>The item's action view, as its menu file declares it (null when it declares none).</summary>
        public static Android.Views.View GetActionView(IMenuItem item)
        {
            return item.ActionView;
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        IDrawerListener listener;

        public DrawerLayout() { }
        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool IsOpen { get; private set; }

        public void SetDrawerListener(IDrawerListener l) { listener = l; }

        /// <summary>
        /// Opens at once and calls only OnDrawerOpened, with no slide or state callbacks; one flag
        /// serves every drawer and drawerView is not checked, where Android animates and throws for
        /// a view that is not a drawer.
        /// </summary>
        public void OpenDrawer(Android.Views.View drawerView)
        {
            if (IsOpen) return;
            IsOpen = true;
            if (listener != null) listener.OnDrawerOpened(drawerView);
        }

        public void CloseDrawer(Android.Views.View drawerView)
        {
            if (!IsOpen) return;
            IsOpen = false;
            if (listener != null) listener.OnDrawerClosed(drawerView);
        }

        public interface IDrawerListener : Android.Runtime.IJavaObject
        {
            void OnDrawerClosed(Android.Views.View drawerView);
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
            void OnDrawerStateChanged(int newState);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar() { }
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
        public Android.Views.View.IOnClickListener NavigationOnClickListener { get; private set; }

        public void SetNavigationOnClickListener(Android.Views.View.IOnClickListener listener) { NavigationOnClickListener = listener; }
    }

    public class SearchView : ViewGroup
    {
        string query = string.Empty;

        public SearchView() { }
        public SearchView(Context context) : base(context) { }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public string Query
        {
            get { return query; }
        }

        /// <summary>Sets the query text, telling the listeners as typing would.</summary>
        public void SetQuery(string text, bool submit)
        {
            query = text ?? string.Empty;
            var changed = QueryTextChange;
            if (changed != null)
            {
                changed(this, new QueryTextChangeEventArgs(false, query));
            }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }
            public string NewText { get; private set; }
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool HomeButtonEnabled { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { DisplayHomeAsUpEnabled = showHomeAsUp; }
        public void SetHomeButtonEnabled(bool enabled) { HomeButtonEnabled = enabled; }
    }

    public class ActionBarActivity : Activity
    {
        ActionBar actionBar;

        public ActionBar SupportActionBar { get { return actionBar ?? (actionBar = new ActionBar()); } }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            // Only the toolbar's title at this moment is copied; later title changes on either
            // side never reach the other, where Android's toolbar action bar writes its title to
            // the toolbar.
            actionBar = new ActionBar { Title = toolbar != null ? toolbar.Title : null };
        }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        readonly Activity activity;
        readonly Android.Support.V4.Widget.DrawerLayout drawerLayout;

        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.activity = activity;
            this.drawerLayout = drawerLayout;
        }

        /// <summary>Whether the indicator shows the drawer open, as last synced.</summary>
        public bool ShowsOpen { get; private set; }

        public virtual void OnDrawerClosed(Android.Views.View drawerView) { ShowsOpen = false; }
        public virtual void OnDrawerOpened(Android.Views.View drawerView) { ShowsOpen = true; }
        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset) { }
        public virtual void OnDrawerStateChanged(int newState) { }

        public void SyncState() { ShowsOpen = drawerLayout != null && drawerLayout.IsOpen; }

        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { SyncState(); }

        /// <summary>The home item toggles the drawer; any other item is not the toggle's.</summary>
        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != Android.Resource.Id.Home || drawerLayout == null)
            {
                return false;
            }
            if (drawerLayout.IsOpen)
            {
                drawerLayout.CloseDrawer(null);
            }
            else
            {
                drawerLayout.OpenDrawer(null);
            }
            return true;
        }
    }
}
