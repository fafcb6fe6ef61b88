/*
 * DataGrid subclass holding the selected row and a list that maps column names to the row slots
 * col1 to col10; get_selected_value_grid uses that list to read the selected row's value for a
 * given column name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.DataGrid;
using System.Collections.ObjectModel;

namespace App6.controls
{
    class MyDataGrid :DataGrid
    {
        public String sName;
        public String sEvents;    
        public Column_ sSelectedRow;

        public String get_selected_value_grid(String col)
        {
            String sColumn = "";

            // The loop never stops early, so when several entries share a name the last one's slot
            // is used.
            for (int z = 0; z < _Grid_Column_.Count; z++)
            {
               if (_Grid_Column_[z].column == col)
               {
                    sColumn = _Grid_Column_[z].col;
               }
            }

            // "!identity" always reads col1, overriding any mapping found above.
            if (col =="!identity")
            {
                sColumn = "col1";
            }

            String res = "";
            // For example, an entry with column "Price" and col "col3" returns sSelectedRow.col3;
            // an unknown name or a slot outside col1 to col10 returns an empty string.
            if (sColumn == "col1")
            {
                res = sSelectedRow.col1;
            }
            else if (sColumn == "col2")
            {
                res = sSelectedRow.col2;
            }
            else if (sColumn == "col3")
            {
                res = sSelectedRow.col3;
            }
            else if (sColumn == "col4")
            {
                res = sSelectedRow.col4;
            }
            else if (sColumn == "col5")
            {
                res = sSelectedRow.col5;
            }
            else if (sColumn == "col6")
            {
                res = sSelectedRow.col6;
            }
            else if (sColumn == "col7")
            {
                res = sSelectedRow.col7;
            }
            else if (sColumn == "col8")
            {
                res = sSelectedRow.col8;
            }
            else if (sColumn == "col9")
            {
                res = sSelectedRow.col9;
            }
            else if (sColumn == "col10")
            {
                res = sSelectedRow.col10;
            }


            return res;

            
        }

        public ObservableCollection<Grid_Column_> _Grid_Column_ = new ObservableCollection<Grid_Column_>();

    }
}
