/*
 * Runs a portrait, swipe-driven walkthrough. An ImageSwitcher steps through a list of tutorial
 * drawables, a row of indicator buttons marks the current page, and a title text greets the user
 * on the first page and says goodbye on the last. OnCreate builds the page list and the indicator
 * count from app and tenant settings, then wires a GestureDetector whose fling events reach
 * OnFlingGesture. Each fling picks the in and out animations for the move, changes position, and
 * then calls updateImage and UpdateIndicators, which both read the shared position field. The
 * button ends the tour by saving a shown flag and opening MainActivity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

namespace GaldaLin.TouchApp.Viewer.Android
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, HardwareAccelerated = false)]
    public class SingleTour : AppCompatActivity, ViewSwitcher.IViewFactory
    {
        const string TAG = "SingleTourActivity";

        /// <summary>
        /// Nine animations, loaded once in OnCreate and reassigned to the switcher on each fling.
        /// The txt* ones also animate the title text, and fastAnim is used only for the very first
        /// forward swipe.
        /// </summary>
        private Animation ltorinAnim, ltoroutAnim, rtolinAnim, rtoloutAnim, txtrtoloutAnim, txtrtolinAnim, txtltoroutAnim, txtltorinAnim, fastAnim;
        /// <summary>
        /// position is the index of the shown page in _images and of the highlighted indicator,
        /// starting at 0. length is how many indicators UpdateIndicators manages. hgt and wt are
        /// the first page's padding, kept so that a swipe back to page 0 can restore it.
        /// </summary>
        private int position, length, hgt, wt;
        /// <summary>
        /// Title texts for the first page and the last page, both set in OnCreate.
        /// </summary>
        private string welcome, enjoy;
        /// <summary>
        /// Becomes true after the first forward swipe from page 0 and is never reset, so only that
        /// swipe uses fastAnim.
        /// </summary>
        private bool slideOneAnim;

        private GestureDelegator _gestureDelegator;
        private GestureDetector _gestureDetector;
        /// <summary>
        /// Base list of seven pages. OnCreate may insert up to three more at index 2, so the count
        /// ends between 7 and 10.
        /// </summary>
        private List<int> _images = new List<int>(new[]
                                                      {
                                                          Resource.Drawable.intro1_f,
                                                          Resource.Drawable.intro2,
                                                          Resource.Drawable.intro3,
                                                          Resource.Drawable.intro4,
                                                          Resource.Drawable.intro5,
                                                          Resource.Drawable.intro6,
                                                          Resource.Drawable.intro7_f
                                                      });
        private ImageSwitcher imageSwitch;
        private TextView appName;

        //Array of resource ids
        private static readonly int[] _indicatorId = new[]
        {
            Resource.Id.indicator1, Resource.Id.indicator2, Resource.Id.indicator3, Resource.Id.indicator4, 
            Resource.Id.indicator5, Resource.Id.indicator6, Resource.Id.indicator7, Resource.Id.indicator8, 
            Resource.Id.indicator9, Resource.Id.indicator10
        };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout must be set before any FindViewById call below, or those lookups find no
            // views.
            SetContentView(Resource.Layout.SingleTour);

            // All animations are loaded up front because OnFlingGesture swaps them in on every
            // swipe.
            ltoroutAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.rl_fade_out);
            ltorinAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.rl_fade_in);
            rtolinAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in);
            rtoloutAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.fade_out);
            txtrtoloutAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.text_fade_out);
            txtrtolinAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.text_fade_in);
            txtltoroutAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.fade_out_rl);
            txtltorinAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.fade_in_rl);
            fastAnim = AnimationUtils.LoadAnimation(this, Resource.Animation.fast_fade_in);

            // The screen name sent to analytics is the app's walkthrough alias in upper case, or
            // WALKTHROUGH when the alias is null, empty or whitespace.
            string trackingDescription = string.IsNullOrWhiteSpace(AppCore.CurrentAppInfo.WalkThroughAlias) ? "Walkthrough".ToUpper() : AppCore.CurrentAppInfo.WalkThroughAlias.ToUpper();
            AppCore.Analytics.SendScreenView(trackingDescription);
            appName = FindViewById<TextView>(Resource.Id.appName);
            var btnClick = FindViewById<Button>(Resource.Id.btnClick);
            imageSwitch = FindViewById<ImageSwitcher>(Resource.Id.ImageSwitch);
            // SetFactory must come before SetImageResource, because the switcher builds its child
            // views through MakeView and needs them to show the first image.
            imageSwitch.SetFactory(this);
            imageSwitch.SetImageResource(_images[position]);

            // Touches reach the detector through OnTouchEvent, and the delegator forwards its
            // fling events to OnFlingGesture.
            _gestureDelegator = new GestureDelegator();
            _gestureDelegator.FlingEvent += OnFlingGesture;
            _gestureDetector = new GestureDetector(this, _gestureDelegator);

            DisplayMetrics metrics = Resources.DisplayMetrics;
            // This padding shrinks the first page's image inside a frame. For example, a 1080 x
            // 1920 screen gives hgt = (1920 - 153) / 8 = 220 and wt = (1080 - 40) / 4 = 260, using
            // integer division.
            hgt = (metrics.HeightPixels - 153) / 8;
            wt = (metrics.WidthPixels - 40) / 4;
            imageSwitch.SetPadding(wt, hgt, wt, hgt);
            // A bottom padding of half the screen height pushes the title text into the upper
            // half.
            appName.SetPadding(0, 0, 0, (metrics.HeightPixels / 2));

            //hide some indicators
            bool[] indicators = new bool[10];
            // Every indicator starts as shown, and each disabled feature below turns one off.
            for (int i = 0; i < 10; i++)
            {
                indicators[i] = true;
            }

            // length starts at all 10 indicators. Each of the three feature checks either inserts
            // one page or decrements length, so length always ends equal to _images.Count: the 7
            // base pages plus the enabled features.
            length = _indicatorId.Length;
            if (AppCore.IsMulti && AppCore.CurrentAppInfo.ShowChooseTenant) 
            {
                // Every feature page goes in at index 2, so a later insert pushes earlier ones
                // back. With all three enabled, the order after the first two intro pages is
                // tutorial5, tutorial5_5, tutorial3.
                _images.Insert(2, Resource.Drawable.tutorial3);
            }
            else 
            {
                length--;
                // Turns off the highest index still shown, searching only 9 down to 7. Three
                // disabled features therefore hide indices 9, 8 and 7, in that order.
                for (int i = _indicatorId.Length - 1; i > 6; i--)
                {
                    if (indicators[i])
                    {
                        indicators[i] = false;
                        break;
                    }
                }
            }

            if (AppCore.CurrentAppInfo.EnableGCSE)
            {
                _images.Insert(2, Resource.Drawable.tutorial5_5);
            }
            else
            {
                length--;
                for (int i = _indicatorId.Length - 1; i > 6; i--)
                {
                    if (indicators[i])
                    {
                        indicators[i] = false;
                        break;
                    }
                }
            }

            if (AppCore.CurrentAppInfo.ShowFavorites)
            {
                _images.Insert(2, Resource.Drawable.tutorial5);
            }
            else
            {
                length--;
                for (int i = _indicatorId.Length - 1; i > 6; i--)
                {
                    if (indicators[i])
                    {
                        indicators[i] = false;
                        break;
                    }
                }
            }

            // The flags are applied only to indices 9 down to 7; indices 0 to 6 keep the
            // visibility the layout gives them. For example, with only favourites enabled, length
            // is 8 and indices 9 and 8 become invisible.
            for (int i = indicators.Length - 1; i > 6; i--)
            {
                ImageButton imgBtn = FindViewById<ImageButton>(_indicatorId[i]);
                if (indicators[i])
                {
					imgBtn.Visibility = ViewStates.Visible;
                }
                else 
                {
                    imgBtn.Visibility = ViewStates.Invisible;
                }
            }

            // Tenant builds use the current tenant's name with a trailing period. Otherwise the
            // texts use the app label read from the package manager, without a period.
            if (AppCore.IsMulti && AppCore.TenantDB.CurrentTenant != null)
            {
                welcome = string.Format("Welcome to {0}.", AppCore.TenantDB.CurrentTenant.Name);
                enjoy = string.Format("Enjoy {0}.", AppCore.TenantDB.CurrentTenant.Name);
                appName.Text = welcome;
            }
            else
            {
                ApplicationInfo packageInfo = this.PackageManager.GetApplicationInfo(this.PackageName, PackageInfoFlags.MetaData);
                string appTitle = this.PackageManager.GetApplicationLabel(packageInfo);
                welcome = string.Format("Welcome to {0}", appTitle);
                enjoy = string.Format("Enjoy {0}", appTitle);
                appName.Text = welcome;
            }

            // Ending the tour saves tour_shown as true and opens MainActivity with ClearTop, so
            // activities above an existing instance are closed. It then finishes this activity so
            // Back does not return to the tour.
            btnClick.Click += (sender, e) =>
            {
                PersistentLayer.Instance.Edit().PutBool("tour_shown", true).Commit();
                var intent = new Intent(this, typeof (MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
                this.Finish();
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Drops the references to views, animations and the page list once the activity is
        /// destroyed. UpdateIndicators returns early when imageSwitch is null.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            imageSwitch = null;
            _gestureDelegator = null;
            _gestureDetector = null;
            ltorinAnim = null;
            ltoroutAnim = null;
            txtltorinAnim = null;
            txtltoroutAnim = null;
            txtrtolinAnim = null;
            txtrtoloutAnim = null;
            rtolinAnim = null;
            rtoloutAnim = null;
            fastAnim = null;
            appName = null;
            _images = null;
        }

        private void UpdateIndicators()
        {
            // Highlights the indicator at position with black_oval and resets the others to oval,
            // covering only the first length indicators. It does nothing once the activity is
            // finishing or destroyed.
            if (imageSwitch == null || IsFinishing)
            {
                return;
            }

            for (int i = 0; i < length; i++)
            {
                ImageButton imgBtn = FindViewById<ImageButton>(_indicatorId[i]);
                if (i == position)
                {
                    imgBtn.SetImageResource(Resource.Drawable.black_oval);
                }
                else
                {
                    imgBtn.SetImageResource(Resource.Drawable.oval);
                }
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Gives the gesture detector the first look at each touch, and falls back to the base
            // handling when the detector does not consume the event.
            return (_gestureDetector.OnTouchEvent(e) || base.OnTouchEvent(e));
        }

        public void updateImage()
        {
            // Callers set the switcher's animations first, because the switcher applies whatever
            // in and out animations are set at the moment the image changes.
            imageSwitch.SetImageResource(_images[position]);
        }

        public void OnFlingGesture(object sender, GestureDetector.FlingEventArgs e)
        {
            // diffX is start X minus end X, so a positive value means the finger moved left, which
            // advances. For example, a fling from x = 600 to x = 100 gives 500 and moves forward
            // one page; zero and negative values go back.
            var diffX = e.E1.GetX() - e.E2.GetX();
            if (diffX > 0)
            {
                //Move right
                if (position != _images.Count - 1)
                {
                    // Leaving page 0 fades out and hides the title, and removes the first page's
                    // padding so that later pages fill the switcher.
                    if (position == 0)
                    {

                        // The first forward swipe uses fastAnim as the out animation; every later
                        // one uses rtoloutAnim.
                        if (slideOneAnim == true)
                        {
                            imageSwitch.OutAnimation = rtoloutAnim;
                        }
                        else
                        { 
                          imageSwitch.OutAnimation = fastAnim;
                          slideOneAnim = true;
                        }
                        imageSwitch.InAnimation = txtrtolinAnim;

                        appName.StartAnimation(txtrtoloutAnim);
                        appName.Visibility = ViewStates.Gone;
                        imageSwitch.SetPadding(0, 0, 0, 0);
                    }
                    else if (position == _images.Count - 2)
                    {
                        // When entering the last page, FillAfter keeps the in animation's final
                        // state, and the title returns with the enjoy text.
                        rtolinAnim.FillAfter = true;
                        imageSwitch.InAnimation = rtolinAnim;
                        imageSwitch.OutAnimation = txtrtoloutAnim;

                        appName.StartAnimation(txtrtolinAnim);
                        appName.Visibility = ViewStates.Visible;

                        appName.Text = enjoy;
                    }
                    else 
                    {
                        // Any other forward step uses the plain text fade pair with no padding.
                        imageSwitch.InAnimation = txtrtolinAnim;
                        imageSwitch.OutAnimation = txtrtoloutAnim;
                        imageSwitch.SetPadding(0, 0, 0, 0);
                    }

                    // position changes only after the animations are chosen, because the branches
                    // above test the page being left.
                    position += 1;
                    updateImage();
                    UpdateIndicators();
                }
            }
            else
            {
                //Move left
                if (position != 0)
                {
                    if (position == _images.Count - 1)
                    {
                        // Leaving the last page hides the title again.
                        imageSwitch.InAnimation = txtltorinAnim;
                        imageSwitch.OutAnimation = ltoroutAnim;

                        appName.StartAnimation(txtltoroutAnim);
                        appName.Visibility = ViewStates.Gone;
                        imageSwitch.SetPadding(0, 0, 0, 0);
                    }
                    else if (position == 1)
                    {
                        // Returning to page 0 restores the title, the welcome text and the hgt and
                        // wt padding from OnCreate.
                        ltorinAnim.FillAfter = true;
                        imageSwitch.InAnimation = ltorinAnim;
                        imageSwitch.OutAnimation = txtltoroutAnim;

                        appName.StartAnimation(txtltorinAnim);
                        appName.Visibility = ViewStates.Visible;
                        imageSwitch.SetPadding(wt, hgt, wt, hgt);

                        appName.Text = welcome;
                    }
                    else 
                    {
                        imageSwitch.InAnimation = txtltorinAnim;
                        imageSwitch.OutAnimation = txtltoroutAnim;
                        imageSwitch.SetPadding(0, 0, 0, 0);
                    }

                    position -= 1;
                    updateImage();
                    UpdateIndicators();
                }
            }
        }

        public View MakeView()
        {
            // Each child view the switcher requests is an ImageView that fills the switcher; the
            // switcher alternates between its children on each image change.
            var imgView = new ImageView(this)
            {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                                ViewGroup.LayoutParams.MatchParent)
            };

            return imgView;
        }
    }
}
