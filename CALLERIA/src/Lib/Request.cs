/*
 * Sends a URL-encoded form POST over HttpWebRequest and returns the response body as UTF-8 text.
 * The three-argument constructor builds a NetworkCredential from the user and password, and Post
 * attaches it with PreAuthenticate. The one-argument constructor leaves the credential unset, so
 * those requests carry none. The target URL is Server and page joined directly. Readers and
 * streams are closed in finally, and exceptions reach the caller.
 */
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace CALLERIA.Lib
{
	public class Request
	{
        //CREDENTIAL
        private NetworkCredential credential;

        //サーバ
        public string Server { get; set; }
        //ユーザー名
        public string User { get; set; }
        //パスワード
        public string Password { get; set; }


        //コンストラクタ
        public Request(string server)
        {
            this.Server = server;
        }


        public Request (string server, string user , string password)
		{
            this.Server = server;
            this.User = user;
            this.Password = password;

            this.credential = new NetworkCredential(user, password);
        }


        //Post
        public string Post(string page, Dictionary<string,string> data)
        {
            var enc = Encoding.GetEncoding("UTF-8");
            WebResponse response = null;
            Stream responseStream = null;
            StreamReader streamReader = null;
            var dataQuery = new List<string>();
            var res = "";

            foreach (string key in data.Keys)
            {
                // Keys and values are encoded one by one and then joined with "&"; for example
                // {"a":"x y","b":"1"} becomes "a=x+y&b=1".
                dataQuery.Add(string.Format("{0}={1}", WebUtility.UrlEncode(key), WebUtility.UrlEncode(data[key])));
            }

            var bodyString = string.Join("&", dataQuery);
            var bodyData = enc.GetBytes(bodyString);

            try
            {

                var req = (HttpWebRequest)WebRequest.Create(Server + page);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.PreAuthenticate = true;
                req.Credentials = credential;
                // This is the length in bytes, not characters, so multi-byte UTF-8 text is counted
                // correctly.
                req.ContentLength = bodyData.Length;

                //POSTデータの書き込み
                responseStream = req.GetRequestStream();
                responseStream.Write(bodyData, 0, bodyData.Length);
                // The request body must be written and closed before GetResponse sends the
                // request; the variable is then reused for the response stream.
                responseStream.Close();

                response = req.GetResponse();
                responseStream = response.GetResponseStream();
                streamReader = new StreamReader(responseStream, enc);
                
                //レスポンス
                res = streamReader.ReadToEnd();
            }catch
            {
                // A bare throw rethrows the original exception with its stack; finally still runs.
                throw;
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Close();

                if (responseStream != null)
                    responseStream.Close();

                if (response != null)
                    response.Close();
            }

            return res;
            
        }

    }
}
