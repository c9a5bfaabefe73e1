/*
 * Event arguments carrying one string result, set through the constructor or the property.
 */
using System;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class JSEventArgs : EventArgs
    {
        public JSEventArgs()
        {
        }

        public JSEventArgs(string result) : this()
        {
            Result = result;
        }

        public string Result
        {
            get;
            set;
        }
    }
}
