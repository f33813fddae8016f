/*
 * Appends time-stamped lines to a daily log file in a folder mapped from a site-relative path,
 * opening and closing the file on each call and swallowing any error.
 */
using System;
using System.IO;
using System.Web.UI;

namespace TextFromToFile
{
    public class TextToFile
    {
        private string webSitePhycialRootDir;
        private string encoding = @"ISO-8859-1";

        public TextToFile(Page page, string localDir)
        {
            this.webSitePhycialRootDir = page.Server.MapPath(localDir);
        }

        public void Append(string text)
        {
            try
            {
                StreamWriter sw =
                    new StreamWriter(
                    webSitePhycialRootDir + @"\" + "log_" + System.DateTime.Now.ToString(@"yyyyMMdd") + ".txt",
                    true);

                sw.WriteLine(System.DateTime.Now.ToString(@"HH:mm:ss") + " - " + text);
                sw.Close();
            }

            catch
            {
            }
        }
    }
}
