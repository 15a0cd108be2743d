/*
 * Keeps one login record (domain, user id, token) in a SQLite file named CalleriaConfig.db3 in the
 * user's documents folder. The constructor makes sure the table exists. Each later call opens its
 * own short-lived connection and queries every row, but reads or writes only the first one. select
 * returns that row, save updates it or inserts the first one, and logout blanks its token while
 * keeping the domain and user id.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.IO;

namespace CALLERIA.Lib
{
	public class Config
	{
        private string dataPath = null;

        public Config()
        {
            dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "CalleriaConfig.db3");
            using (var db = new SQLiteConnection(dataPath, true))
            {
                // sqlite-net creates the table only when it is absent, so running this for every
                // new Config keeps existing rows.
                db.CreateTable<ConfigData>();
            }
        
        }

        public ConfigData select() 
        {
            var listData = new List<ConfigData>();

            using(var db = new SQLiteConnection(dataPath, true)) 
            {
                listData = db.Query<ConfigData>("Select * From ConfigData");

            }
            // Only the first row counts; an empty table gives null, which callers must check for.
            if(listData.Count > 0) return listData[0];
            return null;
        }

        /// <summary>
        /// The dictionary must hold the keys "domain", "user_id" and "token", or the indexer throws
        /// KeyNotFoundException; a successful call always returns true.
        /// </summary>
        public bool save(Dictionary<string,string> data)
        {
            var listData = new List<ConfigData>();

            using (var db = new SQLiteConnection(dataPath, true))
            {
                listData = db.Query<ConfigData>("Select * From ConfigData");

                if(listData.Count > 0)
                {
                    var post = new ConfigData();
                    // Copying the existing ROWID makes Update overwrite that row, since Update
                    // matches on the primary key.
                    post.ROWID = listData[0].ROWID;
                    post.domain = data["domain"];
                    post.userId = data["user_id"];
                    post.token = data["token"];
                    db.Update(post);
                }else
                {
                    // The ROWID is left unset so AutoIncrement assigns one on insert.
                    var post = new ConfigData();
                    post.domain = data["domain"];
                    post.userId = data["user_id"];
                    post.token = data["token"];
                    db.Insert(post);
                }

            }


            return true;
        }

        //ログアウト
        public bool logout()
        {
            var listData = new List<ConfigData>();

            using (var db = new SQLiteConnection(dataPath, true))
            {
                listData = db.Query<ConfigData>("Select * From ConfigData");
                var post = new ConfigData();
                post.ROWID = listData[0].ROWID;
                post.domain = listData[0].domain;
                post.userId = listData[0].userId;
                // The token becomes an empty string, not null, while the domain and user id are
                // carried over from the stored row.
                post.token = "";
                db.Update(post);
            }

            return true;
        }
	}

    public class ConfigData
    {
        [PrimaryKey, AutoIncrement]
        public int ROWID { get; set; }

        //domain
        public string domain { get; set; }

        //userId
        public string userId { get; set; }

        //token
        public string token { get; set; }

    }


}
