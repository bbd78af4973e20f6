/*
 * Drawer menu entry holding a title, an icon resource id, a counter and the fragment and
 * view-model types to instantiate when it is chosen. Only Count raises PropertyChanged, so a
 * binding can push counter updates into it while the other properties stay plain.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Ixnovik.Android
{
    public class NavigationDrawerItem : Java.Lang.Object, System.ComponentModel.INotifyPropertyChanged
    {
        int count = 0;

        //Inherits from Java.Lang.Object, so need this for implemnting INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get;
            set;
        }

        public int Icon
        {
            get;
            set;
        }

        public int Count
        {
            get
            {
                return this.count;
            }

            set
            {
                this.count = value;
                // Raised on every set, even when the value is unchanged; the constructor's no-op
                // handler means this call never meets a null delegate.
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Count"));
            }
        }

        public bool IsCounterVisible
        {
            get;
            set;
        }

        public Type FragmentType { get; internal set; }

        public Type ViewModelType { get; internal set; }

        public NavigationDrawerItem(Type fragmentType, Type viewModelType)
        {
            FragmentType = fragmentType;
            ViewModelType = viewModelType;
            this.PropertyChanged = (sender, e) => { };
        }
    }
}
