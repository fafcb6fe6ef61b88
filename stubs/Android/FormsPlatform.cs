// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: hosts the Forms application, its pages shown and acted on through FormsHost.
using System;
using System.Text;
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        Application application;

        /// <summary>
        /// Only stores the application and sets Application.Current, where Xamarin.Forms also
        /// builds native renderers for its main page and shows them.
        /// </summary>
        protected void LoadApplication(Application application) => Application.Current = this.application = application;

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal override void Describe(StringBuilder screen)
        {
            foreach (var line in FormsHost.Screen().TrimEnd().Split('\n'))
                screen.AppendLine("  " + line);
        }

        // One user action on the shown page; back on the first page finishes the activity.
        internal string Act(string verb, string rest)
        {
            var words = rest.Split(' ', 2);
            try
            {
                if (verb == "tap" && words[0] == "dialog")
                    FormsHost.Answer(words[1]);
                else if (verb == "tap")
                    FormsHost.Tap(rest);
                else if (verb == "type" && rest.StartsWith("\"") && rest.IndexOf('"', 1) > 0)
                    FormsHost.Type(rest.Substring(1, rest.IndexOf('"', 1) - 1), rest.Substring(rest.IndexOf('"', 1) + 1).TrimStart());
                else if (verb == "type")
                    FormsHost.Type(words[0], words.Length > 1 ? words[1] : "");
                else if (verb == "pick")
                    FormsHost.Pick(rest);
                else if (verb == "refresh")
                    FormsHost.Refresh();
                else if (application.MainPage.Navigation.ModalStack.Count > 0 || FormsHost.CurrentPage.Navigation.NavigationStack.Count > 1)
                    FormsHost.Back();
                else
                {
                    OnStop();
                    OnDestroy();
                }
                return null;
            }
            catch (FormsHostException e)
            {
                return e.Message;
            }
        }
    }
}
