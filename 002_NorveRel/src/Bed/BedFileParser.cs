using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using NorveRel.CommonModels;
using NorveRel.Files;

namespace NorveRel.Bed
{
    /// <summary>
    /// Reads a BED file, possibly gzip-compressed, into one ExternalBedMapInfo per chromosome, with
    /// extents that cover every record.
    /// </summary>
    public class BedFileParser : IFileParser
    {
        /// <summary>
        /// Gets or sets the loaded matches.
        /// </summary>
        /// <value>
        /// The loaded matches.
        /// </value>
        public LoadedMatches LoadedMatches { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether parse the range between the thickStart and thickEnd as a seperate gene feature.
        /// </summary>
        /// <value>
        /// <c>true</c> if the thick start and end will be parsed as a seperate gene feature; otherwise, <c>false</c>.
        /// </value>
        public bool ParseCdsRange { get; set; }

        public ParsedMapFileResult ParseFile(string filePath, IParseStatus status)
        {
            ParsedMapFileResult result = null;

            try
            {
                var fileName = System.IO.Path.GetFileName(filePath);
                // Decompress the gzip file
                using (var fileSource = FileSourceFactory.GetFileSource(filePath, null))
                {
                    // Only the first file in the source is parsed; if there is none, result stays
                    // null and null is returned.
                    if(fileSource.NextFile())
                    {
                        using (var fileStream = fileSource.CurrentFileStream)
                        {
                            // Parse the decompressed file as Bed file
                            var parser = new BedParser()
                            {
                                CancellationToken = status.CancellationToken,
                                ParseThickRange = ParseCdsRange
                            };
                            var bedFile = parser.ParseFromStream(fileStream);
                            //Group the records by chromosome name:
                            //1, create new ExternalBedMapInfo if no existing chromosome
                            //2, update the start and end if there exists chromosomes that has a same name
                            var tempTrackInfoDic = new Dictionary<string, ExternalBedMapInfo>();

                            // Genes get decreasing negative ids (-2, -3, ...) within one parse, so
                            // they are unique there and do not collide with positive database ids.
                            var geneId = -1L;
                            foreach (var record in bedFile.Records)
                            {
                                var chrName = record.ChromName;
                                //Create the External Bed Map Information
                                var gene = record.ToGeneCoords();
                                gene.GeneNo = new NumId(--geneId);
                                ExternalBedMapInfo info;
                                // The first record for a chromosome sets the initial extent; later
                                // records only widen it.
                                if (!tempTrackInfoDic.TryGetValue(chrName, out info))
                                {
                                    //Initialize a new bed external map
                                    info = new ExternalBedMapInfo()
                                    {
                                        TrackName = "BED from file '" + fileName + "'",
                                        MapName = chrName,
                                        StartPos = gene.Span.Left,
                                        EndPos = gene.Span.Right,
                                        StartPosTolerance = 1
                                    };

                                    tempTrackInfoDic.Add(chrName, info);
                                }
                                else
                                {
                                    //Update the start and end position
                                    info.StartPos = Math.Min(info.StartPos, gene.Span.Left);
                                    info.EndPos = Math.Max(info.EndPos, gene.Span.Right);
                                }

                                info.Records.Add(gene);
                            }

                            // Output order follows dictionary enumeration, not guaranteed file
                            // order.
                            result = new ParsedMapFileResult(tempTrackInfoDic.Values.Cast<ExternalMapInfo>().ToList(), null,
                                filePath, true, null, null);
                        }
                    }
                }
            }
            catch (Exception fileException)
            {
                //If any exception occured during parsing, then return the parse result which contains the Error Messages. 
                var messageList = new List<FileParseMessage>();
                // Line 0 marks errors that carry no line number.
                int lineNo = 0;
                //The ParseException contains LineNo information
                if (fileException is ParseException)
                {
                    lineNo = (fileException as ParseException).LineNo;
                }
                messageList.Add(new FileParseMessage(lineNo,ErrorSeverity.Error, fileException.FullMessage()));
                result = new ParsedMapFileResult(new List<ExternalMapInfo>(), messageList, filePath, true, null, null);
            }

            return result;
        }
    }
}
