/*
 * Resolves the protein names of a protein BLAST result to annotation ids within a map set. It
 * reports them, through the base completion event, as a table from protein name to annotation id
 * text. The protein names are the HSP set names. When the names or the map set id change and both
 * are usable, a SingleTaskExecutor runs the plate store lookup in its execute step, and the
 * complete step raises the event. Names that are missing from the lookup, or that map to an
 * invalid id, produce an error code and message alongside whatever was found.
 */
using System.Windows.Forms;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Match;
using NorveRel.Plate;
using Garvanor.Controls.BirdEye;
using Garvanor.IoC;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Qualara.Blast;
using Qualara.Collections.Generic;

namespace Garvanor.Blast
{
    public class ExternalProteinBlastProcessor : ExternalBlastProcessor
    {
        public PlateStore PlateStore { get; set; }

        /// <summary>
        /// This readonly list is reused across changes: ProteinNames clears and refills it rather
        /// than replacing it.
        /// </summary>
        private readonly IList<string> proteinNames = new List<string>();
        private readonly SingleTaskExecutor<bool, RetrieveAnnotationInfosResult> getAnnotationDataFromProteinName;
        private NumId mapSetId;
        public override NumId MapSetId
        {
            get { return mapSetId; }
            set
            {
                // Assigning the same id again does not rerun the lookup.
                if (mapSetId == value) return;

                mapSetId = value;
                if (mapSetId.IsValid && proteinNames.Count > 0)
                {
                    // The bool argument is ignored by both the execute and complete methods.
                    getAnnotationDataFromProteinName.Execute(true);
                }
            }
        }

        private Qualara.Blast.Blast externalBlast;
        public override Qualara.Blast.Blast ExternalBlast
        {
            get { return externalBlast; }
            set
            {
                // Replacing the BLAST refreshes the protein names, which reruns the lookup when
                // the map set id is valid.
                externalBlast = value;
                ProteinNames = GetProteinNamesFromBlast();
            }
        }

        public IList<string> ProteinNames
        {
            get { return proteinNames; }
            set
            {
                // The list is cleared first, so assigning null or an empty list leaves no names
                // and starts no lookup.
                proteinNames.Clear();
                if (value == null) return;

                proteinNames.AddRange(value);
                if (proteinNames.Count > 0 && mapSetId.IsValid)
                {
                    getAnnotationDataFromProteinName.Execute(true);
                }
            }
        }

        public ExternalProteinBlastProcessor(Qualara.Blast.Blast externalBlast)
            :base(externalBlast)
        {
            this.externalBlast = externalBlast;

            if (this.externalBlast != null)
            {
                // The list is filled directly instead of through ProteinNames, because that setter
                // would use the executor, which is not assigned until below.
                proteinNames.AddRange(GetProteinNamesFromBlast());
            }

            PlateStore = Hades.Get<PlateStore>();

            getAnnotationDataFromProteinName = new SingleTaskExecutor<bool, RetrieveAnnotationInfosResult>(
                getAnnotationDataFromProteinName_Execute,
                getAnnotationDataFromProteinName_Complete,
                b => { },
                null, null) { AlwaysExecute = true };
        }

        private RetrieveAnnotationInfosResult getAnnotationDataFromProteinName_Execute(bool dummy)
        {
            if (!mapSetId.IsValid) throw new System.InvalidOperationException("Map Set Id is not valid");

            if (proteinNames == null) throw new System.InvalidOperationException("proteinNames are null");
            if (proteinNames.Count == 0) throw new System.InvalidOperationException("There are no protein names");

            var proteinNameBasicAnnotInfoMap = new Dictionary<string, NumId>();

            try
            {
                proteinNameBasicAnnotInfoMap.AddRange(PlateStore.GetAnnotIdsByMapSetAndProteinNames(mapSetId, proteinNames));
            }
            catch (System.Exception ex)
            {
                // A lookup failure becomes an error code plus the exception message in the result
                // instead of an exception, and the map may be empty.
                return new RetrieveAnnotationInfosResult(proteinNameBasicAnnotInfoMap, "AnnotationInfoRetrievalError", ex.Message);
            }

            // A name counts as not found when it is absent or maps to an invalid id; for example,
            // with names A, B and C where only A has a valid id, B and C are listed.
            var proteinNamesNotFound = proteinNames.Where(pn => !proteinNameBasicAnnotInfoMap.ContainsKey(pn) || !proteinNameBasicAnnotInfoMap[pn].IsValid).ToList();

            if (proteinNamesNotFound.Count > 0)
            {
                // The partial map is still returned, so names that were found keep their
                // replacements.
                return new RetrieveAnnotationInfosResult(proteinNameBasicAnnotInfoMap, "AnnotationsNotFound", CreateAnnotationsNotFoundErrorMessage(proteinNamesNotFound));
            }

            return new RetrieveAnnotationInfosResult(proteinNameBasicAnnotInfoMap);
        }

        private void getAnnotationDataFromProteinName_Complete(bool dummy, RetrieveAnnotationInfosResult retrieveAnnotationInfosResult)
        {

            // Every returned entry becomes a replacement, with its id converted to text by
            // NumId.ToString.
            var programHspSetNameReplacements = retrieveAnnotationInfosResult.ProteinNameAnnotInfoMap.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString());
            // On full success the error code and message stay null.
            OnExternalBlastProcessed(new ExternalBlastProcessingResults(programHspSetNameReplacements, new ExternalBlastProcessingError(
                retrieveAnnotationInfosResult.ErrorCode, retrieveAnnotationInfosResult.ErrorMessage)));
        }

        public override Control ShowUserInterface()
        {
            // This processor has no control to show, so null is returned.
            return null;
        }

        private IList<string> GetProteinNamesFromBlast()
        {
            return ExternalBlast.HspSetList.Select(hspSet => hspSet.Name).ToList();
        }

        private static string CreateAnnotationsNotFoundErrorMessage(IEnumerable<string> proteinNamesNotFound)
        {
            var sbProteinNamesNotFound = new StringBuilder();
            foreach (var proteinName in proteinNamesNotFound)
            {
                // Each missing name becomes a tab-indented "- name" line.
                sbProteinNamesNotFound.AppendFormat("{0}- {1}{2}", "\t", proteinName, System.Environment.NewLine);
            }

            return "Unable to get annotations for the following protein names using the selected map:" + System.Environment.NewLine + sbProteinNamesNotFound;
        }

        private class RetrieveAnnotationInfosResult
        {
            public IDictionary<string, NumId> ProteinNameAnnotInfoMap { get; private set; }
            public string ErrorCode { get; private set; }
            public string ErrorMessage { get; private set; }

            public RetrieveAnnotationInfosResult(IDictionary<string, NumId> proteinNameAnnotInfoMap, string errorCode = null, string errorMessage = null)
            {
                ProteinNameAnnotInfoMap = proteinNameAnnotInfoMap;
                ErrorCode = errorCode;
                ErrorMessage = errorMessage;
            }
        }
    }
}
