/*
 * Holds one shared splash window that callers assign through Splash and then show or close; both
 * calls do nothing while no window is set.
 */
using System;
using System.Windows;

namespace RelojChecador.Helpers
{
    public static class Splasher
    {
        private static Window mSplash;
        public static Window Splash
        {
            get { return mSplash; }
            set { mSplash = value; }
        }

        public static void ShowSplash()
        {
            if (mSplash != null)
                mSplash.Show();
        }

        public static void CloseSplash()
        {
            if (mSplash != null)
            {
                mSplash.Close();
                // Closing leaves the window assigned, so a later ShowSplash targets the closed
                // window.
                if (mSplash is IDisposable)
                    (mSplash as IDisposable).Dispose();
            }
        }
    }
}
