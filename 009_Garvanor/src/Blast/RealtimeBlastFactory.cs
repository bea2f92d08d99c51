/*
 * Hands out configured RealtimeBlast instances and checks whether the BLAST service is reachable.
 * ConfigureRealtimeBlast passes its four injected dependencies to a new RealtimeBlast only when
 * the loader has a config. The static Poll picks a check by config: a timed test search against
 * the BLAST URL, an echo call to a dedicated web API, or an unconditional Online. As a data-access
 * object it holds no connection, so its availability, reconnect and dispose members do no work.
 */
namespace Garvanor.Blast
{
    using System;
    using System.Diagnostics;
    using System.Net.Http;
    using System.Text;

    using Controls.Blast;

    using Qualara.Net;

    using NorveRel;
    using NorveRel.Blast;
    using NorveRel.Config;
    using NorveRel.Session;

    using EvtaTo;

    using JetBrains.Annotations;

    using Forms.BlastRun;

    public class RealtimeBlastFactory : IDao, IDisposable
    {
        public ISessionLogger Logger { get; set; }

        public BlastResultsController BlastResultsController { get; set; }

        public BlastResultsFormExLauncher BlastResultsFormExLauncher { get; set; }

        public BlastConfigLoader BlastConfigLoader { get; set; }

        public RealtimeBlast ConfigureRealtimeBlast()
        {
            // BlastConfigLoader must be set; a null config shows the warning and returns null, so
            // callers must handle a null result.
            if (this.BlastConfigLoader.Config == null)
            {
                RealtimeBlast.ShowConfigFileError();
                return null;
            }

            return new RealtimeBlast(
                this.Logger,
                this.BlastResultsController,
                this.BlastResultsFormExLauncher,
                this.BlastConfigLoader);
        }

        /// <summary>
        /// Always true; Reconnect likewise always succeeds and Dispose releases nothing.
        /// </summary>
        public bool IsAvailable => true;

        public bool Reconnect()
        {
            return true;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// UsedImplicitly tells JetBrains analysis the method is reached without a direct
        /// reference.
        /// </summary>
        [UsedImplicitly]
        public static ResourcePollResult Poll(BlastResourceConfig config)
        {
            try
            {
                // A BLAST URL takes precedence over the web API setting; only this branch measures
                // the elapsed time itself.
                if (!string.IsNullOrEmpty(config.BlastUrl))
                {
                    var stopwatch = new Stopwatch();

                    stopwatch.Start();
                    var status = PollWebBlast(config);
                    stopwatch.Stop();

                    return new ResourcePollResult(status, null, stopwatch.ElapsedMilliseconds);
                }
                else if (config.UseDedicatedWebApi)
                {
                    // Whatever this echo call returns is passed as the poll's third value.
                    var sw = QualaraWebDao.GetEchoResponseFromApiServer(
                        config.WebApiUrl,
                        config.UseWindowsAuthentication);

                    return new ResourcePollResult(
                        ResourcePollResult.Status.Online,
                        null,
                        sw);
                }
                else
                {
                    // With neither a URL nor a web API, the resource is reported Online with
                    // long.MaxValue as its time.
                    return new ResourcePollResult(ResourcePollResult.Status.Online, null, long.MaxValue);
                }
            }
            catch (TimeoutException exception)
            {
                // Timeouts get their own status; every other thrown failure becomes Error. An
                // answer, an HTTP error page included, is judged by PollWebBlast.
                return new ResourcePollResult(ResourcePollResult.Status.Timeout, exception);
            }
            catch (Exception exception)
            {
                // Any other exception becomes Error with the exception attached.
                return new ResourcePollResult(ResourcePollResult.Status.Error, exception);
            }
        }

        /// <summary>
        /// Posts a small test search using sequence "n" against "test.db" and blocks on the result;
        /// an answer that does not mention "test.db" reports Offline, and a thrown exception reaches
        /// Poll.
        /// </summary>
        private static ResourcePollResult.Status PollWebBlast(BlastResourceConfig config)
        {
            // Determine Blast Flavor type for use in posting the BLAST Parameter Values
            BlastHelper blastHelper;
            // Any flavor other than NcbiBlast uses the WU request format.
            if (config.Flavor != BlastFlavor.NcbiBlast)
            {
                blastHelper = new WuBlastHelper();
            }
            else
            {
                blastHelper = new NcbiBlastHelper();
            }

            using (var postContent = new StringContent(
                blastHelper.FormatPostData(
                    config.ProgramDirectory,
                    RealtimeBlast.BLASTN,
                    "n",
                    "test.db",
                    string.Empty,
                    false,
                    Environment.UserName),
                Encoding.UTF8,
                "application/x-www-form-urlencoded"))
            {
                // Result blocks the polling thread until the response and its body arrive; an HTTP
                // error status is not turned into an exception here, so its body is simply checked
                // below.
                var postResponse = QualaraHttp.HttpClient.PostAsync(config.BlastUrl, postContent).Result;
                var contentString = postResponse.Content.ReadAsStringAsync().Result;
                // Online only if the reply text contains the test database name.
                var available = contentString.Contains("test.db");

                return available ? ResourcePollResult.Status.Online : ResourcePollResult.Status.Offline;
            }
        }
    }
}
