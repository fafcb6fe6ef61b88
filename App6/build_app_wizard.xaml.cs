/*
 * Builds the app-builder carousel wizard by creating its repeated input controls in code and then
 * wiring them, and the page's own buttons, to shared event handlers. The constructor first clears
 * three shared values, then creates five field-name entries, fifteen image buttons, ten web-link
 * entries and fifteen description editors, each group styled alike and each control given a
 * StyleId equal to the name it is stored under. Handlers are attached only after
 * InitializeComponent, so the XAML-named buttons it assigns, such as btnNextTab1 and btnProjSave,
 * already exist when they are subscribed to. Seven controls share one forward-navigation handler
 * and two share one back handler. Thirty text controls share one loss-of-focus handler, and the
 * five field-name entries also share one text-change handler.
 */
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZXing.Net.Mobile.Forms;
using SQLite;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms.Xaml;
using static App6.GlobalneVarijable;

namespace App6
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class build_app_wizard : CarouselPage
    {
        /// <summary>
        /// Konstruktor stranice za graditelja aplikacije
        /// </summary>
        public build_app_wizard()
        {
            // These three values are reset on every construction, so a new wizard never starts
            // with an image path, build message or encoded image left over from an earlier page
            // instance.
            sImgPath = "";
            sBuildProjMsg = "";
            sImgBase64 = "";

            // First of five field-name entries; it is the only one created enabled, so at start
            // the user can type into entry1 alone. Leaving a field empty is allowed by the
            // placeholder's wording, so code reading these names has to cope with blank text.
            entry1 = new Entry
            {
                Placeholder = "Enter a field name or leave empty",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entry1"
            };
            
            // Entries 2 to 5 start with IsEnabled false and nothing in this constructor turns them
            // on, so they stay read-only until some handler enables them. Adding a sixth field
            // means copying this block and also adding the matching TextChanged and Unfocused
            // subscriptions further down.
            entry2 = new Entry
            {
                Placeholder = "Enter a field name or leave empty",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entry2",
                IsEnabled = false
            };
            
            entry3 = new Entry
            {
                Placeholder = "Enter a field name or leave empty",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entry3",
                IsEnabled = false
            };
            
            entry4 = new Entry
            {
                Placeholder = "Enter a field name or leave empty",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entry4",
                IsEnabled = false
            };

            entry5 = new Entry
            {
                Placeholder = "Enter a field name or leave empty",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entry5",
                IsEnabled = false
            };
            
            // First of fifteen identical image buttons, each 100 by 100 with rounded corners and a
            // placeholder image. They differ only in StyleId, which a shared handler can read from
            // its sender to tell which slot raised an event.
            btnImg1 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg1"               
            };

            btnImg2 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg2"
            };

            btnImg3 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg3"
            };

            btnImg4 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg4"
            };

            // Buttons 1 to 15 follow one pattern, so a styling change has to be repeated in every
            // block or the slots will look different from each other.
            btnImg5 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg5"
            };

            btnImg6 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg6"
            };

            btnImg7 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg7"
            };

            btnImg8 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg8"
            };

            btnImg9 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg9"
            };

            btnImg10 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg10"
            };

            btnImg11 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg11"
            };

            btnImg12 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg12"
            };

            btnImg13 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg13"
            };

            btnImg14 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg14"
            };

            // Last image button. Unlike the entries and editors, no event is subscribed on any
            // btnImg control in this constructor.
            btnImg15 = new Button
            {
                ImageSource = "imgdown.png",
                Text = "Choose image",
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 100,
                HeightRequest = 100,
                StyleId = "btnImg15"
            };

            // First of ten web-link entries. All of them start enabled, unlike the field-name
            // entries, so any link can be filled in any order.
            entryLink1 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink1"
            };

            entryLink2 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink2"
            };

            entryLink3 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink3"
            };

            entryLink4 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink4"
            };

            entryLink5 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink5"
            };

            entryLink6 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink6"
            };

            entryLink7 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink7"
            };

            entryLink8 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink8"
            };

            entryLink9 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink9"
            };

            // Last link entry. The ten links get no TextChanged handler, only Unfocused, so their
            // input is looked at only when focus leaves the control, not on every keystroke.
            entryLink10 = new Entry
            {
                Placeholder = "Enter a web link",
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Gainsboro,
                FontSize = 12,
                StyleId = "entryLink10"
            };

            // First of fifteen description editors. Being Editor rather than Entry, each accepts
            // multi-line text, and HeightRequest 100 gives room for several lines.
            editorImg1 = new Editor
            {                
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg1",
                HeightRequest = 100
            };

            editorImg2 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg2",
                HeightRequest = 100
            };

            editorImg3 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg3",
                HeightRequest = 100
            };

            editorImg4 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg4",
                HeightRequest = 100
            };

            editorImg5 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg5",
                HeightRequest = 100
            };

            editorImg6 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg6",
                HeightRequest = 100
            };

            editorImg7 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg7",
                HeightRequest = 100
            };

            editorImg8 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg8",
                HeightRequest = 100
            };

            editorImg9 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg9",
                HeightRequest = 100
            };

            editorImg10 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg10",
                HeightRequest = 100
            };

            editorImg11 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg11",
                HeightRequest = 100
            };

            editorImg12 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg12",
                HeightRequest = 100
            };

            editorImg13 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg13",
                HeightRequest = 100
            };

            editorImg14 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg14",
                HeightRequest = 100
            };

            // Last description editor. There are fifteen editors and fifteen image buttons with
            // matching numbers, so number n in one group lines up with number n in the other by
            // name only.
            editorImg15 = new Editor
            {
                TextColor = Color.Gainsboro,
                Placeholder = "Enter a description",
                PlaceholderColor = Color.LightGray,
                FontSize = 12,
                StyleId = "editorImg15",
                HeightRequest = 100
            };


            // Must run before the subscriptions below: it loads the XAML and assigns the named
            // controls such as btnNextTab1 and btnWiz1. Subscribing to one of those earlier would
            // dereference a null field and throw.
            InitializeComponent();

            // Seven buttons share PrikaziTabNext. These are the first-tab next button, five wizard
            // choice buttons and the second-tab next button. Because they share it, the handler
            // must work out from the sender or the current page where to go, and any new forward
            // button only needs adding here.
            btnNextTab1.Clicked += PrikaziTabNext;
            btnWiz1.Clicked += PrikaziTabNext;
            btnWiz2.Clicked += PrikaziTabNext;
            btnWiz3.Clicked += PrikaziTabNext;
            btnWiz4.Clicked += PrikaziTabNext;
            btnWiz5.Clicked += PrikaziTabNext;
            btnNextTab2.Clicked += PrikaziTabNext;
            // Back buttons exist on the second and third tabs only, matching the fact that the
            // first tab has nowhere to go back to.
            btnBackTab2.Clicked += PrikaziTabBack;
            btnBackTab3.Clicked += PrikaziTabBack;
            // The project image button uses GetImgGallery, the only subscription here that
            // involves the project image. It ties in with the sImgPath and sImgBase64 values
            // cleared at the top.
            btnProjectImg.Clicked += GetImgGallery;

            //za provjeru unosa
            entry1.TextChanged += Entry_TextChanged;
            // TextChanged fires on every edit, so Entry_TextChanged runs once per keystroke for
            // each of the five field-name entries. Entries 2 to 5 are disabled, so in practice
            // only entry1 can raise it until they are enabled.
            entry2.TextChanged += Entry_TextChanged;
            entry3.TextChanged += Entry_TextChanged;
            entry4.TextChanged += Entry_TextChanged;
            entry5.TextChanged += Entry_TextChanged;

            // Unfocused fires when the control loses focus, even if the user never presses return,
            // so Entry_Completed still runs when they tap straight onto another control or page.
            entry1.Unfocused += Entry_Completed;
            entry2.Unfocused += Entry_Completed;
            entry3.Unfocused += Entry_Completed;
            entry4.Unfocused += Entry_Completed;
            entry5.Unfocused += Entry_Completed;

            // The link entries reuse the same Entry_Completed handler as the field-name entries.
            // That handler receives all thirty controls as sender and can only tell them apart
            // through StyleId or reference.
            entryLink1.Unfocused += Entry_Completed;
            entryLink2.Unfocused += Entry_Completed;
            entryLink3.Unfocused += Entry_Completed;
            entryLink4.Unfocused += Entry_Completed;
            entryLink5.Unfocused += Entry_Completed;
            entryLink6.Unfocused += Entry_Completed;
            entryLink7.Unfocused += Entry_Completed;
            entryLink8.Unfocused += Entry_Completed;
            entryLink9.Unfocused += Entry_Completed;
            entryLink10.Unfocused += Entry_Completed;

            // Editors also raise Unfocused, so one handler serves Entry and Editor alike. The
            // handler therefore cannot assume its sender is an Entry without checking.
            editorImg1.Unfocused += Entry_Completed;
            editorImg2.Unfocused += Entry_Completed;
            editorImg3.Unfocused += Entry_Completed;
            editorImg4.Unfocused += Entry_Completed;
            editorImg5.Unfocused += Entry_Completed;
            editorImg6.Unfocused += Entry_Completed;
            editorImg7.Unfocused += Entry_Completed;
            editorImg8.Unfocused += Entry_Completed;
            editorImg9.Unfocused += Entry_Completed;
            editorImg10.Unfocused += Entry_Completed;
            editorImg11.Unfocused += Entry_Completed;
            editorImg12.Unfocused += Entry_Completed;
            editorImg13.Unfocused += Entry_Completed;
            editorImg14.Unfocused += Entry_Completed;
            editorImg15.Unfocused += Entry_Completed;
            
            // SaveProj is subscribed last, after every input control is wired, so by the time the
            // user can press save every field-name entry, link entry and description editor
            // already has its handlers attached.
            btnProjSave.Clicked += SaveProj;
        }
    }
}
