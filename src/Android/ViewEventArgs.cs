/*
 * Event arguments carrying an Android View, set through the property.
 */
using Android.Views;
using System;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class ViewEventArgs : EventArgs
    {
        public View View
        {
            get;
            set;
        }
    }
}
