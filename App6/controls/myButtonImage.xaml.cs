/*
 * Content view with a XAML-defined label, icon and frame: the setters change the label text, label
 * color and icon, and the constructor builds the XAML tree, sets a white background and exposes
 * the frame through frmButton_.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media;
using Plugin.Media.Abstractions;


namespace App6.controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class myButtonImage :ContentView
    {
        public String sName;
        public String sEvents;
        public Frame frmButton_;

        public void setText(String sText)
        {
            lbl.Text = sText;
        }

        public String getText()
        {
            return lbl.Text;
        }

        public void setIcon(String sIcon, Color sColor)
        {
            // Drops every "fa fa-" prefix, so "fa fa-home" becomes "home".
            this.icn.FaName = sIcon.Replace("fa fa-" ,"");
            this.icn.TextColor = sColor;
            // An empty name removes the icon from the layout entirely.
            if (sIcon == "")
            {
                this.sl.Children.Remove(this.icn);
            }
        }

        public void setColor(Color sColor)
        {
            lbl.TextColor = sColor;
        }

        public myButtonImage()
        {
            InitializeComponent();
            this.BackgroundColor = Xamarin.Forms.Color.White;
            frmButton_ = frmButton;


            }
        
    }
}
