/*
 * Shows a DNA sequence as a FASTA header line plus formatted text, maps carets and selections to
 * chromosome coordinates, and searches a motif on both strands. Set loads a range, sequence and
 * motif, writes the header whose length becomes fastaHeaderOffset, and starts a full search on a
 * BackgroundWorker. The worker merges direct and complement hits in position order into the motifs
 * array and paints them, and its completion handler focuses the current hit and raises events.
 * Assigning the same Motif again steps Index through motifs on the UI thread, and a Pulsar fade
 * animates the current hit. The closing classes carry hit and selection data to handlers and blend
 * overlapping highlight colours in HSV.
 */
using DevExpress.XtraEditors;
using DevExpress.Data.Extensions;
using TorleNex;
using TorleNex.HugeTextBoxEx;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Qualara.Common;
using Qualara.GUI;
using System.Windows.Forms;
using Qualara.GUI.HugeTextBox;
using EvvoLia.Sequence;
using System.Linq;
using System.Text.RegularExpressions;

/// -------------------------------------------------------------------
/// readonly region of a sequence as fasta 
/// -------------------------------------------------------------------
namespace Garvanor.Forms
{
    /// <summary>
    /// Text box that owns one sequence at a time; all motif hit positions are kept relative to the
    /// searched string, then mirrored for the opposite strand and shifted past the header when
    /// painted.
    /// </summary>
    public class SequenceTextBox : HugeTextBoxEx
    {
        /// <summary>
        /// Serves three roles: the alpha of the default motif colours, the default MaxMotifLength,
        /// and the marker TextAttrMixerHSV checks to decide whether two backgrounds blend.
        /// </summary>
        public const int ALPHA = 100;

