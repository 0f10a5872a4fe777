// Stand-in for Xamarin.Forms: the hooks through which the console platform plays the phone's part.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    internal static class Hooks
    {
        public static Action<Action> BeginInvokeOnMainThread;           // null => run inline
        public static Func<bool> IsInvokeRequired;                       // null => every thread is the main thread
        public static Action<Uri> OpenUri;                               // null => Console.WriteLine
        public static Func<Page, string, string, string, string, Task<bool>> DisplayAlert; // (page,title,message,accept,cancel)
        public static Func<Page, string, string, string, string[], Task<string>> DisplayActionSheet; // (page,title,cancel,destruction,buttons)
    }
}
