/*
 * Button subclass carrying two extra public string fields, sName and sEvents.
 */
using System;
using Xamarin.Forms;

namespace App6.controls
{
    public class myButton : Button
    {
        public String sName;
        public String sEvents;
        public myButton()
        {
        }
    }
}
