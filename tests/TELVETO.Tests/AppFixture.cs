using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using TELVETO;
using TELVETO.Model;
using TELVETO.Services;
using TelvetoApi;
using Xamarin.Forms.Platform;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVETO.Tests
{
    /// <summary>The partner's server (TelvetoApi) in-process on App.xaml's HOST, shared by every test.</summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// Started once for the "app" collection and stopped after its last test. Tests run one at
        /// a time because they share this server and the static state reset below.
        /// </summary>
        public WebApplication Server { get; } = TelvetoServer.Start();

        public void Dispose() => Server.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>Each test is a fresh start of the app on a phone with no cached data (unless the test writes some).</summary>
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        protected Screen Screen;
        protected readonly string DataDir = Directory.CreateTempSubdirectory("telveto-").FullName;

        protected AppTest()
        {
            // This variable is process-wide, so it is set again for every test.
            Environment.SetEnvironmentVariable("TELVETO_DATA_DIR", DataDir);
            Clock.Now = DateTime.Now;
            App.AppUserData = new AppDataModel();
            // Resets the singleton in place by copying every field from a fresh instance built
            // with its non-public constructor. Code holding DataHelperServices.Instance then sees
            // the cleared state.
            var fresh = Activator.CreateInstance(typeof(DataHelperServices), true);
            foreach (var field in typeof(DataHelperServices).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(DataHelperServices.Instance, field.GetValue(fresh));
        }

        /// <summary>Starts `new App()` on the console platform and waits for the location list.</summary>
        protected Screen StartApp(string waitFor = "Fredos Pizza Centrum")
        {
            Screen = ConsolePlatform.Start(() => new App());
            // On timeout, the failure message shows the screen's text.
            Assert.True(Screen.WaitFor(waitFor), Screen.Text);
            return Screen;
        }

        public void Dispose()
        {
            Screen?.Dispose();
            Directory.Delete(DataDir, true);
        }
    }
}
