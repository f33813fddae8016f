/*
 * Reads a text file from a folder mapped from a site-relative path, either joined into one string
 * or as a list of lines, and can strip a label prefix from each line. The folder is resolved once
 * in the constructor. Each read opens and closes its own reader, and a failed read returns a
 * fallback value instead of throwing.
 */
using System;
using System.Text;
using System.Web.UI;
using System.IO;
using System.Collections;

namespace TextFromToFile
{
    public class TextFromFile
    {
        /// <summary>
        /// Physical folder from Server.MapPath; each file name is appended after a backslash, so
        /// names are relative to this folder.
        /// </summary>
        private string webSitePhycialRootDir;
        /// <summary>
        /// Code page name used only when a read is called with encode set to true.
        /// </summary>
        private string encoding = "ISO-8859-1";

        public TextFromFile(Page page, string localDir)
        {
            this.webSitePhycialRootDir = page.Server.MapPath(localDir);
        }

        public string GetTextFromFileAsString(string fileName, bool encode)
        {
            string s = "";

            try
            {
                StreamReader sr = new StreamReader
                    (
                    webSitePhycialRootDir + @"\" + fileName
                    );
                // With encode false the file is read with the StreamReader default encoding; with
                // encode true the first reader is closed and the file is reopened with the
                // encoding field.
                if (encode)
                {
                    sr.Close();
                    sr = new StreamReader
                    (
                     webSitePhycialRootDir + @"\" + fileName,
                     System.Text.Encoding.GetEncoding(encoding)
                     );
                }

                while (!sr.EndOfStream)
                {
                    // ReadLine drops line breaks, so lines are joined with nothing between them:
                    // lines "ab" and "cd" give "abcd".
                    s += sr.ReadLine();
                }
                sr.Close();

                return s;
            }

            catch
            {
                // Any failure, such as a missing file, returns this fixed message as the text, so
                // callers receive it as if it were file content.
                return "FEJL i indlæsning af tekst fra fil.";
            }

        }

        public ArrayList GetTextFromFileAsArray(string fileName, bool encode)
        {
            ArrayList al = new ArrayList();

            try
            {
                StreamReader sr = new StreamReader
                    (
                    webSitePhycialRootDir + @"\" + fileName
                    );
                if (encode)
                {
                    sr.Close();
                    sr = new StreamReader
                    (
                     webSitePhycialRootDir + @"\" + fileName,
                     System.Text.Encoding.GetEncoding(encoding)
                     );
                }
                while (!sr.EndOfStream)
                {
                    al.Add(sr.ReadLine());
                }
                sr.Close();

                return al;
            }

            catch
            {
                // On failure, lines already read are dropped and an empty list is returned, the
                // same result as for an empty file.
                return new ArrayList();
            }

        }

        /// <summary>
        /// Keeps the text after ": ". For "Name: Bob", pos is 4 and the result is "Bob". For a line
        /// with no ':', pos is -1, so only the first character is removed. An empty line, or one that
        /// ends at its ':', becomes empty.
        /// </summary>
        public void RemoveDescriptionFromStrings(ref ArrayList al)
        {
            for (int i = 0; i < al.Count; i++)
            {
                int pos = ((string)al[i]).IndexOf(':');
                al[i] = ((string)al[i]).Substring(Math.Min(pos + 2, ((string)al[i]).Length));
            }
        }
    }
}
