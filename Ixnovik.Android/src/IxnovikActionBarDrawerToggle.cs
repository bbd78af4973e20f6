/*
 * Wraps the support-library drawer toggle so that drawer opening, closing, sliding and state
 * changes reach C# subscribers as events carrying an ActionBarDrawerEventArgs, while each override
 * still passes the call on to the base toggle.
 */
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Ixnovik.Android.Views;

namespace Ixnovik.Android
{
    /// <summary>
    /// Exposes the drawer callbacks as C# events. Each event fires before the base handling, so
    /// subscribers run before the icon state changes.
    /// </summary>
    public class IxnovikActionBarDrawerToggle : ActionBarDrawerToggle
    {
        /// <summary>
        /// Both string resource ids go unchanged to the base toggle, which uses them as
        /// accessibility descriptions for the open and closed states.
        /// </summary>
        public IxnovikActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes) : base(activity, drawerLayout, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public event ActionBarDrawerChangedEventHandler DrawerClosed;

        public event ActionBarDrawerChangedEventHandler DrawerOpened;

        public event ActionBarDrawerChangedEventHandler DrawerSlide;

        public event ActionBarDrawerChangedEventHandler DrawerStateChanged;

        public override void OnDrawerClosed(View drawerView)
        {
            // With no subscribers, no event args object is created.
            if (DrawerClosed != null)
            {
                DrawerClosed(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
            }

            base.OnDrawerClosed(drawerView);
        }

        public override void OnDrawerOpened(View drawerView)
        {
            if (DrawerOpened != null)
            {
                DrawerOpened(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
            }
            base.OnDrawerOpened(drawerView);
        }

        public override void OnDrawerSlide(View drawerView, float slideOffset)
        {
            if (DrawerSlide != null)
            {
                // SlideOffset runs from 0 (closed) to 1 (fully open), and this event fires many
                // times during one drag.
                DrawerSlide(this, new ActionBarDrawerEventArgs { DrawerView = drawerView, SlideOffset = slideOffset });
            }
            base.OnDrawerSlide(drawerView, slideOffset);
        }

        /// <summary>
        /// newState is DrawerLayout's idle, dragging or settling state, passed on as a raw int.
        /// </summary>
        public override void OnDrawerStateChanged(int newState)
        {
            if (DrawerStateChanged != null)
            {
                // Only NewState is filled, since no drawer view is passed in.
                DrawerStateChanged(this, new ActionBarDrawerEventArgs { NewState = newState });
            }
            base.OnDrawerStateChanged(newState);
        }
    }
}
