/*
 * Builds a page at run time from an app description stored in the local SQLite table. setIDHAsync
 * loads the row for the given IDH that has storno = 1, parses its xml column, and turns each child
 * element into a Xamarin.Forms view. Each view is placed on an AbsoluteLayout that the constructor
 * wraps in a ScrollView. The helpers px, boja and tablica turn pixel text, rgb(...) colour text
 * and column lists into bounds, colours and a Grid. Each call clears the layout first, so calling
 * it again replaces the page's content.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using SQLite;
using Xamarin.Forms;
using App6.baza;

namespace App6
{
    public class run : ContentPage
    {
        AbsoluteLayout forma = new AbsoluteLayout();

        public run()
        {
            Content = new ScrollView { Content = forma };
        }

        public async Task setIDHAsync(string IDH)
        {
            var db = new SQLiteConnection(baza.baza._pathToDatabase);
            // Takes the first matching row, with IDH passed as a query parameter; if no row
            // matches, the indexer on the empty list throws ArgumentOutOfRangeException.
            tblAllApps app = db.Query<tblAllApps>("select * from tblAllApps WHERE IDH = ? and storno = 1", IDH)[0];
            db.Close();

            Title = app.Projekt;
            forma.Children.Clear();
            foreach (XElement el in XElement.Parse(app.xml).Elements())
            {
                View v = null;
                switch (el.Name.LocalName)
                {
                    case "background":
                        // A background element colours the whole page and leaves v null, so the
                        // null check below skips it.
                        BackgroundColor = boja(el.Value);
                        break;
                    case "LABEL":
                        v = new Label { Text = (string)el.Element("text"), TextColor = boja((string)el.Element("textcolor")) };
                        break;
                    case "INPUT":
                        v = new Entry
                        {
                            Text = (string)el.Element("text"),
                            TextColor = boja((string)el.Element("textcolor")),
                            BackgroundColor = boja((string)el.Element("backgroundcolor"))
                        };
                        break;
                    case "BUTTON":
                        v = new Button { Text = (string)el.Element("text"), TextColor = boja((string)el.Element("textcolor")) };
                        break;
                    case "IMG":
                        // A missing src becomes an empty string, which decodes to a zero-length
                        // array instead of throwing. The lambda opens a new MemoryStream over the
                        // same bytes each time the image source asks for a stream.
                        byte[] slika = Convert.FromBase64String(((string)el.Element("src") ?? "").Trim());
                        v = new Image { Source = ImageSource.FromStream(() => new MemoryStream(slika)) };
                        break;
                    case "DIV":
                        v = tablica(el);
                        break;
                }
                // Unknown element names fall through the switch with v still null and are skipped,
                // just like background.
                if (v == null)
                {
                    continue;
                }
                v.StyleId = (string)el.Element("name");
                // Bounds are absolute units taken from the element's left, top, width and height
                // children; any missing one counts as 0.
                AbsoluteLayout.SetLayoutBounds(v, new Rectangle(px(el, "left"), px(el, "top"), px(el, "width"), px(el, "height")));
                forma.Children.Add(v);
            }
        }

        /// <summary>
        /// Each column's text is split on ';'. Field 1 becomes a bold header label in row 0, and
        /// field 2 is a percentage used as a star width. For example, 'a;Name;30%' gives a 'Name'
        /// header in a 30* column; field 0 is not read. If there is no columns child, Element
        /// returns null and the foreach throws.
        /// </summary>
        static Grid tablica(XElement el)
        {
            Grid grid = new Grid();
            foreach (XElement stupac in el.Element("columns").Elements("column"))
            {
                string[] d = stupac.Value.Split(';');
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(double.Parse(d[2].TrimEnd('%'), CultureInfo.InvariantCulture), GridUnitType.Star) });
                grid.Children.Add(new Label { Text = d[1], FontAttributes = FontAttributes.Bold }, grid.ColumnDefinitions.Count - 1, 0);
            }
            return grid;
        }

        /// <summary>
        /// '120px' becomes 120 and ' 12.5 px ' becomes 12.5 once 'px' is removed and the text
        /// trimmed; a missing or empty value gives 0. The invariant culture makes '.' the decimal
        /// separator, and non-numeric text throws FormatException.
        /// </summary>
        static double px(XElement el, string ime)
        {
            string s = ((string)el.Element(ime) ?? "").Replace("px", "").Trim();
            return s == "" ? 0 : double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads the text after the first '(' with the trailing ')' removed. For example, 'rgb(255,
        /// 0, 10)' splits into '255', ' 0', ' 10', and int.Parse accepts the spaces, giving
        /// Color.FromRgb(255, 0, 10). Values past the third, such as an rgba alpha, are ignored.
        /// Null, blank or text without '(' gives Color.Default.
        /// </summary>
        static Color boja(string rgb)
        {
            if (string.IsNullOrWhiteSpace(rgb) || !rgb.Contains("("))
            {
                return Color.Default;
            }
            string[] d = rgb.Substring(rgb.IndexOf('(') + 1).TrimEnd(')').Split(',');
            return Color.FromRgb(int.Parse(d[0]), int.Parse(d[1]), int.Parse(d[2]));
        }
    }
}
