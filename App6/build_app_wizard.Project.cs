/*
 * Turns the wizard page's answers into a form description and posts it to a server to create a
 * project. Entry_Completed only warns and moves focus; it never blocks a save. The save methods
 * build an XML-like markup string by concatenation. One builds a CRUD form from up to five field
 * names, with a grid, SQL fragments and a JSON table structure. The others build an image gallery
 * from buttons whose ClassId becomes the image source. Each result goes to AjaxPostProjekt, which
 * stores the server's reply in sBuildProjMsg; callers read it right after the await to show a
 * message and, on "OK", resync apps and open the home page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Plugin.Media.Abstractions;
using Plugin.Media;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static App6.GlobalneVarijable;

namespace App6
{
    public partial class build_app_wizard : Xamarin.Forms.CarouselPage
    {
        /// <summary>
        /// Checks every field name, link and caption entry on the wizard in a fixed order. It warns
        /// and refocuses but does not stop anything. The checks are independent, so one field can
        /// raise up to three alerts. Focus ends on the last control that failed. DisplayAlert is
        /// not awaited, so every failing check fires its alert in one pass.
        /// </summary>
        void Entry_Completed(object sender, EventArgs e)
        {
            // Allows only ASCII letters, digits, spaces and newline characters, so multi-line
            // editor text can pass. Because of the *, an empty string also matches.
            Regex r = new Regex("^[\na-zA-Z0-9 ]*$");
            Regex rURL = new Regex("^[a-zA-Z0-9./: ]*$");
            // Empty or null fields are skipped, so blank slots never raise warnings.
            if (!(string.IsNullOrEmpty(entry1.Text)))
            {
                // Counts characters as given, spaces included; 16 or more triggers the warning.
                if ((entry1.Text.ToString().Length) > 15)
                {
                    DisplayAlert("Warning", "Field cannot be larger than 15 characters!", "Ok");
                    entry1.Focus();
                }
                // Any character outside the r set, such as '-', '_' or an accented letter, fails
                // here.
                if (!r.IsMatch(entry1.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entry1.Focus();
                }
                // int.TryParse accepts digit-only text within int range, with surrounding spaces
                // allowed. So "12345" or "12 " raises this warning, while "a1" does not.
                if (int.TryParse(entry1.Text, out _))
                {
                    DisplayAlert("Warning", "Field cannot be only numbers!", "Ok");
                    entry1.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entry2.Text)))
            {
                if ((entry2.Text.ToString().Length) > 15)
                {
                    DisplayAlert("Warning", "Field cannot be larger than 15 characters!", "Ok");
                    entry2.Focus();
                }
                if (!r.IsMatch(entry2.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entry2.Focus();
                }
                if (int.TryParse(entry2.Text, out _))
                {
                    DisplayAlert("Warning", "Field cannot be only numbers!", "Ok");
                    entry2.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entry3.Text)))
            {
                if ((entry3.Text.ToString().Length) > 15)
                {
                    DisplayAlert("Warning", "Field cannot be larger than 15 characters!", "Ok");
                    entry3.Focus();
                }
                if (!r.IsMatch(entry3.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entry3.Focus();
                }
                if (int.TryParse(entry3.Text, out _))
                {
                    DisplayAlert("Warning", "Field cannot be only numbers!", "Ok");
                    entry3.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entry4.Text)))
            {
                if ((entry4.Text.ToString().Length) > 15)
                {
                    DisplayAlert("Warning", "Field cannot be larger than 15 characters!", "Ok");
                    entry4.Focus();
                }
                if (!r.IsMatch(entry4.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entry4.Focus();
                }
                if (int.TryParse(entry4.Text, out _))
                {
                    DisplayAlert("Warning", "Field cannot be only numbers!", "Ok");
                    entry4.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entry5.Text)))
            {
                if ((entry5.Text.ToString().Length) > 15)
                {
                    DisplayAlert("Warning", "Field cannot be larger than 15 characters!", "Ok");
                    entry5.Focus();
                }
                if (!r.IsMatch(entry5.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entry5.Focus();
                }
                if (int.TryParse(entry5.Text, out _))
                {
                    DisplayAlert("Warning", "Field cannot be only numbers!", "Ok");
                    entry5.Focus();
                }
            }

            // Link entries get only the character check, with no length or all-digits rule.
            if (!(string.IsNullOrEmpty(entryLink1.Text)))
            {
                if (!rURL.IsMatch(entryLink1.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink1.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink2.Text)))
            {
                if (!rURL.IsMatch(entryLink2.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink2.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink3.Text)))
            {
                if (!rURL.IsMatch(entryLink3.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink3.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink4.Text)))
            {
                if (!rURL.IsMatch(entryLink4.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink4.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink5.Text)))
            {
                if (!rURL.IsMatch(entryLink5.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink5.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink6.Text)))
            {
                if (!rURL.IsMatch(entryLink6.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink6.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink7.Text)))
            {
                if (!rURL.IsMatch(entryLink7.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink7.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink8.Text)))
            {
                if (!rURL.IsMatch(entryLink8.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink8.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink9.Text)))
            {
                if (!rURL.IsMatch(entryLink9.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink9.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(entryLink10.Text)))
            {
                if (!rURL.IsMatch(entryLink10.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    entryLink10.Focus();
                }
            }
            // Caption editors use the same letters, digits, spaces and newlines rule as field
            // names, but have no length limit.
            if (!(string.IsNullOrEmpty(editorImg1.Text)))
            {
                if (!r.IsMatch(editorImg1.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg1.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg2.Text)))
            {
                if (!r.IsMatch(editorImg2.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg2.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg3.Text)))
            {
                if (!r.IsMatch(editorImg3.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg3.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg4.Text)))
            {
                if (!r.IsMatch(editorImg4.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg4.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg5.Text)))
            {
                if (!r.IsMatch(editorImg5.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg5.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg6.Text)))
            {
                if (!r.IsMatch(editorImg6.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg6.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg7.Text)))
            {
                if (!r.IsMatch(editorImg7.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg7.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg8.Text)))
            {
                if (!r.IsMatch(editorImg8.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg8.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg9.Text)))
            {
                if (!r.IsMatch(editorImg9.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg9.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg10.Text)))
            {
                if (!r.IsMatch(editorImg10.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg10.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg11.Text)))
            {
                if (!r.IsMatch(editorImg11.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg11.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg12.Text)))
            {
                if (!r.IsMatch(editorImg12.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg12.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg13.Text)))
            {
                if (!r.IsMatch(editorImg13.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg13.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg14.Text)))
            {
                if (!r.IsMatch(editorImg14.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg14.Focus();
                }
            }
            if (!(string.IsNullOrEmpty(editorImg15.Text)))
            {
                if (!r.IsMatch(editorImg15.Text))
                {
                    DisplayAlert("Warning", "Only letters and numbers can be in the field name!", "Ok");
                    editorImg15.Focus();
                }
            }
        }

        /// <summary>
        /// Turns the credential boxes on or off to match the checkbox. AjaxPostProjekt sends
        /// credentials only while the box is checked.
        /// </summary>
        void OnCheckedChangedHaveAccount(object sender, CheckedChangedEventArgs e)
        {
            if (cbHaveAccount.IsChecked == true)
            {
                tbUsername.IsEnabled = true;
                tbPassword.IsEnabled = true;
            }
            else
            {
                // Clearing before disabling means that re-checking the box starts with empty
                // credentials rather than earlier input.
                tbUsername.Text = "";
                tbPassword.Text = "";
                tbUsername.IsEnabled = false;
                tbPassword.IsEnabled = false;
            }
        }
        /// <summary>
        /// Scans only the direct children of form for a control whose StyleId equals s, and reads
        /// its Text only if it is an Entry. If several children match, the last one wins. If none
        /// match, the default r comes back. A matching Entry with no text returns null rather than
        /// r, which is why callers test for both "" and null.
        /// </summary>
        public static string getTextFromNameStack(string s, StackLayout form, string r)
        {
            string c_r = r;
            foreach (var item in form.Children)
            {
                if (item.StyleId == s)
                {
                    if (item is Entry)
                    {
                        c_r = ((Entry)(item)).Text;
                    }
                }
            }
            // Returns either r or the matched Entry's Text, which may be null.
            return c_r;
        }
        /// <summary>
        /// Builds a create/read/update/delete form from the field names in entry1 to entry5 and
        /// posts it. swizard_tip picks the layout. With "tablica_unos" the grid sits on top and the
        /// inputs below it; with "unos_tablica" the inputs come first and the grid below. Any other
        /// value leaves heightTop at 0. If no field name is filled in, the method returns without
        /// posting or warning.
        /// </summary>
        async Task funcSpremiWizardProjektAsync(string swizard_tip, string sNazivApp_)
        {
            int total_entry = 0;
            // Counts filled entries only. This count later drives the row loop and the grid column
            // width.
            for (int i = 1; i <= 5; i++)
            {
                // Both checks are needed because getTextFromNameStack returns null for an Entry
                // with no text, and "" only when no control matched.
                if ((getTextFromNameStack("entry" + i.ToString(), StackGlavni, "") != "") && (getTextFromNameStack("entry" + i.ToString(), StackGlavni, "") != null))
                {
                    total_entry++;
                }
            }
            // With zero fields no form can be built, so nothing is sent.
            if (total_entry != 0)
            {
                int heightTop = 0, heightComponent = 0, lt = 30;
                // sxml gathers the visible controls in order. The grid DIV, the list items, the
                // load event and the variable items are appended only at the end.
                string sxml = "<form>";
                sxml += "<background>rgb(255, 255, 255)</background>";
                string s_label = "";
                string s_component = "";
                string sColumns = "";
                string sDiv = "";
                string sListInfo = "";
                string sVariablesInfo = "";

                string sDBStructure = "";
                string sDBQuery = "";
                string sH_Insert = "";
                string sH_InsertParameter = "";
                string sH_Update = "";
                string sH_UpdateParameter = "";
                string sH_Delete = "";
                string sH_Select = "";
                string sH_Search = "";
                string sH_Grid_Changed = "";
                string sH_Button_Insert = "";
                string sH_Button_Update = "";
                string sH_Search_Condition = "";
                // 100 / total_entry is integer division before the cast, so widths are whole
                // percents. For 3 fields: 100/3 = 33, which gives "33%" per column; for 1 field it
                // gives "100%".
                decimal dgrid = Math.Round((decimal)(100 / total_entry), 2);

                // The JSON table structure starts with one table, tbl1. Each field object is
                // appended in the loop, and the brackets are closed after it.
                sDBStructure = "{\"dbName\":\"_db_ds_xxxx\",\"dbType\":\"Server\",\"tables\":{\"tbl1\": [";
                sH_Insert = "INSERT INTO tbl1(";
                sH_Update = "UPDATE tbl1 SET ";
                // Delete and update target the row whose identity equals the iID variable.
                // Selecting a grid row fills iID.
                sH_Delete = "DELETE FROM tbl1 WHERE !identity = @iID.value";
                // The grid's row-select event starts by copying the row identity into iID. The
                // loop then adds one "~"-separated action per field that copies that column into
                // the matching input.
                sH_Grid_Changed = " ON SELECT ROW|GET SELECTED GRID VALUE|iID|+|TABLE1||!identity|";
                // Sets the starting y-offset for the input rows. Each row adds 30 before it is
                // placed, so the first row lands at 350 for "tablica_unos" or 40 for
                // "unos_tablica".
                if (swizard_tip == "tablica_unos")
                {
                    heightTop = 320;
                }
                else if (swizard_tip == "unos_tablica")
                {
                    heightTop = 10;
                }
                // Title label showing the app name at the top-left. {0} is the name and {1} the
                // left offset lt.
                const string sLabel_Tjelo = "<LABEL>" +
                                            "<name>lblNameApp</name>" +
                                            "<text>{0}</text>" + //sNazivApp_ 
                                            "<left>{1}px</left>" +//lt
                                            "<top>10px</top>" +
                                            "<textcolor>rgb(23, 63, 168)</textcolor>" +
                                            "<width>200px</width>" +
                                            "<height>25px</height>" +
                                            "<event> undefined</event>" +
                                            "<zIndex> </zIndex>" +
                                            "</LABEL>";
                // With lt = 30 the title sits at left 30px, top 10px.
                s_label = string.Format(sLabel_Tjelo, sNazivApp_, lt);
                sxml += s_label;
                // One label plus one text input per field, sharing a row. {0} is the control-name
                // suffix and {1} the label text. {2} is the row top, {3} the label left and {4}
                // the input left, which is 90px right of the label at 120px.
                const string sInput_Tjelo = "<LABEL>" +
                                            "<name>lbl{0}</name>" +
                                            "<text>{1}</text>" +
                                            "<left>{3}px</left>" +
                                            "<top>{2}px</top>" +
                                            "<textcolor>rgb(129, 129, 129)</textcolor>" +
                                            "<width>70px</width>" +
                                            "<height>25px</height>" +
                                            "<event> undefined</event>" +
                                            "<zIndex> </zIndex>" +
                                            "</LABEL>" +
                               "<INPUT>" +
                               "<name>input{0}</name>" +
                               "<type>text</type>" +
                               "<left>{4}px</left>" +
                               "<top>{2}px</top>" +
                               "<textcolor>rgb(129, 129, 129)</textcolor>" +
                               "<backgroundcolor>rgb(255, 255, 255)</backgroundcolor>" +
                               "<width>120px</width>" +
                               "<height>25px</height>" +
                               "<event> undefined</event>" +
                               "<zIndex> </zIndex>" +
                               "</INPUT>";
                string sRowName = "";
                // Walks indices 1 through total_entry and reads entryN by index. An entry with
                // empty text at an index is skipped inside the loop.
                for (int i = 1; i < total_entry + 1; i++)
                {
                    sRowName = "";
                    if (getTextFromNameStack("entry" + i.ToString(), StackGlavni, "") != "")
                    {
                        // Spaces become underscores so the name works as a control suffix, column
                        // name and SQL identifier. "first name" becomes "first_name", which makes
                        // the input "inputfirst_name".
                        sRowName = getTextFromNameStack("entry" + i.ToString(), StackGlavni, "").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_").Replace(" ", "_");

                        // Advancing before formatting makes each row 30px below the previous one.
                        // After the loop heightTop holds the last row's top.
                        heightTop += 30;
                        //--format za inpute i labele
                        s_component = string.Format(sInput_Tjelo, sRowName, sRowName, heightTop, lt, (lt + 90));
                        // A grid column entry has the form "name;header;width%", e.g.
                        // "<column>age;age;33%</column>".
                        sxml += s_component;

                        //--format za columne
                        sColumns = sColumns + "<column>" + sRowName + ";" + sRowName + ";" + dgrid.ToString() + "%</column>";

                        //db structure
                        if (i > 1)
                        {
                            // Separators are added before every item except index 1. This keeps
                            // the JSON array, the column list and the parameter lists free of
                            // leading commas.
                            sDBStructure += ",";
                            sH_Insert += ",";
                            sH_InsertParameter += ",";
                            sH_UpdateParameter += ",";
                        }
                        // Every field is stored as a Text column of size 100.
                        sDBStructure += "{\"field\": \"" + sRowName + "\", \"Type\": \"Text\", \"Size\": \"100\" }";
                        sH_Insert += sRowName;
                        // Values are referenced as '@inputX.value' placeholders tied to each input
                        // control; the quotes make them string literals in the SQL.
                        sH_InsertParameter += "'@input" + sRowName + ".value'";
                        // For fields a and b this builds "a = '@inputa.value',b =
                        // '@inputb.value'".
                        sH_UpdateParameter += sRowName + " = '@input" + sRowName + ".value'";
                        // Selecting a grid row copies column X into inputX.
                        sH_Grid_Changed += "~|ON SELECT ROW|GET SELECTED GRID VALUE|input" + sRowName + "|+|TABLE1||" + sRowName + "|";
                        // After Insert or Update, each input is reset to the text "value...". That
                        // text follows the database and grid actions in the same event chain.
                        sH_Button_Insert += "~|ON CLICK|SET TEXT|input" + sRowName + "|+|value...|||";
                        sH_Button_Update += "~|ON CLICK|SET TEXT|input" + sRowName + "|+|value...|||";
                        // The first field opens the double parenthesis and later fields are OR-ed
                        // on. For a and b this gives "((a LIKE '%@inputSearch.value%')OR (b LIKE
                        // '%@inputSearch.value%')" before the closing ")".
                        if (sH_Search_Condition == "")
                        {
                            sH_Search_Condition = "((" + sRowName + " LIKE '%@inputSearch.value%')";
                        }
                        else
                        {
                            sH_Search_Condition = sH_Search_Condition + "OR (" + sRowName + " LIKE '%@inputSearch.value%')";
                        }
                    }
                }
                // Closes the outer parenthesis opened by the first condition.
                sH_Search_Condition += ")";
                sH_Search = "SELECT * FROM tbl1 WHERE " + sH_Search_Condition;

                // Closes the tbl1 array, the tables object and the root object.
                sDBStructure = sDBStructure + "]}}";
                // For a and b this gives "INSERT INTO tbl1(a,b) VALUES
                // ('@inputa.value','@inputb.value')".
                sH_Insert = sH_Insert + ") " + "VALUES (" + sH_InsertParameter + ")";
                sH_Update = sH_Update + sH_UpdateParameter + " WHERE !identity = @iID.value";
                // All four statements go into one string, with sections separated by "||" and a
                // label plus "|" ahead of each. The buttons appended next sit in one row 30px
                // below the last field. Their events chain "ON CLICK" actions with "~". Delete
                // first asks the varDelete question, runs dbConDELETE only under [varDelete=TRUE],
                // then reloads the grid.
                sDBQuery = "INSERT|" + sH_Insert + "||UPDATE|" + sH_Update + "||DELETE|" + sH_Delete + "||SEARCH|" + sH_Search;
                //INSERT
                sxml += "<BUTTON>" +
                                     "<name>btnInsert</name>" +
                                     "<text>Insert</text>" +
                                     "<left>2px</left>" +
                                     "<icon> </icon>" +
                                     "<top>" + (heightTop + 30).ToString() + "px</top>" +
                                     "<textcolor>rgb(129, 129, 129)</textcolor>" +
                                     "<width>76px</width>" +
                                     "<height>25px</height>" +
                                     "<event> " + "ON CLICK|INSERT INTO DB||+|dbConINSERT|||" + "~" + "|ON CLICK|LOAD GRID FROM BD|TABLE1|+|dbConSELECT|||" + sH_Button_Insert + "</event>" +
                                     "<zIndex> </zIndex>" +
                                     "</BUTTON>";
                //UPDATE
                sxml += "<BUTTON>" +
                                     "<name>btnUpdate</name>" +
                                     "<text>Update</text>" +
                                     "<left>92px</left>" +
                                     "<icon></icon>" +
                                     "<top>" + (heightTop + 30).ToString() + "px</top>" +
                                     "<textcolor>rgb(129, 129, 129)</textcolor>" +
                                     "<width>76px</width>" +
                                     "<height>25px</height>" +
                                     "<event> " + "ON CLICK|INSERT INTO DB||+|dbConUPDATE|||" + "~" + "|ON CLICK|LOAD GRID FROM BD|TABLE1|+|dbConSELECT|||" + sH_Button_Update + "</event>" +
                                     "<zIndex> </zIndex>" +
                                     "</BUTTON>";
                //DELETE
                sxml += "<BUTTON>" +
                                     "<name>btnDelete</name>" +
                                     "<text>Delete</text>" +
                                     "<left>182px</left>" +
                                     "<icon></icon>" +
                                     "<top>" + (heightTop + 30).ToString() + "px</top>" +
                                     "<textcolor>rgb(129, 129, 129)</textcolor>" +
                                     "<width>76px</width>" +
                                     "<height>25px</height>" +
                                     "<event> " + "[]ON CLICK|QUESTION|varDelete|+||||" + "~" + "|[varDelete=TRUE]ON CLICK|INSERT INTO DB||+|dbConDELETE|||" + "~" + "|[]ON CLICK|LOAD GRID FROM BD|TABLE1|+|dbConSELECT|||" + "</event>" +
                                     "<zIndex> </zIndex>" +
                                     "</BUTTON>";
                // s_tablica_unos is the grid's top. The search input and button sit 40px above it.
                int s_tablica_unos = 0;
                if (swizard_tip == "tablica_unos")
                {
                    // For "tablica_unos" the grid starts at 80, so search is at 40 and the
                    // 250px-high grid ends at 330, just above the first input row.
                    s_tablica_unos = 80;
                }
                else if (swizard_tip == "unos_tablica")
                {
                    // Below the buttons: with two fields, heightTop is 10 + 60 = 70 and the
                    // buttons sit at 100. The grid then starts at 200 and search at 160.
                    heightTop = heightTop + 130;
                    s_tablica_unos = heightTop;
                }
                //-- SEARCH------------------------------------------------------------------------- 
                sxml += "<INPUT>" +
                                            "<name>inputSearch</name>" +
                                            "<text></text>" +
                                            "<type>text</type>" +
                                            "<left>10px</left>" +
                                            "<top>" + (s_tablica_unos - 40).ToString() + "px</top>" +
                                            "<textcolor>rgb(129, 129, 129)</textcolor>" +
                                            "<backgroundcolor>rgb(255, 255, 255)</backgroundcolor>" +
                                            "<width>120px</width>" +
                                            "<height>25px</height>" +
                                            "<event> undefined</event>" +
                                            "<zIndex> </zIndex>" +
                                            "</INPUT>";
                //button
                sxml += "<BUTTON>" +
                                     "<name>btnSearch</name>" +
                                     "<text>search</text>" +
                                     "<left>140px</left>" +
                                     "<icon></icon>" +
                                     "<top>" + (s_tablica_unos - 40).ToString() + "px</top>" +
                                     "<textcolor>rgb(129, 129, 129)</textcolor>" +
                                     "<width>80px</width>" +
                                     "<height>25px</height>" +
                                     "<event> " + "[]ON CLICK|LOAD GRID FROM BD|TABLE1|+|dbSearch|||" + "</event>" +
                                     "<zIndex> </zIndex>" +
                                     "</BUTTON>";
                // Grid block. {0} holds the column list, {1} the row-select event chain and {2}
                // the top offset.
                const string sDiv_Tjelo = "<DIV>" +
                "<name>TABLE1</name>" +
                "<tip>grid</tip>" +
                "<textcolor></textcolor>" + //za th
                "<columns>" +
                "{0}" + //sColumns
                "</columns>" +
                "<left>2px</left>" +
                "<top>{2}px</top>" +
                "<backgroundcolor></backgroundcolor>" + //za td
                "<width>255px</width>" +
                "<height>250px</height>" +
                "<zIndex> </zIndex>" +
                "<event> {1}</event>" +
                "</DIV>";
                // Argument order follows the placeholders, not their position in the template: {1}
                // is the event and {2} the top.
                sDiv = string.Format(sDiv_Tjelo, sColumns, sH_Grid_Changed, s_tablica_unos);
                if (swizard_tip == "unos_tablica")
                {
                    // Skips past the 250px grid so the variable items come after it. Each
                    // "(heightTop += n)" below advances the running offset where it is evaluated,
                    // left to right. Items without it share that row at left 200px. Continuing the
                    // two-field example: iID lands at 480, INSERT/UPDATE at 520, SELECT/DELETE at
                    // 560 and varDelete/dbSearch at 600.
                    heightTop = heightTop + 200;
                }
                //int
                sVariablesInfo += "<I>" +
                "<name>iID</name>" +
                "<Type>int</Type>" +
                "<Value></Value>" +
                "<left>10px</left>" +
                "<top>" + (heightTop += 80).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>";
                //db
                sListInfo += "<I>" +
                "<name>dbConINSERT</name>" +
                "<Type>db</Type>" +
                "<Value>INSERT</Value>" +
                "<Query>" + sH_Insert + "</Query>" +
                "<left>10px</left>" +
                "<top>" + (heightTop += 40).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>" +

                "<I>" +
                "<name>dbConUPDATE</name>" +
                "<Type>db</Type>" +
                "<Value>UPDATE</Value>" +
                "<Query>" + sH_Update + "</Query>" + //!identity = @iID.value
                "<left>200px</left>" +
                "<top>" + (heightTop).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>" +

                "<I>" +
                "<name>dbConSELECT</name>" +
                "<Type>db</Type>" +
                "<Value>tbl1</Value>" +
                "<Query></Query>" +
                "<left>10px</left>" +
                "<top>" + (heightTop += 40).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>" +

                "<I>" +
                "<name>dbConDELETE</name>" +
                "<Type>db</Type>" +
                "<Value>DELETE</Value>" +
                 "<Query>" + sH_Delete + "</Query>" +  //!identity = @iID.value
                "<left>200px</left>" +
                "<top>" + (heightTop).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>" +

                "<I>" +
                "<name>varDelete</name>" +
                "<Type>boolean-message</Type>" +
                "<Value></Value>" +
                "<message>Do you want to delete this row?</message>" +
                "<left>10px</left>" +
                "<top>" + (heightTop += 40).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>" +

                "<I>" +
                "<name>dbSearch</name>" +
                "<Type>db</Type>" +
                "<Value>SEARCH</Value>" +
                "<Query>" + sH_Search + "</Query>" +
                "<left>200px</left>" +
                "<top>" + (heightTop).ToString() + "px</top>" +
                "<zIndex> </zIndex>" +
                "</I>";

                //ON LOAD
                string sOnLoad = "<event>ON LOAD|LOAD GRID FROM BD|TABLE1|+|dbConSELECT|undefined||</event>";
                // Order in the final markup: visible controls, then grid, database items, load
                // event, variables and closing tag. The load event fills the grid from dbConSELECT
                // when the form opens.
                sxml = sxml + sDiv + sListInfo + sOnLoad + sVariablesInfo + "</form>";
                if (sxml != "")
                {
                    // AjaxPostProjekt leaves its result in the shared sBuildProjMsg, so that value
                    // must be read right after this await.
                    await AjaxPostProjekt(sNazivApp_, sxml, sDBQuery, sDBStructure);
                    // The server answers "user-" for an unknown username, "pass-" for a wrong
                    // password and "OK" on success. Any other reply, including the "" set after a
                    // request error, shows nothing.
                    if (sBuildProjMsg == "user-")
                    {
                        DisplayAlert("Warning", "Username does not exists!", "Ok");
                    }
                    else if (sBuildProjMsg == "pass-")
                    {
                        DisplayAlert("Warning", "Password is incorrect!", "Ok");
                    }
                    else if (sBuildProjMsg == "OK")
                    {
                        // The alert is not awaited, so syncing and navigation start while it is
                        // still on screen.
                        DisplayAlert("Message", "Project successfully created!", "Ok");
                        // Resyncs the app list before pushing the home page, so the new project
                        // can appear there.
                        sinc sinc_ = new sinc();
                        await sinc_.sincAllAppsAsync("");
                        home myapp = new home();
                        await Navigation.PushAsync(myapp);
                    }
                }
            }
        }
        async Task funcSpremiWizardProjektAsyncImg(string swizard_tip, string sNazivApp_)
        {
            // Builds a one-image form from sImgBase64 with the first caption editor's text below
            // it, then publishes it.
            string sxml = "<form>";
            sxml += "<background>rgb(255, 255, 255)</background>";
            sxml += "<event>-</event>";
            sxml += "<IMG>" +
                    "<name>img1</name>" +
                    "<src>";
            // The image data goes straight into the src element, unescaped.
            sxml += sImgBase64;
            sxml += "</src>" +
                    "<fit>natural</fit>" +
                    "<left>10px</left>" +
                    "<top>10px</top>" +
                    "<width>240px</width>" +
                    "<height>300px</height>" +
                    "<event> undefined</event>" +
                    "<zIndex> 101</zIndex>" +
                    "</IMG>";
            // The caption sits at 320px, 10px below the 300px-high image that starts at 10px.
            sxml += "<LABEL>" +
                    "<name>LABEL1</name>" +
                    "<text>" + editorImg1.Text + "</text>" +
                    "<left>10px</left>" +
                    "<top>320px</top>" +
                    "<textcolor>rgb(129, 129, 129)</textcolor>" +
                    "<width>240px</width>" +
                    "<height>75px</height>" +
                    "<event> undefined</event>" +
                    "<zIndex> 102</zIndex>" +
                    "</LABEL>";
            sxml += "</form>";
            // No database query or structure goes with image forms.
            await funcObjaviProjektAsync(sNazivApp_, sxml);
        }
        /// <summary>
        /// Posts finished markup with empty database fields, then handles the reply the same way as
        /// the CRUD save: warnings for "user-" and "pass-", and on "OK" a resync and the home page.
        /// </summary>
        async Task funcObjaviProjektAsync(string sNazivApp_, string sxml)
        {
            if (sxml != "")
            {
                await AjaxPostProjekt(sNazivApp_, sxml, "", "");
                if (sBuildProjMsg == "user-")
                {
                    DisplayAlert("Warning", "Username does not exists!", "Ok");
                }
                else if (sBuildProjMsg == "pass-")
                {
                    DisplayAlert("Warning", "Password is incorrect!", "Ok");
                }
                else if (sBuildProjMsg == "OK")
                {
                    DisplayAlert("Message", "Project successfully created!", "Ok");
                    sinc sinc_ = new sinc();
                    await sinc_.sincAllAppsAsync("");
                    home myapp = new home();
                    await Navigation.PushAsync(myapp);
                }
            }
        }
        async Task funcSpremiWizardProjektAsyncImg2(string swizard_tip, string sNazivApp_)
        {
            // Six image slots with links, so the gallery is laid out vertically and each image
            // opens its link.
            await funcSpremiWizardProjektAsyncSlike(sNazivApp_, new[] { btnImg1, btnImg2, btnImg3, btnImg4, btnImg5, btnImg6 },
                new[] { editorImg1, editorImg2, editorImg3, editorImg4, editorImg5, editorImg6 },
                new[] { entryLink1, entryLink2, entryLink3, entryLink4, entryLink5, entryLink6 });
        }
        async Task funcSpremiWizardProjektAsyncImg3(string swizard_tip, string sNazivApp_)
        {
            // Fifteen image slots with no links. Passing null lays the images out in a horizontal
            // row, each with no click action.
            await funcSpremiWizardProjektAsyncSlike(sNazivApp_, new[] { btnImg1, btnImg2, btnImg3, btnImg4, btnImg5, btnImg6, btnImg7, btnImg8, btnImg9, btnImg10, btnImg11, btnImg12, btnImg13, btnImg14, btnImg15 },
                new[] { editorImg1, editorImg2, editorImg3, editorImg4, editorImg5, editorImg6, editorImg7, editorImg8, editorImg9, editorImg10, editorImg11, editorImg12, editorImg13, editorImg14, editorImg15 },
                null);
        }
        /// <summary>
        /// Builds a gallery form from parallel arrays in which slot i pairs btnImg[i], editorImg[i]
        /// and, if given, entryLink[i]. entryLink must be null or at least as long as btnImg. The
        /// image source is read from each button's ClassId.
        /// </summary>
        async Task funcSpremiWizardProjektAsyncSlike(string sNazivApp_, Button[] btnImg, Editor[] editorImg, Entry[] entryLink)
        {
            int left = 10;
            int top = 10;
            string sxml = "<form>";
            sxml += "<background>rgb(255, 255, 255)</background>";
            sxml += "<event>-</event>";
            // Skipped slots do not advance left or top, so the placed images stay packed without
            // gaps.
            for (int i = 0; i < btnImg.Length; i++)
            {
                // An empty ClassId means the slot has no image, so its caption and link are left
                // out too.
                if (string.IsNullOrEmpty(btnImg[i].ClassId))
                {
                    continue;
                }
                // Names and z-order follow the slot index, not the placed count. If slot 2 is
                // empty, the names go img1, img3. Images get odd z-indexes (101 + 2i) and captions
                // the next even one, e.g. 105 and 106 for i = 2.
                sxml += "<IMG>" +
                        "<name>img" + (i + 1) + "</name>" +
                        "<src>" + btnImg[i].ClassId + "</src>" +
                        "<fit>natural</fit>" +
                        "<left>" + left + "px</left>" +
                        "<top>" + top + "px</top>" +
                        "<width>240px</width>" +
                        "<height>300px</height>" +
                        "<event>" + (entryLink != null ? " ON CLICK|OPEN LINK||+|" + entryLink[i].Text + "|||" : " undefined") + "</event>" +
                        "<zIndex> " + (101 + 2 * i) + "</zIndex>" +
                        "</IMG>";
                // Caption sits 310px below its image's top, just under the 300px-high image.
                sxml += "<LABEL>" +
                        "<name>LABEL" + (i + 1) + "</name>" +
                        "<text>" + editorImg[i].Text + "</text>" +
                        "<left>" + left + "px</left>" +
                        "<top>" + (top + 310) + "px</top>" +
                        "<textcolor>rgb(129, 129, 129)</textcolor>" +
                        "<width>240px</width>" +
                        "<height>75px</height>" +
                        "<event> undefined</event>" +
                        "<zIndex> " + (102 + 2 * i) + "</zIndex>" +
                        "</LABEL>";
                // Linked galleries stack vertically, 400px apart, which leaves room for image plus
                // caption. Unlinked ones run sideways, 260px apart, which is the 240px width plus
                // a 20px gap.
                if (entryLink != null)
                {
                    top += 400;
                }
                else
                {
                    left += 260;
                }
            }
            // If every slot is empty, a form with only background and event is still published.
            sxml += "</form>";
            await funcObjaviProjektAsync(sNazivApp_, sxml);
        }
        /// <summary>
        /// Sends the project as a URL-encoded form POST to the "/wizard" endpoint under the
        /// func._const.link_prefix base address. The response body is stored in sBuildProjMsg
        /// whatever the HTTP status.
        /// </summary>
        async Task AjaxPostProjekt(string sNaziv, string sXml, string sDBQuery, string sDBStructure)
        {
            // The icon is the file at sImgPath, read in full and Base64-encoded. If sImgPath is
            // "", the icon is sent empty.
            var polja = new Dictionary<string, string>
            {
                { "name", sNaziv },
                { "description", tbDescription.Text ?? "" },
                { "icon", sImgPath != "" ? Convert.ToBase64String(File.ReadAllBytes(sImgPath)) : "" },
                { "xml", sXml },
                { "dbQuery", sDBQuery },
                { "dbStructure", sDBStructure }
            };
            // Credentials go only while the account box is checked; otherwise the server gets no
            // username or password fields.
            if (cbHaveAccount.IsChecked)
            {
                polja.Add("username", tbUsername.Text ?? "");
                polja.Add("password", tbPassword.Text ?? "");
            }
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Only the endpoint path is fixed here; the base address comes from
                    // func._const.link_prefix.
                    HttpResponseMessage response = await client.PostAsync(func._const.link_prefix + "/wizard", new FormUrlEncodedContent(polja));
                    // Reading the body as a string is what lets callers compare it with "OK",
                    // "user-" and "pass-".
                    sBuildProjMsg = await response.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException ex)
                {
                    // Resetting to "" makes callers skip all their result branches after a failed
                    // request; the error text is shown here instead.
                    sBuildProjMsg = "";
                    await DisplayAlert("Warning", ex.Message, "Ok");
                }
            }
        }
    }
}
