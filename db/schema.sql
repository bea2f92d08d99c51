-- The database of the direct-to-database mode (MariaDB, through the MySql plug-in), written from
-- the SQL that the DAOs hold. Ids are filled by AUTO_INCREMENT where the DAOs insert without them
-- (on MySQL the program leaves the id out or inserts null); the sequences are the ones the SQL
-- names. Views stand where the SQL reads a view or a materialized view.
-- db/setup.sh loads it into an empty database; the server runs with lower_case_table_names=1
-- and PIPES_AS_CONCAT, since the SQL names tables in either case and joins strings with ||.

CREATE SEQUENCE id_seq START WITH 100000;
CREATE SEQUENCE seq_id_seq START WITH 100000;
CREATE SEQUENCE performance_event_id_seq START WITH 1;

-- Runs, sources, organisms, genome sequences

CREATE TABLE process_type (
  process_type VARCHAR(64) NOT NULL PRIMARY KEY,
  org_code VARCHAR(64),
  description VARCHAR(4000)
);

CREATE TABLE process_run (
  run_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  process_type VARCHAR(64),
  description VARCHAR(4000),
  created_by VARCHAR(255),
  parent_run_id BIGINT,
  date_created DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE source (
  id VARCHAR(64) NOT NULL PRIMARY KEY
);

CREATE TABLE organism (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  taxonomy_num INT,
  name VARCHAR(255) NOT NULL,
  common_name VARCHAR(255),
  cultivar VARCHAR(255),
  genotype VARCHAR(255),
  alternative_id VARCHAR(255),
  dicot INT,
  is_lims_organism INT NOT NULL DEFAULT 1
);

CREATE TABLE chromosome (
  chromosome_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  chrom_name VARCHAR(64),
  chrom_length INT,
  centro_pos DOUBLE,
  tax_id INT
);

-- the kinds of storage a sequence can be kept in (the export checks for this table beside
-- storage_config)
CREATE TABLE storage_type (
  storage_type VARCHAR(64) NOT NULL PRIMARY KEY,
  description VARCHAR(4000)
);

CREATE TABLE storage_config (
  storage_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  storage_type VARCHAR(64),
  config_value VARCHAR(4000),
  priority INT
);

CREATE TABLE genome_dna (
  genome_dna_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  run_id BIGINT,
  organism_id BIGINT,
  seq LONGTEXT,
  source_id VARCHAR(64),
  seq_len INT,
  accession_no VARCHAR(255),
  chromosome_id BIGINT,
  description VARCHAR(4000),
  version_no INT,
  storage_id BIGINT,
  dna_gc_histogram LONGBLOB
);

CREATE VIEW genome_dna_vw AS
  SELECT genome_dna_id, run_id, organism_id, seq, source_id, seq_len, accession_no, chromosome_id,
         description, version_no, storage_id, dna_gc_histogram
  FROM genome_dna;

-- the older contig schema that some DAOs still name
CREATE TABLE gdna (
  gdna_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  run_id BIGINT,
  organism_id BIGINT,
  seq LONGTEXT,
  source_id VARCHAR(64),
  contig_flg INT
);

CREATE TABLE genome_dna_frag (
  gdna_id BIGINT,
  start_pos INT,
  end_pos INT
);

CREATE TABLE contig (
  contig_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255),
  length INT,
  seq LONGTEXT
);

CREATE TABLE contig_read (
  contig_read_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  contig_id BIGINT,
  name VARCHAR(255),
  start_pos INT,
  align_start_pos INT,
  align_end_pos INT,
  seq LONGTEXT,
  is_complemented INT
);

CREATE TABLE genbank_feature (
  feature_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  feature_name VARCHAR(255),
  gdna_id BIGINT,
  annot_id BIGINT,
  feature_start INT,
  feature_end INT,
  strand VARCHAR(1),
  gene VARCHAR(255),
  note VARCHAR(4000),
  locus_tag VARCHAR(255)
);

CREATE TABLE genbank_feature_qualifier (
  qual_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  feature_id BIGINT,
  qualifier VARCHAR(255),
  value VARCHAR(4000)
);

CREATE TABLE peptide (
  peptide_id BIGINT PRIMARY KEY,
  organism_id BIGINT,
  tax_id INT
);

CREATE TABLE ncbi_parsed_gi (
  gi_no BIGINT,
  peptide_id BIGINT
);

