/*
 * Fills the inherited qualifier table with one map's qualifiers. LoadQualifiers passes a map id to
 * a SingleTaskExecutor. The executor's load function asks PropertyStore for that map's qualifiers,
 * and its completion callback hands the list to UpdateData. CancelLoadQualifiers cancels through
 * the same executor.
 */
using NorveRel.DataStore;
using NorveRel.Qualifier;
using Qualara.Db;
using LandaNor;
using Garvanor.IoC;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garvanor.Controls
{
    [ServiceStack.DataAnnotations.Description("A utility class that loads map qualifiers.")]
    public class MapQualifiersControl : QualifierDispTable
    {
        /// <summary>
        /// Kept out of designer-generated code and the property grid, so the store is assigned in
        /// code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public PropertyStore PropertyStore
        {
            get;
            set;
        }

        private readonly Qualara.Threading.SingleTaskExecutor<Qualara.Db.NumId, System.Collections.Generic.IList<NorveRel.Qualifier.QualifierContent>> loadQualifierExecutor;
        public MapQualifiersControl()
        {
            Hades.AutoWire(this);
            // The load lambda reads PropertyStore when a load runs, not at construction, so the
            // store may be set after the constructor but must be set before LoadQualifiers is
            // called.
            loadQualifierExecutor = new Qualara.Threading.SingleTaskExecutor<Qualara.Db.NumId, System.Collections.Generic.IList<NorveRel.Qualifier.QualifierContent>>(mapId => PropertyStore.LoadMapQualifiers(mapId), delegate(Qualara.Db.NumId mapId, System.Collections.Generic.IList<NorveRel.Qualifier.QualifierContent> qualifiers)
{
// A null result is replaced by an empty list, so UpdateData never receives null.
UpdateData(qualifiers ?? new System.Collections.Generic.List<NorveRel.Qualifier.QualifierContent>(), null, null);
}, (System.ComponentModel.IComponent)null, null);
        }

        public void LoadQualifiers(NumId mapId) {
            loadQualifierExecutor.Execute(mapId, false, null);
        }

        public void CancelLoadQualifiers()
        {
            loadQualifierExecutor.Cancel();
        }
    }
}
