/*
 * Builds a four-page carousel wizard in code: an intro, a template picker, a project-parameters
 * form and a summary page. Each page is a ContentPage wrapped in a ScrollView and added to
 * Children in that order, titled "0" to "3". Controls are kept in fields so the rest of the
 * partial class can reach them. The only handler attached here is the account checkbox, which
 * enables the username and password entries together.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App6
{
    public partial class build_app_wizard : CarouselPage
    {
        private Button btnNextTab1;
        private Button btnWiz1;
        private Button btnWiz2;
        private Button btnWiz3;
        private Button btnWiz4;
        private Button btnWiz5;
        private Label lblStatus;
        private Entry tbName;
        private Editor tbDescription;
        private Button btnProjectImg;
        private CheckBox cbHaveAccount;
        private Entry tbUsername;
        private Entry tbPassword;
        private Button btnBackTab2;
        private Button btnNextTab2;
        /// <summary>
        /// Unlike the other page stacks, the summary container is a field, so rows can be added to
        /// it after construction.
        /// </summary>
        private StackLayout StackGlavni;
        private Label lblParametriNaziv;
        private Button btnBackTab3;
        private Button btnProjSave;
        private Entry entry1, entry2, entry3, entry4, entry5;
        private Button btnImg1, btnImg2, btnImg3, btnImg4, btnImg5, btnImg6, btnImg7, btnImg8, btnImg9, btnImg10, btnImg11, btnImg12, btnImg13, btnImg14, btnImg15;
        private Entry entryLink1, entryLink2, entryLink3, entryLink4, entryLink5, entryLink6, entryLink7, entryLink8, entryLink9, entryLink10;
        private Editor editorImg1, editorImg2, editorImg3, editorImg4, editorImg5, editorImg6, editorImg7, editorImg8, editorImg9, editorImg10, editorImg11, editorImg12, editorImg13, editorImg14, editorImg15;

        private void InitializeComponent()
        {
            Color background = Color.FromHex("#39424A");
            Color warning = Color.FromHex("#FFA8A8");
            Color green = Color.FromHex("#61A65C");
            Color red = Color.FromHex("#D15454");
            Color buttonText = Color.FromHex("#F3F3F3");

            Title = "Build app wizard";

            // Page 0: introduction
            btnNextTab1 = new Button { CornerRadius = 10, Text = "Next", BackgroundColor = green, TextColor = buttonText };

            var introStack = new StackLayout { BackgroundColor = background };
            introStack.Children.Add(new Label
            {
                Text = "Build app on your mobile phone",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 20, 0, 0),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            });
            introStack.Children.Add(new Label
            {
                Text = "(scroll down and tap next)",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 20),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });
            introStack.Children.Add(new Image
            {
                Source = "phone.png",
                Margin = new Thickness(0, 20, 0, 20)
            });
            introStack.Children.Add(new Label
            {
                Text = "You can create an app via mobile only through the wizard. Use the wizard to select the basic layout of the application and then fill in the required parameters.",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 20, 10, 0),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
            });
            introStack.Children.Add(new Label
            {
                Text = "The application you create over your mobile phone will be public and visible to all users of the Plus app builder.",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
            });
            introStack.Children.Add(new Label
            {
                Text = "If you have account enter your username and password from Plus app builder you will be able to change the application later on the web application www.webstudio.example",
                TextColor = warning,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
            });
            introStack.Children.Add(new Label
            {
                Text = "If you want to create a custom application you will need it through the web application www.webstudio.example where you have a lot of additional options for application development.",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 10, 20),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
            });
            var introNextColumn = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            introNextColumn.Children.Add(btnNextTab1);
            var introButtons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            introButtons.Children.Add(introNextColumn);
            introStack.Children.Add(introButtons);

            Children.Add(new ContentPage
            {
                BackgroundColor = background,
                Title = "0",
                Content = new ScrollView { Content = introStack }
            });

            // Page 1: template selection
            btnWiz1 = CreateTemplateButton("wiz1.png", "Data table I", new Thickness(0, 0, 0, 10));
            btnWiz2 = CreateTemplateButton("wiz2.png", "Data table II", new Thickness(0, 10, 0, 10));
            btnWiz3 = CreateTemplateButton("wiz3.png", "Image with description", new Thickness(0, 10, 0, 10));
            btnWiz4 = CreateTemplateButton("wiz4.png", "Images with web link", new Thickness(0, 10, 0, 10));
            btnWiz5 = CreateTemplateButton("wiz5.png", "Images with slide", new Thickness(0, 10, 0, 10));
            lblStatus = new Label { Text = "", TextColor = Color.White, HorizontalOptions = LayoutOptions.CenterAndExpand };

            var templateStack = new StackLayout { BackgroundColor = background };
            templateStack.Children.Add(new Label
            {
                Text = "Scroll and select a template",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 20, 0, 20),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Title, typeof(Label))
            });
            templateStack.Children.Add(btnWiz1);
            templateStack.Children.Add(btnWiz2);
            templateStack.Children.Add(btnWiz3);
            templateStack.Children.Add(btnWiz4);
            templateStack.Children.Add(btnWiz5);
            templateStack.Children.Add(lblStatus);

            Children.Add(new ContentPage
            {
                BackgroundColor = background,
                Title = "1",
                Content = new ScrollView { Content = templateStack }
            });

            // Page 2: project parameters
            tbName = new Entry
            {
                Placeholder = "Enter project name",
                TextColor = Color.Gainsboro,
                PlaceholderColor = Color.Gainsboro,
                Margin = new Thickness(20, 0, 20, 0)
            };
            tbDescription = new Editor
            {
                Placeholder = "Enter description",
                TextColor = Color.Gainsboro,
                PlaceholderColor = Color.Gainsboro,
                HeightRequest = 100,
                Keyboard = Keyboard.Chat,
                Margin = new Thickness(20, 0, 20, 0)
            };
            btnProjectImg = new Button
            {
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0),
                Image = "imgdown.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Project icon",
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Caption, typeof(Button)),
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 150,
                HeightRequest = 150,
                Margin = new Thickness(0, 20, 0, 20)
            };
            cbHaveAccount = new CheckBox { IsChecked = false, StyleId = "cbHaveAccount" };
            cbHaveAccount.CheckedChanged += OnCheckedChangedHaveAccount;
            tbUsername = new Entry
            {
                Placeholder = "Enter your username",
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                TextColor = Color.Gainsboro,
                PlaceholderColor = Color.Gainsboro,
                IsEnabled = false,
                Margin = new Thickness(90, 0, 90, 0)
            };
            tbPassword = new Entry
            {
                Placeholder = "Enter your password",
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                TextColor = Color.Gainsboro,
                PlaceholderColor = Color.Gainsboro,
                IsPassword = true,
                IsEnabled = false,
                Margin = new Thickness(90, 0, 90, 40)
            };
            btnBackTab2 = new Button { CornerRadius = 10, Text = "Back", BackgroundColor = red, TextColor = buttonText };
            btnNextTab2 = new Button { CornerRadius = 10, Text = "Next", BackgroundColor = green, TextColor = buttonText };

            var parametersStack = new StackLayout { BackgroundColor = background };
            parametersStack.Children.Add(new Label
            {
                Text = "Project parameters",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 20, 0, 20),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Title, typeof(Label))
            });
            parametersStack.Children.Add(tbName);
            parametersStack.Children.Add(tbDescription);
            parametersStack.Children.Add(btnProjectImg);
            parametersStack.Children.Add(new Label
            {
                Text = "(If you have account on Plus app builder and enter username and passwordyou you will be able to change the application later on the web application www.webstudio.example)",
                TextColor = warning,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 20, 20, 20),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label))
            });

            var accountGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            accountGrid.Children.Add(new Label
            {
                Text = "I have account",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End
            }, 0, 0);
            accountGrid.Children.Add(cbHaveAccount, 1, 0);
            var accountStack = new StackLayout { BackgroundColor = background, Margin = new Thickness(20, 0, 20, 0) };
            accountStack.Children.Add(accountGrid);
            parametersStack.Children.Add(accountStack);

            parametersStack.Children.Add(tbUsername);
            parametersStack.Children.Add(tbPassword);

            var parametersBackColumn = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            parametersBackColumn.Children.Add(btnBackTab2);
            var parametersNextColumn = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            parametersNextColumn.Children.Add(btnNextTab2);
            var parametersButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            parametersButtons.Children.Add(parametersBackColumn);
            parametersButtons.Children.Add(parametersNextColumn);
            parametersStack.Children.Add(parametersButtons);

            Children.Add(new ContentPage
            {
                BackgroundColor = background,
                Title = "2",
                Content = new ScrollView { Content = parametersStack }
            });

            // Page 3: summary and build
            lblParametriNaziv = new Label
            {
                Text = "",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 20, 0, 20),
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            StackGlavni = new StackLayout { BackgroundColor = background, Margin = new Thickness(20, 0, 20, 0) };
            StackGlavni.Children.Add(lblParametriNaziv);
            btnBackTab3 = new Button { CornerRadius = 10, Text = "Back", BackgroundColor = red, TextColor = buttonText };
            btnProjSave = new Button { CornerRadius = 10, Text = "Build project", BackgroundColor = green, TextColor = buttonText };

            var summaryStack = new StackLayout { BackgroundColor = background };
            summaryStack.Children.Add(StackGlavni);

            var summaryBackColumn = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            summaryBackColumn.Children.Add(btnBackTab3);
            var summarySaveColumn = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            summarySaveColumn.Children.Add(btnProjSave);
            var summaryButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            summaryButtons.Children.Add(summaryBackColumn);
            summaryButtons.Children.Add(summarySaveColumn);
            summaryStack.Children.Add(summaryButtons);

            Children.Add(new ContentPage
            {
                BackgroundColor = background,
                Title = "3",
                Content = new ScrollView { Content = summaryStack }
            });
        }

        /// <summary>
        /// All five template buttons share this style, and only the image, caption and margin
        /// differ. The first button has no top margin.
        /// </summary>
        private static Button CreateTemplateButton(string image, string text, Thickness margin)
        {
            return new Button
            {
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0),
                Image = image,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = text,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Caption, typeof(Button)),
                TextColor = Color.Gray,
                CornerRadius = 10,
                WidthRequest = 200,
                HeightRequest = 220,
                Margin = margin
            };
        }

        private void OnCheckedChangedHaveAccount(Object o, EventArgs e)
        {
            // Both entries follow the checkbox state. Unchecking disables them again but leaves
            // any typed text in place.
            if (cbHaveAccount.IsChecked == true)
            {
                tbUsername.IsEnabled = true;
                tbPassword.IsEnabled = true;
            }
            else
            {
                tbUsername.IsEnabled = false;
                tbPassword.IsEnabled = false;
            }
        }
    }
}
