/*
 * Declares settable contracts for a qualifier filter and for Solr index-update parameters, plus
 * the enum giving a qualifier's parent type.
 */
using NorveRel.Search.SolrSearch;
using System;
using System.Collections.Generic;

namespace EvtaTo.Search.SolrSearch
{
	public interface IQualifierFilter
	{
		bool Indexing { get; set; }
		bool Integers { get; set; }
		bool Floats { get; set; }
		string Name { get; set; }
		/// <summary>
		/// Typed with the QualifierParentType enum declared below.
		/// </summary>
		QualifierParentType Type { get; set; }
	}

	public interface ISolrIndexUpdateParameters
	{
		bool TestMode { get; set; }

		/// <summary>
		/// Nullable, so an implementer can leave the item type unset.
		/// </summary>
		UpdateItemType? UpdateItemType { get; set; }

		ICollection<string> MapSets { get; set; }

		ICollection<string> Tracks { get; set; }
        
        ICollection<string> Qualifiers { get; set; }

		UpdateMode UpdateMode { get; set; }

		bool SingleThread { get; set; }
		bool InstantHardCommit { get; set; }
		/// <summary>
		/// The interface imposes no range on this length.
		/// </summary>
		int UpdatePortionLength { get; set; }
	}
    public enum QualifierParentType
    {
        ANY,
        ANNOT,
        MARKER
    }
}
