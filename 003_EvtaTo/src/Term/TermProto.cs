/*
 * Registers the trait term types with the protobuf-net runtime model and gives each serialized
 * member a fixed field number. Calling Add with true applies the default behaviour for each type.
 * Each AddField then binds a member by its exact name, so renaming a property requires updating
 * its string here. Field numbers are part of the wire format, so both ends must use the same
 * numbers.
 */
using NorveRel.TO;
using EvtaTo.Util;
using Qualara.Obo;
using ProtoBuf.Meta;

namespace EvtaTo.Term
{
  public class TermProto : ProtoConfigurator
  {
    public override void Configure( RuntimeTypeModel model )
    {
      var dbXrefMeta = model.Add( typeof( DbXref ), true );
      dbXrefMeta.AddField( 1, "Name" ).IsRequired = false;
      dbXrefMeta.AddField( 2, "Description" ).IsRequired = false;
      dbXrefMeta.AddField( 3, "Modifiers" ).IsRequired = false;

      var traitTermMeta = model.Add( typeof( TraitTerm ), true );
      // TraitId is the only required member, so protobuf-net writes it even when it holds its
      // default value; all other members are optional.
      traitTermMeta.AddField( 1, "TraitId" ).IsRequired = true;
      traitTermMeta.AddField( 2, "AccessionNo" ).IsRequired = false;
      traitTermMeta.AddField( 3, "Name" ).IsRequired = false;
      traitTermMeta.AddField( 4, "Description" ).IsRequired = false;
      traitTermMeta.AddField( 5, "ColorArgb" ).IsRequired = false;

      var synonymMeta = model.Add( typeof( TermSynonym ), true );
      synonymMeta.AddField( 1, "Name" ).IsRequired = false;
      synonymMeta.AddField( 2, "Scope" ).IsRequired = false;
      synonymMeta.AddField( 3, "Type" ).IsRequired = false;
      synonymMeta.AddField( 4, "Xrefs" ).IsRequired = false;

      var relationMeta = model.Add( typeof( TermRelation ), true );
      relationMeta.AddField( 1, "OtherTermId" ).IsRequired = false;
      relationMeta.AddField( 2, "Type" ).IsRequired = false;

      // Field numbers restart at 1 for each type, because protobuf tags are scoped per message.
      var reverseRelationMeta = model.Add( typeof( TraitTermRelation ), true );
      reverseRelationMeta.AddField( 1, "TraitTerm" ).IsRequired = false;
      reverseRelationMeta.AddField( 2, "TermRelation" ).IsRequired = false;

      var traitTermDetailsMeta = model.Add( typeof( TraitTermDetails ), true );
      traitTermDetailsMeta.AddField( 1, "TermSynonyms" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 2, "ParentTermRelations" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 3, "ChildTermRelations" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 4, "OtherTermRelations" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 5, "TraitTermId" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 6, "ColorValues" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 7, "IsStudyTrait" ).IsRequired = false;
      traitTermDetailsMeta.AddField( 8, "TermXrefs" ).IsRequired = false;

      // The member name here is DbXRef with a capital R, unlike the DbXref type registered above.
      var traitTermXRefMeta = model.Add( typeof( TraitTermXRef ), true );
      traitTermXRefMeta.AddField( 1, "DbXRef" ).IsRequired = false;
      traitTermXRefMeta.AddField( 2, "TraitTermId" ).IsRequired = false;
      traitTermXRefMeta.AddField( 3, "XRefTermId" ).IsRequired = false;

    }
  }
}
