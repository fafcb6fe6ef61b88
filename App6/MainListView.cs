/*
 * Loads tblAllApps rows with i_private '1' and storno 1 from the local SQLite database, highest ID
 * first, into an observable list of Monkey items. ShoworHiddenProducts keeps at most one item
 * expanded, remembers the last tapped one in _oldProduct, and hands each changed item to
 * UpDateProducts, which reinserts it so bound views redraw it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using Xamarin.Forms;
using System.IO.Compression;
using System.Diagnostics.Contracts;
using System.Net.Http.Headers;

namespace App6
{ 
	public  class MainListView
	{
		Monkey _oldProduct;
		public IList<Monkey> Monkeys { get; private set; }
		/// <summary>
		/// Each loaded IDH followed by a comma, in query order; for example IDH 7 then 3 gives
		/// "7,3,".
		/// </summary>
		public String sPopiPrivateApp = "";


		public MainListView()
		{
			Monkeys = new ObservableCollection<Monkey>();
			LoadData();
		}

		public void LoadData()
		{
			sPopiPrivateApp = "";
			Monkeys.Clear();
			var db1 = new SQLite.SQLiteConnection(baza.baza._pathToDatabase, true);
			var query = new SQLite.SQLiteCommand(db1);
			String sWhere = "";

			query.CommandText = "select * from tblAllApps WHERE i_private = '1' and storno = 1 " + sWhere + " ORDER BY ID DESC";
			var lstZapisi = query.ExecuteQuery<baza.tblAllApps>();
			db1.Close();

			for (int z = 0; z < lstZapisi.Count; z++)
			{
				baza.tblAllApps row = lstZapisi[z];

				sPopiPrivateApp += row.IDH.ToString() + ",";

				if (row.Icon == "")
				{
					row.Icon = func._const.default_icon;
				}

				// Decoded once per row; the stream factory below wraps these bytes in a new
				// MemoryStream on each image load.
				var Base64Stream = Convert.FromBase64String(row.Icon);

				Color boja;
				// Only shortcut "0" gives silver; any other value gives green.
				if (row.shortcut == "0")
				{
					boja = Color.Silver;
				}
				else
				{
					boja = Color.Green;
				}

				
				Monkeys.Add(new Monkey()
				{
					Name = row.Projekt.ToString(),
					Location = row.description.ToString(),
					version = "version: 1." + row.version.ToString(),
					IDH = row.IDH.ToString(),
					ImageUrl = ImageSource.FromStream(() => new MemoryStream(Base64Stream)),
					IsVisible = false,
					detailImage = "dolje.png",
					shortColor = boja
				});
			}
		}

		public void ShoworHiddenProducts(Monkey product)
		{
			// Tapping the expanded item again toggles it, while tapping another item collapses the
			// previous one first.
			if (_oldProduct  == product)
			{
				product.IsVisible = !product.IsVisible;

				if (product.IsVisible  == true)
				{
					product.detailImage = "gore.png";
				}
				else
				{
					product.detailImage = "dolje.png";
				}
				UpDateProducts(product);
			}
			else
			{
				if (_oldProduct  != null)
				{
					_oldProduct.IsVisible = false;
					if (_oldProduct.IsVisible == true)
					{
						_oldProduct.detailImage = "gore.png";
					}
					else
					{
						_oldProduct.detailImage = "dolje.png";
					}
					UpDateProducts(_oldProduct);
				}

				product.IsVisible =true;

				if (product.IsVisible == true)
				{
					product.detailImage = "gore.png";
				}
				else
				{
					product.detailImage = "dolje.png";
				}
				UpDateProducts(product);

			}
			

			_oldProduct = product;
			
		}

		/// <summary>
		/// Replaces the first item with the same IDH at its own index; the remove and insert raise
		/// change notifications so bound lists redraw it.
		/// </summary>
		public void UpDateProducts(Monkey product)
		{
			var item = -1;
			for (int i = 0; i < Monkeys.Count; i++)
			{
				if (Monkeys[i].IDH == product.IDH)
				{
					item = i;
					break;
				}
			}

			
			Monkeys.Remove(Monkeys[item]);
			Monkeys.Insert(item, product);

		}

	}
}
