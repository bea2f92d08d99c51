/*
 * Controls QTL visibility. It can toggle one QTL, show only a given set of ids, query visibility,
 * hold a filtered flag and relevel.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.QtlModels;

namespace Garvanor
{
    public interface IShowHideQtl
    {
        void ShowHideQtl(QtlModel qtl, bool toShow);

        void ShowOnlyTheseQtls(IEnumerable<NumId> qtlIds);

        bool IsQtlVisible(QtlModel qtl);

        bool IsFiltered { get; set; }

        void Relevel();
    }
}
