/*
 * Places the wizard's template-parameter controls on StackGlavni according to the wizard type, and
 * makes the text parameters fill in order. funcPrikaziPolja appends one of two layouts: five text
 * entries for types 1 and 2, or a column of image slots for types 3 to 5. Each image slot is a
 * button wired to GetImgGallery plus a disabled editor, and for type 4 also a link entry.
 * Entry_TextChanged then lets each of entry2 to entry5 be used only while the entry before it
 * holds text. Both methods work on the same controls declared on this page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

using Plugin.Media;
using Plugin.Media.Abstractions;
using static App6.GlobalneVarijable;

namespace App6
{
    public partial class build_app_wizard : CarouselPage
    {
		/// <summary>
		/// Builds the parameter area for one wizard type by moving the needed controls to the end
		/// of StackGlavni and setting their starting visibility and enabled state.
		/// </summary>
		void funcPrikaziPolja(int iWizType)
        {
            // Types 1 and 2 use the same five entries and differ only in the label text set below.
            if(iWizType==1 || iWizType==2)
            {
				if(iWizType==1)
				{
					lblParametriNaziv.Text = "Parameter for template Data table I";
				}
				else
				{
					lblParametriNaziv.Text = "Parameter for template Data table II";
				}
				
				// Removing before adding moves an existing child to the end, or only appends it if
				// it is not there yet, so the control is never listed twice. The call order
				// therefore fixes the final order on screen.
				StackGlavni.Children.Remove(entry1);
				StackGlavni.Children.Add(entry1);
                
                StackGlavni.Children.Remove(entry2);
                StackGlavni.Children.Add(entry2);
                
                StackGlavni.Children.Remove(entry3);
                StackGlavni.Children.Add(entry3);
                
                StackGlavni.Children.Remove(entry4);
                StackGlavni.Children.Add(entry4);
                
                StackGlavni.Children.Remove(entry5);
                StackGlavni.Children.Add(entry5);
            }
			else if (iWizardType == 3)
			{
				// Types 3 to 5 are chosen by iWizardType. Type 3 shows a single image slot: a
				// picker button followed by its editor.
				StackGlavni.Children.Remove(btnImg1);
				StackGlavni.Children.Add(btnImg1);
				btnImg1.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg1);
                StackGlavni.Children.Add(editorImg1);
				// The editor is disabled so the user cannot type into it; only code can change its
				// text.
				editorImg1.IsEnabled = false;
			}
			else if (iWizardType == 4)
			{
				// Type 4 builds six slots of button, link entry and editor. Only slot 1 starts
				// visible.
				StackGlavni.Children.Remove(btnImg1);
				StackGlavni.Children.Add(btnImg1);
				btnImg1.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(entryLink1);
                StackGlavni.Children.Add(entryLink1);
				// The first link entry stays visible but disabled, like the editor after it.
				entryLink1.IsEnabled = false;
				StackGlavni.Children.Remove(editorImg1);
                StackGlavni.Children.Add(editorImg1);
				editorImg1.IsEnabled = false;

				// Slots 2 to 6 are added hidden as well as disabled, so they take part in the
				// layout order but show nothing until code makes them visible.
				StackGlavni.Children.Remove(btnImg2);
				StackGlavni.Children.Add(btnImg2);
				btnImg2.IsVisible = false;
				// All the image buttons share GetImgGallery as their Clicked handler.
				btnImg2.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(entryLink2);
                StackGlavni.Children.Add(entryLink2);
				entryLink2.IsVisible = false;
				entryLink2.IsEnabled = false;
				StackGlavni.Children.Remove(editorImg2);
                StackGlavni.Children.Add(editorImg2);
				editorImg2.IsVisible = false;
				editorImg2.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg3);
				StackGlavni.Children.Add(btnImg3);
				btnImg3.IsVisible = false;
				btnImg3.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(entryLink3);
                StackGlavni.Children.Add(entryLink3);
				entryLink3.IsVisible = false;
				entryLink3.IsEnabled = false;
				StackGlavni.Children.Remove(editorImg3);
                StackGlavni.Children.Add(editorImg3);
				editorImg3.IsVisible = false;
				editorImg3.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg4);
				StackGlavni.Children.Add(btnImg4);
				btnImg4.IsVisible = false;
				btnImg4.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(entryLink4);
                StackGlavni.Children.Add(entryLink4);
				entryLink4.IsVisible = false;
				entryLink4.IsEnabled = false;
				StackGlavni.Children.Remove(editorImg4);
                StackGlavni.Children.Add(editorImg4);
				editorImg4.IsVisible = false;
				editorImg4.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg5);
				StackGlavni.Children.Add(btnImg5);
				btnImg5.IsVisible = false;
				btnImg5.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(entryLink5);
                StackGlavni.Children.Add(entryLink5);
				entryLink5.IsVisible = false;
				entryLink5.IsEnabled = false;
				StackGlavni.Children.Remove(editorImg5);
                StackGlavni.Children.Add(editorImg5);
				editorImg5.IsVisible = false;
				editorImg5.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg6);
				StackGlavni.Children.Add(btnImg6);
				btnImg6.IsVisible = false;
				btnImg6.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(entryLink6);
                StackGlavni.Children.Add(entryLink6);
				entryLink6.IsVisible = false;
				entryLink6.IsEnabled = false;
				StackGlavni.Children.Remove(editorImg6);
                StackGlavni.Children.Add(editorImg6);
				editorImg6.IsVisible = false;
				editorImg6.IsEnabled = false;
			}
			else if (iWizardType == 5)
			{									
				// Type 5 builds fifteen slots of button and editor with no link entry. Again, only
				// slot 1 starts visible.
				StackGlavni.Children.Remove(btnImg1);
				StackGlavni.Children.Add(btnImg1);
				btnImg1.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg1);
                StackGlavni.Children.Add(editorImg1);
				editorImg1.IsEnabled = false;

				// From slot 2 on, both the button and the editor start hidden, and the editor is
				// also disabled.
				StackGlavni.Children.Remove(btnImg2);
				StackGlavni.Children.Add(btnImg2);
				btnImg2.IsVisible = false;
				btnImg2.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg2);
                StackGlavni.Children.Add(editorImg2);
				editorImg2.IsVisible = false;
				editorImg2.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg3);
				StackGlavni.Children.Add(btnImg3);
				btnImg3.IsVisible = false;
				btnImg3.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg3);
                StackGlavni.Children.Add(editorImg3);
				editorImg3.IsVisible = false;
				editorImg3.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg4);
				StackGlavni.Children.Add(btnImg4);
				btnImg4.IsVisible = false;
				btnImg4.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg4);
                StackGlavni.Children.Add(editorImg4);
				editorImg4.IsVisible = false;
				editorImg4.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg5);
				StackGlavni.Children.Add(btnImg5);
				btnImg5.IsVisible = false;
				btnImg5.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg5);
                StackGlavni.Children.Add(editorImg5);
				editorImg5.IsVisible = false;
				editorImg5.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg6);
				StackGlavni.Children.Add(btnImg6);
				btnImg6.IsVisible = false;
				btnImg6.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg6);
                StackGlavni.Children.Add(editorImg6);
				editorImg6.IsVisible = false;
				editorImg6.IsEnabled = false;

				// Slots 7 to 15 exist only in the type 5 layout.
				StackGlavni.Children.Remove(btnImg7);
				StackGlavni.Children.Add(btnImg7);
				btnImg7.IsVisible = false;
				btnImg7.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg7);
                StackGlavni.Children.Add(editorImg7);
				editorImg7.IsVisible = false;
				editorImg7.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg8);
				StackGlavni.Children.Add(btnImg8);
				btnImg8.IsVisible = false;
				btnImg8.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg8);
                StackGlavni.Children.Add(editorImg8);
				editorImg8.IsVisible = false;
				editorImg8.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg9);
				StackGlavni.Children.Add(btnImg9);
				btnImg9.IsVisible = false;
				btnImg9.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg9);
                StackGlavni.Children.Add(editorImg9);
				editorImg9.IsVisible = false;
				editorImg9.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg10);
				StackGlavni.Children.Add(btnImg10);
				btnImg10.IsVisible = false;
				btnImg10.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg10);
                StackGlavni.Children.Add(editorImg10);
				editorImg10.IsVisible = false;
				editorImg10.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg11);
				StackGlavni.Children.Add(btnImg11);
				btnImg11.IsVisible = false;
				btnImg11.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg11);
                StackGlavni.Children.Add(editorImg11);
				editorImg11.IsVisible = false;
				editorImg11.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg12);
				StackGlavni.Children.Add(btnImg12);
				btnImg12.IsVisible = false;
				btnImg12.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg12);
                StackGlavni.Children.Add(editorImg12);
				editorImg12.IsVisible = false;
				editorImg12.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg13);
				StackGlavni.Children.Add(btnImg13);
				btnImg13.IsVisible = false;
				btnImg13.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg13);
                StackGlavni.Children.Add(editorImg13);
				editorImg13.IsVisible = false;
				editorImg13.IsEnabled = false;

				StackGlavni.Children.Remove(btnImg14);
				StackGlavni.Children.Add(btnImg14);
				btnImg14.IsVisible = false;
				btnImg14.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg14);
                StackGlavni.Children.Add(editorImg14);
				editorImg14.IsVisible = false;
				editorImg14.IsEnabled = false;

				// Slot 15 is the last control appended for type 5. Nothing in this method ever
				// reveals the hidden slots.
				StackGlavni.Children.Remove(btnImg15);
				StackGlavni.Children.Add(btnImg15);
				btnImg15.IsVisible = false;
				btnImg15.Clicked += GetImgGallery;
				StackGlavni.Children.Remove(editorImg15);
                StackGlavni.Children.Add(editorImg15);
				editorImg15.IsVisible = false;
				editorImg15.IsEnabled = false;
			}
        }
		
        /// <summary>
        /// Enforces a chain over the five entries: an entry is enabled only while every entry
        /// before it is non-empty. Emptying an entry clears and disables every entry after it.
        /// </summary>
        protected async void Entry_TextChanged(Object sender, TextChangedEventArgs e)
        {
            // Null and empty text both count as empty here, so a fresh entry with no Text locks
            // the rest of the chain.
            if (!string.IsNullOrEmpty(entry1.Text))
            {
                entry2.IsEnabled = true;
            }
            else
            {
                // Clearing the later texts as well as disabling them stops hidden leftovers from
                // surviving. Without this, refilling entry1 would bring back old values in entry2
                // to entry5.
                entry2.Text = "";
                entry3.Text = "";
                entry4.Text = "";
                entry5.Text = "";                
                entry2.IsEnabled = false;
                entry3.IsEnabled = false;
                entry4.IsEnabled = false;
                entry5.IsEnabled = false;
            }
            // The checks run top to bottom, and each one sees the text cleared by the checks above
            // it. For example, with entries a, b, c filled, clearing entry2 works like this. The
            // entry1 check enables entry2. The entry2 check empties entries 3 to 5. The entry3
            // check then sees empty text and keeps entry4 disabled.
            if (!string.IsNullOrEmpty(entry2.Text))
            {
                entry3.IsEnabled = true;
            }
            else
            {
                entry3.Text = "";
                entry4.Text = "";
                entry5.Text = "";               
                entry3.IsEnabled = false;
                entry4.IsEnabled = false;
                entry5.IsEnabled = false;
            }
            // Filling entry3 only unlocks entry4. entry5 stays disabled until entry4 also has
            // text.
            if (!string.IsNullOrEmpty(entry3.Text))
            {
                entry4.IsEnabled = true;
            }
            else
            {
                entry4.Text = "";
                entry5.Text = "";
                entry4.IsEnabled = false;
                entry5.IsEnabled = false;
            }
            // The last link in the chain: entry5 follows entry4 alone, since the earlier checks
            // have already cleared entry4 if any entry before it was empty.
            if (!string.IsNullOrEmpty(entry4.Text))
            {
                entry5.IsEnabled = true;
            }
            else
            {
                // entry5 has no entry after it, so only its own text is cleared here.
                entry5.Text = "";                
                entry5.IsEnabled = false;
            }
        }
    }
}
