/*
 * Supplies the fragments for a two-tab pager: position 0 gets a TabAppScreen and position 1 a
 * TabSharedApp, each built with the activity given to the constructor, while Count is whatever tab
 * count the caller passed in.
 */
using Android.App;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;


namespace GaldaLin.TouchApp.Viewer.Android.Adapters
{
    public class FavoritePagerAdapter : FragmentStatePagerAdapter
    {
        int mNumOfTabs;    
        Activity mCtx;    

        public FavoritePagerAdapter(FragmentManager fm, int NumOfTabs, Activity ctx) : base(fm)
        {
            this.mNumOfTabs = NumOfTabs;
            mCtx = ctx;
        }

        public override int Count => mNumOfTabs;

        public override Fragment GetItem(int position)
        {
            switch (position)
            {
                case 0:
                    return new TabAppScreen(mCtx);
                case 1:
                    return new TabSharedApp(mCtx);
                default:
                    // Any position other than 0 or 1 returns null; Count is not tied to these two
                    // cases.
                    return null;
            }
        }
    }
}
