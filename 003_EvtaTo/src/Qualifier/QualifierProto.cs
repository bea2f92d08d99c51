/*
 * Registers protobuf-net layouts for the qualifier model types, the tab configuration types and
 * OrganismConfigRow on the RuntimeTypeModel passed to Configure, binding each member by name to a
 * fixed field number. It also declares QualifierContent as the base of MappingQualifier, so a
 * QualifierContent-typed value can carry a MappingQualifier across the wire.
 */
using ProtoBuf.Meta;
using NorveRel.Qualifier;
using NorveRel.CommonModels;
using NorveRel;
using NorveRel.Common;

namespace EvtaTo.Qualifier
{
	public class QualifierProto : Util.ProtoConfigurator
	{
		public override void Configure(ProtoBuf.Meta.RuntimeTypeModel model)
		{
			var qualifierFormattingMetaType = model.Add(typeof(QualifierFormattingModel), true);
			qualifierFormattingMetaType.AddField(1, "MapSetId").IsRequired = false;
			qualifierFormattingMetaType.AddField(2, "OrganismId").IsRequired = false;
			qualifierFormattingMetaType.AddField(3, "GenomeVersion").IsRequired = false;
			qualifierFormattingMetaType.AddField(4, "Qualifiers").IsRequired = false;
			qualifierFormattingMetaType.AddField(5, "QualifierLinks").IsRequired = false;

			// TabId and Label are both required for QualifierTabInfo; QualifierTabMapping, by
			// contrast, requires only QualifierName and leaves its TabId optional.
			var qualifierTabInfoMetaType = model.Add(typeof(QualifierTabInfo), true);
			qualifierTabInfoMetaType.AddField(1, "TabId").IsRequired = true;
			qualifierTabInfoMetaType.AddField(2, "Label").IsRequired = true;
			qualifierTabInfoMetaType.AddField(3, "Description").IsRequired = false;

			var qualifierTabMappingMetaType = model.Add(typeof(QualifierTabMapping), true);
			qualifierTabMappingMetaType.AddField(1, "TabId").IsRequired = false;
			qualifierTabMappingMetaType.AddField(2, "QualifierName").IsRequired = true;
			qualifierTabMappingMetaType.AddField(3, "MapSetId").IsRequired = false;
			qualifierTabMappingMetaType.AddField(4, "QualifierTable").IsRequired = false;
			qualifierTabMappingMetaType.AddField(5, "OrderInTab").IsRequired = false;

			var qualifierTabConfigMetaType = model.Add(typeof(QualifierTabConfig), true);
			qualifierTabConfigMetaType.AddField(1, "Tabs").IsRequired = false;
			qualifierTabConfigMetaType.AddField(2, "TabMappings").IsRequired = false;

			// OrganismConfigRow is the element type of the list WebQualifierDao.LoadOrganismConfig
			// returns; all eight of its members are optional.
			var fetchOrganismConfigMetaType = model.Add(typeof(OrganismConfigRow), true);
			fetchOrganismConfigMetaType.AddField(1, "OrganismId").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(2, "Feature").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(3, "ConfigKey").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(4, "ConfigValue").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(5, "QualifierLabel").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(6, "LinkLabel").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(7, "MapSetId").IsRequired = false;
			fetchOrganismConfigMetaType.AddField(8, "GenomeVersion").IsRequired = false;

			var qualifierContentMetaType = model.Add(typeof(QualifierContent), true);
			qualifierContentMetaType.AddField(1, "Name").IsRequired = false;
			qualifierContentMetaType.AddField(2, "Value").IsRequired = false;
			qualifierContentMetaType.AddField(3, "DisplayText").IsRequired = false;
			// Subtype number 5 is written as an extra field of QualifierContent, so it must stay
			// clear of the numbers 1 to 3 used by its own members; a MappingQualifier instance
			// travels as the base fields plus a nested message under that number holding its own
			// MappingId.
			qualifierContentMetaType.AddSubType(5, typeof(NorveRel.CommonModels.MappingQualifier));

			var mappingQualifierMetaType = model.Add(typeof(NorveRel.CommonModels.MappingQualifier), true);
			mappingQualifierMetaType.AddField(1, "MappingId").IsRequired = true;
		}
	}
}
