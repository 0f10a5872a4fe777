// The phone's part: start the console platform and run the app on it.
using Xamarin.Forms.Platform;

ConsolePlatform.Init();
ConsolePlatform.Run(new TELVETO.App());