CREATE TABLE experiment_read (
  experiment_read_id BIGINT PRIMARY KEY,
  experiment_id BIGINT,
  is_complemented INT
);

CREATE TABLE read_alignment (
  experiment_read_id BIGINT,
  map_id BIGINT,
  map_start_pos INT,
  align_start_pos INT,
  align_end_pos INT
);

-- Map sets, maps, tracks

CREATE TABLE map_set (
  map_set_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  map_type VARCHAR(32),
  accession_no VARCHAR(255),
  source_id VARCHAR(64),
  display_name VARCHAR(255),
  organism_id BIGINT,
  description VARCHAR(4000),
  distance_unit VARCHAR(16),
  run_id BIGINT,
  genome_dna_run_id BIGINT,
  is_active INT NOT NULL DEFAULT 1,
  chrom_version INT,
  original_id BIGINT,
  total_length DOUBLE,
  published_on DATETIME,
  germplasm_id BIGINT,
  father_organism_id BIGINT,
  father_strain_id BIGINT,
  mother_organism_id BIGINT,
  mother_strain_id BIGINT
);

CREATE TABLE map_set_qualifier (
  map_set_id BIGINT NOT NULL,
  qual_name VARCHAR(255) NOT NULL,
  qual_value VARCHAR(4000)
);

CREATE TABLE map_set_tree (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  display_name VARCHAR(255),
  map_set_id BIGINT,
  parent_id BIGINT,
  order_no INT
);

CREATE TABLE mk_map (
  map_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  map_set_id BIGINT NOT NULL,
  map_name VARCHAR(255),
  accession_no VARCHAR(255),
  order_no INT,
  start_pos DOUBLE,
  end_pos DOUBLE,
  centro_pos DOUBLE,
  genome_dna_id BIGINT,
  description VARCHAR(4000),
  original_id BIGINT,
  chrom_no INT,
  date_modified DATETIME
);

CREATE TABLE map_qualifier (
  map_id BIGINT NOT NULL,
  qual_name VARCHAR(255) NOT NULL,
  qual_value VARCHAR(4000)
);

CREATE TABLE description (
  descr_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  description VARCHAR(4000)
);

CREATE TABLE color (
  color_id BIGINT PRIMARY KEY,
  r INT,
  g INT,
  b INT
);

CREATE TABLE track_type (
  track_type VARCHAR(32) NOT NULL PRIMARY KEY,
  description VARCHAR(4000)
);

CREATE TABLE track_style (
  track_style_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  back_color VARCHAR(20),
  element_color VARCHAR(20),
  alt_element_color VARCHAR(20),
  show_label INT,
  width INT,
  memo VARCHAR(50)
);

CREATE TABLE track_tree (
  node_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  parent_node_id BIGINT,
  order_no INT,
  display_name VARCHAR(255)
);

CREATE TABLE track (
  track_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  map_id BIGINT NOT NULL,
  track_type VARCHAR(32),
  order_no INT,
  track_name VARCHAR(255),
  description VARCHAR(4000),
  is_shown_first INT,
  method VARCHAR(255),
  descr_id BIGINT,
  track_style_id BIGINT,
  parent_node_id BIGINT,
  date_modified DATETIME,
  INDEX track_map_idx (map_id)
);

CREATE TABLE track_options (
  track_name VARCHAR(255) NOT NULL,
  map_set_id BIGINT,
  has_quality INT NOT NULL DEFAULT 0,
  is_multi_map INT NOT NULL DEFAULT 0,
  reference_track_id BIGINT
);

CREATE TABLE search_options (
  search_options_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  track_name VARCHAR(128) NOT NULL,
  map_set_id BIGINT,
  options VARCHAR(4000)
);

CREATE TABLE data_version_category (
  data_category VARCHAR(64) NOT NULL PRIMARY KEY,
  description VARCHAR(4000)
);