        /// <summary>
        /// Lower-case search happens on a copy, so this keeps the case the caller gave; Set writes
        /// it directly without the setter's checks.
        /// </summary>
        private string motif;
        [Description("The motif that is currently highlighted, or null if no motif is highlighted."), DefaultValue(null)]
        public string Motif
        {
            get { return motif; }
            // Validates first, then either advances to the next hit (same motif) or restarts a
            // full search (new motif).
            set
            {
                // Null or empty skips validation and goes to the clearing branch below.
                if(!String.IsNullOrEmpty(value))
                {
                    //safety
                    if (value.Length > MaxMotifLength)
                    {
                        // Too long a motif is reported to the user and returns, so motif, Index
                        // and highlights stay as they were.
                        XtraMessageBox.Show(string.Format("Motif must not be more than {0} characters.", MaxMotifLength), "Garvanor",
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    string v = value;
                    // Every character must pass Dna.IsDnaSymbol; the first one that fails is named
                    // in the message and the assignment is dropped.
                    for (int i = 0; i < v.Length; i++)
                    {
                        char c = v[i];
                        //accepted chars in the motif
                        if (!Dna.IsDnaSymbol(c))
                        {
                            XtraMessageBox.Show(string.Format("The specified motif contains invalid character '{0}'.", c),
                                                "Garvanor", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                }
                else
                {
                    // Clears the stored motif and returns without starting a search or touching
                    // Index.
                    motif = null;
                    return;
                }

                //same sequence again, move to next one
                if (String.Equals(motif, value))
                    Index++;
                //sequence/motif changed, reset to first
                else
                    Index = 0;

                // Stored before the search call because the full-search path reads Motif into a
                // local for the worker.
                motif = value;
                // Index 0 cancels any running worker and searches again; a non-zero Index only
                // moves to an already found hit, wrapping to the first past the end.
                SearchMotifEntriesAsync(Index);
            }
        }
        /// <summary>
        /// Length of the header line including its newline; a sequence offset plus this value is a
        /// text position. For the header "&gt;fragment from 100 to 200\n" it is 26.
        /// </summary>
        private int fastaHeaderOffset;
        /// <summary>
        /// Starts empty rather than null so HighlightText and this_SelectionChanged can test it
        /// before Set is called.
        /// </summary>
        private string sequence = "";
        [Description("The sequence that's currently selected in the box.")]
        public string Sequence
        {
            get { return sequence; }
        }
        /// <summary>
        /// Its IsDir flag decides throughout whether positions are mirrored (SequenceRange.Length -
        /// pos) for the opposite strand.
        /// </summary>
        private Interval sequenceRange;
        [Description("The sequence range on the chromosome that is being shown in this box.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Interval SequenceRange
        {
            get
            {
                return sequenceRange;
            }
        }

        /// <summary>
        /// Global coordinates; a zero-length interval named BeamCursor stands for a bare caret.
        /// </summary>
        private Interval highlightedRange;
        [Description("The range of nucleotides currently highlighted in the box in global coordinates.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Interval HighlightedRange
        {
            get
            {
                // Returns a clone so callers cannot change the stored range without going through
                // the setter.
                return highlightedRange != null ? (Interval) highlightedRange.Clone() : null;
            }
            set
            {
                // An equal range returns early, so neither the selection is redrawn nor the event
                // raised.
                if(Interval.SafeEquals(highlightedRange, value))
                    return;

                // A clone is stored so later changes to the caller's object do not move the
                // highlight.
                if (value == null)
                    this.highlightedRange = null;
                else
                    this.highlightedRange = (Interval) value.Clone();

                // HighlightText turns the range into a text selection and scrolls to it while
                // selection events are suppressed.
                HighlightText();
                // Clearing the range updates the box but raises no event.
                if (!Interval.IsNullOrEmpty(value))
                    OnHighlightedRangeChanged(new HighlightedRangeChangedEventArgs(value));
            }
        }

        /// <summary>
        /// Checked only in the Motif setter; the constructor sets it to ALPHA, i.e. 100.
        /// </summary>
        [Description("Trying to set a motif longer than this will cause an error."), DefaultValue(100)]
        public int MaxMotifLength { get; set; }

        /// <summary>
        /// if motifs are set and call was successful - update is done asynchronously
        /// this worker thread maintains the search and the found items
        /// 
        /// !!!>> INNER COORDINATES arre in this
        /// </summary>
        private int Index { set; get; }
        /// <summary>
        /// The latest worker; the completion handler compares its sender with this field so a
        /// replaced worker cannot finish the UI work.
        /// </summary>
        private BackgroundWorker seqWorker;

        /// <summary>
        /// Shared by the UI thread and the worker: cancelling plus clearing highlights happens
        /// under it, and the worker checks for cancellation under it before storing motifs and
        /// painting, so a cancelled run cannot paint after the clear.
        /// </summary>
        private readonly Object busyLock = new Object();

        /// <summary>
        /// Direct-strand hits default to semitransparent green with alpha ALPHA, which lets the HSV
        /// mixer blend them where hits overlap.
        /// </summary>
        public Color MotifBGColor { get; set; } = Color.FromArgb(ALPHA, Color.Green);
        public Color MotifTextColor { get; set; } = Color.Black;
        /// <summary>
        /// Used for hits whose strand differs from the strand shown, e.g. a complement-motif hit on
        /// a direct range.
        /// </summary>
        public Color MotifComplementBGColor { get; set; } = Color.FromArgb(ALPHA, Color.Red);
        public Color MotifComplementTextColor { get; set; } = Color.Black;

        /// <summary>
        /// Fires when motifs have been found, but before they are highlighted in this box.
        /// </summary>
        [Description("Fires when motifs have been found, but before they are highlighted in this box.")]
        public event EventHandler<MotifsFoundEventArgs> MotifsFound;
        /// <summary>
        /// Fires when motifs have been found, but before they are highlighted in this box.
        /// </summary>
        [Description("Fires when motifs have been found, but before they are highlighted in this box.")]
        public event EventHandler<MotifsFoundEventArgs> NextMotifFound;

        /// <summary>
        /// Fires when a new range was highlighted in this box, either by the user clicking inside the box, or programmatically.
        /// </summary>
        [Description("Fires when a new range was highlighted in this box, either by the user clicking inside the box, or programmatically.")]
        public event EventHandler<HighlightedRangeChangedEventArgs> HighlightedRangeChanged;

        /// <summary>
        /// Fires when the sequence in this box has been fully formatted and redrawn.
        /// </summary>
        [Description("Fires when the sequence in this box has been fully formatted and redrawn.")]
        public event EventHandler SequenceFormatted;

        /// <summary>
        /// Registered with the application only while the pointer is over the box.
        /// </summary>
        private readonly ScrollMessageFilter messageFilter;

        /// <summary>
        /// False while HighlightText sets the selection in code, so this_SelectionChanged does not
        /// turn that back into a new HighlightedRange.
        /// </summary>
        private bool handleSelection;
        /// <summary>
        /// Set on dispose so a worker completing afterwards returns before touching the disposed
        /// control.
        /// </summary>
        private bool formClosed;

        /// <summary>
        /// Wires events, builds the busy spinner overlay and the pulse animator; no search runs
        /// until Set is called.
        /// </summary>
        public SequenceTextBox()
        {
            InitializeComponent();

            seqWorker = null;
            MaxMotifLength = ALPHA;
            handleSelection = true;
            formClosed = false;

            WordWrap = true;
            AutoHideScrollbars = true;

            // Caret moves and selections come in through this handler and are converted to
            // HighlightedRange.
            Core.SelectionChanged += this_SelectionChanged;
            messageFilter = new ScrollMessageFilter(this);
            // Adding and removing the filter on enter and leave keeps it active only while the
            // pointer is inside the box.
            MouseEnter += delegate(Object s, EventArgs e) { Application.AddMessageFilter(messageFilter); };
            MouseLeave += delegate(Object s, EventArgs e) { Application.RemoveMessageFilter(messageFilter); };

            SizeChanged += this_sizeChanged;

            // Hidden spinner shown by SetBusy during a search; this_sizeChanged keeps it covering
            // the whole box.
            spinner = new TransparentSpinnerControl
                          {
                              Visible = false,
                              Location = new Point(0, 0),
                              InnerRadius = 7,
                              OuterRadius = 17,
                              BladeThickness = 2
                          };
            Controls.Add(spinner);
            spinner.AutoCenter = true;
            spinner.BackgroundControl = this;

            // Decides how overlapping highlighting ranges combine, e.g. a hit's green with an
            // overlapping complement hit's red.
            Core.TextStyleMixer = new TextAttrMixerHSV();
            Core.WrapCopiedLines = false;
            // Matching is also done on lower-cased strings in the worker.
            Core.IgnoreCase = true;

            pulsar = new Pulsar();

            // Marks the box closed and cancels a running search so its completion does nothing.
            Disposed += delegate {
                formClosed = true;
                if (seqWorker != null && seqWorker.IsBusy)
                    seqWorker.CancelAsync();
            };
        }

        /// <summary>
        /// A zero index runs a full search on a new BackgroundWorker; a non-zero index moves to an
        /// existing hit synchronously and returns.
        /// </summary>
        private void SearchMotifEntriesAsync(Int32 index = 0)
        {
            // A running worker is cancelled and its painted hits cleared under busyLock before
            // anything new starts.
            if (seqWorker != null && seqWorker.IsBusy)
            {
                lock (busyLock)
                {
                    seqWorker.CancelAsync();
                    Core.ClearHighlightingRanges();
                }
            }

            if (index == 0)
            {
                Core.ClearHighlightingRanges();
            }
            else
            {
                // May change index: past the end wraps to 0, and a hit at the same interval as the
                // previous one is skipped.
                var motif = GetNextMotifByIndex(ref index);
                if (motif == null)
                    return;

                // The possibly wrapped index is written back so the next step continues from it.
                Index = index;

                var start = motif.Interval.Start;
                // Interval ends are inclusive, so +1 gives the exclusive end.
                var end = motif.Interval.End + 1;

                // On the opposite strand the searched string is mirrored, so position p is drawn
                // at Length - p and the order of start and end flips.
                if (!SequenceRange.IsDir)
                {
                    start = SequenceRange.Length - start;
                    end = SequenceRange.Length - end;
                }

                // Middle of the hit; on the mirrored strand the hit runs backwards from start, so
                // half its length is subtracted instead of added.
                int centerPos = sequenceRange.IsDir ? start + motif.Interval.Length / 2 : start - motif.Interval.Length / 2;

                //move view to motif
                FocusOnTextPos(centerPos);

                // The hairline position is converted to sequence coordinates for handlers; only
                // the current hit is sent, no lists.
                OnNextMotifFound(new MotifsFoundEventArgs(null, null, motif, 0, SeqPosFromMotifPos(centerPos), motif.IsDir));

                // Restarts the fade on the new current hit.
                RestartPulsing();

                return;
            }

            // Nothing loaded yet: highlights were cleared above and no worker starts.
            if (sequenceRange == null || sequence == null)
                return;

            // Disables the box and shows the spinner until the completion handler calls
            // SetBusy(false).
            SetBusy(true);

            //prepare input to bg thread to prevent race conditions
            string seq = Sequence;
            string mot = Motif;

            seqWorker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            // Runs off the UI thread on the locals seq and mot; the captured index is always 0
            // here since non-zero indices returned above.
            seqWorker.DoWork += delegate(object s, DoWorkEventArgs e)
            {
                var worker = (BackgroundWorker)s;

                if (!String.IsNullOrEmpty(mot))
                {
                    // Cancellation is polled between the expensive steps so a superseded run stops
                    // early.
                    if (worker.CancellationPending) return;

                    //bring to same strand
                    if (!SequenceRange.IsDir)
                        seq = Dna.Complement(seq);

                    // Both sides are lower-cased so the match ignores case.
                    string motifToFind = mot.ToLower();
                    string seqToSearch = seq.ToLower();

                    //opposite
                    IList<IntLightInterval> resultsOpp = FindOverlappingMotifs(seqToSearch, Dna.Complement(motifToFind));
                    if (worker.CancellationPending) return;

                    //same
                    IList<IntLightInterval> resultsDir = FindOverlappingMotifs(seqToSearch, motifToFind);
                    if (worker.CancellationPending) return;

                    // Reports both raw hit lists before painting; ProgressChanged raises
                    // MotifsFound on the UI thread with no current hit.
                    worker.ReportProgress(50, new MotifsFoundEventArgs(resultsDir, resultsOpp, null, 0, -1, true));

                    IntLightInterval motifInterval;
                    bool isDir;
                    CurrentMotif motif;

                    // Held so that once the UI thread has cancelled this run it can no longer
                    // store or paint hits.
                    lock (busyLock)
                    {
                        if (worker.CancellationPending) return;

                        // Merged hits replace the shared array that the stepping and pulsing code
                        // read by Index.
                        motifs = GetMotifs(resultsDir, resultsOpp);

                        // Null means no hits: the run ends with no Result, so the completion
                        // handler only clears busy and raises SequenceFormatted.
                        if (motifs == null)
                        {
                            return;
                        }

                        // With index 0 this is the first hit in position order.
                        motif = GetMotifByIndex(ref index);
                        if (motif == null)
                        {
                            return;
                        }


                        motifInterval = motif.Interval;
                        isDir = motif.IsDir;
                        // For the mirrored strand, e.g. Length 100 and hit [10,13], the interval
                        // becomes [90,87].
                        int rangeLengh = SequenceRange.Length;

                        //translate motif pos
                        if (!SequenceRange.IsDir)
                            motifInterval = new IntLightInterval(rangeLengh - motifInterval.Start, rangeLengh - motifInterval.End);

                        //repaint
                        foreach (var item in motifs)
                        {
                            var start = item.Interval.Start;
                            var end = item.Interval.End + 1;

                            if (!SequenceRange.IsDir)
                            {
                                start = rangeLengh - start;
                                end = rangeLengh - end;
                            }

                            Color color;
                            Color bgcolor;
                            // Complement colours are used when the hit's strand and the shown
                            // strand differ.
                            if ((!item.IsDir && SequenceRange.IsDir) || (item.IsDir && !SequenceRange.IsDir))
                            {
                                color = MotifComplementTextColor;
                                bgcolor = MotifComplementBGColor;
                            }
                            else
                            {
                                color = MotifTextColor;
                                bgcolor = MotifBGColor;
                            }

                            // Hit positions are shifted past the header line into text positions.
                            Core.AddHighlightingRange(start + fastaHeaderOffset, end + fastaHeaderOffset, color, bgcolor,
                                                         FontStyle.Regular);
                        }
                    }

                    //hairline - scroll to center of motif
                    var hairline = sequenceRange.IsDir ? motifInterval.Start + motifInterval.Length / 2 : motifInterval.Start - motifInterval.Length / 2;

                    // The Result carries both lists, the current hit in searched-string
                    // coordinates, its index, and its hairline in sequence coordinates.
                    e.Result = new MotifsFoundEventArgs(resultsDir, resultsOpp, motif, index, SeqPosFromMotifPos(hairline), isDir);
                }
                else
                {
                    //search is canceled, coz text has been changed
                    worker.ReportProgress(50, new MotifsFoundEventArgs(null, null, null, 0, -1, true));
                }
            };
            // Runs on the UI thread; fires MotifsFound with the lists before completion does.
            seqWorker.ProgressChanged += delegate(object s, ProgressChangedEventArgs e)
            {
                OnMotifsFound((MotifsFoundEventArgs)e.UserState);
            };
            // Runs on the UI thread; a cancelled run, a stale worker or a pending cancellation
            // returns before SetBusy(false), leaving the busy state to the newer run.
            seqWorker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e)
            {
                if (formClosed)
                    return;

                if (!e.Cancelled && s == seqWorker && !seqWorker.CancellationPending)
                {
                    // Selection handling is re-enabled, and the current HighlightedRange is
                    // reapplied and announced again after the repaint.
                    handleSelection = true;
                    HighlightText();
                    OnHighlightedRangeChanged(new HighlightedRangeChangedEventArgs(highlightedRange));

                    MotifsFoundEventArgs args = (MotifsFoundEventArgs)e.Result;
                    // A null Result means no hits or an empty motif, so only busy state and
                    // SequenceFormatted follow.
                    if (args != null)
                    {
                        Index = args.HighlightedMotifIndex;

                        //move view to current motif
                        int center = sequenceRange.IsDir ? args.HighlightedMotifCenterPos : SequenceRange.Length - args.HighlightedMotifCenterPos;

                        FocusOnTextPos(center);

                        var cm = new CurrentMotif(args.HighlightedMotifInterval, args.HighlightedMotifIsDir);

                        // With the initial index 0 MotifsFound fires again, now with the current
                        // hit; other indices go to NextMotifFound.
                        if (args.HighlightedMotifIndex != 0) {
                            OnNextMotifFound(new MotifsFoundEventArgs(null, null, cm,
                                                                      args.HighlightedMotifIndex,
                                                                      args.HighlightedMotifHairlinePos,
                                                                      args.HighlightedMotifIsDir));
                        } else {
                            OnMotifsFound(new MotifsFoundEventArgs(args.MotifsDir, args.MotifsOpp, cm,
                                                                      args.HighlightedMotifIndex,
                                                                      args.HighlightedMotifHairlinePos,
                                                                      args.HighlightedMotifIsDir));
                        }

                        RestartPulsing();
                    }
                }
                else
                    return;

                // Runs only for the latest, uncancelled worker.
                SetBusy(false);

                OnSequenceFormatted(new EventArgs());
            };
            // Starts the worker; this method returns at once and the box stays disabled until
            // completion.
            seqWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Stop then start, because EnablePulsing(true) does nothing while a pulse exists, so the
        /// fade would not restart on the new hit.
        /// </summary>
        private void RestartPulsing()
        {
            EnablePulsing(false);
            EnablePulsing(true);
        }

        /// <summary>
        /// Drives the fade animation; pulse is the running fade or null.
        /// </summary>
        private Pulsar pulsar;
        private Pulse pulse;

        /// <summary>
        /// start or stop bg transparency highligter
        ///
        /// !!!>> INNER COORDINATES used here
        /// </summary>
        /// <param name="enabled"></param>
        private void EnablePulsing(bool enabled)
        {
            // Start is a no-op while a pulse is running.
            if(enabled)
            {
                if(pulse != null)
                    return;

                pulse = pulsar.LinearFade(
                    amplitude =>
                    HighlightRegion((int)((double)amplitude * 255)), //delegate !NB based on amplitude property in the Pulse
                    200, 1200, //200ms minPause, 1200 ms duration
                    delegate                          //done
                    {
                        // When the fade ends the hit is left at full colour.
                        HighlightRegion(255);
                    }
                    );
            }
            else
            {
                if (pulse == null)
                    return;

                // Stops the animation before disposing it so no further amplitude callbacks
                // arrive.
                pulse.Pulsar.Stop(pulse);
                pulse.Dispose();
                pulse = null;
            }
        }

        /// <summary>
        /// !!!>> INNER COORDINATES used here
        /// </summary>
        /// <param name="amplitude"></param>
        private void HighlightRegion(int amplitude)
        {
            // The value 100 (ALPHA) is never used as an amplitude; it becomes 101.
            if(amplitude == ALPHA) amplitude++;

            // The current hit is read from motifs by Index; a negative Index maps to the last hit.
            var motif = GetMotifByIndex(Index);

            // Only one pulse range exists at a time: the previous one is removed by its id before
            // the new one is added.
            Core.RemoveHighlightingRange(lastHighlightedRegionId);

            // Background follows the same strand rule as the painted hits: matching strands use
            // MotifBGColor, otherwise the complement colour.
            Color col = SequenceRange.IsDir && motif.IsDir || !SequenceRange.IsDir && !motif.IsDir
                            ? MotifBGColor
                            : MotifComplementBGColor;

            // Scales each channel by amplitude/255, darkening towards black; e.g. Color.Green has
            // G = 128, so amplitude 255 keeps 128 and amplitude 128 gives 64. FromArgb(r, g, b) is
            // opaque, so the ALPHA blending rule of the mixer does not match this colour.
            double colMul = amplitude / 255d;
            int r = (int)(col.R * colMul);
            int g = (int)(col.G * colMul);
            int b = (int)(col.B * colMul);

            var custCol = Color.FromArgb(r, g, b);
            int start = motif.Interval.Start;
            int end = motif.Interval.End + 1;
            if (!SequenceRange.IsDir)
            {
                start = SequenceRange.Length - start;
                end = SequenceRange.Length - end;
            }

            // White bold underlined text marks the current hit; the returned id is kept for
            // removal on the next frame.
            lastHighlightedRegionId = Core.AddHighlightingRange(start + fastaHeaderOffset, end + fastaHeaderOffset, Color.White, custCol, FontStyle.Bold | FontStyle.Underline);
            // Redrawn at once so each animation frame is visible.
            Core.Refresh();
        }

        /// <summary>
        /// !!!>> NORMALIZED INDEX INSIDE TEXTBOX COORDINATES used here
        /// 
        /// Use Regex to match the motif
        /// poor search result visualization !
        /// </summary>
        /// <param name="seq"></param>
        /// <param name="motifToFind"></param>
        /// <returns></returns>
        private IList<IntLightInterval> FindOverlappingMotifs(string seq, string motifToFind)
        {
            // The motif goes through Dna.BuildMotifRegex rather than being matched literally.
            Regex foundMotif = Dna.BuildMotifRegex(motifToFind, RegexOptions.Compiled);

            var ret = new List<IntLightInterval>();
            var len = motifToFind.Length;

            Match match = foundMotif.Match(seq);
            // Each new search restarts one character after the last match start, so overlapping
            // hits are found; for a pattern matching only "aa" in "aaaa" the hits are [0,1], [1,2]
            // and [2,3].
            while (match.Success)
            {
                // End is inclusive and uses the motif's length, not the matched text's length;
                // hits come out in increasing start order.
                ret.Add(new IntLightInterval(match.Index, match.Index + (len - 1)));
                match = foundMotif.Match(seq, match.Index + 1);
            }
            return ret;
        }

        /// <summary>
        /// merges overlappingMotifsDir and overlappingMotifsOpp so that 
        /// they are returned in linear order from start to end on the input sequence
        /// !!!>> INNER COORDINATES used here
        /// </summary>
        /// <param name="motifsDir"> </param>
        /// <param name="motifsOpp"></param>
        private CurrentMotif[] GetMotifs(IList<IntLightInterval> motifsDir,
                                         IList<IntLightInterval> motifsOpp)
        {
            // No hits on either strand returns null, which callers treat as nothing found.
            if(motifsDir.Count == 0 && motifsOpp.Count == 0)
                return null;

            var ret = new CurrentMotif[motifsDir.Count + motifsOpp.Count];
            int i = 0;
            
            // With one list empty the other is copied in order with its strand flag.
            if (motifsDir.Count == 0) {
                foreach (var item in motifsOpp)
                    ret[i++] = new CurrentMotif(item, false);
                return ret;
            }

            if (motifsOpp.Count == 0) {
                    foreach (var item in motifsDir)
                        ret[i++] = new CurrentMotif(item, true);
                    return ret;
            }

            var dirIndex = 0;
            var oppIndex = 0;

            // Two-way merge of lists already sorted by start; an exhausted list yields a sentinel
            // at Int32.MaxValue so the other list always wins, and both sentinels end the loop.
            // E.g. direct [2,5], [10,13] and complement [7,10] give [2,5] direct, [7,10]
            // complement, [10,13] direct.
            while (true)
            {

                IntLightInterval dir;
                if (!motifsDir.TryGetValue(dirIndex, out dir))
                    dir = new IntLightInterval(Int32.MaxValue, Int32.MaxValue);

                IntLightInterval opp;
                if (!motifsOpp.TryGetValue(oppIndex, out opp))
                    opp = new IntLightInterval(Int32.MaxValue, Int32.MaxValue);

                if (dir.Start == Int32.MaxValue && opp.Start == Int32.MaxValue)
                    break;

                // The interval chosen by GetIntervalClosestToStart decides which list advances.
                if (GetIntervalClosestToStart(dir, opp).Equals(dir))
                {
                    ret[i++] = new CurrentMotif(dir, true);
                    dirIndex++;
                }
                else
                {
                    ret[i++] = new CurrentMotif(opp, false);
                    oppIndex++;
                }
            }

            return ret;
        }

        /// <summary>
        /// return which of the specified intervals is closest to Start
        /// </summary>
        /// <param name="iv1"></param>
        /// <param name="iv2"></param>
        /// <returns></returns>
        private IntLightInterval GetIntervalClosestToStart(IntLightInterval iv1,
                                                           IntLightInterval iv2)
        {
            // Smaller Left comes first; at equal Left the one with the smaller Right comes first,
            // and with both equal iv2 is returned.
            if (iv1.Left < iv2.Left) return iv1;
                if (iv1.Left == iv2.Left)
                {
                    if (iv1.Right >= iv2.Right)
                        return iv2;
                    return iv1;
                }

            return iv2;
        }

        /// <summary>
        /// Hits of the last completed search in position order, shared by stepping, pulsing and the
        /// worker; null when nothing was found.
        /// </summary>
        private CurrentMotif[] motifs;

        /// <summary>
        /// Returns null with no hits; an index at or past the end wraps to 0 and the caller's
        /// variable is set to 0. Negative indices are not handled here.
        /// </summary>
        private CurrentMotif GetMotifByIndex(ref Int32 index)
        {
            if (motifs == null || motifs.Length == 0)
                return null;
            if (index >= motifs.Length)
            {
                index = 0;
                return motifs[0];
            }
            return motifs[index];
        }

        private CurrentMotif GetMotifByIndex(int index)
        {
            // Maps a negative index to the last hit, so index - 1 from 0 refers to the final hit;
            // the ref overload then handles wrapping.
            if (index < 0) index = motifs.Length - 1;
            return GetMotifByIndex(ref index);
        }

        /// <summary>
        /// Returns the hit at index, skipping it when its interval equals the previous hit's, as
        /// when a direct and a complement hit sit at the same place; e.g. direct [3,6] at 0 and
        /// complement [3,6] at 1 make index 1 become 2.
        /// </summary>
        private CurrentMotif GetNextMotifByIndex(ref Int32 index)
        {
            //skip to the shortest next one distance wise
            var original = GetMotifByIndex(index - 1);
            var found = GetMotifByIndex(ref index);

            if (original == null || found == null)
                return found;

            if (original.Interval.Equals(found.Interval)) {
                index = index + 1;
                return GetMotifByIndex(ref index);
            }
            return found;
        }

        /// <summary>
        /// Shows the spinner on top and disables the box while busy, and reverses both when done.
        /// </summary>
        public void SetBusy(Boolean busy)
        {
            if(busy){
                spinner.Visible = true;
                spinner.BringToFront();
            }else{
                spinner.Visible = false;
                spinner.SendToBack();
            }

            //visuals
            lock (busyLock)
            {
                // Changed under busyLock so it cannot interleave with the cancel-and-clear step of
                // a new search.
                Enabled = !busy;
            }

            UseWaitCursor = busy;
        }

        /// <summary>
        /// Replaces all content and starts a new full search; the fields are written directly, so
        /// the Motif setter's checks and Index stepping are skipped.
        /// </summary>
        public void Set(Interval newSeqRange, String newSeq, String newMotif)
        {
            sequenceRange = newSeqRange;
            sequence = newSeq;
            motif = newMotif;

            string fasta = CreateFastaHeader(sequenceRange);
            // The opposite strand is marked in the header, which also makes fastaHeaderOffset
            // longer.
            string opp = sequenceRange.IsDir ? "" : " (opposite strand)";
            var header = ">" + fasta + opp + '\n';
            // Every sequence text position is shifted by this length; e.g. ">fragment from 100 to
            // 200\n" gives 26.
            fastaHeaderOffset = header.Length;
            SetText(header + Seq.FormatFasta(null, sequence, false, -1, false, 0, 0, 1));

            //Set wrap flag in HugeTextBox and Seq object only
            //with g.TextLines.WordWrap=true; the screen performance will be reduced.
            Core.TextLines.UnwrappedLinesCount = 1;

            // Index 0: cancels any running search, clears highlights and searches the new
            // sequence.
            SearchMotifEntriesAsync();
        }

        /// <summary>
        /// Applies highlightedRange as the text selection with selection events suppressed, and
        /// scrolls it into view.
        /// </summary>
        private void HighlightText()
        {
            if (sequenceRange == null || string.IsNullOrEmpty(sequence))
                return;

            handleSelection = false;

            // An empty range clears the selection; a beam cursor is left alone so the caret stays
            // where the user put it.
            if (Interval.IsNullOrEmpty(highlightedRange))
                Core.SelectionClear();
            else if (highlightedRange.Name != BeamCursor)
            {
                // Converts inclusive sequence ends to text positions, then widens on the side that
                // makes the end exclusive for the strand's direction.
                var range = new TextRange(TextPosFromSeqPos(highlightedRange.Start), TextPosFromSeqPos(highlightedRange.End));
                
                if(sequenceRange.IsDir)
                    range.End++;
                else
                    range.Start++;

                // Selection and scroll are only changed when they differ, avoiding a jump when the
                // same range is applied again.
                if(range.Start != Core.SelectionStart || range.End != Core.SelectionEnd)
                {
                    Core.SetSelection(range);
                    Core.ShowInterval(range, true);
                }
            }

            handleSelection = true;
        }

        private void FocusOnTextPos(int textPos)
        {
            // A one-character range around the position, reversed on the opposite strand, so
            // ShowInterval scrolls it into view.
            TextRange hairlineRange = sequenceRange.IsDir
                                          ? new TextRange(textPos, textPos + 1)
                                          : new TextRange(textPos + 1, textPos);

            Core.ShowInterval(hairlineRange, true);
        }

        /// <summary>
        /// Name given to a zero-length HighlightedRange that stands for the caret rather than a
        /// selection.
        /// </summary>
        public const String BeamCursor = "|";

        public static String CreateFastaHeader(Interval range)
        {
            // Shows 1-based positions, e.g. Start 0 and End 9 give "fragment from 1 to 10"; a null
            // range gives just "fragment".
            return range == null ? "fragment" : string.Format("fragment from {0} to {1}", range.Start + 1, range.End + 1);
        }

        /// <summary>
        /// see if this is needed at all ? - ie. if the interval starts at 0 then hmm
        /// </summary>
        /// <param name="textPos"></param>
        /// <returns></returns>
        private int SeqPosFromTextPos(int textPos)
        {
            // Positions inside the header clamp to 0, i.e. the first base; e.g. with offset 26 and
            // Start 99, text position 31 maps to 104.
            var pos = Math.Max(0, textPos - fastaHeaderOffset);
            // On the opposite strand positions count down from Start.
            if (!sequenceRange.IsDir)
                return sequenceRange.Start - pos + 1;
            
            return pos + sequenceRange.Start;
        }

        private int SeqPosFromMotifPos(int motifPos)
        {
            // Same mapping as SeqPosFromTextPos but for positions that carry no header offset.
            var pos = Math.Max(0, motifPos);
            if (!sequenceRange.IsDir)
                return sequenceRange.Start - pos + 1;

            return sequenceRange.Start + pos;
        }

        private int TextPosFromSeqPos(int seqPos)
        {
            // Inverse of SeqPosFromTextPos for the direct strand, e.g. Start 99 and offset 26 map
            // 104 to 31; the opposite strand counts from the end: sequence.Length - 1 - seqPos +
            // End, plus the offset.
            return (sequenceRange.IsDir ? seqPos - sequenceRange.Start : sequence.Length - 1 - seqPos + sequenceRange.End) + fastaHeaderOffset;
        }

        /// <summary>
        /// Turns the user's caret or selection into highlightedRange and raises
        /// HighlightedRangeChanged.
        /// </summary>
        private void this_SelectionChanged(object sender, EventArgs e)
        {
            if(!handleSelection)
                return;

            // Selection may run backwards, so its ends are ordered first.
            int selStart = Math.Min(Core.SelectionStart, Core.SelectionEnd);
            int selectionEnd = Math.Max(Core.SelectionStart, Core.SelectionEnd);

            int selLength = selectionEnd - selStart;

            // A bare caret at position 0 is ignored.
            if(selStart == 0 && selLength == 0)
                return;

            if (Interval.IsNullOrEmpty(sequenceRange) || string.IsNullOrEmpty(sequence))
                return;

            // A selection wholly in the header raises the event with an empty Interval and leaves
            // highlightedRange unchanged.
            if (selStart <= fastaHeaderOffset && selectionEnd <= fastaHeaderOffset)
            {
                OnHighlightedRangeChanged(new HighlightedRangeChangedEventArgs(new Interval()));
                return;
            }

            // End is mapped from the exclusive selection end.
            int start = SeqPosFromTextPos(selStart);
            int end = SeqPosFromTextPos(selStart + selLength);

            //drop away backspace in the header
            if (selLength > 0 && end == start)
                selLength = 0;

            // highlightedRange is written directly, bypassing the setter, so HighlightText does
            // not re-set the selection the user just made.
            if (SequenceRange.IsDir)
            {
                if (selLength == 0)
                {
                    //beam cursor
                    highlightedRange = new Interval(start, start, ORI.DIR);
                    highlightedRange.Name = BeamCursor;
                }
                else
                    highlightedRange = new Interval(start, end - 1, ORI.DIR);
            }
            else
            {
                if(selLength == 0){
                    //beam cursor
                    highlightedRange = new Interval(start, start, ORI.DIR);
                    highlightedRange.Name = BeamCursor;
                }else
                    highlightedRange = new Interval(end, start - 1, ORI.DIR);
            }

            OnHighlightedRangeChanged(new HighlightedRangeChangedEventArgs(highlightedRange));
        }

        /// <summary>
        /// Keeps the spinner covering the whole box.
        /// </summary>
        private void this_sizeChanged(object sender, EventArgs e)
        {
            this.spinner.Size = this.Size;
            this.spinner.Location = new Point(0, 0);
        }

        /// <summary>
        /// MotifsFound can fire twice per search: once from progress with the lists only, and again
        /// from completion with the current hit.
        /// </summary>
        protected virtual void OnMotifsFound(MotifsFoundEventArgs e)
        {
            if (MotifsFound != null)
                MotifsFound(this, e);
        }

        /// <summary>
        /// Raised when stepping to another hit, and from a search completed with a non-zero index.
        /// </summary>
        protected virtual void OnNextMotifFound(MotifsFoundEventArgs e)
        {
            if (NextMotifFound != null)
                NextMotifFound(this, e);
        }

        protected virtual void OnHighlightedRangeChanged(HighlightedRangeChangedEventArgs e)
        {
            // Copying the delegate before the null check keeps the check and call on the same
            // delegate.
            var handler = HighlightedRangeChanged;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnSequenceFormatted(EventArgs e)
        {
            var handler = SequenceFormatted;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip = new ContextMenuStrip(components);
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip.Name = "contextMenuStrip1";
            this.contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            // 
            // SequenceTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "SequenceTextBox";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The designer context menu and the busy spinner overlay.
        /// </summary>
        private ContextMenuStrip contextMenuStrip;
        private readonly TransparentSpinnerControl spinner;

        /// <summary>
        /// Id of the pulse highlight range; -1 until the first frame is drawn.
        /// </summary>
        private int lastHighlightedRegionId = -1;
    }

    /// <summary>
    /// One hit in searched-string coordinates; IsDir is true for a match of the motif itself and
    /// false for a match of its complement.
    /// </summary>
    public class CurrentMotif
    {
        public Boolean IsDir;
        public IntLightInterval Interval;

        public CurrentMotif(IntLightInterval interval, bool isDir)
        {
            Interval = interval;
            IsDir = isDir;
        }
    }

    /// <summary>
    /// Carries the hit lists and the current hit; either may be null depending on which event
    /// raises it.
    /// </summary>
    public class MotifsFoundEventArgs : EventArgs
    {
        public readonly IList<IntLightInterval> MotifsOpp;
        public readonly IList<IntLightInterval> MotifsDir;

        public readonly CurrentMotif CurrentMotif;
        public readonly Int32 HighlightedMotifIndex;

        /// <summary>
        /// Position in sequence coordinates, or -1 when there is no current hit.
        /// </summary>
        public readonly Int32 HighlightedMotifHairlinePos;
        public readonly Boolean HighlightedMotifIsDir;

        /// <summary>
        /// These counts read the lists directly, which are null in the next-hit and empty-motif
        /// events.
        /// </summary>
        public int NumDirOccurencies { get { return MotifsDir.Count; } }
        public int NumOppOccurencies { get { return MotifsOpp.Count; } }

        public IntLightInterval HighlightedMotifInterval
        {
            get
            {
                return CurrentMotif.Interval;
            }
        }

        public int HighlightedMotifCenterPos
        {
            get
            {
                // -1 without a current hit; otherwise the middle of the hit in searched-string
                // coordinates.
                if (CurrentMotif == null)
                    return -1;
                return HighlightedMotifInterval.Start + (HighlightedMotifInterval.Length / 2);
            }
        }

        public MotifsFoundEventArgs(IList<IntLightInterval> motifsDir,
                                    IList<IntLightInterval> motifsOpp,
                                    CurrentMotif currentMotif,
                                    Int32 highlightedMotifIndex = 0,
                                    Int32 highlightedMotifHairlinePos = -1,
                                    Boolean highlightedMotifIsDir = true)
        {
            MotifsOpp = motifsOpp;
            MotifsDir = motifsDir;
            
            CurrentMotif = currentMotif;
            
            HighlightedMotifIndex = highlightedMotifIndex; 

            HighlightedMotifHairlinePos = highlightedMotifHairlinePos;
            HighlightedMotifIsDir = highlightedMotifIsDir;
        }
    }

    public class HighlightedRangeChangedEventArgs : EventArgs
    {
        public readonly Interval HighlightedRange;

        /// <summary>
        /// Stores a clone, and copies Name onto it explicitly so the BeamCursor marker reaches
        /// handlers.
        /// </summary>
        public HighlightedRangeChangedEventArgs(Interval highlightedRange)
        {
            HighlightedRange = highlightedRange == null ? null : (Interval)highlightedRange.Clone();
            if (HighlightedRange != null)
                HighlightedRange.Name = highlightedRange.Name;            
        }
    }

    /// <summary>
    /// Combines a new highlight style into a character's existing style where highlighting ranges
    /// overlap.
    /// </summary>
    public class TextAttrMixerHSV : ITextStyleMixer
    {
        /// <summary>
        /// Two backgrounds both carrying alpha ALPHA blend: hue midway via HueBetween, saturation
        /// and value averaged; in every other case the new style's colours replace the old.
        /// </summary>
        public void Mix(TextStyle to, TextStyle style)
        {
            double hTo, sTo, vTo;
            GraphicsExtension.ToHSV(to.BgColor, out hTo, out sTo, out vTo);
            double hStyle, sStyle, vStyle;
            GraphicsExtension.ToHSV(style.BgColor, out hStyle, out sStyle, out vStyle);

            //if style.BgColor is alpha constant semitransparent
            if(style.BgColor.A == SequenceTextBox.ALPHA)
                if(to.BgColor.A == SequenceTextBox.ALPHA)
                    to.BgColor = GraphUtil.FromHSV(GraphicsExtension.HueBetween(hTo, hStyle), (sTo + sStyle) / 2, (vTo + vStyle) / 2, style.BgColor.A);
                else
                    to.BgColor = style.BgColor;
            else
                to.BgColor = style.BgColor;

            // The text colours are blended with the same rule, using their own HSV values.
            double hTextTo, sTextTo, vTextTo;
            GraphicsExtension.ToHSV(to.TextColor, out hTextTo, out sTextTo, out vTextTo);
            double hTextStyle, sTextStyle, vTextStyle;
            GraphicsExtension.ToHSV(style.TextColor, out hTextStyle, out sTextStyle, out vTextStyle);

            //if style.BgColor is alpha constant semitransparent
            if(style.BgColor.A == SequenceTextBox.ALPHA)
                if(to.BgColor.A == SequenceTextBox.ALPHA)
                    to.TextColor = GraphUtil.FromHSV(GraphicsExtension.HueBetween(hTextTo, hTextStyle), (sTextTo + sTextStyle) / 2, (vTextTo + vTextStyle) / 2, style.TextColor.A);
                else
                    to.TextColor = style.TextColor;
            else
                to.TextColor = style.TextColor;

            // Font styles accumulate, so bold and underline from the pulse highlight stay on top
            // of other ranges.
            to.FontStyle |= style.FontStyle;
        }
    }
}
