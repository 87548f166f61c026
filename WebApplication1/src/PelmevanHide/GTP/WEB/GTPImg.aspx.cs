/*
 * Serves a PNG image named by the "filename" query value, trying three sources in turn: a
 * MemoryStream stored in the ASP.NET cache under that name, then a file of that name in the temp
 * folder, and otherwise a 300x50 bitmap reading "Cache miss". A file from the temp folder is
 * deleted once it has been sent, so it can be served only once, while a cached stream stays and
 * can be served again. When a "log" query value is present, the page instead lists every cache key
 * and value as an HTML table, and only for local requests. When Debug is true, each cache hit or
 * miss is recorded in the cache under "DEBUG_" plus the name, and those records show up in that
 * log. OnInit wires Page_Load to the Load event through InitializeComponent.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.IO;

namespace PelmevanHide.GTP.WEB
{
    public class GTPImg : System.Web.UI.Page
    {
        /// <summary>
        /// When true, hits and misses leave "DEBUG_" entries in the cache that expire after 20
        /// minutes.
        /// </summary>
        private bool Debug = false; 
        private void Page_Load(object sender, System.EventArgs e)
        {
            string FileName = Request.QueryString.Get("filename"); 
            // Also fetch "log" to display log StringBuilder if requested.
            string logQueryParam = Request.QueryString.Get("log");
            // Any value of the parameter, even an empty one, switches to the log view, and then no
            // image is sent.
            if ( logQueryParam != null)
            {
                // Write values in Cache to Client (debug)
                ShowLog();
            }
            else // Normal execution
            {
                // The explicit cast throws if something other than a MemoryStream is cached under
                // this key.
                MemoryStream ms = (MemoryStream)Page.Cache.Get(FileName);
                if( ms != null )
                {
                    if ( Debug )
                        this.Page.Cache.Insert("DEBUG_" + FileName, "Fetched", null, System.DateTime.Now.AddMinutes(20), TimeSpan.Zero);
                    Response.ContentType = "image/png";
                    // WriteTo copies the whole buffer whatever the stream's Position is, and the
                    // stream is left in the cache.
                    ms.WriteTo(Response.OutputStream);
                }
                else
                {
                    // not in the cache, so fetch the image from file
                    System.Drawing.Image img = null;
                    // Path.GetFileName drops every directory part of the requested name, so a name
                    // like "a\b.png" reduces to "b.png" and the lookup stays in the temp folder.
                    string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(FileName)); // only files in the temp folder
                    if (File.Exists(file))
                    {
                        // we could put this in the cache, it will help, 
                        // but then I'll have to clean up when it gets expired.
                        img = System.Drawing.Image.FromFile(file);
                        // FromFile runs before the try, so an unreadable file raises an error that
                        // this catch does not handle.
                        try
                        {
                            // write the image out to the client

                            Response.ContentType = "image/png";
                            MemoryStream imageCopy = new System.IO.MemoryStream();
                            // The image is re-encoded as PNG whatever its format was on disk.
                            img.Save(imageCopy, System.Drawing.Imaging.ImageFormat.Png);
                            imageCopy.WriteTo(Response.OutputStream);
                            img.Dispose();
                            // The image is disposed before the delete because Image.FromFile keeps
                            // the file locked until it is disposed.
                            File.Delete(file);
                        }
                        catch (Exception)
                        {
                            img.Dispose();
                            // Clear discards any part of the image already buffered, so the client
                            // gets a bare 500 status instead.
                            Response.Clear(); // no partial image: report the failure
                            Response.StatusCode = 500;
                        }
                    }
                    else //image not found
                    {
                        if (Debug)
                            this.Page.Cache.Insert("DEBUG_" + FileName, "Miss", null, System.DateTime.Now.AddMinutes(20), TimeSpan.Zero);
                        // Placeholder image whose text names the requested file, so a missing
                        // image is visible in the page.
                        img = new Bitmap(300, 50);
                        using (Graphics g = Graphics.FromImage(img))
                        using (System.Drawing.Font font = new System.Drawing.Font("Ariel", 8))
                        using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
                            g.DrawString("Cache miss: " + FileName, font, brush, System.Drawing.Rectangle.FromLTRB(0, 0, 300, 50), new StringFormat());
                        Response.ContentType = "image/png";
                        MemoryStream imageCopy = new System.IO.MemoryStream();
                        img.Save(imageCopy, System.Drawing.Imaging.ImageFormat.Png);
                        imageCopy.WriteTo(Response.OutputStream);
                        img.Dispose();
                        imageCopy.Close();
                    }

                }
            }// end else
        }

        public void ShowLog() // show the cache if requested, to a browser on this machine alone
        {
            // Request.IsLocal is true only when the request comes from the server machine itself;
            // everyone else gets 403 and no output.
            if (!Request.IsLocal)
                Response.StatusCode = 403;
            else if(!IsPostBack)
            {
                string Output = "<table border=1><tr><td>Key</td><td>Value</td></tr>";

                // Fetch the *all* keys in the Cache
                IDictionaryEnumerator CacheEnum = Cache.GetEnumerator();

                // iterate, putting the key and value in the HTML table
                while (CacheEnum.MoveNext())
                {
                    // Keys and values are HTML-encoded so cached text cannot add markup to the
                    // table.
                    Output += "<tr><td>" + HttpUtility.HtmlEncode(CacheEnum.Key.ToString()) + "</td>";
                    string Value = CacheEnum.Value.ToString();
                    // Values longer than 100 characters are cut to their first 100, which keeps
                    // large cached objects from flooding the page.
                    if (Value.Length > 100) Value = Value.Substring(0, 100);
                    Output += "<td>" + HttpUtility.HtmlEncode(Value) + "</td></tr>";
                }
                Output += "</table>";

                Response.Write("<h2> The Keys and Values of the 'Cache' object are: </h2>");
                Response.Write(Output);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Windows Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so the Load handler is attached before
            // the page raises Load.
            base.OnInit(e);
        }
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }
    }
}
