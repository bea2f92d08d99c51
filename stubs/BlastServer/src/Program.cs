// Stand-in for the BLAST web server that Garvanor's realtime BLAST posts to (NcbiBlastHelper), which is not in
// this code and can't be had here. A plain HTTP listener on this machine: each POST
// "seq=..&datafile=..&prog=..&param=..&path=..[&isplus=1]" runs the NCBI BLAST+ program that `prog` names,
// from the folder `path`, on the database `datafile` with the posted parameters and the sequence as its
// query, and answers BLAST's own text report, or "Error: ..." (the client's CheckForBlastError) when the
// program fails. At its start it builds one nucleotide BLAST database for each map set of the program's
// database that has an accession, and one protein database for each of its annotation methods, with the
// project's own exporter (WwwBlastDbExporter), named as the client names them (map-set accession + "_N",
// map-set accession + "_" + method + "_P").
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

        /// <summary>
        /// One nucleotide database a map set, named as the client names it (accession + "_N"), its
        /// sequences headed by map name as the client reads them (MapNameIncludedSeqHeaderParser),
        /// written and indexed by the project's exporter (WwwBlastDbExporter's WriteFasta, RunMakeblastdb);
        /// and one protein database a map set's annotation method (accession + "_" + method + "_P"), its
        /// proteins headed by gene number as BlastUtils reads them (ExportAnnotProteinToFastaFile).
        /// </summary>
        static void BuildDatabases(string dbFolder, string connection)
        {
            Directory.CreateDirectory(dbFolder);
            using (var env = new GarvanorEnvironment(connection, QualaraDb.PROV_NAME_MYSQL))
            {
                var maps = env.Get<IWwwQualaraDbMapDao>();
                var sequences = env.Get<SequenceStore>();
                env.Container.RegisterAutoWiredAs<WwwCrsDbAnnotDao, IWwwQualaraDbAnnotDao>();
                var annots = env.Get<IWwwQualaraDbAnnotDao>();
                var exporter = new WwwBlastDbExporter { WwwQualaraDbMapDao = maps, WwwQualaraDbAnnotDao = annots, SequenceStore = sequences };
                foreach (var mapSet in maps.GetMapSetItemList(false).Where(ms => !string.IsNullOrEmpty(ms.MapSetAccession)))
                {
                    string fasta = Path.Combine(dbFolder, WwwBlastDao.GetBlastDbName(mapSet.MapSetAccession, false));
                    using (var writer = new StreamWriter(fasta))
                        foreach (var map in maps.GetMapItemListForMapSetId(mapSet.MapSetId, 0, 0, null).Where(m => m.GenomeDnaId.IsValid))
                            WwwBlastDbExporter.WriteFasta(writer, map.MapName,
                                sequences.GetSequenceFragment(map.GenomeDnaId, new Interval(0, map.Length - 1)).Sequence);
                    WwwBlastDbExporter.RunMakeblastdb(false, fasta, mapSet.MapSetName, "", dbFolder, null);
                    foreach (string method in annots.GetAllMethods(mapSet.MapSetId))
                    {
                        fasta = Path.Combine(dbFolder, WwwBlastDao.GetBlastDbName(mapSet.MapSetAccession, true, method));
                        if (exporter.ExportAnnotProteinToFastaFile(mapSet, fasta, method) > 0)
                            WwwBlastDbExporter.RunMakeblastdb(true, fasta, mapSet.MapSetName + "_" + method, "", dbFolder, null);
                    }
                }
            }
        }
    }
}
