// Stand-in for the BLAST web server that Garvanor's realtime BLAST posts to (NcbiBlastHelper), which is not in
// this code and can't be had here. A plain HTTP listener on this machine: each POST
// "seq=..&datafile=..&prog=..&param=..&path=..[&isplus=1]" runs the NCBI BLAST+ program that `prog` names,
// from the folder `path`, on the database `datafile` with the posted parameters and the sequence as its
// query, and answers BLAST's own text report, or "Error: ..." (the client's CheckForBlastError) when the
// program fails. At its start it builds the BLAST databases of every map set of the program's database with
// the project's own exporter (WwwBlastDbExporter, named by map set id), each also under the name the client
// gives it (map-set accession + "_N", a BLAST alias).
//   mono BlastServer.exe [port=8622] [database folder={TEMP}/garvanor-blastdb/] [connection string=GARVANOR_DB_CONNECTION]
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using EvtaTo.IoC;
using NorveRel.Sequence;
using Qualara.Common;
using Qualara.Db;
using WwwShared.Blast;
using WwwShared.Dao;

namespace BlastServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8622;
            string dbFolder = QualaraUtil.ExpandTokensInFileName(args.Length > 1 ? args[1] : "{TEMP}/garvanor-blastdb/");
            string connection = args.Length > 2 ? args[2] : Environment.GetEnvironmentVariable("GARVANOR_DB_CONNECTION")
                                ?? "Server=localhost;Port=3306;Database=garvanor;Uid=garvanor;Pwd=garvanor";
            BuildDatabases(dbFolder, connection);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("BLAST server on port " + port + ", databases in " + dbFolder);
            for (;;)
            {
                var context = listener.GetContext();
                string post;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    post = reader.ReadToEnd();
                // The client sends its values as they are, not URL-encoded.
                var fields = post.Split('&').Select(f => f.Split(new[] { '=' }, 2))
                                 .ToDictionary(f => f[0], f => f.Length > 1 ? f[1] : "");
                byte[] answer = Encoding.UTF8.GetBytes(RunBlast(fields));
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>The report of the posted program, or "Error: " and what it says when it fails.</summary>
        static string RunBlast(System.Collections.Generic.IDictionary<string, string> fields)
        {
            fields.TryGetValue("prog", out string prog);
            if (prog == null || !new[] { "blastn", "blastp", "blastx", "tblastn", "tblastx" }.Contains(prog))
                return "Error: unknown BLAST program '" + prog + "'\n";
            fields.TryGetValue("path", out string path);
            fields.TryGetValue("param", out string param);
            var start = new ProcessStartInfo(Path.Combine(path ?? "", prog), "-db \"" + fields["datafile"] + "\" " + param)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            try
            {
                using (var process = Process.Start(start))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    process.StandardInput.Write(">query\n" + fields["seq"] + "\n");
                    process.StandardInput.Close();
                    string report = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 ? report : "Error: " + error.Result.Trim().Replace('\n', ' ') + "\n";
                }
            }
            catch (Exception e)
            {
                return "Error: " + e.Message + "\n";
            }
        }

        /// <summary>The nucleotide database of each map set, by the project's exporter, and its alias by accession.</summary>
        static void BuildDatabases(string dbFolder, string connection)
        {
            using (var env = new GarvanorEnvironment(connection, QualaraDb.PROV_NAME_MYSQL))
            {
                var maps = env.Get<IWwwQualaraDbMapDao>();
                var exporter = new WwwBlastDbExporter
                {
                    WwwQualaraDbMapDao = maps, SequenceStore = env.Get<SequenceStore>(),
                    BlastBinDirectory = "", OutputDirectory = dbFolder
                };
                foreach (var mapSet in maps.GetMapSetItemList(false))
                    if (exporter.ExportMapSet(mapSet, false) && !string.IsNullOrEmpty(mapSet.MapSetAccession))
                        using (var alias = Process.Start(new ProcessStartInfo("blastdb_aliastool",
                                   "-dbtype nucl -dblist " + WwwBlastDao.GetBlastDbName(mapSet.MapSetId, false)
                                   + " -out \"" + WwwBlastDao.GetBlastDbName(mapSet.MapSetAccession, false) + "\" -title \"" + mapSet.MapSetName + "\"")
                               { UseShellExecute = false, WorkingDirectory = dbFolder }))
                            alias.WaitForExit();
            }
        }
    }
}
