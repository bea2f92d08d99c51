namespace Garvanor.Forms {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Windows.Forms;
  using DevExpress.XtraEditors;
  using EvtaTo.Blast;
  using Garvanor.IoC;
  using NorveRel.Blast;
  using NorveRel.CommonModels;
  using Qualara.Db;
  using WwwShared.Dao;

  /// <summary>
  /// The dialog that sets up a real-time BLAST search: the query sequences (FASTA, one or more),
  /// the program, the speed/sensitivity whose parameters come from the BLAST config, and the
  /// genome to search. OK fills BlastResultMeta, GenomeDbName and GenomeDnaRunId for the run.
  /// </summary>
  public class BlastForm : XtraForm {
    private readonly bool useNcbiBlast;
    private readonly TextBox textBoxSequence = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
    private readonly ComboBox comboBoxProgram = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
    private readonly ComboBox comboBoxSpeed = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
    private readonly ComboBox comboBoxGenome = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill, DisplayMember = nameof(BlastGenome.DisplayText) };
    private readonly TextBox textBoxParameters = new TextBox { Dock = DockStyle.Fill };

    public BlastProgram BlastProgram => (BlastProgram) comboBoxProgram.SelectedItem;

    public BlastResultMeta BlastResultMeta { get; private set; }

    /// <summary>The name of the selected genome's BLAST database, without its folder.</summary>
    public string GenomeDbName { get; private set; }

    public NumId GenomeDnaRunId { get; private set; }

    public BlastForm(bool useNcbiBlast, string sequenceText, BlastProgram? blastProgram) {
      this.useNcbiBlast = useNcbiBlast;
      Text = "BLAST";
      Width = 640;
      Height = 480;
      StartPosition = FormStartPosition.CenterParent;

      var buttonArguments = new Button { Text = "Arguments...", AutoSize = true };
      var buttonOk = new Button { Text = "Run", AutoSize = true };
      var buttonCancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
      var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
      buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOk, buttonArguments });

      var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
      table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
      table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
      AddRow(table, "Sequence (FASTA):", textBoxSequence, SizeType.Percent);
      AddRow(table, "Program:", comboBoxProgram, SizeType.AutoSize);
      AddRow(table, "Speed/Sensitivity:", comboBoxSpeed, SizeType.AutoSize);
      AddRow(table, "Parameters:", textBoxParameters, SizeType.AutoSize);
      AddRow(table, "Genome:", comboBoxGenome, SizeType.AutoSize);
      table.Controls.Add(buttons, 0, table.RowCount);
      table.SetColumnSpan(buttons, 2);
      table.RowCount++;
      table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      Controls.Add(table);
      AcceptButton = buttonOk;
      CancelButton = buttonCancel;

      foreach (BlastProgram program in Enum.GetValues(typeof(BlastProgram)))
        comboBoxProgram.Items.Add(program);
      foreach (SpeedSensitivity speed in Enum.GetValues(typeof(SpeedSensitivity)))
        comboBoxSpeed.Items.Add(speed);
      comboBoxProgram.SelectedItem = blastProgram ?? BlastProgram.BlastN;
      comboBoxSpeed.SelectedItem = SpeedSensitivity.Normal;
      textBoxSequence.Text = sequenceText ?? string.Empty;

      var genomes = Hades.Get<BlastStore>().GetBlastGenome()?.BlastGenomes;
      if (genomes != null)
        comboBoxGenome.Items.AddRange(genomes.Cast<object>().ToArray());
      if (comboBoxGenome.Items.Count > 0)
        comboBoxGenome.SelectedIndex = 0;

      comboBoxProgram.SelectedIndexChanged += (s, e) => ShowParameters();
      comboBoxSpeed.SelectedIndexChanged += (s, e) => ShowParameters();
      buttonArguments.Click += (s, e) => {
        using (var form = new BlastArgumentsForm(this.useNcbiBlast, BlastProgram))
          form.ShowDialog(this);
      };
      buttonOk.Click += buttonOk_Click;
      ShowParameters();
    }

    private static void AddRow(TableLayoutPanel table, string caption, Control control, SizeType sizeType) {
      table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left }, 0, table.RowCount);
      table.Controls.Add(control, 1, table.RowCount);
      table.RowCount++;
      table.RowStyles.Add(sizeType == SizeType.Percent ? new RowStyle(SizeType.Percent, 100) : new RowStyle(SizeType.AutoSize));
    }

    /// <summary>The configured parameters for the chosen program and speed; the user may edit them.</summary>
    private void ShowParameters() {
      var loader = Hades.TryGet<BlastConfigLoader>();
      textBoxParameters.Text = loader?.GetBlastParameters((SpeedSensitivity) comboBoxSpeed.SelectedItem, BlastProgram) ?? string.Empty;
    }

    private void buttonOk_Click(object sender, EventArgs e) {
      var queries = ParseQueries(textBoxSequence.Text);
      if (queries.Count == 0) {
        XtraMessageBox.Show(this, "Enter a query sequence.", "BLAST", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }
      var genome = comboBoxGenome.SelectedItem as BlastGenome;
      if (genome == null) {
        XtraMessageBox.Show(this, "Select a genome to search.", "BLAST", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      // BLASTP and BLASTX search a protein database, BLASTN and TBLASTN a nucleotide one.
      var protein = BlastProgram == BlastProgram.BlastP || BlastProgram == BlastProgram.BlastX;
      var method = protein ? genome.AnnotMethod : null;
      GenomeDbName = genome.MapSetId is NumId mapSetId
        ? WwwBlastDao.GetBlastDbName(mapSetId, protein, method)
        : WwwBlastDao.GetBlastDbName(genome.OrganismId + "_" + genome.ChromosomeVersion, protein, method);
      GenomeDnaRunId = genome.GenomeDnaRunId;
      BlastResultMeta = new BlastResultMeta {
        Queries = queries,
        Parameters = textBoxParameters.Text,
        CreationTime = DateTime.UtcNow,
        SubjectOrganismId = genome.OrganismId,
        SubjectMapSetId = genome.MapSetId,
        SubjectDisplayName = genome.DisplayText,
        BlastType = ToBlastType(BlastProgram)
      };
      DialogResult = DialogResult.OK;
      Close();
    }

    private static Qualara.Blast.Blast.BlastTypes ToBlastType(BlastProgram program) {
      switch (program) {
        case BlastProgram.BlastP: return Qualara.Blast.Blast.BlastTypes.BlastP;
        case BlastProgram.BlastX: return Qualara.Blast.Blast.BlastTypes.BlastX;
        case BlastProgram.TBlastN: return Qualara.Blast.Blast.BlastTypes.TBlastN;
        default: return Qualara.Blast.Blast.BlastTypes.BlastN;
      }
    }

    /// <summary>
    /// FASTA text into query name and sequence: each ">" line names the sequence after it (a
    /// repeated name gets a number), and text before any header is one query with an empty name.
    /// Spaces and digits in the sequence lines are dropped.
    /// </summary>
    public static IDictionary<string, string> ParseQueries(string text) {
      var queries = new Dictionary<string, string>();
      string name = string.Empty;
      var seq = new StringBuilder();
      Action add = () => {
        if (seq.Length == 0)
          return;
        var key = name;
        for (int i = 2; queries.ContainsKey(key); i++)
          key = name + "_" + i;
        queries.Add(key, seq.ToString());
        seq.Clear();
      };
      foreach (var rawLine in (text ?? string.Empty).Split('\n')) {
        var line = rawLine.Trim();
        if (line.StartsWith(">")) {
          add();
          name = line.Substring(1).Trim();
        } else {
          seq.Append(line.Where(char.IsLetter).ToArray());
        }
      }
      add();
      return queries;
    }
  }
}
