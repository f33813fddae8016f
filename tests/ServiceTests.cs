/*
 * Calls each Service_Substitute method against a live database, hashing each call through
 * Program.Hash as a client does. The tests rely on seeded rows: unit 101 named "Demo kommune" and
 * increment row SOURCE with last_used 101. Because the database is shared by all tests, each test
 * that writes takes a fresh unit code from NewCode. Refusals are checked by their return values:
 * ERROR, -1, -99, -98 or false.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using WsGESubstitute;
using WsGESubstituteExample;
using Xunit;

namespace GeoSAMLLogin.Tests
{
    /// <summary>
    /// Service_Substitute against the MariaDB of tools/services.sh (connection strings in
    /// tests/App.config), each call hashed as a client does it.
    /// </summary>
    public class ServiceTests
    {
        private readonly Service_Substitute _service = new Service_Substitute();

        /// <summary>
        /// Joins the parts first, so Hash(tables) equals Program.Hash over the array's
        /// concatenation.
        /// </summary>
        private static string Hash(params string[] texts) => Program.Hash(string.Concat(texts));

        /// <summary>A unit code no other test uses: the next number from the increment table.</summary>
        private string NewCode() => _service.GetSeq_no("adm_unit_2", Hash("adm_unit_2"));

        /// <summary>
        /// Returns null when no row has the code, which is how a rollback is detected, and throws
        /// if more than one row does.
        /// </summary>
        private string UnitName(string code)
        {
            var sql = "SELECT unit_name FROM adm_unit_2 WHERE unit_code = '" + code + "'";
            return _service.Get(sql, Hash(sql)).Tables[0].Rows.Cast<System.Data.DataRow>().Select(row => (string)row[0]).SingleOrDefault();
        }

        [Fact]
        public void VersionAndConnectionStatus()
        {
            Assert.Equal("2.0.0", _service.GetWsVersion());
            // The status query is SQL Server's dialect, so MariaDB answers with its syntax error.
            Assert.Contains("error in your SQL syntax", _service.ConnectedToDB());
        }

        [Fact]
        public void GetAndGetMultipleFillTheDataSetWhenTheHashChecks()
        {
            string[] sql = { "SELECT unit_name FROM adm_unit_2 WHERE unit_code = '101'", "SELECT last_used FROM increment WHERE table_name = 'SOURCE'" };
            // Get names its table SelectSQL, and GetMultiple names them SelectSQL_0, SelectSQL_1
            // and so on, in statement order.
            Assert.Equal("Demo kommune", _service.Get(sql[0], Hash(sql[0])).Tables["SelectSQL"].Rows[0][0]);
            var both = _service.GetMultiple(sql, Hash(sql));
            Assert.Equal("Demo kommune", both.Tables["SelectSQL_0"].Rows[0][0]);
            Assert.Equal(101, Convert.ToInt32(both.Tables["SelectSQL_1"].Rows[0][0]));

            Assert.Equal("ERROR", _service.Get(sql[0], Hash(sql[1])).DataSetName);
            // A hash over only the first statement is refused, so the hash must cover every
            // statement.
            Assert.Equal("ERROR", _service.GetMultiple(sql, Hash(sql[0])).DataSetName);
        }

        [Fact]
        public void SequenceNumbersCountUpFromTheSourceId()
        {
            var first = long.Parse(NewCode());
            string[] tables = { "adm_unit_2", "adm_unit_2" };
            // Integer division by a million gives 101, so every number lies between 101000000 and
            // 101999999.
            Assert.Equal(101, first / 1000000);
            Assert.Equal(new[] { (first + 1).ToString(), (first + 2).ToString() }, _service.GetMultipleSeq_no(tables, Hash(tables)));

            // Callers at the same time each get a number of their own.
            var together = Enumerable.Range(0, 20).AsParallel().WithDegreeOfParallelism(4).Select(i => new Service_Substitute().GetSeq_no("adm_unit_2", Hash("adm_unit_2"))).ToList();
            Assert.DoesNotContain("ERROR", together);
            Assert.Equal(together.Count, together.Distinct().Count());
        }

        [Fact]
        public void SequenceNumberErrorsTakeNoNumber()
        {
            var before = long.Parse(NewCode());
            string[] tables = { "adm_unit_2", "no_such_table" };
            Assert.Equal("ERROR", _service.GetSeq_no("adm_unit_2", Hash("increment")));
            Assert.Equal("ERROR", _service.GetSeq_no("no_such_table", Hash("no_such_table")));
            // A refused batch gives a single ERROR, not one per table.
            Assert.Equal(new[] { "ERROR" }, _service.GetMultipleSeq_no(tables, Hash(tables[0])));
            // The number taken for the first table is rolled back with the failing second one.
            Assert.Equal(new[] { "ERROR" }, _service.GetMultipleSeq_no(tables, Hash(tables)));
            // After all four failures the next number is only one past before, so none of them
            // used up a number.
            Assert.Equal(before + 1, long.Parse(NewCode()));
        }

        [Fact]
        public void SetRunsAStatement()
        {
            var code = NewCode();
            var insert = "INSERT INTO adm_unit_2 (unit_code, unit_name) VALUES ('" + code + "', 'Ny enhed')";
            // A hash over the code alone is refused with -1, and success gives 0. Inserting the
            // same code again also gives -1.
            Assert.Equal(-1, _service.Set(insert, Hash(code)));
            Assert.Equal(0, _service.Set(insert, Hash(insert)));
            Assert.Equal("Ny enhed", UnitName(code));
            Assert.Equal(-1, _service.Set(insert, Hash(insert)));
        }

        [Fact]
        public void SetMultipleRollsBackAndNamesTheFailingStatement()
        {
            var code = NewCode();
            string[] sql =
            {
                "INSERT INTO adm_unit_2 (unit_code, unit_name) VALUES ('" + code + "', 'Ny enhed')",
                "UPDATE adm_unit_2 SET unit_name = 'Rettet' WHERE unit_code = '" + code + "'",
                "INSERT INTO no_such_table VALUES (1)"
            };
            Assert.Equal(-99, _service.SetMultiple(sql, Hash(code)));
            // With a correct hash, an empty statement in the array gives -98.
            Assert.Equal(-98, _service.SetMultiple(new[] { sql[0], "" }, Hash(sql[0])));
            // The third statement fails and gives -3, and UnitName then finds no row, so the
            // insert was rolled back.
            Assert.Equal(-3, _service.SetMultiple(sql, Hash(sql)));
            Assert.Null(UnitName(code));

            var firstTwo = sql.Take(2).ToArray();
            Assert.Equal(0, _service.SetMultiple(firstTwo, Hash(firstTwo)));
            Assert.Equal("Rettet", UnitName(code));

            // A database that does not answer is a failure too.
            var config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><connectionStrings><add name=\"GeoEnvironDB\" connectionString=\"Driver={MariaDB Unicode};Server=127.0.0.1;Port=1;\" /></connectionStrings></configuration>");
            var noDatabase = AppDomain.CreateDomain("no database", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            noDatabase.DoCallBack(SetMultipleInThisDomain);
            Assert.Equal(-1, noDatabase.GetData("result"));
            AppDomain.Unload(noDatabase);
        }

        private static void SetMultipleInThisDomain()
        {
            string[] sql = { "UPDATE increment SET last_used = last_used WHERE table_name = 'SOURCE'" };
            // Static, as Hash is, so that it runs inside the other domain without this instance.
            AppDomain.CurrentDomain.SetData("result", new Service_Substitute().SetMultiple(sql, Hash(sql)));
        }

        [Fact]
        public void SaveFileToDBPassesTheFileAsTheParameter()
        {
            var code = NewCode();
            var insert = "INSERT INTO adm_unit_2 (unit_code, unit_name) VALUES ('" + code + "', 'Ny enhed')";
            _service.Set(insert, Hash(insert));
            var sql = "UPDATE adm_unit_2 SET unit_name = ? WHERE unit_code = '" + code + "'";
            var file = Encoding.ASCII.GetBytes("Indhold af fil " + code);

            // Hashing the statement without the file's text is refused.
            Assert.False(_service.SaveFileToDB(sql, file, Hash(sql)));
            Assert.True(_service.SaveFileToDB(sql, file, Hash(sql, Encoding.ASCII.GetString(file))));
            Assert.Equal("Indhold af fil " + code, UnitName(code));
        }

        [Fact]
        public void SendMailGoesThroughTheSmtpHostAndABadHashIsLogged()
        {
            var logFolder = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Guid.NewGuid().ToString("N"))).FullName;
            var otherFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var subject = "Test " + Guid.NewGuid().ToString("N");
            var body = "<p>Hej</p>";

            Assert.True(_service.SendMail("tests@localhost", "drift@localhost", subject, Encoding.ASCII.GetBytes(body), Hash("tests@localhost", "drift@localhost", subject, body), logFolder));
            Assert.Contains("Subject: " + subject, File.ReadAllText("/tmp/smtp.log"));

            Assert.False(_service.SendMail("tests@localhost", "drift@localhost", subject, Encoding.ASCII.GetBytes(body), Hash(subject), logFolder));
            // The refusal is logged in the given folder, in a file named log_ plus today's date as
            // yyyyMMdd plus .txt.
            Assert.Contains(" - ERROR incorrect Hash where to = drift@localhost", File.ReadAllText(Path.Combine(logFolder, "log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt")));

            // The log stays inside the application's folder.
            Assert.False(_service.SendMail("tests@localhost", "drift@localhost", subject, Encoding.ASCII.GetBytes(body), Hash(subject), otherFolder));
            Assert.Empty(Directory.GetFiles(otherFolder));
        }
    }
}