CREATE TABLE data_version (
  map_set_id BIGINT,
  data_category VARCHAR(64),
  data_key VARCHAR(255),
  date_modified DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

-- Qualifier display

CREATE TABLE qualifier_display (
  qual_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  qual_name VARCHAR(255) NOT NULL,
  display_name VARCHAR(255),
  is_visible INT,
  is_shown_first INT,
  data_type VARCHAR(32),
  value_format VARCHAR(255),
  qual_table VARCHAR(64)
);

CREATE TABLE qualifier_display_node (
  node_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  parent_id BIGINT,
  display_text VARCHAR(255),
  qual_id BIGINT
);

CREATE TABLE qualifier_display_node_vis (
  node_id BIGINT NOT NULL,
  map_set_id BIGINT
);

CREATE TABLE qualifier_tab (
  qual_tab_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  label VARCHAR(255),
  description VARCHAR(4000)
);

CREATE TABLE qualifier_tab_map (
  qual_tab_id BIGINT,
  qual_name VARCHAR(255),
  map_set_id BIGINT,
  qual_table VARCHAR(64),
  order_no INT
);

CREATE TABLE organism_config (
  organism_id BIGINT,
  map_set_id BIGINT,
  app_feature VARCHAR(64),
  config_key VARCHAR(255),
  config_value VARCHAR(4000),
  genome_version INT,
  qualifier_label VARCHAR(255),
  link_label VARCHAR(255)
);

-- Markers and their mappings

CREATE TABLE marker_type (
  type_name VARCHAR(64) NOT NULL PRIMARY KEY,
  display_text VARCHAR(255)
);

CREATE TABLE assay_type (
  assay_type_name VARCHAR(64) NOT NULL PRIMARY KEY,
  display_text VARCHAR(255)
);

CREATE TABLE marker (
  marker_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  marker_type VARCHAR(64),
  source_id VARCHAR(64),
  primary_name VARCHAR(255),
  run_id BIGINT,
  source_organism_id BIGINT,
  assay_type VARCHAR(64),
  description VARCHAR(4000)
);

CREATE TABLE marker_name (
  marker_name_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  marker_id BIGINT NOT NULL,
  name_type VARCHAR(64),
  display_name VARCHAR(255),
  is_primary INT NOT NULL DEFAULT 0,
  INDEX marker_name_display_idx (display_name)
);

CREATE TABLE marker_qualifier (
  qualifier_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  marker_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE marker_sequence_type (
  seq_type VARCHAR(64) NOT NULL PRIMARY KEY,
  display_text VARCHAR(255)
);

CREATE TABLE marker_sequence (
  marker_sequence_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  marker_id BIGINT NOT NULL,
  seq_type VARCHAR(64),
  seq LONGTEXT
);

CREATE TABLE analysis (
  analysis VARCHAR(255) NOT NULL PRIMARY KEY,
  analysis_type VARCHAR(64),
  description VARCHAR(4000)
);

CREATE TABLE mk_mapping (
  mapping_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  marker_id BIGINT,
  qtl_id BIGINT,
  track_id BIGINT NOT NULL,
  display_name VARCHAR(255),
  accession_no VARCHAR(255),
  analysis VARCHAR(255),
  mapping_type VARCHAR(64),
  map_start_pos DOUBLE,
  map_end_pos DOUBLE,
  marker_start_pos INT,
  marker_end_pos INT,
  score DOUBLE,
  pct_identity DOUBLE,
  pct_coverage DOUBLE,
  alignment_length DOUBLE,
  pvalue DOUBLE,
  log10_pvalue DOUBLE,
  is_best INT,
  lod_score DOUBLE,
  lod_code VARCHAR(64),
  description VARCHAR(4000),
  date_created DATETIME,
  date_modified DATETIME,
  INDEX mk_mapping_track_idx (track_id),
  INDEX mk_mapping_marker_idx (marker_id)
);

CREATE TABLE mapping_qualifier (
  qualifier_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  mapping_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE marker_track (
  marker_track_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  map_set_id BIGINT NOT NULL,
  track_min_id BIGINT NOT NULL,
  track_max_id BIGINT NOT NULL,
  track_name VARCHAR(50) COLLATE utf8mb4_bin,
  track_data LONGBLOB,
  mapping_count INT NOT NULL DEFAULT 0,
  mapping_id_max BIGINT NOT NULL DEFAULT 0
);

CREATE TABLE scaffold_map_bp (
  mapping_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  scaffold_map_id BIGINT NOT NULL,
  track_id BIGINT NOT NULL,
  start_pos DOUBLE,
  end_pos DOUBLE
);

CREATE TABLE scaffold_map_genetic (
  scaf_map_id BIGINT NOT NULL,
  scaf_track_id BIGINT NOT NULL,
  gen_anchor DOUBLE,
  dist_to_start DOUBLE,
  dist_to_end DOUBLE,
  cnt_conn INT
);

-- Annotations (gene models)

CREATE TABLE gdna_annot_method (
  method VARCHAR(255) NOT NULL PRIMARY KEY,
  cdna_flg INT NOT NULL DEFAULT 0,
  r INT,
  g INT,
  b INT,
  color_id BIGINT
);

CREATE TABLE gdna_annot (
  annot_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  run_id BIGINT,
  genome_dna_id BIGINT,
  gdna_id BIGINT,
  track_id BIGINT,
  method VARCHAR(255),
  strand VARCHAR(1),
  annot_start INT,
  annot_end INT,
  cds_start INT,
  cds_end INT,
  is_active INT NOT NULL DEFAULT 1,
  is_wrong INT,
  make_cdna INT,
  dup_annot_id BIGINT,
  group_id BIGINT,
  transcript_id BIGINT,
  json VARCHAR(4000),
  INDEX gdna_annot_gd_idx (genome_dna_id),
  INDEX gdna_annot_track_idx (track_id)
);

CREATE TABLE gdna_annot_frag (
  annot_id BIGINT NOT NULL,
  frag_no INT,
  frag_type VARCHAR(16),
  start_pos INT,
  end_pos INT,
  strand VARCHAR(1)
);

CREATE TABLE bio_sequence_type (
  bio_sequence_type_id BIGINT PRIMARY KEY,
  description VARCHAR(4000)
);

CREATE TABLE gdna_annot_seq (
  annot_id BIGINT NOT NULL,
  bio_sequence_id BIGINT,
  pct_identity DOUBLE,
  clone_id BIGINT,
  bio_sequence_type_id BIGINT,
  is_complement INT
);

CREATE TABLE ocdna_alignment (
  annot_id BIGINT NOT NULL,
  alignment LONGBLOB
);

CREATE TABLE manual_annot (
  manual_annot_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  annot_id BIGINT,
  base_annot_id BIGINT,
  notes VARCHAR(4000),
  curator VARCHAR(255),
  is_wrong INT
);

CREATE TABLE genbank_annot_qualifier (
  annot_id BIGINT NOT NULL,
  qualifier VARCHAR(255) NOT NULL,
  value VARCHAR(4000),
  INDEX genbank_annot_qualifier_idx (annot_id)
);

CREATE TABLE gdna_annot_group (
  group_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  primary_annot_id BIGINT,
  primary_name VARCHAR(255),
  start_pos INT,
  end_pos INT,
  track_id BIGINT
);

CREATE TABLE gdna_annot_group_name (
  group_id BIGINT NOT NULL,
  name_type VARCHAR(64),
  group_name VARCHAR(255),
  is_primary INT
);

CREATE TABLE track_ortholog (
  track_id BIGINT NOT NULL PRIMARY KEY,
  ortholog_data LONGBLOB
);

CREATE TABLE txp_prom_organ (
  gbname VARCHAR(255),
  organ VARCHAR(255),
  expr DOUBLE
);

CREATE TABLE est_library (
  id BIGINT PRIMARY KEY,
  source_id VARCHAR(64)
);

CREATE TABLE est_clone (
  id BIGINT PRIMARY KEY,
  lib_id BIGINT,
  sel_clone_id BIGINT
);

CREATE TABLE est (
  clone_id BIGINT,
  phase INT
);

-- Relations between markers and annotations (synteny, orthologs)

CREATE TABLE marker_relation (
  from_marker_id BIGINT,
  to_marker_id BIGINT,
  from_annot_id BIGINT,
  to_annot_id BIGINT,
  analysis VARCHAR(255),
  pvalue DOUBLE,
  log10_pvalue DOUBLE,
  rank_no INT,
  rank_no_rev INT
);

CREATE TABLE track_connector (
  track_connector_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  display_name VARCHAR(255),
  from_track_id BIGINT NOT NULL,
  to_track_id BIGINT,
  to_map_id BIGINT,
  from_start_pos DOUBLE,
  from_end_pos DOUBLE,
  to_start_pos DOUBLE,
  to_end_pos DOUBLE,
  element_color VARCHAR(20)
);

CREATE TABLE track_connector_qualifier (
  track_connector_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE multi_map_ortholog (
  multi_map_ortholog_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  from_track_id BIGINT,
  from_track_id_max BIGINT,
  to_track_id BIGINT,
  to_track_id_max BIGINT,
  from_map_set_id BIGINT,
  from_track_name VARCHAR(255),
  to_map_set_id BIGINT,
  to_track_name VARCHAR(255),
  ortholog_count INT,
  analysis VARCHAR(255),
  hash_from BIGINT,
  hash_to BIGINT,
  meta_block LONGBLOB,
  compressed_block LONGBLOB
);

CREATE TABLE multi_map_organisms (
  organism_name VARCHAR(255) NOT NULL
);

CREATE TABLE multi_map_tracks (
  track_name VARCHAR(255) NOT NULL
);

-- the materialized views of the SQL, as plain views over the tables they summarize
CREATE VIEW mv_multi_mapping AS
  SELECT mm.mapping_id, mm.marker_id, mm.track_id, t.map_id, mp.map_set_id, mm.map_start_pos, mm.map_end_pos
  FROM mk_mapping mm
  JOIN track t ON t.track_id = mm.track_id
  JOIN mk_map mp ON mp.map_id = t.map_id
  WHERE mm.marker_id IS NOT NULL;

CREATE VIEW mv_synteny AS
  SELECT ga1.genome_dna_id AS from_genome_dna_id, ga2.genome_dna_id AS to_genome_dna_id, COUNT(1) AS `match`
  FROM marker_relation mr
  JOIN gdna_annot ga1 ON ga1.annot_id = mr.from_annot_id
  JOIN gdna_annot ga2 ON ga2.annot_id = mr.to_annot_id
  GROUP BY ga1.genome_dna_id, ga2.genome_dna_id;

CREATE VIEW mv_track_links AS
  SELECT DISTINCT t1.map_id AS from_map_id, mk1.track_id AS from_track_id, t2.map_id AS to_map_id, mk2.track_id AS to_track_id
  FROM mk_mapping mk1
  JOIN mk_mapping mk2 ON mk2.marker_id = mk1.marker_id
  JOIN track t1 ON mk1.track_id = t1.track_id
  JOIN track t2 ON mk2.track_id = t2.track_id AND mk1.track_id <> mk2.track_id
  UNION
  SELECT DISTINCT mp1.map_id, ga1.track_id, mp2.map_id, ga2.track_id
  FROM marker_relation
  JOIN gdna_annot ga1 ON ga1.annot_id = from_annot_id
  JOIN gdna_annot ga2 ON ga2.annot_id = to_annot_id
  JOIN mk_map mp1 ON ga1.genome_dna_id = mp1.genome_dna_id
  JOIN mk_map mp2 ON ga2.genome_dna_id = mp2.genome_dna_id
  UNION
  SELECT DISTINCT t2.map_id, mk1.track_id, mp1.map_id, ga1.track_id
  FROM marker_relation
  JOIN gdna_annot ga1 ON ga1.annot_id IN (from_annot_id, to_annot_id)
  JOIN mk_mapping mk1 ON mk1.marker_id IN (from_marker_id, to_marker_id)
  JOIN mk_map mp1 ON mp1.genome_dna_id = ga1.genome_dna_id
  JOIN track t2 ON mk1.track_id = t2.track_id;

-- Studies, QTLs, traits

CREATE TABLE treatment (
  treatment_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  treatment_name VARCHAR(255),
  description VARCHAR(4000)
);

CREATE TABLE genotype (
  genotype_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  genotype_name VARCHAR(255),
  organism_id BIGINT,
  description VARCHAR(4000),
  male_parent BIGINT,
  female_parent BIGINT
);

CREATE TABLE study (
  study_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  study_name VARCHAR(255),
  description VARCHAR(4000),
  source_id VARCHAR(64),
  genotype_id BIGINT,
  treatment_id BIGINT,
  physical_map_set_id BIGINT,
  consensus_map_set_id BIGINT,
  original_map_set_id BIGINT,
  run_id BIGINT
);

CREATE TABLE study_qualifier (
  study_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE trait_term (
  term_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  accession_no VARCHAR(255),
  display_name VARCHAR(255),
  definition VARCHAR(4000),
  comment_text VARCHAR(4000),
  is_obsolete INT NOT NULL DEFAULT 0,
  run_id BIGINT,
  r INT,
  g INT,
  b INT
);

CREATE TABLE term_relation (
  term_relation_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  term_id BIGINT NOT NULL,
  related_term_id BIGINT NOT NULL,
  relation_type VARCHAR(64),
  is_parent INT
);

CREATE TABLE term_synonym (
  term_synonym_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  term_id BIGINT NOT NULL,
  display_name VARCHAR(255),
  synonym_scope VARCHAR(64),
  synonym_type VARCHAR(64)
);

CREATE TABLE xref_db (
  xref_db_key VARCHAR(64) NOT NULL PRIMARY KEY,
  xref_db_name VARCHAR(255),
  home_url VARCHAR(1024),
  link_url_pattern VARCHAR(1024),
  link_url_sample VARCHAR(1024)
);

CREATE TABLE term_xref (
  term_xref_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  term_id BIGINT NOT NULL,
  xref_db_key VARCHAR(64),
  xref_term_id VARCHAR(255)
);

CREATE TABLE general_trait (
  general_trait_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  general_trait_name VARCHAR(255),
  description VARCHAR(4000),
  r INT,
  g INT,
  b INT
);

CREATE TABLE trait_ontology (
  specific_trait_id BIGINT,
  general_trait_id BIGINT,
  description VARCHAR(4000)
);

CREATE TABLE qtl (
  qtl_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  qtl_name VARCHAR(255),
  description VARCHAR(4000),
  accession_no VARCHAR(255),
  study_id BIGINT,
  term_id BIGINT,
  trait_id BIGINT,
  left_marker_id BIGINT,
  right_marker_id BIGINT,
  peak_marker_id BIGINT,
  peak_pos DOUBLE,
  avg_lod DOUBLE,
  open_ended CHAR(1)
);

CREATE TABLE qtl_qualifier (
  qualifier_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  qtl_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE qtl_confidence_interval (
  mapping_id BIGINT NOT NULL,
  ext_start_pos DOUBLE,
  ext_end_pos DOUBLE,
  mapping_peak_pos DOUBLE
);

-- Genotyped libraries, SNPs, coverage

CREATE TABLE dna_library (
  dna_library_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  lib_name VARCHAR(255),
  description VARCHAR(4000),
  organism_id BIGINT,
  run_id BIGINT
);

CREATE TABLE dna_library_qualifier (
  dna_library_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE lib_genome_pair (
  lib_genome_pair_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  dna_library_id BIGINT NOT NULL,
  genome_dna_id BIGINT NOT NULL
);

CREATE TABLE inf_snp (
  lib_genome_pair_id BIGINT NOT NULL,
  pos INT NOT NULL,
  var1 VARCHAR(64),
  var2 VARCHAR(64),
  is_reference INT
);

CREATE TABLE snp_bin (
  lib_genome_pair_id BIGINT NOT NULL,
  pos INT NOT NULL,
  snp_count INT,
  block LONGBLOB,
  sampled_block LONGBLOB
);

CREATE TABLE coverage_bin (
  lib_genome_pair_id BIGINT NOT NULL,
  pos INT NOT NULL,
  block LONGBLOB,
  max_value INT,
  sum_value INT
);

CREATE TABLE vcf_record (
  vcf_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  run_id BIGINT,
  map_set_id BIGINT,
  file_time DATETIME,
  full_path VARCHAR(1024),
  version INT
);

CREATE TABLE vcf_line_head (
  head_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  vcf_id BIGINT NOT NULL,
  genome_dna_id BIGINT NOT NULL,
  pos INT NOT NULL,
  pos_end INT,
  block LONGBLOB
);

CREATE TABLE vcf_tile (
  head_id BIGINT NOT NULL,
  dna_library_id BIGINT NOT NULL,
  snp_count INT,
  block LONGBLOB,
  sampled_block LONGBLOB
);

CREATE TABLE vcf_coverage (
  vcf_id BIGINT NOT NULL,
  genome_dna_id BIGINT NOT NULL,
  dna_library_id BIGINT NOT NULL,
  pos INT NOT NULL,
  block LONGBLOB,
  max_value INT,
  sum_value INT
);

CREATE TABLE vcf_sample_info (
  dna_library_id BIGINT NOT NULL,
  map_id BIGINT NOT NULL,
  snp_count BIGINT NOT NULL,
  distances VARCHAR(4000),
  UNIQUE KEY vcf_sample_info_dnalib_map_un (dna_library_id, map_id)
);

-- Expression and quantitative tracks

CREATE TABLE sample (
  sample_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  sample_name VARCHAR(255),
  tissue VARCHAR(255),
  stage VARCHAR(255),
  individual_id VARCHAR(255)
);

CREATE TABLE gene_expression (
  sample_id BIGINT NOT NULL,
  transcript_id BIGINT NOT NULL,
  norm_value DOUBLE
);

CREATE TABLE quant_run (
  quant_run_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  run_id BIGINT,
  render_type VARCHAR(32),
  log_base VARCHAR(32),
  display_name VARCHAR(255),
  descr_id BIGINT,
  date_modified DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE quant_run_pair (
  quant_pair_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  quant_run_id BIGINT NOT NULL,
  original_map_name VARCHAR(255),
  track_id BIGINT,
  lowres_data LONGBLOB
);

CREATE TABLE quant_run_qualifier (
  qualifier_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  quant_run_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE quant_tile (
  quant_tile_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  quant_pair_id BIGINT NOT NULL,
  min_value DOUBLE,
  max_value DOUBLE,
  start_pos INT NOT NULL,
  end_pos INT NOT NULL,
  line_count INT,
  block LONGBLOB
);

-- BLAST

CREATE TABLE blast_genome (
  organism_id BIGINT,
  map_set_id BIGINT,
  chrom_version INT,
  annot_method VARCHAR(255),
  seq_type VARCHAR(32),
  version_name VARCHAR(255),
  genome_dna_run_id BIGINT
);

CREATE TABLE blast_run (
  blast_run_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  display_name VARCHAR(255),
  description VARCHAR(4000),
  seq_type VARCHAR(32),
  is_partitioned INT,
  aligned_seq_url VARCHAR(1024),
  aligned_seq_view VARCHAR(1024)
);

CREATE TABLE blast_aligned_seq (
  blast_aligned_seq_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  display_name VARCHAR(255),
  accession_no VARCHAR(255),
  description VARCHAR(4000),
  seq_length INT,
  seq LONGTEXT
);

CREATE TABLE blast_aligned_seq_qualifier (
  blast_aligned_seq_id BIGINT NOT NULL,
  qual_name VARCHAR(255),
  qual_value VARCHAR(4000)
);

CREATE TABLE blast_hit (
  blast_hit_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  blast_aligned_seq_id BIGINT,
  blast_run_id BIGINT,
  track_id BIGINT,
  display_name VARCHAR(255)
);

CREATE TABLE blast_hsp (
  blast_hsp_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  blast_hit_id BIGINT NOT NULL,
  aligned_seq_start INT,
  aligned_seq_end INT,
  genome_seq_start INT,
  genome_seq_end INT,
  score DOUBLE,
  log10_evalue DOUBLE,
  log10_pvalue DOUBLE,
  percent_identity DOUBLE,
  alignment LONGBLOB
);

-- Sessions, licences (none shipped), bookmarks

CREATE TABLE user_session (
  session_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  username VARCHAR(255),
  datetime_start DATETIME,
  expiration_time DATETIME,
  license_signature VARCHAR(4000)
);

CREATE TABLE license (
  license_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  license_signature VARCHAR(4000)
);

CREATE TABLE license_subscription_period (
  license_id BIGINT NOT NULL,
  period_start_date DATETIME,
  period_end_date DATETIME
);

CREATE TABLE app_exception (
  session_id BIGINT,
  message VARCHAR(4000),
  stack_trace_top VARCHAR(4000),
  stack_trace_full LONGTEXT
);

CREATE TABLE event (
  event_type_code VARCHAR(64),
  session_id BIGINT,
  object VARCHAR(255)
);

CREATE TABLE performance_event (
  performance_event_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  session_id BIGINT,
  operation VARCHAR(255),
  db_connection_key VARCHAR(255),
  api_server_url VARCHAR(1024),
  elapsed_millis BIGINT,
  start_time DATETIME,
  user_text VARCHAR(4000)
);

CREATE TABLE environment_variable (
  session_id BIGINT,
  variable_name VARCHAR(255),
  value VARCHAR(255)
);

CREATE TABLE bookmark (
  bookmark_id BIGINT AUTO_INCREMENT PRIMARY KEY,
  bookmark_id_hash VARCHAR(255) NOT NULL,
  user_hash VARCHAR(255),
  category VARCHAR(255),
  create_time DATETIME,
  modify_time DATETIME,
  label VARCHAR(255),
  description VARCHAR(4000),
  image_data LONGBLOB,
  data LONGBLOB,
  data_version SMALLINT
);
