/*
 * Static helpers that locate, read and write controls in a form's view tree by StyleId.
 * FindMyView, setTextFromName, getTextFromName, getVarMessage and getVarType walk a Grid's
 * children and recurse into myPanel and myForm children, which the casts require to be Grid types.
 * The getters start from a caller-supplied default and overwrite it on each match, so the last
 * match in traversal order wins. getEditor, getImage and getEntry scan only a StackLayout's direct
 * children and return the last matching control of the requested type, or null.
 */
using App6.controls;
using SQLite;
using Xamarin.Forms;

namespace App6.func
{
    public class get_set_value
    {
        /// <summary>
        /// Depth-first search returning the first view whose StyleId equals sControl, or null.
        /// Containers are searched only when they have a non-null StyleId that does not match, and
        /// a non-null par passed in is returned without searching.
        /// </summary>
        public static View FindMyView(string sControl, Grid form, View par = null)
        {
            foreach (Xamarin.Forms.View child in form.Children)
            {
                // Stops the loop once a nested search has set par, so the first match is kept.
                if (par != null)
                {
                    break;
                }

                // A view with a null StyleId is skipped entirely, including any children it
                // contains.
                if (child.StyleId != null)
                {
                    if (child.StyleId == sControl)
                    {
                        par = child;
                        return par;
                    }
                    else
                    {
                        if (child is App6.controls.myPanel)
                        {
                            par = FindMyView(sControl, (App6.controls.myPanel)child, par);
                        }
                        else if (child is App6.controls.myForm)
                        {
                            par = FindMyView(sControl, (App6.controls.myForm)child, par);
                        }
                    }
                }
            }
            return par;
        }

        /// <summary>
        /// Sets the text of every matching MyEntry, Label, myButton or myButtonImage, or a var_db's
        /// sValue, to s2; matching controls of other types are ignored. myPanel and myForm children
        /// are always searched and never set themselves, whatever their StyleId.
        /// </summary>
        public static void setTextFromName(string s1, string s2, Grid form)
        {

            foreach (Xamarin.Forms.View child in form.Children)
            {

                if (child is App6.controls.myPanel)
                {
                    setTextFromName(s1, s2, (App6.controls.myPanel)child);
                }
                else if (child is App6.controls.myForm)
                {
                    setTextFromName(s1, s2, (App6.controls.myForm)child);
                }
                else if (child.StyleId == s1)
                {

                    if (child is App6.controls.MyEntry)
                    {
                        ((App6.controls.MyEntry)child).Text = s2;
                    }
                    else if (child is Xamarin.Forms.Label)
                    {
                        ((Xamarin.Forms.Label)child).Text = s2;
                    }
                    else if (child is App6.controls.myButton)
                    {
                        ((App6.controls.myButton)child).Text = s2;
                    }
                    else if (child is App6.controls.myButtonImage)
                    {
                        ((App6.controls.myButtonImage)child).setText(s2);
                    }
                    else if (child is App6.controls.var_db)
                    {
                        ((App6.controls.var_db)child).sValue = s2;
                     }

                }
            }

        }


        /// <summary>
        /// Returns the value of the last control whose StyleId is s, or r when none matches or the
        /// matching control's type is not handled; for example r "none" with no match gives "none".
        /// Recursion threads res through, so a match deep in a panel can be overwritten by a later
        /// sibling.
        /// </summary>
        public static string getTextFromName(string s, Grid form, string r)
        {
            string res = r;
            foreach (Xamarin.Forms.View child in form.Children)
            {

                if (child is App6.controls.myPanel)
                {
                    res = getTextFromName(s, (App6.controls.myPanel)child, res);
                }
                else if (child is App6.controls.myForm)
                {
                    res = getTextFromName(s, (App6.controls.myForm)child, res);
                }
                else if (child.StyleId == s)
                {

                    if (child is App6.controls.MyEntry)
                    {
                        res = ((App6.controls.MyEntry)child).Text;
                    }
                    else if (child is App6.controls.myButton)
                    {
                        res = ((App6.controls.myButton)child).Text;
                    }
                    else if (child is App6.controls.myButtonImage)
                    {
                        res = ((App6.controls.myButtonImage)child).getText();
                     }
                    else if (child is Xamarin.Forms.Label)
                    {
                        res = ((Xamarin.Forms.Label)child).Text;
                    }
                    else if (child is App6.controls.var_db)
                    {
                        res = ((App6.controls.var_db)child).sValue;
                    }
                    else if (child is App6.controls.MyPicker)
                    {
                        // Null when the picker has no selection.
                        res = ((App6.controls.MyPicker)child).SelectedItem?.ToString();
                    }

                }
            }
            return res;
        }

        /// <summary>
        /// Same walk as getTextFromName, but only var_db controls supply a value, their message.
        /// </summary>
        public static string getVarMessage(string s, Grid form, string r)
        {
            string res = r;
            foreach (Xamarin.Forms.View child in form.Children)
            {

                if (child is App6.controls.myPanel)
                {
                    res = getVarMessage(s, (App6.controls.myPanel)child, res);
                }
                else if (child is App6.controls.myForm)
                {
                    res = getVarMessage(s, (App6.controls.myForm)child, res);
                }
                else if (child.StyleId == s)
                {
                    if (child is App6.controls.var_db)
                    {
                        res = ((App6.controls.var_db)child).message;
                    }

                }
            }
            return res;
        }

        /// <summary>
        /// Like getVarMessage, returning the matching var_db's sType instead.
        /// </summary>
        public static string getVarType(string s, Grid form, string r)
        {
            string res = r;
            foreach (Xamarin.Forms.View child in form.Children)
            {

                if (child is App6.controls.myPanel)
                {
                    res = getVarType(s, (App6.controls.myPanel)child, res);
                }
                else if (child is App6.controls.myForm)
                {
                    res = getVarType(s, (App6.controls.myForm)child, res);
                }
                else if (child.StyleId == s)
                {
                    if (child is App6.controls.var_db)
                    {
                        res = ((App6.controls.var_db)child).sType;
                    }

                }
            }
            return res;
        }

        /// <summary>
        /// Not recursive: only direct children are checked, and because the loop never breaks the
        /// last match is returned.
        /// </summary>
        public static Editor getEditor(string s, StackLayout form)
        {
            Editor res = null;
            foreach (Xamarin.Forms.View child in form.Children)
            {
                if (child.StyleId == s && child is Editor)
                {
                    res = (Editor)child;
                }
            }
            return res;
        }
        /// <summary>
        /// Any Button child matches, which includes myButton instances.
        /// </summary>
        public static Button getImage(string s, StackLayout form)
        {
            Button res = null;
            foreach (Xamarin.Forms.View child in form.Children)
            {
                if (child.StyleId == s && child is Button)
                {
                    res = (Button)child;
                }
            }
            return res;
        }

        public static Entry getEntry(string s, StackLayout form)
        {
            Entry res = null;
            foreach (Xamarin.Forms.View child in form.Children)
            {
                if (child.StyleId == s && child is Entry)
                {
                    res = (Entry)child;
                }
            }
            return res;
        }

 
    }
}
