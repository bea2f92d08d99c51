/*
 * Opens QTL detail forms through a singleton form controller, keyed by ShowQtlKey. Show builds the
 * key from the details' QTL and mapping ids. It also passes a factory lambda, so the
 * QtlDetailsForm is only built if the base controller invokes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using Qualara.Db;
using Qualara.GUI;
using Garvanor.Controls;

namespace Garvanor.Forms
{
	public class QtlDetailsFormLauncher : SingletonFormController<QtlDetailsForm>
	{
		#region MapKey struct

		private struct ShowQtlKey : IEquatable<ShowQtlKey>
		{
			public readonly NumId QtlId;
			public readonly NumId MappingId;

			public ShowQtlKey(NumId qtlId, NumId mappingId)
			{
				QtlId     = qtlId;
				MappingId = mappingId;
			}

			public bool Equals(ShowQtlKey other)
			{
				// A valid mapping id decides equality by itself, so keys with the same valid
				// mapping id match even when their QTL ids differ. GetHashCode makes the same
				// choice.
				if (MappingId.IsValid)
					return Equals(MappingId, other.MappingId);

				return QtlId.Equals(other.QtlId);
			}

			public override bool Equals(object obj)
			{
				// ReSharper disable once MergeCastWithTypeCheck
				return obj != null && obj is ShowQtlKey && Equals((ShowQtlKey)obj);
			}

			public override int GetHashCode()
				=> MappingId.IsValid ? MappingId.GetHashCode() : QtlId.GetHashCode();
			}
		#endregion MapKey struct

		#region Constructors

		/// <inheritdoc />
		public QtlDetailsFormLauncher() : base(null, null, null) { }

		#endregion Constructors

		public void Show(
			QtlMoreDetails                   qtlDetails,
			string[]                         descriptionKeywords,
			IMapStage                        mapStage,
			IMapItem                         mapItem,
			Control                          formParent        = null,
			FormInitHandler                  customInitForm    = null,
			Nullable<Point> customLocation = null)
		{
			// The location, parent and init handler are forwarded unchanged; only the key and the
			// form factory are derived here.
			base.Show(new ShowQtlKey(qtlDetails.QtlId, qtlDetails.MappingId),
			     () => new QtlDetailsForm(qtlDetails, descriptionKeywords, mapStage, mapItem),
			     customInitForm,
			     formParent,
			     customLocation);
		}
	}
}
