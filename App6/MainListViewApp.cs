/*
 * Loads rows of the SQLite table tblAllApps into an observable list of Monkey items for display,
 * decoding each row's base64 icon into an image and picking a colour from its shortcut field.
 * ShoworHiddenProducts keeps at most one item expanded by remembering the last item passed in, in
 * _oldProduct. UpDateProducts removes and reinserts a changed item so the collection raises change
 * events, since Monkey raises none itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Xamarin.Forms;

namespace App6
{
    public class MainListViewApp 
    {
        /// <summary>
        /// Last item passed to ShoworHiddenProducts; null until its first call.
        /// </summary>
        Monkey _oldProduct;

        public  IList<Monkey> Monkeys { get; private set; }



      
    
        public MainListViewApp()
        {
            // ObservableCollection lets bound views see every Clear, Add, Remove and Insert.
            Monkeys = new System.Collections.ObjectModel.ObservableCollection<Monkey>();

            
            
            // An empty filter adds no Projekt condition, so every matching row loads.
            this.LoadData("");
        }

        public void  LoadData(String sFilter) {
            // Clearing first makes each call replace the list rather than append to it.
            this.Monkeys.Clear();

            var db = new SQLite.SQLiteConnection(baza.baza._pathToDatabase, true);
            var cmd = new SQLite.SQLiteCommand(db);
            string dodp = "";

            // The filter is bound to the single ? placeholder with wildcards, so "ab" matches any
            // Projekt containing "ab"; no value is bound when there is no placeholder.
            if (sFilter != "") { dodp = " and Projekt like ?"; cmd.Bind("%" + sFilter + "%"); }

            // Newest rows come first, by descending ID.
            cmd.CommandText = "select * from tblAllApps WHERE i_private = '0' and version <> '0' and storno = 1 "+ dodp + " ORDER BY ID DESC";
            var r = cmd.ExecuteQuery<App6.baza.tblAllApps>();

            db.Close();

            for (int i = 0; i < r.Count; i++) {
                baza.tblAllApps row = r[i];

                // An empty icon is replaced by the default so FromBase64String has data to decode.
                if (row.Icon == "") { row.Icon = func._const.default_icon; }

                // The lambda opens a new MemoryStream over these bytes on each read of the image
                // source.
                byte[] Base64Stream = Convert.FromBase64String(row.Icon);
                Color curentColor;

                // A shortcut of "0" gives silver; any other value gives green.
                if (row.shortcut == "0") { curentColor = Color.Silver; }
                else {curentColor = Color.Green;}

                Monkeys.Add(new Monkey
                {
                    Name = row.Projekt.ToString(),
                    Location = row.description.ToString(),
                    version = "version: 1." + row.version.ToString(),
                    IDH = row.IDH.ToString(),
                    ImageUrl =


                  ImageSource.FromStream(() => new MemoryStream(Base64Stream)),
                    IsVisible = false,
                    detailImage =  "dolje.png",
                    shortColor = curentColor

                });

            }

        }

      public  void ShoworHiddenProducts(Monkey product)
        {
           
            // Passing the same item again toggles it open or closed.
            if (_oldProduct == product)
            {
                product.IsVisible = !product.IsVisible;

                if (product.IsVisible)
                {
                    product.detailImage = "gore.png";
                }
                else
                {
                    product.detailImage = "dolje.png";
                }

                this.UpDateProducts(product);

            }
            else
            {
                // A different item: the previous one is collapsed and refreshed first.
                if (_oldProduct != null)
                {
                    _oldProduct.IsVisible = false;
                    if (_oldProduct.IsVisible)
                    {
                        _oldProduct.detailImage = "gore.png";
                    }
                    else
                    {
                        _oldProduct.detailImage = "dolje.png";
                    }
                    this.UpDateProducts(_oldProduct);

                }
                // The newly chosen item always opens.
                product.IsVisible = true;

                if (product.IsVisible)
                {
                    product.detailImage = "gore.png";
                }
                else
                {
                    product.detailImage = "dolje.png";
                }
                this.UpDateProducts(product);

              
            }
            _oldProduct = product;
        }

        public void UpDateProducts(Monkey product)
        {
            //get row index of changed item
            var index = Monkeys.IndexOf(product);

            //remove and insert item only if item is found
            if (index > -1)
            {
                // Remove then Insert at the same index makes the view redraw this row in place.
                Monkeys.Remove(product);
                Monkeys.Insert(index, product);
            }
        }

    }
}

/// <summary>
/// Display data for one list row, filled by LoadData.
/// </summary>
public class Monkey
{
    public string Name { get; set; }
    public string Location { get; set; }

    public string version { get; set; }
    public ImageSource ImageUrl { get; set; }

    public string IDH { get; set; }
    public bool IsVisible { get; set; }

   public  ImageSource detailImage { get; set; }

    public Color shortColor { get; set; }


    public override string ToString()
    {
       
        return Name;
    }

}
