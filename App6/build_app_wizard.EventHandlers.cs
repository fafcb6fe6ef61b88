/*
 * Event handlers for a carousel wizard that builds a project: the user picks a wizard type, names
 * the project, fills in its pages and saves. Next and Back move between carousel pages by reading
 * the current page's Title as an integer index. Leaving the type-choice page stores the chosen
 * type in the shared iWizardType, and that value later decides which controls a picked image
 * unlocks and which save routine and table name SaveProj uses. Each picked image is kept as
 * Base64, both on the picking button's ClassId and in the shared sImgBase64 field.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static App6.GlobalneVarijable;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;

namespace App6
{
    public partial class build_app_wizard : CarouselPage
    {
        #region Event Handlers

        #region GetImage
        /// <summary>
        /// One click handler serves every image button. The sender itself is passed on so GetImg
        /// can tell from its Id which slot is being filled. A sender that is not a Button throws
        /// InvalidCastException at the cast.
        /// </summary>
        protected void GetImgGallery(object sender, EventArgs e)
        {
            Button gallerybtn = (Button)sender;
            GetImg(gallerybtn);
        }

        async void GetImg(Button btn)
        {
            // The media plugin must be initialized before IsPickPhotoSupported is read or
            // PickPhotoAsync is called.
            await CrossMedia.Current.Initialize();

            // On devices without photo picking the method returns here, leaving the button and the
            // shared image fields unchanged.
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                DisplayAlert("Warning", "Upload not supported on this device!", "Ok");
                return;
            }

            MediaFile image = null;
            // The project image button is recognised by comparing Element Ids. It is picked at its
            // original size, while every other slot is scaled so its longer side is at most 300
            // pixels.
            if (btn.Id == btnProjectImg.Id)
            {
                image = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions());
            }
            else
            {
                image = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 300,

                });
            }

            // PickPhotoAsync gives null when the user cancels the picker, and then nothing is
            // changed.
            if (image != null)
            {
                FileInfo fi = new FileInfo(image.Path);
                // The 100000-byte limit applies only to the project image, because the other slots
                // were already downscaled. A 120000-byte icon is rejected and no field is updated,
                // while a 120000-byte gallery photo passes.
                if (fi.Length > 100000 && btn.Id == btnProjectImg.Id)
                {
                    DisplayAlert("Warning", "Icon exceeds maximum size (100 kb)!", "Ok");
                }
                else
                { 
                    
                    // Non-project image buttons grow to a height request of 130 once they show a
                    // picture.
                    if (btn.Id != btnProjectImg.Id)
                    {
                        btn.HeightRequest = 130;
                    }

                    //Convert the image to a Base64 string
                    var imageArray = System.IO.File.ReadAllBytes(image.Path);
                    // sImgBase64 is overwritten on each pick, so it holds only the latest image.
                    // The copy that belongs to each slot lives in that button's ClassId.
                    sImgBase64 = Convert.ToBase64String(imageArray);
                    btn.ClassId = sImgBase64;

                    // The factory builds a fresh MemoryStream over the same byte array each time
                    // it is called, so the image source can be reloaded without reading the file
                    // again.
                    btn.ImageSource = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(imageArray);
                    });
                    // Only the project image records its file path in the shared sImgPath.
                    if (btn.Id == btnProjectImg.Id)
                    {
                        sImgPath = image.Path;
                    }

                    
                        #region Wizard3[basic]
                        // In the basic image wizard, a pick unlocks only the first slot's
                        // description editor.
                        if (iWizardType == 3)
                        {
                            if (btn.Id == btnImg1.Id)
                            {
                            editorImg1.IsEnabled = true;
                        }
                        }
                        #endregion

                        #region Wizard4[With links]
                        // The links wizard has six slots. Picking slot N's image enables that
                        // slot's link and description. It also reveals slot N+1's button, link and
                        // editor, but keeps that link and editor disabled until slot N+1 gets its
                        // own image, so slots fill in order. For example, picking image 2 shows
                        // slot 3 with a disabled link entry.
                        if (iWizardType == 4)
                        {
                            if (btn.Id == btnImg1.Id)
                            {
                                entryLink1.IsEnabled = true;
                                editorImg1.IsEnabled = true;
                                btnImg2.IsVisible = true;
                                entryLink2.IsVisible = true;
                                entryLink2.IsEnabled = false;
                                editorImg2.IsVisible = true;
                                editorImg2.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg2.Id)
                            {
                                entryLink2.IsEnabled = true;
                                editorImg2.IsEnabled = true;
                                btnImg3.IsVisible = true;
                                entryLink3.IsVisible = true;
                                entryLink3.IsEnabled = false;
                                editorImg3.IsVisible = true;
                                editorImg3.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg3.Id)
                            {
                                entryLink3.IsEnabled = true;
                                editorImg3.IsEnabled = true;
                                btnImg4.IsVisible = true;
                                entryLink4.IsVisible = true;
                                entryLink4.IsEnabled = false;
                                editorImg4.IsVisible = true;
                                editorImg4.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg4.Id)
                            {
                                entryLink4.IsEnabled = true;
                                editorImg4.IsEnabled = true;
                                btnImg5.IsVisible = true;
                                entryLink5.IsVisible = true;
                                entryLink5.IsEnabled = false;
                                editorImg5.IsVisible = true;
                                editorImg5.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg5.Id)
                            {
                                entryLink5.IsEnabled = true;
                                editorImg5.IsEnabled = true;
                                btnImg6.IsVisible = true;
                                entryLink6.IsVisible = true;
                                entryLink6.IsEnabled = false;
                                editorImg6.IsVisible = true;
                                editorImg6.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg6.Id)
                            {
                                // Slot 6 is the last slot in this wizard, so nothing further is
                                // revealed.
                                entryLink6.IsEnabled = true;
                                editorImg6.IsEnabled = true;
                            }
                        }
                        #endregion

                        #region Wizard5[Detailed]
                        // The detailed wizard uses the same unlock-next pattern without links,
                        // across fifteen slots. For example, picking image 9 enables editorImg9
                        // and shows btnImg10 next to a still-disabled editorImg10.
                        if (iWizardType == 5)
                        {
                            if (btn.Id == btnImg1.Id)
                            {
                                editorImg1.IsEnabled = true;
                                btnImg2.IsVisible = true;
                                editorImg2.IsVisible = true;
                                editorImg2.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg2.Id)
                            {
                                editorImg2.IsEnabled = true;
                                btnImg3.IsVisible = true;
                                editorImg3.IsVisible = true;
                                editorImg3.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg3.Id)
                            {
                                editorImg3.IsEnabled = true;
                                btnImg4.IsVisible = true;
                                editorImg4.IsVisible = true;
                                editorImg4.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg4.Id)
                            {
                                editorImg4.IsEnabled = true;
                                btnImg5.IsVisible = true;
                                editorImg5.IsVisible = true;
                                editorImg5.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg5.Id)
                            {
                                editorImg5.IsEnabled = true;
                                btnImg6.IsVisible = true;
                                editorImg6.IsVisible = true;
                                editorImg6.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg6.Id)
                            {
                                editorImg6.IsEnabled = true;
                                btnImg7.IsVisible = true;
                                editorImg7.IsVisible = true;
                                editorImg7.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg7.Id)
                            {
                                editorImg7.IsEnabled = true;
                                btnImg8.IsVisible = true;
                                editorImg8.IsVisible = true;
                                editorImg8.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg8.Id)
                            {
                                editorImg8.IsEnabled = true;
                                btnImg9.IsVisible = true;
                                editorImg9.IsVisible = true;
                                editorImg9.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg9.Id)
                            {
                                editorImg9.IsEnabled = true;
                                btnImg10.IsVisible = true;
                                editorImg10.IsVisible = true;
                                editorImg10.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg10.Id)
                            {
                                editorImg10.IsEnabled = true;
                                btnImg11.IsVisible = true;
                                editorImg11.IsVisible = true;
                                editorImg11.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg11.Id)
                            {
                                editorImg11.IsEnabled = true;
                                btnImg12.IsVisible = true;
                                editorImg12.IsVisible = true;
                                editorImg12.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg12.Id)
                            {
                                editorImg12.IsEnabled = true;
                                btnImg13.IsVisible = true;
                                editorImg13.IsVisible = true;
                                editorImg13.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg13.Id)
                            {
                                editorImg13.IsEnabled = true;
                                btnImg14.IsVisible = true;
                                editorImg14.IsVisible = true;
                                editorImg14.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg14.Id)
                            {
                                editorImg14.IsEnabled = true;
                                btnImg15.IsVisible = true;
                                editorImg15.IsVisible = true;
                                editorImg15.IsEnabled = false;
                            }
                            else if (btn.Id == btnImg15.Id)
                            {
                                // Slot 15 is the last slot, so only its own editor is enabled.
                                editorImg15.IsEnabled = true;
                            }
                        }
                        #endregion
                    
                }
            }

        }


        #endregion


        //Build mobil app
        protected async void SaveProj(object sender, EventArgs e)
        {
            //Basic
            if(iWizardType == 1)
            {
                // Wizard types 1 and 2 need at least one of the five entry fields to hold text.
                // Whitespace-only text counts as filled, since only null and empty strings are
                // tested.
                if(string.IsNullOrEmpty(entry1.Text) && string.IsNullOrEmpty(entry2.Text) && string.IsNullOrEmpty(entry3.Text) && string.IsNullOrEmpty(entry4.Text) && string.IsNullOrEmpty(entry5.Text))
                {
                    DisplayAlert("Warning", "You must fill in at least one field!", "Ok");
                    entry1.Focus();
                }
                else
                {
                    // Back and Save are disabled and greyed while the confirmation dialog and the
                    // save run, so the user cannot move away or start a second save meanwhile.
                    // They are re-enabled whether the answer is Yes or No.
                    btnBackTab3.IsEnabled = false;
                    btnBackTab3.BackgroundColor = Color.Gainsboro;
                    btnProjSave.IsEnabled = false;
                    btnProjSave.BackgroundColor = Color.Gainsboro;

                    if (await DisplayAlert("Message", "Do you wan't to build project?", "Yes", "No"))
                    {
                        // The first argument differs by wizard type: "tablica_unos" here and
                        // "unos_tablica" for type 2.
                        await funcSpremiWizardProjektAsync("tablica_unos", tbName.Text);
                    }
                    // These restore lines run only after the awaited save finishes. An exception
                    // from the save skips them and leaves both buttons disabled.
                    btnBackTab3.IsEnabled = true;
                    btnProjSave.IsEnabled = true;
                    btnBackTab3.BackgroundColor = Color.FromHex("#D15454");
                    btnProjSave.BackgroundColor = Color.FromHex("#61A65C");
                }               
            }
            //Table
           else if(iWizardType == 2)
            {
                if (string.IsNullOrEmpty(entry1.Text) && string.IsNullOrEmpty(entry2.Text) && string.IsNullOrEmpty(entry3.Text) && string.IsNullOrEmpty(entry4.Text) && string.IsNullOrEmpty(entry5.Text))
                {
                    DisplayAlert("Warning", "You must fill in at least one field!", "Ok");
                    entry1.Focus();
                }
                else
                {
                    btnBackTab3.IsEnabled = false;
                    btnBackTab3.BackgroundColor = Color.Gainsboro;
                    btnProjSave.IsEnabled = false;
                    btnProjSave.BackgroundColor = Color.Gainsboro;

                    if (await DisplayAlert("Message", "Do you wan't to build project?", "Yes", "No"))
                    {
                        await funcSpremiWizardProjektAsync("unos_tablica", tbName.Text);
                    }
                    btnBackTab3.IsEnabled = true;
                    btnProjSave.IsEnabled = true;
                    btnBackTab3.BackgroundColor = Color.FromHex("#D15454");
                    btnProjSave.BackgroundColor = Color.FromHex("#61A65C");
                }               
            }
            //Basic + img
           else if(iWizardType == 3)
            {
                // The image wizards skip the entry-field check and go straight to confirmation.
                btnBackTab3.IsEnabled = false;
                btnBackTab3.BackgroundColor = Color.Gainsboro;
                btnProjSave.IsEnabled = false;
                btnProjSave.BackgroundColor = Color.Gainsboro;

                if (await DisplayAlert("Message", "Do you wan't to build project?", "Yes", "No"))
                {
                    await funcSpremiWizardProjektAsyncImg("img_desc", tbName.Text);
                }
                btnBackTab3.IsEnabled = true;
                btnProjSave.IsEnabled = true;

                btnBackTab3.BackgroundColor = Color.FromHex("#D15454");
                btnProjSave.BackgroundColor = Color.FromHex("#61A65C");
            }
            //Links
            else if (iWizardType == 4)
            {
                btnBackTab3.IsEnabled = false;
                btnBackTab3.BackgroundColor = Color.Gainsboro;
                btnProjSave.IsEnabled = false;
                btnProjSave.BackgroundColor = Color.Gainsboro;

                if (await DisplayAlert("Message", "Do you wan't to build project?", "Yes", "No"))
                {
                    // Types 4 and 5 pass the same "img_link" argument but go through different
                    // save routines.
                    await funcSpremiWizardProjektAsyncImg2("img_link", tbName.Text);
                }
                btnBackTab3.IsEnabled = true;
                btnProjSave.IsEnabled = true;

                btnBackTab3.BackgroundColor = Color.FromHex("#D15454");
                btnProjSave.BackgroundColor = Color.FromHex("#61A65C");
            }
            //Detailed
            else if (iWizardType == 5)
            {
                btnBackTab3.IsEnabled = false;
                btnBackTab3.BackgroundColor = Color.Gainsboro;
                btnProjSave.IsEnabled = false;
                btnProjSave.BackgroundColor = Color.Gainsboro;

                if (await DisplayAlert("Message", "Do you wan't to build project?", "Yes", "No"))
                {
                    // This branch saves through funcSpremiWizardProjektAsyncImg3. An iWizardType
                    // outside 1 to 5 matches no branch, so SaveProj then does nothing.
                    await funcSpremiWizardProjektAsyncImg3("img_link", tbName.Text);
                }
                btnBackTab3.IsEnabled = true;
                btnProjSave.IsEnabled = true;

                btnBackTab3.BackgroundColor = Color.FromHex("#D15454");
                btnProjSave.BackgroundColor = Color.FromHex("#61A65C");
            }
        }

        //Next and Back tabs
        protected async void PrikaziTabNext(object sender, EventArgs e)
        {
            // Page Titles must hold integers. Next targets Children at Title plus one, so from the
            // page titled "1" it shows Children[2], and Back targets Title minus one. A
            // non-numeric Title makes Convert.ToInt32 throw FormatException.
            int iTab = Convert.ToInt32(this.CurrentPage.Title);
            iTab++;
            // b stays true unless validation for the target page fails, and the carousel moves
            // only while b is true.
            var b = true;
            if (iTab == 2)
            {
                // Wizard type choose 
                if (sender is Button)
                {
                    // Each wizard type button is recognised by its Id. A Button that matches none
                    // of them keeps the previous iWizardType, and funcPrikaziPolja still receives
                    // that value.
                    var tabBtn = (Button)sender;
                    if(tabBtn.Id == btnWiz1.Id)
                    {
                        iWizardType = 1;
                    }
                    else if (tabBtn.Id == btnWiz2.Id)
                    {
                        iWizardType = 2;
                    }
                    else if (tabBtn.Id == btnWiz3.Id)
                    {
                        iWizardType = 3;
                    }
                    else if (tabBtn.Id == btnWiz4.Id)
                    {
                        iWizardType = 4;
                    }
                    else if (tabBtn.Id == btnWiz5.Id)
                    {
                        iWizardType = 5;
                    }

                    // funcPrikaziPolja is called with the chosen type before the page changes, so
                    // the next page's fields match the chosen wizard.
                    funcPrikaziPolja(iWizardType);

                }
            }
            else if (iTab == 3)
            {
                //Project name and description

                Regex regex = new Regex("^[\na-zA-Z0-9 ]*$");

                // The pattern above accepts only ASCII letters, digits, spaces and newlines, and
                // empty text also matches. "My App 2" passes, while "My-App" fails.
                if (tbName.Text != null && tbName.Text != "")
                {
                    
                    // A 31-character name fails here. The length check and the character check run
                    // independently, so one name can raise both warnings.
                    if (tbName.Text.ToString().Length > 30)
                    {
                        b = false;
                        DisplayAlert("Warning", "Project name cannot be larger than 30 characters!", "Ok");
                        tbName.Focus();
                    }
                    if (!regex.IsMatch(tbName.Text))
                    {
                        b = false;
                        DisplayAlert("Warning", "Only letters and numbers can be in the project name!", "Ok");
                        tbName.Focus();
                    }
                }
                else
                {
                    b = false;
                    DisplayAlert("Warning", "Project name cannot be empty!", "Ok");
                    tbName.Focus();
                }

                // The description is optional. It is tested against the same pattern only when it
                // has text.
                if (tbDescription.Text != null && tbDescription.Text != "")
                {
                    if (!regex.IsMatch(tbDescription.Text))
                    {
                        b = false;
                        DisplayAlert("Warning", "Only letters and numbers can be in the project description!", "Ok");
                        tbDescription.Focus();
                    }
                }
                
            }

            if (b)
            {
                // The page changes only at this point, so any failed check leaves the user on the
                // current page.
                this.CurrentPage = Children[iTab];
            }
        }

        /// <summary>
        /// Back steps one page back using the same Title-as-index rule, with no validation. For
        /// example, the page titled "2" goes back to Children[1].
        /// </summary>
        protected async void PrikaziTabBack(object sender, EventArgs e)
        {
            int iTab = Convert.ToInt32(this.CurrentPage.Title);
            iTab--;
            this.CurrentPage = Children[iTab];
        }
        #endregion
    }
}
