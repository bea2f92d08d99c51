/*
 * A modal dialog that gathers BLAST query text, a program, a speed preset and a subject genome,
 * and turns them into a result description and database name when BLAST is pressed. The
 * constructor builds the layout and fills the dependency properties. It then loads the genome list
 * once and sets the program last, which fires FillGenomes to filter that cached list by the
 * program's subject sequence type. The OK handler parses the text into named queries and checks
 * them. It sets DialogResult only when the input is valid, so the output properties are filled
 * only after an OK result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NorveRel.Blast;
using NorveRel.CommonModels;
using Qualara.Db;
using EvtaTo.Blast;
using WwwShared.Dao;
using Garvanor.IoC;

namespace Garvanor.Forms
{
    /// <summary>
    /// Asks for a BLAST search: the query sequence(s) (plain or FASTA), the program, the speed or
    /// sensitivity preset and the subject genome, whose BLAST database the search runs against.
    /// OK fills BlastResultMeta, GenomeDbName and GenomeDnaRunId for the run.
    /// </summary>
    public class BlastForm : XtraForm
    {
        private readonly bool useNcbiBlast;
        private readonly TextBox textSequence = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Font = new System.Drawing.Font("Courier New", 9F) };
        private readonly ComboBox comboProgram = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox comboSpeed = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 100 };
        private readonly ComboBox comboGenome = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 320, DisplayMember = "DisplayText" };
        /// <summary>
        /// Loaded once in the constructor. FillGenomes treats null as an empty list, so with no
        /// data the OK handler stops at its genome check.
        /// </summary>
        private BlastGenomeInfo genomeInfo;

        public BlastStore BlastStore { get; set; }
        public BlastConfigLoader BlastConfigLoader { get; set; }

        /// <summary>
        /// Unboxes the current selection. The constructor always selects a program, so this is
        /// never read with no selection while the form is shown.
        /// </summary>
        public BlastProgram BlastProgram => (BlastProgram) comboProgram.SelectedItem;
        public BlastResultMeta BlastResultMeta { get; private set; }
        public string GenomeDbName { get; private set; }
        public NumId GenomeDnaRunId { get; private set; }

        public BlastForm(bool useNcbiBlast, string sequenceText, BlastProgram? blastProgram)
        {
            this.useNcbiBlast = useNcbiBlast;
            Text = "Run BLAST";
            Size = new System.Drawing.Size(760, 480);
            StartPosition = FormStartPosition.CenterParent;

            var options = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            var buttonArguments = new SimpleButton { Text = "Arguments..." };
            // The arguments dialog gets the program selected at the moment of the click, not the
            // one chosen at construction.
            buttonArguments.Click += (s, e) => { using (var f = new BlastArgumentsForm(this.useNcbiBlast, BlastProgram)) f.ShowDialog(this); };
            options.Controls.AddRange(new Control[] {
                new Label { Text = "Program:", AutoSize = true }, comboProgram,
                new Label { Text = "Search:", AutoSize = true }, comboSpeed,
                new Label { Text = "Genome:", AutoSize = true }, comboGenome, buttonArguments });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var buttonCancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Unlike Cancel, this button has no DialogResult, so the click handler can keep the
            // form open when the input is invalid.
            var buttonOk = new SimpleButton { Text = "BLAST" };
            buttonOk.Click += buttonOk_Click;
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOk);
            // The Fill text box is added before the Top and Bottom panels so that WinForms docks
            // the panels first and the text box takes only the space left over.
            Controls.Add(textSequence);
            Controls.Add(options);
            Controls.Add(buttons);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            // This must run before BlastStore is used below.
            Hades.AutoWire(this);
            textSequence.Text = sequenceText ?? string.Empty;
            comboSpeed.Items.AddRange(Enum.GetValues(typeof(SpeedSensitivity)).Cast<object>().ToArray());
            comboSpeed.SelectedIndex = 0;
            comboProgram.Items.AddRange(Enum.GetValues(typeof(BlastProgram)).Cast<object>().ToArray());
            // The handler is attached before the program is selected so that the first selection
            // fills the genome list. That selection always counts as a change, because nothing is
            // selected until then.
            comboProgram.SelectedIndexChanged += (s, e) => FillGenomes();
            // The genome info must be loaded before the program is set, because FillGenomes reads
            // it.
            genomeInfo = BlastStore.GetBlastGenome();
            comboProgram.SelectedItem = blastProgram ?? BlastProgram.BlastN;
        }

        /// <summary>Lists the genomes whose database holds the sequence type that the program searches.</summary>
        private void FillGenomes()
        {
            // A nucleotide subject keeps genomes of type N; any other program keeps those of type
            // P.
            var seqType = BlastProgram.IsSubjectNuc() ? BlastGenome.N : BlastGenome.P;
            comboGenome.Items.Clear();
            comboGenome.Items.AddRange((genomeInfo?.BlastGenomes ?? new List<BlastGenome>()).Where(g => g.SequenceType == seqType).Cast<object>().ToArray());
            // When no genome matches, the box stays empty, and the BLAST button then asks the user
            // to pick one.
            if (comboGenome.Items.Count > 0) comboGenome.SelectedIndex = 0;
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            var genome = comboGenome.SelectedItem as BlastGenome;
            var queries = ParseQueries(textSequence.Text);
            if (queries.Count == 0 || genome == null)
            {
                XtraMessageBox.Show(this, queries.Count == 0 ? "Enter a query sequence." : "Pick a genome to search.", Text);
                return;
            }

            // The database of a map set is named by its id (or its accession, where the server says
            // so), with the annotation method for protein databases.
            bool isProtein = genome.SequenceType == BlastGenome.P;
            // If MapSetId is null, the key is null.
            string mapSetKey = genomeInfo.BlastDbNameContainsMapSetAccession ? genome.MapSetAccession : genome.MapSetId?.ToString();
            // Only protein databases pass an annotation method; nucleotide ones pass null.
            GenomeDbName = WwwBlastDao.GetBlastDbName(mapSetKey, isProtein, isProtein ? genome.AnnotMethod : null);
            GenomeDnaRunId = genome.GenomeDnaRunId;
            BlastResultMeta = new BlastResultMeta
            {
                Temporary = true,
                Queries = queries,
                CreationTime = DateTime.Now,
                SubjectOrganismId = genome.OrganismId,
                SubjectMapSetId = genome.MapSetId,
                SubjectDisplayName = genome.DisplayText,
                Parameters = BlastConfigLoader.GetBlastParameters((SpeedSensitivity) comboSpeed.SelectedItem, BlastProgram) ?? string.Empty,
                BlastType = BlastProgram.ToBlastType()
            };
            // Setting DialogResult closes the modal form with OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The queries by name: each FASTA record, or the whole text as one query named "Query".
        /// White space inside a sequence is dropped.
        /// </summary>
        private static IDictionary<string, string> ParseQueries(string text)
        {
            var queries = new Dictionary<string, string>();
            string name = null;
            var seq = new System.Text.StringBuilder();
            Action flush = () =>
            {
                // Text before any header is stored as "Query". A name that repeats overwrites the
                // earlier entry: ">a\nAC\n>a\nTT" yields a = "TT". A header with no sequence lines
                // adds nothing.
                if (seq.Length > 0) queries[name ?? "Query"] = seq.ToString();
                seq.Clear();
            };
            // Splitting on '\n' and trimming also removes the '\r' of CRLF line ends.
            foreach (var line in (text ?? string.Empty).Split('\n').Select(l => l.Trim()))
            {
                if (line.StartsWith(">"))
                {
                    flush();
                    name = line.Substring(1).Trim();
                    // A blank header is numbered from the records stored so far; after two records
                    // it becomes "Query3".
                    if (name.Length == 0) name = "Query" + (queries.Count + 1);
                }
                else
                {
                    // A sequence may span several lines; they are joined with all white space
                    // removed, so "AC GT" becomes "ACGT".
                    seq.Append(string.Concat(line.Where(c => !char.IsWhiteSpace(c))));
                }
            }
            // This stores the last record, which no later header flushes.
            flush();
            return queries;
        }
    }
}
