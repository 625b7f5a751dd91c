// Stand-in for Unity Ads: an ad service that shows nothing and reports every ad watched.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool IsReady(string zone)
        {
            return true;
        }

        public static void Show(string zone, ShowOptions options)
        {
            Debug.Log("Ad shown: " + zone);
            Engine.Delay(0, () => options.resultCallback(ShowResult.Finished));
        }
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public enum ShowResult
    {
        Finished
    }
}
