using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvvoLia.Annotation;
using static NorveRel.CommonModels.Maps;
using NorveRel.DataStore;
using NorveRel.Annot;
using EvvoLia.Sequence;
using Qualara.Common;
using TorleNex;
using ErrorMessageController = TorleNex.ErrorMessageController.ErrorMessageController;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Expression;
using NorveRel.Session;
using TorleNex.DevEx;
using DevExpress.XtraEditors;
using Microsoft.Identity.Client;
using Garvanor.Controls;
using static Garvanor.Controls.TranscriptView;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;
using SearchCriteriaData = Garvanor.Controls.SearchCriteriaData;
using XmlSerializerExt = TorleNex.XmlSerializerEx;


namespace Garvanor.Forms.Annot
{
    public partial class AnnotDetailsForm : XtraForm
    {
        private void InitTabHandlers(NumId annotId)
        {
            taskMap.TaskErrorHandler = HandleTaskError;
            // Each key joins the control name and the annotation id, so every annotation gets its
            // own task; ClearTasks builds the same strings and must stay in step with this format.
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageBasic.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.{nameof(LoadBasicProperties)}",
                    PreRunHandler = n =>
                    {
                        spinnerProperties.Visible = true;
                        return true;
                    },
                    WorkHandler = aId =>
                    {
                        if (!aId.IsValid)
                        {
                            return null;
                        }

                        // The second option set lists what to leave out: qualifiers, orthologs and
                        // map expression each have their own task, so the basic load stays light.
                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.Basic | LoadAnnotOptions.VarietyLine | LoadAnnotOptions.ProteinSequence,
                            // what not to load
                            LoadAnnotOptions.AnnotQualifiers | GetOrthologOptions() |
                            LoadAnnotOptions.MapExpression,
                            // basic args
                            aId, mapId, mapSetId);
                    },
                    CompletionHandler = (aId, r) =>
                    {
                        MergeAnnotProperties(r);

                        var annotDetails = annotProperties.AnnotDetails;
                        DisplayAnnotDetails();

                        // A missing or invalid CDS span hides the CDS tab and its region checkbox,
                        // because there is nothing to draw.
                        if (null == geneCoords.CdsSpan || !geneCoords.CdsSpan.IsValid)
                        {
                            DisableCdsView();
                        }

                        // a cDNA without a complete CDS has no protein
                        if (annotDetails.CdnaFlag && (!annotDetails.CdsStart.HasValue || !annotDetails.CdsEnd.HasValue))
                        {
                            // The translation line checkbox is only enabled when a protein can
                            // exist for this annotation.
                            tabsTop.SetTabVisible(xtraTabPageProtein, false, shouldSetActive: true);
                        }
                        else
                        {
                            checkBoxExTranslationLine.Enabled = true;
                        }
                       
                        MockUpParentVarietyLine();

                        // Once basic properties are loaded, start loading the expression tab with a parallel task
                        taskMap.ExecuteAsync($"{xtraTabPageExpression.Name}_{annotId}");

                        spinnerProperties.Visible = false;
                    }
                });

            // validation errors
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", hyperlinkLabelControlErrors.Name, annotId),
                new StoredTaskEx<NumId, SequenceResult>()
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.{nameof(CheckAnnotErrors)}",
                    PreRunHandler = n =>
                    {
                        spinnerValidation.Visible = true;
                        spinnerValidation.Anchor = AnchorStyles.Left;
                        return true;
                    },
                    WorkHandler = aId =>
                    {
                        if (!aId.IsValid)
                        {
                            return default(SequenceResult);
                        }

                        AnnotProperties validatedProperties;
                        // seqLock is also taken in RetrieveSequence, so the validation load and
                        // the sequence load never call the property store for sequences at the
                        // same time.
                        lock (seqLock)
                        {
                            validatedProperties = PropertyStore.LoadAnnotProperties(
                                // what to load
                                LoadAnnotOptions.Basic | LoadAnnotOptions.VarietyLine |
                                LoadAnnotOptions.ExonList | LoadAnnotOptions.Protein |
                                LoadAnnotOptions.ProteinSequence | LoadAnnotOptions.UnsplicedSequence,
                                // what not to load
                                default(LoadAnnotOptions),
                                // basic args
                                aId, mapId, mapSetId);
                        }

                        // Errors come from the validator on the freshly loaded properties, not
                        // from the merged form state.
                        AnnotationValidator.Validate(validatedProperties, out var annotErrors);
                        return new SequenceResult(validatedProperties, annotErrors, null);
                    },
                    CompletionHandler = (aId, r) =>
                    {
                        // Both parts being null means nothing was loaded, so errors and the
                        // no-error text are left as they were.
                        if (r.AnnotProperties == null && r.AnnotErrors == null)
                        {
                            return;
                        }

                        MergeAnnotProperties(r.AnnotProperties);
                        errorMessageController.AddErrors(r.AnnotErrors);
                        // The green link and no-error text are only set once validation has
                        // actually run; before that the controller keeps its earlier text.
                        errorMessageController.NoErrorLinkColor = Color.Green;
                        errorMessageController.NoErrorText = NO_ERROR_TEXT_AFTER_VALIDATION;
                        spinnerValidation.Visible = false;
                    }
                });

            // tab: Qualifiers
            taskMap.RegisterTaskIfNotExist($"{xtraTabPageQual.Name}_{annotId}", new StoredTaskEx<NumId, AnnotProperties>()
            {
                CanCacheReuslt = false,
                AlwaysRunCompletionHandler = false,
                Argument = annotId,
                PerformanceOperation = $"{nameof(AnnotDetailsForm)}.Qualifiers",
                PreRunHandler = (aId) =>
                {
                    tableAnnotQualifier.SpinnerVisible = true;
                    return true;
                },

                WorkHandler = (aId) =>
                {
                    // Qualifier tab info does not depend on the annotation, so it is loaded even
                    // when the id is invalid.
                    qualifiersTabsInfo = PropertyStore.LoadQualifierTabsInfo();
                    if (!annotId.IsValid)
                    {
                        return null;
                    }

                    return PropertyStore.LoadAnnotProperties(
                        // what to load
                        LoadAnnotOptions.AnnotQualifiers,
                        // what not to load
                        LoadAnnotOptions.Default,
                        // basic args
                        aId, mapId, mapSetId);
                },

                CompletionHandler = (aId, r) =>
                {
                    if (r != null)
                    {
                        MergeAnnotProperties(r);
                        SetupQualifierList(r.AnnotQualifiers);
                        DisplayQualityQualifierFields();
                    }

                    tableAnnotQualifier.SpinnerVisible = false;
                }
            });


            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageOrth.Name, annotId),
                new StoredTaskEx<NumId, OrthologResults>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.Orthologs",
                    PreRunHandler = n =>
                    {
                        // The assignment evaluates to true, which is the value returned from the
                        // pre-run handler.
                        return quickSearchOrthologs.SpinnerVisible = true;
                    },
                    WorkHandler = n =>
                    {
                        try
                        {
                            if (!annotId.IsValid)
                            {
                                return default(OrthologResults);
                            }

                            var annotProperties = PropertyStore.LoadAnnotProperties(
                                // what to load
                                GetOrthologOptions(),
                                // what not to load
                                LoadAnnotOptions.Default,
                                // basic args
                                annotId, mapId, mapSetId);

                            // Orthologs from this map and from other maps are merged into one list
                            // before sorting; the result may be null, hence the null-conditional
                            // sort.
                            var sortedOrth = PropertyStore.MergeMultiMapOrthologs(annotProperties.Orthologs,
                                annotProperties.MultiMapOrthologs);
                            // The current annotation always sorts first and the rest follow
                            // Ortholog.Compare; with ids [B, A, C] and current A, the order
                            // becomes A, then B and C by Compare.
                            sortedOrth?.Sort((o1, o2) =>
                            {
                                if (o1.AnnotId == annotId)
                                {
                                    return o2.AnnotId == annotId ? 0 : -1;
                                } else 
                                    return (o2.AnnotId == annotId) ? 1 : Ortholog.Compare(o1, o2);
                            });

                            return new OrthologResults(sortedOrth, annotProperties);
                        }
                        catch (Exception e)
                        {
                            throw;
                        }

                    },
                    CompletionHandler = (n, r) =>
                    {
                        // Results from an invalid id carry neither orthologs nor properties, so
                        // the tab is not set up for them.
                        if (null != r.Orthologs || null != r.Properties)
                        {
                            MergeAnnotProperties(r.Properties);
                            SetupOrthologsTabPage(r.Orthologs);
                        }

                        quickSearchOrthologs.SpinnerVisible = false;
                    }
                });

            // tab: Related Markers

            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageRelMark.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.RelatedMarkers",
                    PreRunHandler = n => { return spinnerMarkers.Visible = true; },
                    WorkHandler = n =>
                    {
                        if (!annotId.IsValid)
                        {
                            return null;
                        }

                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.MarkerRelated,
                            // what not to load
                            LoadAnnotOptions.Default,
                            // basic args
                            annotId, mapId, mapSetId);
                    },
                    CompletionHandler = (n, r) =>
                    {
                        if (r != null)
                        {
                            MergeAnnotProperties(r);
                            SetupRelatedMarkersTabPage(r.RelatedMarkers);
                        }

                        spinnerMarkers.Visible = false;
                    }
                });

            // tab: Expression
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageExpression.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.Expression",
                    AlwaysRunCompletionHandler = false,
                    PreRunHandler = n => { return spinnerExpression.Visible = true; },
                    WorkHandler = n =>
                    {
                        if (!annotId.IsValid)
                        {
                            return null;
                        }

                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.MapExpression,
                            // what not to load
                            LoadAnnotOptions.Default,
                            // basic args
                            annotId, mapId, mapSetId);
                    },
                    CompletionHandler = (n, r) =>
                    {
                        if (r != null)
                        {
                            MergeAnnotProperties(r);
                            var expData = r.ExpressionData?.LinkedDictionary;
                            // An empty or missing expression dictionary hides the tab without
                            // switching the active tab away from what the user is viewing.
                            if (expData != null && expData.Count > 0)
                            {
                                atGenExpressControl.ExpressionData = expData;
                                atGenExpressControl.Refresh();
                            }
                            else
                            {
                                tabsTop.SetTabVisible(xtraTabPageExpression,
                                    false, shouldSetActive: false);
                            }
                        }

                        spinnerExpression.Visible = false;
                    }
                });

            // tab: Sequence
            taskMap.RegisterTaskIfNotExist(String.Format("Sequence_{0}", annotId),
                new StoredTaskEx<LoadSequenceArgs, SequenceResult>()
                {
                    ArgumentHandler = () => new LoadSequenceArgs(annotId, extra5, extra3),
                    CanCacheReuslt = false,
                    PerformanceOperation = Name + ".Sequence",
                    AlwaysRunCompletionHandler = false,
                    PreRunHandler = n =>
                    {
                        spinnerSpliced.Visible = true;
                        spinnerCds.Visible = true;
                        spinnerProtein.Visible = true;
                        spinnerUnsplicedSequence.Visible = true;
                        return true;
                    },
                    WorkHandler = a =>
                    {
                        // Overlapping genes are taken from the loaded map tracks when possible;
                        // null means the map cannot supply them and the store must query them.
                        var overlappingGenes = GetOverlappingGenesFromMapModel(a.AnnotId, a.Extra5, a.Extra3, trackModel?.MapModel);
                        var what =
                            // what to load
                              LoadAnnotOptions.OverlappingGenes |
                              LoadAnnotOptions.Protein |
                              LoadAnnotOptions.ExonList |
                              LoadAnnotOptions.ProteinSequence |
                              LoadAnnotOptions.UnsplicedSequence;
                        
                         
                        // With no map data, stacked genes are read from the database; otherwise
                        // the map result is cached in the store under the same id and flank sizes.
                        if (overlappingGenes == null)
                            // load overlapping genes like normal
                           what |=LoadAnnotOptions.StackedGenesFromDb;
                        else
                            PropertyStore.CacheOverlappingGenes(a.AnnotId, overlappingGenes, a.Extra5, a.Extra3);

                        var result = RetrieveSequence(what, a, true);
                        // The map-derived overlap replaces whatever the store returned, so the
                        // combo box shows the same genes as the map.
                        if (overlappingGenes != null)
                            result.AnnotProperties.OverlappingGenes = overlappingGenes;

                        return result;
                    },
                    CompletionHandler = (a, r) =>
                    {
                        MergeAnnotProperties(r.AnnotProperties);

                        // A null PolyN leaves the previous stretches in place rather than clearing
                        // them.
                        if (r.PolyN != null)
                        {
                            polyN = r.PolyN;
                        }

                        errorMessageController.AddErrors(r.AnnotErrors);

                        DisplaySplicedSequence();
                        DisplayProtein();
                        UpdateOverlappingGenesComboBox();

                        // We don't want the unspliced to flicker if there's a load already in progress
                        if (a.Extra5 == extra5 && a.Extra3 == extra3)
                        {
                            // extra5 and extra3 may have changed while this task ran; the
                            // unspliced view is only redrawn when the result matches the current
                            // flank sizes.
                            DisplayUnsplicedSeq();
                        }

                        spinnerSpliced.Visible = false;
                        spinnerCds.Visible = false;
                        spinnerProtein.Visible = false;
                        spinnerUnsplicedSequence.Visible = false;
                    }
                });

            // tab: Ocdna
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageOcdna.Name, annotId),
                new StoredTaskEx<NumId, AnnotProperties>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{Name}.{xtraTabPageOcdna.Name}",
                    PreRunHandler = n => { return spinnerOcdna.Visible = true; },
                    WorkHandler = n =>
                    {
                        if (!annotId.IsValid)
                        {
                            return null;
                        }

                        return PropertyStore.LoadAnnotProperties(
                            // what to load
                            LoadAnnotOptions.OcdnaInfo,
                            // what not to load
                            LoadAnnotOptions.Default,
                            // basic args
                            annotId, mapId, mapSetId);
                    },

                    CompletionHandler = (n, r) =>
                    {
                        // The alignment tab is only shown when a SAM record is present; otherwise
                        // it is hidden, since there is nothing to align.
                        if (r?.OcdnaInfo?.SamRecordBinary != null)
                        {
                            MergeAnnotProperties(r);
                            var ocdna = r.OcdnaInfo;
                            OcdnaInfo = ocdna;
                            ShowOcdnaAlignment();
                            OnOcdnaInfoLoaded(EventArgs.Empty);
                            tabsTop.SetTabVisible(xtraTabPageOcdna, true, false);
                        }
                        else
                        {
                            tabsTop.SetTabVisible(xtraTabPageOcdna, false, false);
                        }

                        spinnerOcdna.Visible = false;
                    }
                });

            // tab: RnaSeq
            taskMap.RegisterTaskIfNotExist(String.Format("{0}_{1}", xtraTabPageRnaSeq.Name, annotId),
                new StoredTaskEx<NumId, IList<SampleItem>>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    PerformanceOperation = $"{Name}.{xtraTabPageRnaSeq.Name}",
                    AlwaysRunCompletionHandler = false,
                    PreRunHandler = n => { return spinnerRnaSeq.Visible = true; },
                    WorkHandler = n =>
                    {
                        if (!annotId.IsValid)
                        {
                            // An empty list rather than null is returned, so ShowRnaSeqSamples
                            // always receives a list.
                            var noRes = new List<SampleItem>();
                            return noRes; 
                        }

                        return LoadRnaSeqExpression(annotId, SelectedExperiments);

                    },

                    CompletionHandler = (n, r) =>
                    {
                        ShowRnaSeqSamples(r);
                        spinnerRnaSeq.Visible = false;
                    }
                });
            
            // tab: Transcripts
            taskMap.RegisterTaskIfNotExist(String.Format("{0}", xtraTabPageTranscriptView.Name ?? ""),
                new StoredTaskEx<NumId, TranscriptData>
                {
                    Argument = annotId,
                    CanCacheReuslt = false,
                    AlwaysRunCompletionHandler = false,
                    PerformanceOperation = $"{nameof(AnnotDetailsForm)}.{nameof(LoadTranscripts)}",
                    PreRunHandler = aId =>
                    {
                        // Load before the spinner goes up so that the position doesn't change
                        transcriptView.SpinnerVisible = !geneCoordsListLoaded;
                        // Once the transcript list has loaded, the pre-run returns false and
                        // neither the spinner nor the work is repeated.
                        return !geneCoordsListLoaded;
                    },
                    WorkHandler = aId => TranscriptView.FormatTranscriptData(LoadTranscripts()),
                    CompletionHandler = (aId, r) =>
                    {
                        // N0 adds group separators and no decimals, so 1234 transcripts read as
                        // "Transcripts (1,234 total)" under an English culture.
                        xtraTabPageTranscriptView.Text = string.Format("Transcripts ({0:N0} total)", r.Transcripts?.Count ?? 0);

                        // Sort and label options that cannot apply to this data are removed:
                        // sorting by CDS length needs a CDS, and hiding identical labels needs
                        // more than one transcript.
                        if (!r.AnyCds) geneSortDropdown.RemoveItem(GeneSortStatus.ByCdsLength);
                        if (r.Transcripts.Count == 1) labelsVisibilityDropdown.RemoveItem(LabelsVisibility.HideIdentical);

                        (
                            labelPositionVisibilityText.Visible, 
                            comboBoxLabelsVisibility.Visible, 
                            checkBoxExTrimPosition.Visible, 
                            checkBoxExShowResidual.Visible, 
                            labelTranscriptName.Visible, 
                            comboBoxShowGeneName.Visible,
                            labelGeneSort.Visible, 
                            comboBoxGeneSort.Visible
                            ) =

                            (
                            true, 
                            true,
                             true,
                              true,
                               true,
                                true,
                               true,
                                true
                        );

                        // Names are hidden along with their sort option only when internal ids are
                        // off and no transcript has a name.
                        if (!ShowInternalIds() && !r.AnyName)
                        {
                            showGeneNameDropdown.EnumValue = NameLocation.Hide;
                            labelTranscriptName.Visible= false;
                            comboBoxShowGeneName.Visible = false;
                            geneSortDropdown.RemoveItem(GeneSortStatus.ByName);
                        }

                        // A single transcript has nothing to sort, so the sort controls are hidden
                        // again after being shown above.
                        if (r.Transcripts.Count == 1)
                        {
                            (
                                labelGeneSort.Visible,
                                comboBoxGeneSort.Visible
                                ) = (false, false);
                        }

                        // The collapse button only makes sense while sorting by CDS length.
                        simpleButtonCollapseCds.Visible = geneSortDropdown.EnumValue == GeneSortStatus.ByCdsLength;

                        transcriptView.Populate(r);
                        // The gene of this annotation is selected after the view is filled, since
                        // selection needs the populated list.
                        transcriptView.SelectGene(geneCoords.GeneNo);

                        UpdateTranscriptViewOptions();

                        transcriptView.SpinnerVisible = false;
                        // The flag is set last, so a later pre-run skips the load only after a
                        // full successful population.
                        geneCoordsListLoaded = true;
                    }
                });
        }
        
        /// <summary>
        /// Merges non-null subordinate properties from the newPropeties into the global annotProperties list
        /// </summary>
        private void MergeAnnotProperties(AnnotProperties newProperies)
        {
            // Only non-null parts of the new properties overwrite the form's shared
            // annotProperties, so tasks that finish in any order add to each other.
            AnnotProperties.MergeProperties(annotProperties, newProperies);

            // Only a positive map translation code replaces the current one; zero or a negative
            // value keeps the previous code.
            if (null != annotProperties.AnnotDetails && annotProperties.AnnotDetails.MapTranslationCode > 0)
                TranslationCode = annotProperties.AnnotDetails.MapTranslationCode;
            
            // Exon-dependent views are refreshed after every merge, because any task may have
            // brought exon data.
            OnUpdateExons();
        }

        /// <summary>
        /// Clears all tasks for a given annotation ID
        /// </summary>
        private void ClearTasks(NumId annotId)
        {
            // These keys must match those built in InitTabHandlers, or a task for an old
            // annotation stays registered.
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageBasic.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", hyperlinkLabelControlErrors.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageQual.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageOrth.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageRelMark.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageExpression.Name, annotId));
            taskMap.Clear(String.Format("Sequence_{0}", annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageOcdna.Name, annotId));
            taskMap.Clear(String.Format("{0}_{1}", xtraTabPageRnaSeq.Name, annotId));

            // Errors from the previous annotation are dropped together with its tasks.
            errorMessageController.ClearErrors();
        }
        

        private void DisableCdsView()
        {
            tabsTop.SetTabVisible(xtraTabPageCds, false, shouldSetActive: true);
            checkBoxExCdsRegion.Visible = false;
        }
        
        private void HandleTaskError(object key, object argument, Exception ex)
        {
            // The exception is logged and also shown in the error list, so a failed tab is visible
            // to the user with its stack trace.
            SessionLogger.LogExceptionAsync(Logger, ex, nameof(AnnotDetailsForm));
            errorMessageController.AddErrors(new AnnotError(AnnotSegment.All, $"Error: {ex.FullMessage()}\n{ex.FullStackTrace().FilterStackTrace()}",
                ErrorSeverity.Error));
        }

        /// <summary>
        /// Returns null whenever the map cannot give a full answer: no map, an annotation track not
        /// yet loaded, a track of an unexpected type, or the annotation not found in any track. The
        /// caller then falls back to the database.
        /// </summary>
        private static AnnotOverlapDto GetOverlappingGenesFromMapModel(NumId annotId, int extra5, int extra3, MapModel mapModel)
        {
            if (mapModel == null)
                return null;

            var annotTrackModels = new List<AnnotTrackModel>();
            Interval span = null;
            foreach (var track in mapModel.GetTrackModels())
            {
                if (track.TrackType != TrackType.Annotation)
                    continue;

                if (!track.IsLoaded)
                    return null;

                var annotTrack = track as AnnotTrackModel;
                if (annotTrack == null)
                    return null;

                annotTrackModels.Add(annotTrack);

                // The span comes from the first annotation track that stacks this id; later tracks
                // are still collected for the overlap.
                if (span == null)
                {
                    var stackedGeneCoords = annotTrack.StackedAnnotIndex[annotId];
                    if (stackedGeneCoords != null && stackedGeneCoords.Count > 0)
                        span = stackedGeneCoords[0].Span;
                }
            }

            if (span == null)
                return null;

            var builder = new AnnotOverlapBuilder(annotId, span, extra5, extra3);
            foreach (var annotTrack in annotTrackModels)
            {
                // Genes of every annotation track are added under the track's name, so the builder
                // can report overlaps per track.
                builder.AddGeneIntervals(annotTrack.Name, annotTrack.Genes.Select(g =>
                    new GeneIntervalInfo(g.GeneNo, g.Span, annotTrack.Name)));
            }

            return builder.BuildOverlappingGenes();
        }

        private SequenceResult RetrieveSequence(LoadAnnotOptions what, LoadSequenceArgs args, bool calcPolyN = false)
        {
            // Basic, protein sequence, variety line and unspliced sequence are always added to
            // what the caller asks for.
            var loadAnnotOptions = what |
                // basic options
                LoadAnnotOptions.Basic |
                // load protein sequence as well
                LoadAnnotOptions.ProteinSequence |
                // look up parent variety line
                LoadAnnotOptions.VarietyLine |
                // the  unspliced sequence
                LoadAnnotOptions.UnsplicedSequence;

            AnnotProperties annotProperties;
            lock (seqLock)
            {
                // The trailing true and flank sizes are needed to build spliced sequences with the
                // requested 5' and 3' extensions.
                annotProperties = PropertyStore.LoadAnnotProperties(loadAnnotOptions,
                        // don't load exons (superfluous, since this is done already)
                        LoadAnnotOptions.ExonList |
                        // don't do protein (done already for the Protein tab)
                        LoadAnnotOptions.Protein,
                    // basic annot args
                    AnnotId, mapId, mapSetId,
                    // needed to create spliced sequences
                    true, args.Extra5, args.Extra3);
            }

            AnnotationValidator.Validate(annotProperties, out var annotErrors);

            // for TRDEP-2214: Allow to display intron PolyN variation count in the tooltip after hovering over PolyN stretch.
            // Calculate positions of polyN stretches here, so the results are stored together on SequenceResult and cached along other results
            IList<Interval> polyN = null;
            // PolyN stretches are only computed on request and when unspliced DNA exists; a null
            // result becomes the shared empty list, so null means "not computed" and empty means
            // "none found".
            if (calcPolyN && annotProperties.UnsplicedSequence.UnsplicedDna?.SeqBuf != null)
            {
                var calculatedPolyN = Seq.GetPolyN(annotProperties.UnsplicedSequence.UnsplicedDna.SeqBuf, 11);
                polyN = calculatedPolyN ?? EMPTY_POLY_N;
            }

            return new SequenceResult(annotProperties, annotErrors, polyN);
        }
    }
}
