/*
 * Downloads a JSON list of apps and merges it into the local tblAllApps table, matched by IDH. New
 * rows are inserted with shortcut "0". Existing rows keep their local ID and shortcut and are
 * overwritten with the downloaded fields. Every downloaded row is saved with storno = 1, and the
 * count of downloaded rows is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using App6.baza;
using App6.func;

namespace App6
{
    public class sinc
    {
        static readonly HttpClient client = new HttpClient();

        public async Task sincAllAppsAsync(string ws)
        {
            // ws is URL-escaped so that any character in it survives as the private query
            // parameter.
            await dohvatiAsync(_const.link_prefix + "/apps?private=" + Uri.EscapeDataString(ws));
        }

        public static async Task<int> dohvatiAsync(string url)
        {
            var lista = JsonConvert.DeserializeObject<List<tblAllApps>>(await client.GetStringAsync(url));
            var db = new SQLiteConnection(baza.baza._pathToDatabase);
            foreach (var app in lista)
            {
                var stari = db.Query<tblAllApps>("select * from tblAllApps WHERE IDH = ?", app.IDH);
                app.storno = 1;
                if (stari.Count == 0)
                {
                    app.shortcut = "0";
                    db.Insert(app);
                }
                else
                {
                    app.ID = stari[0].ID;
                    app.shortcut = stari[0].shortcut;
                    db.Update(app);
                }
            }
            db.Close();
            return lista.Count;
        }
    }
}
