/*
 * Runs one call of each Service_Substitute method in turn and prints each result, then repeats the
 * checked calls with a wrong hash. Each hash is Hash over the call's text arguments joined in
 * order, with byte payloads read as ASCII text. ServiceTests shows that a hash over only some of
 * them is refused. The number from GetSeq_no becomes the unit code for the insert, the update and
 * the file save, so that call has to come first.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using WsGESubstitute;

namespace WsGESubstituteExample
{
    /// <summary>
    /// Calls each method of Service_Substitute as a client of the web service does, with the hash
    /// of what it sends, and prints what comes back. The connection strings are in App.config.
    /// </summary>
    public static class Program
    {
        private const string Secret = "SHARED_SECRET_PLACEHOLDER";

        /// <summary>The client's side of the hash: MD5 of the text and the shared secret, in hex.</summary>
        public static string Hash(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text + Secret)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Prints the name line, then one line per row of every table, with the row's values joined
        /// by " | ". A refused Get comes back named ERROR.
        /// </summary>
        private static void Print(DataSet dataSet)
        {
            Console.WriteLine("DataSet " + dataSet.DataSetName);
            foreach (DataTable table in dataSet.Tables)
                foreach (DataRow row in table.Rows)
                    Console.WriteLine("  " + table.TableName + ": " + string.Join(" | ", row.ItemArray));
        }

        public static void Main()
        {
            var service = new Service_Substitute();
            Console.WriteLine("GetWsVersion: " + service.GetWsVersion());
            Console.WriteLine("ConnectedToDB: " + service.ConnectedToDB());

            var id = service.GetSeq_no("adm_unit_2", Hash("adm_unit_2"));
            Console.WriteLine("GetSeq_no: " + id);
            string[] tables = { "adm_unit_2", "adm_unit_2" };
            // Both entries name the same table, so the hash covers "adm_unit_2adm_unit_2".
            // ServiceTests shows the two numbers are the next two after id.
            Console.WriteLine("GetMultipleSeq_no: " + string.Join(", ", service.GetMultipleSeq_no(tables, Hash(string.Concat(tables)))));

            var insert = "INSERT INTO adm_unit_2 (unit_code, unit_name) VALUES ('" + id + "', 'Ny enhed')";
            Console.WriteLine("Set: " + service.Set(insert, Hash(insert)));
            // The second statement names a table that does not exist, so the batch fails and the
            // update before it is rolled back too.
            string[] statements = { "UPDATE adm_unit_2 SET unit_name = 'Rettet' WHERE unit_code = '" + id + "'", "INSERT INTO no_such_table VALUES (1)" };
            Console.WriteLine("SetMultiple: " + service.SetMultiple(statements, Hash(string.Concat(statements))));

            var select = "SELECT unit_code, unit_name FROM adm_unit_2 ORDER BY unit_code";
            Print(service.Get(select, Hash(select)));
            string[] selects = { select, "SELECT table_name, last_used FROM increment ORDER BY table_name" };
            Print(service.GetMultiple(selects, Hash(string.Concat(selects))));

            var file = Encoding.ASCII.GetBytes("Indhold af en fil");
            var save = "UPDATE adm_unit_2 SET unit_name = ? WHERE unit_code = '" + id + "'";
            // The ? is the parameter that the file's bytes fill. The hash covers the statement
            // followed by the file as ASCII text.
            Console.WriteLine("SaveFileToDB: " + service.SaveFileToDB(save, file, Hash(save + Encoding.ASCII.GetString(file))));

            var body = Encoding.ASCII.GetBytes("<p>Hilsen fra eksemplet</p>");
            var logFolder = Directory.GetCurrentDirectory();
            Console.WriteLine("SendMail: " + service.SendMail("example@localhost", "drift@localhost", "WsGESubstitute", body,
                Hash("example@localhost" + "drift@localhost" + "WsGESubstitute" + Encoding.ASCII.GetString(body)), logFolder));

            // ServiceTests shows that these give ERROR, an ERROR DataSet, -1, -99, false and
            // false, and that SendMail also logs the refusal in logFolder.
            Console.WriteLine("With a wrong hash:");
            Console.WriteLine("  GetSeq_no: " + service.GetSeq_no("adm_unit_2", "wrong"));
            Print(service.Get(select, "wrong"));
            Console.WriteLine("  Set: " + service.Set(insert, "wrong"));
            Console.WriteLine("  SetMultiple: " + service.SetMultiple(statements, "wrong"));
            Console.WriteLine("  SaveFileToDB: " + service.SaveFileToDB(save, file, "wrong"));
            Console.WriteLine("  SendMail: " + service.SendMail("example@localhost", "drift@localhost", "WsGESubstitute", body, "wrong", logFolder));
        }
    }
}
