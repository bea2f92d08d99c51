using NorveRel.MultiMap;
using Qualara.GUI;
using Garvanor.IoC;

namespace Garvanor.Controls.MultiMap
{
	public class MultiMapMatrixFormLauncher : SingletonFormController<MatrixViewForm>
	{
		public MultiMapMatrixFormLauncher() : base(CreateForm, MainForm.MainFormInstance, null)
		{
		}

		/// <summary>
		/// The base controller calls this to build the form, and the form attaches itself to the
		/// shared multimap controller before it is first returned.
		/// </summary>
		private static MatrixViewForm CreateForm()
		{
			var matrixForm = new MatrixViewForm();
			matrixForm.AttachToMultiMap(Hades.Get<IMultiMapController>());
			return matrixForm;
		}
	}
}
